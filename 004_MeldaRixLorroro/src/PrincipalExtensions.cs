/*
 * Reads raw attributes of a UserPrincipal through its underlying DirectoryEntry, returning null
 * when the attribute is absent; GetCompanyName applies this to the company attribute.
 */
using System;
using System.DirectoryServices.AccountManagement;


namespace MeldaRix.Lorroro {
	public static class PrincipalExtensions {
		public static object GetPropertyValue(this UserPrincipal user, string propertyName)
		{
			if (user == null) throw new ArgumentNullException("user");
			if (string.IsNullOrWhiteSpace(propertyName)) throw new ArgumentNullException("propertyName");
			var entry = user.GetUnderlyingObject() as System.DirectoryServices.DirectoryEntry;
			if (entry == null) throw new Exception("Failed to retrieve Directory Entry for user.");
			if (entry.Properties.Contains(propertyName) == false) return null;
			// Value gives the single value, or an array when the attribute holds several values.
			object val = entry.Properties[propertyName].Value;
			return val;
		}
		
		public static string GetCompanyName(this UserPrincipal user)
		{
			if (user == null) throw new ArgumentNullException("user");
			object val = GetPropertyValue(user, "company");
			// The cast throws if company holds a value that is not a string.
			return (val == null ? null : (string)val);
		}
	}
}
