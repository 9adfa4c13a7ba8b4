/*
 * Drives the screen that moves MeldaRix users linked to directory accounts into a chosen storage
 * zone. The constructor builds the Clear All action and both views, then Load fills Zones, wires
 * ApplyZone's handlers and installs the domain root as the navigation item. LoadSelectedNavItem
 * cancels any earlier load, clears the content and walks the selected node's or group's directory
 * users, matching each to a MeldaRix employee and adding matches to DisplayUsers. Picking a real
 * zone writes its ID into each listed user's NewZoneId; users flagged IsZoneChanging form the
 * change set counted by ChangingUsersCount and cleared by Clear All.
 */
namespace MeldaRix.Lorroro.ViewModels
{
    using MeldaRix.Lorroro.Analytics;
    using MeldaRix.Lorroro.Views;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    public class ZonesViewModel : UmtViewModelBase
    {
        #region Properties and Backing Fields

        /// <summary>
        /// Progress sink and cancellation source of the content load in flight; LoadSelectedNavItem
        /// replaces both on every call and compares the source by reference to tell whether a
        /// finishing load is still the current one.
        /// </summary>
        private Progress<IDisplayItem> _contentLoadProgress;
        private CancellationTokenSource _contentLoadCancellation;

        // Private instance of the Domain
        private DisplayDomain _domainvm;
        /// <summary>
        /// Placeholder entry from DisplayItemCache kept first in Zones; selecting it changes no
        /// user's target zone.
        /// </summary>
        private DisplayZone _selectAZone;
        /// <summary>
        /// Built in Load and kept last in Zones; selecting it runs _showUnavailableZonesCommand
        /// instead of retargeting users.
        /// </summary>
        private DisplayZone _unavailableZonesZone;
        private DisplayZone _selectedZone;

        /// <summary>
        /// Counts every directory user examined during the current load, matched or not; reset to 0
        /// in UnLoadContent.
        /// </summary>
        private int _totalAdUsers;
        private readonly ShowUnavailableZonesCommand _showUnavailableZonesCommand;

        private bool _isNoUsersOverlayVisible;
        private bool _isProgressOverlay;

        private double _progressCount;

        #endregion

        #region Public Methods

        public ZonesViewModel()
        {
            try
            {
                IsNoUsersOverlayVisible = false;
                
                TotalAdUsers = 0;
                DisplayUsers = new ObservableCollection<DisplaySfadiUserWithZone>();

                UnSelectZoneUsers = new UnSelectZoneUsersCommand();

                // The only action is Clear All; it passes this view model as the command parameter
                // because UnSelectZoneUsersCommand does nothing unless its parameter is a
                // ZonesViewModel.
                _contentActions = new List<ActionItem>()
                {
                    new ActionItem
                    {
                        ControlType = ActionControlType.TextButton,
                        DisplayText = "Clear All",
                        ToolTipText = "Un-select all users - no user's zone will change.",
                        IsDefault = false,
                        IsCancel = false,
                        Command = UnSelectZoneUsers,
                        CommandParameter = this
                    }
                };


                NavView = new UsersNavView { DataContext = this };
                ContentView = new ZonesView { DataContext = this };

                Load();

                // Load has already run without this command, which works only because Load selects
                // _selectAZone and the SelectedZone setter touches this command only when
                // _unavailableZonesZone is picked.
                _showUnavailableZonesCommand = new ShowUnavailableZonesCommand(false);
                // After the unavailable zones are shown, the selection returns to the placeholder
                // so the unavailable-zones entry does not stay selected; selecting the placeholder
                // retargets no user.
                _showUnavailableZonesCommand.Completed += (sender, args) => 
                {
                    SelectedZone = _selectAZone;
                };
            }
            catch (Exception e)
            {
                throw new Exception("Error Initializing Zones ViewModel", e);
            }
        }

        #endregion

        #region UmtViewModelBase overrides

        public override string Name { get { return "DefaultZone Management"; } }

        public override Analytics.Screen AnalyticsScreen { get { return Analytics.Screen.Zone; } }

        #endregion

        #region NavView properties

        public override string NavHeaderText { get { return "Active Directory"; } }

        #endregion

        #region ContentView properties

        public override string ContentHeaderText { get { return "Migrate Users to Storage Zone"; } }

        public string ZoneSelectorLabelText { get { return "Migrate Users to Storage Zone"; } }

        public string UserListHeaderText { get { return "MeldaRix Users"; } }

        #endregion

        #region UmtView properties

        /// <summary>
        /// Called only from the constructor; sets up the zone list, the apply command's handlers
        /// and the domain root behind a busy text, then re-evaluates both commands.
        /// </summary>
        private void Load()
        {
            BusyText = "Initializing view ...";
            IsBusy = true;

            _selectAZone = DisplayItemCache.GetSelectAZoneZone();

            _unavailableZonesZone = new DisplayZone("unavailable-zones",
                                        @"[Unavailable Storage Zones]",
                                        @"[Unavailable Storage Zones]",
                                        true, false);


            // Only unrestricted zones, sorted by display text ignoring case under the current
            // culture, so "alpha", "Beta", "gamma" keep that order instead of an ordinal sort
            // putting "Beta" first.
            Zones = new ObservableCollection<DisplayZone>(DisplayItemCache.AvailableZones.Where(z => !z.IsRestricted).OrderBy(z => z.DisplayText, System.StringComparer.CurrentCultureIgnoreCase));

            Zones.Insert(0, _selectAZone);
            Zones.Add(_unavailableZonesZone);
            

            ApplyZone = new ApplyDefaultZoneCommand();

            // Each report carries a percentage and, as UserState, the user just processed; a user
            // without an error gets SelectedZone as read at report time, so changing the selection
            // during an apply changes what later users show.
            ApplyZone.ProgressChanged += (sender, args) =>
            {
                if (args != null)
                {
                    ProgressCount = args.ProgressPercentage;

                    DisplaySfadiUserWithZone updateUser = args.UserState as DisplaySfadiUserWithZone;
                    if(updateUser != null && !updateUser.HasError)
                    {
                        updateUser.DefaultZone = SelectedZone;
                    }
                }
            };

            ApplyZone.Completed += (sender, args) =>
            {
                Configuration.LogInformationAsync("[Zones View] Done Applying Zone");

                Zones.Insert(0, _selectAZone);
                SelectedZone = _selectAZone;

                // Check if there are any errors in the process
                if (DisplayUsers.Any(u => u.HasError))
                {
                    MessageBox.Show("Error applying zone change to one or more users.\nSee application log for details.", "Error", MessageBoxButton.OK);
                }
            };


            // Default the selection to "[Select A Zone]"
            SelectedZone = _selectAZone;


            #region Load the AD Domain node if not already initialized

            // True only if Load runs again: the old domain root is cleared from the view model and
            // disposed before a new one replaces it.
            if (_domainvm != null)
            {
                ClearVM();

                _domainvm.Dispose();
            }

            Configuration.LogInformationAsync("[Zones View] Loading Domain root ...");

            _domainvm = new DisplayDomain(App._CurrentDomainState.Domain);
            if (_domainvm == null)
            {
                throw new Exception("Error Loading Domain VM");
            }

            if (_domainvm != null)
            {
                AddNavItem(_domainvm);
            }

            SelectedNavItem = _domainvm;

            #endregion

            BusyText = null;
            IsBusy = false;

            ApplyZone.RaiseCanExecuteChanged();
            UnSelectZoneUsers.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Setting the same instance again does nothing. Otherwise the change is announced, then
        /// the unavailable-zones entry runs the show command, the placeholder leaves users as they
        /// are, and any other zone is written into every listed user through UpdateUsersNewZone.
        /// </summary>
        public DisplayZone SelectedZone
        {
            get { return _selectedZone; }
            set
            {
                if (value == _selectedZone) return;

                _selectedZone = value;
                OnPropertyChanged("SelectedZone");

                if (value == _unavailableZonesZone)
                {
                    _showUnavailableZonesCommand.Execute(this);
                }
                else if (value != _selectAZone)
                {
                    UpdateUsersNewZone();
                }
            }
        }

        public ObservableCollection<DisplayZone> Zones { get; private set; }

        public int TotalAdUsers 
        {
            get { return _totalAdUsers; }
            private set
            {
                _totalAdUsers = value;
                OnPropertyChanged("TotalAdUsers");
            }
        }

        /// <summary>
        /// Formatted with N0, so 1234 users shows as "Linked Users ( out of 1,234 in AD )" under a
        /// culture that groups digits with commas.
        /// </summary>
        public override string ContentItemCountLabelText { get { return string.Format("Linked Users ( out of {0:N0} in AD )", TotalAdUsers); } }

        #endregion


        #region Content View Actions

        /// <summary>
        /// Null or non-IUser items return null uncounted; otherwise the user is counted, the
        /// provider lookup runs on a thread-pool thread so the caller is not blocked, and a wrapper
        /// is returned only for a match whose IsEmployee is true.
        /// </summary>
        private async Task<DisplaySfadiUserWithZone> GetZoneDisplayUser(DisplayUser du)
        {
            DisplaySfadiUserWithZone zoneuser = null;
            if(du != null)
            {
                IUser aduser = du._Object as IUser;
                if (aduser != null)
                {
                    TotalAdUsers++;

                    await Task.Run(() =>
                    {
                        SfadiUser sfadiUser = App._sfprovider.FindUserMatchByIdOrEmail(aduser);
                        zoneuser = (sfadiUser != null && sfadiUser.IsEmployee) ? new DisplaySfadiUserWithZone(sfadiUser) : null;
                    });
                }
            }
            return zoneuser;
        }

        /// <summary>
        /// Declared async void, so all failures are caught here. The previous load is cancelled
        /// before content is unloaded, then a fresh source is created, so late callbacks from the
        /// old load see a cancelled token and add nothing.
        /// </summary>
        protected override async void LoadSelectedNavItem()
        {
            CancellationTokenSource loadCancellation = null;
            try
            {
                BusyText = "Loading selected AD object ...";
                IsBusy = true;

                if (_contentLoadCancellation != null)
                {
                    _contentLoadCancellation.Cancel();
                }
                UnLoadContent();

                // Captured once: users reported by this load receive the zone selected when it
                // started, even if the selection changes mid-load.
                string newZoneId = (SelectedZone != null) ? SelectedZone.ID : null;

                // In case we need create a Task for the loader, define a new CancellationTokenSource...
                _contentLoadCancellation = new CancellationTokenSource();
                // A local copy lets the catch and finally blocks check whether this call is still
                // the current load after a newer call has replaced _contentLoadCancellation.
                loadCancellation = _contentLoadCancellation;
                CancellationToken loadToken = loadCancellation.Token;

                // The token is checked before the lookup and again after it, because cancellation
                // can arrive while GetZoneDisplayUser awaits the provider.
                _contentLoadProgress = new Progress<IDisplayItem>(async item =>
                {
                    if (loadToken.IsCancellationRequested) return;
                    // Get a MeldaRix user according to this AD user
                    DisplaySfadiUserWithZone zoneUser = await GetZoneDisplayUser(item as DisplayUser);
                    if(zoneUser != null && !loadToken.IsCancellationRequested)
                    {
                        AddDisplayUser(zoneUser);  // This user should (eventually) become part of the changed list.
                        zoneUser.NewZoneId = newZoneId;
                    }
                });


                if (SelectedNavItem != null)
                {
                    IsBusy = true;

                    INodeDisplayItem node = SelectedNavItem as INodeDisplayItem;

                    if (node != null)
                    {
                        // A loaded item will not report its users again, so its cached users are
                        // rescanned instead, which also reapplies the current SelectedZone to all
                        // of them.
                        if(node.IsLoaded)
                        {
                            await RefreshDisplayUsers();
                        }
                        else
                        {
                            Configuration.LogInformationAsync(string.Format("[Zones View] Loading AD Node:  {0}", node.Name));
                            await node.LoadAsync(_contentLoadCancellation.Token, _contentLoadProgress);
                        }
                        // The no-users overlay appears only for nodes that can hold users and
                        // produced none; a null count is treated as 0.
                        IsNoUsersOverlayVisible = (node.CanHaveUsers && (ContentItemCount ?? 0) < 1);
                    }
                    else if (SelectedNavItem is DisplayGroup)
                    {
                        DisplayGroup group = SelectedNavItem as DisplayGroup;

                        if (group.IsLoaded)
                        {
                            await RefreshDisplayUsers();
                        }
                        else
                        {
                            Configuration.LogInformationAsync(string.Format("[Zones View] Loading AD Group:  {0}", group.Name));
                            await group.LoadAsync(_contentLoadCancellation.Token, _contentLoadProgress);
                        }

                        // Groups show the overlay whenever they produced no users.
                        IsNoUsersOverlayVisible = ((ContentItemCount ?? 0) < 1);
                    }
                    else
                    {
                        IsNoUsersOverlayVisible = false;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is expected
                if (loadCancellation == _contentLoadCancellation)
                {
                    // Only the current load cleans up; if a newer call has replaced the source,
                    // its content must not be unloaded.
                    _contentLoadProgress = null;
                    UnLoadContent();
                }
            }
            catch (Exception e)
            {
                // Busy state and the overlay are reset so the view stays usable after the error is
                // reported.
                App.ErrorHandler(e);

                IsBusy = false;
                BusyText = null;
                IsNoUsersOverlayVisible = false;
            }
            finally
            {
                // A null source means the failure came before a new source existed, so busy state
                // is cleared; a superseded call leaves it to the newer load still running.
                if (loadCancellation == null || loadCancellation == _contentLoadCancellation)
                {
                    IsBusy = false;
                    BusyText = null;
                }
                ApplyZone.RaiseCanExecuteChanged();
                UnSelectZoneUsers.RaiseCanExecuteChanged();
            }

        }

        public UmtCommand ShowUnvailableCommand { get { return _showUnavailableZonesCommand; } }

        /// <summary>
        /// Captures the current source at entry and returns after any lookup that finishes once it
        /// is cancelled, skipping both UpdateUsersNewZone and the count notification. Users are
        /// read only when the selected item implements IDisplayUsers&lt;DisplayUser&gt;.
        /// </summary>
        private async Task RefreshDisplayUsers()
        {
            CancellationTokenSource loadCancellation = _contentLoadCancellation;
            if (SelectedNavItem != null)
            {
                IDisplayUsers<DisplayUser> disp = SelectedNavItem as IDisplayUsers<DisplayUser>;
                if (disp != null)
                {
                    foreach (DisplayUser item in disp.DisplayUsers)
                    {
                        // Get a MeldaRix user according to this AD user
                        DisplaySfadiUserWithZone zoneUser = await GetZoneDisplayUser(item as DisplayUser);
                        if (loadCancellation != null && loadCancellation.IsCancellationRequested) return;
                        if (zoneUser != null)
                        {
                            AddDisplayUser(zoneUser);
                        }
                    }

                    // Unlike the progress handler, the loop sets no NewZoneId, so the current
                    // selection is applied to all listed users here.
                    UpdateUsersNewZone();
                }
            }

            OnPropertyChanged("ChangingUsersCount");

        }

        #endregion

        // List all MeldaRix users that were associated with and AD user
        public ObservableCollection<DisplaySfadiUserWithZone> DisplayUsers { get; private set; }

        public override int? ContentItemCount
        {
            get
            {
                return (DisplayUsers != null) ? DisplayUsers.Count : (int?)null;
            }
        }

        /// <summary>
        /// The collection's own change events do not cover these derived properties, so each is
        /// raised by hand; the overlay is hidden and both commands re-evaluated for the empty list.
        /// </summary>
        protected void ClearDisplayUsers()
        {
            DisplayUsers.Clear();

            OnPropertyChanged("ContentItemCount");
            OnPropertyChanged("ContentItemCountLabelText");
            OnPropertyChanged("ChangingUsersCount");

            IsNoUsersOverlayVisible = false;

            ApplyZone.RaiseCanExecuteChanged();
            UnSelectZoneUsers.RaiseCanExecuteChanged();
        }


        protected override void UnLoadContent()
        {
            base.UnLoadContent();

            ClearDisplayUsers();

            TotalAdUsers = 0;

            ProgressCount = 0;
        }


        /// <summary>
        /// Null is ignored. The first added user hides the no-users overlay, and the count, label
        /// and change-set count are re-announced on each add.
        /// </summary>
        protected void AddDisplayUser(DisplaySfadiUserWithZone user)
        {
            if(user != null)
            {
                DisplayUsers.Add(user);

                IsNoUsersOverlayVisible = false;

                OnPropertyChanged("ContentItemCount");
                OnPropertyChanged("ContentItemCountLabelText");
                OnPropertyChanged("ChangingUsersCount");
            }
        }

        // No need for Zones View to add anything ...
        public override void AddContentItem(IDisplayItem item)
        {
        }

        public bool IsNoUsersOverlayVisible 
        {
            get{return _isNoUsersOverlayVisible;}
            set
            {
                _isNoUsersOverlayVisible = value;
                OnPropertyChanged("IsNoUsersOverlayVisible");
            }
        }

        public bool IsProgressOverlayVisible
        {
            get{return _isProgressOverlay;}
            set
            {
                _isProgressOverlay = value;
                OnPropertyChanged("IsProgressOverlayVisible");
            }
        }

        /// <summary>
        /// With a non-empty list, writes the selected zone's ID, or null when nothing or an ID-less
        /// zone is selected, into every user's NewZoneId. Commands and ChangingUsersCount are
        /// refreshed even when the list is empty.
        /// </summary>
        private void UpdateUsersNewZone()
        {
            /* Check if the user has been selected by the "SelectAZone" option */
            if (DisplayUsers != null && DisplayUsers.Count > 0)
            {
                string newZoneId = (SelectedZone != null) ? SelectedZone.ID : null;
                
                /* Clear the "HasError" flag for users in selected mode */
                bool selectAMode = (newZoneId == null);                 
                foreach (DisplaySfadiUserWithZone displayUser in DisplayUsers)
                {
                    /* If not in "Select A Mode" - remove the error flag */
                    if (!selectAMode)
                    {
                        displayUser.HasError = false;
                    }

                    /* Update the display user with the new zone id */
                    displayUser.NewZoneId = newZoneId;
                }
            }

            ApplyZone.RaiseCanExecuteChanged();
            UnSelectZoneUsers.RaiseCanExecuteChanged();

            OnPropertyChanged("ChangingUsersCount");
        }


        /// <summary>
        /// Builds a new list on each call, skipping null entries, so callers may change users'
        /// flags while looping over it; a null DisplayUsers gives an empty array.
        /// </summary>
        public IList<DisplaySfadiUserWithZone> GetUsersWithZoneChange()
        {
            return (DisplayUsers == null) ?
                (IList<DisplaySfadiUserWithZone>)new DisplaySfadiUserWithZone[]{} : 
                DisplayUsers.Where(u => u != null && u.IsZoneChanging).ToList();
        }


        /// <summary>
        /// Recomputed from the list on every read; with 5 listed users of which 2 have
        /// IsZoneChanging set, it returns 2.0.
        /// </summary>
        public double ChangingUsersCount
        {
            get { return GetUsersWithZoneChange().Count; }
        }


        public double ProgressCount
        {
            get { return _progressCount; }
            set
            {
                _progressCount = value;
                OnPropertyChanged("ProgressCount");
            }
        }


        public ApplyDefaultZoneCommand ApplyZone { get; private set; }

        public UnSelectZoneUsersCommand UnSelectZoneUsers { get; private set; }

        public override bool IsGlobalVisible
        {
            get { return true; }
        }

        public override bool IsNavigationVisible
        {
            get { return true; }
        }

        public override bool IsContentVisible
        {
            get { return true; }
        }

        public override bool IsSecondaryContentVisible
        {
            get { return false; }
        }


        public override int? SecondaryContentItemCount
        {
            get { return null; }
        }

        public override string SecondaryContentItemCountLabelText
        {
            get { return string.Empty; }
        }
    }
}
