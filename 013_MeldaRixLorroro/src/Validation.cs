using System.Collections.Generic;
using MeldaRix.ActiveDirectory.Interop;
using MeldaRix.Lorroro.Core.Resources;
using MeldaRix.Lorroro.Extensions;

namespace MeldaRix.Lorroro
{
    public static class Validation
    {
        /// <summary>
        /// The quota range runs from 1 to 999 inclusive.
        /// </summary>
        public const int QuotaMin = 1;
        public const int QuotaMax = 999;

        /// <summary>
        /// Maximum number of characters allowed in a company/account name.
        /// </summary>
        public const int MaxCompanyNameLength = 50;

        /// <summary>
        /// Error text shown when a company/account name is too long.
        /// </summary>
        public static readonly string MaxCompanyNameLengthErrorText = string.Format(AppResources.MaxCompanyNameLengthErrorMessage, MaxCompanyNameLength);

        /// <summary>
        /// Users without an email, first name or last name are silently skipped during sync.
        /// </summary>
        public static bool IsValidForMeldaRix(this IUser user)
        {
            return user != null &&
                   !string.IsNullOrWhiteSpace(user.Email) &&
                   !string.IsNullOrWhiteSpace(user.FirstName) &&
                   !string.IsNullOrWhiteSpace(user.LastName);
        }

        public static bool IsValidForMeldaRix(this IGroup group)
        {
            return group != null && !string.IsNullOrWhiteSpace(group.DisplayName);
        }

        public static bool IsQuotaTextValid(string quotaText, out int newQuota, ref string errMessage)
        {
            if (string.IsNullOrWhiteSpace(quotaText))
            {
                // -1 marks a missing or non-numeric quota. It always fails the range check.
                newQuota = -1;
                // The required message is only set when the caller passes a non-null message. The
                // other paths always overwrite it.
                if (errMessage != null) errMessage = "This field is required.";
                return false;
            }

            int value;
            if (int.TryParse(quotaText, out value))
            {
                newQuota = value;
                return IsQuotaValueValid(newQuota, ref errMessage);
            }
            else
            {
                newQuota = -1;
                errMessage = "Please enter a whole number.";
                return false;
            }
        }

        public static bool IsQuotaValueValid(int quotaValue, ref string errMessage)
        {
            if (quotaValue < QuotaMin)
            {
                errMessage = string.Format("Please enter a value greater than or equal to {0:N0}.", QuotaMin);
                return false;
            }
            if (quotaValue > QuotaMax)
            {
                errMessage = string.Format("Please enter a value less than or equal to {0:N0}.", QuotaMax);
                return false;
            }

            // On success the message is reset to empty rather than left as it was.
            errMessage = "";
            return true;
        }

        /// <summary>
        /// Determines if a MeldaRix account/company name is valid. If invalid, the
        /// name is truncated to give a valid (although too short) name for intermediate validation.
        /// </summary>
        /// <param name="companyName">Valid or Invalid MeldaRix account (company) name.</param>
        /// <param name="newCompanyName">If invalid, the name is truncated to provide an intermediate valid name for validation purposes.</param>
        public static bool IsCompanyNameValid(string companyName, out string newCompanyName, ref string errMessage)
        {
            // A null name throws here.
            if (companyName.Length > MaxCompanyNameLength)
            {
                // Length longer than 50 characters.
                errMessage = MaxCompanyNameLengthErrorText;

                // Truncate name down to 50 characters for further validation purposes.
                newCompanyName = companyName.Remove(MaxCompanyNameLength);
                return false;
            }

            // Pass through.
            newCompanyName = companyName;
            return true;
        }
    }
}
