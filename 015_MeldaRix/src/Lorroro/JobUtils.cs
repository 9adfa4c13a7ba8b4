/*
 * Finds job files that reference a given rule. It reads the arguments of scheduled tasks whose
 * program path ends with the job processor's name, takes the job file name from each argument,
 * resolves it under the jobs folder and reads its rule IDs through the protected-data provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MeldaRix.Client.Windows.Umt.Core;

namespace MeldaRix.Lorroro
{
    public static class JobUtils
    {
        /// <summary>
        /// Paths of the job files run by scheduled job-processor tasks whose rules include ruleId.
        /// </summary>
        public static IEnumerable<string> GetScheduledJobsContainingRule(string ruleId)
        {
            var jobs = new List<string>();
            try
            {
                IEnumerable<string> args;
                using (var tsw = new TaskSchedulerWrapper())
                {
                    // The program path is matched as a case-insensitive suffix, and null arguments
                    // are skipped.
                    args = tsw.GetScheduledTaskActionArgs(p => p != null && p.EndsWith(Configuration.JobProcessorAppName, StringComparison.OrdinalIgnoreCase), a => a != null);
                }

                using (var pd = Configuration.GetProtectedDataProvider())
                {
                    foreach (var arg in args)
                    {
                        // Arguments are written as: commit "<job file name>"
                        var m = Regex.Match(arg, "\"([^\"]+)\"");
                        // For example, commit "a b.job" yields "a b.job". Unquoted text such as
                        // commit x.job falls back to its last space-separated token, "x.job".
                        var path = Path.Combine(Configuration.JobsPath, m.Success ? m.Groups[1].Value : arg.Split(' ').Last());
                        if (File.Exists(path) && SfadiSyncJob.GetRuleIDList(path, pd).Contains(ruleId))
                            jobs.Add(path);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged but not shown to the user, and any paths found before the
                // failure are still returned.
                App.ErrorHandler(ex, "Error reading scheduled jobs.", showToUser: false);
            }

            return jobs;
        }
    }
}
