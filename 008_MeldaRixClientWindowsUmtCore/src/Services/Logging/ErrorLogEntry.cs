/*
 * Wraps an exception and an optional message as a log entry whose level is Fatal when marked fatal
 * and Error otherwise; all values are fixed at construction.
 */
using MeldaRix.Client.Core;
using Serilog.Events;
using System;

namespace MeldaRix.Client.Windows.Umt.Core.Services.Logging
{
    public class ErrorLogEntry : ILogEntry
    {
        public ErrorLogEntry([NotNull] Exception ex, string message = null, bool isfatal = false)
        {
            Error = ex;
            Message = message;
            IsFatal = isfatal;
        }

        public Exception Error { get; }
        public string Message { get; }
        public bool IsFatal { get; }
        public LogEventLevel LogLevel => IsFatal ? LogEventLevel.Fatal : LogEventLevel.Error;
    }
}
