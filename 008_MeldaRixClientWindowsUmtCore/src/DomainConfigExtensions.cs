using System;
using System.Collections.Generic;
using NullGuardEx;
using Newtonsoft.Json;
using MeldaRix.Client.Windows.Umt.Core.Extensions;

namespace MeldaRix.Client.Windows.Umt.Core
{
    /// <summary>
    /// Convenience and helper extension methods for the object MeldaRix.Client.Umt.Core.DomainConfig.
    /// </summary>
    public static class DomainConfigExtensions
    {
        /// <summary>
        /// Convenience method for writing this <see cref="DomainConfig"/> to a <see cref="JsonWriter"/>
        /// </summary>
        /// <param name="jw"></param>
        /// <param name="dcfg"></param>
        public static void Write(this JsonWriter jw, DomainConfig dcfg)
        {
            // A null config is a caller error and throws, but a null writer is silently ignored,
            // so nothing is written and no exception is raised.
            if (dcfg == null)
            {
                throw new ArgumentNullException("dcfg");
            }

            if (jw == null)
            {
                return;
            }

            jw.WriteStartObject();
            jw.WritePropertyName("DomainName");
            jw.WriteValue(dcfg.DomainName);
            jw.WritePropertyName("UserName");
            jw.WriteValue(dcfg.UserName);
            jw.WritePropertyName("Rules");
            jw.WriteStartArray();
            // A null Rules list still produces an empty "Rules" array, so readers always find the
            // property present.
            if (dcfg.Rules != null)
            {
                foreach (var rdto in dcfg.Rules)
                {
                    // Each rule goes through the RuleDto Write overload, which must emit a
                    // complete JSON value to keep the array well formed.
                    jw.Write(rdto);
                }
            }

            jw.WriteEndArray();
            jw.WriteEndObject();
        }

        /// <summary>
        /// Takes an <see cref="ICollection{T}"/> of <see cref="DomainConfig"/> objects and returns
        /// a <see cref="Dictionary{TKey,TValue}"/> with <see cref="DomainConfig.DomainName"/> as the key and
        /// the corresponding <see cref="DomainConfig"/> object as the value.
        /// </summary>
        /// <param name="domains"></param>
        /// <returns></returns>
        public static Dictionary<string, DomainConfig> GetDomainConfigDictionary([CheckNull] this ICollection<DomainConfig> domains)
        {
            if (domains == null)
            {
                throw new ArgumentNullException("domains", "[NullGuardEx] domains is null.");
            }

            var dict = new Dictionary<string, DomainConfig>();
            foreach (var dconfig in domains)
            {
                // ContainsKey and Add both use the null-coalesced key, so a null DomainName
                // is stored under the empty string.
                if (!dict.ContainsKey(dconfig.DomainName ?? String.Empty))
                {
                    // On duplicate domain names the first config wins and later ones are dropped
                    // without notice.
                    dict.Add(dconfig.DomainName ?? String.Empty, dconfig);
                }
            }

            return dict;
        }

        public static Dictionary<string, string> GetDomainsForSelector([CheckNull] this ICollection<DomainConfig> domains)
        {
            if (domains == null)
            {
                throw new ArgumentNullException("domains", "[NullGuardEx] domains is null.");
            }

            var dict = new Dictionary<string, string>();
            foreach (var dconfig in domains)
            {
                if (!dict.ContainsKey(dconfig.DomainName ?? String.Empty))
                {
                    // Maps domain name to the user name for that domain; a null user name is
                    // stored as the empty string, and duplicates keep the first entry.
                    dict.Add(dconfig.DomainName ?? String.Empty, dconfig.UserName??String.Empty);
                }
            }

            return dict;
        }
    }
}
