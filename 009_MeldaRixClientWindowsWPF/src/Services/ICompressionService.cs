/*
 * Produces the application's logs as one compressed stream, asynchronously.
 */
using System.IO;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.WPF.Services
{
    public interface ICompressionService 
    {
        Task<Stream> GetCompressedLogs();    
    }
}
