/*
 * Builds readable change-log entries for rule and setting edits and passes a short message and a
 * detail text to GenericConfigChangeLogEntry. Change formats a single old-to-new pair. Changes
 * filters a list of name/old/new triples down to those that differ and joins them. The edit
 * entries compare a stored rule with its edit view model field by field.
 */
using System.Linq;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Client.Windows.Umt.Ui.Services.Logging
{
    public class RuleChangeLogEntry : GenericConfigChangeLogEntry
    {
        /// <summary>
        /// Example: a rule named R1 with propertyName "Enabled", old "false" and new "true" gives
        /// the detail "Rule [ R1 ] &lt;changeType&gt;: Enabled [ false ] -&gt; [ true ]". A null
        /// propertyName gives a null detail. A null rule throws NullReferenceException.
        /// </summary>
        public RuleChangeLogEntry(IRule rule, RuleChangeType changeType, string propertyName = null, string newValue = null, string oldValue = null)
            : base("Rule [ " + rule.Name + " ] " + changeType,
                   propertyName == null ? null : "Rule [ " + rule.Name + " ] " + changeType + ": " + Change(propertyName, oldValue, newValue))
        {
        }

        /// <summary>
        /// Null values concatenate as empty text, as in "Name [  ] -&gt; [ x ]".
        /// </summary>
        internal static string Change(string name, object oldValue, object newValue) => name + " [ " + oldValue + " ] -> [ " + newValue + " ]";

        /// <summary>
        /// Lists only the fields whose value differs, as name [ old ] -> [ new ].
        /// </summary>
        internal static string Changes(string shortMessage, params object[][] fields)
        {
            // Each field is { name, old, new }. Equals(object, object) handles nulls and compares
            // boxed values by value, so equal booleans do not count as a change.
            var changed = fields.Where(f => !Equals(f[1], f[2])).Select(f => Change((string)f[0], f[1], f[2])).ToArray();
            // With no differences the result is "<shortMessage>: no changes". Otherwise the pairs
            // are joined with " | ".
            return shortMessage + ": " + (changed.Any() ? string.Join(" | ", changed) : "no changes");
        }
    }

    public class UserRuleEditChangeLogEntry : GenericConfigChangeLogEntry
    {
        /// <summary>
        /// Missing options are normalised to false or an empty string, so a null UserOptions and an
        /// empty view-model value are not logged as a change.
        /// </summary>
        public UserRuleEditChangeLogEntry(IUsersRule rule, UserRuleEditViewModel vm)
            : base("User Rule [ " + rule.Name + " ] Updated", RuleChangeLogEntry.Changes("User Rule [ " + rule.Name + " ] Updated",
                new object[] { "CanCreate", rule.CanCreate, vm.CanCreate },
                new object[] { "CanUpdate", rule.CanUpdate, vm.CanUpdate },
                new object[] { "NotifyOnCreate", rule.UserOptions?.NotifyOnCreate ?? false, vm.NotifyOnCreate },
                new object[] { "Company", rule.UserOptions?.CompanyNameDefault ?? string.Empty, vm.Company ?? string.Empty },
                new object[] { "UserAccessPolicy", rule.UserOptions?.UserAccessPolicy, vm.SelectedUserAccessPolicy?.Id },
                new object[] { "StoragePolicy", rule.UserOptions?.StoragePolicy, vm.SelectedStoragePolicy?.Id },
                new object[] { "FileAndFolderPolicy", rule.UserOptions?.FileAndFolderPolicy, vm.SelectedFileAndFolderPolicy?.Id }))
        {
        }
    }

    public class GroupRuleEditChangeLogEntry : GenericConfigChangeLogEntry
    {
        public GroupRuleEditChangeLogEntry(IGroupRule rule, GroupRuleEditViewModel vm)
            : base("Group Rule [ " + rule.Name + " ] Updated", RuleChangeLogEntry.Changes("Group Rule [ " + rule.Name + " ] Updated",
                new object[] { "CanCreate", rule.CanCreate, vm.CanCreate },
                new object[] { "CanUpdate", rule.CanUpdate, vm.CanUpdate }))
        {
        }
    }

    public class SettingValueChangeLogEntry : GenericConfigChangeLogEntry
    {
        /// <summary>
        /// The detail repeats the setting name, as in "Setting [ S ] Updated: S [ old ] -&gt; [ new
        /// ]".
        /// </summary>
        public SettingValueChangeLogEntry(string settingName, string newValue, string oldValue)
            : base("Setting [ " + settingName + " ] Updated", "Setting [ " + settingName + " ] Updated: " + RuleChangeLogEntry.Change(settingName, oldValue, newValue))
        {
        }
    }
}
