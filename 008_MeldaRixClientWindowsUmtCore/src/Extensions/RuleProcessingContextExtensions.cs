using System.Linq;
using System;

namespace MeldaRix.Client.Windows.Umt.Core.Extensions
{
    /// <summary>
    /// Extension methods for the <see cref="RuleProcessingContextBase"/> class
    /// </summary>
    public static class RuleProcessingContextExtensions
    {
        /// <summary>
        /// Returns the count of DesiredUsers in this context that have a NULL IsDisabled property
        /// </summary>
        /// <param name="rpc">The rpc.</param>
        /// <returns>The number of <see cref="RuleProcessingContextBase.DesiredUsers"/> with the IsDisabled property equal to NULL</returns>
        /// <remarks>
        /// Since the IsDisabled property of an ActiveDirectoryUser no longe comes from the AD, but only from
        /// what is already in MeldaRix, those values will be null until after a cross-reference with the 
        /// MeldaRix API is performed and updated.
        /// </remarks>
        public static int GetUnknownDisabledStateCount(this RuleProcessingContextBase rpc)
        {
            // A null context counts as zero unknown users.
            if (rpc == null)
            {
                return 0;
            }
            // Counts users whose IsDisabled is still null, meaning not yet checked against the
            // service.
            return rpc.DesiredUsers.Count(u => !u.Value.IsDisabled.HasValue);
        }
    }
}
