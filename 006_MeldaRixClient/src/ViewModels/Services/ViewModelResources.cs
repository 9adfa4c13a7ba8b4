/*
 * Supplies the default English strings shown by view models as virtual properties, so a subclass
 * can override any of them. Several are composite format strings with numbered placeholders. A
 * static Current holds the active provider: if none has been set, a private empty subclass is
 * created on first read so that the defaults apply. Setting Current also hands the value to
 * CoreAppResources.Current while CoreAppResources.IsDefault is true.
 */
using System.Collections.Generic;
using MeldaRix.Client.Core.Enums;
using System.Resources;
using MeldaRix.Client.Core;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.ViewModels.Services
{
	/// <summary>
	/// Responsible for providing strings to the ViewModel. 
	/// </summary>
	public abstract class ViewModelResources : CoreAppResources
	{
		/// <summary>
		/// The class is abstract, so this empty subclass gives Current a default instance that
		/// returns every base string.
		/// </summary>
		private class DefaultViewModelResources : ViewModelResources
		{

		}

		/// <summary>
		/// Null until Current is first read or set.
		/// </summary>
		private static ViewModelResources current;

		/// <summary>
		/// The new modifier hides CoreAppResources.Current, so code that reads through the base
		/// type gets the base property, not this one.
		/// </summary>
		public static new ViewModelResources Current
		{
			get
			{
				// Creates the default on first read. If null is assigned later, the next read
				// creates a fresh default.
				return current ?? (current = new DefaultViewModelResources());
			}
			set
			{
				// The value is always stored here. The base provider is replaced only while it
				// still holds its default, so a base provider set elsewhere is left alone.
				current = value;

				// if base is default, replace it
				if (CoreAppResources.IsDefault)
					CoreAppResources.Current = value;
			}
		}

    #region Toast Messages

    /// <summary>
    /// There are separate texts for deleting one item and deleting several.
    /// </summary>
    public virtual string Toast_ItemDeletedSuccessfully { get { return "Item deleted successfully"; } }
    public virtual string Toast_ItemsDeletedSuccessfully { get { return "Items deleted successfully"; } }

    #endregion

    #region Queue

    /// <summary>
    /// Queue position templates: string.Format with 3 and 10 gives "3 of 10". The waiting variant
    /// wraps the same pair, giving "Waiting (3 of 10)".
    /// </summary>
    public virtual string Page_Queue_DownloadInProgress { get { return "{0} of {1}"; } }
		public virtual string Page_Queue_UploadInProgress { get { return "{0} of {1}"; } }
		public virtual string Page_Queue_WaitingInProgress { get { return "Waiting ({0} of {1})"; } }
		public virtual string Page_Queue_Waiting { get { return "Waiting"; } }
		public virtual string ErrorTransferringItem { get { return "Error transferring item"; } }

		/// <summary>
		/// Display names for permission levels. Upload Only and View Only are separate strings from
		/// the plain Upload and View.
		/// </summary>
		public virtual string UserPermissionsAdmin { get { return "Admin"; } }
		public virtual string UserPermissionsDelete { get { return "Delete"; } }
		public virtual string UserPermissionsDownload { get { return "Download"; } }
		public virtual string UserPermissionsOwner { get { return "Owner"; } }
		public virtual string UserPermissionsUpload { get { return "Upload"; } }
		public virtual string UserPermissionsUploadOnly { get { return "Upload Only"; } }
		public virtual string UserPermissionsView { get { return "View"; } }
		public virtual string UserPermissionsViewOnly { get { return "View Only"; } }
		public virtual string UserPermissionsCustom { get { return "Custom"; } }

		#endregion

		#region Notes

		/// <summary>
		/// The 4000 figure is only text, and nothing in this class enforces a length.
		/// </summary>
		public virtual string NotesTooLongError { get { return "Note cannot be more than 4000 characters."; } }

		#endregion

		#region Certificate

		/// <summary>
		/// The three certificate texts cover an invalid or expired date, a host name mismatch and
		/// an invalid authority, with the last named SelfSigned.
		/// </summary>
		public virtual string CertificateExpired { get { return "The date in the certificate is invalid or has expired"; } }
		public virtual string CertificateBadHost { get { return "The host name in the certificate is invalid or does not match"; } }
		public virtual string CertificateSelfSigned { get { return "The certificate authority is invalid or incorrect"; } }

		#endregion

		#region Upload Error Messages
		/// <summary>
		/// UploadError_FileCheckedOut and UploadError_FileExists feed the two upload-blocked error
		/// messages.
		/// </summary>
		public virtual string UploadError_FileCheckedOut { get { return "A file with this name exists and is checked out by another user."; } }
		public virtual string UploadError_FileExists { get { return "A file with this name already exists."; } }
		public virtual string UploadError_NotAllowed { get { return "You do not have permission to upload to the selected folder."; } }
		public virtual string UploadError_NotFound { get { return "The selected folder could not be found. It may have been deleted."; } }
		#endregion

		#region Queue Error Messages
		/// <summary>
		/// {0} is a number of seconds: 30 gives "Failed. Retrying in 30s.".
		/// </summary>
		public virtual string QueueError_Retrying { get { return "Failed. Retrying in {0}s."; } }
		public virtual string QueueError_RetryingWhenOnline { get { return "Failed. Retrying when online."; } }
		#endregion

		#region Settings
		/// <summary>
		/// {0} is a percentage and {1} a size in gigabytes: 42 and 100 give "Storage used 42% of
		/// 100GB".
		/// </summary>
		public virtual string Page_Settings_StorageUsed { get { return "Storage used {0}% of {1}GB"; } }
		/// <summary>
		/// {0} takes the whole size text, because the template adds no unit.
		/// </summary>
		public virtual string Page_Settings_OfflineFileSize { get { return "Total Size: {0}"; } }
		#endregion

		#region Authentication

		public virtual string InvalidAuthenticationToken { get { return "Unable to login to your account. Your access tokens might be expired or revoked. You will need to re-login manually."; } }

		/// <summary>
		/// A general login error, separate from the expired or revoked token text above.
		/// </summary>
		public virtual string AuthenticationError { get { return "An unexpected error has occurred. Please log in to continue."; } }

		#endregion

		#region Workflows

		/// <summary>
		/// Awaiting your approval
		/// </summary>
		public virtual string Workflows_AwaitingYourApproval { get { return "Awaiting your approval"; } }
		/// <summary>
		/// Awaiting your feedback
		/// </summary>
		public virtual string Workflows_AwaitingYourFeedback { get { return "Awaiting your feedback"; } }
		/// <summary>
		/// Waiting on [user name] for approval
		/// </summary>
		public virtual string Workflows_WaitingForApproval { get { return "Waiting on {0} for approval"; } }
		/// <summary>
		/// Waiting on [user name] for feedback
		/// </summary>
		public virtual string Workflows_WaitingForFeedback { get { return "Waiting on {0} for feedback"; } }
		/// <summary>
		/// [user name] submitted feedback
		/// </summary>
		public virtual string Workflows_OneSubmittedFeedback { get { return "{0} submitted feedback"; } }
		/// <summary>
		/// In progress: [status]
		/// </summary>
		public virtual string Workflows_InProgressFormat { get { return "In progress: {0}"; } }
		/// <summary>
		/// [user name] approved
		/// </summary>
		public virtual string Workflows_OneApproved { get { return "{0} approved"; } }
		/// <summary>
		/// [count]/[total] have approved (singular)
		/// </summary>
		public virtual string Workflows_ApprovedCountSingular { get { return "{0}/{1} have approved"; } }
		/// <summary>
		/// [count]/[total] have approved (plural)
		/// </summary>
		public virtual string Workflows_ApprovedCountPlural { get { return "{0}/{1} have approved"; } }
		/// <summary>
		/// [count]/[total] have submitted feedback (singular)
		/// </summary>
		public virtual string Workflows_FeedbackCountSingular { get { return "{0}/{1} have submitted feedback"; } }
		/// <summary>
		/// [count]/[total] have submitted feedback (plural)
		/// </summary>
		public virtual string Workflows_FeedbackCountPlural { get { return "{0}/{1} have submitted feedback"; } }
		/// <summary>
		/// Rejected by [user name]
		/// </summary>
		public virtual string Workflows_RejectedBy { get { return "Rejected by {0}"; } }
		/// <summary>
		/// Rejected
		/// </summary>
		public virtual string Workflows_Rejected { get { return "Rejected"; } }
		/// <summary>
		/// Cancelled
		/// </summary>
		public virtual string Workflows_Cancelled { get { return "Cancelled"; } }
		/// <summary>
		/// [user name], +[number] others
		/// </summary>
		public virtual string Workflows_ParticipantSummary { get { return "{0}, +{1} others"; } }
		/// <summary>
		/// In progress
		/// </summary>
		public virtual string Workflows_InProgress { get { return "In progress"; } }
		/// <summary>
		/// Feedback submitted
		/// </summary>
		public virtual string Workflows_FeedbackSubmitted { get { return "Feedback submitted"; } }
		/// <summary>
		/// Feedback ended
		/// </summary>
		public virtual string Workflows_FeedbackEnded { get { return "Feedback ended"; } }
		/// <summary>
		/// [user name] requested changes
		/// </summary>
		public virtual string Workflows_RequestedChanges { get { return "{0} requested changes"; } }
		#endregion
	}
}
