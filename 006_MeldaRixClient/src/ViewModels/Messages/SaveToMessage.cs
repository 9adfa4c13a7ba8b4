/*
 * Carries the file for a save-to request, read-only after construction.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.ViewModels.Messages
{
	public class SaveToMessage
	{
		private readonly File file;

		public SaveToMessage(File file)
		{
			
			this.file = file;
		}

		public File File
		{
			get { return file; }
		}
	}
}
