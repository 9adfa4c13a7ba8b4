/*
 * Converts between Active Directory path forms and reads values from search results. The string
 * extensions turn distinguished names, ADsPaths and GUIDs into one another and split off a DN's
 * parent. The SearchResult extensions read single attributes and turn binary ones into text. The
 * searcher extensions apply common options, and the PrincipalSearcher overload goes through the
 * searcher it wraps.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace MeldaRix.Client.Windows.AD
{
    public static class AdSearchExtensions
    {
        public static bool IsLdapPath(this string s)
        {
            return !string.IsNullOrWhiteSpace(s) && s.StartsWith("ldap://", StringComparison.InvariantCultureIgnoreCase);
        }

        // http://technet.microsoft.com/en-us/library/aa997275.aspx
        // Active Directory uses the following syntax for distinguished names
        //		LDAP://cn=<common name>,ou=<organizational unit>,dc=<domain component>,dc=<domain component>
        //		<DC=item,DC=item,CN=item,CN=item,OU=item>
        public static string GetDnFromLdapPath(this string ldap)
        {
            string dn = ldap;

            if (!IsLdapPath(ldap))
            { return dn; }

            var s = ldap.ToLowerInvariant().Replace("ldap://", "");
            // remove the domain / server name from the left
            var fwdSlashIndex = s.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase);
            // With no slash left, the remainder is already the DN; otherwise everything after the
            // last slash is kept, dropping a server or domain prefix.
            dn = fwdSlashIndex < 0 ? s : s.Substring(fwdSlashIndex + 1);

            return dn;
        }

        public static string GetLdapPathFromDn(this string dn, string domain = null)
        {
            if (string.IsNullOrWhiteSpace(dn))
            { return null; }

            // Slashes inside a DN are escaped for the ADsPath form, e.g. "CN=a/b" becomes
            // "CN=a\/b". An input that is already a path is returned as is.
            if (IsLdapPath(dn))
            { return dn; }
            var dndeep = dn.Replace("/", "\\/");
            if (!string.IsNullOrWhiteSpace(domain))
            { return string.Format("LDAP://{0}/{1}", domain, dndeep); }
            else
            { return string.Format("LDAP://{0}", dndeep); }
        }

        public static string GetLdapPathFromGuid(this string guid)
        {
            if (string.IsNullOrWhiteSpace(guid))
            { return null; }

            // Spaces become hyphens, so a GUID written with spaces still forms the <GUID=...>
            // binding syntax.
            string guidStr = guid.Trim().Replace(' ', '-');
            return string.Format("LDAP://<GUID={0}>", guidStr);
            
        }

        /// <summary>
        /// Matches only commas not preceded by a backslash, so an escaped comma inside a value such
        /// as "CN=Doe\, Jan" does not split the name.
        /// </summary>
        private static readonly Regex _dnParseRegex = new Regex("(?<![\\\\]),");
        public static string GetParentDnFromDn(this string myDn)
        {
            if (string.IsNullOrWhiteSpace(myDn))
            { return string.Empty; }

            var segs = _dnParseRegex.Split(myDn);
            // Dropping the first segment gives the parent: "CN=Doe\, Jan,OU=Staff,DC=corp" splits
            // into three parts and yields "OU=Staff,DC=corp". A single-segment DN gives an empty
            // string.
            if (segs.Length >= 2)
            {
                return string.Join(",", segs, 1, segs.Length - 1);
            }
            else
            {
                return string.Empty;
            }
        }

        public static string GetDisplayNameFromCN(this string cn)
        {
            // remove the "CN=" prefix and trim off slashes
            string s = cn;
            if (cn.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
            {
                s = cn.Substring(3);
            }
            if (string.IsNullOrWhiteSpace(s))
            { return ""; }
            // Removes every backslash, which unescapes characters: "CN=Doe\, Jan" becomes "Doe,
            // Jan".
            return s.Replace("\\", string.Empty);
        }

        #region --- SearchResult Extensions ---

        public static bool GetIsHiddenLocation(this SearchResult res)
        {
            //  make sure to include property showInAdvancedViewOnly in PropertiesToLoad
            ResultPropertyValueCollection coll = res.Properties["showInAdvancedViewOnly"];
            // A missing or empty attribute counts as not hidden; otherwise the first value is cast
            // to bool.
            return coll != null && coll.Count > 0 && (bool)coll[0];
        }

        public static string GetGuid(this SearchResult res)
        {
            ResultPropertyValueCollection coll = res.Properties["objectGUID"];
            if (coll == null || coll.Count < 1)
            { return String.Empty; }

            object guid = coll[0];
            if (guid == null)
            { return String.Empty; }

            // objectGUID is a 16-byte array, and going through Guid gives the hyphenated text
            // form. A missing attribute or null value gives an empty string instead.
            Guid gg = new Guid((byte[])(guid));
            return gg.ToString();
        }

        public static string GetSID(this SearchResult res)
        {
            // objectSid is binary, and SecurityIdentifier renders it in the S-1-... string form.
            return new SecurityIdentifier((byte[])res.Properties["objectSid"][0], 0).ToString();
        }

        public static string GetName(this SearchResult res)
        {
            return (string)res.Properties["name"][0];
        }

        #endregion --- SearchResult Extensions ---

        #region --- Searcher Extensions ---

        /// <summary>
        /// Scope and page size are always set. Each optional setting is applied only when supplied,
        /// otherwise the searcher keeps its current value. A non-empty properties array replaces
        /// the whole PropertiesToLoad list.
        /// </summary>
        public static void Configure(this DirectorySearcher ds
            , SearchScope scope, int pageSize, TimeSpan? clientTimeout = null, bool? isAsync = null, SortOption sort = null, string[] properties = null)
        {
            if (ds == null) { return; }

            ds.SearchScope = scope;
            ds.PageSize = pageSize;
            if (clientTimeout.HasValue)
            {
                ds.ClientTimeout = clientTimeout.Value;
            }
            if (isAsync.HasValue)
            {
                ds.Asynchronous = isAsync.Value;
            }
            if (sort != null)
            {
                ds.Sort = sort;
            }
            if (properties != null && properties.Length > 0)
            {
                ds.PropertiesToLoad.Clear();
                ds.PropertiesToLoad.AddRange(properties);
            }
        }

        public static void Configure(this PrincipalSearcher ps
            , SearchScope scope, int pageSize, TimeSpan? clientTimeout = null, bool? isAsync = null, SortOption sort = null)
        {
            if (ps == null) { return; }

            // If the wrapped searcher is not a DirectorySearcher, the cast yields null and the
            // other overload returns without changes. The properties to load are left as they are.
            Configure(ps.GetUnderlyingSearcher() as DirectorySearcher, scope, pageSize, clientTimeout, isAsync, sort, null);
        }

        #endregion --- Searcher Extensions ---

    }
}
