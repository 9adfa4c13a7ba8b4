namespace MeldaRix.Client.Windows.AD.Enums
{
    /// <summary>
    /// Enumerates the operators for a directory search.
    /// </summary>
    public enum LdapOperator
    {
        /// <summary>
        /// LDAP and filter.
        /// </summary>
        And,

        /// <summary>
        /// LDAP or filter.
        /// </summary>
        Or
    }

    /// <summary>
    /// Enumerates the comparion method for a directory search.
    /// </summary>
    public enum SearchComparisonMethod
    {
        /// <summary>
        /// The comparison attribute starts with the supplied text.
        /// </summary>
        StartsWith,

        /// <summary>
        /// The comparison attribute contains the supplied text.
        /// </summary>
        Contains
    }
}
