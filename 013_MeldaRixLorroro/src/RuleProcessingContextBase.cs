/*
 * Holds the shared state of a rule-processing run: the rules to apply, the desired users and
 * groups, the queue of sync actions and the failure recorded for each object. Subclasses implement
 * ProcessRulesAsync. Reset clears every collection before a run, and HandleFailedAction uses the
 * two user/action maps to block later actions for a user whose creation failed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Lorroro.Models;

namespace MeldaRix.Lorroro
{
    public abstract class RuleProcessingContextBase
    {
        protected IMeldaRixDataProvider _meldaRixDataProvider;
        protected bool _hasProfiler;
        private IDiagnosticProfiler _profiler;
        
        /// <summary>
        /// Backing set for the desired groups. Reset clears it and separately replaces
        /// DesiredGroups with an empty read-only collection.
        /// </summary>
        protected HashSet<SfadiGroup> _desiredGroups;
        
        public abstract Task ProcessRulesAsync(CancellationToken cancellationToken, IProgress<MeldaRixBaseObject> desiredStateProgress = null, bool excludeConflicts = true);

        /// <summary>
        /// Two-way maps between a user and its sync actions. HandleFailedAction reads them and
        /// Reset clears them; nothing in this class adds entries.
        /// </summary>
        protected readonly Dictionary<SfadiUser, List<SfadiSyncAction>> _usersToActions = new Dictionary<SfadiUser, List<SfadiSyncAction>>();
        protected readonly Dictionary<SfadiSyncAction, SfadiUser> _actionsToUsers = new Dictionary<SfadiSyncAction, SfadiUser>();
        

        /// <summary>
        /// Shared by both public constructors. It rejects a null data provider and creates every
        /// collection except DesiredUsers, which stays null until Reset runs.
        /// </summary>
        private RuleProcessingContextBase(IMeldaRixDataProvider sfprov, IDiagnosticProfiler profiler = null)
        {
            _meldaRixDataProvider = sfprov ?? throw new ArgumentNullException("sfprov");
            this.Profiler = profiler;

            this.Rules = new List<IRule>();
            _desiredGroups = new HashSet<SfadiGroup>();
            this.DesiredGroups = new ReadOnlyCollection<SfadiGroup>(new SfadiGroup[0]);
            this.Actions = new Queue<SfadiSyncAction>();
            this.Failures = new Dictionary<MeldaRixBaseObject, Exception>();
        }

        public RuleProcessingContextBase(IMeldaRixDataProvider sfprov, IEnumerable<IRule> rules, IDiagnosticProfiler profiler = null)
            : this(sfprov, profiler)
        {
            // List.AddRange throws on a null sequence, so rules must not be null.
            this.Rules.AddRange(rules);
        }

        public RuleProcessingContextBase(IMeldaRixDataProvider sfprov, IRule rule, IDiagnosticProfiler profiler = null)
            : this(sfprov, profiler)
        {
            this.Rules.Add(rule);
        }

        public bool LogProcessingDetails { get; set; }

        public IDiagnosticProfiler Profiler
        {
            get
            {
                return _profiler;
            }
            set
            {
                if (_profiler != value)
                {
                    _profiler = value;
                }
                
                // _hasProfiler is recomputed on every set, so it always matches whether a profiler
                // is attached.
                _hasProfiler = _profiler != null;
            }
        }

        public List<IRule> Rules { get; }

        public Dictionary<string, SfadiUser> DesiredUsers { get; private set; }
        public ReadOnlyCollection<SfadiGroup> DesiredGroups { get; protected set; }

        public Queue<SfadiSyncAction> Actions { get; }

        public Dictionary<MeldaRixBaseObject, Exception> Failures { get; }
        
        public bool HasUserRuleProcessingError { get; protected set; }
        
        public virtual void Reset()
        {
            this.HasUserRuleProcessingError = false;

            // DesiredUsers is created on the first Reset and cleared in place afterwards, so
            // callers holding the dictionary see it emptied.
            if (this.DesiredUsers == null)
            {
                this.DesiredUsers = new Dictionary<string, SfadiUser>();
            }
            else
            {
                this.DesiredUsers.Clear();
            }

            _desiredGroups.Clear();
            this.DesiredGroups = new ReadOnlyCollection<SfadiGroup>(new SfadiGroup[0]);
            this.Actions.Clear();
            this.Failures.Clear();

            _usersToActions.Clear();
            _actionsToUsers.Clear();
        }

        
        

        public void HandleFailedAction(SfadiSyncAction action)
        {
            if (action == null)
            {
                return;
            }

            // Only a failed user creation affects other actions; failures of any other type return
            // without changes.
            if (action.Type != SfadiSyncActionType.CreateUser)
            {
                return;
            }

            if (!_actionsToUsers.TryGetValue(action, out var failedUser) || failedUser == null)
            {
                return;
            }

            if (!_usersToActions.TryGetValue(failedUser, out List<SfadiSyncAction> actionsForThatUser) || actionsForThatUser == null)
            {
                return;
            }

            // Every other action for the same user that is neither committed nor failed is marked
            // as having a failed prerequisite. For example, if a user's CreateUser fails, any
            // still-pending action queued for that user is flagged.
            foreach (var pendingAction in actionsForThatUser.Where(a => a != null && a != action && !a.HasBeenCommitted && !a.Failed))
            {
                pendingAction.HasFailedPrerequisite = true;
            }
        }



    }
}
