namespace MeldaRix.Client.ViewModels
{
	/// <summary>
	/// Event handler for when a file download is complete.
	/// </summary>
	/// <param name="file">The file that was downloaded.</param>
	public delegate void DownloadCompleteEvent(object sender, FileArgs file);
}
