/*
 * Converts between the directory user, the SFADI user model, and the API's ActiveDirectoryUser and
 * AccountUser types. ToSfadiUser from a directory IUser applies the rule's user options: the
 * default company, company-name validation, policies from GetUserPolicies, and the
 * shared-address-book flag read from the access policy. The other conversions copy fields between
 * models. The conversion from ActiveDirectoryUser also recomputes each policy's category through
 * the data service to key the policy map.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.ViewModels;
using MeldaRix.Lorroro;
using SfadiUser = MeldaRix.Client.Windows.Umt.Core.Models.SfadiUser;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Models;
using MeldaRix.Client.Windows.Umt.Core.Services;

namespace MeldaRix.Client.Windows.Umt.Core.Extensions
{
    public static class UserExtensions
    {
        /// <summary>
        /// Only user is null-checked. userOptions must not be null, because it is read directly.
        /// </summary>
        public static SfadiUser ToSfadiUser(this IUser user, string accountid, MeldaRixUserOptions userOptions)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user", "[NullGuardEx] user is null.");
            }

            // IsDisabled is the inverse of IsEnabled and keeps null. For example, IsEnabled false
            // gives IsDisabled true, and an unknown value stays unknown.
            var ret = new SfadiUser(new[] { user.Email })
            {
                UserId = null,
                ADGuid = user.ID,

                //NOTE: This is important. The ADGuid column ties the SFADI
                //      user to the company.

                PrimaryEmail = user.Email,
                FirstName = user.FirstName,
                IsDisabled = user.IsEnabled.HasValue ? !user.IsEnabled : default(bool?),
                IsEmployee = true,
                LastName = user.LastName,
                Company = user.Company,
                NotifyOnCreate = userOptions.NotifyOnCreate
            };

            // ensure the company name exists and is valid
            if (string.IsNullOrWhiteSpace(ret.Company))
            {
                // Only a null, empty or whitespace company falls back to the options default.
                ret.Company = userOptions.CompanyNameDefault;
            }

            string companyName;
            string validationMessage = "";
            // When the name fails validation, the companyName returned by the validator replaces
            // it, and the validation message is not used.
            if (!Validation.IsCompanyNameValid(ret.Company, out companyName, ref validationMessage))
            {
                ret.Company = companyName;
            }

            // Policies must be added before the next step, which reads the access policy from
            // them.
            ret.Policies.AddRange(userOptions.GetUserPolicies());

            // check to see if the Add to Address Book policy is on
            ret.AddToSharedAddressBook = ret.ExtractAddToSharedAddressBook();
            return ret;
        }

        /// <summary>
        /// Returns false when there is no access policy, or when its Policy is not a
        /// UserAccessPolicy with settings. The storage and file/folder entries from GetUserPolicies
        /// are plain Policy objects and are never read here.
        /// </summary>
        private static bool ExtractAddToSharedAddressBook(this SfadiUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user", "[NullGuardEx] user is null.");
            }

            UserPolicy userPolicy;
            if (!user.Policies.TryGetValue(PolicyCategory.Access, out userPolicy))
            {
                return false;
            }

            var accessPolicy = userPolicy.Policy as UserAccessPolicy;

            if (accessPolicy == null || 
                accessPolicy.Settings == null)
            {
                return false;
            }

            return accessPolicy.Settings.AddToSharedAddressBook;
        }
           
        /// <summary>
        /// Each incoming policy has its Category recomputed by the data service and written back
        /// onto the policy object itself. That category's enum value then becomes the policy's key
        /// in the map.
        /// </summary>
        public static IMeldaRixActiveDirectoryUser ToSfadiUser(this ActiveDirectoryUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user", "[NullGuardEx] user is null.");
            }

            var ret = new SfadiUser(user.Emails)
            {
                ADGuid = user.ADGuid,
                FirstName = user.Contact?.FirstName,
                LastName = user.Contact?.LastName,
                Company = user.Contact?.Company,
                UserId = user.Id,
                PrimaryEmail = user.Contact?.Email,
                IsMasterAdmin = user.IsMasterAdmin,
                IsDisabled = user.IsDisabled,
                IsEmployee = true
            };

            IMeldaRixDataService dataservice = ServiceLocator.Current.GetInstance<IMeldaRixDataService>();
            foreach (UserPolicy item in user.Policies)
            {
                item.Policy.Category = dataservice.GetCategory(item.Policy);
                ret.Policies.Add(item.Policy.Category.Enum.Value, item);
            }

            return ret;
        }

        public static ActiveDirectoryUser ToActiveDirectoryUser(this IMeldaRixActiveDirectoryUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user", "[NullGuardEx] user is null.");
            }

            // A null IsDisabled becomes false. Policies are copied into a new list from the map's
            // values, which drops the category keys.
            var ret = new ActiveDirectoryUser
            {
                ADGuid = user.ADGuid,
                IsDisabled = user.IsDisabled.GetValueOrDefault(),
                IsMasterAdmin = user.IsMasterAdmin,
                Emails = user.EmailAddressList,
                Contact = new Contact
                {
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    Company = user.Company,
                    Email = user.PrimaryEmail
                },
                Policies = new List<UserPolicy>(user.Policies.Values)
            };

            return ret;
        }

        public static AccountUser ToAccountUser(this IMeldaRixActiveDirectoryUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user", "[NullGuardEx] user is null.");
            }

            // Here IsDisabled passes through as nullable. Policies takes the map's Values
            // directly, not a new list as in ToActiveDirectoryUser.
            var ret = new AccountUser
            {
                Email = user.PrimaryEmail,
                FirstName = user.FirstName,
                LastName = user.LastName,
                Company = user.Company,
                Security = new UserSecurity
                {
                    IsDisabled = user.IsDisabled,
                },

                Policies = user.Policies.Values
            };

            return ret;
        }
    }
}
