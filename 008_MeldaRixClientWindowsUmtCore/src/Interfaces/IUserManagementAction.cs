/*
 * Contract that every user-management action exposes to its callers. It covers identity (type and
 * user/group flags) and display text (descriptions and change lines). It also holds mutable
 * outcome state (commit, validation and prerequisite flags, Result, Errors, MessageForUser) and an
 * ActionService that ExecuteAsync relies on.
 */
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Core.Services;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.Umt.Core.Interfaces
{
    public interface IUserManagementAction
    {
        bool HasBeenCommitted { get; set; }

        UserManagementActionType Type { get; }
        bool IsUserAction { get; }
        bool IsGroupAction { get; }

        string ActionTypeDescription { get; }
        string SafeDescription { get; }
        string SafeName { get; }

        string SourceObjectDescription { get; }
        string SourceRuleDescription { get; }

        IEnumerable<string> ChangeDescriptions { get; }

        bool HasInvalidChanges { get; set; }
        bool HasFailedPrerequisite { get; set; }

        /// <summary>
        /// Indicates that this action failed to execute at runtime.
        /// </summary>
        bool Failed { get; }
        List<string> Errors { get; }

        bool HasMessageForUser { get; }
        string MessageForUser { get; set; }

        /// <summary>
        /// In UserManagementActionBase, assigning a Result whose Success is false is what makes
        /// Failed return true.
        /// </summary>
        ActionResult Result { get; set; }

        Task ExecuteAsync();

        IUserManagementActionService ActionService { get;  set;}
    }
}
