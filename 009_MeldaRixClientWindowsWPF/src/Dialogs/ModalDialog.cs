/*
 * Base dialog control with bindable title, width and button flags; its default style comes from
 * the generic theme dictionary named by the ThemeInfo attribute. Show either hands the dialog to
 * the current window or opens a window of its own, then reports an analytics view. Close undoes
 * whichever of the two Show did, and the template's OK, Cancel and Close buttons call Close.
 * Subclasses override Page to name their analytics view.
 */
using System.Windows;
using System.Windows.Controls;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.WPF.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace MeldaRix.Client.Windows.WPF.Dialogs
{
    /// <summary>
    /// A dialog shown over the primary window (or in a window of its own when there is none yet);
    /// its frame with title and buttons is the template in Themes/Generic.xaml.
    /// </summary>
    public class ModalDialog : UserControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(ModalDialog));
        /// <summary>
        /// The dialog is 400 wide by default, shows OK by default, and hides Cancel and Close by
        /// default.
        /// </summary>
        public static readonly DependencyProperty DialogWidthProperty = DependencyProperty.Register(nameof(DialogWidth), typeof(double), typeof(ModalDialog), new PropertyMetadata(400d));
        public static readonly DependencyProperty HasOkButtonProperty = DependencyProperty.Register(nameof(HasOkButton), typeof(bool), typeof(ModalDialog), new PropertyMetadata(true));
        public static readonly DependencyProperty HasCancelButtonProperty = DependencyProperty.Register(nameof(HasCancelButton), typeof(bool), typeof(ModalDialog));
        public static readonly DependencyProperty HasCloseButtonProperty = DependencyProperty.Register(nameof(HasCloseButton), typeof(bool), typeof(ModalDialog));

        /// <summary>
        /// Set only when Show opened a window of its own. Close uses it to choose between closing
        /// that window and removing the dialog from the current window.
        /// </summary>
        private Window host;

        static ModalDialog()
        {
            // Makes the control use the style keyed on ModalDialog, which the ThemeInfo attribute
            // places in the assembly's generic dictionary.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModalDialog), new FrameworkPropertyMetadata(typeof(ModalDialog)));
        }

        public ModalDialog(object viewModel)
        {
            // With a null view model, DataContext is left unset so it can be inherited.
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public double DialogWidth { get => (double)GetValue(DialogWidthProperty); set => SetValue(DialogWidthProperty, value); }
        public bool HasOkButton { get => (bool)GetValue(HasOkButtonProperty); set => SetValue(HasOkButtonProperty, value); }
        public bool HasCancelButton { get => (bool)GetValue(HasCancelButtonProperty); set => SetValue(HasCancelButtonProperty, value); }
        public bool HasCloseButton { get => (bool)GetValue(HasCloseButtonProperty); set => SetValue(HasCloseButtonProperty, value); }

        protected virtual AnalyticsPage Page => AnalyticsPage.None;

        public void Show()
        {
            if (WindowManager.CurrentWindow != null)
            {
                WindowManager.CurrentWindow.ShowDialog(this);
            }
            else
            {
                // The title is copied only when the window opens, so later Title changes do not
                // update the window caption.
                host = new Window { Content = this, Title = Title, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen };
                host.Show();
            }
            // The view is reported after the dialog is shown, and is skipped when no reporting
            // service is set.
            ServiceLocator.Current.GetInstance<IAppService>().ReportingService?.SendView(Page);
        }

        public void Close()
        {
            if (host != null)
            {
                host.Close();
                host = null;
            }
            else
            {
                // Without a window of its own, the dialog asks the current window to remove it;
                // this does nothing when there is no current window.
                WindowManager.CurrentWindow?.RemoveDialog(this);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Each part that is present in the template as a Button closes the dialog when
            // clicked; missing parts are skipped.
            foreach (var name in new[] { "OkButton", "CancelButton", "CloseButton" })
            {
                if (GetTemplateChild(name) is Button button)
                {
                    button.Click += (s, e) => Close();
                }
            }
        }
    }
}
