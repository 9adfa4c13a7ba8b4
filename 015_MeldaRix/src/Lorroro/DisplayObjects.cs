using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Lorroro.UmtCore.Extensions;
using MeldaRix.Lorroro.Models;
using MeldaRix.Lorroro.Analytics;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Base class for any displayable ADObject.
    /// </summary>
    /// <typeparam name="T">Type of ADObject.</typeparam>
    public abstract class ADObjectDisplayItemBase<T> : DisplayItem, IADObjectDisplayItem where T : IADObject
    {
        /// <summary>
        /// Underlying ADObject wrapped by this display item.
        /// </summary>
        protected T _obj;

        /// <summary>
        /// Create a new IOucDisplayItem wrapping the given object.
        /// </summary>
        /// <param name="obj"></param>
        protected ADObjectDisplayItemBase(T obj)
        {
            _obj = obj;
        }

        /// <summary>
        /// ID of the underlying object.
        /// </summary>
        public virtual string ID
        {
            get { return _obj.ID; }
        }

        /// <summary>
        /// Display name of the underlying object.
        /// </summary>
        public virtual string Name
        {
            get { return _obj.DisplayName; }
        }

        public override string DisplayText
        {
            get { return Name; }
        }

        /// <summary>
        /// The underlying object wrapped by this display item.
        /// </summary>
        public virtual IADObject _Object
        {
            get { return _obj; }
        }

        /// <summary>
        /// Whether or not this display item is fully loaded from AD.
        /// </summary>
        public abstract bool IsLoaded { get; }

        /// <summary>
        /// Loads/expands an ADOUController asynchronously. If these child objects
        /// either were not loaded yet (e.g. lazy loading) or were collapsed at any
        /// time, this method will load the child objects and expand.
        /// </summary>
        /// <returns>Task that can be awaited.</returns>
        public abstract Task LoadAsync(CancellationToken cancellation, IProgress<IDisplayItem> progress = null);

        /// <summary>
        /// Disposing the display item also disposes the wrapped object, so the item owns it and the
        /// object must not be used afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            if (_Object != null)
            {
                _Object.Dispose();
            }
        }
    }

    /// <summary>
    /// Wraps an IUser for display purposes.
    /// </summary>
    public class DisplayUser : ADObjectDisplayItemBase<IUser>
    {
        private bool _isValid;
        private Exception _lastError;

        private string _firstname;
        private string _lastname;
        private string _email;
        private bool? _isEnabled;
        private string _sam;
        private string _upn;
        private string _company;

        /// <summary>
        /// Creates a new IUserDisplayItem wrapping the specified IUser.
        /// </summary>
        /// <param name="user">IUser to wrap.</param>
        public DisplayUser(IUser user)
            : base(user)
        {
            // Guard against a NULL user being passed in (may happen if
            // ADObjectsFactory fails to create the object, among other error sources).
            if (_obj == null)
            {
                this.HasError = true;
                this.IsValid = false;
                this.LastError = new Exception("NULL user passed to CTOR.");
                return;
            }

            if (App.EnableADDiagnostics && user != null)
            {
                user.Profiler = App.ADProfiler;
            }

            // These are set here because they are populated via the constructor of ADUser directly
            // (that is, without a 'fill' operation), so LoadAsync() will still be eligible to early return
            // to avoid running Deserialize() twice if FillDisplay() happens prior to LoadAsync().
            this.Email = _obj.Email;
            // A user is valid only if explicitly enabled (null counts as not enabled) and has both
            // a principal name and a display name.
            this.IsValid = (_obj.IsEnabled == true && !String.IsNullOrWhiteSpace(_obj.UserPrincipalName) && !String.IsNullOrWhiteSpace(_obj.DisplayName));

            // Copies the wrapped user's own error, if any, so an error from creating the object
            // shows at once.
            this.UpdateErrorConditions();
        }

        /// <summary>
        /// Whether or not the underlying user is a valid team member for a wizard step.
        /// </summary>
        public bool IsValid
        {
            get { return _isValid; }
            protected set { _isValid = value; OnPropertyChanged("IsValid"); }
        }

        private void UpdateErrorConditions()
        {
            if (_obj != null)
            {
                // HasError follows the object's LastError, so each refresh after a load can clear
                // an earlier error.
                this.LastError = _obj.LastError;
                this.HasError = _obj.LastError != null;
            }
            else
            {
                this.LastError = new Exception("NULL underlying user.");
                this.HasError = true;
            }
        }

        /// <summary>
        /// Last error encountered when attempting to obtain the underlying IUser.
        /// </summary>
        public Exception LastError
        {
            get { return _lastError; }
            private set { _lastError = value; OnPropertyChanged("LastError"); }
        }

        /// <summary>
        /// Loads the underlying IUser if necessary.
        /// </summary>
        public override async Task LoadAsync(CancellationToken cancellation, IProgress<IDisplayItem> progress = null)
        {
            bool useProfiler = App.EnableADDiagnostics && App.ADProfiler != null;

            if (useProfiler)
            {
                App.ADProfiler.AddEvent("DisplayUser.LoadAsync: {0}", DisplayText);
            }

            try
            {
                // Skips the fetch when already loaded, but the display is still refilled so the
                // fields match the object.
                if (!IsLoaded)
                {
                    await _obj.LoadAsync();
                }

                FillDisplay();
                UpdateErrorConditions();
            }
            catch (OperationCanceledException)
            {
                // A cancelled load leaves the fields as they were; the finally block still raises
                // IsLoaded.
                return; // purposeful - no place to report this, we want this thread to die gracefully.
            }
            catch (Exception ex)
            {
                // Other failures are only logged, and only when diagnostics are on; the caller
                // sees a completed task.
                if (useProfiler)
                {
                    App.ADProfiler.AddEvent(ex);
                }
            }
            finally
            {
                // Raised on every exit path so bindings pick up the loaded state even after a
                // failure or cancellation.
                OnPropertyChanged("IsLoaded");
            }
        }

        /// <summary>
        /// Fills this display item with the data from the underlying IUser
        /// </summary>
        public override void FillDisplay()
        {
            base.FillDisplay();

            this.FirstName = _obj.FirstName;
            this.LastName = _obj.LastName;
            this.IsEnabled = _obj.IsEnabled;
            this.SamAccountName = _obj.SamAccountName;
            this.UserPrincipalName = _obj.UserPrincipalName;
            this.Company = _obj.Company;

            UpdateErrorConditions();
        }

        /// <summary>
        /// Email and IsEnabled are left as is: Email comes from the constructor, not from a fill.
        /// </summary>
        public override void ClearDisplay()
        {
            this.IsFilled = false;
            this.FirstName = null;
            this.LastName = null;
            this.SamAccountName = null;
            this.UserPrincipalName = null;
            this.Company = null;

            this.UpdateErrorConditions();
        }

        /// <summary>
        /// Whether or not the underlying user has been loaded.
        /// </summary>
        public override bool IsLoaded
        {
            get { return _obj != null && _obj.IsLoaded; }
        }

        public string FirstName
        {
            get { return _firstname; }
            private set { _firstname = value; OnPropertyChanged("FirstName"); }
        }

        public string LastName
        {
            get { return _lastname; }
            private set { _lastname = value; OnPropertyChanged("LastName"); }
        }

        public string Email
        {
            get { return _email; }
            private set { _email = value; OnPropertyChanged("Email"); }
        }

        public bool? IsEnabled
        {
            get { return _isEnabled; }
            private set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        public string SamAccountName
        {
            get { return _sam; }
            private set { _sam = value; OnPropertyChanged("SamAccountName"); }
        }
        public string UserPrincipalName
        {
            get { return _upn; }
            private set { _upn = value; OnPropertyChanged("UserPrincipalName"); }
        }
        public string Company
        {
            get { return _company; }
            private set { _company = value; OnPropertyChanged("Company"); }
        }
    }

    /// <summary>
    /// Wraps an IGroup for display purposes.
    /// </summary>
    public class DisplayGroup : ADObjectDisplayItemBase<IGroup>, IDisplayUsers<DisplayUser>
    {
        private readonly ObservableCollection<DisplayUser> _displayUsers = new ObservableCollection<DisplayUser>();
       
        /// <summary>
        /// Create a new IGroupDisplayItem associated with the specified IGroup.
        /// </summary>
        /// <param name="group">IGroup to wrap as part of this display item.</param>
        public DisplayGroup(IGroup group) : base(group)
        {
            Image = new BitmapImage(new Uri("/images/group.png", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Whether or not the underlying group has been loaded.
        /// </summary>
        public override bool IsLoaded
        {
            // Loaded means the group's users are loaded; display users added earlier are
            // cleared before a reload.
            get { return _obj.AreUsersLoaded; }
        }


        /// <summary>
        /// Users this IUserGroup contains. Exposed as an IEnumerable collection.
        /// </summary>
        public virtual IEnumerable<IUser> Users
        {
            get { return _obj.Users; }
        }

        /// <summary>
        /// Users this IUserGroup contains. Exposed as an ObservableCollection
        /// for data binding in WPF to reflect "streaming" nature of users data.
        /// </summary>
        public ObservableCollection<DisplayUser> DisplayUsers
        {
            get { return _displayUsers; }
        }        

        /// <summary>
        /// Adds the specified IUser object to the collection of child display items.
        /// </summary>
        /// <param name="user">IUser to wrap in a display item and add.</param>
        /// <param name="progress">If not NULL, an IProgress object to report results to.</param>
        private void AddDisplayUser(Models.IUser user, IProgress<DisplayItem> progress = null)
        {
            if (user != null)
            {
                DisplayUser du = new DisplayUser(user);
                _displayUsers.Add(du);

                OnPropertyChanged("DisplayUsers");

                if (progress != null)
                {
                    progress.Report(du);
                }
            }
        }

        /// <summary>
        /// Loads/expands this group, i.e. loads all users in group.
        /// </summary>
        public override async Task LoadAsync(CancellationToken cancellation, IProgress<IDisplayItem> progress = null)
        {
            bool useProfiler = App.EnableADDiagnostics && App.ADProfiler != null;

            if (useProfiler)
            {
                App.ADProfiler.AddEvent("DisplayGroup.LoadAsync: {0}", DisplayText);
            }

            try
            {
                if (!IsLoaded)
                {
                    _displayUsers.Clear();
                    // Progress callbacks run on the context captured when the Progress was built,
                    // usually the UI thread, so adding to the ObservableCollection there is bound
                    // safely.
                    await _obj.LoadUsersAsync(cancellation, new Progress<IUser>((user) => this.AddDisplayUser(user, progress)));
                }

                // The count uses the group's Users, not the display list, so users with no display
                // item are counted too; the event is sent even when the load was skipped.
                Analytics.Analytics.ReportAnalyticsEvent(EventCategory.ADListing, EventAction.GroupListed, count: (uint)this.Users.Count());
            }
            catch (OperationCanceledException)
            {
                return; // purposeful - no place to report this, we want this thread to die silently.
            }
            catch (Exception ex)
            {
                if (useProfiler)
                {
                    App.ADProfiler.AddEvent(ex);
                }
                throw;
            }
            finally
            {
                OnPropertyChanged("IsLoaded");
            }
        }

        /// <summary>
        /// Left empty on purpose: a group's display users are kept between loads.
        /// </summary>
        public override void ClearDisplay()
        {
        }
    }

    /// <summary>
    /// Wraps an OrganizationalUnit object for display purposes.
    /// </summary>
    public sealed class DisplayOU : ADObjectDisplayItemBase<OrganizationalUnit>, INodeDisplayItem, IDisplayUsers<DisplayUser>
    {
        private readonly ObservableCollection<IADObjectDisplayItem> _displayChildren = new ObservableCollection<IADObjectDisplayItem>();
        private readonly ObservableCollection<DisplayUser> _displayUsers = new ObservableCollection<DisplayUser>();

        private bool _isExpanded = false;
        private bool _isDisplayLoaded = false;

        public DisplayOU(OrganizationalUnit ou)
            : base(ou)
        {
            if (App.EnableADDiagnostics && ou != null)
            {
                ou.Profiler = App.ADProfiler;
            }
        }

        /// <summary>
        /// Whether or not children of this ADOUController can contain IUsers.
        /// </summary>
        public bool CanHaveUsers
        {
            get { return true; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        /// <summary>
        /// Enumerates all known child objects (at the given moment)
        /// </summary>
        public IEnumerable<IADObject> Children
        {
            get
            {
                // Units and groups are each sorted by display name, and units come before groups.
                var childOUs = _obj.Nodes.OrderBy(n => n.DisplayName).Cast<ADObject>();
                var childGroups = _obj.Groups.OrderBy(g => g.DisplayName).Cast<ADObject>();
                // Union also removes duplicates by equality, so an object seen as both unit and
                // group is counted once.
                return childOUs.Union(childGroups);
            }
        }

        /// <summary>
        /// Loaded children of this ADOUController exposed as an ObservableCollection
        /// for data binding in WPF to reflect "streaming" nature of child objects.
        /// </summary>
        public ObservableCollection<IADObjectDisplayItem> DisplayChildren
        {
            get { return _displayChildren; }
        }

        /// <summary>
        /// Adds the specified IADObject to the collection of child display items.
        /// This method is responsible for determining the MOST appropriate
        /// IADObjectDisplayItem type to use.
        /// </summary>
        /// <param name="child">IADObject to wrap in a display item and add.</param>
        /// <param name="progress">If not NULL, an IProgress<T> object to report results to.</param>
        private void AddDisplayChild(IADObject child, IProgress<IDisplayItem> progress)
        {
            if (child != null)
            {
                // Only units and groups get display items; any other child type is dropped without
                // a report.
                IADObjectDisplayItem wrappedChild = null;

                OrganizationalUnit childOU = child as OrganizationalUnit;
                if (childOU != null)
                {
                    wrappedChild = new DisplayOU(childOU);
                }
                else
                {
                    IGroup childGroup = child as IGroup;
                    if (childGroup != null)
                    {
                        wrappedChild = new DisplayGroup(childGroup);
                    }
                }

                if (wrappedChild != null)
                {
                    _displayChildren.Add(wrappedChild);

                    if (progress != null)
                    {
                        progress.Report(wrappedChild);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the specified IUser object to the collection of child display items.
        /// </summary>
        /// <param name="user">IUser to wrap in a display item and add.</param>
        /// <param name="progress">If not NULL, an IProgress<T> object to report results to.</param>
        private void AddDisplayUser(Models.IUser user, IProgress<IDisplayItem> progress = null)
        {
            // Users without a display name are skipped here, unlike in DisplayGroup, so the OU's
            // list can be shorter than Users.
            if (user != null && !string.IsNullOrWhiteSpace(user.DisplayName))
            {
                DisplayUser du = new DisplayUser(user);

                _displayUsers.Add(du);

                OnPropertyChanged("DisplayUsers");

                if (progress != null)
                {
                    progress.Report(du);
                }
            }
        }

        /// <summary>
        /// All the IUsers direct children of the underlying ADOUController.
        /// </summary>
        public IEnumerable<IUser> Users
        {
            get
            {
                return _obj.Users;
            }
        }

        /// <summary>
        /// Users this IUserGroup contains. Exposed as an ObservableCollection
        /// for data binding in WPF to reflect "streaming" nature of users data.
        /// </summary>
        public ObservableCollection<DisplayUser> DisplayUsers
        {
            get { return _displayUsers; }
        }

        public override bool IsLoaded
        {
            // Loaded needs this display's own load to have finished as well as nodes and groups,
            // so a cleared or cancelled display counts as unloaded even when the data is cached.
            get { return _isDisplayLoaded && _obj.AreGroupsLoaded && _obj.AreNodesLoaded; }
        }

        /// <summary>
        /// Loads/expands an ADOUController asynchronously. If these child objects
        /// either were not loaded yet (e.g. lazy loading) or were collapsed at any
        /// time, this method will load the child objects and expand.
        /// </summary>
        /// <returns>Task that can be awaited.</returns>
        public override async Task LoadAsync(CancellationToken cancellation, IProgress<IDisplayItem> progress = null)
        {
            bool useProfiler = App.EnableADDiagnostics && App.ADProfiler != null;
            if (useProfiler)
            {
                App.ADProfiler.AddEvent("DisplayOU.LoadAsync: {0}", DisplayText);
            }

            // Every load starts from an empty display, so expanding again rebuilds the children
            // rather than adding duplicates.
            ClearDisplay();
            this.IsExpanded = true;
            Progress<INode> nodeLoadProgress = new Progress<INode>((node) => { this.AddDisplayChild(node, progress); });
            Progress<IGroup> groupLoadProgress = new Progress<IGroup>((group) => { this.AddDisplayChild(group, progress); });
            Progress<IUser> userLoadProgress = new Progress<IUser>((user) => { this.AddDisplayUser(user, progress); });

            try
            {
                // Checked before each stage so a cancel stops the next fetch even when the
                // previous call ignored the token.
                cancellation.ThrowIfCancellationRequested();
                await _obj.LoadNodesAsync(cancellation, nodeLoadProgress);

                cancellation.ThrowIfCancellationRequested();
                await _obj.LoadGroupsAsync(cancellation, groupLoadProgress);

                cancellation.ThrowIfCancellationRequested();
                await _obj.LoadUsersAsync(cancellation, userLoadProgress);

                // Set only after all three stages finish, so IsLoaded never reports a partly
                // filled display.
                _isDisplayLoaded = true;

                // Analytics
                uint count = (uint)(this.Children.Count() + this.Users.Count());
                Analytics.Analytics.ReportAnalyticsEvent(EventCategory.ADListing, EventAction.OULoaded, count: count);
            }
            catch (OperationCanceledException)
            {
                // On cancel the display stays partly filled but marked unloaded, so the next
                // LoadAsync clears and reloads it.
                _isDisplayLoaded = false; 
                return; // purposeful - no place to report this, we want this thread to die gracefully.
            }
            catch (Exception ex)
            {
                // After any other failure _isDisplayLoaded stays false, so the item reports
                // unloaded and can be loaded again.
                if (useProfiler)
                {
                   App.ADProfiler.AddEvent(ex);
                }
                throw;
            }
            finally
            {
                OnPropertyChanged("IsLoaded");
            }
        }

        /// <summary>
        /// The flag is reset before the lists are emptied, so bindings never see a loaded item with
        /// no children.
        /// </summary>
        public override void ClearDisplay()
        {
            _isDisplayLoaded = false;
            OnPropertyChanged("IsLoaded");
            _displayUsers.Clear();
            OnPropertyChanged("DisplayUsers");
            _displayChildren.Clear();
            OnPropertyChanged("DisplayChildren");
        }
    }

    /// <summary>
    /// Wraps a DomainWrapper object for display purposes.
    /// </summary>
    public class DisplayDomain : ADObjectDisplayItemBase<DomainWrapper>, INodeDisplayItem
    {
        private readonly ObservableCollection<IADObjectDisplayItem> _displayChildren = new ObservableCollection<IADObjectDisplayItem>();
        private bool _isExpanded;
        private bool _isDisplayLoaded;

        public DisplayDomain(DomainWrapper dw)
            : base(dw)
        {
        }

        /// <summary>
        /// Whether or not children of this ADOUController can contain IUsers.
        /// </summary>
        public bool CanHaveUsers
        {
            // Domains list only units and groups; they never load users directly.
            get { return false; }
        }

        /// <summary>
        /// Enumerates all known child objects (at the given moment)
        /// </summary>
        public IEnumerable<IADObject> Children
        {
            get
            {
                var childOUs = this._obj.Nodes.OrderBy(n => n.DisplayName).Cast<ADObject>();
                var childGroups = this._obj.Groups.OrderBy(g => g.DisplayName).Cast<ADObject>();
                return childOUs.Union(childGroups);
            }
        }

        /// <summary>
        /// Loaded children of this ADOUController exposed as an ObservableCollection
        /// for data binding in WPF to reflect "streaming" nature of child objects.
        /// </summary>
        public ObservableCollection<IADObjectDisplayItem> DisplayChildren
        {
            get { return _displayChildren; }
        }

        /// <summary>
        /// Adds the specified IADObject to the collection of child display items.
        /// This method is responsible for determining the MOST appropriate
        /// IADObjectDisplayItem type to use.
        /// </summary>
        /// <param name="child">IADObject to wrap in a display item and add.</param>
        /// <param name="progress">If not NULL, an IProgress<T> object to report results to.</param>
        private void AddDisplayChild(IADObject child, IProgress<IDisplayItem> progress)
        {
            if (child != null)
            {
                IADObjectDisplayItem wrappedChild = null;

                OrganizationalUnit childOU = child as OrganizationalUnit;
                if (childOU != null)
                {
                    wrappedChild = new DisplayOU(childOU);
                }
                else
                {
                    IGroup childGroup = child as IGroup;
                    if (childGroup != null)
                    {
                        wrappedChild = new DisplayGroup(childGroup);
                    }
                }

                if (wrappedChild != null)
                {
                    _displayChildren.Add(wrappedChild);

                    if (progress != null)
                    {
                        progress.Report(wrappedChild);
                    }
                }
            }
        }

        /// <summary>
        /// Groups currently enumerated as children of this ADOUController.
        /// </summary>
        public virtual IEnumerable<IGroup> Groups
        {
            get { return _obj.Groups; }
        }

        /// <summary>
        /// Selector that wraps a group in a display item.
        /// </summary>
        public Func<IGroup, IADObjectDisplayItem> GroupVmSelector { get; set; }

        /// <summary>
        /// Key used to sort groups.
        /// </summary>
        public Func<IGroup, object> GroupSortExpression { get; set; }

        /// <summary>
        /// Whether or not the underlying DomainWrapper is expanded (that is, its children are loaded).
        /// </summary>
        public virtual bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public override bool IsLoaded
        {
            // Unlike DisplayOU, only the node load is checked, not whether groups are loaded.
            get { return _isDisplayLoaded && _obj.AreNodesLoaded; }
        }

        /// <summary>
        /// Loads/expands an ADOUController asynchronously. If these child objects
        /// either were not loaded yet (e.g. lazy loading) or were collapsed at any
        /// time, this method will load the child objects and expand.
        /// </summary>
        /// <returns>Task that can be awaited.</returns>
        public override async Task LoadAsync(CancellationToken cancellation, IProgress<IDisplayItem> progress = null)
        {
            bool useProfiler = App.EnableADDiagnostics && App.ADProfiler != null;
            if (useProfiler)
            {
                App.ADProfiler.AddEvent("DisplayDomain.LoadAsync: {0}", DisplayText);
            }

            ClearDisplay();
            this.IsExpanded = true;
            var nodeLoadProgress = new Progress<INode>((node) => { this.AddDisplayChild(node, progress); });
            var groupLoadProgress = new Progress<IGroup>((group) => { this.AddDisplayChild(group, progress); });

            try
            {
                cancellation.ThrowIfCancellationRequested();
                await _obj.LoadNodesAsync(cancellation, nodeLoadProgress);

                cancellation.ThrowIfCancellationRequested();
                await _obj.LoadGroupsAsync(cancellation, groupLoadProgress);

                // Set only after both units and groups have loaded.
                _isDisplayLoaded = true;

                // Analytics
                uint count = (uint)this.Children.Count();
                Analytics.Analytics.ReportAnalyticsEvent(EventCategory.ADListing, EventAction.OULoaded, count: count);
            }
            catch (OperationCanceledException)
            {
                // Leaves the partly filled display marked unloaded so the next LoadAsync clears it
                // and starts over.
                _isDisplayLoaded = false;
                return; // purposeful - no place to report this, we want this thread to die silently.
            }
            catch (Exception ex)
            {
                if (useProfiler)
                {
                    App.ADProfiler.AddEvent(ex);
                }
                throw;
            }
            finally
            {
                this.OnPropertyChanged("IsLoaded");
            }
        }

        public override void ClearDisplay()
        {
            _isDisplayLoaded = false;
            OnPropertyChanged("IsLoaded");
            _displayChildren.Clear();
            OnPropertyChanged("DisplayChildren");
        }
    }
}
