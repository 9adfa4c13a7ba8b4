using System;

namespace MeldaRix.Client.Windows.AD
{
    /// <summary>
    /// Diagnostic profiler interface.
    /// </summary>
    public interface IDiagnosticProfiler
    {
        /// <summary>
        /// Adds a profiler event.
        /// </summary>
        /// <param name="format">A formatted string describing the event.</param>
        /// <param name="args">Any parameters for the format string.</param>
        void AddEvent(String format, params Object[] args);

        /// <summary>
        /// Adds a profiler event based on an exception instance.
        /// </summary>
        /// <param name="ex">The exception instance.</param>
        void AddEvent(Exception ex);

        /// <summary>
        /// Marks the start of a profiling block
        /// </summary>
        /// <param name="format">A formatted string describing the event.</param>
        /// <param name="args">Any parameters for the format string.</param>
        void BeginTransaction(String format = null, params Object[] args);

        /// <summary>
        /// Marks the end of a profiling block.
        /// </summary>
        /// <param name="format">A formatted string describing the event.</param>
        /// <param name="args">Any parameters for the format string.</param>
        void EndTransaction(String format = null, params Object[] args);

        /// <summary>
        /// Gets the elapsed time.
        /// </summary>
        long Elapsed { get; }
    }
}
