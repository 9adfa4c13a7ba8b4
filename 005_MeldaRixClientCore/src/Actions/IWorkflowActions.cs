/*
 * Declares workflow actions: creating a workflow for a file, whose result pairs the Workflow with
 * a Uri, and paging workflows for a DashboardView by skip count and ordering.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.Core.Actions
{
    public interface IWorkflowActions
    {
        bool CanCreateWorkflow(CapabilityService capabilities, Item item);

        Task<ActionResult<Tuple<Workflow, Uri>>> CreateWorkflowAsync(
            WorkflowType type, File file, IEnumerable<WorkflowParticipant> contacts, DateTime due,
            string message = null, bool restartOnNewVersion = true);

        Task<ActionResult<ODataFeed<Workflow>>> GetWorkflows(DashboardView dashboardView, int skip, string orderBy);
    }
}
