/*
 * Immutable log entry pairing a message with a Serilog level, which is Information unless another
 * level is passed.
 */
using MeldaRix.Client.Core;
using Serilog.Events;

namespace MeldaRix.Client.Windows.Umt.Core.Services.Logging
{
    public class MessageLogEntry : ILogEntry
    {
        public MessageLogEntry([NotNull] string message, LogEventLevel level = LogEventLevel.Information)
        {
            Message = message;
            LogLevel = level;
        }

        public LogEventLevel LogLevel { get; }
        public string Message { get; }
    }
}
