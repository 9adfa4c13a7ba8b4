/*
 * Implements the logger interface by discarding every message at every level. LogLevel only stores
 * what is assigned and filters nothing. Because each method is virtual, a subclass can override
 * just the levels it wants to capture, such as errors, and leave the rest silent.
 */
using System;
using MeldaRix.Api.Client.Logging;

namespace MeldaRix.Client.Core.Services
{
    public class LoggerStub : ILogger
    {
        public LogLevel LogLevel { get; set; }

        public bool LogCallerMember
        {
            get { return false; }
        }

        public virtual void Debug(Exception exception, string message) { }

        public virtual void Debug(string message) { }

        public virtual void Error(Exception exception, string message) { }

        public virtual void Error(string message) { }

        public virtual void Fatal(Exception exception, string message) { }

        public virtual void Fatal(string message) { }

        public virtual void Info(Exception exception, string message) { }

        public virtual void Info(string message) { }

        public virtual void Trace(Exception exception, string message) { }

        public virtual void Trace(string message) { }

        public virtual void Warn(Exception exception, string message) { }

        public virtual void Warn(string message) { }
    }
}
