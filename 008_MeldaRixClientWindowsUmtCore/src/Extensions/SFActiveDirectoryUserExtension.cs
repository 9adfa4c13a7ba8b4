using MeldaRix.Lorroro;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;

namespace MeldaRix.Client.Windows.Umt.Core.Extensions
{
    using System;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Windows.Umt.Core.Models;
    using NullGuardEx;

    public static class SFActiveDirectoryUserExtension
    {
        /// <summary>
        /// Matches only on user id, ignoring case; a null UserId on the directory user throws.
        /// </summary>
        public static bool IsSameMeldaRixUserAs([CheckNull] this IMeldaRixActiveDirectoryUser sfADUser, [CheckNull] User sfAPIUser)
        {
            if (sfADUser == null)
            {
                throw new ArgumentNullException("sfADUser", "[NullGuardEx] sfADUser is null.");
            }
            if (sfAPIUser == null)
            {
                throw new ArgumentNullException("sfAPIUser", "[NullGuardEx] sfAPIUser is null.");
            }

            // Note.  We may want to do more than this.  One of the things missing might be
            // to check that the user names are the same.  If these aren't the same, we should log a warning!
            return sfADUser.UserId.Equals(sfAPIUser.Id, StringComparison.OrdinalIgnoreCase);
        }
    }
}
