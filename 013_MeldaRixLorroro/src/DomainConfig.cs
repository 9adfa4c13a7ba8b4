/*
 * Holds one domain's name, user name and rules, writes it as JSON, and turns a collection of them
 * into lookups keyed by domain name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MeldaRix.Lorroro
{
    [Serializable]
    public sealed class DomainConfig
    {
        public string DomainName { get; set; }

        public string UserName { get; set; }

        public RuleDto[] Rules { get; set; }
    }

    public static class DomainConfigExtensions
    {
        /// <summary>
        /// A null config throws, but a null writer returns without writing. Null Rules still
        /// produce an empty Rules array, and each rule is written by RuleDtoExtensions.Write.
        /// </summary>
        public static void Write(this JsonWriter jw, DomainConfig dcfg)
        {
            if (dcfg == null) { throw new ArgumentNullException("dcfg"); }
            if (jw == null) { return; }

            jw.WriteStartObject();
            jw.WritePropertyName("DomainName");
            jw.WriteValue(dcfg.DomainName);
            jw.WritePropertyName("UserName");
            jw.WriteValue(dcfg.UserName);

            jw.WritePropertyName("Rules");
            jw.WriteStartArray();
            if (dcfg.Rules != null)
            {
                foreach (var r in dcfg.Rules)
                {
                    RuleDtoExtensions.Write(jw, r);
                }
            }

            jw.WriteEndArray();
            jw.WriteEndObject();
        }

        /// <summary>
        /// A null domain name is keyed as the empty string, and the first config for each name
        /// wins; for example, of two configs named corp only the first is kept. Keys compare
        /// case-sensitively, so Corp and corp stay separate.
        /// </summary>
        public static Dictionary<string, DomainConfig> GetDomainConfigDictionary(this ICollection<DomainConfig> domains)
        {
            if (domains == null) { throw new ArgumentNullException("domains"); }
            var dict = new Dictionary<string, DomainConfig>();
            if (domains != null && domains.Count > 0)
            {
                foreach (var d in domains)
                {
                    if (!dict.ContainsKey(d.DomainName ?? string.Empty))
                    { dict.Add(d.DomainName ?? string.Empty, d); }
                }
            }
            return dict;
        }

        /// <summary>
        /// Uses the same keying as GetDomainConfigDictionary, but maps each name to its user name,
        /// storing null user names as empty strings.
        /// </summary>
        public static Dictionary<string, string> GetDomainsForSelector(this ICollection<DomainConfig> domains)
        {
            if (domains == null) { throw new ArgumentNullException("domains"); }
            var dict = new Dictionary<string, string>();
            if (domains != null && domains.Count > 0)
            {
                foreach (var d in domains)
                {
                    if (!dict.ContainsKey(d.DomainName ?? string.Empty))
                    { dict.Add(d.DomainName ?? string.Empty, d.UserName ?? string.Empty); }
                }
            }
            return dict;
        }
    }
}
