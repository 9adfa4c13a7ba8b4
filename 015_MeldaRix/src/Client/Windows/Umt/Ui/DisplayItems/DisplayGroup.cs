/*
 * Shows a group and lazily fills its member list. LoadAsync runs only while the wrapped group
 * reports its users as not loaded. It clears DisplayUsers and lets the group load users, and each
 * reported user is wrapped by AddDisplayUser. IsLoaded comes entirely from the wrapped group, so a
 * second call after a full load does nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    public class DisplayGroup : ADObjectDisplayItemBase<IGroup>, IDisplayUsers<DisplayUser>
    {
        private readonly ObservableCollection<DisplayUser> displayUsers = new ObservableCollection<DisplayUser>();

        public DisplayGroup(IGroup group)
            : base(group)
        {
            Image = new BitmapImage(new Uri(@"/images/group.png", UriKind.RelativeOrAbsolute));
        }

        public override bool IsLoaded
        {
            get { return this.obj.AreUsersLoaded; }
        }

        public virtual IEnumerable<IUser> Users
        {
            get { return this.obj.Users; }
        }

        public ObservableCollection<DisplayUser> DisplayUsers
        {
            get { return this.displayUsers; }
        }

        /// <summary>
        /// Null users are skipped. IProgress&lt;T&gt; is contravariant, so the
        /// IProgress&lt;IDisplayItem&gt; from LoadAsync fits this parameter. DisplayUsers change is
        /// raised once per added user.
        /// </summary>
        private void AddDisplayUser(IUser user, IProgress<DisplayItem> progress = null)
        {
            if (user != null)
            {
                var duser = new DisplayUser(user);
                this.displayUsers.Add(duser);
                OnPropertyChanged("DisplayUsers");

                if (progress != null)
                {
                    progress.Report(duser);
                }
            }
        }

        public override async Task LoadAsync(CancellationToken cancellation, IProgress<IDisplayItem> progress = null)
        {
            bool useProfiler = App.EnableADDiagnostics && App.ADProfiler != null;
            if (useProfiler)
            {
                App.ADProfiler.AddEvent("DisplayGroup.LoadAsync: {0}", this.DisplayText);
            }

            // Users from an earlier cancelled or failed load are cleared before loading again.
            if (!this.IsLoaded)
            {
                this.displayUsers.Clear();
                var userProgress = new Progress<IUser>(user => this.AddDisplayUser(user, progress));
                try
                {
                    await this.obj.LoadUsersAsync(cancellation, userProgress);
                    // The count comes from the wrapped group's Users, not from DisplayUsers.
                    Analytics.ReportAnalyticsEvent(EventCategory.AD, EventAction.AD_LoadGroup, null, (uint)this.Users.Count());
                }
                catch (OperationCanceledException)
                {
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
                    // Raised after success, cancellation or failure, so bindings re-read the
                    // wrapped group's flag.
                    this.OnPropertyChanged("IsLoaded");
                }
            }
        }

        public override void ClearDisplay()
        {
        }
    }
}
