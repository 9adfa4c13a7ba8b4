/*
 * Keeps the rule set for one connected domain in memory and mirrors it to the app config.
 * LoadRulesFromConfig rehydrates each stored rule against the domain in parallel, keys it by ID in
 * a concurrent dictionary and subscribes to its Changed event. Later edits flow through
 * Rule_Changed into SaveRule, which adds unknown rules and rewrites the domain's whole rule list
 * through SaveToConfig. User rules carry a 1-based ProcessingOrder that the move and remove
 * methods renumber. Each add, remove, clear or reload ends in OnRulesChanged, and Clear also
 * disposes the domain and credentials.
 */
namespace MeldaRix.Lorroro
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;

    using NullGuardEx;

    using MeldaRix.Client;
    using MeldaRix.Client.Core;
    using MeldaRix.Client.Windows.Umt.Core;
    using MeldaRix.Client.Windows.Umt.Core.Analytics;
    using MeldaRix.Client.Windows.Umt.Core.Extensions;
    using MeldaRix.Client.Windows.Umt.Core.Rules;
    using MeldaRix.Client.Windows.Umt.Core.Services;
    using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
    using MeldaRix.Client.Windows.Umt.Ui.Services.Logging;
    using MeldaRix.Client.Windows.Umt.Enums;
    using MeldaRix.Client.Windows.Umt.Messages;
    using MeldaRix.Client.Windows.WPF;
    using MeldaRix.Lorroro.Enums;
    using MeldaRix.Lorroro.Messages;
    using MeldaRix.Lorroro.ViewModels;

    using MeldaRix.Client.ViewModels;

    public sealed class DomainState
    {
        /// <summary>
        /// The app's current config, which a refresh replaces; rules are read from and written to
        /// the same object that App.SaveConfig sends.
        /// </summary>
        [NotNull]
        private UmtConfig umtConfig => App.UmtConfig;

        [NotNull]
        private readonly IUmtLoggingProvider logger;

        /// <summary>
        /// Keyed by rule ID. It is concurrent because LoadRulesFromConfig adds rules from
        /// thread-pool tasks at the same time.
        /// </summary>
        [NotNull]
        private readonly ConcurrentDictionary<string, IRule> rules;

        public DomainState([CheckNull] DomainWrapper domain, [CheckNull] IDomainCredentialProvider creds, [CheckNull] UmtConfig cfg, [CheckNull] IUmtLoggingProvider loggingProvider)
        {
            if (domain == null)
            {
                throw new ArgumentNullException(nameof(domain), "[NullGuardEx] domain is null.");
            }

            if (creds == null)
            {
                throw new ArgumentNullException(nameof(creds), "[NullGuardEx] creds is null.");
            }

            if (cfg == null)
            {
                throw new ArgumentNullException(nameof(cfg), "[NullGuardEx] cfg is null.");
            }

            if (loggingProvider == null)
            {
                throw new ArgumentNullException(nameof(loggingProvider), "[NullGuardEx] loggingProvider is null.");
            }

            this.rules = new ConcurrentDictionary<string, IRule>();
            this.Domain = domain;
            this.CredentialProvider = creds;
            this.logger = loggingProvider;

            // The shared profiler is attached only when AD diagnostics are on, the same condition
            // LoadRulesFromConfig uses to pass a profiler to each rule.
            if (App.EnableADDiagnostics && App.ADProfiler != null)
            {
                Domain.Profiler = App.ADProfiler;
            }
        }

        /// <summary>
        /// Null once Clear has dropped the credential provider, otherwise the provider's name or an
        /// empty string; config reads and writes use this as the domain key.
        /// </summary>
        public string DomainName => CredentialProvider != null ? (CredentialProvider.DomainName ?? string.Empty) : null;

        public DomainWrapper Domain { get; private set; }

        public IDomainCredentialProvider CredentialProvider { get; private set; }

        public bool HasRules => rules.Count > 0;

        public bool IsLoadingRules { get; private set; }

        private bool IsBatchUpdating { get; set; }

        public event EventHandler RulesChanged;

        /// <summary>
        /// Notifies both direct subscribers and anything listening on the app-wide messenger.
        /// </summary>
        private void OnRulesChanged()
        {
            RulesChanged?.Invoke(this, EventArgs.Empty);
            Messenger.Current.Send(new RulesListChangedMessage());
        }

        public IEnumerable<IRule> Rules => rules.Values;

        public IEnumerable<IUsersRule> UserRules => Rules.OfType<IUsersRule>();

        public IEnumerable<IRule> GroupRules => Rules.Where(r => r.IsIGroupRule());

        /// <summary>
        /// Listeners are told the rules are gone before the domain is disposed. Afterwards Domain,
        /// CredentialProvider and DomainName are all null.
        /// </summary>
        public void Clear()
        {
            rules.Clear();
            OnRulesChanged();

            if (Domain != null)
            {
                Domain.ClearGroups();
                Domain.ClearNodes();
                Domain.Dispose();
                Domain = null;
            }

            if (CredentialProvider != null)
            {
                CredentialProvider.Dispose();
                CredentialProvider = null;
            }
        }

        /// <summary>
        /// IsLoadingRules stays true while rules are rehydrated, so observers can tell a reload
        /// from ordinary edits.
        /// </summary>
        public void LoadRulesFromConfig()
        {
            IsLoadingRules = true;
            rules.Clear();

            var ruleDtos = umtConfig.GetRules(DomainName)
                                    .ToArray();

            // An empty config only adds this log line; loading still runs and reports a total of
            // zero.
            if (ruleDtos.Length < 1)
            {
                logger.Report("- No rules configured.");
            }

            logger.Report($"Loading {ruleDtos.Length:N0} Rules ...");
            Analytics.ReportAnalyticsEvent(EventCategory.Account, EventAction.Account_LoadRules, value: (uint)ruleDtos.Length);

            // TotalItems matches the DTO count because LoadRuleAsync sends exactly one increment
            // per DTO.
            Messenger.Current.Send(new LoadingStartMessage { ShowLoadingView = true, Stage = LoadingStage.Rules, TotalItems = ruleDtos.Length });

            IDiagnosticProfiler profiler = (App.EnableADDiagnostics && App.ADProfiler != null) ? App.ADProfiler : null;
            // A bag is used because invalid rules are found from parallel tasks. Their order, and
            // so the order of names in the message, is not fixed.
            var invalidRuleNames = new ConcurrentBag<string>();

            // Every rule is loaded on the thread pool and waited for here, so the invalid-name
            // check, the final count and OnRulesChanged below run on the full set.
            Task.WhenAll(ruleDtos.Select(dto => Task.Run(async () =>
            {
                var rule = await LoadRuleAsync(dto, profiler);
                if (rule == null)
                {
                    return;
                }

                // A repeated ID fails TryAdd. It is reported without throwing, so the remaining
                // rules still load.
                if (rules.TryAdd(rule.ID, rule))
                {
                    if (!rule.IsValid)
                    {
                        // The newline goes on each name so string.Concat below yields one name per
                        // line.
                        invalidRuleNames.Add($"{rule.Name}{Environment.NewLine}");
                    }
                }
                else
                {
                    App.ErrorHandler(new Exception(string.Format(Resources.AppResources.Error_FailedToAddRuleInternal_Format, rule.Name)), null, false, false);
                }
            }))).GetAwaiter().GetResult();

            if (invalidRuleNames.Any())
            {
                string message = $"{Resources.AppResources.Message_ErrorInvalidRules}{Environment.NewLine}{string.Concat(invalidRuleNames)}";
                App.ErrorHandler(new Exception(message), message, true, false);
            }

            IsLoadingRules = false;

            // Counts only rules actually added. For example, 5 DTOs with one that rehydrates to
            // null and one repeated ID log "Loading 5" and then "Finished loading 3".
            logger.Report($"Finished loading {rules.Count:N0} Rules.");

            OnRulesChanged();
        }

        private async Task<IRule> LoadRuleAsync(RuleDto dto, IDiagnosticProfiler profiler)
        {
            // Progress is sent before rehydration, so a DTO that yields no rule still advances the
            // bar.
            Messenger.Current.Send(new LoadingProgressMessage { ProgressIncrement = 1, ProgressText = dto.Name });

            var rule = dto.Rehydrate(Domain, profiler);
            if (rule == null)
            {
                return rule;
            }

            string ruleTypeText;
            // Any rule that is not a users rule is logged as a group rule.
            if (rule is IUsersRule irule)
            {
                ruleTypeText = "Users";
                if (irule.UserOptions == null)
                {
                    // Default user options are filled in only when the stored rule has none.
                    irule.UserOptions = await Client.Windows.Umt.Core.MeldaRixUserOptions.DefaultUserOptions(false);
                }
            }
            else
            {
                ruleTypeText = "Groups";
            }

            // Subscribing here makes later edits to a loaded rule save themselves through
            // Rule_Changed.
            rule.Changed += Rule_Changed;

            // The label falls back from the display name to the ID, then to a fixed text when
            // there is no source object.
            string ruleSourceObject = rule.SourceObject != null ? (rule.SourceObject.DisplayName ?? rule.SourceObject.ID) : "Null Source Object";
            logger.Report($"  {ruleTypeText} Rule:  {rule.Name} [{ruleSourceObject}]");

            if (!rule.IsValid)
            {
                string message = $"Rule is not valid.  The following fields are Invalid:  {string.Join(" | ", rule.InvalidFields)}";
                logger.Report(message);
            }

            return rule;
        }

        public void SaveRule([CheckNull] IRule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException(nameof(rule), "[NullGuardEx] rule is null.");
            }

            // Only an unknown ID is added and counted in analytics. For a known ID the stored
            // instance stays, and the call just rewrites the config and notifies.
            if (!rules.ContainsKey(rule.ID))
            {
                // The add can still fail if another thread inserted the same ID between the check
                // and this call.
                if (!rules.TryAdd(rule.ID, rule))
                {
                    throw new Exception(string.Format(Resources.AppResources.Error_FailedToAddRuleInternal_Format, rule.Name));
                }

                Analytics.ReportAnalyticsEvent(EventCategory.Rules, rule.IsIGroupRule() ? EventAction.Rules_AddGroupsRule : EventAction.Rules_AddUsersRule);
            }

            // Writes every rule of the domain, not just this one.
            SaveToConfig();
            OnRulesChanged();
        }

        public bool TryGetRuleForObject<TRule>([CheckNull] IADObject obj, out TRule rule) where TRule : class, IRule
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj), "[NullGuardEx] obj is null.");
            }

            if ((obj == null) || !(rules?.Any() ?? false))
            {
                rule = null;
                return false;
            }

            // Matches on source object ID regardless of case. Rules without a source object or ID
            // never match, and with several matches, which one wins depends on dictionary order.
            rule = rules?.Values.OfType<TRule>().FirstOrDefault(r => r.SourceObject?.ID?.Equals(obj.ID, StringComparison.OrdinalIgnoreCase) ?? false);

            return rule != null;
        }

        public int HighestUserRuleOrderNum()
        {
            // Rules without an order count as 0. For orders 1, 3 and null the result is 3; with no
            // user rules it is 0.
            return UserRules.OrderBy(r => r.ProcessingOrder ?? 0).LastOrDefault()?.ProcessingOrder ?? 0;
        }

        public void MoveRuleUpOne([CheckNull] IUsersRule targetRule)
        {
            if (targetRule == null)
            {
                throw new ArgumentNullException(nameof(targetRule), "[NullGuardEx] targetRule is null.");
            }

            if ((targetRule.ProcessingOrder == null) || (targetRule.ProcessingOrder == 1))
            {
                return;
            }

            // The index math assumes user-rule orders run 1..n without gaps or nulls, so an order
            // equals its position plus one. Target order 3 picks index 1, the order-2 rule, and
            // the two swap orders.
            var rulesOrdered = UserRules.OrderBy(r => r.ProcessingOrder).ToList();
            var ruleAbove = rulesOrdered[(int)targetRule.ProcessingOrder - 2];
            ruleAbove.ProcessingOrder = ruleAbove.ProcessingOrder + 1;
            targetRule.ProcessingOrder = targetRule.ProcessingOrder - 1;
        }

        public void MoveRuleDownOne([CheckNull] IUsersRule targetRule)
        {
            if (targetRule == null)
            {
                throw new ArgumentNullException(nameof(targetRule), "[NullGuardEx] targetRule is null.");
            }

            // Nulls sort ahead of numbers here, so the index lookup below depends on every user
            // rule having an order.
            var rulesOrdered = UserRules.OrderBy(r => r.ProcessingOrder).ToList();

            int startOrderNum = targetRule.ProcessingOrder.GetValueOrDefault();
            if (targetRule.ProcessingOrder == null)
            {
                // A rule with no order is sent to the end instead. Its logged old value is 0, from
                // GetValueOrDefault.
                targetRule.ProcessingOrder = HighestUserRuleOrderNum() + 1;
                logger.Report(new RuleChangeLogEntry(targetRule, RuleChangeType.Update, nameof(targetRule.ProcessingOrder), targetRule.ProcessingOrder.ToString(), startOrderNum.ToString()));

                return;
            }
            else if (targetRule.ProcessingOrder == rulesOrdered.Count)
            {
                return;
            }

            // The 0-based index equal to the 1-based order is the next rule: target order 2 reads
            // index 2, the order-3 rule, which becomes 2 while the target becomes 3.
            var ruleBelow = rulesOrdered[(int)targetRule.ProcessingOrder];
            int belowOrderNum = ruleBelow.ProcessingOrder.GetValueOrDefault();

            ruleBelow.ProcessingOrder = ruleBelow.ProcessingOrder - 1;
            logger.Report(new RuleChangeLogEntry(ruleBelow, RuleChangeType.Update, nameof(ruleBelow.ProcessingOrder), ruleBelow.ProcessingOrder.ToString(), belowOrderNum.ToString()));

            targetRule.ProcessingOrder = targetRule.ProcessingOrder + 1;
            logger.Report(new RuleChangeLogEntry(targetRule, RuleChangeType.Update, nameof(targetRule.ProcessingOrder), targetRule.ProcessingOrder.ToString(), startOrderNum.ToString()));
        }

        public void RemoveRule([CheckNull] IRule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException(nameof(rule), "[NullGuardEx] rule is null.");
            }

            logger.Report(new RuleChangeLogEntry(rule, RuleChangeType.Delete));
            Analytics.ReportAnalyticsEvent(EventCategory.Rules, EventAction.Rules_DeleteRule);

            // While this flag is set, Rule_Changed skips saving, so renumbering the other rules
            // does not write the config once per rule; one save follows below.
            IsBatchUpdating = true;

            rule.Changed -= Rule_Changed;
            if (rules.ContainsKey(rule.ID))
            {
                if (!rules.TryRemove(rule.ID, out var poppedRule))
                {
                    // The flag is reset before throwing so that later rule edits still save.
                    IsBatchUpdating = false;

                    throw new Exception(string.Format(Resources.AppResources.Error_FailedToRemoveRuleInternal_Format, rule.Name));
                }

                if (rule is IUsersRule userRule)
                {
                    UpdateRulesOrderAfterRuleDeleted(userRule);
                }
            }

            IsBatchUpdating = false;

            SaveToConfig();
            OnRulesChanged();
        }

        private void UpdateRulesOrderAfterRuleDeleted([CheckNull] IUsersRule deletedRule)
        {
            if (deletedRule == null)
            {
                throw new ArgumentNullException(nameof(deletedRule), "[NullGuardEx] deletedRule is null.");
            }

            // Closes the gap left by the deleted rule: with orders 1–4, deleting 2 turns 3 and 4
            // into 2 and 3. If the deleted rule had no order, the comparison is false for each
            // rule and nothing changes.
            rules.Values
                 .Where(r => r is IUsersRule && ((IUsersRule)r).ProcessingOrder > deletedRule.ProcessingOrder)
                 .Select(r => r as IUsersRule)
                 .ToList()
                 .ForEach(r => r.ProcessingOrder = r.ProcessingOrder - 1);
        }

        public void ClearRules(RulesDeleteMode mode)
        {
            Analytics.ReportAnalyticsEvent(EventCategory.Rules, mode == RulesDeleteMode.UserRules ? EventAction.Rules_DeleteUserRules : EventAction.Rules_DeleteGroupRules);

            // Any mode other than UserRules removes group rules.
            var deleteRules = mode == RulesDeleteMode.UserRules ? rules.Values.Where(i => i.IsIUsersRule()).ToList()
                                                                : rules.Values.Where(i => i.IsIGroupRule()).ToList();

            foreach (var rule in deleteRules)
            {
                // Unsubscribing first means the removed rules can no longer trigger saves, so one
                // save at the end covers the whole batch.
                rule.Changed -= Rule_Changed;
                rules.TryRemove(rule.ID, out var popRule);
            }

            SaveToConfig();
            OnRulesChanged();
        }

        public void SaveToConfig()
        {
            // Rules is a live view of the dictionary, so it is read while the config is written.
            var dtos = Rules?.Select(r => r.ToDto()) ?? new RuleDto[0];
            umtConfig.SaveDomain(DomainName, CredentialProvider?.UserName, dtos);
        }

        private void Rule_Changed(object sender, RuleChangedEventArgs e)
        {
            // Saves the rule carried in the event args, not the sender. Changes made during a
            // batch update in RemoveRule are left to its single save.
            if (sender != null && e != null && e.Rule != null && !IsBatchUpdating)
            {
                SaveRule(e.Rule);
            }
        }
    }
}
