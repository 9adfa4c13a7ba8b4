/*
 * Carries the selected contact view model through a read-only property set at construction.
 */
namespace MeldaRix.Client.ViewModels.Messages
{
	public class ContactSelectedMessage
	{
		private readonly ContactViewModel viewModel;

		public ContactSelectedMessage(ContactViewModel viewModel)
		{
			this.viewModel = viewModel;
		}

		public ContactViewModel ViewModel
		{
			get { return viewModel; }
		}
	}
}
