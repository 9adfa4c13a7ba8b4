/*
 * Loosely checks an email: after trimming it rejects any "..", then needs text, "@", text, ".",
 * text somewhere in the value. Null input throws on Trim.
 */
using System.Text.RegularExpressions;

namespace MeldaRix.Client.Core.Models
{
    public static class WeakEmailValidation
    {
        public static bool IsValidEmailAddress(string emailAddress)
        {
            emailAddress = emailAddress.Trim();
            if (emailAddress.Contains("..")) return false;
            return new Regex(".+\\@.+\\..+").IsMatch(emailAddress);
        }
    }
}
