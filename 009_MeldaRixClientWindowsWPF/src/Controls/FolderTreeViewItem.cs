/*
 * Shows a folder tree view model as a WPF tree item: the view model becomes the Header, and a
 * child item is built for each of its children and kept in step through the model's
 * CollectionChanged events. Expansion and selection flow both ways: IsExpandedOverride pushes
 * expansion into both the control and the model, while model PropertyChanged notifications are
 * sent to the UI thread and applied back to the item. A warning adorner, built once per item, is
 * put on the adorner layer only while a permission-denied folder that is not the current location
 * is hovered and selected. Hover tracking depends on the template part "Bd" that OnApplyTemplate
 * looks up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.AppModel;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.WPF.Resources;
using MeldaRix.Client.Windows.WPF.ViewModels;

using GalaSoft.MvvmLight.Threading;
using NullGuardEx;

namespace MeldaRix.Client.Windows.WPF.Controls
{
    public class FolderTreeViewItem : TreeListViewItem
    {
        #region Directives
        #region Using Directives (Alphabetical Order)

        #endregion
        #region Using Directives (Override Default)

        #endregion
        #endregion

        #region Declarations

        #region Constants (Alphabetical Order)

        #endregion

        #region Enumerations (Alphabetical Order)

        #endregion

        #region Fields
        #region Fields (Alphabetical Order)
        /// <summary>
        /// Shared by every item and looked up lazily by the first constructor that finds them null;
        /// if a resource is not a Brush the cast yields null and the next item tries the lookup
        /// again.
        /// </summary>
        private static Brush greenHoverBrush;
        private static Brush orangeHoverBrush;
        /// <summary>
        /// Created once per item and reused; UpdateErrorAdornerState removes it before any add, so
        /// the layer never holds this instance twice.
        /// </summary>
        private readonly Adorner errorAdorner;
        #endregion
        #region Fields (ReSharper) (Alphabetical Order)

        #endregion
        #region Fields (Static) (Alphabetical Order)
        #endregion
        #region Fields (Static ReadOnly) (Alphabetical Order)

        #endregion
        #endregion

        #region Events and Callbacks

        #endregion

        #endregion

        #region Construction

        [SuppressMessage("Microsoft.Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "[NullGuardEx] viewModel is null.")]
        public FolderTreeViewItem([CheckNull] FolderTreeViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel", "[NullGuardEx] viewModel is null.");

            if (greenHoverBrush == null)
                greenHoverBrush = FindResource("ListViewItemSelectedBrush") as Brush;

            if (orangeHoverBrush == null)
                orangeHoverBrush = FindResource("ListViewItemWarningSelectedBrush") as Brush;

            // Must run before the expansion and adorner steps below, because
            // IsExpandedOverrideChanged writes to Header and CreateErrorAdorner reads Header.Mode
            // and Header.Data.
            Header = viewModel;

            if (viewModel.IsExpanded)
            {
                // The change callback sets the control's IsExpanded and writes true back to the
                // model.
                IsExpandedOverride = true;
            }

            // With no RootNode the comparison is null against the view model, so the item starts
            // unselected.
            if (viewModel.RootNode?.SelectedFolder == viewModel)
            {
                IsSelected = true;
            }

            var af = viewModel.Data?.Folder as AppFolder;
            // Only an AppFolder whose CanLoad is false is dimmed to 0.6; a null Data, a null
            // folder or any other folder type stays fully opaque.
            Opacity = af == null || af.CanLoad ? 1.0 : 0.6;
            errorAdorner = CreateErrorAdorner();
            viewModel.Children.CollectionChanged += ChildNodes_CollectionChanged;
            // Children is assigned before the initial fill and before any model change can reach
            // ChildNodes_CollectionChanged, which writes to it.
            ItemsSource = Children = new ObservableCollection<FolderTreeViewItem>();

            Selected += FolderTreeViewItem_Selected;
            Unselected += FolderTreeViewItem_Unselected;

            // Each child's constructor builds its own children in turn, so the whole model subtree
            // is turned into items at once.
            Children.AddRange(viewModel.Children.Select(i => new FolderTreeViewItem(i)));
        }
        #endregion

        #region Public Properties

        #region MainProperties (Alphabetical Order)

        /// <summary>
        /// Hides the base Header with a typed view; the setter moves the PropertyChanged
        /// subscription from the old view model to the new one, so value must not be null.
        /// </summary>
        public FolderTreeViewModel Header
        {
            get { return base.Header as FolderTreeViewModel; }
            set
            {
                var fvm = base.Header as FolderTreeViewModel;
                if (fvm != null)
                    fvm.PropertyChanged -= HeaderOnPropertyChanged;
                base.Header = value;
                value.PropertyChanged += HeaderOnPropertyChanged;
            }
        }

        /// <summary>
        /// Orange for folders with denied permission, green otherwise; read on each access, so it
        /// follows the current Header state.
        /// </summary>
        public Brush HoverBrush
        {
            get
            {
                if(!Header.IsPermissionDeniedToFolder)
                    return greenHoverBrush;
                                             
                return orangeHoverBrush;
            }
        }

        #region IsExpanded

        public static readonly DependencyProperty IsExpandedOverrideProperty =
            DependencyProperty.Register("IsExpandedOverride", typeof(Boolean),
            typeof(FolderTreeViewItem), new PropertyMetadata(false, IsExpandedOverrideChanged));

        /// <summary>
        /// Get or sets if the FolderTreeViewItem is expanded.
        /// </summary>
        public Boolean IsExpandedOverride
        {
            get { return (Boolean)GetValue(IsExpandedOverrideProperty); }
            set { SetValue(IsExpandedOverrideProperty, value); }
        }

        /// <summary>
        /// The banner text is chosen once, here: in CheckWriteAccess mode it depends on whether the
        /// folder is Favorites, in any other or missing mode the generic no-permission text is
        /// used. Later changes to Mode do not update it.
        /// </summary>
        AdornerContentPresenter CreateErrorAdorner()
        {
            var border = new Border
            {
                Background = (Brush)FindResource("ListViewItemWarningSelectedBrush"),
                BorderThickness = new Thickness(0, 1, 0, 1),
                BorderBrush = new SolidColorBrush(
                    (Color) ColorConverter.ConvertFromString("#f9a72a")),
                VerticalAlignment = VerticalAlignment.Top,
                Padding = new Thickness(12, 9, 12, 9)
            };

            // Binding the width to the item's ActualWidth makes the banner follow the row's width
            // as the item resizes.
            border.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = this });

            var textblock = new TextBlock { TextWrapping = TextWrapping.Wrap };

            if (Header.Mode.HasValue && Header.Mode.Value == SelectFolderMode.CheckWriteAccess)
            {
                textblock.Text = Header.Data.Folder.IsFavorites()
                    ? AppResources.TreeView_Favorites_Upload
                    : AppResources.TreeView_NoPermission_Upload;
            }
            else
            {
                textblock.Text = AppResources.TreeView_NoPermission;
            }

            textblock.FontSize = 12;
            textblock.Foreground = FindResource("ErrorBoxTextBrush") as Brush;
            textblock.VerticalAlignment = VerticalAlignment.Center;
            border.Child = textblock;

            return new AdornerContentPresenter(this, border) { TopOffset = 32, FullSize = false };
        }

        #endregion

        #endregion

        #region OptionalProperties (Alphabetical Order)

        #endregion

        #endregion

        #region Other Public

        /// <summary>
        /// If the template has no Border named "Bd", CorrectIsMouseOver never changes and the
        /// adorner only reacts to selection changes.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var border = GetTemplateChild("Bd") as Border;
            if (border != null)
            {
                border.MouseEnter += FolderTreeViewItem_MouseEnter;
                border.MouseLeave += FolderTreeViewItem_MouseLeave;
            }
        }

        #endregion

        #region EventMethods

        /// <summary>
        /// Tracks the pointer over this item's own border; WPF's IsMouseOver is also true while the
        /// pointer is over nested child items.
        /// </summary>
        void FolderTreeViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            CorrectIsMouseOver = true;
            UpdateErrorAdornerState();
        }

        void FolderTreeViewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            CorrectIsMouseOver = false;
            UpdateErrorAdornerState();
        }

        /// <summary>
        /// Does nothing when the item has no adorner layer. The adorner is removed when access is
        /// allowed or the folder is the current location. It is added only when the item is hovered
        /// and selected. Example: a denied, selected folder shows the banner on MouseEnter and
        /// loses it on MouseLeave.
        /// </summary>
        void UpdateErrorAdornerState()
        {
            var layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null)
            {
                if (!Header.IsPermissionDeniedToFolder || Header.IsCurrentLocation)
                {
                    layer.Remove(errorAdorner);
                    return;
                }

                if (IsMouseOver && IsSelected)
                {
                    layer.Remove(errorAdorner);
                    layer.Add(errorAdorner);
                    return;
                }

                layer.Remove(errorAdorner);
            }
        }

        /// <summary>
        /// Selected is a routed event that bubbles to ancestor items, so the IsSelected check lets
        /// only the item actually selected write RootNode.SelectedFolder.
        /// </summary>
        void FolderTreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            if (IsSelected && Header.RootNode != null)
                Header.RootNode.SelectedFolder = Header;
            UpdateErrorAdornerState();
        }

        void FolderTreeViewItem_Unselected(object sender, RoutedEventArgs e)
        {
            UpdateErrorAdornerState();
        }

        /// <summary>
        /// Keeps Children in step with the model's child list. A Replace or Move carries both
        /// NewItems and OldItems, so the matching old items are removed first and then the new
        /// items are inserted; removing afterwards would also drop a new item for the same folder.
        /// </summary>
        void ChildNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no item lists, so the children are cleared without rebuilding; the
            // model's remaining contents are not re-read here.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                Children.Clear();
                return;
            }
            if (e.OldItems != null)
            {
                // Items are matched to removed view models by comparing Data.Folder with ==, not
                // by view model identity.
                var oldItems = Children.Where(i => e.OldItems.OfType<FolderTreeViewModel>().Any(j => j.Data.Folder == i.Header.Data.Folder)).ToList();
                Children.RemoveRange(oldItems);
            }

            if (e.NewItems != null)
            {
                var newItems = e.NewItems.OfType<FolderTreeViewModel>().ToArray();
                // Relies on NewStartingIndex being a valid position; two new items at index 3 land
                // at 3 and 4.
                int insertAt = e.NewStartingIndex;
                foreach (var newViewModel in newItems)
                {
                    // Create-folder placeholders get their own item type; all other view models
                    // get a normal folder item.
                    if (newViewModel is CreateFolderTreeViewModel)
                        Children.Insert(insertAt, new CreateFolderTreeViewItem(newViewModel as CreateFolderTreeViewModel));
                    else
                        Children.Insert(insertAt, new FolderTreeViewItem(newViewModel));
                    ++insertAt;
                }
            }
        }
        #endregion

        #region PublicSubClasses (Alphabetical Order)

        #endregion

        #region Private

        /// <summary>
        /// Also the ItemsSource, so changes here appear directly in the tree.
        /// </summary>
        ObservableCollection<FolderTreeViewItem> Children { get; set; }

        #region Methods

        #region Methods (Alphabetical Order)

        /// <summary>
        /// A model handler that raises IsExpanded back causes HeaderOnPropertyChanged to set the
        /// same value, and WPF skips the callback for an unchanged value, so the loop ends.
        /// </summary>
        static void IsExpandedOverrideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = (FolderTreeViewItem)d;
            obj.IsExpanded = obj.IsExpandedOverride;
            obj.Header.IsExpanded = obj.IsExpandedOverride;
        }

        #endregion

        #region Methods (Event Handlers) (Alphabetical Order)

        #endregion

        #region Methods (Helpers) (Alphabetical Order)

        #endregion

        #region Methods (Static) (Alphabetical Order)

        #endregion

        #endregion

        #region Fields (ReSharper) (Alphabetical Order)
        #endregion

        #region Properties (Alphabetical Order)

        /// <summary>
        /// Registered as a normal dependency property with a private CLR setter, so styles and
        /// bindings can read it while only this class sets it.
        /// </summary>
        public static readonly DependencyProperty CorrectIsMouseOverProperty
            = DependencyProperty.Register("CorrectIsMouseOver", typeof(bool), typeof(FolderTreeViewItem), new PropertyMetadata(default(bool)));

        public bool CorrectIsMouseOver
        {
            get { return (bool)GetValue(CorrectIsMouseOverProperty); }
            private set { SetValue(CorrectIsMouseOverProperty, value); }
        }

        void HeaderOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Drops notifications from any view model other than the current Header.
            if (sender != Header)
                return;

            if (args.PropertyName == nameof(Header.IsExpanded))
            {
                // The model may change off the UI thread; CheckBeginInvokeOnUI runs the action at
                // once on the UI thread and queues it otherwise.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    IsExpandedOverride = Header.IsExpanded;
                    if (IsExpandedOverride)
                        this.BringIntoView();
                });
            }

            if (args.PropertyName == "SelectedFolder")
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // Setting IsSelected to true raises Selected, whose handler writes this same
                    // folder back to RootNode and refreshes the adorner.
                    IsSelected = Header.RootNode?.SelectedFolder == Header;
                    if (IsSelected)
                        this.BringIntoView();
                });
            }
        }
        #endregion
        #region Overrides (Alphabetical Order)

        #endregion
        #endregion
        #region Methods
        #region Methods (Alphabetical Order)
        #endregion
        #region Methods (Event Handlers) (Alphabetical Order)
        #endregion
        #region Methods (Helpers) (Alphabetical Order)
        #endregion
        #endregion
    }
}
