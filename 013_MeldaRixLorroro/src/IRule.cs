/*
 * Common contract for sync rules: identity and owning account, permission and state flags,
 * validity with the names of invalid fields, and a change event. It also covers the source object,
 * the state of resolving that object, and conversion to a DTO.
 */
using System;
using System.Collections.Generic;

namespace MeldaRix.Lorroro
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
        bool IsValid { get; }
        IEnumerable<string> InvalidFields { get; }
        bool HasConflicts { get; set; }
        
        event EventHandler<RuleChangedEventArgs> Changed;
        IADObject SourceObject { get; }
        /// <summary>
        /// The state defaults to OK, so callers that omit it mark the source as resolved.
        /// </summary>
        void SetSourceObject(IADObject obj, RuleSourceObjectState state = RuleSourceObjectState.OK);
        RuleSourceObjectState SourceObjectState { get; set; }
        RuleDto ToDto();
    }
}
