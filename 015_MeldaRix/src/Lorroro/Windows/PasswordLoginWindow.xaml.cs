/*
 * Sign-in window. The constructor loads the XAML, gets the logger, and runs Init, which creates
 * the PasswordAuthenticationViewModel used as DataContext, prefills subdomain and user name from
 * local config and checks proxy settings; it then subscribes to the app's LoginFinished. Password
 * and environment changes are pushed into the view model. A successful LoginFinished closes the
 * window, and closing unsubscribes, resets the view model and shuts the application down unless
 * authentication succeeded. ShowDialog and RemoveDialog lay modal dialogs over LayoutRoot.
 */
using System;

using System.Collections.Generic;

using System.Diagnostics.CodeAnalysis;

using System.Linq;


using System.Windows;

using System.Windows.Controls;

using Serilog.Events;

using MeldaRix.Client;


using MeldaRix.Client.Core;

using MeldaRix.Client.Core.Services.Analytics;



using MeldaRix.Client.Services;

using MeldaRix.Client.ViewModels;

using MeldaRix.Client.Windows.Umt.Core;

using MeldaRix.Client.Windows.Umt.Core.Extensions;


using MeldaRix.Client.Windows.Umt.Core.Services;

using MeldaRix.Client.Windows.Umt.Core.Services.Logging;

using MeldaRix.Client.Windows.WPF;

using MeldaRix.Client.Windows.WPF.Dialogs;

using MeldaRix.Client.Windows.WPF.Windows;


using MeldaRix.Lorroro.ViewModels;

using ClientServiceLocator = MeldaRix.Client.ViewModels.ServiceLocator;

