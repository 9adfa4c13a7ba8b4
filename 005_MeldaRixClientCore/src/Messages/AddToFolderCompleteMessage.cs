/*
 * Carries the result of adding items to folders. It is either a bare success flag, or the folders
 * plus access controls, in which case success is worked out from the access controls that came
 * back.
 */
using MeldaRix.Api.Client.Models;
using System.Collections.Generic;
using MeldaRix.Client.Core.Extensions;

namespace MeldaRix.Client.Core.Messages
{
    public class AddToFolderCompleteMessage
    {
        public IReadOnlyCollection<Folder> Folders { get; }
        public bool Success { get; }
        public List<AccessControl> AccessControls { get; }

        /// <summary>
        /// Flag-only form: Folders and AccessControls stay null, so readers must check Success
        /// before using them.
        /// </summary>
        public AddToFolderCompleteMessage(bool success = true)
        {
            Success = success;
        }

        public AddToFolderCompleteMessage(IReadOnlyCollection<Folder> folders, List<AccessControl> accessControls)
        {
            Folders = folders;
            AccessControls = accessControls;
            Success = !accessControls.IsNullOrEmpty();
        }
    }
}
