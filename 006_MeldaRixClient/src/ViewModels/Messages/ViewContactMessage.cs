/*
 * Carries the contact view model to view, read-only after construction.
 */
namespace MeldaRix.Client.ViewModels.Messages
{
    public class ViewContactMessage
	{
		private readonly ContactViewModel viewModel;

		public ViewContactMessage(ContactViewModel viewModel)
		{
			
			this.viewModel = viewModel;
		}

		public ContactViewModel ViewModel
		{
			get { return viewModel; }
		}
	}
}
