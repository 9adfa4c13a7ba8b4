/*
 * Counts DesiredUsers entries whose IsDisabled is null, meaning their disabled state is unknown; a
 * null context counts as zero.
 */
using System;
using System.Linq;

namespace MeldaRix.Lorroro.Extensions
{
    public static class RuleProcessingContextExtensions
    {
        public static int GetUnknownDisabledStateCount(this RuleProcessingContextBase rpc)
        {
            if (rpc == null)
                return 0;

            return rpc.DesiredUsers.Count(u => !u.Value.IsDisabled.HasValue);
        }
    }
}
