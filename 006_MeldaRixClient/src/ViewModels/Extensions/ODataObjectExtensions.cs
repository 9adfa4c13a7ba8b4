/*
 * Turns API models (contacts, search results, access controls and items) into view models fetched
 * from ViewModelLocator.Current, then sets the model on each one. Converting an access control
 * goes on to convert its principal into a contact view model. The file also adds a contact to a
 * list only when it is not already there, and wraps a contact view model as a workflow
 * participant.
 */
using MeldaRix.Api.Client.Models;
using System.Collections.Generic;
using System.Linq;

using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Extensions;

namespace MeldaRix.Client.ViewModels.Extensions
{
	public static class ODataObjectExtensions
	{
		public static bool TryAddContact(this IList<ContactViewModel> list, ContactViewModel contact)
		{
			// Duplicates are judged by ViewModelId, not by reference. An empty list always accepts
			// the contact, since All is true when there are no elements.
			if (list.All(x => x.ViewModelId() != contact.ViewModelId()))
			{
				list.Add(contact);
				return true;
			}

			return false;
		}

		public static ContactViewModel ToViewModel(this Contact contact)
		{
			var contactViewModel = ViewModelLocator.Current.GetContactViewModel(contact);
			contactViewModel.Contact = contact;

			return contactViewModel;
		}
        
		public static SearchResultViewModel ToViewModel([NotNull] this SearchResult searchResult)
		{
			SearchResultViewModel searchResultViewModel = ViewModelLocator.Current.GetSearchResult(searchResult);
			searchResultViewModel.Result = searchResult;
			searchResultViewModel.Item = searchResult.GetItem();

			return searchResultViewModel;

		}

		public static AccessControlViewModel ToViewModel(this AccessControl accessControl)
		{
			AccessControlViewModel acvm = ViewModelLocator.Current.GetAccessControlViewModel(accessControl.Id);
			acvm.AccessControl = accessControl;

			return acvm.PrincipalToContact();
		}

		public static AccessControlViewModel PrincipalToContact(this AccessControlViewModel accessControlViewModel)
		{
			// If ToContact gives null, ContactViewModel keeps its previous value.
			var contact = accessControlViewModel.AccessControl.Principal.ToContact();
			if (contact != null)
				accessControlViewModel.ContactViewModel = contact.ToViewModel();

			return accessControlViewModel;
		}

		public static ItemViewModel ToViewModel(this Item item, Folder parentFolder)
		{
			ItemViewModel itemViewModel = ViewModelLocator.Current.GetItemViewModel(item);
			// The given parentFolder is used only when GetItemInfo on the item's current parent
			// returns null, so a parent that already has info is kept.
			if (item.Parent.GetItemInfo() == null)
				item.Parent = parentFolder;
			itemViewModel.Item = item;

			return itemViewModel;
		}

		public static WorkflowParticipant ToWorkflowParticipant(this ContactViewModel contact, WorkflowRole role)
		{
			return new WorkflowParticipant()
			{
				Contact = contact.Contact,
				Role = role
			};
		}
	}
}