namespace MeldaRix.Lorroro.Windows
{
	/// <summary>
	///     Interaction logic for PasswordLoginWindow.xaml
	/// </summary>
public partial class PasswordLoginWindow : BaseWindow, IPrimaryWindow
{
/// <summary>
/// Resolved from the service locator on every access; the cast throws if the registered WindowsApp
/// is not a UmtApp.
/// </summary>
private UmtApp CurrentApp => (UmtApp)ClientServiceLocator.Current.GetInstance<WindowsApp>();

[NotNull]
protected readonly IUmtLoggingProvider logger;

/// <summary>
/// Written only by the LoginFinished handler and read on closing to decide whether to shut down.
/// </summary>
private bool authSuccessful;

protected override AnalyticsPage Page => AnalyticsPage.Login;

protected PasswordAuthenticationViewModel ViewModel
{
get => DataContext as PasswordAuthenticationViewModel;
set => DataContext = value;
}

public PasswordLoginWindow()
{
InitializeComponent();
logger = ClientServiceLocator.Current.GetInstance<IUmtLoggingProvider>();

// Init touches named controls, so it runs after InitializeComponent; the handlers below rely on
// the ViewModel it sets.
Init();

CurrentApp.LoginFinished += CurrentApp_LoginFinished;

Closing += LoginWindow_Closing;
Loaded += LoginWindow_Loaded;
}

private void Init()
{
CurrentApp.AppService.LoggingService.Trace("[PasswordLoginWindow->Init]:  Entered");

authSuccessful = false;

CurrentApp.AppService.ReportingService.StopAndSendTiming(EventTiming.GetLaunchTiming());
CurrentApp.AppService.ReportingService.SendEvent(EventAction.GetLaunchFinishEvent());

ViewModel = new PasswordAuthenticationViewModel(CurrentApp.AppService, CurrentApp);

PasswordBox.PasswordChanged += PasswordBox_PasswordChanged;

// The handler is attached after SelectedIndex is set, so that initial selection does not reach it.
if (ViewModel.CanSelectEnvironment)
{
EnvironmentOptions.ItemsSource = SFEnvironment.Environments;
EnvironmentOptions.SelectedIndex = 0;
EnvironmentOptions.SelectionChanged += EnvironmentOptions_SelectionChanged;
EnvironmentOptions.Visibility = Visibility.Visible;
}
else
{
ViewModel.SelectedEnvironment = SFEnvironment.CurrentEnvironment;
}

ControlPlaneTextBlock.Text = ViewModel.SelectedEnvironment.GetAppControlPlaneDisplayText();

// Failure to read the saved subdomain or user name is ignored and the fields keep the view model's
// values.
try
{
ViewModel.Subdomain = LocalConfig.LoadMeldaRixSubdomain();
ViewModel.Username  = LocalConfig.LoadMeldaRixUserName();
}

catch
{
}

CurrentApp.AppService.LoggingService.Trace("[PasswordLoginWindow->Init]:  About to Check Proxy Required");

try
{
CurrentApp.AppService.LoggingService.Trace($"[{nameof(PasswordLoginWindow)}->{nameof(Init)}]:  {nameof(UmtConnectionService.RequireProxyAuth)} = {UmtConnectionService.RequireProxyAuth}.");

// The warning dialog is opened with Show, so Init continues without waiting for it.
if (UmtConnectionService.RequireProxyAuth && UmtConnectionService.ProxyServerHost == null)
{
const String msg = "Proxy Auth Required but Proxy Server Host is NULL";

CurrentApp.AppService.LoggingService.Warn($"[PasswordLoginWindow->Init]:  {msg}");

var errorDialog = new ErrorDialog(msg);
errorDialog.Show();
}
}

catch (Exception ex)
{
CurrentApp.AppService.LoggingService.Error(ex, $"[{nameof(PasswordLoginWindow)}]->{nameof(Init)}");

var errorDialog = new ErrorDialog(ex.Message)
{
HasOkButton     = true,
HasCloseButton  = false,
HasCancelButton = false
};

errorDialog.Show();
}
}

private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
{
// Setting Topmost on and straight off brings the window to the front without keeping it above
// other windows.
Activate();
Topmost = true;
Topmost = false;
}

private void LoginWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
{
CurrentApp.LoginFinished -= CurrentApp_LoginFinished;

ViewModel?.Reset();

// Closing before a successful login ends the whole application.
if (!authSuccessful)
{
logger.Report("User closed Login Window without successfully authenticating to MeldaRix.  Exiting application.", LogEventLevel.Information);

Application.Current.Shutdown();
}
}

private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
{
try
{
ViewModel.Password = PasswordBox.Password;
}

catch (Exception ex)
{
CurrentApp.AppService.ReportingService.HandledException(ex, false, null);
}
}

private void EnvironmentOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
{
// Falls back to the first environment when the selection is null or not an SFEnvironment.
var selectedEnvironment = EnvironmentOptions.SelectedItem as SFEnvironment ?? SFEnvironment.Environments.First();
ViewModel.SelectedEnvironment = selectedEnvironment;

ControlPlaneTextBlock.Text = ViewModel.SelectedEnvironment.GetAppControlPlaneDisplayText();
}

private void CurrentApp_LoginFinished(object sender, LoginFinishedEventArgs e)
{
authSuccessful = e.Success;

// On a failed login the window stays open.
if (authSuccessful)
{
Close();
}
}

public void ShowDialog(ModalDialog dialog)
{
// While a dialog is shown, Enter no longer triggers the login button; RemoveDialog restores it.
LoginButton.IsDefault  = false;
dialog.DialogWidth     = 330;

// Spanning 100 rows and columns makes the dialog cover the whole grid.
Grid.SetRowSpan(dialog, 100);
Grid.SetColumnSpan(dialog, 100);

// Removing before adding keeps a single copy and places it last, so it is drawn above the other
// children.
LayoutRoot.Children.Remove(dialog);
LayoutRoot.Children.Add(dialog);
}

public void RemoveDialog(ModalDialog dialog)
{
dialog.ClearValue(Grid.RowSpanProperty);
dialog.ClearValue(Grid.ColumnSpanProperty);

LayoutRoot.Children.Remove(dialog);

LoginButton.IsDefault = true;
}
}
}
