/*
 * Writes log entries from the UMT core to a per-day text file through a Serilog logger that the
 * constructor builds once. Report picks a message template for each entry type. Error entries go
 * through the exception overload, so they also reach the optional error reporting service. Each
 * event reaches the private sink, which formats it, appends it to umt.log and echoes it to the
 * console when LogToConsole is set. The day folder is chosen at construction, so a provider still
 * running after midnight keeps writing into the folder of the day it was created.
 */
using System;
using System.IO;
using MeldaRix.Client.Core.Services.ErrorReporting;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace MeldaRix.Client.Windows.Umt.Core.Services.Logging
{
    /// <summary>
    /// Writes the UMT log through Serilog to umt.log in today's folder under Configuration.LogsPath.
    /// </summary>
    public class UmtLoggingProvider : IUmtLoggingProvider
    {
        /// <summary>
        /// Built once in the constructor, which is the only time the debug-level setting is read; a
        /// change to that setting takes effect only in a new provider.
        /// </summary>
        private readonly Logger log;

        public UmtLoggingProvider(string logsRootFolderPath = null)
        {
            LogsRootFolderPath = logsRootFolderPath ?? Configuration.LogsPath;
            // Uses the local date in yyyy-MM-dd form followed by " Logs", so folders sort by day
            // when listed by name.
            DailyLogFolderName = DateTime.Now.ToString("yyyy-MM-dd") + " Logs";
            CurrentLogFolderPath = Path.Combine(LogsRootFolderPath, DailyLogFolderName);
            // Created before the logger so the first append finds its folder; CreateDirectory does
            // nothing when the folder already exists.
            Directory.CreateDirectory(CurrentLogFolderPath);
            // Events below Information, such as Debug, are dropped unless debug logging is enabled
            // in local configuration.
            log = new LoggerConfiguration()
                .MinimumLevel.Is(LocalConfig.LoadEnableDebugLevelLogging() ? LogEventLevel.Debug : LogEventLevel.Information)
                .WriteTo.Sink(new TextSink(this, Path.Combine(CurrentLogFolderPath, "umt.log")))
                .CreateLogger();
        }

        public string LogsRootFolderPath { get; }
        public string CurrentLogFolderPath { get; }
        public string DailyLogFolderName { get; }
        public bool LogToConsole { get; set; }
        public IErrorReportingService ErrorReportingService { get; set; }

        public void Report(ILogEntry entry)
        {
            switch (entry)
            {
                // Errors go through the exception overload, so they are both logged and passed to
                // ErrorReportingService.
                case ErrorLogEntry e: Report(e.Error, e.Message, e.IsFatal); break;
                case MessageLogEntry m: Report(m.Message, m.LogLevel); break;
                // The :l format writes the strings without surrounding quotes.
                case IConfigChangeLogEntry c: log.Write(c.LogLevel, "CONFIG: {Short:l} | {Detail:l}", c.ShortMessage, c.DetailMessage); break;
                case IMeldaRixActionLogEntry a: log.Write(a.LogLevel, "ACTION: {Short:l} | {Detail:l}", a.ShortDescription, a.DetailedDescription); break;
                // Any other entry is written at its own level, rendered from the entry object
                // itself.
                default: log.Write(entry.LogLevel, "{Entry}", entry); break;
            }
        }

        public void Report(string message, LogEventLevel level = LogEventLevel.Information) => log.Write(level, "{Message:l}", message);

        public void Report(Exception ex, string message = null, bool isfatal = false)
        {
            // Uses Fatal or Error level, and falls back to the exception's own message when
            // message is null. The exception is attached, so the sink's {Exception} token prints
            // it after the message line.
            log.Write(isfatal ? LogEventLevel.Fatal : LogEventLevel.Error, ex, "{Message:l}", message ?? ex.Message);
            // Runs only after the log write, and is skipped when no service is set.
            ErrorReportingService?.HandledException(ex, isfatal);
        }

        private sealed class TextSink : ILogEventSink
        {
            /// <summary>
            /// Each event becomes a millisecond timestamp, a three-letter upper-case level and the
            /// message, followed by the exception text when there is one.
            /// </summary>
            private readonly MessageTemplateTextFormatter format = new MessageTemplateTextFormatter("{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message}{NewLine}{Exception}");
            private readonly UmtLoggingProvider owner;
            private readonly string path;

            public TextSink(UmtLoggingProvider owner, string path)
            {
                this.owner = owner;
                this.path = path;
            }

            public void Emit(LogEvent logEvent)
            {
                var text = new StringWriter();
                format.Format(logEvent, text);
                // Locking the sink instance serialises the open-append-close of concurrent calls
                // within this process, so their lines do not interleave.
                lock (this)
                {
                    File.AppendAllText(path, text.ToString());
                }
                // The console echo runs outside the lock and uses the same formatted text.
                if (owner.LogToConsole)
                    Console.Write(text.ToString());
            }
        }
    }
}
