/*
 * Carries user ids, a folder and message text for an access notification. The ids are copied with
 * ToList, so later changes to the source sequence do not show.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.ViewModels.Messages
{
    public class AccessControlNotifyUsersMessage
    {
        public AccessControlNotifyUsersMessage(IEnumerable<string> userIds, Folder folder, string message)
        {
            UserIds = new ReadOnlyCollection<string>(userIds.ToList());
            Folder = folder;
            Message = message;
        }

        public ReadOnlyCollection<string> UserIds;
        public readonly Folder Folder;
        public readonly string Message;
    }
}
