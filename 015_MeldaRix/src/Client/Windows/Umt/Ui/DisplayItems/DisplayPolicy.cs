/*
 * Turns one category-and-policy pair into display text, looking up the policy's name through the
 * data service.
 */
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core.Services;

namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    public sealed class DisplayPolicy
    {
        /// <summary>
        /// Resolved once, when the type is first used, and shared by every instance.
        /// </summary>
        private static readonly IMeldaRixDataService DataService = ServiceLocator.Current.GetInstance<IMeldaRixDataService>();

        public string Category { get; }
        public bool IsActive { get; }
        private string policyName;
        public string PolicyName
        {
            // An inactive policy named "Mail" reads "Mail (inactive)".
            get { return IsActive ? policyName : policyName + " (inactive)"; }
            set { policyName = value; }
        }

        public DisplayPolicy(KeyValuePair<PolicyCategory, UserPolicy> policy)
        {
            Category = policy.Key.ToString();
            // A missing Active value counts as inactive.
            IsActive = policy.Value.Active.GetValueOrDefault(false);
            // A null name becomes empty, so an inactive unnamed policy reads " (inactive)".
            PolicyName = DataService.GetPolicyName(policy.Value.Policy.Id) ?? string.Empty;
        }
    }
}
