using System.Collections.Generic;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Exceptions;
using Serilog;

namespace MeldaRix.Client.Windows.WPF.Services
{
    public interface IMeldaRixDriveService
    {
        /// <summary>
        /// Maps local absolute paths to their cloud items.
        /// </summary>
        Task<IEnumerable<Item>> GetInternalItemsAsync(IEnumerable<string> absolutePaths);
    }
}
