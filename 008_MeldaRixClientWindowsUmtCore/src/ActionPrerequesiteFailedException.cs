using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using System;

namespace MeldaRix.Client.Windows.Umt.Core
{
    /// <summary>
    /// Exception used to indicate when <see cref="IUserManagementAction.Execute(MeldaRix.Client.Windows.Umt.Core.Services.IMeldaRixDataProvider)"/> has been called, but one of the ancestors in <see cref="IUserManagementAction.Prerequisites"/> failed.
    /// </summary>
    public class ActionPrerequesiteFailedException : Exception
    {
        /// <summary>
        /// Create a new <see cref="ActionPrerequesiteFailedException"/>
        /// </summary>
        /// <param name="action">The <see cref="IUserManagementAction"/> that can not be completed due to a prerequisite action failing.</param>
        public ActionPrerequesiteFailedException(IUserManagementAction action)
            : base("The action " + (action == null ? "<NULL ACTION>" : action.SafeName) + " cannot be completed because one or more prerequisite actions failed.")
        {
            // May be null; the message then shows a placeholder instead of the action's SafeName.
            Action = action;
        }

        /// <summary>
        /// The <see cref="IUserManagementAction"/> that couldn't be completed because an ancestor in <see cref="IUserManagementAction.Prerequisites"/> failed.
        /// </summary>
        public IUserManagementAction Action
        {
            // Set only by the constructor, so it always refers to the action passed at creation,
            // including null.
            get;
            private set;
        }
    }
}
