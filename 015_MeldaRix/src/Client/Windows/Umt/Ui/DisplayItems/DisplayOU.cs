/*
 * Shows an organizational unit as a tree node holding child OUs, groups and users. LoadAsync
 * clears both lists and loads nodes, then groups, then users, checking for cancellation before
 * each step. Each reported item is wrapped through AddDisplayChild or AddDisplayUser on the
 * context that created the Progress objects. Each child DisplayOU loads itself separately when
 * asked, so the tree fills one level per LoadAsync. IsLoaded checks the local flag and the wrapped
 * groups and nodes flags, but not users.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    public sealed class DisplayOU : ADObjectDisplayItemBase<OrganizationalUnit>, INodeDisplayItem, IDisplayUsers<DisplayUser>
    {
        private bool isExpanded;

        private bool isDisplayLoaded;

        private readonly ObservableCollection<IADObjectDisplayItem> displayChildren = new ObservableCollection<IADObjectDisplayItem>();

        private readonly ObservableCollection<DisplayUser> displayUsers = new ObservableCollection<DisplayUser>();

        public DisplayOU(OrganizationalUnit ou)
            : base(ou)
        {
            this.Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/images/folder.png", UriKind.RelativeOrAbsolute));
            // With diagnostics on, the wrapped OU gets the app profiler, which is assigned even if
            // it is null.
            if (App.EnableADDiagnostics && ou != null)
            {
                ou.Profiler = App.ADProfiler;
            }
        }

        public bool CanHaveUsers
        {
            get { return true; }
        }

        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                this.isExpanded = value;
                this.OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Nodes come first and groups second, each ordered by DisplayName. Union removes repeats
        /// under default equality.
        /// </summary>
        public IEnumerable<IADObject> Children
        {
            get
            {
                IEnumerable<ADObject> childNodes = this.obj.Nodes.OrderBy(n => n.DisplayName).Cast<ADObject>();
                IEnumerable<ADObject> childGroups = this.obj.Groups.OrderBy(g => g.DisplayName).Cast<ADObject>();
                return childNodes.Union(childGroups);
            }
        }

        public ObservableCollection<IADObjectDisplayItem> DisplayChildren
        {
            get { return this.displayChildren; }
        }

        /// <summary>
        /// OrganizationalUnit is tested before IGroup; null and other types are dropped without a
        /// progress report.
        /// </summary>
        private void AddDisplayChild(IADObject child, IProgress<IDisplayItem> progress)
        {
            if (child != null)
            {
                IADObjectDisplayItem dchild = null;

                OrganizationalUnit node = child as OrganizationalUnit;
                if (node != null)
                {
                    dchild = new DisplayOU(node);
                }
                else
                {
                    IGroup group = child as IGroup;
                    if (group != null)
                    {
                        dchild = new DisplayGroup(group);
                    }
                }

                if (dchild != null)
                {
                    this.displayChildren.Add(dchild);
                    if (progress != null)
                    {
                        progress.Report(dchild);
                    }
                }
            }
        }

        public IEnumerable<IUser> Users
        {
            get { return this.obj.Users; }
        }

        public ObservableCollection<DisplayUser> DisplayUsers
        {
            get { return this.displayUsers; }
        }

        /// <summary>
        /// Unlike DisplayGroup, users whose DisplayName is null, empty or whitespace are left out,
        /// as are null users. The DisplayUsers change is raised per added user.
        /// </summary>
        private void AddDisplayUser(IUser user, IProgress<IDisplayItem> progress = null)
        {
            if (!string.IsNullOrWhiteSpace(user != null ? user.DisplayName : null))
            {
                DisplayUser duser = new DisplayUser(user);
                this.displayUsers.Add(duser);
                OnPropertyChanged("DisplayUsers");

                if (progress != null)
                {
                    progress.Report(duser);
                }
            }
        }

        /// <summary>
        /// Users are not part of this check. After a cancel during the user step, the local flag
        /// stays false and so IsLoaded is false.
        /// </summary>
        public override bool IsLoaded
        {
            get { return this.isDisplayLoaded && this.obj.AreGroupsLoaded && this.obj.AreNodesLoaded; }
        }

        public override async Task LoadAsync(CancellationToken cancellation, IProgress<IDisplayItem> progress = null)
        {
            bool useProfiler = App.EnableADDiagnostics && App.ADProfiler != null;
            if (useProfiler)
            {
                App.ADProfiler.AddEvent("DisplayOU.LoadAsync: {0}", this.DisplayText);
            }

            // Clearing first makes a reload start from empty lists instead of appending
            // duplicates.
            this.ClearDisplay();
            this.IsExpanded = true;

            // Progress<T> posts reports to the synchronization context current here, so collection
            // changes happen on the thread that started LoadAsync when it has one.
            var progressNodes = new Progress<INode>(node => this.AddDisplayChild(node, progress));
            var groupLoadProgress = new Progress<IGroup>(group => this.AddDisplayChild(group, progress));
            var userLoadProgress = new Progress<IUser>(user => this.AddDisplayUser(user, progress));

            try
            {
                // Checked before each of the three steps, so a cancel stops before the next kind
                // of object is requested.
                cancellation.ThrowIfCancellationRequested();
                await this.obj.LoadNodesAsync(cancellation, progressNodes);
                
                cancellation.ThrowIfCancellationRequested();
                await this.obj.LoadGroupsAsync(cancellation, groupLoadProgress);

                cancellation.ThrowIfCancellationRequested();
                await this.obj.LoadUsersAsync(cancellation, userLoadProgress);

                this.isDisplayLoaded = true;

                // The count uses the wrapped Users, which includes users filtered out of
                // DisplayUsers. For example, 2 OUs, 1 group and 5 users give 8.
                uint count = (uint) (this.Children.Count() + this.Users.Count());
                Analytics.ReportAnalyticsEvent(EventCategory.AD, EventAction.AD_LoadOU, null, count);
            }
            catch(OperationCanceledException)
            {
                // Cancellation is swallowed: the task completes normally and items already added
                // stay shown.
                this.isDisplayLoaded = false;
            }
            catch(Exception ex)
            {
                // Other failures are logged to the profiler when diagnostics are on, then
                // rethrown.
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
            // The IsLoaded notification goes out before the lists are emptied, and each list
            // change is announced after its Clear.
            this.isDisplayLoaded = false;
            this.OnPropertyChanged("IsLoaded");
            this.displayUsers.Clear();
            this.OnPropertyChanged("DisplayUsers");
            this.displayChildren.Clear();
            this.OnPropertyChanged("DisplayChildren");
        }
    }
}
