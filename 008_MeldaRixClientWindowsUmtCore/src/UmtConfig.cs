using System;
using System.Collections.Generic;
using System.Linq;

namespace MeldaRix.Client.Windows.Umt.Core
{
    /// <summary>
    /// seserializable container for UMT configuration and runtime user settings
    /// </summary>
    [Serializable]
    public sealed class UmtConfig
    {
        public bool AllowDisables { get; set; }

        public bool ContinueAfterProcessingFailure { get; set; }

        public bool PerformContainsSearch { get; set; }
        
        /// <summary>
        /// Domain configuration data, per-LDAP domain (optional)
        /// </summary>
        public DomainConfig[] Domains { get; set; }

        /// <summary>
        /// Event indicates when either:  (1) configuration is changed and needs to be saved; (2) configuration has been saved.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Returns an enumeration of all <c>RuleDto</c>s across the full set of configured domains (as specified by name) that share the same property sync rule type.
        /// </summary>
        /// <param name="domainName">
        /// Optional <c>String</c> parameter which if non-empty specifies the name of the LDAP domain from which to read all rules.  If unspecified, will return ALL property sync rules from across all domains.
        /// </param>
        /// <returns>
        /// The enumeration of all <c>RuleDto</c>s from across the full set of configured domains (as specified by name) that match the given type.
        /// </returns>
        public IEnumerable<Rules.RuleDto> GetRules(string domainName = null)
        {
            // GetDomainConfigDictionary is called on Domains even when it is null, so this call's
            // handling of a null array decides whether an unconfigured instance can be queried.
            var domains = Domains.GetDomainConfigDictionary();
            if (domainName != null)
            {
                // An unknown domain name yields an empty array rather than null; a known domain
                // returns its Rules as stored, which may be null.
                return domains.ContainsKey(domainName) ? domains[domainName].Rules : new Rules.RuleDto[] { };
            }

            List<Rules.RuleDto> rtnRules = new List<Rules.RuleDto>();
            // Domains whose Rules are null are skipped so AddRange is never handed a null
            // collection.
            foreach (var domain in domains.Values.Where(dom => dom.Rules != null))
            {
                rtnRules.AddRange(domain.Rules);
            }

            // A copy is returned, so callers editing the result do not alter any domain's Rules.
            return rtnRules.ToArray();                       
        }

        #region Domain Configuration Changed Actions

        private void OnChanged()
        {
            if(Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Public method to allow for external classes to force the Changed event to be raised
        /// {caused by internal changes to array that do not trigger the property sync rule enumeration's collection changed events}
        /// </summary>
        public void RaiseChangedEvent()
        {
            OnChanged();
        }

        public void RemapDomain(string oldName, string newName)
        {
            if (Domains == null || Domains.Length == 0) return;

            var dict = Domains.GetDomainConfigDictionary();
            // Null names are treated as the empty string so they can serve as dictionary keys,
            // matching how SaveDomain stores a null domain name.
            oldName = oldName ?? string.Empty;
            newName = newName ?? string.Empty;

            DomainConfig domConfig = null;
            if (dict.TryGetValue(oldName, out domConfig))
            {
                // The entry is renamed in place and re-keyed; if newName already exists, that
                // domain is overwritten and lost.
                domConfig.DomainName = newName;
                dict.Remove(oldName);
                dict[newName] = domConfig;
                // The old array is cleared before being replaced, so any holder of the previous
                // reference sees only nulls rather than stale domains.
                Array.Clear(Domains, 0, Domains.Length);
                Domains = dict.Values.ToArray();
                RaiseChangedEvent();
            }
        }

        /// <summary>
        /// Creates the domain entry if absent, otherwise replaces its user name and rules, then
        /// rebuilds Domains and raises Changed. rules must not be null, because ToArray is called
        /// on it.
        /// </summary>
        public void SaveDomain(string domainName, string userName, IEnumerable<Rules.RuleDto> rules)
        {
            Dictionary<String, DomainConfig> destDic;
            //take existing configuration if it exists and make a mutable domain dictionary out of it
            if (Domains == null || Domains.Length < 1)
            {
                destDic = new Dictionary<String, DomainConfig>();
            }
            else
            {
                destDic = Domains.GetDomainConfigDictionary();
            }

            domainName = domainName ?? string.Empty;
            // An existing config object is reused, so fields other than name, user and rules keep
            // their values.
            var domainConfig = destDic.ContainsKey(domainName) ? destDic[domainName] : new DomainConfig();
            domainConfig.DomainName = domainName;
            domainConfig.UserName = userName;
            domainConfig.Rules = rules.ToArray();
            destDic[domainName] = domainConfig;

            //apply field updates
            if (Domains != null) Array.Clear(Domains, 0, Domains.Length);
            // Order follows the dictionary's enumeration, so a domain's position in Domains may
            // shift after a save.
            Domains = destDic.Values.ToArray();

            //raise the changed event
            RaiseChangedEvent();
        }

        #endregion
    }

}
