/*
 * Checks whether a document workflow may be created, and creates and lists workflows through the
 * API client held by the app service. CanCreateWorkflow combines an account preference, loaded
 * capabilities, the item's zone and the connection's modify capability into a yes or no answer.
 * CreateWorkflowAsync sends an analytics event, creates an approval or feedback workflow, then
 * requests its sharing link. GetWorkflows fetches a page of initiated or shared workflows. Both
 * async methods make their requests inside a SafeAction and return its ActionResult.
 */
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Core.Services.Connection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MeldaRix.Client.Core.Actions
{
    public class WorkflowActions : IWorkflowActions
    {
        /// <summary>
        /// Supplies the current user's preferences, the connection state, reporting and the API
        /// client to every method here.
        /// </summary>
        protected readonly ICoreAppService AppService;

        public WorkflowActions(ICoreAppService appService)
        {
            AppService = appService;
        }

        public bool CanCreateWorkflow(CapabilityService capabilities, Item item)
        {
            // The null-conditional chain yields null when any link is missing, and only true
            // passes the check below, so a missing user, account or preferences counts as
            // disabled.
            var isWorkflowEnabled = AppService.CurrentUser?.Account?.Preferences?.EnableDocumentApprovalWorkflow;
            if (isWorkflowEnabled != true || !capabilities.IsLoaded || !capabilities.SupportsWorkflows())
                return false;

            //Cannot create workflow in HIPAA zone
            if (item.Zone != null)
            {
                // Zone rules take precedence over the connection check. A HIPAA zone refuses, and
                // a legal zone answers from the cloud-rendering preference alone. For example, a
                // legal zone with that preference null gives false even on a writable connection.
                if (item.Zone.IsHIPAAZone == true)
                {
                    return false;
                }
                else if (item.Zone.ZoneType == ZoneType.LegalZone)
                {
                    bool? isCloudRendering = AppService.CurrentUser?.Account?.Preferences?.EnableMeldaRixCloudRendering;
                    if (isCloudRendering == true)
                        return true;
                    return false;
                }
            }

            // Items with no zone, or with a zone that is neither HIPAA nor legal, are creatable
            // only when the connection can execute modify requests.
            return AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests);
        }

        public async Task<ActionResult<Tuple<Workflow, Uri>>> CreateWorkflowAsync(WorkflowType type, File file, IEnumerable<WorkflowParticipant> contacts, DateTime due, string message = null, bool restartOnNewVersion = true)
        {
            return await new SafeAction<Tuple<Workflow, Uri>>(async delegate
            {
                // The event is sent before any request, so it is recorded even when creation later
                // fails.
                AppService.ReportingService.SendEvent(EventAction.GetCreateWorkflow(type, MeldaRixAnalyticsService.GetLowercasePathExtension(file.FileName)));

                // A null contacts sequence leaves Participants null rather than an empty list.
                var parameters = new CreateWorkflowParams
                {
                    Due = due,
                    Participants = contacts?.ToList(),
                    Message = message,
                    RestartOnNewVersion = restartOnNewVersion
                };

                // A client that is not an IInternalMeldaRixClient gives null here, and the first
                // member access then throws inside the safe action.
                var client = AppService.MeldaRixClient as IInternalMeldaRixClient;
                Workflow workflow;
                switch (type)
                {
                    case WorkflowType.Approval:
                        workflow = await client.Workflows.CreateApproval(file.GetObjectUri(), parameters).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        break;
                    case WorkflowType.Feedback:
                        workflow = await client.Workflows.CreateFeedback(file.GetObjectUri(), parameters).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        break;
                    default:
                        // Any other enum value throws here, before any workflow or link request is
                        // made. The cast puts the numeric value in the message.
                        throw new InvalidOperationException($"Unsupported workflow type: {(int)type}");
                }

                //Create link for sharing
                var workflowLink = await client.Workflows.GetLink(workflow.url).ExecuteAsync().ConfigureAwait(false);

                // The pair holds the created workflow and its share link. new Uri throws if the
                // link text is not an absolute URI.
                return new Tuple<Workflow, Uri>(workflow, new Uri(workflowLink.Link));
            });
        }

        public async Task<ActionResult<ODataFeed<Workflow>>> GetWorkflows(DashboardView dashboardView, int skip, String orderBy)
        {
            // The cast happens outside SafeAction, but its result is only dereferenced inside the
            // delegates.
            var client = AppService.MeldaRixClient as IInternalMeldaRixClient;
            // Only Initiated selects initiated workflows, and every other view falls back to
            // shared ones. Both queries expand Participants and pass skip and orderBy through
            // unchanged, so paging is by offset.
            switch (dashboardView)
            {
                case DashboardView.Initiated:
                    return await new SafeAction<ODataFeed<Workflow>>(async delegate
                    {
                        return await client.Workflows.GetInitiated().Expand("Participants").Skip(skip).OrderBy(orderBy).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    });
                default:
                    return await new SafeAction<ODataFeed<Workflow>>(async delegate
                    {
                        return await client.Workflows.GetShared().Expand("Participants").Skip(skip).OrderBy(orderBy).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    });
            }
        }
    }
}
