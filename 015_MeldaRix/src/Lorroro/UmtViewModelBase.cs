/*
 * Base view model for a screen with three areas (a navigation list, a content list and a secondary
 * content list), plus a busy indicator, a popup overlay, a lock flag and a close request. Derived
 * classes supply the name, analytics screen, visibility flags, count label texts and
 * LoadSelectedNavItem, which the SelectedNavItem setter calls whenever the selection changes.
 * Every add or clear method raises PropertyChanged for the collection and for its count and label
 * properties, because those computed values raise nothing on their own. ClearVM and Dispose reset
 * the selection and empty all three collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using MeldaRix.Client.Windows.Umt.Ui.DisplayItems;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Carries the shared state for one screen; derived classes fill the collections, usually from
    /// LoadAsync or LoadSelectedNavItem.
    /// </summary>
    public abstract class UmtViewModelBase : INotifyPropertyChanged

    {
        bool isLocked;
        /// <summary>
        /// The setter raises PropertyChanged and then IsLockedChanged on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public bool IsLocked
        {
            get { return this.isLocked; }
            set
            {
                this.isLocked = value;
                this.OnPropertyChanged();
                this.OnIsLockedChanged();
            }
        }

        public event EventHandler IsLockedChanged;

        /// <summary>
        /// Virtual, so a derived class can react to lock changes; an override that skips the base
        /// call stops IsLockedChanged from firing.
        /// </summary>
        protected virtual void OnIsLockedChanged()
        {
            if (this.IsLockedChanged != null)
            {
                this.IsLockedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// NavigationItems and ContentItems are get-only, so the instances created here last for
        /// the object's lifetime. SecondaryContentItems can later be replaced by
        /// AddSecondaryContentItems.
        /// </summary>
        protected UmtViewModelBase()
        {
            this.NavigationItems = new ObservableCollection<DisplayItem>();
            this.ContentItems = new ObservableCollection<IDisplayItem>();
            this.SecondaryContentItems = new ObservableCollection<DisplayItem>();
            this.CloseCommand = new CloseWorkFlowCommand();
        }

        #region View, display and state management

        public abstract string Name { get; }

        public abstract Screen AnalyticsScreen { get; }

        /// <summary>
        /// True if the global, content and navigation are all visible for this VM.
        /// </summary>
        public abstract bool IsGlobalVisible { get; }

        /// <summary>
        /// True if the navigation will be visible for this VM.
        /// </summary>
        public abstract bool IsNavigationVisible { get; }

        /// <summary>
        /// True if the content will be visible for this VM.
        /// </summary>
        public abstract bool IsContentVisible { get; }

        /// <summary>
        /// True if the secondary content will be visible for this VM.
        /// </summary>
        public abstract bool IsSecondaryContentVisible { get; }

        /// <summary>
        /// When overriden in derived classes, this method will call the appropriate method to load an item after a user selects a nav item.
        /// </summary>
        protected abstract void LoadSelectedNavItem();

        /// <summary>
        /// Asynchronously loads the content, header text, and actions for the current selected nav item.
        /// </summary>
        public virtual async Task LoadAsync()
        {
        }

        /// <summary>
        /// The view for the navigation area.
        /// </summary>
        public virtual Page NavView { get; protected set; }

        /// <summary>
        /// The view for the content area.
        /// </summary>
        public virtual Page ContentView { get; protected set; }

        /// <summary>
        /// Writes the field instead of the SelectedNavItem setter, so LoadSelectedNavItem is not
        /// called and the old item's IsSelected flag is left as it was. The collections are then
        /// emptied in the order secondary, content, navigation.
        /// </summary>
        public void ClearVM()
        {
            this.selectedNavItem = null;
            this.OnPropertyChanged(nameof(SelectedNavItem));
            this.ClearSecondaryContentItems();
            this.ClearContentItems();
            this.ClearNavItems();
        }
        #endregion

        #region Properties used for displaying busy on top of a VM

        public event EventHandler BusyStart;

        /// <summary>
        /// Raised only from the IsBusy setter when it is set to true.
        /// </summary>
        protected void OnBusyStart()
        {
            if (this.BusyStart != null) this.BusyStart(this, EventArgs.Empty);
        }

        public event EventHandler BusyEnd;

        /// <summary>
        /// Raised only from the IsBusy setter when it is set to false.
        /// </summary>
        protected void OnBusyEnd()
        {
            if (this.BusyEnd != null) this.BusyEnd(this, EventArgs.Empty);
        }

        string busyText;
        public string BusyText
        {
            get { return this.busyText; }
            set
            {
                this.busyText = value;
                this.OnPropertyChanged(nameof(BusyText));
            }
        }

        bool isBusy;
        /// <summary>
        /// There is no equality check, so setting true twice raises BusyStart twice; listeners that
        /// count starts and ends must expect this.
        /// </summary>
        public bool IsBusy
        {
            get { return this.isBusy; }
            set
            {
                this.isBusy = value;
                this.OnPropertyChanged(nameof(IsBusy));

                if (this.isBusy)
                {
                    this.OnBusyStart();
                }
                else
                {
                    this.OnBusyEnd();
                }
            }
        }
        #endregion

        #region Props for popups in the VM
        bool isPopupOverlayVisible;
        /// <summary>
        /// Plain notifying property; showing the overlay and choosing PopupContent are separate
        /// assignments made by the caller.
        /// </summary>
        public bool IsPopupOverlayVisible
        {
            get { return this.isPopupOverlayVisible; }
            set
            {
                this.isPopupOverlayVisible = value;
                this.OnPropertyChanged(nameof(IsPopupOverlayVisible));
            }
        }

        object popupContent;
        public object PopupContent
        {
            get { return this.popupContent; }
            set
            {
                this.popupContent = value;
                this.OnPropertyChanged(nameof(PopupContent));
            }
        }

        #endregion

        #region close command
        public event EventHandler CloseRequested;

        /// <summary>
        /// Virtual, so a derived class can run its own shutdown before or instead of raising the
        /// event.
        /// </summary>
        protected virtual void OnCloseRequested()
        {
            if (this.CloseRequested != null)
            {
                this.CloseRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Public entry point for asking the host to close this view model; it goes through the
        /// virtual OnCloseRequested, so overrides still apply.
        /// </summary>
        public void RaiseCloseRequested()
        {
            this.OnCloseRequested();
        }

        /// <summary>
        /// Set to a CloseWorkFlowCommand in the constructor; derived classes may replace it through
        /// the protected setter.
        /// </summary>
        public UmtCommand CloseCommand { get; protected set; }

        #endregion

        #region Navigation Header
        /// <summary>
        /// Content to be displayed in the header of the navigation tree view.
        /// </summary>
        object navHeaderContent;
        public virtual object NavHeaderContent
        {
            get { return this.navHeaderContent; }
            protected set
            {
                this.navHeaderContent = value;
                this.OnPropertyChanged(nameof(NavHeaderContent));
            }
        }

        /// <summary>
        /// Stays null until a derived class assigns it, and NavigationActions returns it unchanged,
        /// so bindings may receive null.
        /// </summary>
        protected List<ActionItem> navActions;
        /// <summary>
        /// Actions to be displayed in the navigation toolbar.
        /// </summary>
        public virtual List<ActionItem> NavigationActions
        {
            get { return this.navActions; }
        }
        #endregion

        #region Nav Items
        /// <summary>
        /// All the items you want to be able to navigate (items with children). Typically generated after calling LoadAsync().
        /// </summary>
        public virtual ObservableCollection<DisplayItem> NavigationItems { get; }

        /// <summary>
        /// Clears all items from the NavigationItems collection.
        /// </summary>
        public void ClearNavItems()
        {
            // Clear already raises CollectionChanged; the extra PropertyChanged also refreshes
            // bindings on the property itself.
            this.NavigationItems.Clear();
            this.OnPropertyChanged(nameof(NavigationItems));
        }

        /// <summary>
        /// Adds a DisplayItem to the NavigationItems.
        /// </summary>
        public void AddNavItem(DisplayItem item)
        {
            // A null item is skipped, but the notification is still raised.
            if (item != null)
            {
                this.NavigationItems.Add(item);
            }

            this.OnPropertyChanged(nameof(NavigationItems));
        }

        /// <summary>
        /// Adds a collection of DisplayItem to the NavigationItems.
        /// </summary>
        public void AddNavItems(IEnumerable<DisplayItem> items)
        {
            // A null sequence adds nothing. Otherwise each element, including any null element, is
            // added one at a time, so one CollectionChanged fires per item.
            if (items != null)
            {
                foreach (DisplayItem i in items)
                {
                    this.NavigationItems.Add(i);
                }
            }

            this.OnPropertyChanged(nameof(NavigationItems));
        }

        DisplayItem selectedNavItem;
        /// <summary>
        /// Currently selected nav item.
        /// </summary>
        public virtual DisplayItem SelectedNavItem
        {
            get { return this.selectedNavItem; }
            set
            {
                // Acts only on a real change. It clears IsSelected on the previous item but never
                // sets it on the new one. Then it notifies and calls LoadSelectedNavItem, which
                // also runs when the new value is null.
                if (value != this.selectedNavItem)
                {
                    if (this.selectedNavItem != null)
                    {
                        this.selectedNavItem.IsSelected = false;
                    }
                    this.selectedNavItem = value;
                    this.OnPropertyChanged(nameof(SelectedNavItem));
                    this.LoadSelectedNavItem();
                }
            }
        }

        /// <summary>
        /// Empties content before secondary content. Nothing in this class calls it; it is a hook
        /// for derived classes.
        /// </summary>
        protected virtual void UnLoadContent()
        {
            this.ClearContentItems();
            this.ClearSecondaryContentItems();
        }
        #endregion

        #region Content

        /// <summary>
        /// All loaded content items.
        /// </summary>
        public ObservableCollection<IDisplayItem> ContentItems { get; }

        /// <summary>
        /// Would be null only if ContentItems were null, and the constructor prevents that. An
        /// override may compute something else.
        /// </summary>
        public virtual int? ContentItemCount
        {
            get
            {
                return this.ContentItems?.Count;
            }
        }

        /// <summary>
        /// Clears all items from the ContentItems.
        /// </summary>
        public void ClearContentItems()
        {
            // The count and label are raised together with the collection, because both are
            // derived from it and raise no change notice themselves.
            this.ContentItems.Clear();
            this.OnPropertyChanged(nameof(ContentItems));
            this.OnPropertyChanged(nameof(ContentItemCount));
            this.OnPropertyChanged(nameof(ContentItemCountLabelText));
        }

        /// <summary>
        /// Add a IDisplayItem to the ContentItems
        /// </summary>
        public virtual void AddContentItem(IDisplayItem item)
        {
            // A null item is ignored, but all three notifications are still raised.
            if (item != null)
            {
                this.ContentItems.Add(item);
            }

            this.OnPropertyChanged(nameof(ContentItems));
            this.OnPropertyChanged(nameof(ContentItemCount));
            this.OnPropertyChanged(nameof(ContentItemCountLabelText));
        }

        /// <summary>
        /// Add a collection of IDisplayItem to the ContentItems
        /// </summary>
        public virtual void AddContentItems(IEnumerable<DisplayItem> items)
        {
            if (items != null)
            {
                foreach (DisplayItem i in items)
                {
                    this.ContentItems.Add(i);
                }
            }

            this.OnPropertyChanged(nameof(ContentItems));
            this.OnPropertyChanged(nameof(ContentItemCount));
            this.OnPropertyChanged(nameof(ContentItemCountLabelText));
        }

        /// <summary>
        /// Plain auto property with no change notification, so bindings do not see updates to it.
        /// </summary>
        public DisplayItem SelectedContentItem { get; protected set; }

        /// <summary>
        /// Header text displayed above the content area.
        /// </summary>
        string contentHeaderText;
        public virtual string ContentHeaderText
        {
            get { return this.contentHeaderText; }
            protected set
            {
                this.contentHeaderText = value;
                this.OnPropertyChanged(nameof(ContentHeaderText));
            }
        }

        protected List<ActionItem> contentActions;
        public virtual List<ActionItem> ContentActions
        {
            get { return this.contentActions; }
        }
        #endregion

        #region Secondary Content

        public virtual Page SecondaryContentView { get; protected set; }

        string secondaryContentHeaderText;
        public virtual string SecondaryContentHeaderText
        {
            get { return this.secondaryContentHeaderText; }
            protected set
            {
                this.secondaryContentHeaderText = value;
                this.OnPropertyChanged(nameof(SecondaryContentHeaderText));
            }
        }

        /// <summary>
        /// All loaded secondary content items.
        /// </summary>
        public ObservableCollection<DisplayItem> SecondaryContentItems { get; private set; }

        DisplayItem selectedSecondaryContentItem;
        /// <summary>
        /// The secondary content item currently selected.
        /// </summary>
        public DisplayItem SelectedSecondaryContentItem
        {
            get { return this.selectedSecondaryContentItem; }
            // There is no equality check, so assigning the current item again clears its
            // IsSelected. Marking the new item selected is left to OnSecondaryContentItemSelected.
            protected set
            {
                if (this.selectedSecondaryContentItem != null)
                {
                    this.selectedSecondaryContentItem.IsSelected = false;
                }

                this.selectedSecondaryContentItem = value;
                this.OnPropertyChanged(nameof(SelectedSecondaryContentItem));
            }
        }

        /// <summary>
        /// Derived classes call this after assigning SelectedSecondaryContentItem; it throws if the
        /// field is still null.
        /// </summary>
        protected virtual void OnSecondaryContentItemSelected()
        {
            this.selectedSecondaryContentItem.IsSelected = true;
        }

        public virtual int? SecondaryContentItemCount
        {
            get
            {
                // Reads whichever collection instance is current, since AddSecondaryContentItems
                // may have replaced it.
                return this.SecondaryContentItems?.Count;
            }
        }

        /// <summary>
        /// Clears all items from the SecondaryContentItems collection.
        /// </summary>
        public void ClearSecondaryContentItems()
        {
            this.SecondaryContentItems.Clear();
            this.OnPropertyChanged(nameof(SecondaryContentItems));
            this.OnPropertyChanged(nameof(SecondaryContentItemCount));
            this.OnPropertyChanged(nameof(SecondaryContentItemCountLabelText));
        }

        /// <summary>
        /// Adds a DisplayItem to the SecondaryContentItems.
        /// </summary>
        public void AddSecondaryContentItem(DisplayItem item)
        {
            if (item != null)
            {
                this.SecondaryContentItems.Add(item);
            }

            this.OnPropertyChanged(nameof(SecondaryContentItems));
            this.OnPropertyChanged(nameof(SecondaryContentItemCount));
            this.OnPropertyChanged(nameof(SecondaryContentItemCountLabelText));
        }

        /// <summary>
        /// Unlike the other add methods, this one replaces the collection instead of adding to it.
        /// Handlers attached to the old collection's CollectionChanged stay on the old instance.
        /// Bindings pick up the new one through the PropertyChanged raised below.
        /// </summary>
        public void AddSecondaryContentItems(IEnumerable<DisplayItem> items, bool append = true)
        {
            if (items != null)
            {
                // With append = true, existing [A, B] plus items [C] gives a new collection [A, B,
                // C]. With false, the result is just [C] and the old items are dropped.
                if (append == true)
                {
                    List<DisplayItem> list = SecondaryContentItems.ToList().Concat(items).ToList();
                    this.SecondaryContentItems = new ObservableCollection<DisplayItem>(list);
                } else
                {
                    this.SecondaryContentItems = new ObservableCollection<DisplayItem>(items);
                }
            }

            // Raised even when items is null and nothing was replaced.
            this.OnPropertyChanged(nameof(SecondaryContentItems));
            this.OnPropertyChanged(nameof(SecondaryContentItemCount));
            this.OnPropertyChanged(nameof(SecondaryContentItemCountLabelText));
        }

        protected List<ActionItem> secondaryContentActions;
        public virtual List<ActionItem> SecondaryContentActions
        {
            get { return this.secondaryContentActions; }
        }
        #endregion

        /// <summary>
        /// Implemented by derived classes; the content add and clear methods raise change notices
        /// for it.
        /// </summary>
        public abstract string ContentItemCountLabelText { get; }
        public abstract string SecondaryContentItemCountLabelText { get; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Without an argument, the name of the calling property is filled in automatically, so
        /// setters such as IsLocked need no name. Other callers pass nameof explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string propertyname = "")
        {
            // Make a temporary copy of the event to avoid a race
            // condition if the last subscriber unsubscribes
            // after the null check
            PropertyChangedEventHandler e1 = this.PropertyChanged;
            if (e1 != null)
            {
                e1(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        /// <summary>
        /// Empties the view model through ClearVM and drops ContentView. NavView and
        /// SecondaryContentView are left as they are; derived classes can override to release more.
        /// </summary>
        public virtual void Dispose()
        {
            ClearVM();

            if (ContentView != null)
            {
                ContentView = null;
            }
        }
    }
}
