/*
 * Carries the changed rule and the changed property's name to event handlers.
 */
namespace MeldaRix.Lorroro
{
	using System;

	public sealed class RuleChangedEventArgs : EventArgs
	{
		public RuleChangedEventArgs(IRule rule, string changedPropertyName)
		{
			this.Rule = rule;
			this.PropertyName = changedPropertyName;
		}

		public IRule Rule { get; set; }

		public string PropertyName { get; set; }
	}
}
