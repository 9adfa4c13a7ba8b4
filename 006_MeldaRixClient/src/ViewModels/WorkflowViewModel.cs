/*
 * Presents one Workflow for display. Load stores it, and the Workflow setter clears the cached
 * participant summary and raises change notifications for every derived property. The derived
 * properties read the model on each access, so Load must run before they are read. StatusSummary
 * chooses a localized sentence from the workflow status and its reviewers, passing the completed
 * and in-progress cases to GetCompletedStatusString and GetInProgressStatusString. Both helpers
 * rely on StatusSummary having replaced a null participant list.
 */
using System;
using MeldaRix.Api.Client.Models;
using System.Linq;
using MeldaRix.Client.ViewModels.Services;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Services;

namespace MeldaRix.Client.ViewModels
{
    /// <summary>
    /// ViewModel for Workflows that are active for the user
    /// </summary>
    public class WorkflowViewModel : SFViewModelBase 
    {
        #region Constructors
        
        public WorkflowViewModel(IAppService appService)
            : base(appService)
        {
        }        
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Loading the same workflow again still sets IsLoaded but raises no property
        /// notifications, because the setter returns early.
        /// </summary>
        public void Load(Workflow workflow)
        {
            Workflow = workflow;
            IsLoaded = true;
        }

        #endregion
        
        #region Private Instance Variables
        private Workflow workflow;
        #endregion

        #region Public Properties
        public Workflow Workflow
        {
            get { return workflow; }
            private set
            {
                if (workflow == value)
                    return;
                workflow = value;
                // Cleared before the notifications go out, so a handler that reads
                // ParticipantSummary in response gets text built from the new workflow.
                participantSummary = null;
                OnPropertyChanged("FileName");
                OnPropertyChanged("Status");
                OnPropertyChanged("StatusSummary");
                OnPropertyChanged("ParticipantSummary");
                OnPropertyChanged("LastActive");
                OnPropertyChanged("DueDate");
                OnPropertyChanged("HasComments");
                OnPropertyChanged("Version");
                OnPropertyChanged("Workflow");
            }
        }
        /// <summary>
        /// Cached on first read of ParticipantSummary and reset when Workflow
        /// changes.
        /// </summary>
        private string participantSummary;

        /// <summary>
        /// Name of the workflow file
        /// </summary>
        public string FileName { get { return Workflow.DisplayName; } }

        /// <summary>
        /// Status of the workflow file
        /// </summary>
        public WorkflowStatus Status
        {
            get
            {
                // A status whose Enum is null counts as in progress.
                return Workflow.Status.Enum ?? WorkflowStatus.InProgress;
            }
        }

