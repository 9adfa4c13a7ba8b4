/*
 * Reads raw directory attributes of a UserPrincipal through the DirectoryEntry it wraps, with a
 * typed shortcut for the company attribute.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace MeldaRix.Client.Windows.AD
{
    public static class PrincipalExtensions
    {
        public static object GetPropertyValue(this UserPrincipal user, string propertyName)
        {
            if (user == null) { throw new ArgumentNullException("user"); }
            if (string.IsNullOrWhiteSpace(propertyName)) { throw new ArgumentNullException("propertyName"); }

            var de = user.GetUnderlyingObject() as DirectoryEntry;
            if (de == null) { throw new Exception("Failed to retrieve Directory Entry for user."); }

            // An attribute absent from the entry yields null rather than an exception.
            if (!de.Properties.Contains(propertyName)) 
            { return null; }

            // Value gives the single value, or an array when the attribute holds several.
            return de.Properties[propertyName].Value;
        }

        public static string GetCompanyName(this UserPrincipal user)
        {
            if (user == null) { throw new ArgumentNullException("user"); }

            var val = GetPropertyValue(user, "company");

            // Null passes through; any other value is cast to string.
            return val == null ? null : (string)val;
        }
    }
}
