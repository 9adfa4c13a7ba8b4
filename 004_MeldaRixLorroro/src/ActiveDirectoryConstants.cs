namespace MeldaRix.Lorroro
{
    #region Usings
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Text;

    #endregion

    /// <summary>
    /// Constants used to extract data from <code>DirectoryEntry</code> and <code>SearchResult</code> objects.
    /// </summary>
    public static class ActiveDirectoryConstants
    {
        #region Search Filter Generation

        /// <summary>
        /// Builds an equality clause on objectCategory, e.g. "group" gives
        /// "(objectCategory=group)". The value is inserted as given, so a caller must escape any
        /// LDAP special characters first.
        /// </summary>
        public static string BuildCategoryFilter(string categoryname)
        {
            return $"({CategoryProperty}={categoryname})";
        }

        /// <summary>
        /// ANDs the pairs into one filter, e.g. two pairs give "(&amp;(a=1)(b=2))". A null or empty
        /// list returns null rather than "(&amp;)". Values are not escaped here, so a wildcard such
        /// as "*x*" still acts as a wildcard.
        /// </summary>
        public static string BuildInclusiveFilter(List<Tuple<string, string>> arguments)
        {
            if (arguments == null || arguments.Count == 0) return null;
            var sb = new StringBuilder("(&");
            foreach (var t in arguments) sb.Append($"({t.Item1}={t.Item2})");
            sb.Append(")");
            return sb.ToString();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a string that filter's on Organization Unit objects
        /// </summary>
        public static string OUCategoryFilter => BuildCategoryFilter(OuCategoryName);

        /// <summary>
        /// Gets a string that filter's on Container objects
        /// </summary>
        public static string ContainerCategoryFilter => BuildCategoryFilter(ContainerCategoryName);

        /// <summary>
        /// Gets a string that filter's on Group objects
        /// </summary>
        public static string GroupCategoryFilter => BuildCategoryFilter(GroupCategoryName);

        /// <summary>
        /// Gets a string that filter's on User objects
        /// </summary>
        public static string UserCategoryFilter => BuildCategoryFilter(UserCategoryName);

        /// <summary>
        /// Gets or sets the tiimeout for client AD searches.
        /// </summary>
        public static TimeSpan ClientSearchTimeOut = new TimeSpan(0, 5, 0);

        /// <summary>
        /// Gets or sets the size of ldap paging results
        /// </summary>
        public static int LdapPageSize = 500;

        /// <summary>
        /// Gets or sets the ldap paging size used when performing Async operations
        /// </summary>
        /// <remarks>
        /// Smaller Values mean responses are faster and more immediate for AJAX operations
        /// but are more network traffic and heavier so are not appropriate for blocking
        /// regular operations.
        /// </remarks>
        public static int LdapPageSizeAsync = 50;

        /// <summary>
        /// Gets list of commonly loaded properties for Organization Unit objects.
        /// </summary>
        public static readonly string[] NodePropertiesToLoad =
        {
            NameProperty,
            DnProperty,
            GuidProperty
        };

        /// <summary>
        /// Gets list of commonly loaded properties for Group objects.
        /// </summary>
        public static readonly string[] GroupPropertiesToLoad =
        {
            UacAttribute,
            NameProperty,
            DisplayNameAttribute
        };

        /// <summary>
        /// Gets list of commonly loaded properties for User objects.
        /// </summary>
        public static readonly string[] UserPropertiesToLoad =
        {
            UacAttribute,
            NameProperty,
            EmailAddressAttribute,
            DisplayNameAttribute
        };

        /// <summary>
        /// This is a wider set than UserPropertiesToLoad, adding the name parts, the UPN, the SAM
        /// account name and the company.
        /// </summary>
        public static readonly string[] UserPropertiesToLoadWithDetails =
        {
            UacAttribute,
            EmailAddressAttribute,
            NameProperty,
            DisplayNameAttribute,
            UpnAttribute,
            SamAttribute,
            FirstNameAttribute,
            LastNameAttribute,
            CompanyAttribute
        };

        /// <summary>
        /// Gets a combined filter for containers and OUs
        /// </summary>
        public static readonly string NodeCategoryFilter = $"(|{OUCategoryFilter}{ContainerCategoryFilter})";

        #endregion

        #region Category Property Names

        /// <summary>
        /// DE Property used to test objectCategory
        /// </summary>
        public const string CategoryProperty = "objectCategory";

        /// <summary>
        /// DE Property used to test objectGUID
        /// </summary>
        public const string GuidProperty = "objectGUID";

        /// <summary>
        /// DE Property used to test objectSid
        /// </summary>
        public const string SidProperty = "objectSid";

        #endregion

        #region DirectoyEntry Property Names

        /// <summary>
        /// DE Property LDAP name for the Distinguished Name (DN) of the Directory Entry.
        /// </summary>
        public const string DnProperty = "distinguishedName";

        /// <summary>
        /// These are LDAP attribute names and must match the directory schema spelling.
        /// </summary>
        public const string NameProperty = "name";
        public const string JobTitleProperty = "title";

        /// <summary>
        /// When this attribute is true, the object is normally shown only in the advanced view of
        /// directory tools.
        /// </summary>
        public const string AdvancedOnlyProperty = "showInAdvancedViewOnly";

        public const string DisplayNameAttribute = "displayName";

        /// <summary>
        /// User Account Control DirectoryEntry attribute name.
        /// </summary>
        public const string UacAttribute = "userAccountControl";

        /// <summary>
        /// Gets the bit flag on the Uac used to indicate a disabled user account.
        /// </summary>
        public const int UserDisabledFlag = 0x0002;

        /// <summary>
        /// These are the LDAP names of the user detail attributes that
        /// UserPropertiesToLoadWithDetails loads.
        /// </summary>
        public const string EmailAddressAttribute = "mail";
        public const string UpnAttribute = "userPrincipalName";
        public const string SamAttribute = "sAMAccountName";
        public const string LastNameAttribute = "sn";
        public const string FirstNameAttribute = "givenName";
        public const string CompanyAttribute = "company";
        public const string DepartmentProperty = "department";

        #endregion

        #region Category Values

        /// <summary>
        /// These values are matched against objectCategory by the category filters above.
        /// </summary>
        public const string DomainCategoryName = "domainDNS";
        public const string OuCategoryName = "organizationalUnit";
        public const string ContainerCategoryName = "container";
        public const string UserCategoryName = "user";
        public const string GroupCategoryName = "group";

        #endregion
    }
}
