/*
 * Backs one version of an item in the UI: it holds the item, selection and current flags, a lazily
 * loaded capability set and an editable description. LoadAsync fetches capabilities if absent and
 * copies the item's description into the editable field. The edit-description command sends that
 * text as the item's notes and, on failure, restores the item's own description. Changes to
 * IsBusy, Capabilities, Item and Description re-raise the command's can-execute state. Deletion
 * goes through the shared item actions and runs only when CanDelete allows it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PCLStorage;
using AutoNotifier;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Exceptions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels.Services;
using File = MeldaRix.Api.Client.Models.File;
using Folder = MeldaRix.Api.Client.Models.Folder;
using Item = MeldaRix.Api.Client.Models.Item;

namespace MeldaRix.Client.ViewModels
{
    public class ItemVersionViewModel : SFViewModelBase, INoteProvider
    {
        #region Fields

        private Item _item;
        private bool _isSelected;
        private bool _isCurrent;
        private CapabilityService _capabilities;
        private string _description;
        private AsyncRelayCommand _editDescriptionCommand;
        #endregion

        #region Constructor

        public ItemVersionViewModel(IAppService appService, Item item)
            : base(appService)
        {
            // Subscribed first so notifications raised during construction, including the Item
            // assignment below, already refresh the command's can-execute state.
            PropertyChanged += OnPropertyChanged;

            // Commands are created before Item is set, so the Item notification has a command to
            // refresh.
            CreateCommands();

            Item = item;
            // ItemUrl is assigned only here, so it survives Reset clearing Item and still serves
            // LoadCapabilities.
            ItemUrl = Constraint.NotNull(() => item.url);
            IsSelected = false;
        }
        #endregion

        /// <summary>
        /// Virtual and called from the base constructor, so an override runs before any derived
        /// constructor body.
        /// </summary>
        protected virtual void CreateCommands()
        {
            EditDescriptionCommand = new AsyncRelayCommand(ExecuteEditDescriptionCommand, CanExecuteEditDescriptionCommand);
        }

        #region Events

        /// <summary>
        /// The edit command's guard reads IsBusy, Capabilities and Item, so each of these changes
        /// re-evaluates whether it can run.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch(args.PropertyName)
            {
                case "IsBusy": EditDescriptionCommand?.RaiseCanExecuteChanged(); break;
                case "Capabilities": EditDescriptionCommand?.RaiseCanExecuteChanged(); break;
                case "Item": EditDescriptionCommand?.RaiseCanExecuteChanged(); break;
            }
        }
        #endregion;

        #region Properties

        public string Name => Item?.Name;

        [NotNull]
        public Uri ItemUrl { get; }

        #endregion

        /// <summary>
        /// Capabilities and IsCurrent are left untouched, so a later LoadCapabilities reuses the
        /// existing capability set.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            Item = null;
            IsSelected = false;
            Description = null;
        }

        #region IDeleteCommandProvider

        /// <summary>
        /// Rechecks CanDelete itself; IsBusy stays raised across the await, which keeps the edit
        /// command disabled meanwhile.
        /// </summary>
        public async Task DeleteAsync()
        {
            if(CanDelete)
            {
                IsBusy = true;
                await ActionService.ItemActions.DeleteAsync(Item).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                IsBusy = false;
            }
        }

        #endregion

        #region ITileViewModel

        /// <summary>
        /// The parent is cast explicitly to Folder, so a parent of another type throws
        /// InvalidCastException.
        /// </summary>
        public bool CanDelete => (bool)ActionService.ItemActions.CanDelete(Item, (Folder)Item.Parent);

        #endregion

        #region Public Properties

        public Item Item
        {
            get { return _item; }
            set
            {
                // Assigning an equal item raises nothing; a different item also raises Name and
                // CanDelete, since both are computed from it.
                if(_item != value)
                {
                    _item = value;
                    OnPropertyChanged("Name");
                    OnPropertyChanged("CanDelete");
                    OnPropertyChanged("Item");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if(_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsCurrent
        {
            get { return _isCurrent; }
            set
            {
                if(_isCurrent != value)
                {
                    _isCurrent = value;
                    OnPropertyChanged("IsCurrent");
                }
            }
        }

        public CapabilityService Capabilities
        {
            get { return _capabilities; }
            set
            {
                if(_capabilities != value)
                {
                    _capabilities = value;
                    OnPropertyChanged("Capabilities");
                }
            }
        }

        [AutoNotifierChanged("OnDescriptionChanged")]
        public string Description
        {
            get { return _description; }
            set
            {
                if(_description != value)
                {
                    _description = value;
                    OnPropertyChanged();
                    OnDescriptionChanged();
                }
            }
        }

        private void OnDescriptionChanged()
        {
            EditDescriptionCommand?.RaiseCanExecuteChanged();
        }

        public AsyncRelayCommand EditDescriptionCommand
        {
            get { return _editDescriptionCommand; }
            private set
            {
                if(_editDescriptionCommand != value)
                {
                    _editDescriptionCommand = value;
                    OnPropertyChanged("EditDescriptionCommand");
                }
            }
        }

        #endregion

        #region Public Functions

        [Interceptor]
        protected virtual async Task ExecuteEditDescriptionCommand()
        {
            // Counts UTF-8 bytes, not characters. For example, 1,500 three-byte characters (4,500
            // bytes) are rejected, while 4,000 ASCII characters pass. A null description counts as
            // 0 bytes.
            if(Encoding.UTF8.GetByteCount(Description ?? string.Empty) > 4000)
            {
                // The rejection is reported through the messenger with the edit-note breadcrumb.
                // Nothing is saved and IsBusy is not touched.
                MessengerInstance.Send(new ErrorMessage(new UserDisplayableException(ViewModelResources.Current.NotesTooLongError),
                                                        ItemBreadcrumb.EditNote.Breadcrumb));
                return;
            }

            IsBusy = true;
            // ExecuteActionAsync runs the notes edit under the edit-note breadcrumb and reports
            // success and the saved result.
            var result = await ExecuteActionAsync(ActionService.ItemActions.EditNotesAsync(Item, Description), ItemBreadcrumb.EditNote).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            if(result.Success)
            {
                // Listeners on the item model are told Description changed, but only when the item
                // implements IAutoNotifier.
                var autonotifier = Item as IAutoNotifier;
                if (autonotifier != null)
                    autonotifier.OnPropertyChanged("Description");
                IsBusy = false;
                // result.Result must be non-null before it is published in NoteSavedMessage.
                Constraint.NotNull(() => result.Result);
                MessengerInstance.Send(new NoteSavedMessage(result.Result));
            }
            else
            {
                // This assignment also refreshes the command through OnDescriptionChanged.
                Description = Item.Description; // on update failed, show server-understood value.
                IsBusy = false;
            }
        }

        [Interceptor]
        protected virtual bool CanExecuteEditDescriptionCommand()
        {
            // Refusing while busy stops a second save from starting while one is in flight.
            // Capabilities may still be null here before LoadCapabilities has run.
            return IsBusy == false && 
                ActionService.ItemActions.CanEditNotes(Capabilities, Item);
        }
        #endregion

        #region Protected Functions
        /// <summary>
        /// Fetches only while Capabilities is null. The instance is assigned before its load
        /// completes, so a concurrent call sees it as present and skips loading.
        /// </summary>
        public async Task LoadCapabilities()
        {
            if(Capabilities == null)
            {
                // Need to get the capabilities
                Capabilities = CapabilityFactory.GetInstance(AppService, ItemUrl);
                await Capabilities.LoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
        }

        [Interceptor]
        public async Task LoadAsync()
        {
            // Capabilities load before Description is copied and before IsBusy drops, so the guard
            // is re-evaluated with loaded capabilities; IsLoaded is set last.
            IsBusy = true;
            await LoadCapabilities().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            Description = Item.Description;
            IsBusy = false;
            IsLoaded = true;
        }
        #endregion
    }
}
