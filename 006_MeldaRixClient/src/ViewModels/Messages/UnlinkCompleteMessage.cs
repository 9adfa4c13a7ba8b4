/*
 * Signals a finished unlink and carries the folder involved.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.ViewModels.Messages
{
	public class UnlinkCompleteMessage
	{
		public readonly Folder Folder;

		public UnlinkCompleteMessage(Folder folder)
		{
			Folder = folder;
		}
	}
}
