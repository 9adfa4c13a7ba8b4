/*
 * Adapts a user management action into an action log entry. A failed action is logged at Error
 * with a "FAILED: " prefix, and its detail lists the change descriptions and then any errors.
 */
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using Serilog.Events;

namespace MeldaRix.Client.Windows.Umt.Core.Services.Logging
{
    public class UserManagementActionLogEntry : IMeldaRixActionLogEntry
    {
        public UserManagementActionLogEntry(IUserManagementAction action)
        {
            Action = action;
        }

        public IUserManagementAction Action { get; }
        public LogEventLevel LogLevel => Action.Failed ? LogEventLevel.Error : LogEventLevel.Information;
        public string ShortDescription => (Action.Failed ? "FAILED: " : string.Empty) + Action.SafeDescription;
        /// <summary>
        /// Example: changes A and B with error E give "A | B | E"; with no errors it is just "A |
        /// B".
        /// </summary>
        public string DetailedDescription => string.Join(" | ", Action.ChangeDescriptions) + (Action.Errors.Count > 0 ? " | " + string.Join(" | ", Action.Errors) : string.Empty);
    }
}
