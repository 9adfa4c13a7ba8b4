/*
 * Supplies user-facing strings through a replaceable singleton. A subclass can override any
 * virtual property and be installed through Current. If none is installed, the first read of
 * Current creates a default instance that returns the built-in English text, and IsDefault reports
 * whether that instance is the one in use.
 */
namespace MeldaRix.Client.Core.Services
{
    public abstract class CoreAppResources
    {
        /// <summary>
        /// Being private, this subclass can only be created here, so IsDefault can tell the
        /// built-in instance apart from any assigned one.
        /// </summary>
        private class DefaultCoreResources : CoreAppResources
        {
        }

        private static CoreAppResources current;

        public static CoreAppResources Current
        {
            get => current ?? (current = new DefaultCoreResources());
            // Assigning null makes the next read create a fresh default instance, so IsDefault
            // becomes true again.
            set => current = value;
        }

        public virtual string Folder_FileBox => "File Box";

        /// <summary>
        /// Unit labels run in order from bytes up to yottabytes.
        /// </summary>
        public virtual string Bytes => "B";

        public virtual string Kilobytes => "KB";

        public virtual string Megabytes => "MB";

        public virtual string Gigabytes => "GB";

        public virtual string Terabytes => "TB";

        public virtual string Petabytes => "PB";

        public virtual string Exabytes => "EB";

        public virtual string Zettabytes => "ZB";

        public virtual string Yottabytes => "YB";

        /// <summary>
        /// Overrides must keep the same placeholders, {0} and {1} here and {0} to {2} in the next
        /// string, because callers fill them by position.
        /// </summary>
        public virtual string FileLockStatus_CheckedOutByCurrentUser => "Your check out will expire on {0} at {1}.";

        public virtual string FileLockStatus_CheckedOutByOther => "{0} checked out this file. The check out will expire on {1} at {2}.";

        public virtual string FileLockStatus_Coauth => "This file is checked out and expires at {0}. This file is currently being edited.";

        public virtual string CheckInStatus_CheckedOutByCurrentUser => "You checked out this file.";

        public virtual string CheckInStatus_CheckedOutByOther => "{0} checked out this file.";

        public virtual string FailedToExecuteAction => "Failed to execute action";

        public virtual string ZoneUnavailable => "Zone is unavailable";

        public virtual string PersonalCloud => "Personal Cloud";
        public virtual string Office365 => "Office 365";

        public virtual string UploadError_Unauthenticated => "You are not authenticated. You will need to re-authenticate before resuming the upload.";

        public static bool IsDefault => Current is DefaultCoreResources;
    }
}
