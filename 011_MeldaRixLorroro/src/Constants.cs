/*
 * Holds the pipe separator and the pipe-joined header rows, plus two single field names.
 */
namespace MeldaRix.Lorroro
{
    public static class Constants
    {
        public const string JoinedValueSeparator = "|";
        /// <summary>
        /// Splitting on JoinedValueSeparator yields eleven field names; GroupPropertyHeader yields
        /// five.
        /// </summary>
        public const string MinUserPropertyHeader = "AccountID|ADGuid|FirstName|LastName|IsDisabled|IsEmployee|PrimaryEmail|EmailAddresses|SamAccountName|UPN|UserID";
        public const string CompanyFieldHeader = "Company";
        public const string IsMasterAdminFieldHeader = "IsMasterAdmin";
        public const string GroupPropertyHeader = "AccountID|GroupID|ADGuid|Name|Members";
    }
}
