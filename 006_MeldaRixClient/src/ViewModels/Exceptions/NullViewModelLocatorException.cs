/*
 * Defines an exception whose fixed text says BaseViewModelLocator.SetLocator must be called first.
 */
using MeldaRix.Client.Core.Exceptions;

namespace MeldaRix.Client.ViewModels.Exceptions
{
	public class NullViewModelLocatorException : MeldaRixException
	{
		public NullViewModelLocatorException() : base("You must call BaseViewModelLocator.SetLocator before using BaseViewModelLocator")
		{
			
		}
	}
}
