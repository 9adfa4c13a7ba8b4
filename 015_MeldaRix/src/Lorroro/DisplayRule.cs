/*
 * Wraps an IRule for display, exposing its state through read-through properties and relaying the
 * rule's own Changed events as PropertyChanged. The constructor takes the text from the rule name,
 * subscribes to Changed, and derives SortType and SortName by testing whether the rule is a users
 * rule, a group rule or neither. IsActive is the one writable property. Its setter asks
 * AdLinkResetModeHelper whether rules may be modified in the app's current reset mode before it
 * touches the rule.
 */
using System;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Extensions;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using System.ComponentModel;
using MeldaRix.Client.Windows.Umt.Core.Helpers;

namespace MeldaRix.Lorroro
{
    public sealed class DisplayRule :
        DisplayItem
    {
        private readonly IRule _rule;

        /// <summary>
        /// The rule must not be null, because its Name is read straight away.
        /// </summary>
        public DisplayRule(IRule r)
        {
            _rule = r;

            this.DisplayText = _rule.Name;

            // After this, any Changed event with a non-blank PropertyName re-raises
            // PropertyChanged under that same name, so bindings to a wrapper property of that
            // name, such as IsValid or HasConflicts, refresh.
            _rule.Changed += _rule_Changed;

            if (RuleExtensions.IsIUsersRule(_rule))
            {
                this.SortType = "user";
                // Strips the users-rule suffix so sorting uses the bare name, e.g. "Sales Group -
                // Sync Users" becomes "Sales"; a null or blank name becomes an empty string.
                this.SortName = string.IsNullOrWhiteSpace(_rule.Name) ? "" : _rule.Name.Replace(" Group - Sync Users", "").Replace("  OU - Sync Users", "");
            }
            else if (RuleExtensions.IsIGroupRule(_rule))
            {
                this.SortType = "group";
                // Strips the group-rule suffix, e.g. "Sales" followed by two spaces and "- Sync
                // Group" becomes "Sales"; a null or blank name becomes an empty string.
                this.SortName = string.IsNullOrWhiteSpace(_rule.Name) ? "" : _rule.Name.Replace("  - Sync Group", "");
            }
            else
            {
                this.SortType = "";
                // For any other rule the name is kept whole: null becomes an empty string, but a
                // blank name is kept as it is.
                this.SortName = (_rule.Name == null ? "" : _rule.Name);
            }
        }

        private void _rule_Changed(object sender, RuleChangedEventArgs e)
        {
            // Null event args or a blank property name raise nothing.
            if (e != null && string.IsNullOrWhiteSpace(e.PropertyName) == false)
                OnPropertyChanged(e.PropertyName);
        }

        public IRule Rule
        {
            get
            {
                return _rule;
            }
        }

        public string SortName { get; private set; }
        public string SortType { get; private set; }
        /// <summary>
        /// Read through on every get, so the rule's SourceObject must be non-null whenever this is
        /// bound.
        /// </summary>
        public string TargetNameText
        {
            get
            {
                return _rule.SourceObject.DisplayName;
            }
        }

        public string TargetStatusText
        {
            get
            {
                // Puts the rule's SourceObjectState into a fixed sentence, with two spaces after
                // the colon and a closing period.
                return string.Format("AD Source Object:  {0}.", _rule.SourceObjectState);
            }
        }

        public bool IsActive
        {
            get
            {
                return _rule.IsActive;
            }
            set
            {
                // When the app's LocalAdLinkResetMode does not allow rule changes, the set returns
                // early: the rule keeps its value and no notification fires.
                if (AdLinkResetModeHelper.CanModifyRules(((UmtApp)Client.ViewModels.ServiceLocator.Current.GetInstance<Client.Windows.WPF.WindowsApp>()).LocalAdLinkResetMode) == false)
                    return;
                _rule.IsActive = value;
                // With no argument, CallerMemberName supplies "IsActive"; IsActiveChanged
                // listeners run only after bound views have been notified.
                OnPropertyChanged();
                OnIsActiveChanged();
            }
        }

        public bool IsValid
        {
            get
            {
                return _rule.IsValid;
            }
        }

        public bool HasConflicts
        {
            get
            {
                return _rule.HasConflicts;
            }
        }

        public bool HasBeenScheduled
        {
            get
            {
                return _rule.HasBeenScheduled;
            }
        }

        public event EventHandler IsActiveChanged;
        private void OnIsActiveChanged()
        {
            if (IsActiveChanged != null)
                IsActiveChanged(this, EventArgs.Empty);
        }
    }
}
