/*
 * Gets a thumbnail for an API file model, either as a stream or as a URI.
 */
namespace MeldaRix.Client.ViewModels.Services
{
	using System.IO;
	using System.Threading.Tasks;

	using MeldaRix.Api.Client.Models;
	using File = MeldaRix.Api.Client.Models.File;

	public interface IThumbnailService
    {
        /// <summary>
        /// width is nullable and defaults to 0.
        /// </summary>
        Task<Stream> GetStream(File item, int? width = 0);

		Task<System.Uri> GetUri(File item, int? width = 0);
    }
}
