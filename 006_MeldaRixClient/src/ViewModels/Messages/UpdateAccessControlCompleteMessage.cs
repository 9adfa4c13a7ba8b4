/*
 * Defines three messages. One reports a finished access-control update with its folder, its
 * ActionResult and the UpdateAccessControl operation. The other two are ErrorMessage types for
 * blocked uploads. Each wraps a UserDisplayableException built from a resource string, together
 * with the upload breadcrumb, and the checked-out variant also carries a User.
 */
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.ViewModels.Services;

namespace MeldaRix.Client.ViewModels.Messages
{
    public class UpdateAccessControlCompleteMessage : IOperationMessage
    {
        public UpdateAccessControlCompleteMessage([NotNull] Folder folder, ActionResult<AccessControl> actionResult)
        {
            this.Folder = folder;
            this.Result = actionResult;
        }

        [NotNull]
        public Folder Folder { get; }

        public ActionResult<AccessControl> Result { get; }

        public MeldaRixOperation Operation => MeldaRixOperation.UpdateAccessControl;
    }

    public class UploadBlockedCheckedOutByOtherUserMessage : ErrorMessage
    {
        public readonly User User;

        /// <summary>
        /// The error text is read from ViewModelResources.Current when each message is built, so
        /// replacing the resource provider changes the text of later messages only.
        /// </summary>
        public UploadBlockedCheckedOutByOtherUserMessage(User user) : base(new Core.Exceptions.UserDisplayableException(ViewModelResources.Current.UploadError_FileCheckedOut), FolderBreadcrumb.Upload.Breadcrumb)
        {
            User = user;
        }
    }

    public class UploadBlockedOverwriteRequiredMessage : ErrorMessage
    {
        public UploadBlockedOverwriteRequiredMessage() : base(new Core.Exceptions.UserDisplayableException(ViewModelResources.Current.UploadError_FileExists), FolderBreadcrumb.Upload.Breadcrumb)
        {
        }
    }
}
