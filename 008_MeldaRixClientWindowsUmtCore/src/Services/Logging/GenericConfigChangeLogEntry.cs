/*
 * Log entry for configuration changes, always at Information level, with a required short message
 * and an optional detail message.
 */
using NullGuardEx;
using Serilog.Events;
using System;

namespace MeldaRix.Client.Windows.Umt.Core.Services.Logging
{
    public class GenericConfigChangeLogEntry : IConfigChangeLogEntry, ILogEntry
    {
        public GenericConfigChangeLogEntry([CheckNull] string shortMessage, string detailMessage = null)
        {
            // A null short message throws ArgumentNullException, so both properties are always
            // set.
            if (shortMessage == null)
            {
                throw new ArgumentNullException(nameof(shortMessage), "[NullGuardEx] shortMessage is null.");
            }
            ShortMessage = shortMessage;
            // When no detail is given, the short message doubles as the detail, so DetailMessage
            // is never null.
            DetailMessage = detailMessage ?? shortMessage;
        }


        public LogEventLevel LogLevel => LogEventLevel.Information;
        public string ShortMessage { get; }
        public string DetailMessage { get; }
    }
}
