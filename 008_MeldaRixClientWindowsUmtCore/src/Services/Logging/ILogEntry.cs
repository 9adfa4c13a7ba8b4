/*
 * Base contract for log entries, carrying only a Serilog event level.
 */
using Serilog.Events;

namespace MeldaRix.Client.Windows.Umt.Core.Services.Logging
{
	public interface ILogEntry
	{
		LogEventLevel LogLevel { get; }
	}
}
