namespace MeldaRix.Lorroro
{
using System;

    /// <summary>
/// The most primitive interface for AD objects (users, nodes) obtained from lazy loading a <see cref="IUserDirectory"/> instance
/// </summary>
    public interface IADObject : IDisposable
    {
        /// <summary>
        /// The objects immutable unique identifier in the underlying AD system.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// The object's display name.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// An optional <see cref="IDiagnosticProfiler"/> instance.
        /// </summary>
        IDiagnosticProfiler Profiler { get; set; }
    }
}
