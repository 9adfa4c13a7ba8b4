/*
 * Contract for a profiler that logs events from format strings or exceptions, brackets work in
 * transactions and reports elapsed time.
 */
using System;

namespace MeldaRix.Lorroro
{
    public interface IDiagnosticProfiler
    {
        void AddEvent(string format, params object[] args);
        void AddEvent(Exception ex);
        void BeginTransaction(string format = null, params object[] args);
        void EndTransaction(string format = null, params object[] args);

        long Elapsed { get; }
    }

}
