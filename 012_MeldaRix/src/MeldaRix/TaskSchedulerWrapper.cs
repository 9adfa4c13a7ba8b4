using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using TaskScheduler;

namespace MeldaRix
{
    /// <summary>
    /// Wrapper class for interacting with the Win32 TaskScheduler service
    /// </summary>
    public sealed class TaskSchedulerWrapper : IDisposable
    {

        #region Private Members
        /// <summary>
        /// Win32 TaskScheduler Service
        /// </summary>
        private ITaskService _svc;

        /// <summary>
        /// Root folder of the task scheduler
        /// </summary>
        private ITaskFolder _rootFolder;

        /// <summary>
        /// Internal flag indicating if this instance has been disposed
        /// </summary>
        private Boolean _disposed;

        /// <summary>
        /// List of ScheduledTasks retrieved by this interface
        /// </summary>
        private List<ScheduledTaskWrapper> _tasks;

        /// <summary>
        /// Read only collection of ScheduledTasks
        /// </summary>
        private ReadOnlyCollection<ScheduledTaskWrapper> _roTasks;
        #endregion

        #region Constructors/Destructors
        /// <summary>
        /// Constructor to instantiate TaskSchedulerWrapper instance
        /// </summary>
        public TaskSchedulerWrapper()
        {
            _disposed = false;
            // The Task Scheduler service is created by CLSID. _ServiceCheck then connects and
            // opens the root folder, so a constructed instance is ready to use.
            _svc = (TaskScheduler.TaskScheduler)Activator.CreateInstance(
                Marshal.GetTypeFromCLSID(new Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD")));
            _ServiceCheck();
        }

        /// <summary>
        /// Release resources before finalization
        /// </summary>
        ~TaskSchedulerWrapper() { this.Dispose(); }
        #endregion
        // end Constructors
        #region IDisposable Members

        /// <summary>
        /// Release/Dispose Interop Service Objects
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {

                // The folder is released before the service it came from.
                if (_rootFolder != null)
                {
                    Marshal.FinalReleaseComObject(_rootFolder);
                }

                if (_svc != null)
                {
                    Marshal.FinalReleaseComObject(_svc);
                }
            }

            // The fields are cleared even on a repeated call, so Dispose and the finalizer can
            // both run without releasing anything twice.
            _rootFolder = null;
            _svc = null;
            _disposed = true;
        }

        #endregion
        // end IDisposable Methods

        #region Internal/Private Methods
        /// <summary>
        /// Internal method to verify Win32 service obtained properly and that it is connected
        /// </summary>
        private void _ServiceCheck()
        {
            // Every public operation passes through here, so a dropped connection is reopened and
            // the root folder is fetched lazily.
            if (_disposed)
            {
                throw new ObjectDisposedException("TaskScheduler Service");
            }

            if (!_svc.Connected)
            {
                // Type.Missing for server, user, domain and password connects to the local machine
                // as the current user.
                _svc.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }

            if (_rootFolder == null)
            {
                // Only tasks directly in the root folder are listed, not those in subfolders.
                _rootFolder = _svc.GetFolder("\\");
            }
        }

        /// <summary>
        /// Get the tasks found on this service.  This will force a load of the current ScheduledTask xml
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<ScheduledTaskWrapper> Tasks
        {
            get
            {
                //
                // if no tasks have been loaded load it, making sure its IS NOT async
                // else return our cached copy
                if ((_tasks == null) || (_roTasks == null))
                {
                    // Blocking here means the getter always returns a filled collection. The cache
                    // is reused until LoadTasks, LoadTasksAsync or CreateTask rebuild it.
                    LoadTasks();
                }

                return _roTasks;
            }
        }

        /// <summary>
        /// Load the scheduled tasks into an internal array.  Called if the scheduled tasks have never been loaded before
        /// or if something changes as a result of another call, i.e., CreateTask()
        /// </summary>
        public void LoadTasks()
        {
            // The list is cleared rather than replaced. Any ReadOnlyCollection handed out earlier
            // is a view over this same list, so it sees the new contents.
            if (_tasks == null)
            {
                _tasks = new List<ScheduledTaskWrapper>(0);
            }
            else
            {
                _tasks.Clear();
            }

            _ServiceCheck();
            // Flag 0 leaves hidden tasks out of the listing.
            IRegisteredTaskCollection col = _rootFolder.GetTasks(0);
            if (col != null)
            {
                // Presizing the list to the task count avoids regrowth while adding.
                _tasks.Capacity = col.Count;
                foreach (IRegisteredTask task in col)
                {
                    _tasks.Add(new ScheduledTaskWrapper(task));
                }
            }

            // This is built after filling, so Tasks gets a non-null collection even when GetTasks
            // yields nothing.
            _roTasks = new ReadOnlyCollection<ScheduledTaskWrapper>(_tasks);
        }

        public async Task LoadTasksAsync()
        {
            if (_tasks == null)
            {
                _tasks = new List<ScheduledTaskWrapper>(0);
            }
            else
            {
                _tasks.Clear();
            }

            _ServiceCheck();

            // async/await, using Task.Run( ...anonymous delegate...)
            await Task.Run(() =>
            {
                // The COM enumeration runs on a thread-pool thread and fills _tasks there.
                // _roTasks is assigned only after the await completes.
                IRegisteredTaskCollection col = _rootFolder.GetTasks(0);
                if (col == null)
                {
                    // A null collection leaves _tasks empty. _roTasks is still assigned after the
                    // await.
                    return;
                }

                _tasks.Capacity = col.Count;
                foreach (IRegisteredTask task in col)
                {
                    _tasks.Add(new ScheduledTaskWrapper(task));
                }
            });

            _roTasks = new ReadOnlyCollection<ScheduledTaskWrapper>(_tasks);
        }

        //
        // Update internal ReadOnlyTasks collection
        //
        private void UpdateReadOnlyTasks()
        {
            if (_tasks == null)
            {
                // Before any load there is nothing to wrap, so _roTasks keeps its previous value.
                return;
            }

            _roTasks = new ReadOnlyCollection<ScheduledTaskWrapper>(_tasks);
        }

        //
        // Internal task registration method
        //
        private IRegisteredTask _RegisterTask(ITaskDefinition taskDef, string name)
        {
            if (taskDef == null)
            {
                throw new ArgumentNullException("taskDef");
            }

            // TASK_CREATE_OR_UPDATE replaces an existing task of the same name instead of failing.
            // With TASK_LOGON_NONE no credentials are stored.
            IRegisteredTask rTask = _rootFolder.RegisterTaskDefinition(name,
                taskDef,
                (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE,
                null, // Null to run as SYSTEM, else owner
                null, // null else password
                _TASK_LOGON_TYPE.TASK_LOGON_NONE,
                Type.Missing // c# equivalen to Invariant Missing COM value
                );

            // update our cache to reflect new service inf
            UpdateReadOnlyTasks();
            return rTask;
        }
        #endregion
        // End Internal/Private Methods
        #region Public Methods

        /// <summary>
        /// Create and register a new ScheduledTask on the Win32 Scheduler Service
        /// </summary>
        /// <param name="name">Ane name for the scheduled task</param>
        /// <param name="desc">Description (help) table</param>
        /// <param name="execPath">Filesystem path to executable to run</param>
        /// <param name="execArgs">Any command line args for the EXE</param>
        /// <param name="triggerDef">Task Trigger definition {so</param>
        /// <returns>Task created for the user</returns>
        public ScheduledTaskWrapper CreateTask(string name,
            string desc, string execPath, string execArgs = null,
            TriggerDefinition triggerDef = null,
            bool enable = true,
            bool requireNetwork = true)
        {
            // Whitespace-only names are rejected too, and they get ArgumentNullException rather
            // than ArgumentException.
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            //
            //  We need to validate the connection 

            _ServiceCheck();

            ScheduledTaskWrapper stw = null;

            //
            // Create a new task with the taksScheduler service in COM
            ITaskDefinition task = _svc.NewTask(0);

            // set basic task registration info (ie Author/Desc)
            task.RegistrationInfo.Author = String.Format("{0}\\{1}",
                System.Environment.UserDomainName, System.Environment.UserName);
            task.RegistrationInfo.Description = desc;

            // set scheduler service basic settings
            task.Settings.Enabled = enable;
            task.Settings.Hidden = false;
            task.Settings.Compatibility = _TASK_COMPATIBILITY.TASK_COMPATIBILITY_V2;
            task.Settings.RunOnlyIfNetworkAvailable = requireNetwork;

            // Create a new exec (file) action
            IExecAction action = task.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC) as IExecAction;
            if (action == null)
            {
                throw new Exception("Failed to create Task Action");
            }

            // Set the execute command paths
            action.Path = execPath;
            // Blank or whitespace args leave Arguments unset rather than storing the blanks.
            if (!String.IsNullOrWhiteSpace(execArgs))
            {
                action.Arguments = execArgs;
            }
            
            //
            // If a trigger definition was supplied add it
            if (triggerDef != null && triggerDef.IsValid)
            {
                // A null or invalid definition, or a null Mode, adds no trigger. The task then
                // runs only when started by hand.
                if (triggerDef.Mode != null)
                {
                    // Without a Start, the schedule begins at the local time of this call.
                    DateTime start = triggerDef.Start ?? DateTime.Now;

                    switch (triggerDef.Mode.Value)
                    {
                        // Manual adds no trigger on purpose.
                        case TriggerMode.Manual:
                            {
                                break;
                            }
                        case TriggerMode.Weekly:
                            {
                                // The weekdays come from ScheduleDays.
                                task.AddTriggerWeekly(start, triggerDef.ScheduleDays);
                                break;
                            }
                        case TriggerMode.Daily:
                            {
                                task.AddTriggerDaily(start);
                                break;
                            }
                        case TriggerMode.Once:
                            {
                                task.AddOneTimeTrigger(start);
                                break;
                            }
                        case TriggerMode.Continuous:
                            {
                                task.AddContinuousTrigger(start);
                                break;
                            }
                    }
                }
            }

            // Register the task
            stw = new ScheduledTaskWrapper(this._RegisterTask(task, name));

            // cleanup
            Marshal.ReleaseComObject(task);

            // reset the tasks
            if (_tasks == null)
            {
                // With no cache yet, the service is loaded so existing tasks are kept.
                LoadTasks();
            }
            
            // add the task to the cached collection, replacing any entry of the same name
            _tasks.RemoveAll(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            _tasks.Add(stw);

            // update the ReadOnly Nd_tasks collectioni
            UpdateReadOnlyTasks();

            // return the wrapped scheduled task
            return stw;
        }

        /// <summary>
        /// Find all tasks whose name contains taskName
        /// </summary>
        /// <param name="taskName">Name to search for</param>
        /// <returns></returns>
        public IEnumerable<ScheduledTaskWrapper> SearchTasksByName(string taskName)
        {
            if (String.IsNullOrWhiteSpace(taskName))
            {
                // A blank search returns an empty sequence rather than every task.
                return new ScheduledTaskWrapper[] { };
            }

            _ServiceCheck();

            if (_tasks == null)
            {
                LoadTasks();
            }

            var searchname = taskName.ToLowerInvariant();
            // This is a case-insensitive substring match over the cached list. It runs lazily when
            // the result is enumerated and never reloads.
            return _tasks.Where(t => t.Name.ToLowerInvariant().Contains(searchname));
        }

        /// <summary>
        /// Find a task with the given name
        /// </summary>
        /// <param name="taskName">Name to search for</param>
        /// <returns></returns>
        public ScheduledTaskWrapper GetTaskByName(string taskName)
        {
            if (String.IsNullOrWhiteSpace(taskName))
            {
                // A blank name returns null, the same as no match.
                return null;
            }

            _ServiceCheck();

            if (_tasks == null)
            {
                LoadTasks();
            }

            var searchname = taskName.ToLowerInvariant();
            // This is an exact match ignoring case. The first match in load order is returned.
            return _tasks.Find(t => t.Name.Equals(searchname, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Get scheduled task action arg values
        /// </summary>
        /// <param name="pathFilter">Executable path filter, task definition must match in order to include arguments.  Pass null to ignore</param>
        /// <param name="argsFilter">Filter on the arguments, args must match (essentially NON-NULL) for scheduled task to include them. Pass null to ignore</param>
        /// <returns></returns>
        public ReadOnlyCollection<string> GetScheduledTaskActionArgs(Predicate<string> pathFilter = null, Predicate<string> argsFilter = null)
        {
            if (pathFilter == null)
            {
                // Null filters accept everything, including null Path or Arguments values.
                pathFilter = (s) => true;
            }

            if (argsFilter == null)
            {
                argsFilter = (s) => true;
            }

            // The method always reloads first, so the results reflect the service rather than the
            // cache.
            LoadTasks();

            // get back list of collection of "tasks", then transform to actions
            // then filter all actions to only get back Executable actions of 'interest'
            System.Collections.Generic.List<string> args = new System.Collections.Generic.List<string>();
            // ToArray fetches every task's actions before any are filtered. OfType then skips all
            // actions that are not exec actions.
            foreach (var collection in _roTasks.Select(rTask => rTask.GetActions()).ToArray())
            {
                // Arguments may be null for actions without them, and such values are still added
                // whenever argsFilter accepts them.
                args.AddRange(collection
                    .Cast<IAction>()
                    .OfType<IExecAction>()
                    .Where(execAction => { return (pathFilter(execAction.Path) && argsFilter(execAction.Arguments) ); })
                    .Select(action => { return action.Arguments; })
                    );
            }

            return new ReadOnlyCollection<string>(args);

        }

        #endregion
        // End Public Methods
    }
}
