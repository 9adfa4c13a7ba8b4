/*
 * Presents a domain as a tree node whose children are its organizational units and groups.
 * LoadAsync clears the shown children and loads the wrapped object's nodes, then its groups. As
 * each item is reported, AddDisplayChild turns it into a DisplayOU or DisplayGroup. IsLoaded needs
 * both the local flag and the wrapped object's nodes flag, and a change to IsLoaded is announced
 * however the load ends. The domain itself lists no users.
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
    public class DisplayDomain : ADObjectDisplayItemBase<DomainWrapper>, INodeDisplayItem
    {
        private bool isExpanded;

        private bool isDisplayLoaded;

        private readonly ObservableCollection<IADObjectDisplayItem> displayChildren = new ObservableCollection<IADObjectDisplayItem>();

        public DisplayDomain(DomainWrapper dw)
            : base(dw)
        {
        }

        public bool CanHaveUsers
        {
            get { return false; }
        }

        public IEnumerable<IADObject> Children
        {
            get
            {
                // Nodes come first and groups second, each sorted by DisplayName. Union also drops
                // any item that appears more than once under default equality.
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
        /// Only OrganizationalUnit and IGroup children get a display item; null and any other type
        /// are skipped without a report. The OU test runs first, so an object matching both becomes
        /// a DisplayOU.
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

        public virtual IEnumerable<IGroup> Groups
        {
            get { return this.obj.Groups; }
        }

        public Func<IGroup, IADObjectDisplayItem> GroupVmSelector { get; set; }
        public Func<IGroup, object> GroupSortExpression { get; set; }

        public virtual bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                this.isExpanded = value;
                this.OnPropertyChanged("IsExpanded");
            }
        }

        public override bool IsLoaded
        {
            // Both parts must hold: a finished LoadAsync sets the local flag, and the wrapped
            // domain tracks its own nodes.
            get { return this.isDisplayLoaded && this.obj.AreNodesLoaded; }
        }

        public override async Task LoadAsync(CancellationToken cancellation, IProgress<IDisplayItem> progress = null)
        {
            bool useProfiler = App.EnableADDiagnostics && App.ADProfiler != null;
            if (useProfiler)
            {
                App.ADProfiler.AddEvent("DisplayDomain.LoadAsync: {0}", this.DisplayText);
            }

            // Clearing first means a reload starts from an empty list instead of appending
            // duplicates to the previous one.
            this.ClearDisplay();
            this.IsExpanded = true;

            // Progress<T> captures the synchronization context current at creation and posts each
            // report to it. When LoadAsync starts on the UI thread, DisplayChildren is therefore
            // changed there.
            var progressNodes = new Progress<INode>(node => this.AddDisplayChild(node, progress));
            var groupLoadProgress = new Progress<IGroup>(group => this.AddDisplayChild(group, progress));

            try
            {
                // Checked before each load step, so a cancel between the two steps stops before
                // groups are requested.
                cancellation.ThrowIfCancellationRequested();
                await this.obj.LoadNodesAsync(cancellation, progressNodes);

                cancellation.ThrowIfCancellationRequested();
                await this.obj.LoadGroupsAsync(cancellation, groupLoadProgress);

                this.isDisplayLoaded = true;

                // The count is nodes plus groups after Union, for example 4 OUs and 3 groups give
                // 7.
                Analytics.ReportAnalyticsEvent(EventCategory.AD, EventAction.AD_LoadOU, null, (uint) this.Children.Count());
            }
            catch (OperationCanceledException)
            {
                // Cancellation is swallowed, so the task completes normally, the flag stays false
                // and children already added remain shown.
                this.isDisplayLoaded = false;
            }
            catch (Exception ex)
            {
                // Other failures are recorded to the profiler only when diagnostics are on, then
                // rethrown to the caller.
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
            this.isDisplayLoaded = false;
            this.OnPropertyChanged("IsLoaded");
            this.displayChildren.Clear();
            this.OnPropertyChanged("DisplayChildren");
        }
    }
}
