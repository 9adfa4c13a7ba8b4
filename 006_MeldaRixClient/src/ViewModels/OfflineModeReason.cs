/*
 * Why offline mode applies: there is no user, there are no offline files, or only offline files
 * are available.
 */
namespace MeldaRix.Client.ViewModels
{
	public enum OfflineModeReason
	{
		NoUserAvailable,

		NoOfflineFilesAvailable,

		OnlyOfflineFilesAvailable,
	}
}
