/*
 * Exception for a sync action that cannot complete because a prerequisite action failed; it keeps
 * the action and names it by SafeName, or a placeholder when null.
 */
namespace MeldaRix.Lorroro
{
    using System;

    public class ActionPrerequesiteFailedException : Exception
    {
        public ActionPrerequesiteFailedException(LorroroSyncAction action) : base($"The action {((action == null) ? "<NULL ACTION>" : action.SafeName)} cannot be completed because one or more prerequisite actions failed.")
        {
            Action = action;
        }

        public LorroroSyncAction Action { get; private set; }
    }
}
