using MeldaRix.Lorroro;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.Umt.Core.Rules
{
    /// <summary>
    /// A rule whose source object is a directory group.
    /// </summary>
    public interface IGroupRule : IRule
    {
        /// <summary>
        /// Gets the source object for this rule, back-filling it from the cache if necessary.
        /// </summary>
        Task<IGroup> GetSourceObjectAsync();
    }
}
