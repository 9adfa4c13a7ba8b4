/*
 * A rule that yields users asynchronously and can be cancelled. Its user options and quota
 * settings feed ToSfadiUser.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Lorroro
{
    public interface IUsersRule : IRule
    {
        MeldaRixUserOptions UserOptions { get; set; }
        Task<IEnumerable<IUser>> GetSourceObjectsAsync(CancellationToken cancellation);
        RuleQuotaSettings QuotaSettings { get; set; }
        bool CanChangeQuota { get; set; }
    }
}
