/*
 * Looks up, in one asynchronous call, the items behind a set of absolute paths.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Windows.WPF.Services
{
    public interface IMeldaRixDriveService
    {
        Task<IEnumerable<Item>> GetInternalItemsAsync(IEnumerable<string> absolutePaths);
    }
}
