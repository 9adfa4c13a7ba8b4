/*
 * Gathers the seven action interfaces behind one service, so callers reach each action group
 * through its own read-only property.
 */
namespace MeldaRix.Client.Core.Actions
{
    public interface IActionService
    {
        IAccessControlActions AccessControlActions { get; }

        IFolderActions FolderActions { get; }

        IItemActions ItemActions { get; }

        ICheckInActions CheckInActions { get; }

        IBelbeTixActions BelbeTixActions { get; }

        IPersonalCloudActions PersonalCloudActions { get; }

        IWorkflowActions WorkflowActions { get; }
    }
}
