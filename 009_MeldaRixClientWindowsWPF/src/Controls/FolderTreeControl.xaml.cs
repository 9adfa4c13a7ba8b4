/*
 * Wraps each folder view model from the bound ItemsSource in a FolderTreeViewItem and publishes
 * the wrapped list as VisibleItems, which only the ItemsSource change callback sets.
 * Double-clicking an item toggles its expansion when the item reports the pointer over it and its
 * header can expand. ErrorColumnWidth is a separate width setting that defaults to 120.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NullGuard;
using MeldaRix.Client.Windows.WPF.ViewModels;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using System.Windows.Threading;

namespace MeldaRix.Client.Windows.WPF.Controls
{
    /// <summary>
    /// Interaction logic for FolderTreeControl.xaml
    /// </summary>
    public partial class FolderTreeControl : UserControl
    {
        public FolderTreeControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Acts only when the sender is a FolderTreeViewItem, and marks the event handled whenever
        /// the pointer check passes, even if the header is null or cannot expand.
        /// </summary>
        private void FolderList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is FolderTreeViewItem)
            {
                var treeItem = (FolderTreeViewItem) sender;

                if (treeItem.CorrectIsMouseOver)
                {
                    if (treeItem.Header != null && treeItem.Header.CanExpand)
                    {
                        treeItem.IsExpandedOverride = !treeItem.IsExpandedOverride;
                    }
                    e.Handled = true;
                }
            }
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof (object), typeof (FolderTreeControl), new PropertyMetadata(default(object), ItemsSource_Changed));

        /// <summary>
        /// Each change builds a fresh list of new wrappers, so a source of three view models gives
        /// three new items; Cast throws if an element is not a FolderTreeViewModel.
        /// </summary>
        private static void ItemsSource_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (FolderTreeControl) d;

            var enumerable = self.ItemsSource as IEnumerable;

            if (enumerable != null)
            {
                self.VisibleItems = enumerable.Cast<FolderTreeViewModel>().Select(i =>
                {
                    return new FolderTreeViewItem(i);
                }).ToList();
                return;
            }

            // Reached for a null or non-enumerable source, which clears the visible list.
            self.VisibleItems = null;
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Outside code can only read this value, because its setter is private.
        /// </summary>
        public static readonly DependencyProperty VisibleItemsProperty = DependencyProperty.Register(
            "VisibleItems", typeof (object), typeof (FolderTreeControl), new PropertyMetadata(default(PropertyChangedCallback)));

        public object VisibleItems
        {
            get { return GetValue(VisibleItemsProperty); }
            private set { SetValue(VisibleItemsProperty, value); }
        }

        public static readonly DependencyProperty ErrorColumnWidthProperty = DependencyProperty.Register(
            "ErrorColumnWidth", typeof (double), typeof (FolderTreeControl), new PropertyMetadata(120d));

        public double ErrorColumnWidth
        {
            get { return (double) GetValue(ErrorColumnWidthProperty); }
            set { SetValue(ErrorColumnWidthProperty, value); }
        }
    }
}
