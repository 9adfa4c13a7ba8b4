using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Core
{
    /// <summary>
    /// Provides a number of common extension methods for advanced entity validation over the basic 
    /// <c>IDataErrorInfo</c> validations where possible
    /// <example>IsValidForMeldaRix</example>
    /// </summary>
    public static class Validation
    {
        public const int MaxCompanyNameLength = 50;

        /// <summary>
        /// Built once when the class is first used, from the resource text with the maximum length
        /// filled in.
        /// </summary>
        public static readonly string MaxCompanyNameLengthErrorText = string.Format(Resources.AppResources.MaxCompanyNameLengthErrorMessage, MaxCompanyNameLength);

        /// <summary>
        /// Returns whether or not the given AD user has the minimum required attributes for provisioning
        /// </summary>
        public static bool IsValidForMeldaRix(this IUser user)
        {
            // All three fields must contain non-whitespace text; any blank field makes the user
            // ineligible.
            return user != null
                // Required / Recommended by MeldaRix fields
                && !string.IsNullOrWhiteSpace(user.Email)
                && !string.IsNullOrWhiteSpace(user.FirstName)
                && !string.IsNullOrWhiteSpace(user.LastName);
        }

        /// <summary>
        /// Returns whether or not the given AD group has the minimum required attributes for provisioning
        /// </summary>
        public static bool IsValidForMeldaRix(this IGroup group)
        {
            return group != null && !string.IsNullOrWhiteSpace(group.DisplayName);
        }

        /// <summary>
        /// Names over 50 characters are truncated to exactly 50 and reported as invalid with the
        /// message set. Otherwise errMessage is left untouched. companyName must not be null.
        /// </summary>
        public static bool IsCompanyNameValid(string companyName, out string newCompanyName, ref string errMessage)
        {
            bool isValid = true;
            newCompanyName = companyName;

            if(companyName.Length > MaxCompanyNameLength)
            {
                errMessage = MaxCompanyNameLengthErrorText;
                // Remove(50) keeps characters 0 to 49, so a 60-character name becomes its first 50
                // characters.
                newCompanyName = companyName.Remove(MaxCompanyNameLength);
                isValid = false;
            }

            return isValid;
        }
    }
}
