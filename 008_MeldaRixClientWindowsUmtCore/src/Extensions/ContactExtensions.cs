/*
 * Maps an API contact onto a new SfadiUser, carrying over its id, names, company, disabled state
 * and email.
 */
using MeldaRix.Client.Windows.Umt.Core.Models;
using NullGuardEx;
using ApiModels = MeldaRix.Api.Client.Models;
using Interfaces = MeldaRix.Client.Windows.Umt.Core.Interfaces;

namespace MeldaRix.Client.Windows.Umt.Core.Extensions
{
    public static class ContactExtensions
    {
        public static Interfaces.IMeldaRixActiveDirectoryUser ToSfadiUser([CheckNull] this ApiModels.Contact contact)
        {
            if (contact == null)
            {
                throw new System.ArgumentNullException("contact", "[NullGuardEx] contact is null.");
            }
            // The contact's single email seeds the user's address list and also becomes its
            // primary email, and IsEmployee is always false for users built here.
            var retval = new SfadiUser(new[] { contact.Email })
            {
                UserId = contact.Id,
                LastName = contact.LastName,
                FirstName = contact.FirstName,
                Company = contact.Company,
                IsDisabled = contact.IsDisabled,
                IsEmployee = false,
                PrimaryEmail = contact.Email
            };
            return retval;
        }
    }
}
