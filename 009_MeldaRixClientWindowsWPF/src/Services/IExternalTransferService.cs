using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Services;

namespace MeldaRix.Client.Windows.WPF.Services {
	/// <summary>
	/// Service to manage external transfers (example: Outlook, Start Menu, Other transfers not managed by SF client)
	/// </summary>
	public interface IExternalTransferService {
		/// <summary>
		/// Downloads here are started outside the client's own transfer list, so each call names
		/// the item being tracked.
		/// </summary>
		IAppService AppService { get; }

		/// <summary>
		/// groupItem ties the download to a parent entry when several files move together.
		/// </summary>
		void AddDownload(Item item, Item groupItem);

		/// <summary>
		/// bytesRead reports progress for the given item.
		/// </summary>
		void ReportProgress(Item item, long bytesRead);

		void CompleteDownload(Item item);

		void RemoveDownload(Item item);

		void CancelDownload(Item item);
	}
}
