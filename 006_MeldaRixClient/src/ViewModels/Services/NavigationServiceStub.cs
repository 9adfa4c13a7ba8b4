/*
 * Implements INavigationService with no behaviour. Navigation calls do nothing, CanGoBack and
 * CanGoForward are false, the hash queries return null or false, and the back-stack position comes
 * back as -1.
 */
using MeldaRix.Api.Client.Models;
using System;
using MeldaRix.Client.Core;

namespace MeldaRix.Client.ViewModels.Services
{
	public class NavigationServiceStub : INavigationService
	{
		public void Navigate(ODataObject item, object navigationParameter = null)
		{
		}

		public void Navigate(IPage nav, ODataObject navigationId = null, object navigationParameter = null)
		{
		}

		public void GoBack()
		{
		}


		public void GoHome()
		{
		}

		public void GoForward()
		{
		}

		public bool CanGoBack { get { return false; } }
		public bool CanGoForward { get { return false; } }

		public void ClearBackStack()
		{
		}

		public string GetCurrentHash()
		{
			return null;
		}

		public bool RemoveUntilHashReached(string hash)
		{
			return false;
		}

		public bool BackStackContainsHash(string hash, out int backstackPosition)
		{
			backstackPosition = -1;
			return false;
		}
		public void Refresh()
		{
		}

		/// <summary>
		/// AboutToNavigate is stored but never raised by this class.
		/// </summary>
		public EventHandler<object> AboutToNavigate { get; set; }
	}
}
