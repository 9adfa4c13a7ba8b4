using NullGuardEx;
using MeldaRix.Lorroro;
using IMeldaRixDataProvider = MeldaRix.Client.Windows.Umt.Core.Services.IMeldaRixDataProvider;
using MeldaRix.Client.Windows.Umt.Core.Extensions;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Models;
using SfadiGroup = MeldaRix.Client.Windows.Umt.Core.Models.SfadiGroup;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using MeldaRix.Client.Windows.Umt.Core.Services;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.Umt.Core
{
    /// <summary>
    /// Shared state for a rule run: desired users and groups, the queued actions, the
    /// user-to-action maps and the per-object failures. Reset clears it all between runs.
    /// </summary>
    public abstract class RuleProcessingContextBase
    {
        /// <summary>
        /// Data provider for MeldaRix operations.
        /// </summary>
        protected IMeldaRixDataProvider meldaRixDataProvider;

        protected IUserManagementActionFactory UserManagementActionFactory { get; }
        /// <summary>
        /// Flag for whether or not to use the <see cref="IDiagnosticProfiler"/> objects to evaluate the 
        /// <see cref="IUserManagementAction"/> objects in the <see cref="Actions"/> queue.
        /// </summary>
        protected bool hasProfiler;

        private IDiagnosticProfiler profiler;

        /// <summary>
        /// Logging configuration for the <see cref="RuleProcessingContextBase"/> operations.
        /// </summary>
        [MeldaRix.Client.Core.NotNull]
        protected IUmtLoggingProvider logger;

        /// <summary>
        /// ctor
        /// </summary>
        protected RuleProcessingContextBase
        (
            [CheckNull] IMeldaRixDataProvider sfprov,
            [CheckNull] IUserManagementActionFactory userManagementActionFactory,
            [CheckNull] IUmtLoggingProvider logger,
            IDiagnosticProfiler profiler = null
        ) 
        {
            // Guards are written by hand beside the CheckNull attributes, so the checks hold even
            // when no weaver rewrites the method.
            if(sfprov == null)
            { throw new ArgumentNullException("sfprov", "[NullGuardEx] sfprov is null.");}
            if(userManagementActionFactory == null)
            {
                throw new ArgumentNullException(
                    "userManagementActionFactory",
                    "[NullGuardEx] userManagementActionFactory is null.");
            }
            if(logger == null)
            { throw new ArgumentNullException("logger", "[NullGuardEx] logger is null.");}

            // The two maps are kept in step: actionsToUsers finds the owner of an action,
            // usersToActions finds that user's other actions for HandleFailedAction.
            usersToActions = new Dictionary<IMeldaRixActiveDirectoryUser, List<IUserManagementAction>>();
            actionsToUsers = new Dictionary<IUserManagementAction, IMeldaRixActiveDirectoryUser>();
            meldaRixDataProvider = sfprov;
            UserManagementActionFactory = userManagementActionFactory;
            this.logger = logger;
            // Assigned through the property so that hasProfiler is computed together with the
            // profiler.
            Profiler = profiler;
            Rules = new List<IRule>();
            desiredGroups = new HashSet<IMeldaRixActiveDirectoryGroup>();
            // Starts as an empty read-only view that is separate from the desiredGroups set;
            // clearing the set does not change this collection.
            DesiredGroups = new ReadOnlyCollection<IMeldaRixActiveDirectoryGroup>(new SfadiGroup[0]);
            this.Actions = new Queue<IUserManagementAction>();
            Failures = new Dictionary<IMeldaRixBaseObject, Exception>();
        }

        /// <summary>
        /// Flag for limiting logging.
        /// </summary>
        public bool LogProcessingDetails { get; set; }
        /// <summary>
        /// Profiling mechanism for the processing of <see cref="IUserManagementAction"/> objects in the <see cref="Actions"/> queue.
        /// </summary>
        public IDiagnosticProfiler Profiler
        {
            get { return this.profiler; }
            set
            {
                if (this.profiler != value)
                {
                    this.profiler = value;
                }

                // Recomputed on every set, even an unchanged one, so hasProfiler always matches
                // whether a profiler is present.
                this.hasProfiler = this.profiler != null;
            }
        }

        public List<IRule> Rules { get; }

        public Dictionary<String, IMeldaRixActiveDirectoryUser> DesiredUsers { get; private set; }
        /// <summary>
        /// Lock <see cref="Groups"/> by default - it should be rare we want to alter them before processing.
        /// </summary>
        [MeldaRix.Client.Core.NotNull]
        public ReadOnlyCollection<IMeldaRixActiveDirectoryGroup> DesiredGroups { get; protected set; }

        ///<summary>
        /// A queue of <see cref="IUserManagementAction"/> objects that represent the actions
        /// that need to be taken for each <see cref="IRule"/> that was executed.
        ///</summary>
        public Queue<IUserManagementAction> Actions { get; }

        /// <summary>
        /// Expect failures for <see cref="MeldaRixActiveDirectoryUser"/> or <see cref="MeldaRixActiveDirectoryGroup"/> objects.
        /// </summary>
        public Dictionary<IMeldaRixBaseObject, Exception> Failures { get; }

        public bool HasUserRuleProcessingError { get; protected set; }

        /// <summary>
        /// Executes the rules that are in the Rules list.
        /// </summary>
        public abstract Task ProcessRulesAsync(
            CancellationToken cancellationToken,
            IProgress<IMeldaRixBaseObject> desiredStateProgress = null);

        /// <summary>
        /// Holds all of the components built from the Rules, until the rules are ready
        /// to be committed to MeldaRix
        /// </summary>
        /// <remarks>
        /// The key is the user, and the value is a list of <see cref="Interfaces.IUserManagementAction"/>
        /// objects to perform on that user
        /// </remarks>
        protected readonly Dictionary<IMeldaRixActiveDirectoryUser, List<IUserManagementAction>> usersToActions;

        /// <summary>
        /// Maps actions to users that need to perform them
        /// </summary>
        protected readonly Dictionary<IUserManagementAction, IMeldaRixActiveDirectoryUser> actionsToUsers;

        /// <summary>
        /// Holds all current&amp;desired <see cref="IMeldaRixActiveDirectoryGroup"/> objects
        /// </summary>
        protected HashSet<IMeldaRixActiveDirectoryGroup> desiredGroups;

        /// <summary>
        /// Clears all per-run state so the same context can process its rules again. Rules and
        /// Profiler are kept.
        /// </summary>
        protected virtual void Reset()
        {
            this.HasUserRuleProcessingError = false;
            if (this.DesiredUsers == null)
            {
                this.DesiredUsers = new Dictionary<string, IMeldaRixActiveDirectoryUser>();
            }
            else
            {
                this.DesiredUsers.Clear();
            }

            // DesiredGroups is created when null; otherwise the backing set is cleared and the
            // view is replaced with an empty one.
            if (this.DesiredGroups == null)
            {
                this.DesiredGroups =
                    new ReadOnlyCollection<IMeldaRixActiveDirectoryGroup>(new List<IMeldaRixActiveDirectoryGroup>());
            }
            else
            {
                this.desiredGroups.Clear();
                this.DesiredGroups =
                    new ReadOnlyCollection<IMeldaRixActiveDirectoryGroup>(new List<IMeldaRixActiveDirectoryGroup>());
            }

            this.Actions.Clear();
            this.Failures.Clear();
            this.usersToActions.Clear();
            this.actionsToUsers.Clear();
        }

        /// <summary>
        /// In the event an action has failed (encountered an exception), this method is called to notify
        /// any actions (for the same user) that must not be attempted while the state of this failed action
        /// is not known
        /// </summary>
        /// <remarks>
        /// In some cases this action's execution succeeded, but http communication to the server failed.
        /// In these cases we have no way of knowing if the action succeeded on the server, so we must
        /// assume that all actions that involve the current action are not ready to commit (some rely on
        /// changes made server-side)
        /// </remarks>
        /// <param name="action"></param>
        public void HandleFailedAction(IUserManagementAction action)
        {
            if (action == null)
            {
                return;
            }

            // Only user actions propagate failure; group actions are not linked to one another
            // through the user maps.
            if (!action.IsUserAction)
            {
                //Groups can have multiple actions, but actions are not between the group contact list objects   
                return;
            }

            IMeldaRixActiveDirectoryUser sUser;
            if (!this.actionsToUsers.TryGetValue(action, out sUser) || sUser == null)
                return;

            List<IUserManagementAction> actions;
            if (!this.usersToActions.TryGetValue(sUser, out actions) || actions == null)
                return;

            // Only pending actions are flagged: ones already committed or already failed keep
            // their own state, and the failing action itself is skipped.
            foreach (var a in actions.Where(a => a != null && a != action && !a.HasBeenCommitted && !a.Failed))
            {
                a.HasFailedPrerequisite = true;
            }
        }
    }
}
