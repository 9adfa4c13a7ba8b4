/*
 * Holds the options for a workflow: message, due date, workflow type and whether it restarts on a
 * new version. Each setter raises change notifications only when the value changes. Setters for
 * Due and WorkflowType also notify the computed properties that depend on them.
 */
namespace MeldaRix.Client.ViewModels
{
    using System;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Services;

    public class WorkflowOptionsViewModel : SFViewModelBase
    {
        public const int MaxDaysInFuture = 365;
        private string _message;
        private bool _restartOnNewVersion = true;
        private WorkflowType _workflowType;

        private DateTime? _due;

        public WorkflowOptionsViewModel(IAppService appService)
            : base(appService)
        {
        }

        /// <summary>
        /// Clears the options for reuse and puts the type back to RequestDocument, so
        /// restart-on-new-version is available again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Message = null;
            Due = null;
            RestartOnNewVersion = true;
            WorkflowType = WorkflowType.RequestDocument;
        }
        
        public string Message
        {
            get
            {
                return this._message;
            }

            set
            {
                if (this._message != value)
                {
                    this._message = value;
                    this.OnPropertyChanged("Message");
                }
            }
        }

        public DateTime? Due
        {
            get
            {
                return this._due;
            }

            set
            {
                if (this._due == value)
                {
                    return;
                }

                this._due = value;
                // DueDateIsValid is computed from Due, so it must be re-announced whenever Due
                // changes.
                this.OnPropertyChanged("DueDateIsValid");
                this.OnPropertyChanged("Due");
            }
        }

        /// <summary>
        /// Only the date parts are compared, so the time of day has no effect. Today is rejected,
        /// tomorrow is accepted, and the last allowed day is today plus 365. For example, with
        /// today as day 0, a due date of day 365 is valid and day 366 is not.
        /// </summary>
        public bool DueDateIsValid => this.Due.HasValue && this.Due.Value.Date > DateTime.Today && this.Due.Value.Date <= DateTime.Today.AddDays(MaxDaysInFuture);

        public bool RestartOnNewVersion
        {
            get
            {
                return this._restartOnNewVersion;
            }

            set
            {
                if (this._restartOnNewVersion != value)
                {
                    this._restartOnNewVersion = value;
                    this.OnPropertyChanged("RestartOnNewVersion");
                }
            }
        }

        public bool CanRestartOnNewVersion => this.WorkflowType == WorkflowType.RequestDocument;

        public WorkflowType WorkflowType
        {
            get
            {
                return this._workflowType;
            }

            set
            {
                if (!this._workflowType.Equals(value))
                {
                    this._workflowType = value;
                    // CanRestartOnNewVersion depends on the type, so bindings need to hear about
                    // it when the type changes.
                    this.OnPropertyChanged("CanRestartOnNewVersion");
                    this.OnPropertyChanged("WorkflowType");
                }
            }
        }
    }
}
