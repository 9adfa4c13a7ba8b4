/*
 * Bootstraps the WPF user management client and holds the process-wide state its views share. The
 * constructor sets TLS and builds the service container and UmtApp through InitApp.
 * Application_Startup then checks the screen size and whether another copy is running, wires two
 * BackgroundWorkers, loads local settings and shows the password login window. When UmtApp raises
 * LoginFinished, CurrentAppOnLoginFinished opens MainWindow, logs the API wrapper into the
 * session, checks tenant requirements, refreshes data through RefreshMeldaRixState (which loads
 * UmtConfig via InitConfig) and sends ConnectDomainStartMessage. ConnectDomain then builds
 * CurrentDomainState and chains adbgw (OUs and groups) into rulesLoadbgw (rules), which ends with
 * LoadingCompleteMessage and DomainLoadCompleted.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Reflection;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Win32;
using NullGuardEx;
using MeldaRix.Api.Client;
using MeldaRix.Client;
using MeldaRix.Client.Core;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Core.Messages;
using MeldaRix.Client.Windows.Umt.Core.Services;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.Windows.Umt.Enums;
using MeldaRix.Client.Windows.Umt.Exceptions;
using MeldaRix.Client.Windows.Umt.Messages;
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using MeldaRix.Client.Windows.Umt.Ui.Services;
using MeldaRix.Client.Windows.Umt.Ui.ViewModels;
using MeldaRix.Client.Windows.WPF;
using MeldaRix.Client.Windows.WPF.ViewModels;
using MeldaRix.Client.Windows.WPF.Helpers;
using MeldaRix.Client.Windows.WPF.Windows;
using MessageBox = System.Windows.MessageBox;
using ErrorEventArgs = MeldaRix.Client.Windows.Umt.Core.ErrorEventArgs;
using SettingsProvider = MeldaRix.Client.Windows.WPF.Services.SettingsProvider;
using UiGlobals = MeldaRix.Client.Windows.Umt.Ui.Globals;
using ExceptionEventArgs = MeldaRix.Client.Services.ExceptionEventArgs;
using Configuration = MeldaRix.Client.Windows.Umt.Core.Configuration;
using Utils = MeldaRix.Client.Windows.Umt.Core.Utils;
using Globals = MeldaRix.Client.Windows.Umt.Core.Globals;
using MeldaRix.Lorroro.Services;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Lorroro.Resources;
using MeldaRix.Lorroro.Controls;
using MeldaRix.Lorroro.Messages;
using MeldaRix.Lorroro.Windows;

namespace MeldaRix.Lorroro
{    
    public partial class App : IMobileAppEventNotifer
    {
        /// <summary>
        /// Created only on the first successful login; later logins reuse it, and closing it shuts
        /// the whole application down.
        /// </summary>
        internal static MainWindow MainWin;

        /// <summary>
        /// Non-null after the first InitApp call, which is how InitApp tells that it must reset the
        /// current locator before building a new one.
        /// </summary>
        private ViewModelLocator viewModelLocator;
        private static Services.GlobalMessageListener globalMessageListener;
        /// <summary>
        /// The UmtApp built in InitApp; it is also registered as WindowsApp and ILoginService, and
        /// its LoginFinished event drives everything after login.
        /// </summary>
        private UmtApp currentApp;
        /// <summary>
        /// Resolved at the end of InitApp, which the constructor calls, so it is set before
        /// Application_Startup and the static helpers below use it.
        /// </summary>
        private static IUmtLoggingProvider logger;
        /// <summary>
        /// Backing fields for the three diagnostic settings; the matching properties also persist
        /// each change through LocalConfig.
        /// </summary>
        private static bool enableProcessingDiagnosticLogging;
        private static bool enableDebugLevelLogging; 
        private static bool enableADDiagnostics;


        /// <summary>
        /// Set by InitConfig from the provider, or kept or created blank when the provider has
        /// none; each new DomainState receives it in ConnectDomain.
        /// </summary>
        internal static UmtConfig UmtConfig;
        private static bool connectDefaultDomainOnStartup;
        /// <summary>
        /// Replaced by each ConnectDomain and cleared by DisconnectCurrentDomain; both
        /// BackgroundWorkers read it, so it must be set before adbgw starts.
        /// </summary>
        internal static DomainState CurrentDomainState;
        /// <summary>
        /// Built by UpdateMeldaRixCreds from the logged-in user's subdomain and OAuth token.
        /// </summary>
        internal static MeldaRixCredentials Sfcreds;
        /// <summary>
        /// Both workers are created in Application_Startup, so ConnectDomain needs startup to have
        /// finished; adbgw's completion is what starts rulesLoadbgw.
        /// </summary>
        private static BackgroundWorker adbgw;
        private static BackgroundWorker rulesLoadbgw;
        /// <summary>
        /// Backing field for IsViewLocked, whose setter also refreshes command availability.
        /// </summary>
        private static bool viewLocked;
        private static DashboardViewCommand dashboardCommand;

        /// <summary>
        /// Serves as both the minimum screen size enforced at startup and the default window size
        /// LoadWindowSize returns when no registry key exists.
        /// </summary>
        internal static Size MinScreenSize = new Size(1024, 768);

        /// <summary>
        /// Runs before the Startup event, so everything InitApp registers, including the logger, is
        /// ready when Application_Startup runs.
        /// </summary>
        public App()
        {
            // Limits HttpWebRequest-based connections in the process to TLS 1.1 and 1.2; it is set
            // before InitApp creates any service.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Sync sessions need to finish up on their original threads to avoid contention issues.
            AppConfig.ContinueOnCapturedContext = true;
            // Set unconditionally here; the actual duplicate-process check happens later in
            // Application_Startup.
            SettingsProvider.IsFirstInstance = true;

            // Captures the dispatcher of the thread running the constructor, so MVVM Light's
            // DispatcherHelper can marshal work back to the UI thread.
            DispatcherHelper.Initialize();

            InitApp();
        }

        /// <summary>
        /// The checks that may refuse to run, screen size and a second process, come before any
        /// worker, command or window is created, and each refusal calls Shutdown and returns. Any
        /// exception escaping the steps, including a failed cast or registry read, is reported
        /// through ErrorHandler and also ends the application.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Listeners receive the StartupEventArgs before any logging or configuration
                // happens.
                ApplicationLaunching?.Invoke(this, e);

                logger.Report("MeldaRix User Management Tool - GUI.");
                logger.Report(string.Format("* v {0}",Assembly.GetExecutingAssembly().GetName().Version));
                logger.Report("Initializing ...");

                // Initialized with the tool name and version before any other Configuration member
                // is used in this method.
                Configuration.Initialize("umt-ui", UiGlobals.ToolVersion);

                // error/log handlers
                AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;
                

                // enforce minimum screen size
                Size screenSize = Utils.GetScreenSize();
                // An empty result is treated as exactly the minimum, 1024x768, so it passes the
                // check below.
                if (screenSize.IsEmpty)
                    screenSize = new Size(MinScreenSize.Width, MinScreenSize.Height);
                // Either dimension below the minimum fails; for example 1280x720 fails on height
                // even though the width is enough.
                if (screenSize.Height < MinScreenSize.Height || screenSize.Width < MinScreenSize.Width)
                {
                    // Formatted as width x height, for example "1280x720", and sent as the
                    // analytics event label.
                    var dims = $"{screenSize.Width}x{screenSize.Height}";
                    Analytics.ReportAnalyticsEvent(EventCategory.Misc, EventAction.Misc_ScreenSizeBelowMin, dims);
                    var msg = string.Format(AppResources.Message_ScreenSizeTooSmallError, MinScreenSize.Width, MinScreenSize.Height);
                    MessageBox.Show(msg,
                        AppResources.Title_ScreenSizeTooSmall, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    // Built only so the logger records a typed exception with the message; it is
                    // never thrown.
                    var err = new EnvironmentRequirementsException(msg);
                    logger.Report(err);
                    // Return right after Shutdown so none of the remaining setup runs.
                    Current.Shutdown();
                    return;
                }


                logger.Report("Looking for other UMT instances...");
                // Is another instance open?
                var processName = Process.GetCurrentProcess().ProcessName;
                // The count includes this process, so more than one means another process with the
                // same executable name is running; a copy started under a different file name is
                // not counted.
                if (Process.GetProcessesByName(processName).Length > 1)
                {
                    logger.Report("Found another UMT instance, bailing.");

                    MessageBox.Show(AppResources.Message_MultipleUMTs,
                        AppResources.Message_CannotStartUmt, MessageBoxButton.OK,
                        MessageBoxImage.Hand);

                    Current.Shutdown();
                    return;
                }


                // init AD data via BackgroundWorker (BGW)
                adbgw = new BackgroundWorker
                {
                    WorkerReportsProgress = false,
                    WorkerSupportsCancellation = false
                };
                // RunWorkerCompleted is raised on the synchronization context that called
                // RunWorkerAsync, while DoWork runs on a thread-pool thread.
                adbgw.DoWork += Adbgw_DoWork;
                adbgw.RunWorkerCompleted += Adbgw_RunWorkerCompleted;

                //init security rules assign/load BGW
                rulesLoadbgw = new BackgroundWorker
                {
                    WorkerReportsProgress = false,
                    WorkerSupportsCancellation = false
                };
                // Started from Adbgw_RunWorkerCompleted, never directly, so rules are loaded only
                // after the AD objects.
                rulesLoadbgw.DoWork += RulesLoadbgw_DoWork;
                rulesLoadbgw.RunWorkerCompleted += RulesLoadbgw_RunWorkerCompleted;

                //init dashboard command
                dashboardCommand = new DashboardViewCommand();
                
                // determine the product code
                logger.Report("Retrieving local settings from registry ...");
                // The only place ProductCode is assigned, because its setter is private.
                ProductCode = Configuration.GetProductCodeFromReg();

                // load local settings
                ConnectDefaultDomainOnStartup = LocalConfig.LoadDomainAutoConnect();
                // These go through the properties rather than the backing fields, so each setter
                // runs: every loaded value is saved straight back through LocalConfig, processing
                // logging is copied to Sfapi, and a true AD diagnostics value creates the
                // profiler.
                EnableProcessingDiagnosticLogging = LocalConfig.LoadEnableProcessingDiagnosticLogging();
                EnableDebugLevelLogging = LocalConfig.LoadEnableDebugLevelLogging();
                EnableADDiagnostics = LocalConfig.LoadEnableADDiagnostics();

                // Assumes the registered data client also implements IMeldaRixClient. A failed cast
                // lands in the general catch below.
                logger.Report(String.Format("  MeldaRix Client HTTP Timeout:  {0:N0} ms",
                    ((IMeldaRixClient)ServiceLocator.Current.GetInstance<IMeldaRixDataClient>()).Configuration.HttpTimeout));

                logger.Report("Showing Login window ...");
                // Startup ends here; the rest of the flow continues when UmtApp raises
                // LoginFinished.
                WindowManager.CurrentWindow = (IPrimaryWindow)WindowManager.Show<PasswordLoginWindow>(null);
            }
            catch (CorruptedInstallationException ex)
            {
                // Shown directly in a message box, then logged with the cannot-start title as the
                // message before the application shuts down.
                MessageBox.Show(ex.Message,
                    AppResources.Message_CannotStartUmt, MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                ErrorHandler(ex, AppResources.Message_CannotStartUmt);

                Shutdown();
            }
            catch (Exception ex)
            {
                // Any other startup failure is logged and shown through the AppError listeners
                // before shutdown.
                ErrorHandler(ex);

                Shutdown();
            }
        }

        /// <summary>
        /// Builds the service container through ViewModelLocator and wraps the app service in
        /// UmtApp. It can be called again: an existing locator is reset first and the registrations
        /// point at the new UmtApp.
        /// </summary>
        private void InitApp()
        {
            //if already initialized
            if (viewModelLocator != null)
            {
                ViewModelLocator.Current.Reset();
            }

            // The Windows client provider is the only view model provider handed to the locator.
            var providers = new IViewModelProvider[] { new WindowsClientViewModelProvider() };
            viewModelLocator = new ViewModelLocator(new UmtUiServiceRegister(), providers);
            // Static ViewModelLocator lookups now return this instance.
            ViewModelLocator.SetLocatorProvider(() => viewModelLocator);


            // This local is the IAppService and hides the currentApp field, which is assigned the
            // UmtApp that wraps it a few lines below.
            var currentApp = ServiceLocator.Current.GetInstance<IAppService>(); 

            // load Sync config
            currentApp.SyncConfig = new SyncConfig(1);


            // The OAuth client id and secret come from Globals and are passed only into
            // WPFAppConfig.
            var appId = Globals.MeldaRixOAuthClientId;
            var appSecret = Globals.MeldaRixOAuthClientSecret;

            // New file upload is disabled, and the executable, short and product names identify
            // this tool to the shared client code.
            var appConfig = new WPFAppConfig(appId, appSecret, ConnectorGroups.KnownConnectors,
                newFileUploadEnabled: false,
                exeName: "umt.exe", shortName: "UMT", productName: "MeldaRix UMT - GUI", isFirstInstance: true);

            this.currentApp = new UmtApp(currentApp, this, appConfig);

            // Subscribed before the login window is shown in Application_Startup, so the first
            // login result is not missed.
            this.currentApp.LoginFinished += this.CurrentAppOnLoginFinished;
            
            // The lambdas read the field when resolved, so WindowsApp and ILoginService both
            // return the same UmtApp instance.
            ServiceLocator.Current.Register<WindowsApp>(() => this.currentApp);
            ServiceLocator.Current.Register<ILoginService>(() => this.currentApp);

            WindowPositioner.MainWindowType = typeof (MainWindow);

            // Resolved last, after the registrations above are in place.
            logger = ServiceLocator.Current.GetInstance<IUmtLoggingProvider>();
        }

        /// <summary>
        /// An async void event handler, so every step sits inside the try; any exception is logged
        /// as a log on failure and the application shuts down. A failed login only writes a log
        /// line.
        /// </summary>
        private async void CurrentAppOnLoginFinished(object sender, LoginFinishedEventArgs e)
        {
            if (e.Success)
            {
                try
                {

                    logger.Report("Successfully Logged on to MeldaRix.");

                    // The cast to ILocalUser is required for the subdomain and token; if it fails,
                    // the catch shuts the application down.
                    var user = (ILocalUser)this.currentApp.AppService.CurrentUser;
                    // Joins subdomain and control plane with a dot; for example subdomain "a1" and
                    // control plane "cp.net" give "a1.cp.net".
                    var adssosubdomain = user.Subdomain + "." + user.AppControlPlane;

                    Configuration.LogAccountInfo();
                    
                    // Stores the subdomain and username locally and builds Sfcreds before any API
                    // wrapper login.
                    UpdateMeldaRixCreds(user);

                    // Only the first successful login creates the window; a repeated login keeps
                    // the existing one.
                    if (MainWin == null)
                    {
                        MainWin = new MainWindow();
                        MainWin.Closed += delegate
                        {
                            Application.Current.Shutdown();
                        };
                        MainWin.Show();
                    }


                    // Created once and kept for the rest of the process.
                    if (UserManagementActionFactory == null)
                    {
                        UserManagementActionFactory = new UserManagementActionFactory(ServiceLocator.Current.GetInstance<IUserManagementActionService>());
                    }



                    // Fetch the user's API session to get the Id
                    var sessionResult = ((IMeldaRixClient)this.currentApp.AppService.MeldaRixClient).Sessions.Get().Execute();
                    // The Id of the current API session, together with the host built above, logs
                    // the stored API wrapper in.
                    var meldarixSessionId = sessionResult.Id;
                    //set sessionid on the stored API wrapper
                    Sfapi.Login(adssosubdomain, meldarixSessionId);

                    var isPbaEnabled = await ServiceLocator.Current.GetInstance<IMeldaRixDataService>().GetIsPbaEnabledAsync();
                    // For a tenant without PBA the flow stops here: no link reset evaluation, data
                    // refresh or domain connect follows, only the requirements message.
                    if (!isPbaEnabled)
                    {
                        // Don't allow UMT to connect to a non-PBA tenant whatsoever
                        Messenger.Current.Send(new UsageRequirementsNotMetMessage(false, true));
                        
                        return;
                    }

                    // Unlike the PBA case, missing policy rights only sends a message and the flow
                    // continues.
                    if (!CurrentUserInfo.CanManagePolicies)
                    {
                        Messenger.Current.Send(new UsageRequirementsNotMetMessage(true, false));
                    }

                    AdLinkResetMode adLinkReset;
                    GlobalLinkResetModeStatus globalLinkResetModeResult;
                    // Returns the local mode and, through the out parameter, the global status
                    // that the OnGlobalMaster case forwards.
                    adLinkReset = AdLinkResetModeHelper.EvaluateAdLinkResetMode(Sfprovider, out globalLinkResetModeResult);
                    this.currentApp.LocalAdLinkResetMode = adLinkReset;

                    switch (adLinkReset)
                    {
                        // Local master: clear the completion flag so Application_Exit leaves the
                        // registry setting alone, show the modal mode message, and mark the status
                        // active on the provider.
                        case AdLinkResetMode.OnLocalMaster:
                            App.HasADLinkResetBeenCompleted = false;
                            Messenger.Current.Send(new LocalADLinkResetModeChangedMessage(adLinkReset));
                            Sfprovider.UpdateLinkResetModeStatus(true);
                            break;
                        // Global master only sends the global status; the provider's link reset
                        // status is not updated here.
                        case AdLinkResetMode.OnGlobalMaster:
                            Messenger.Current.Send(new GlobalLinkResetEnabledMessage(globalLinkResetModeResult));
                            break;
                        // Same as local master but with a non-modal message, and the completion
                        // flag is left as it is.
                        case AdLinkResetMode.OnLocalMasterWithErrorCorrection:
                            Messenger.Current.Send(new LocalADLinkResetModeChangedMessage(adLinkReset) { DisplayModal = false });
                            Sfprovider.UpdateLinkResetModeStatus(true);
                            break;
                        case AdLinkResetMode.Off:
                        default: break;
                    }

                    // RefreshMeldaRixState logs its own errors and does not rethrow, so
                    // ConnectDomainStartMessage is still sent after a failed refresh.
                    await RefreshMeldaRixState(true);

                    // This message will cause the MainWindow (UmtApp/this) to display the "User Authenticated Page"
                    //   where you pick the Domain and authenticate to AD
                    Messenger.Current.Send(new ConnectDomainStartMessage());
                }
                catch (Exception ex)
                {
                    // Wrapped so the log shows this message with the real cause as the inner
                    // exception.
                    ErrorHandler(new Exception("MeldaRix Log on Failed.", ex));
                    Application.Current.Shutdown();
                }
            }
            else
            {
                // A failed login only writes a log line; nothing else changes.
                logger.Report("Unable to Log on to MeldaRix.");
            }
        }

        

        /// <summary>
        /// Called from RefreshMeldaRixState only when the dashboard is to be shown. It prefers the
        /// provider's config, otherwise keeps any UmtConfig already in memory, otherwise creates a
        /// blank one; it then gives Domains a value and hooks Changed so later edits are saved.
        /// </summary>
        private static void InitConfig()
        {
            logger.Report("Retrieving configuration from MeldaRix ...");

            var meldarixConfig = Sfprovider.UmtConfig;

            if (meldarixConfig != null)
            {
                UmtConfig = meldarixConfig;
            }
            else
            {
                logger.Report("UMT Configuration not found for MeldaRix account.");

                if (UmtConfig == null)
                {
                    UmtConfig = new UmtConfig();

                    logger.Report("  Creating new blank configuration.");
                }
                else
                {
                    // local exists
                    logger.Report("  Using existing, locally-stored configuration.");
                }
            }
            
            // An empty array rather than null, so later code such as GetDomainsForSelector can
            // enumerate it.
            if (UmtConfig.Domains == null)
            {
                UmtConfig.Domains = new DomainConfig[0];
            }
            else
            {
                // any domain config without a domain name is set to the current domain
                foreach (DomainConfig d in UmtConfig.Domains)
                {
                    // A domain with a blank name is remapped to the machine's current AD domain.
                    // GetCurrentDomain throws ActiveDirectoryObjectNotFoundException when the
                    // machine is not joined to a domain, and that exception reaches the catch in
                    // RefreshMeldaRixState.
                    if (String.IsNullOrWhiteSpace(d.DomainName))
                    {
                        logger.Report("Found 'null' set domain - setting to current domain.");

                        var currentADDomainName = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain().Name;
                        UmtConfig.RemapDomain(d.DomainName, currentADDomainName);
                    }
                }
            }
           
            // Each change to the config calls SaveConfig through UmtConfig_Changed, which pushes
            // it to the provider.
            UmtConfig.Changed += UmtConfig_Changed;
        }
        

        /// <summary>
        /// Cleanup failures are logged, and the exit log line is written whether cleanup works or
        /// not.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)  
        { 
            try
            {
                //unsubscribe from global listener
                Messenger.Current.Unregister(this);

                // True only once link reset has been marked complete; the OnLocalMaster path
                // clears it at login, so a pending reset is left switched on.
                if (App.HasADLinkResetBeenCompleted)
                {
                    //reset enable flag so UMT no longer polls
                    Configuration.ClearEnableADLinkResetRegSetting();
                    Sfprovider.UpdateLinkResetModeStatus(false);
                }
            }
            catch (Exception exception)
            {
                ErrorHandler(exception);
            }
            finally { logger.Report("Application_Exit"); }
        }

        #region error handling

        /// <summary>
        /// Both unhandled exception routes end in the same handler.
        /// </summary>
        private async void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            await UnhandledExcpetionHandler(e.Exception);
        }

        private async void AppDomain_UnhandledException(object sender,
            UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may be something other than an Exception, in which case the as cast
            // passes null.
            await UnhandledExcpetionHandler(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Logs the exception as fatal without showing it to the user, raises
        /// ApplicationUnhandledException, then logs the current user out.
        /// </summary>
        private async Task UnhandledExcpetionHandler([NotNull]Exception ex)
        {
            ErrorHandler(ex, null, false, true);
            
            var handler = ApplicationUnhandledException;
            if (handler != null) handler(this, new ExceptionEventArgs(ex));

            await this.currentApp.LogoutUser();
        }

        internal static event EventHandler<ErrorEventArgs> AppError;

        /// <summary>
        /// Listeners get Application.Current as sender and decide from showToUser whether to
        /// display the error.
        /// </summary>
        private static void OnAppError(Exception ex, bool showToUser = true)
        {
            var handler = AppError;
            if (handler != null) handler(Application.Current, new ErrorEventArgs(ex, showToUser));
        }

        /// <summary>
        /// By default the error is shown and not fatal. A failure while logging or reporting
        /// analytics is swallowed, so the AppError event is still raised.
        /// </summary>
        internal static void ErrorHandler(Exception ex, string message = null, bool showToUser = true, bool isFatal = false)
        {
            try
            {
                logger.Report(ex, message, isFatal);
                Analytics.ReportAnalyticsHit(Analytics.GetExceptionHit(ex), 0);
            }
            catch
            {
                // ignored
            }

            OnAppError(ex, showToUser);
        }

        #endregion

        #region properties

        /// <summary>
        /// Paths are read from Configuration on each access rather than cached.
        /// </summary>
        public static string LocalDataDirectory => Configuration.AppDataDirectory;

        public static string JobsDirectory => Configuration.JobsPath;

        public static string InstallPath => Configuration.AppExeDir;

        public static string ProductCode { get; private set; }

        /// <summary>
        /// Resolves the logging provider on each read, so the path follows its current log folder.
        /// </summary>
        public static string ADLogFilePath =>
            Path.Combine(ServiceLocator.Current.GetInstance<IUmtLoggingProvider>().CurrentLogFolderPath, Globals.ADDiagnosticLogFileName);

        public static string MeldaRixSubdomain { get;  private set; }

        public static string UserName { get; private set; }

        /// <summary>
        /// Cleared when a local master link reset starts and read in Application_Exit to decide
        /// whether to clear the registry flag.
        /// </summary>
        public static bool HasADLinkResetBeenCompleted { get; set; }

        public static bool EnableProcessingDiagnosticLogging
        {
            get { return enableProcessingDiagnosticLogging; }
            // Saved on every set, including the one during startup that only restores the stored
            // value; the flag is copied to the API wrapper when one is resolvable.
            set
            {
                enableProcessingDiagnosticLogging = value;
                LocalConfig.SaveEnableProcessingDiagnosticLogging(enableProcessingDiagnosticLogging);
                //set our application level flag also
                if (Sfapi != null) Sfapi.LogApiCallDetails = value;
            }
        }

        public static bool EnableDebugLevelLogging
        {
            get { return enableDebugLevelLogging; }
            set
            {
                enableDebugLevelLogging = value;
                LocalConfig.SaveEnableDebugLevelLogging(enableDebugLevelLogging);
            }
        }

        public static bool EnableADDiagnostics
        {
            get { return enableADDiagnostics; }
            // Turning it on creates the profiler once and attaches it to the current domain if one
            // is loaded. Turning it off only drops App's reference; Adbgw_DoWork attaches the
            // profiler only while this flag is on.
            set
            {
                enableADDiagnostics = value;
                if (enableADDiagnostics)
                {
                    if (ADProfiler == null)
                    {
                        ADProfiler = new TextProfiler(ADLogFilePath);
                    }

                    if (CurrentDomainState != null && CurrentDomainState.Domain != null)
                    {
                        CurrentDomainState.Domain.Profiler = ADProfiler;
                    }
                }
                else
                {
                    ADProfiler = null;
                }

                LocalConfig.SaveEnableADDiagnostics(enableADDiagnostics);
            }
        }

        /// <summary>
        /// Written only by the EnableADDiagnostics setter in the shown code.
        /// </summary>
        public static IDiagnosticProfiler ADProfiler { get; protected set; }

        #endregion

        #region global handlers

        /// <summary>
        /// Errors from saving are logged and shown rather than thrown back to the code that changed
        /// the config.
        /// </summary>
        private static void UmtConfig_Changed(object sender, EventArgs e)
        {
            try
            {
                SaveConfig();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }

        #endregion

        #region settings

        internal static bool ConnectDefaultDomainOnStartup
        {
            get { return connectDefaultDomainOnStartup; }
            // The new value is kept in memory even if saving fails, and that failure is logged
            // without showing it to the user.
            set
            {
                connectDefaultDomainOnStartup = value;
                try
                {
                    LocalConfig.SaveDomainAutoConnect(connectDefaultDomainOnStartup);

                }
                catch (Exception ex)
                {
                    ErrorHandler(ex, showToUser: false);
                    
                }
            }
        }

        /// <summary>
        /// Returns true without saving when the provider or config is missing. An IOException is
        /// treated as the config being in use elsewhere and gets its own message box; both failure
        /// paths return false.
        /// </summary>
        internal static bool SaveConfig()
        {
            try
            {
                if (Sfprovider != null && UmtConfig != null)  
                    Sfprovider.SaveUmtConfig(UmtConfig.ToJson());

                return true;
            }
            catch (IOException ex)
            {
                MessageBox.Show("Make sure the UMT config is not opened elsewhere, and that the Schedule command-line sync is not running.",
                    "Cannot save changes to Config File.", MessageBoxButton.OK, MessageBoxImage.Hand);
                ErrorHandler(ex);
                return false;
            }
            catch (Exception ex)
            {
                ErrorHandler(ex, showToUser: false);

                return false;
            }
        }

        /// <summary>
        /// Values are stored as strings, for example "1280.5" and "True"; LoadWindowSize reads the
        /// numbers back with double.Parse under the current culture.
        /// </summary>
        public static void SaveWindowSize(double width, double height, bool isMaximized = false)
        {
            try
            {
                // CreateSubKey opens the key or creates it if it does not exist yet.
                using (var key = Registry.CurrentUser.CreateSubKey(Configuration.UmtRegKey))
                {
                    if (key != null)
                    {
                        key.SetValue("WindowWidth", width.ToString(), RegistryValueKind.String);
                        key.SetValue("WindowHeight", height.ToString(), RegistryValueKind.String);
                        key.SetValue("WindowMaximized", isMaximized.ToString(), RegistryValueKind.String);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler(ex, "Error saving window size to Registry.", showToUser: false);
            }
        }

        /// <summary>
        /// With no registry key the default is the minimum size. With a key, a missing value leaves
        /// that dimension at 0: only WindowWidth "1280" gives 1280x0. A parse error is logged and
        /// the default is returned, because size is reassigned only after both reads.
        /// </summary>
        public static Size LoadWindowSize()
        {
            Size size = new Size(MinScreenSize.Width, MinScreenSize.Height);

            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Configuration.UmtRegKey))
                {
                    if (key != null)
                    {
                        var width = 0.0;
                        var height = 0.0;

                        var heightValue = key.GetValue("WindowHeight", null);
                        if (heightValue != null)
                            height = double.Parse((string)heightValue);

                        var widthValue = key.GetValue("WindowWidth", null);
                        if (widthValue != null)
                            width = double.Parse((string)widthValue);

                        size = new Size(width, height);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler(ex, "Error loading window size from Registry.", showToUser: false);
            }

            return size;
        }

        /// <summary>
        /// A missing key or value returns false; a value that bool.Parse rejects is logged and also
        /// returns false.
        /// </summary>
        public static bool LoadWindowIsMaximized()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Configuration.UmtRegKey))
                {
                    if (key == null)
                        return false;

                    var result = (string)key.GetValue("WindowMaximized", null);
                    return result != null && bool.Parse(result);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler(ex, AppResources.Message_WindowMaximizedRegSettingError, showToUser: false);
            }

            return false;
        }
        #endregion
        #region MeldaRix stuff

        /// <summary>
        /// Both properties resolve from the service locator on every read instead of caching the
        /// instance.
        /// </summary>
        internal static IMeldaRixApiWrapper Sfapi
        {
            get { return ServiceLocator.Current.GetInstance<IMeldaRixApiWrapper>(); }
        }

        internal static Client.Windows.Umt.Core.Services.IMeldaRixDataProvider Sfprovider
        {
            get { return ServiceLocator.Current.GetInstance<Client.Windows.Umt.Core.Services.IMeldaRixDataProvider>(); }
        }

        /// <summary>
        /// False when no provider is registered or the provider reports it is not valid.
        /// </summary>
        internal static bool IsMeldaRixStateValid
        {
            get
            {
                return Sfprovider != null && Sfprovider.IsValid;
            }
        }

        
        internal static IUserManagementActionFactory UserManagementActionFactory { get; set; }


        /// <summary>
        /// Persists the subdomain and username locally and keeps the OAuth token only in memory,
        /// inside Sfcreds.
        /// </summary>
        internal static void UpdateMeldaRixCreds([CheckNull]ILocalUser user)
        {
            MeldaRixSubdomain = user.Subdomain;
            UserName = user.Username;

            LocalConfig.SaveMeldaRixSubdomain(MeldaRixSubdomain);
            LocalConfig.SaveMeldaRixUserName(UserName);
            Sfcreds = new MeldaRixCredentials
            {
                Subdomain = MeldaRixSubdomain,
                AuthToken = user.OAuthToken
            };
        }

        /// <summary>
        /// Shared between RefreshMeldaRixState and RulesLoadbgw_RunWorkerCompleted, so the most
        /// recent refresh decides whether a later domain load goes to the dashboard.
        /// </summary>
        private static bool DisplayDashboardOnComplete { get; set; }

       

        /// <summary>
        /// Sends a loading start, awaits the provider refresh, sends loading complete, then loads
        /// the config when the dashboard is wanted. Errors are logged and not rethrown; if the
        /// refresh throws, no LoadingCompleteMessage is sent from here and InitConfig is skipped.
        /// </summary>
        internal static async Task RefreshMeldaRixState(bool displayDashboard = true)
        {
            DisplayDashboardOnComplete = displayDashboard;

            logger.Report("Refreshing MeldaRix information ...");
            try
            {
                //kick off "Loading..."
                Messenger.Current.Send(new LoadingStartMessage()
                {
                    ShowLoadingView = displayDashboard,
                    Stage = LoadingStage.UsersAndGroups
                });

                //forces IMeldaRixDataProvider to update
                await Sfprovider.RefreshAllAsync();

                // display UMT when complete
                Messenger.Current.Send(new LoadingCompleteMessage()
                {
                    GoToDashboard = DisplayDashboardOnComplete
                });

                if (DisplayDashboardOnComplete)
                {
                    // load config
                    InitConfig();
                }
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }

            logger.Report("Finished refreshing MeldaRix information.");
        }

        /// <summary>
        /// Never returns null: with no config or no domains the result is an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> GetDomainsForSelector()
        {
            return UmtConfig?.Domains?.GetDomainsForSelector() ?? new Dictionary<string, string>();
        }

        #endregion

        #region AD stuff

        public static event EventHandler BeforeDomainChange;
        
        /// <summary>
        /// Listeners run first, then the operator transaction is cleared so later actions start a
        /// new one.
        /// </summary>
        private static void OnBeforeDomainChange()
        {
            var handler = BeforeDomainChange;
            if (handler != null) handler(Application.Current, EventArgs.Empty);

            // start a new transaction for the operator
            UmtOperator.ClearCurrent();
        }

        /// <summary>
        /// Wraps the plain name, username and password in a credential provider and uses the
        /// overload below.
        /// </summary>
        internal static AuthenticationResult ConnectDomain(string domainName, string username, SecureString pw)
        {
            return ConnectDomain(new SfadiDomainCredentialProvider(domainName, username, pw));
        }


        /// <summary>
        /// Creates a new <see cref="DomainState"/> -> <see cref="DomainWrapper"/> with the specified <paramref name="creds"/> and loads it
        /// </summary>
        /// <param name="creds">Domain credentials</param>
        /// <returns>Result information about any issues encountered</returns>
        internal static AuthenticationResult ConnectDomain(IDomainCredentialProvider creds)
        {
            // Stays false unless the DomainState is built and the worker starts.
            var authResult = new AuthenticationResult
            {
                Success = false
            };

            // The old domain is cleared before connecting, so a failed connect leaves no current
            // domain.
            OnBeforeDomainChange();

            logger.Report("Disconnecting Current AD Domain.");
            DisconnectCurrentDomain();

            logger.Report($"Connecting to AD {LoggingHelper.GetDomainAndUserName(creds)}");

            try
            {
                // Only AuthenticationException and ActiveDirectoryObjectNotFoundException become a
                // failed result; other exceptions reach the caller. RunWorkerAsync throws
                // InvalidOperationException if adbgw is still busy, and that is not caught here
                // either.
                CurrentDomainState = new DomainState(new DomainWrapper(creds, null), creds, UmtConfig, logger);

                logger.Report("Loading AD objects ...");

                // Load OU's and Users in a BW
                adbgw.RunWorkerAsync();

                // tell caller we were peachy
                authResult.Success = true;
            } catch (AuthenticationException ex)
            {
                // Both handled exception types are reported through the same two fields.
                authResult.Error = ex;
                authResult.Message = ex.Message;
            } catch (ActiveDirectoryObjectNotFoundException ex)
            {
                authResult.Error = ex;
                authResult.Message = ex.Message;
            }


            return authResult;
        }

        /// <summary>
        /// Disconnects (clears out) the CurrentDomainState (<see cref="DomainWrapper"/>) if it exists
        /// </summary>
        private static void DisconnectCurrentDomain()
        {
            if (CurrentDomainState != null)
            {
                CurrentDomainState.Clear();
                CurrentDomainState = null;
            }
        }

        /// <summary>
        /// Raised only after a successful rules load; a failed AD or rules load does not raise it.
        /// </summary>
        internal static event EventHandler<BackgroundOpCompletedEventArgs> DomainLoadCompleted;

        private static void OnDomainLoadCompleted(bool success, Exception err)
        {
            var handler = DomainLoadCompleted;
            if (handler != null)
                handler(Application.Current, new BackgroundOpCompletedEventArgs(success, err));
        }

        private static void Adbgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // The profiler is used only when diagnostics are on and a profiler exists; it is
            // attached to the domain just before loading.
            var useProfiler = EnableADDiagnostics && ADProfiler != null;

            // profiler transaction around all aspects of ou/group loading 
            if (useProfiler)
            {
                ADProfiler.BeginTransaction("App.Adbgw_DoWork");
                CurrentDomainState.Domain.Profiler = ADProfiler;
            }

            logger.Report("Loading OU's ...");
            // OUs load before groups; any exception goes to e.Error and is handled in
            // Adbgw_RunWorkerCompleted.
            CurrentDomainState.Domain.LoadNodes();
            logger.Report("Loading Groups ...");
            CurrentDomainState.Domain.LoadGroups();

            if (useProfiler)
            {
                ADProfiler.EndTransaction("App.Adbgw_DoWork");
            }
        }

        private static void Adbgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On error the rules are not loaded, and nothing on this path sends
            // LoadingCompleteMessage or DomainLoadCompleted.
            if (e.Error != null)
            {
                ErrorHandler(e.Error);
                logger.Report("Finished loading AD objects.");
            }
            else
            {
                // Passing true as the worker argument makes RulesLoadbgw_DoWork set e.Result to
                // true, which marks the load as successful.
                logger.Report("Finished loading AD objects.");

                // load the rules once the AD objects are loaded
                rulesLoadbgw.RunWorkerAsync(true);
            }
        }
        
        /// <summary>
        /// Loads rules from the config into the current domain; the result echoes the argument, and
        /// a null argument gives false.
        /// </summary>
        private static void RulesLoadbgw_DoWork(object sender, DoWorkEventArgs e)
        {
            CurrentDomainState.LoadRulesFromConfig();

            e.Result = e.Argument != null && (bool)e.Argument;
        }

        private static void RulesLoadbgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Loading complete is sent on both outcomes, but DomainLoadCompleted only when the
            // result is true.
            bool success = false;

            if (e.Error != null)
            {
                ErrorHandler(e.Error);
            }
            else
            {
                success = e.Result != null && (bool)e.Result;
            }

            // loading finished, figure out what to go to
            Messenger.Current.Send(new LoadingCompleteMessage()
            {
                GoToDashboard = DisplayDashboardOnComplete
            });

            if (success)
            {
                OnDomainLoadCompleted(true, null);
            }
        }

        #endregion

        #region view stuff

        /// <summary>
        /// Setting it refreshes CanExecute only for the Rules and Search commands.
        /// </summary>
        internal static bool IsViewLocked
        {
            get { return viewLocked; }
            set
            {
                viewLocked = value;
                RefreshViewCommandAvailability();
            }
        }

        private static void RefreshViewCommandAvailability()
        {
            RulesCommand.RaiseCanExecuteChanged();

            SearchCommand.RaiseCanExecuteChanged();
        }

        internal static event EventHandler<ViewRequestEventArgs> ViewRequested;

        /// <summary>
        /// With no subscriber nothing happens, and no analytics view hit is recorded.
        /// </summary>
        internal static void RequestView(UmtViewModelBase vm)
        {
            if (ViewRequested != null)
            {
                ViewRequested(null, new ViewRequestEventArgs(vm));
                Analytics.ReportViewHit(vm.AnalyticsScreen);
            }
        }

        internal static event EventHandler<ViewRequestEventArgs> PopupViewRequested;

        /// <summary>
        /// Same as RequestView, but the sender and an optional item are passed through to the
        /// listeners.
        /// </summary>
        internal static void RequestPopupView(object sender, UmtViewModelBase vm, object item = null)
        {
            if (PopupViewRequested != null)
            {
                PopupViewRequested(sender, new ViewRequestEventArgs(vm, item));
                Analytics.ReportViewHit(vm.AnalyticsScreen);
            }
        }

        /// <summary>
        /// If a tool window for the same view model type is open it is brought forward as it is,
        /// and the vm passed in is not applied to it. A null vm does nothing.
        /// </summary>
        internal static void RequestToolWindow(UmtViewModelBase vm)
        {
            try
            {
                if (vm != null)
                {
                    // The logic to show only one tool window by type is in 'GetViewToolWindow'
                    var win = GetViewToolWindow(vm.GetType()) ?? new ToolViewWindow(vm);
                    win.Show();
                    win.BringIntoView();
                    win.Focus();
                    Analytics.ReportViewHit(vm.AnalyticsScreen);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }

        internal static ToolViewWindow GetViewToolWindow(Type vmType)
        {
            // Matches the exact DataContext type, so a window whose view model is a subclass is
            // not reused.
            return Current.Windows.OfType<ToolViewWindow>().FirstOrDefault(tw => tw.DataContext != null && tw.DataContext.GetType() == vmType);
        }

        /// <summary>
        /// Null until Application_Startup creates it; the commands below are created when the type
        /// is initialized.
        /// </summary>
        public static DashboardViewCommand DashboardCommand => dashboardCommand;

        public static OpenGenericPathCommand OpenPathCommand { get; } = new OpenGenericPathCommand();

        public static CopyTextToClipboardCommand TextToClipboardCommand { get; } = new CopyTextToClipboardCommand();

        public static HelpViewCommand HelpCommand { get; } = new HelpViewCommand();

        public static ShowDiagnosticConsoleCommand DiagnosticConsoleCommand { get; } = new ShowDiagnosticConsoleCommand();

        public static OptionsViewCommand OptionsCommand { get; } = new OptionsViewCommand();

        public static GettingStartedViewCommand GettingStartedCommand { get; } = new GettingStartedViewCommand();

        public static SearchViewCommand SearchCommand { get; } = new SearchViewCommand();

        public static RulesViewCommand RulesCommand { get; } = new RulesViewCommand();
      
        /// <summary>
        /// Builds the control for one action item; an unknown control type returns null. A command
        /// and its parameter are set only when the item has a command.
        /// </summary>
        internal static UIElement GetActionControl(ActionItem item)
        {
            switch (item.ControlType)
            {
                case ActionControlType.ImageButton:
                    // Only the normal brush is loaded, from the relative URI in NormalBrushName;
                    // the mouse-over and pressed brushes are used as given.
                    var button = new SkinnedImageButton()
                    {
                        NormalSkinBrush = new ImageBrush(new BitmapImage(new Uri(item.NormalBrushName, UriKind.Relative))),
                        MouseOverSkinBrush = item.MouseOverBrush,
                        PressedSkinBrush = item.PressedBrush,
                        ToolTip = item.ToolTipText,
                        IsDefault = item.IsDefault
                    };
                    if (item.Command != null)
                    {
                        button.Command = item.Command;
                        button.CommandParameter = item.CommandParameter;
                    }
                    return button;
                case ActionControlType.Link:
                    // A Hyperlink is an inline text element, not a UIElement, so it is hosted in
                    // a TextBlock inside a ContentControl to be returned here.
                    var link = new Hyperlink(new Run(item.DisplayText));
                    if (item.Command != null)
                    {
                        link.Command = item.Command;
                        link.CommandParameter = item.CommandParameter;
                    }
                    return new ContentControl
                    {
                        Content = new TextBlock(link),
                        ToolTip = item.ToolTipText,
                    };
                case ActionControlType.TextButton:
                    var txtButton = new SkinnedTextButton
                    {
                        Text = item.DisplayText,
                        ToolTip = item.ToolTipText,
                        IsDefault = item.IsDefault,
                        IsCancel = item.IsCancel
                    };

                    // Without an override the button keeps its default width.
                    if (item.WidthOverride.HasValue)
                        txtButton.Width = item.WidthOverride.Value;

                    if (!string.IsNullOrWhiteSpace(item.VisibilityBindingPropertyName))
                    {
                        // The binding has no Source, so its path is resolved against the
                        // DataContext the button inherits where it is placed.
                        var bind = new Binding(item.VisibilityBindingPropertyName)
                        {
                            Mode = BindingMode.OneWay
                        };
                        if (item.VisisbilityBindingConverter != null)
                            bind.Converter = item.VisisbilityBindingConverter;

                        txtButton.SetBinding(UIElement.VisibilityProperty, bind);
                    }

                    if (item.Command != null)
                    {
                        txtButton.Command = item.Command;
                        txtButton.CommandParameter = item.CommandParameter;
                    }
                    return txtButton;
                case ActionControlType.Separator:
                    return new Separator();
                default:
                    return null;
            }              
        }

        #endregion

        #region helpers

        internal static string GetResource(string resourceKey)
        {
            // A blank key, a missing or non-string resource, and any exception during the lookup
            // all give an empty string.
            if (string.IsNullOrWhiteSpace(resourceKey)) return string.Empty;
            try
            {
                return Current.TryFindResource(resourceKey) as string ?? string.Empty;
            }
            catch { return string.Empty; }
        }


        /// <summary>
        /// Raised at the start of Application_Startup with the startup arguments.
        /// </summary>
        public event EventHandler ApplicationLaunching;

        public event EventHandler ApplicationActivated;

        public event EventHandler ApplicationDeactivated;

        public event EventHandler ApplicationClosing;

        /// <summary>
        /// Raised from UnhandledExcpetionHandler after logging and before the user is logged out.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> ApplicationUnhandledException;

        #endregion
    }
}
