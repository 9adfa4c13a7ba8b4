/*
 * Carries the Serilog level that logging is to be switched to.
 */
using Serilog.Events;

namespace MeldaRix.Client.Windows.Umt.Core.Services.Logging
{
    public class ChangeLogLevelMessage
    {
        public LogEventLevel NewLevel { get; set; }

        public ChangeLogLevelMessage(LogEventLevel newLevel)
        {
            this.NewLevel = newLevel;
        }
    }
}
