using System;
using System.Runtime.InteropServices.ComTypes;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Windows.WPF.DragDrop {
	/// <summary>
	/// Allows us to stream a MeldaRix file via ole drag-n-drop
	/// </summary>
	public interface IItemStreamWrapper : IStream, IDisposable {
		/// <summary>
		/// The cloud file whose content this stream supplies to the drop target.
		/// </summary>
		File File { get; }

		/// <summary>
		/// Raised when the download behind the stream fails, so the failure can be shown outside
		/// the drop target.
		/// </summary>
		event EventHandler<ExternalDownloadFailedEventArgs> DownloadFailed;
		event EventHandler<ExternalDownloadStatusEventArgs> DownloadStatusChanged;
	}
}
