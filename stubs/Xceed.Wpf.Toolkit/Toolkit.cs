// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): ChildWindow and BusyIndicator as plain controls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ChildWindow : ContentControl
    {
        public ChildWindow()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Setting this only stores the value here, whereas the toolkit's ChildWindow closes itself
        /// when it is set.
        /// </summary>
        public bool? DialogResult { get; set; }

        public event EventHandler Closed;

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        public void Close()
        {
            Visibility = Visibility.Collapsed;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }
}
