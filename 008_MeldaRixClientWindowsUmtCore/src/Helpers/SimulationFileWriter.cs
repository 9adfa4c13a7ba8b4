/*
 * Writes a plain-text report of a rule-processing run: a timestamp header, then the planned
 * actions grouped by type, the desired users by e-mail and the desired groups with their member
 * e-mails. Each section is wrapped in braces and indented with fixed-width spaces, and everything
 * inside a section is sorted so two runs over the same data give comparable files.
 */
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.Umt.Core.Helpers
{
    public static class SimulationFileWriter
    {
        /// <summary>
        /// IndentSpaces is a const, so it already holds 3 here even though it is declared below;
        /// IndentL1 is 3 spaces and IndentL2 is 6.
        /// </summary>
        private static readonly string IndentL1 = new string(' ', IndentSpaces);
        private static readonly string IndentL2 = new string(' ', 2 * IndentSpaces);
        private const int IndentSpaces = 3;

        /// <summary>
        /// Overwrites any existing file at filePath; the writer's default encoding is UTF-8.
        /// </summary>
        public static async Task WriteSimulationAsync(RuleProcessingContextBase rpc, string filePath)
        {
            using (var writer = new StreamWriter(filePath))
            {
                await writer.WriteLineAsync($"UMT Simulation:  {DateTime.Now}");

                await writer.WriteLineAsync("ACTIONS:");
                await writer.WriteLineAsync("{");
                await WriteActions(writer, rpc.Actions);
                await writer.WriteLineAsync("}");

                await writer.WriteLineAsync("DESIRED USERS:");
                await writer.WriteLineAsync("{");
                await WriteUsers(writer, rpc.DesiredUsers.Values);
                await writer.WriteLineAsync("}");

                await writer.WriteLineAsync("DESIRED GROUPS:");
                await writer.WriteLineAsync("{");
                await WriteGroups(writer, rpc.DesiredGroups);
                await writer.WriteLineAsync("}");


                // The using block would also dispose the writer; closing first just ends the file
                // before leaving the block.
                writer.Close();
            }
        }

        private static async Task WriteActions(TextWriter writer, IEnumerable<IUserManagementAction> actions)
        {
            // Groups keep the order in which each action type first appears; only the actions
            // inside a group are sorted.
            var actiongroups = actions.ToLookup(a => a.Type);
            foreach (var actionGroup in actiongroups)
            {
                await writer.WriteLineAsync($"{IndentL1}{actionGroup.Key}:");
                await writer.WriteLineAsync(IndentL1 + '{');
                foreach (var i in actionGroup.OrderBy(a => a.SafeName))
                {
                    // Descriptions are joined with " | ", e.g. ["Name", "Email"] gives "Name |
                    // Email"; an action with none prints "Name: ".
                    await writer.WriteLineAsync(IndentL2 + i.SafeName + ": " + string.Join(" | ", i.ChangeDescriptions).TrimEnd('|', ' '));
                }
                await writer.WriteLineAsync(IndentL1 + '}');
            }
        }

        private static async Task WriteUsers(TextWriter writer, IEnumerable<IMeldaRixActiveDirectoryUser> users)
        {
            // Users are listed by primary e-mail using the default string comparer, one per line
            // at the first indent.
            foreach (var user in users.OrderBy(u => u.PrimaryEmail))
            {
                await writer.WriteLineAsync(IndentL1 + user.PrimaryEmail);
            }
        }

        private static async Task WriteGroups(TextWriter writer, IEnumerable<IMeldaRixActiveDirectoryGroup> groups)
        {
            foreach (var group in groups.OrderBy(g => g.Name))
            {
                await writer.WriteLineAsync(IndentL1 + group.Name + ":");
                await writer.WriteLineAsync(IndentL1 + '{');
                // Each group's members are sorted the same way and nested one indent deeper inside
                // the group's braces.
                foreach (var email in group.MemberEmails.OrderBy(e => e))
                {
                    await writer.WriteLineAsync(IndentL2 + email);
                }
                await writer.WriteLineAsync(IndentL1 + '}');
            }
        }
    }
}
