/*
 * Sets up and exposes the tool's process-wide settings: fixed paths under the common application
 * data folder and the executable's folder, registry locations, and the entropy and analytics state
 * read from the registry. Initialize must run first. It creates the data and jobs folders, ensures
 * the registry base keys exist, requires the entropy and analytics ID values, and loads the
 * entropy, turning any failure there into a CorruptedInstallationException. It then starts
 * analytics on the thread pool and log archiving on a background thread, without waiting for
 * either. The static analyticsConnector and entropy fields it fills are read later by the event
 * senders and by GetProtectedDataProvider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using Serilog.Events;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Core.Exceptions;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Core.Services;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Lorroro;
using JalvaRa.Analytics;


namespace MeldaRix.Client.Windows.Umt.Core
{
    public static class Configuration
    {
        private static IUmtLoggingProvider logger;

        /// <summary>
        /// Resolves the provider from the service locator on first use and caches it. While the
        /// locator or provider is unavailable this yields null, and the lookup is retried on the
        /// next access.
        /// </summary>
        private static IUmtLoggingProvider Logger
        {
            get
            {
                if (logger == null)
                    logger = ServiceLocator.Current?.GetInstance<IUmtLoggingProvider>();

                return logger;
            }
        }

	    public const string ARG_MODE_SIMULATE = "simulate";
	    public const string ARG_MODE_COMMIT = "commit";


		/// <summary>
		/// Switch values carry their leading slash, unlike the mode values above.
		/// </summary>
		public const string ARG_IMPORTPROXY = "/importproxy";
        public const string ARG_ADDIAGNOSTICS = "/addiagnostics";
        public const string ARG_DEBUGLOGGING = "/debuglogging";
        public const string ARG_RULEDIAGNOSTICS = "/rulediagnostics";

        public const string JobProcessorAppName = "UmtJobProcessor.exe";

	    /// <summary>
	    /// The Create option makes the framework create the common application data folder if it is
	    /// missing. The product subfolder itself is created by VerifyPaths.
	    /// </summary>
	    public static readonly string AppDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create), @"Obrotro\MeldaRix\User Management Tool");
	    /// <summary>
	    /// Falls back to the executing assembly when there is no entry assembly, as can happen when
	    /// the code is hosted by an unmanaged process or a test runner.
	    /// </summary>
	    public static readonly string AppExeDir = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
        public static readonly string JobProcessorAppPath = Path.Combine(AppExeDir, JobProcessorAppName);

	    public static readonly string LogsPath = Path.Combine(AppDataDirectory, "Logs");
        public static readonly string SetupLogFilePath = Path.Combine(LogsPath, "setup_umt.log");
        /// <summary>
        /// Evaluated once when the class is first used. The local-time stamp (yyyy-MM-dd_HH-mm-ss)
        /// is therefore fixed for the whole process, and every read returns the same archive name.
        /// </summary>
        public static readonly string LogArchiveFilePath = Path.Combine(AppDataDirectory, $"UMT Logs Archive_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.zip");


	    public static readonly string DefaultJobFileName = "sfadiSyncJob.dat";
	    public static readonly string JobFileExtension = ".dat";
		public static readonly string JobsPath = Path.Combine(AppDataDirectory, "Jobs");

		public static readonly string TaskNameBase = "MeldaRix UMT";
		public static readonly string TaskDescription = "Obrotro MeldaRix User Management Tool";


		public static readonly string ResultsFolderPath_Old = Path.Combine(AppDataDirectory, "Results");
		public static readonly string ResultsFileExtension = ".result";
		public static readonly string SimulationFileExtension = ".sim";

	    public static readonly string[] LogFilesToBeArchived = { "*.log", "*.sim" };
	    public static readonly string[] LogFilesNotToBeArchived = { "proxy.config" };


		internal static string ProductCodeRegValue = "ProductCode";
        /// <summary>
        /// Ends with a backslash. IsInstallLocationRegValuePresent and SetInstallLocationInRegistry
        /// append the product code with Path.Combine to form the per-product uninstall key.
        /// </summary>
        internal static string UninstallRegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        internal static string InstallLocationValueName = "InstallLocation";
        private static UmtAnalyticsClient analyticsConnector;

        private const string AnalyticsIDValueName = "ClientID";



        /// <summary>
        /// Decoded entropy bytes. Null until LoadEntropySettingsFromReg runs during Initialize;
        /// every ProtectedDataProvider created afterwards receives this array.
        /// </summary>
        private static byte[] entropy;

        private const string MeldaRixBaseRegKey = @"Software\Obrotro\MeldaRix";
        /// <summary>
        /// Subkey of the base key above; CheckRegistryBaseKeys creates the two in parent-then-child
        /// order.
        /// </summary>
        public const string UmtRegKey = @"Software\Obrotro\MeldaRix\UMT";
        private const string EntropyValueName = "Clausius";

        public const string ADLinkResetValueName = "EnableADLinkReset";


        /// <summary>
        /// Example: name "Nightly" gives TaskNameBase followed by " - Nightly".
        /// </summary>
        public static string BuildTaskName(string name) => TaskNameBase + " - " + name;


        /// <summary>
        /// Callers must run this before anything that reads the entropy or the analytics connector.
        /// Each fatal failure carries a CorruptionCategory, so the caller can tell file-system
        /// problems from registry ones.
        /// </summary>
        public static void Initialize(string appName, string appVersion)
        {
            Logger.Report("Verifying file system paths ...", LogEventLevel.Information);
            var valid = false;
            try
            {
                // VerifyPaths returns false only if a folder is still missing after creation.
                // Exceptions it lets through are wrapped below, with the original as the inner
                // exception.
                valid = VerifyPaths();
            }
            catch (Exception e)
            {
                // Critical failure
                throw new CorruptedInstallationException(CorruptionCategory.FileSystem, e);
            }
            if (!valid)
            {
                // Critical failure
                throw new CorruptedInstallationException(CorruptionCategory.FileSystem);
            }



            Logger.Report("Verifying registry values ...", LogEventLevel.Information);
			try
            {
                CheckRegistryBaseKeys();
                // Both required values are checked before loading. This exception is caught by the
                // catch below and wrapped again, so callers receive a MissingRegistryKey exception
                // whose inner exception is this one.
                if (IsEntropyRegSettingPresent() == false || IsAnalyticsIdRegSettingPresent() == false)
                {
                    throw new CorruptedInstallationException(CorruptionCategory.MissingRegistryKey);
                }

                // Must follow the presence checks, because it throws when the value is missing or
                // is not a string.
                LoadEntropySettingsFromReg();
            }
            catch (Exception e)
            {
                throw new CorruptedInstallationException(CorruptionCategory.MissingRegistryKey, e);
            }


            try
            {
                Logger.Report("Initializing Google Analytics Connector ...", LogEventLevel.Information);
                // Not awaited. InitAnalytics handles its own exceptions, so this catch only sees
                // failures in scheduling the task.
                Task.Run(() => InitAnalytics(appName, appVersion));
            }
            catch (Exception e)
            {
                // Analytics is non-essential, so we don't want to throw a critical config exception if it fails.
                ErrorHandler(e);
            }



            try
            {
                var logsArchiver = new ArchiveLogs();
                // A background thread cannot keep the process alive at exit. BelowNormal priority
                // keeps archiving from competing with startup work for CPU time.
                new Thread(() => logsArchiver.ArchiveAndDeleteLogs())
                {
                    IsBackground = true,
                    Priority = ThreadPriority.BelowNormal
                }.Start();
            }
            catch (Exception e)
            {
                // Log archiving failures are NOT critical, so we don't want to throw a critical config exception if it fails.
                ErrorHandler(e);
            }
        }


        /// <summary>
        /// Reads the ID, builds the connector, subscribes to reported events, then sends a
        /// session-start hit with all optional parameters. Any failure along the way disables the
        /// connector through HandleAnalyticsSendError.
        /// </summary>
        private static async Task InitAnalytics(string appName, string appVersion)
        {
            try
            {
                var uid = LoadAnalyticsIDFromReg();
                analyticsConnector = new UmtAnalyticsClient(appName, appVersion, uid.ToString());
                Analytics.Analytics.AnalyticsEventReported += AnalyticsOnAnalyticsEventReported;
                await analyticsConnector.SendAsync(new SessionStartHit(), OptionalHitParameters.All);
            }
            catch (Exception ex)
            {
                HandleAnalyticsSendError(ex);
            }
        }


        /// <summary>
        /// Creates the application data folder and then the jobs folder beneath it. CreateDirectory
        /// also creates missing parents and does nothing for an existing folder. The final check
        /// reports false if either folder still does not exist.
        /// </summary>
        private static bool VerifyPaths()
        {
            if (!Directory.Exists(AppDataDirectory))
            {
                Logger.Report("Creating App Data directory", LogEventLevel.Information);
                Directory.CreateDirectory(AppDataDirectory);
            }



            if (!Directory.Exists(JobsPath))
            {
                Logger.Report("Creating Jobs directory", LogEventLevel.Information);
                Directory.CreateDirectory(JobsPath);
            }


            return Directory.Exists(AppDataDirectory) && Directory.Exists(JobsPath);
        }


        /// <summary>
        /// Swallows everything, including failures of the logger itself, so it can be called from
        /// catch blocks without raising a new exception. The caller-info parameters are filled
        /// automatically from each call site.
        /// </summary>
        private static void ErrorHandler(Exception ex, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "", [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "", [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNum = 0)
        {
            try
            {
                var fileName = Path.GetFileName(sourceFilePath);

                var asmName = Assembly.GetCallingAssembly().GetName().Name;

                Logger.Report(ex);
            }
            catch
            {
            }
        }


        #region Registry

        /// <summary>
        /// When the base key is missing, creates it and then the UmtRegKey subkey; when only the
        /// subkey is missing, creates just that. Any registry error becomes a MissingRegistryKey
        /// CorruptedInstallationException.
        /// </summary>
        public static void CheckRegistryBaseKeys()
        {
            try
            {
                if (!RegistryHelpers.RegKeyExists(MeldaRixBaseRegKey))
                {
                    RegistryHelpers.CreateRegKey(MeldaRixBaseRegKey);
                    RegistryHelpers.CreateRegKey(UmtRegKey);
                }
                else if (!RegistryHelpers.RegKeyExists(UmtRegKey))
                {
                    RegistryHelpers.CreateRegKey(UmtRegKey);
                }
            }
            catch (Exception ex)
            {
                throw new CorruptedInstallationException(CorruptionCategory.MissingRegistryKey, ex);
            }
        }


        public static void SaveProductCodeInReg(string productId)
        {
            // A null product code is stored as an empty string, so the value exists after this
            // call.
            RegistryHelpers.SetRegValue(UmtRegKey, ProductCodeRegValue, productId ?? string.Empty, RegistryValueKind.String);
        }


        public static string GetProductCodeFromReg()
        {
            // Returns empty when the value is absent. Because of the as cast, it returns null when
            // the value exists with a non-string type.
            return RegistryHelpers.RegValueExists(UmtRegKey, ProductCodeRegValue) ? (RegistryHelpers.GetRegValue(UmtRegKey, ProductCodeRegValue) as string) : string.Empty;
        }


        public static bool IsInstallLocationRegValuePresent()
        {
            try
            {
                var productCode = GetProductCodeFromReg();
                if (string.IsNullOrWhiteSpace(productCode))
                {
                    return false;
                }


                // Example: product code "{A1}" gives UninstallRegKey + "{A1}". Path.Combine adds
                // no second separator because UninstallRegKey already ends in one.
                string uninstallKeyPath = Path.Combine(UninstallRegKey, productCode);


                // True only when the key exists and holds a non-blank InstallLocation. Any
                // registry error in these checks is reported as false.
                return RegistryHelpers.RegKeyExists(uninstallKeyPath) &&
                       RegistryHelpers.RegValueExists(uninstallKeyPath, InstallLocationValueName) &&
                       string.IsNullOrWhiteSpace(RegistryHelpers.GetRegValue(uninstallKeyPath, InstallLocationValueName) as string) == false;
            }
            catch
            {
                return false;
            }
          
        }


        public static void SetInstallLocationInRegistry()
        {
            // Writes only when the per-product uninstall key already exists; this method never
            // creates that key.
            string uninstallKeyPath = Path.Combine(UninstallRegKey, GetProductCodeFromReg());
            if (RegistryHelpers.RegKeyExists(uninstallKeyPath))
            {
                // Uses AppExeDir, so the value does not depend on the process's current directory.
                var assemblyDir = AppExeDir;
                RegistryHelpers.SetRegValue(uninstallKeyPath, InstallLocationValueName, assemblyDir, RegistryValueKind.String);
            }
        }


        #endregion



        #region Logging 

        public static string GetLogTimeStamp()
        {
            // "G" is the current culture's general date with long time pattern, so the stamp's
            // format follows the machine's locale.
            return DateTime.Now.ToString(@"G");
        }

        /// <summary>
        /// async void, so callers cannot await it or observe its errors. The trace write runs on
        /// the thread pool, and a blank message writes an empty line instead of a timestamp.
        /// </summary>
        public static async void LogInformationAsync(string msg)
        {
            await Task.Run(() =>
            {
                System.Diagnostics.Trace.WriteLine(
                    string.IsNullOrWhiteSpace(msg) ? string.Empty : string.Format("{0}:  {1}", GetLogTimeStamp(), msg));
            });
        }

        public static void LogAccountInfo()
        {
            // Missing user information is logged as an exception object, not thrown, so the caller
            // continues.
            if (CurrentUserInfo.HasCurrentUserInfo == false)
            {
                Logger.Report(new OperatorRequirementsException("Current user information missing."));
            }
            else
            {
                Logger.Report($"MeldaRix Subdomain:  {CurrentUserInfo.Subdomain} [{CurrentUserInfo.AccountId}]", LogEventLevel.Information);
                Logger.Report($"  Logged-in User: {CurrentUserInfo.UserName} ", LogEventLevel.Information);
                Logger.Report(string.Format("               Is Employee:  {0}", CurrentUserInfo.IsEmployee), LogEventLevel.Information);
                Logger.Report(string.Format("           Is Master Admin:  {0}", CurrentUserInfo.IsMasterAdmin), LogEventLevel.Information);
                Logger.Report(string.Format("          Can Manage Users:  {0}", CurrentUserInfo.CanManageUsers), LogEventLevel.Information);
                Logger.Report(string.Format("       Can Manage Policies:  {0}", CurrentUserInfo.CanManagePolicies), LogEventLevel.Information);
            }
        }

        #endregion



        /// <summary>
        /// Turns the connector off after any setup or send failure and logs that at Information
        /// level. When the connector was never created, only the log line is written.
        /// </summary>
        private static void HandleAnalyticsSendError(Exception ex)
        {
            if (analyticsConnector != null)
            {
                analyticsConnector.IsEnabled = false;
            }

            Logger.Report("* Google Analytics Connector Disabled due to handled exception. *", LogEventLevel.Information);
        }


        /// <summary>
        /// Forwards hits raised through the shared Analytics event to the connector. Events that
        /// arrive before the connector exists, or that carry null arguments, are dropped. Being
        /// async void, it catches its own send errors, which disable the connector.
        /// </summary>
        private static async void AnalyticsOnAnalyticsEventReported(object sender, AnalyticsHitArgs args)
        {
            if ((analyticsConnector == null) || (args == null))
            {
                return;
            }

            try
            {
                await analyticsConnector.SendAsync(args.Hit, args.OptionalParams);
            }
            catch (Exception ex)
            {
                HandleAnalyticsSendError(ex);
            }
        }



        #region Google Analytics ID

        /// <summary>
        /// Checks the parent keys first, so a missing key yields false. Any registry error also
        /// yields false.
        /// </summary>
        public static bool IsAnalyticsIdRegSettingPresent()
        {
            try
            {
                if (!RegistryHelpers.RegKeyExists(MeldaRixBaseRegKey) || !RegistryHelpers.RegKeyExists(UmtRegKey))
                {
                    return false;
                }

                return RegistryHelpers.RegValueExists(UmtRegKey, AnalyticsIDValueName);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the new ID as its 16 GUID bytes in a binary value. LoadAnalyticsIDFromReg turns
        /// those bytes back into the same GUID.
        /// </summary>
        public static void CreateAnalyticsIdRegistryValue()
        {
            var clientId = GoogleAnalyticsClient.MakeNewClientID();
            var newClientIdBytes = clientId.ToByteArray();
            if (newClientIdBytes.Length > 0)
            {
                RegistryHelpers.SetRegValue(UmtRegKey, AnalyticsIDValueName, newClientIdBytes, RegistryValueKind.Binary);
            }
        }

        private static Guid LoadAnalyticsIDFromReg()
        {
            // A value of any non-binary kind also ends up null here and raises the same exception.
            var uidBytes = RegistryHelpers.GetRegValue(UmtRegKey, AnalyticsIDValueName) as byte[];
            if (uidBytes == null)
            {
                throw new CorruptedInstallationException(CorruptionCategory.MissingRegistryKey, new Exception("Failed to load Analytics ID from Registry."));
            }

            // new Guid(byte[]) requires exactly 16 bytes and throws otherwise.
            return new Guid(uidBytes);
        }

        #endregion


        public static void SetAnalyticsMainWindowSize(Size windowSize)
        {
            if (analyticsConnector != null)
            {
                // Example: a 1280 by 720 size is stored as "1280x720"; fractional sizes keep their
                // decimal digits. Ignored until analytics initialization has built the connector.
                analyticsConnector.WindowSize = $"{windowSize.Width}x{windowSize.Height}";
            }
        }



        #region Events and Client Properties

        /// <summary>
        /// Fire-and-forget. Account properties from api are applied before the login event is sent.
        /// Any failure disables analytics instead of reaching the caller, including the exception
        /// raised when the connector does not exist yet.
        /// </summary>
        public static async void SendLoginEventAsync(Lorroro.MeldaRixRestApiWrapper api = null)
        {
            await Task.Run(async () =>
            {
                try
                {
                    analyticsConnector.SetAccountProperties(api);
                    var eventHit = new EventHit(EventCategory.Account.ToString(), EventAction.Account_Login.ToString());
                    await analyticsConnector.SendAsync(eventHit);
                }
                catch (Exception ex)
                {
                    HandleAnalyticsSendError(ex);
                }
            });
        }

        /// <summary>
        /// Same flow as SendLoginEventAsync, but sends the Account_ReAuth action.
        /// </summary>
        public static async void SendReAuthEventAsync(Lorroro.MeldaRixRestApiWrapper api = null)
        {
            await Task.Run(async () =>
            {
                try
                {
                    analyticsConnector.SetAccountProperties(api);
                    var eventHit = new EventHit(EventCategory.Account.ToString(), EventAction.Account_ReAuth.ToString());
                    await analyticsConnector.SendAsync(eventHit);
                }
                catch (Exception ex)
                {
                    HandleAnalyticsSendError(ex);
                }
            });
        }

        #endregion



        #region Entropy

        public static ProtectedDataProvider GetProtectedDataProvider()
        {
            // Until Initialize has loaded the entropy, the provider receives null.
            return new ProtectedDataProvider(entropy);
        }


        public static bool IsEntropyRegSettingPresent()
        {
            try
            {
                // Short-circuits, so the value is checked only when both keys exist. Registry
                // errors fall through to false.
                return
                    RegistryHelpers.RegKeyExists(MeldaRixBaseRegKey) &&
                    RegistryHelpers.RegKeyExists(UmtRegKey) &&
                    RegistryHelpers.RegValueExists(UmtRegKey, EntropyValueName);
            }
            catch
            {

            }

            return false;
        }


        /// <summary>
        /// Reads the current user's hive directly. Returns true whenever the value exists, even if
        /// it is not a string, in which case dataValue is null. A missing key or value returns
        /// false.
        /// </summary>
        public static bool IsAdLinkResetRegistryValuePresent(out string dataValue)
        {
            dataValue = null;
            try
            {
                using (RegistryKey umtKey = Registry.CurrentUser.OpenSubKey(UmtRegKey))
                {
                    var tmp = umtKey?.GetValue(ADLinkResetValueName, null);
                    if (tmp == null)
                        return false;

                    dataValue = tmp as string;
                    return true;
                }
            }
            catch
            {
                dataValue = null;
                return false;
            }
                
        }

        public static void ClearEnableADLinkResetRegSetting()
        {
            // Opens the key writable and skips a missing key. DeleteValue without the
            // throwOnMissing argument throws when the value itself is absent, so check
            // IsAdLinkResetRegistryValuePresent first.
            using (RegistryKey umtKey = Registry.CurrentUser.OpenSubKey(UmtRegKey, true))
            {
                umtKey?.DeleteValue(ADLinkResetValueName);
            }
        }


        public static void CreateEntropyRegSetting()
        {
            // Runs the base-key check first, so a registry problem surfaces as a
            // CorruptedInstallationException before any write.
            CheckRegistryBaseKeys();
            string rs64 = RandomNumberGenerator.GetRandomString(64);
            // LoadEntropySettingsFromReg decodes this string with UrlTokenDecodeString, so the
            // stored text must stay in a form that decoder accepts.
            RegistryHelpers.SetRegValue(UmtRegKey, EntropyValueName, rs64, RegistryValueKind.String);
        }


        private static void LoadEntropySettingsFromReg()
        {
            var tmp = RegistryHelpers.GetRegValue(UmtRegKey, EntropyValueName) as string;
            if (tmp == null)
            {
                throw new CorruptedInstallationException(CorruptionCategory.MissingRegistryKey, new Exception("Failed to load entropy value from Registry."));
            }

            entropy = RandomNumberGenerator.UrlTokenDecodeString(tmp);
        }


        #endregion



        #region Results/Results

        /// <summary>
        /// Example: jobname "nightly" gives umt_nightly.sim in AppDataDirectory, and null or empty
        /// gives umt.sim. ChangeExtension replaces anything after a final dot, so "a.b" gives
        /// umt_a.sim.
        /// </summary>
        public static string GetSimulationFilePath(string jobname = null)
        {
            var fileNameBase = "umt";
            if (!string.IsNullOrEmpty(jobname))
            {
                fileNameBase = fileNameBase + "_" + jobname;
            }

            return Path.Combine(AppDataDirectory, Path.ChangeExtension(fileNameBase, SimulationFileExtension));
        }


        public static ICollection<string> GetResultsFiles()
        {
            // Results are searched recursively under the logger's root folder, not under
            // ResultsFolderPath_Old.
            var results = ServiceLocator.Current.GetInstance<IUmtLoggingProvider>()?.LogsRootFolderPath;

            var filter = $"*{ResultsFileExtension}";
            return Directory.GetFiles(results, filter, SearchOption.AllDirectories);
        }

        /// <summary>
        /// Pairs each parsed result with the path it came from. Paths for which LoadJson returns
        /// null are skipped, and capacity is sized to the path count.
        /// </summary>
        public static Dictionary<UmtSyncRunResult, string> LoadResults()
        {
            var resultsFiles = GetResultsFiles();
            if (resultsFiles == null)
            {
                return new Dictionary<UmtSyncRunResult, string>(0);
            }

            var tmp = new Dictionary<UmtSyncRunResult, string>(resultsFiles.Count);
            foreach (var fileName in resultsFiles)
            {
                var rslt = UmtSyncRunResult.LoadJson(fileName);
                if (rslt != null)
                {
                    tmp.Add(rslt, fileName);
                }
            }

            return tmp;
        }


        #endregion

    }
}
