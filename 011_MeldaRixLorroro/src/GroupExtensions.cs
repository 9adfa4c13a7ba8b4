namespace MeldaRix.Lorroro
{
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

    /// <summary>
        /// Convenience extension methods for SfadiGroup instances.
        /// </summary>
    public static class GroupExtensions
    {
        /// <summary>
        /// Converts an AD-sourced MeldaRix ActiveDirectoryGroup resource object to its SfadiGroup counterpart.
        /// </summary>
        /// <param name="group">The group source.</param>
        /// <param name="accountid"> The resource id of the MeldaRix account to which the group is subject.</param>
        /// <returns></returns>
        public static SfadiGroup ToSfadiGroup(this IGroup group, string accountid)
        {
            // A null group maps to null so callers can project without filtering first.
            if (group == null) { return null; }
            // GroupId stays null because the MeldaRix group id is only known once matched against
            // the account.
            var sg = new SfadiGroup { AccountID = accountid, ADGuid = group.ID, GroupId = null, Name = group.DisplayName};
            
            ((ICanHaveUsers)group).LoadUsers(CancellationToken.None);

            // Users is read after LoadUsers so the member list is complete rather than partially
            // loaded.
            sg.ADMemberIDs.AddRange(group.Users.Select(u => u.ID));

            return sg;
        }

        /// <summary>
        /// Determines whether x could be the same group as y
        /// </summary>
        /// <param name="x">The first.</param>
        /// <param name="y">The second.</param>
        /// <returns>True if it's possible that the two would designate the same MeldaRix group in the same account, otherwise false</returns>
        public static bool IsPossibleMatch(this SfadiGroup x, SfadiGroup y)
        {
            // Null on either side never matches, so two nulls are not considered the same group.
            if (x == null || y == null) { return false; }
            // Only the name is compared, ignoring case; "Sales" and "SALES" count as a possible
            // match even with different AD ids.
            return string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// For a given SfadiGroup g, searches a collection for items whose IDs are listed
        /// in g's ADMemberIDs list and assigns those IDs to a (new) corresponding list.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="users">The users.</param>
        /// <exception cref="System.ArgumentNullException">users</exception>
        public static IEnumerable<SfadiUser> FillMeldaRixIDs(this SfadiGroup group, IEnumerable<SfadiUser> users)
        {
            // A null group yields an empty array rather than null, so callers can enumerate the
            // result directly.
            if (group == null) { return new SfadiUser[0]; }
            if (users == null) { throw new ArgumentNullException("users"); }
                        
            // Cleared first so repeated calls replace the list rather than append duplicates.
            group.MeldaRixMemberIDs.Clear();

            // Materialised once so the returned users and the ids added below come from the same
            // single pass over users.
            var sfusers = users.Where(u => group.ADMemberIDs.Contains(u.ADGuid, StringComparer.OrdinalIgnoreCase)).ToArray();

            var sfuserids = sfusers.Select(u => u.UserID);
            group.MeldaRixMemberIDs.AddRange(sfuserids);

            return sfusers;
        }

        /// <summary>
        /// For a given SfadiGroup g, searches a collection for items whose IDs are listed
        /// in g's ADMemberIDs list and assigns those items' primary emails to a (new) corresponding list.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="users">The users.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static void FillEmailsFromAd(this SfadiGroup group, IEnumerable<SfadiUser> users)
        {
            if (group == null) { return; }
            if (users == null) { throw new ArgumentNullException("users"); }

            // Cleared first so repeated calls replace the list.
            group.MemberEmails.Clear();

            var emails = users
                .Where(u => group.ADMemberIDs.Contains(u.ADGuid, StringComparer.OrdinalIgnoreCase))
                .Select(u => u.PrimaryEmail)
                .Distinct(StringComparer.OrdinalIgnoreCase);
            
            group.MemberEmails.AddRange(emails);
        }

        /// <summary>
        /// Fills MemberEmails from users whose MeldaRix UserID is in MeldaRixMemberIDs. Unlike
        /// FillEmailsFromAd, duplicate emails are kept.
        /// </summary>
        public static void FillEmailsFromMeldaRix(this SfadiGroup group, IEnumerable<SfadiUser> users)
        {
            if (group == null) { return; }
            if (users == null) { throw new ArgumentNullException("users"); }

            group.MemberEmails.Clear();

            var emails = users
                .Where(u => group.MeldaRixMemberIDs.Contains(u.UserID, StringComparer.OrdinalIgnoreCase))
                .Select(u => u.PrimaryEmail);


            group.MemberEmails.AddRange(emails);
        }
    }
}
