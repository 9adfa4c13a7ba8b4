/*
 * Models a share expiry as a day count, with a negative count meaning no expiry. Preset instances
 * cover common periods. GetExpirationOptions builds the list of choices allowed under an account's
 * maximum, together with the default choice. Equality, ==, != and the hash code all go by
 * ExpirationDays alone, so a fresh instance with 365 days equals Year.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MeldaRix.Client.Core.Models
{
    [DebuggerDisplay("{GetType().Name}: Days = {ExpirationDays}")]
    public class ShareExpiration
    {
        #region Defaults

        /// <summary>
        /// Never uses -1, the only day count that GetExpirationOptions treats as unlimited.
        /// </summary>
        public static readonly ShareExpiration Never = new ShareExpiration(-1);
        public static readonly ShareExpiration Year = new ShareExpiration(365);
        public static readonly ShareExpiration SixMonths = new ShareExpiration(180);
        public static readonly ShareExpiration ThreeMonths = new ShareExpiration(91);
        public static readonly ShareExpiration Month = new ShareExpiration(30);
        public static readonly ShareExpiration Week = new ShareExpiration(7);
        public static readonly ShareExpiration ThreeDays = new ShareExpiration(3);
        public static readonly ShareExpiration OneDay = new ShareExpiration(1);

        #endregion

        // this constructor is required for JSon (de)serialization 
        public ShareExpiration()
        {
        }

        public ShareExpiration(int expirationDays)
        {
            ExpirationDays = expirationDays;
        }

        /// <summary>
        ///     <para>Expiration expressed as a number of days.</para>
        ///     <para>A negative number indicates infinite time.</para>
        /// </summary>
        public int ExpirationDays { get; set; }

        /// <summary>
        /// Returns the options in ascending order, with the default as the last one offered. For
        /// example, a maximum of 100 gives OneDay, ThreeDays, Week, Month and ThreeMonths, then an
        /// added 100-day option, which becomes the default.
        /// </summary>
        public static Tuple<IEnumerable<ShareExpiration>, ShareExpiration> GetExpirationOptions(
            int maxShareExpirationDays)
        {
            ShareExpiration defaultShareExpiration;
            var expirationValues = new List<ShareExpiration>();

            // Only exactly -1 unlocks every preset and makes Never the default. Other negatives
            // such as -5 fall to the else branch and get a single option of -5.
            if (maxShareExpirationDays == Never.ExpirationDays)
            {
                expirationValues.AddRange(new[] { OneDay, ThreeDays, Week, Month, ThreeMonths, SixMonths, Year, Never });
                defaultShareExpiration = Never;
            }
            else
            {
                // Presets up to SixMonths need a maximum strictly above their length. A maximum of
                // 30 therefore includes Week but not Month, and the check below appends a new
                // 30-day instance in Month's place.
                if (maxShareExpirationDays > OneDay.ExpirationDays) expirationValues.Add(OneDay);
                if (maxShareExpirationDays > ThreeDays.ExpirationDays)
                    expirationValues.Add(ThreeDays);
                if (maxShareExpirationDays > Week.ExpirationDays) expirationValues.Add(Week);
                if (maxShareExpirationDays > Month.ExpirationDays) expirationValues.Add(Month);
                if (maxShareExpirationDays > ThreeMonths.ExpirationDays)
                    expirationValues.Add(ThreeMonths);
                if (maxShareExpirationDays > SixMonths.ExpirationDays)
                    expirationValues.Add(SixMonths);
                // Year alone uses >=, so a maximum of 365 includes Year directly and no extra
                // option is added.
                if (maxShareExpirationDays >= Year.ExpirationDays) expirationValues.Add(Year);
                // Appends the maximum itself when no preset matches it. A maximum of 0 therefore
                // gives a list holding only a 0-day option.
                if (expirationValues.All(x => x.ExpirationDays != maxShareExpirationDays))
                    expirationValues.Add(new ShareExpiration(maxShareExpirationDays));
                // The list is never empty at this point, because the maximum was added when
                // missing, so Last always has an element.
                defaultShareExpiration = expirationValues.Last();
            }

            return new Tuple<IEnumerable<ShareExpiration>, ShareExpiration>(expirationValues, defaultShareExpiration);
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a ShareExpiration, including null, is unequal. Otherwise the
            // value comparison in == decides.
            return obj is ShareExpiration && this == (ShareExpiration) obj;
        }

        public override int GetHashCode()
        {
            // Hashes the same field that equality compares, so equal instances share a hash in
            // dictionaries and sets.
            return ExpirationDays.GetHashCode();
        }

        #region Operators

        public static bool operator ==(ShareExpiration x, ShareExpiration y)
        {
            // Two nulls compare equal. A null against an instance compares a null int against a
            // number and gives false.
            return x?.ExpirationDays == y?.ExpirationDays;
        }

        public static bool operator !=(ShareExpiration x, ShareExpiration y)
        {
            return !(x == y);
        }

        #endregion
    }
}
