/*
 * Serializable flat record used to store and reload rules; GroupRule and UsersRule each fill it
 * through their ToDto methods.
 */
using System;

namespace MeldaRix.Client.Windows.Umt.Core.Rules
{
    /// <summary>
    /// For Creating and Updating stored Rules
    /// </summary>
    [Serializable]
    public class RuleDto
    {
        public string RuleID { get; set; }
        public string RuleType { get; set; }
        /// <summary>
        /// Null for group rules; users rules pass their own processing order.
        /// </summary>
        public int? ProcessingOrder { get; set; }
        public string Name { get; set; }
        public string AccountId { get; set; }
        public string SourceObjectId { get; set; }
        /// <summary>
        /// "group" or "ou" for users rules and always "group" for group rules.
        /// </summary>
        public string SourceObjectType { get; set; }
        public bool IsActive { get; set; }
        public bool HasBeenScheduled { get; set; }
        public bool CanCreate { get; set; }
        public bool CanUpdate { get; set; }
        /// <summary>
        /// Null for group rules; users rules carry their user options here.
        /// </summary>
        public MeldaRixUserOptions UserOptions { get; set; }
    }
}
