/*
 * Holds the tool's sync settings and a per-domain list of rule configurations. GetRules reads
 * rules for one domain or for all of them. RemapDomain and SaveDomain rebuild the Domains array
 * through a dictionary keyed by domain name, then raise Changed so listeners can react.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MeldaRix.Lorroro
{
    [Serializable]
    public sealed class UmtConfig
    {
        public bool AllowDisables { get; set; }

        public bool ContinueAfterProcessingFailure { get; set; }

        public bool PerformContainsSearch { get; set; }

        public DomainConfig[] Domains { get; set; }

        /// <summary>
        /// Fired when UMT Config object change.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Raises the <see cref="Changed"/> event.
        /// </summary>
        private void OnChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raise change events as needed.
        /// </summary>
        public void RaiseChangedEvent()
        {
            OnChanged();
        }

        /// <summary>
        /// Get all available AD to MeldaRix rules for a specific domain.
        /// </summary>
        public IEnumerable<RuleDto> GetRules(string domainName = null)
        {
            // An unknown domain gives an empty array. A known domain returns its Rules as stored,
            // which may be null.
            Dictionary<string, DomainConfig> ddic = Domains.GetDomainConfigDictionary();

            if (domainName != null)
            {
                if (!ddic.ContainsKey(domainName))
                {
                    return new RuleDto[0];
                }

                return ddic[domainName].Rules;
            }

            var rls = new List<RuleDto>();

            // Domains whose Rules is null are skipped, so the combined array never fails on a
            // missing list.
            foreach (DomainConfig dom in ddic.Values.Where(dom => dom.Rules != null))
            {
                rls.AddRange(dom.Rules);
            }

            return rls.ToArray();
        }

        /// <summary>
        /// Move domain customization from one domain to another.
        /// </summary>
        public void RemapDomain(string oldName, string newName)
        {
            // With no domains there is nothing to rename, and Changed is not raised.
            if (Domains == null || Domains.Length == 0) return;

            Dictionary<string, DomainConfig> ddic = Domains.GetDomainConfigDictionary();

            // Null names are stored as empty-string keys, the same way SaveDomain does it.
            oldName = oldName ?? string.Empty;
            newName = newName ?? string.Empty;
            DomainConfig match = null;

            if (ddic.TryGetValue(oldName, out match))
            {
                // Matched
                match.DomainName = newName;
                ddic.Remove(oldName);
                // If newName already had an entry, the moved configuration replaces it.
                ddic[newName] = match;

                // Empties the old array's slots before Domains points to the rebuilt array, whose
                // order follows the dictionary's enumeration.
                Array.Clear(Domains, 0, Domains.Length);
                Domains = ddic.Values.ToArray();

                // Raised only when oldName matched. SaveDomain, by contrast, raises it every time.
                RaiseChangedEvent();
            }
        }

        /// <summary>
        /// Save domain customization for a specific domain.
        /// i.e., rules and query username.
        /// </summary>
        public void SaveDomain(string domainName, string userName, IEnumerable<RuleDto> rules)
        {
            Dictionary<string, DomainConfig> ddic;

            if (Domains == null || Domains.Length < 1)
                ddic = new Dictionary<string, DomainConfig>();
            else
                ddic = Domains.GetDomainConfigDictionary();

            domainName = domainName ?? string.Empty;
            // An existing entry is updated in place, and a new one is created otherwise. Both
            // paths overwrite the user name and rules.
            DomainConfig dm = ddic.ContainsKey(domainName) ? ddic[domainName] : new DomainConfig();
            dm.DomainName = domainName;
            dm.UserName = userName;
            // rules must not be null, because ToArray throws on a null source.
            dm.Rules = rules.ToArray();
            ddic[domainName] = dm;

            if (Domains != null)
                Array.Clear(Domains, 0, Domains.Length);

            Domains = ddic.Values.ToArray();

            RaiseChangedEvent();
        }
    }
}
