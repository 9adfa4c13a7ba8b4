/*
 * Defines a rule tied to a source directory object: flags for permissions, activity, scheduling
 * and conflicts, validation results, a change event, and conversion to a transfer object.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Core.Rules
{
	public interface IRule
	{
		string ID { get; }

		string Name { get; set; }

		string AccountId { get; set; }

		bool CanCreate { get; set; }

		bool CanUpdate { get; set; }

		bool IsActive { get; set; }

		bool HasBeenScheduled { get; set; }

		bool HasConflicts { get; set; }

		bool IsValid { get; }

		IEnumerable<string> InvalidFields { get; }

		event EventHandler<RuleChangedEventArgs> Changed;

		IADObject SourceObject { get; }

		/// <summary>
		/// The state defaults to OK, so passing only the object reports no problem with it.
		/// </summary>
		void SetSourceObject(
			IADObject obj,
			RuleSourceObjectState state = RuleSourceObjectState.OK);

		RuleSourceObjectState SourceObjectState { get; set; }

		RuleDto ToDto();
	}
}
