/*
 * Backs a form that creates a folder under a chosen parent folder from a name and a description.
 * LoadAsync, or LoadCommand, sets the parent and clears the text fields. Property setters raise
 * change notifications, and the handler in the constructor turns those for the parent, name,
 * description and busy state into CanExecuteChanged refreshes on CreateFolderCommand. Running the
 * command checks the description size and the name. It then performs the create action, records
 * whether it failed and, on success, sends a completion message carrying the parent and the new
 * folder. IsBusy is raised for the duration so the command stays disabled while a create is in
 * flight.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using NullGuardEx;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Services;
using System;
using System.Text;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Exceptions;
using MeldaRix.Client.ViewModels.Services;
using MeldaRix.Client.Services;

namespace MeldaRix.Client.ViewModels
{
    public class CreateFolderViewModel : SFViewModelBase
    {
        public CreateFolderViewModel(IAppService appService) : base(appService)
        {
            PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case "ParentFolder":
                        if (CreateFolderCommand != null)
                        {
                            CreateFolderCommand.RaiseCanExecuteChanged();
                        }
                        break;
                    case "Name":
                        if (CreateFolderCommand != null)
                        {
                            CreateFolderCommand.RaiseCanExecuteChanged();
                        }
                        break;
                    case "Description":
                        if (CreateFolderCommand != null)
                        {
                            CreateFolderCommand.RaiseCanExecuteChanged();
                        }
                        break;
                    case "IsBusy":
                        if (CreateFolderCommand != null)
                        {
                            CreateFolderCommand.RaiseCanExecuteChanged();
                        }
                        break;
                }
            };

            // Starts Name as an empty string rather than null; _description already defaults to
            // "".
            this.Name = "";
            this.CreateFolderCommand = new RelayCommand(ExecuteCreateFolderCommand, CanExecuteCreateFolderCommand);
            this.LoadCommand = new RelayCommand<Folder>(ExecuteLoadCommand);
        }

        /// <summary>
        /// After the base reset, this override clears only the two text fields and leaves
        /// ParentFolder and Capabilities as they are.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            
            this.Name = String.Empty;
            this.Description = String.Empty;
        }

        /// <summary>
        /// Resets first, so text from an earlier use of the form is cleared before the new parent
        /// is set. The capability service is chosen for this parent. IsLoaded is set only after its
        /// load completes, so a load that throws leaves IsLoaded unset.
        /// </summary>
        public async Task LoadAsync([CheckNull]Folder parentFolder)
        {
            this.Reset();

            this.ParentFolder = parentFolder;
            this.Capabilities = CapabilityFactory.GetInstance(this.AppService, parentFolder);
            await this.Capabilities.LoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            this.IsLoaded = true;
        }

        /// <summary>
        /// The load command.
        /// </summary>
        private RelayCommand<Folder> _loadCommand;

        /// <summary>
        /// Gets the load command.
        /// </summary>
        /// <value>The load command.</value>
        public RelayCommand<Folder> LoadCommand
        {
            get
            {
                return this._loadCommand;
            }

            private set
            {
                if (this._loadCommand != value)
                {
                    this._loadCommand = value;
                    this.OnPropertyChanged("LoadCommand");
                }
            }
        }

        /// <summary>
        /// Executes the load command.
        /// </summary>
        protected virtual void ExecuteLoadCommand(Folder parentFolder)
        {
            // Sets the parent before Reset, the reverse of LoadAsync's order, and neither loads
            // capabilities nor sets IsLoaded.
            this.ParentFolder = parentFolder;
            this.Reset();
        }

        /// <summary>
        /// The create folder failed.
        /// </summary>
        private bool _createFolderCommandFailed;

        /// <summary>
        /// Gets a value indicating whether this instance create folder failed.
        /// </summary>
        /// <value><c>true</c> if this instance create folder failed; otherwise, <c>false</c>.</value>
        public bool CreateFolderCommandFailed
        {
            get
            {
                return this._createFolderCommandFailed;
            }

            private set
            {
                if (this._createFolderCommandFailed != value)
                {
                    this._createFolderCommandFailed = value;
                    this.OnPropertyChanged("CreateFolderCommandFailed");
                }
            }
        }

        /// <summary>
        /// The create folder command.
        /// </summary>
        private RelayCommand _createFolderCommand;

        /// <summary>
        /// Gets the create folder command.
        /// </summary>
        /// <value>The create folder command.</value>
        public RelayCommand CreateFolderCommand
        {
            get
            {
                return this._createFolderCommand;
            }
            
            private set
            {
                if (this._createFolderCommand != value)
                {
                    this._createFolderCommand = value;
                    this.OnPropertyChanged("CreateFolderCommand");
                }
            }
        }

        /// <summary>
        /// Executes the create folder command.
        /// </summary>
        [Interceptor]
        protected virtual async void ExecuteCreateFolderCommand()
        {
            // The limit counts UTF-8 bytes, not characters. For example, 2000 copies of "é" (two
            // bytes each) give 4000 bytes and pass, while 2001 copies give 4002 bytes and are
            // rejected with the notes-too-long error.
            if (Encoding.UTF8.GetByteCount(this.Description) > 4000)
            {
                this.MessengerInstance.Send(new ErrorMessage(new UserDisplayableException(ViewModelResources.Current.NotesTooLongError, null), CreateFolderBreadcrumb.Create.Breadcrumb, null));
                return;
            }

            // HasValidName is also false when ParentFolder is null, and in that case the NotNull
            // constraint on ParentFolder.url is reached before the invalid-name message is built
            // from that url.
            if (!HasValidName)
            {
                Constraint.NotNull(() => ParentFolder.url);
                Utils.SendInvalidNameMessage(MessengerInstance, ParentFolder.url, true);
                return;
            }
            
            // Setting IsBusy disables the command through the IsBusy case in the constructor's
            // handler, which blocks a second create while this one is awaited.
            IsBusy = true;

            // The returned result carries Success and, when it succeeded, Result, which is the
            // created folder passed on in the completion message.
            var result = await ExecuteActionAsync(ActionService.FolderActions.CreateFolderAsync(ParentFolder, Name, Description), CreateFolderBreadcrumb.Create, false).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            
            // The failure flag is written on every run that reaches this point, so a successful
            // retry clears an earlier failure.
            CreateFolderCommandFailed = !result.Success;
            if (result.Success)
            {
                MessengerInstance.Send(new CreateFolderCompleteMessage(ParentFolder, result.Result));
            }

            IsBusy = false;
        }

        /// <summary>
        /// Determines whether this instance can execute create folder command.
        /// </summary>
        /// <returns><c>true</c> if this instance can execute create folder command; otherwise, <c>false</c>.</returns>
        protected virtual bool CanExecuteCreateFolderCommand()
        {
            // ActionCheck is combined with && as a boolean. The command is enabled only when the
            // folder action accepts this parent, name and description and no create is running.
            ActionCheck acheck = ActionService.FolderActions.CanCreateFolder(ParentFolder, Name, Description);
            return acheck && !IsBusy;
        }

        /// <summary>
        /// The parent folder id.
        /// </summary>
        private string _parentFolderId;

        /// <summary>
        /// Gets or sets the parent folder id.
        /// </summary>
        /// <value>The parent folder id.</value>
        protected string ParentFolderId
        {
            get
            {
                return this._parentFolderId;
            }

            set
            {
                if (this._parentFolderId != value)
                {
                    this._parentFolderId = value;
                    this.OnPropertyChanged("ParentFolderId");
                }
            }
        }

        /// <summary>
        /// The parent folder.
        /// </summary>
        private Folder _parentFolder;

        /// <summary>
        /// Gets or sets the parent folder.
        /// </summary>
        /// <value>The parent folder.</value>
        public Folder ParentFolder
        {
            get
            {
                return this._parentFolder;
            }

            set
            {
                // Raises HasValidName as well as ParentFolder, because a name is validated against
                // its parent and may become valid or invalid when only the parent changes.
                if (this._parentFolder != value)
                {
                    this._parentFolder = value;
                    this.OnPropertyChanged("HasValidName");
                    this.OnPropertyChanged("ParentFolder");
                }
            }
        }

        /// <summary>
        /// The name.
        /// </summary>
        private string _name;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                if (this._name != value)
                {
                    this._name = value;
                    // Raises HasValidName here as well, since that value is computed from Name and
                    // has no setter of its own to notify.
                    this.OnPropertyChanged("HasValidName");
                    this.OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the name is valid.
        /// </summary>
        /// <value><c>true</c> if the name is valid; otherwise, <c>false</c>.</value>
        public bool HasValidName
        {
            get
            {
                // A null parent yields false without calling IsValidName.
                return ParentFolder != null && CoreUtils.IsValidName(this.Name, this.ParentFolder, true);
            }
        }

        /// <summary>
        /// The description.
        /// </summary>
        private string _description = "";

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                return this._description;
            }

            set
            {
                if (this._description != value)
                {
                    this._description = value;
                    // Raises no HasValidName, since name validity does not depend on the
                    // description. The constructor's handler still refreshes the command, because
                    // CanCreateFolder also receives the description.
                    this.OnPropertyChanged("Description");
                }
            }
        }
        
        /// <summary>
        /// The capabilities.
        /// </summary>
        private CapabilityService _capabilities;

        /// <summary>
        /// Gets the capabilities.
        /// </summary>
        /// <value>The capabilities.</value>
        public CapabilityService Capabilities
        {
            get
            {
                return this._capabilities;
            }

            // Assigned only in LoadAsync, to the service chosen for the current parent folder.
            private set
            {
                if (this._capabilities != value)
                {
                    this._capabilities = value;
                    this.OnPropertyChanged("Capabilities");
                }
            }
        }
    }
}
