/*
 * A rule whose source is a single group, fetched asynchronously.
 */
using System.Threading.Tasks;

namespace MeldaRix.Lorroro
{
    public interface IGroupRule : IRule
    {
        Task<IGroup> GetSourceObjectAsync();
    }
}
