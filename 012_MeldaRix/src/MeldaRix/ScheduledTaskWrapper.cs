using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

using TaskScheduler;

namespace MeldaRix
{
    /// <summary>
    /// Wraps a TaskScheduler.IRegisteredTask to provide an easy 'user friendly' interface
    /// </summary>
    public sealed class ScheduledTaskWrapper : IDisposable, IRevertibleChangeTracking, IEditableObject
    {
        #region Private Members
        /// <summary>
        /// Interface to the registered task we are wrapping
        /// </summary>
        private IRegisteredTask _task;

        /// <summary>
        /// Internal flag to track 'disposed' state
        /// </summary>
        private Boolean _disposed;

        /// <summary>
        /// Is this wrapper currently in an 'editing' state
        /// </summary>
        private bool _isEditing;

        #endregion
        // end Private Members


        #region Constructors/Destructors

        /// <summary>
        /// Construct an instance of ScheduledTaskWrapper with the
        /// specified IRegisteredTask instance.
        /// </summary>
        /// <param name="registeredTask">Task to wrap</param>
        public ScheduledTaskWrapper(IRegisteredTask registeredTask)
        {
            // A wrapper never holds null, so its members read _task without a null check until
            // Dispose clears it.
            if (registeredTask == null)
            {
                throw new ArgumentNullException("registeredTask");
            }

            _task = registeredTask;
            _disposed = false;
        }

        /// <summary>
        /// Release resources before finalization
        /// </summary>
        ~ScheduledTaskWrapper() { this.Dispose(); }

        #endregion
        // end Constructors

        #region IDisposable Members

        /// <summary>
        /// Dispose the underlying COM object
        /// </summary>
        public void Dispose()
        {
            // FinalReleaseComObject drops the whole reference count of the runtime wrapper at
            // once, so any other managed reference to the same COM object loses it too. The
            // _disposed flag stops a second call, including the one from the finalizer, from
            // releasing it again.
            if (!_disposed && _task != null)
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(_task);
            }

            // These are cleared even when nothing was released, so Dispose can run any number of
            // times.
            _task = null;
            _disposed = true;
        }

        #endregion
        // end IDisposable Members
        #region Public Methods

        private void _DisposedCheck()
        {
            // Only AddExecAction calls this check. The properties and SetIsEnabled go straight to
            // _task.
            if (_disposed)
            {
                throw new ObjectDisposedException("ScheduledTaskWrapper");
            }
        }

        /// <summary>
        /// The name of this tasks
        /// </summary>
        public string Name
        {
            get { return _task.Name; } 
        }

        /// <summary>
        /// Path of the task within the task scheduler
        /// </summary>
        public string Path
        {
            get { return _task.Path; }
        }

        /// <summary>
        /// Is the task currently enabled?
        /// </summary>
        public bool IsEnabled
        { 
            get { return _task.Enabled;  }
        }

        ///<summary>
        ///Date the task was last run
        ///</summary>
        public DateTime LastRunTime
        {
            get
            {
            return _task.LastRunTime;
            }
        }

        ///<summary>
        ///Date the task will next run
        ///</summary>
        public DateTime NextRunTime
        {
            get
            {
                return _task.NextRunTime;
            }
        }

        public void SetIsEnabled(bool isEnabled)
        {
            // This writes straight through to the registered task. Neither the edit state nor
            // IsChanged is involved.
            _task.Enabled = isEnabled;
        }

        /// <summary>
        /// Append an 'Execution' action to this task definition
        /// </summary>
        /// <param name="execPath">Exe path</param>
        /// <param name="args">Command line args for Exe</param>
        public void AddExecAction(string execPath, string args)
        {
            _DisposedCheck();
            // Create appends the new action to the definition's collection. An "as" cast that
            // fails yields null rather than throwing, and the null is handled below.
            IExecAction ea = _task.Definition.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC) as IExecAction;
            if (ea == null)
            {
                throw new Exception(String.Format("Failed to Create requested Action for:  {0}  {1}", execPath, args));
            }

            ea.Path = execPath;
            ea.Arguments = args;
        }

        #endregion // end Public Methods
        #region IRevertibleChangeTracking

        /// <summary>
        /// Reject any pendings changes made
        /// </summary>
        public void RejectChanges()
        {
        }

        /// <summary>
        /// Accept any pending changes made
        /// </summary>
        public void AcceptChanges()
        {
        }

        /// <summary>
        /// Is this instance in a 'dirty' state, i.e. having changes pending
        /// </summary>
        public bool IsChanged
        {
            get;
            private set;
        }

        #endregion
        #region IEditableObject

        public void BeginEdit()
        {
            // Only the flag changes. The setters write to the task at once, whatever the editing
            // state.
            _isEditing = true;
        }

        public void CancelEdit()
        {
            _isEditing = false;
        }

        public void EndEdit()
        {
            _isEditing = false;
        }

        #endregion
        // end IEditableObject
        #region Internal Methods

        public IActionCollection GetActions()
        {
            // This returns the live COM collection, so callers must use it while this wrapper is
            // still undisposed.
            return _task.Definition.Actions;
        }

        #endregion
    }
}
