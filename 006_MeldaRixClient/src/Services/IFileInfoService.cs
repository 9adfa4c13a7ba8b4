/*
 * Looks up the hidden flag, length and last-modified time for a path asynchronously.
 */
using System.Threading.Tasks;


namespace MeldaRix.Client.Services
{
	using MeldaRix.Client.Sync.AppModel;

	public interface IFileInfoService
	{
	    Task<IFileInfo> GetFileInfoAsync(string path);
	}
}