        /// <summary>
        /// The status summary for the current workflow, describes state of workflow
        /// </summary>
        public string StatusSummary
        {
            get
            {
                // Replaces a null list on the model itself, so this getter and the two helpers it
                // calls can use Any and Where without null checks. After this, ParticipantSummary
                // sees an empty list and returns an empty string instead of null.
                if (Workflow.Participants == null)
                    Workflow.Participants = new WorkflowParticipant[0];
                switch (Status)
                {
                    case WorkflowStatus.InProgress:
                        return GetInProgressStatusString();

                    case WorkflowStatus.Completed:
                        return GetCompletedStatusString();

                    case WorkflowStatus.Rejected:
                        var rejectors = Workflow.Participants.Where(i=> i.Status == WorkflowStatus.Rejected).ToList();
                        // Only a single rejector is named; with none or several, the generic
                        // rejected text is used.
                        if (rejectors.Count == 1)
                            return string.Format(ViewModelResources.Current.Workflows_RejectedBy, rejectors[0].Contact.GetDisplayName());
                        return ViewModelResources.Current.Workflows_Rejected;

                    case WorkflowStatus.Cancelled:
                        return ViewModelResources.Current.Workflows_Cancelled;
                    // Any other status value, such as ChangesRequested, gives an empty summary.
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// The text for workflow feed items that are completed
        /// </summary>
        /// <returns></returns>
        private string GetCompletedStatusString()
        {
            // A workflow with no participants at all ends here, whatever its type.
            if (!Workflow.Participants.Any())
                return ViewModelResources.Current.Workflows_FeedbackEnded;

            var reviwers = Workflow.Participants.Where(i => i.Role == WorkflowRole.Reviewer).ToList();
            // Approvers are reviewers whose own status is Completed; participants in other roles
            // are left out of both lists.
            var approvers = reviwers.Where(i => i.Status == WorkflowStatus.Completed).ToList();

            if(approvers.Count == 1)
            {
                switch(Workflow.WorkflowType.Enum)
                {
                    case WorkflowType.Approval:
                        return string.Format(ViewModelResources.Current.Workflows_OneApproved, approvers[0].Contact.GetDisplayName());
                    case WorkflowType.Feedback:
                        // Names the one reviewer who completed.
                        return string.Format(ViewModelResources.Current.Workflows_OneSubmittedFeedback, approvers[0].Contact.GetDisplayName());
                    default:
                        break;
                }
            }

            switch (Workflow.WorkflowType.Enum)
            {
                case WorkflowType.Approval:
                    // With 2 of 3 reviewers completed, the plural resource is formatted with 2 and
                    // 3.
                    return string.Format(approvers.Count == 1 ? ViewModelResources.Current.Workflows_ApprovedCountSingular : ViewModelResources.Current.Workflows_ApprovedCountPlural, approvers.Count, reviwers.Count);
                case WorkflowType.Feedback:
                    // This is also true when no participant is a reviewer, since both counts are
                    // 0, which gives the submitted text.
                    if(approvers.Count == reviwers.Count)
                        return ViewModelResources.Current.Workflows_FeedbackSubmitted;
                    return ViewModelResources.Current.Workflows_FeedbackEnded;
                default:
                    return "";
            }
        }

        /// <summary>
        /// The text for workflow feed items that are in progress
        /// </summary>
        /// <returns></returns>
        public string GetInProgressStatusString()
        {
            // Expects Participants to be non-null, as StatusSummary ensures before calling it.
            if (!Workflow.Participants.Any())
                return ViewModelResources.Current.Workflows_InProgress;

            var reviwers = Workflow.Participants.Where(i => i.Role == WorkflowRole.Reviewer).ToList();

            // If the current user is among the reviewers, this case wins over every other one,
            // whatever that reviewer's status; any type other than Approval gets the feedback
            // wording.
            if (reviwers.Any(i => i.Contact.Id == AppService.CurrentUser.Id))
            {
                if (Workflow.WorkflowType.Enum != WorkflowType.Approval)
                    return ViewModelResources.Current.Workflows_AwaitingYourFeedback;
                return ViewModelResources.Current.Workflows_AwaitingYourApproval;
            }
            // Only the first reviewer who requested changes is named, even if several did.
            var ChangesRequested = reviwers.FirstOrDefault(i => i.Status == WorkflowStatus.ChangesRequested);
            if (ChangesRequested != null)
                return string.Format(ViewModelResources.Current.Workflows_RequestedChanges, ChangesRequested.Contact.GetDisplayName());
            // A lone reviewer is named; for Feedback, the wording depends on whether that reviewer
            // has moved past InProgress.
            if(reviwers.Count == 1)
            {
                switch (Workflow.WorkflowType.Enum)
                {
                    case WorkflowType.Approval:
                        return string.Format(ViewModelResources.Current.Workflows_WaitingForApproval, reviwers[0].Contact.GetDisplayName());
                    case WorkflowType.Feedback:
                        return string.Format(reviwers[0].Status != WorkflowStatus.InProgress ? ViewModelResources.Current.Workflows_OneSubmittedFeedback : ViewModelResources.Current.Workflows_WaitingForFeedback, reviwers[0].Contact.GetDisplayName());
                    default:
                        break;
                }
            }

            var vms = ViewModelResources.Current;
            // Counts reviewers who have moved past InProgress; this local participantSummary is
            // separate from the cached field of the same name.
            var participantCount = reviwers.Count(i=> i.Status != WorkflowStatus.InProgress);
            var participantSummary = ""; 
            switch (Workflow.WorkflowType.Enum)
            {
                case WorkflowType.Approval:
                    participantSummary = participantCount == 1 ? vms.Workflows_ApprovedCountSingular : vms.Workflows_ApprovedCountPlural;
                    break;
                case WorkflowType.Feedback:
                    participantSummary = participantCount == 1 ? vms.Workflows_FeedbackCountSingular : vms.Workflows_FeedbackCountPlural;
                    break;
                default:
                    break;
            }

            // With 3 reviewers and 2 done in a Feedback workflow, the plural feedback format gets
            // 2 and 3. For a type with no case above, the format string stays empty, so only the
            // in-progress wrapper text remains.
            participantSummary = string.Format(participantSummary, participantCount, reviwers.Count); //2 of x have reviewed

            return string.Format(vms.Workflows_InProgressFormat, participantSummary);
        }

        /// <summary>
        /// List of comma seperated workflow participants, with albe to have a "+x" if there are more than 3 participants
        /// </summary>
        public string ParticipantSummary
        {
            get
            {
                // Built once and kept until the Workflow setter clears it; while Participants is
                // null, nothing is cached and null is returned on each read.
                if (participantSummary == null && Workflow.Participants != null)
                {
                    // Trim removes only leading or trailing commas, not the spaces of the
                    // separator.
                    var summary = string.Join(", ", Workflow.Participants.Take(3).Select(i => i.Contact.GetDisplayName())).Trim(',');

                    // With 5 participants, the first three names are shown and the resource is
                    // formatted with 2 for the rest.
                    if (Workflow.Participants.Count() < 4)
                        participantSummary = summary;
                    else
                        participantSummary = string.Format(ViewModelResources.Current.Workflows_ParticipantSummary, summary, Workflow.Participants.Count() - 3);
                }
                return participantSummary;
            }
        }

        /// <summary>
        /// Date and time of the lest time the workflow got an update or comment
        /// </summary>
        public DateTime? LastActive
        {
            get
            {
                // A null date counts as DateTime.MinValue in the comparison, so the later of the
                // two is returned. On a tie the comment time wins, and null comes back only when
                // both are null.
                return (Workflow.LastStatusUpdate.GetValueOrDefault() > Workflow.LastComment.GetValueOrDefault() ? Workflow.LastStatusUpdate : Workflow.LastComment);
            }
        }

        /// <summary>
        /// When the workflow is due
        /// </summary>
        public DateTime? DueDate
        {
            get
            {
                return Workflow.Due;
            }
        }

        /// <summary>
        /// If the workflow file has comments associated with it
        /// </summary>
        public bool HasComments
        {
            get
            {
                // Depends only on whether a last-comment time is recorded.
                return Workflow.LastComment != null;
            }
        }

        public int Version
        {
            get
            {
                return Workflow.Version;
            }
        }
        #endregion
    }
}
