/*
 * Resolves two users' custom quota limits to the larger one. A missing user or a missing limit is
 * treated as absent, not as zero.
 */
using System;
using System.Linq;

namespace MeldaRix.Lorroro.Quotas
{
    public class QuotaBiggestWinsConflictResolver : IQuotaConflictResolver
    {
        public int? Resolve(SfadiUser user1, SfadiUser user2)
        {
            if (user1 == null && user2 == null)
                return null;
            else if (user1 == null)
                return user2.CustomQuotaLimit;
            else if (user2 == null)
                return user1.CustomQuotaLimit;

            // For example, 10 and null give 10, 10 and 20 give 20, and both null give null.
            if (!(user1.CustomQuotaLimit.HasValue || user2.CustomQuotaLimit.HasValue))
                return null;
            else if (!user1.CustomQuotaLimit.HasValue)
                return user2.CustomQuotaLimit;
            else if (!user2.CustomQuotaLimit.HasValue)
                return user1.CustomQuotaLimit;
            else
                return Math.Max(user1.CustomQuotaLimit.Value, user2.CustomQuotaLimit.Value);
        }
    }
}
