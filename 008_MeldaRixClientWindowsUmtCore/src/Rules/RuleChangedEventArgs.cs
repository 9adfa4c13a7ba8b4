using System;

namespace MeldaRix.Client.Windows.Umt.Core.Rules
{
    /// <summary>
    /// Event args holds the changed rule and the name of the changed property
    /// </summary>
    public sealed class RuleChangedEventArgs : EventArgs
    {
        /// <summary>
        /// PropertyName may be null. The rule setters raise changes with OnChanged(null).
        /// </summary>
        public RuleChangedEventArgs(IRule rule, string changedPropertyName)
        {
            Rule = rule;
            PropertyName = changedPropertyName;
        }

        public IRule Rule { get; set; }
        public string PropertyName { get; set; }
    }
}
