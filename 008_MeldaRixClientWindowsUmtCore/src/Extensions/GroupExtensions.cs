/*
 * Converts groups between the MeldaRix API models, directory groups read through IGroup and
 * IMeldaRixActiveDirectoryGroup, and fills in a group's member lists. A directory group arrives
 * with AD member ids only. FillMeldaRixIDs then maps those ids to MeldaRix user ids, and
 * FillEmailsFromAd maps them to member emails, each by matching ADMemberIds against user ADGuid
 * values without regard to case. ToGroup and ToActiveDirectoryGroup build contacts only from
 * MemberEmails, so FillEmailsFromAd has to run before them for the result to carry members.
 */
namespace MeldaRix.Client.Windows.Umt.Core.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using MeldaRix.Api.Client.Models;
    using MeldaRix.Lorroro;
    using MeldaRix.Client.Windows.Umt.Core.Interfaces;
    using MeldaRix.Client.Windows.Umt.Core.Models;
    using SfadiGroup = MeldaRix.Client.Windows.Umt.Core.Models.SfadiGroup;
    using SfadiUser = MeldaRix.Client.Windows.Umt.Core.Models.SfadiUser;
    using NullGuardEx;

    public static class GroupExtensions
    {
        public static IMeldaRixActiveDirectoryGroup ToSfadiGroup([CheckNull] this MeldaRix.Api.Client.Models.ActiveDirectoryGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group", "[NullGuardEx] group is null.");
            }
            // An API group without its inner Group yields null rather than an empty SfadiGroup, so
            // callers must handle a null result.
            if (group.Group == null)
            {
                return null;
            }
            var retval = new SfadiGroup
            {
                GroupId = group.Group.Id,
                ADGuid = group.ADGuid,
                Name = group.Group.Name,
            };

            // Only MeldaRixMemberIds is filled, from the contacts' ids; ADMemberIds is not touched
            // here.
            var memberInfo = group.Group.Contacts.Select(c => c.Id).ToList();
            retval.MeldaRixMemberIds.AddRange(memberInfo);

            return retval;
        }

        public static IMeldaRixActiveDirectoryGroup ToSfadiGroup([CheckNull] this IGroup group, string accountid)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group", "[NullGuardEx] group is null.");
            }

            var retval = new SfadiGroup
            {
                ADGuid = group.ID,
                GroupId = null, // On an [Add] operation, we will not have a level-0 group id
                Name = group.DisplayName
            };

            // Users are loaded without details and without cancellation, because only each user's
            // ID is read next.
            group.LoadUsers(CancellationToken.None, loadUserDetails: false);
            retval.ADMemberIds.AddRange(group.Users.Select(u => u.ID));

            return retval;
        }

        public static MeldaRix.Api.Client.Models.Group ToGroup([CheckNull] this IMeldaRixActiveDirectoryGroup adGroup)
        {
            if (adGroup == null)
            {
                throw new ArgumentNullException("adGroup", "[NullGuardEx] adGroup is null.");
            }
            // Each member email becomes a contact holding only that email, collected into a list
            // at once, and the group is always marked shared.
            var retval = new MeldaRix.Api.Client.Models.Group
            {
                Name = adGroup.Name,
                Contacts = adGroup.MemberEmails.Select(e => new Contact { Email = e }).ToList(),
                IsShared = true
            };
            return retval;
        }

        public static MeldaRix.Api.Client.Models.ActiveDirectoryGroup ToActiveDirectoryGroup([CheckNull] this IMeldaRixActiveDirectoryGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group", "[NullGuardEx] group is null.");
            }
            // Unlike ToGroup, the contacts are left as a deferred query over MemberEmails, so they
            // are produced when read, and IsShared is not set.
            var retval = new MeldaRix.Api.Client.Models.ActiveDirectoryGroup
            {
                ADGuid = group.ADGuid,
                Group = new MeldaRix.Api.Client.Models.Group()
                {
                    Name = group.Name,
                    Contacts = group.MemberEmails.Select(e => new Contact { Email = e })
                }
            };

            return retval;
        }

        /// <summary>
        /// Fills the MeldaRix member ids of the group from the users that are its AD members.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="users">The collection of MeldaRix-AD users.</param>
        /// <returns>The users that are members of the group.</returns>
        public static IEnumerable<IMeldaRixActiveDirectoryUser> FillMeldaRixIDs(this IMeldaRixActiveDirectoryGroup group, [CheckNull] IEnumerable<IMeldaRixActiveDirectoryUser> users)
        {
            if (users == null)
            {
                throw new ArgumentNullException("users", "[NullGuardEx] users is null.");
            }

            // A null group gives an empty result instead of throwing, while a null user list does
            // throw.
            if (group == null)
            {
                return new SfadiUser[0];
            }
            // Existing MeldaRix ids are cleared first, so repeated calls replace the list rather
            // than append to it.
            group.MeldaRixMemberIds.Clear();
            // Matching ignores case, so an AD member id "ABC" selects a user whose ADGuid is
            // "abc". ToArray fixes the matched set so the ids added and the users returned agree.
            var members = users.Where(u => group.ADMemberIds.Contains(u.ADGuid, StringComparer.OrdinalIgnoreCase)).ToArray();
            var memberIdInfo = members.Select(u => u.UserId);
            group.MeldaRixMemberIds.AddRange(memberIdInfo);
            return members;
        }

        public static void FillEmailsFromAd([CheckNull] this IMeldaRixActiveDirectoryGroup group, [CheckNull] IEnumerable<IMeldaRixActiveDirectoryUser> users)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group", "[NullGuardEx] group is null.");
            }
            if (users == null)
            {
                throw new ArgumentNullException("users", "[NullGuardEx] users is null.");
            }
            group.MemberEmails.Clear();
            var memberInfo = users.Where(u => group.ADMemberIds.Contains(u.ADGuid, StringComparer.OrdinalIgnoreCase)).Select(u => u.PrimaryEmail).Distinct(StringComparer.OrdinalIgnoreCase);
            group.MemberEmails.AddRange(memberInfo);
        }
    }
}
