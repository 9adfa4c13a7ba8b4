/*
 * Picks one custom quota limit for two conflicting user records.
 */
namespace MeldaRix.Lorroro.Quotas
{
    public interface IQuotaConflictResolver
    {
        int? Resolve(SfadiUser user1, SfadiUser user2);
    }
}
