/*
 * Carries the folder a file request was made for and whether the request succeeded.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Messages
{
    public class RequestFileCompleteMessage
    {
        public RequestFileCompleteMessage(Folder parent, bool success)
        {
            Parent = parent;
            Success = success;
        }

        public Folder Parent { get; }

        public bool Success { get; }
    }
}
