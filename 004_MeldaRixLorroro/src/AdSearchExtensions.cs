/*
 * Provides string and search-result helpers for converting between LDAP paths, distinguished names
 * and GUID bind paths, and for reading common attributes from SearchResult values. The DN helpers
 * chain together: a path is stripped to its DN, then to its parent DN. The two Configure overloads
 * apply one set of search options to a DirectorySearcher, or to the DirectorySearcher underlying a
 * PrincipalSearcher.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.Text.RegularExpressions;


namespace MeldaRix.Lorroro
{
	public static class AdSearchExtensions
	{
		public static bool IsLdapPath(this string s)
		{
			return !string.IsNullOrWhiteSpace(s) && s.StartsWith("ldap://", StringComparison.InvariantCultureIgnoreCase);
		}

		public static string GetDnFromLdapPath(this string ldap)
		{
			string res = ldap;
			if (! IsLdapPath(ldap)) return res;
			string left = ldap.ToLowerInvariant().Replace("ldap://", "");
			int pos = left.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase);
			res = (pos < 0 ? left : left.Substring(pos + 1));
			return res;
		}

		public static string GetLdapPathFromDn(this string dn, string domain = null)
		{
			if (string.IsNullOrWhiteSpace(dn)) return null;
			// A value that is already an LDAP path is returned as is; otherwise slashes inside the
			// DN are escaped so a server prefix and the DN stay separable.
			if (IsLdapPath(dn)) return dn;
			string escaped = dn.Replace("/", "\\/");
			if (! string.IsNullOrWhiteSpace(domain)) return string.Format("LDAP://{0}/{1}", domain, escaped);
			return string.Format("LDAP://{0}", escaped);
		}

		public static string GetLdapPathFromGuid(this string guid)
		{
			if (string.IsNullOrWhiteSpace(guid)) return null;
			string g = guid.Trim().Replace(' ', '-');
			return string.Format("LDAP://<GUID={0}>", g);
		}

		/// <summary>
		/// Matches only commas not preceded by a backslash, so an escaped comma inside an RDN value
		/// such as "CN=Smith\, Jo" does not split it.
		/// </summary>
		private static readonly Regex _dnParseRegex = new Regex(@"(?<![\\]),");

		public static string GetParentDnFromDn(this string myDn)
		{
			if (string.IsNullOrWhiteSpace(myDn)) return string.Empty;
			var rdnArray = _dnParseRegex.Split(myDn);
			// A single RDN has no parent and yields an empty string; otherwise the first RDN is
			// dropped: "CN=A,OU=B,DC=c" gives "OU=B,DC=c".
			if (rdnArray.Length < 2) return string.Empty;
			return string.Join(",", rdnArray, 1, rdnArray.Length - 1);
		}


		public static string GetDisplayNameFromCN(this string cn)
		{
			string name = cn;
			// Only a leading "CN=" is removed, and every backslash is dropped, so "CN=Smith\, Jo"
			// gives "Smith, Jo".
			if (cn.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
				name = cn.Substring(3);
			if (string.IsNullOrWhiteSpace(name)) return "";
			return name.Replace(@"\", string.Empty);
		}

		public static bool GetIsHiddenLocation(this SearchResult res)
		{
			ResultPropertyValueCollection hidden = res.Properties["showInAdvancedViewOnly"];
			// True only when the attribute is present and its first value is true.
			return hidden != null && hidden.Count > 0 && (bool)hidden[0];
		}

		public static string GetGuid(this SearchResult res)
		{
			ResultPropertyValueCollection propValue = res.Properties["objectGUID"];
			if (propValue == null || propValue.Count < 1) return string.Empty;
			object v = propValue[0];
			if (v == null) return string.Empty;
			// objectGUID is read as raw bytes and formatted in the standard hyphenated Guid form.
			var guid = new Guid((byte[])v);
			return guid.ToString();
		}

		public static string GetSID(this SearchResult res)
		{
			// Reads the binary SID starting at offset 0 and returns its S-1-... string form.
			return new SecurityIdentifier((byte[])res.Properties["objectSid"][0], 0).ToString();
		}

		public static string GetName(this SearchResult res)
		{
			return (string)res.Properties["name"][0];
		}

		public static void Configure(this DirectorySearcher ds,
				SearchScope scope,
				int pageSize,
				TimeSpan? clientTimeout = null,
				bool? isAsync = null,
				SortOption sort = null,
				string[] properties = null,
				bool referralChasingAll = false)
		{
			// A null searcher is ignored. Timeout, async mode and sort change only when supplied,
			// and referral chasing is only ever raised to All here, never reset.
			if (ds == null) return;
			if (referralChasingAll) ds.ReferralChasing = ReferralChasingOption.All;
			ds.SearchScope = scope;
			ds.PageSize = pageSize;
			if (clientTimeout != null) ds.ClientTimeout = clientTimeout.Value;
			if (isAsync != null) ds.Asynchronous = isAsync.Value;
			if (sort != null) ds.Sort = sort;
			// A null or empty list leaves PropertiesToLoad as it was; otherwise the list is
			// replaced, not extended.
			if (properties == null || properties.Length == 0) return;
			ds.PropertiesToLoad.Clear();
			ds.PropertiesToLoad.AddRange(properties);
		}

		public static void Configure(this PrincipalSearcher ps,
				SearchScope scope,
				int pageSize,
				TimeSpan? clientTimeout = null,
				bool? isAsync = null,
				SortOption sort = null,
				bool referralChasingAll = false)
		{
			if (ps == null) return;
			// No property list is passed on, so the underlying searcher's PropertiesToLoad is left
			// as is.
			var ds = ps.GetUnderlyingSearcher() as DirectorySearcher;
			ds.Configure(scope, pageSize, clientTimeout, isAsync, sort, referralChasingAll: referralChasingAll);
		}
	}
}
