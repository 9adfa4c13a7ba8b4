/*
 * Bundles seven action handlers behind one service, building each in the constructor from the same
 * ICoreAppService, so all of them share that one app service instance.
 */
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.Core.Actions
{
    public class ActionService : IActionService
    {
        public readonly ICoreAppService AppService;

        public ActionService(ICoreAppService appService)
        {
            // Assigned before the handlers are built, since each constructor below reads this
            // field.
            AppService = appService;
            FolderActions = new FolderActions(AppService);
            ItemActions = new ItemActions(AppService);
            AccessControlActions = new AccessControlActions(AppService);
            CheckInActions = new CheckInActions(AppService);
            BelbeTixActions=new BelbeTixActions(AppService);
            PersonalCloudActions = new PersonalCloudActions(AppService);
            WorkflowActions = new WorkflowActions(AppService);
        }

        /// <summary>
        /// Get-only, so each handler is fixed for the service's lifetime once the constructor sets
        /// it.
        /// </summary>
        public IAccessControlActions AccessControlActions { get; }

        public IFolderActions FolderActions { get; }

        public IItemActions ItemActions { get; }
        public ICheckInActions CheckInActions { get; }
        public IBelbeTixActions BelbeTixActions { get; }
        public IPersonalCloudActions PersonalCloudActions { get; }
        public IWorkflowActions WorkflowActions { get; }
    }
}
