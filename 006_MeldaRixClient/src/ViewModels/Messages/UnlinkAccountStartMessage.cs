/*
 * Carries a folder and its linked flag when the unlinking of an account begins.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.ViewModels.Messages
{
	public class UnlinkAccountStartMessage
	{
		public readonly Folder Folder;
		public readonly bool IsLinked;

		public UnlinkAccountStartMessage(Folder folder, bool isLinked)
		{
			Folder = folder;
			IsLinked = isLinked;
		}
	}
}
