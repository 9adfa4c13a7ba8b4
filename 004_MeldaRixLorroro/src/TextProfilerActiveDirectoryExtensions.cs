/*
 * Extension methods that write a labelled, multi-line dump of a DirectoryEntry, PrincipalContext
 * or PrincipalSearcher to an IDiagnosticProfiler. Each one returns at once when the profiler or
 * the target is null. Each also swallows any exception thrown while reading properties, so a dump
 * never throws to its caller, and lines written before the failure stay in the log.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;


namespace MeldaRix.Lorroro
{
    public static class TextProfilerActiveDirectoryExtensions
    {
        /// <summary>
        /// Writes the entry's name, path, schema class, referral option and user name between start
        /// and end markers.
        /// </summary>
        public static void WriteErrorDump(this IDiagnosticProfiler profiler, DirectoryEntry de)
        {
            if (profiler == null || de == null) return;

            try
            {
                profiler.AddEvent("  -> Directory Entry:");
                profiler.AddEvent("     Name:       {0}", de.Name);
                profiler.AddEvent("     Path:       {0}", de.Path);
                profiler.AddEvent("     Class:      {0}", de.SchemaClassName);
                profiler.AddEvent("     Referrals:  {0}", de.Options.Referral);
                profiler.AddEvent("     UserName:   {0}", de.Username);
                profiler.AddEvent("  -> End of Directory Entry Dump <-");
            }
            catch {}
        }

        /// <summary>
        /// Writes the context's name, type, connected server, container and user name.
        /// </summary>
        public static void WriteErrorDump(this IDiagnosticProfiler profiler, PrincipalContext ctx)
        {
            if (profiler == null || ctx == null) return;

            try
            {
                profiler.AddEvent("  -> Principal Context:");
                profiler.AddEvent("     Name:       {0}", ctx.Name);
                profiler.AddEvent("     Type:       {0}", ctx.ContextType);
                profiler.AddEvent("     Server:     {0}", ctx.ConnectedServer);
                profiler.AddEvent("     Container:  {0}", ctx.Container);
                profiler.AddEvent("     UserName:   {0}", ctx.UserName);
                profiler.AddEvent("  -> End of Principal Context Dump <-");
            }
            catch {}
        }

        /// <summary>
        /// Writes the underlying searcher type, then casts the underlying searcher to
        /// DirectorySearcher to list its settings. If the cast fails, it writes a note and returns
        /// without the end marker.
        /// </summary>
        public static void WriteErrorDump(this IDiagnosticProfiler profiler, PrincipalSearcher pSearcher)
        {
            if (profiler == null || pSearcher == null) return;

            try
            {
                profiler.AddEvent("-> Principal Searcher:");
                profiler.AddEvent("    Underlying Searcher Type:  {0}", pSearcher.GetUnderlyingSearcherType());
                var ds = pSearcher.GetUnderlyingSearcher() as DirectorySearcher;
                if (ds == null)
                {
                    profiler.AddEvent("  * Could not get Underlying Directory Searcher");
                    return;
                }

                profiler.AddEvent("    Extended DN:     {0}", ds.ExtendedDN);
                profiler.AddEvent("    Filter:          {0}", ds.Filter);
                profiler.AddEvent("    IsAsync:         {0}", ds.Asynchronous);
                profiler.AddEvent("    Scope:           {0}", ds.SearchScope);
                profiler.AddEvent("    Page Size:       {0}", ds.PageSize);
                profiler.AddEvent("    Client Timeout:  {0}", ds.ClientTimeout);
                profiler.AddEvent("    Sort:            {0}", ds.Sort);
                profiler.AddEvent("    Properties to Load:");
                // Writes one line per property to load; an empty collection leaves only the header
                // line.
                foreach (string prop in ds.PropertiesToLoad)
                {
                    profiler.AddEvent("    - {0}", prop);
                }
                profiler.AddEvent("-> End of Principal Searcher Dump <-");
            }
            catch {}
        }
    }
}
