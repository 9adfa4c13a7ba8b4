/*
 * Shared state for all user-management actions. Subclasses set the type flags and descriptions in
 * their constructors and append change lines to the protected list. Callers then record the
 * outcome through Result, Errors, MessageForUser and the status flags. ExecuteAsync in each
 * subclass delegates to ActionService, which callers assign before execution.
 */
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Resources;
using MeldaRix.Client.Windows.Umt.Core.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.Umt.Core.Actions
{
    public abstract class UserManagementActionBase : IUserManagementAction
    {
        public abstract UserManagementActionType Type { get; }

        public abstract bool IsUserAction { get; }

        public abstract bool IsGroupAction { get; }

        public string ActionTypeDescription { get; protected set; }

        public abstract string SafeDescription { get; }
        public abstract string SafeName { get; }

        public string SourceObjectDescription { get; protected set; }
        public string SourceRuleDescription { get; protected set; }

        public IEnumerable<string> ChangeDescriptions => changeDescriptons;
        /// <summary>
        /// The shown subclasses fill this list only from their constructors, and callers see it
        /// read-only through ChangeDescriptions.
        /// </summary>
        protected readonly ICollection<string> changeDescriptons = new List<string>();

        public bool HasBeenCommitted { get; set; }

        public bool HasInvalidChanges { get; set; }
        public bool HasFailedPrerequisite { get; set; }

        /// <summary>
        /// Failed stays false while Result is null, so an action that has not run yet is never
        /// reported as failed.
        /// </summary>
        public bool Failed => Result != null && !(Result.Success);
        public List<string> Errors { get; } = new List<string>();

        public bool HasMessageForUser => !string.IsNullOrEmpty(MessageForUser);
        public string MessageForUser { get; set; }

        public ActionResult Result { get; set; }

        public abstract Task ExecuteAsync();

        /// <summary>
        /// Must be set before ExecuteAsync is called, because every shown subclass dereferences it
        /// without checking for null.
        /// </summary>
        public IUserManagementActionService ActionService { get; set; }
    }
}
