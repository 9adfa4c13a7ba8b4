/*
 * Holds the tool's fixed file paths, registry locations and shared settings, and starts the app
 * up. The static constructor sets every path from the common application data folder and the entry
 * assembly's folder. Initialize must run before the rest: it creates missing folders, checks the
 * UMT registry key and its two required values, loads the entropy bytes that
 * GetProtectedDataProvider hands out, and starts analytics on a background task. Analytics state
 * is shared between that task, the window-size setter and the event handlers through a
 * lock-guarded connector field. Logging goes to System.Diagnostics.Trace on background tasks, so
 * callers never wait for it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace MeldaRix.Lorroro
{
    #region App Settings/Configuration
    public static class Configuration
    {
        public const string ARG_MODE_SIMULATE = "simulate";
        public const string ARG_MODE_COMMIT = "commit";
        public const string ARG_IMPORTPROXY = "/importproxy";

        public const string JobProcessorAppName = "UmtJobProcessor.exe";

        public static readonly string AppDataDirectory;
        public static readonly string AppExeDir;
        public static readonly string JobProcessorAppPath;
        public static readonly string SetupLogFilePath;
        public static readonly string LogFilePath;
        public static readonly string ADLogFilePath;

        public static readonly string DefaultJobFileName;
        public static readonly string JobFileExtension;
        public static readonly string JobsPath;

        public static readonly string TaskNameBase;
        public static readonly string TaskDescription;

        public static readonly string ResultsFolderPath;
        public static readonly string ResultsFileExtension;

        public static readonly string SimulationFileExtension;

        /// <summary>
        /// Set once by the static constructor; unlike the public paths above, these are not
        /// readonly.
        /// </summary>
        internal static string ProductCodeRegValue;
        internal static string UninstallRegKey;
        internal static string InstallLocationValueName;

        /// <summary>
        /// Stays null until InitAnalytics has built the client; the readers here either check it
        /// for null or catch the failure.
        /// </summary>
        private static Analytics.UmtAnalyticsClient _analyticsConnector;
        /// <summary>
        /// Last size passed to SetAnalyticsMainWindowSize, kept so that a connector built later
        /// still gets it; null until a size is set.
        /// </summary>
        private static string _pendingWindowSize;
        /// <summary>
        /// Guards the hand-off between _pendingWindowSize and _analyticsConnector, so a size set
        /// while InitAnalytics runs is applied either by the setter or by InitAnalytics.
        /// </summary>
        private static readonly object _analyticsLock = new object();
        private const string AnalyticsIDValueName = "ClientID";

        /// <summary>
        /// Decoded from the registry by LoadEntropySettingsFromReg during Initialize and passed to
        /// each ProtectedDataProvider made by GetProtectedDataProvider.
        /// </summary>
        private static byte[] _entropy;

        #region Reg values / keys
        private const string MeldaRixBaseRegKey = @"Software\Obrotro\MeldaRix";
        private const string UmtRegKey = @"Software\Obrotro\MeldaRix\UMT";
        private const string EntropyValueName = "Clausius";
        private const string ADLinkResetValueName = "EnableADLinkReset";
        #endregion

        static Configuration()
        {
            // SpecialFolderOption.Create makes the common application data folder if it is
            // missing; the product subfolders are created later by VerifyPaths.
            AppDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create), @"Obrotro\MeldaRix\User Management Tool");
            // Uses the running exe's folder, so JobProcessorAppPath points next to the executable
            // whatever the working directory.
            AppExeDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            JobProcessorAppPath = Path.Combine(AppExeDir, JobProcessorAppName);
            SetupLogFilePath = Path.Combine(AppDataDirectory, @"setup_umt.log");
            LogFilePath = Path.Combine(AppDataDirectory, @"umt.log");
            ADLogFilePath = Path.Combine(AppDataDirectory, @"Umt_AD_Diagnostic.log");

            DefaultJobFileName = @"sfadiSyncJob.dat";
            JobFileExtension = @".dat";
            JobsPath = Path.Combine(AppDataDirectory, @"Jobs");

            TaskNameBase = @"MeldaRix UMT";
            TaskDescription = @"Obrotro MeldaRix User Management Tool";

            ResultsFolderPath = Path.Combine(AppDataDirectory, @"Results");
            ResultsFileExtension = @".result";

            SimulationFileExtension = @".sim";

            ProductCodeRegValue = @"ProductCode";
            UninstallRegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            InstallLocationValueName = @"InstallLocation";
        }

        public static string BuildTaskName(string name)
        {
            // Example: name "Nightly" gives "MeldaRix UMT - Nightly".
            return string.Format(@"{0} - {1}", TaskNameBase, name);
        }

        /// <summary>
        /// Steps run in a fixed order, and each failure becomes a CorruptedInstallationException
        /// whose category separates path problems from registry problems. The registry values are
        /// only checked here, never created, so they must already exist, for example written by
        /// CreateEntropyRegSetting and CreateAnalyticsIdRegistryValue.
        /// </summary>
        public static void Initialize(string appName, string appVersion)
        {
            LogInformationAsync("Verifying file system paths ...");

            bool validPaths = false;
            try
            {
                validPaths = VerifyPaths();
            }
            catch (Exception ex)
            {
                throw new CorruptedInstallationException(CorruptionCategory.Paths, ex);
            }

            // VerifyPaths returns false when a folder still does not exist after the attempt to
            // create it.
            if (!validPaths)
            {
                throw new CorruptedInstallationException(CorruptionCategory.Paths);
            }

            LogInformationAsync("Verifying registry values ...");
            try
            {
                CheckRegistryBaseKeys();

                if (!IsEntropyRegSettingPresent() || !IsAnalyticsIdRegSettingPresent())
                {
                    throw new CorruptedInstallationException(CorruptionCategory.Reg);
                }

                LoadEntropySettingsFromReg();
            }
            catch (Exception ex)
            {
                throw new CorruptedInstallationException(CorruptionCategory.Reg, ex);
            }

            try
            {
                LogInformationAsync("Initializing Google Analytics Connector ...");
                // Not awaited: Initialize returns while analytics starts up. InitAnalytics catches
                // its own failures, so this catch only sees errors from starting the task.
                Task.Run(() => InitAnalytics(appName, appVersion));
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }

        /// <summary>
        /// Builds the connector from the stored client ID, applies any window size set earlier,
        /// subscribes to reported analytics events, and sends a session-start hit. Any failure,
        /// including a missing or malformed ID, is logged and disables the connector if one was
        /// built, without affecting startup.
        /// </summary>
        private static async Task InitAnalytics(string appName, string appVersion)
        {
            try
            {
                var id = LoadAnalyticsIDFromReg();
                var connector = new Analytics.UmtAnalyticsClient(appName, appVersion, id.ToString());
                lock (_analyticsLock)
                {
                    if (_pendingWindowSize != null)
                    {
                        connector.WindowSize = _pendingWindowSize;
                    }
                    _analyticsConnector = connector;
                }

                // Subscribed after the connector is stored, so forwarded hits find it set.
                Analytics.Analytics.AnalyticsEventReported +=
                    new EventHandler<Analytics.AnalyticsHitArgs>(AnalyticsOnAnalyticsEventReported);

                await _analyticsConnector.SendAsync(
                    new JalvaRa.Analytics.SessionStartHit(),
                    JalvaRa.Analytics.OptionalHitParameters.All);
            }
            catch (Exception ex)
            {
                HandleAnalyticsSendError(ex);
            }
        }

        /// <summary>
        /// Creates each missing folder, then checks all three again; Directory.CreateDirectory also
        /// makes any missing parent folders.
        /// </summary>
        private static bool VerifyPaths()
        {
            if (!Directory.Exists(AppDataDirectory))
            {
                LogInformationAsync("Creating App Data directory");
                Directory.CreateDirectory(AppDataDirectory);
            }

            if (!Directory.Exists(ResultsFolderPath))
            {
                LogInformationAsync("Creating Results directory");
                Directory.CreateDirectory(ResultsFolderPath);
            }

            if (!Directory.Exists(JobsPath))
            {
                LogInformationAsync("Creating Jobs directory");
                Directory.CreateDirectory(JobsPath);
            }

            return Directory.Exists(AppDataDirectory)
                && Directory.Exists(ResultsFolderPath)
                && Directory.Exists(JobsPath);
        }

        /// <summary>
        /// The Caller attributes fill in the calling member, file and line at compile time, so
        /// callers pass only the exception. Everything is swallowed, so a failure while logging
        /// never replaces the error being reported.
        /// </summary>
        private static void ErrorHandler(Exception ex,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNum = 0)
        {
            try
            {
                string assemblyName = Assembly.GetCallingAssembly().GetName().Name;
                // Only the file name is kept, not the full build path.
                string sourceFile = Path.GetFileName(sourceFilePath);

                LogErrorAsync(ex.Message, memberName, assemblyName, sourceFile, sourceLineNum, ex.ToString());
            }
            catch
            {
            }
        }
        #endregion

        #region Registry

        /// <summary>
        /// Creates the base key and the UMT key beneath it when the base is missing, or only the
        /// UMT key when just that one is missing. Any registry error becomes a registry-category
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
                throw new CorruptedInstallationException(CorruptionCategory.Reg, ex);
            }
        }

        /// <summary>
        /// Blank or whitespace product codes are ignored, leaving any earlier value in place.
        /// </summary>
        public static void SaveProductCodeInReg(string productId)
        {
            if (!string.IsNullOrWhiteSpace(productId))
            {
                RegistryHelpers.SetRegValue(UmtRegKey, ProductCodeRegValue, productId, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Returns an empty string, not null, when the value is absent; a stored non-string value
        /// comes back as null through the as cast.
        /// </summary>
        public static string GetProductCodeFromReg()
        {
            if (RegistryHelpers.RegValueExists(UmtRegKey, ProductCodeRegValue))
            {
                return RegistryHelpers.GetRegValue(UmtRegKey, ProductCodeRegValue) as string;
            }

            return string.Empty;
        }

        /// <summary>
        /// True only when a product code is stored and its uninstall key has a non-blank
        /// InstallLocation; any registry error counts as false. Example: product code ABC is looked
        /// up under SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ABC.
        /// </summary>
        public static bool IsInstallLocationRegValuePresent()
        {
            try
            {
                string productCode = GetProductCodeFromReg();

                if (string.IsNullOrWhiteSpace(productCode))
                {
                    return false;
                }

                string uninstKey = Path.Combine(UninstallRegKey, productCode);

                return RegistryHelpers.RegKeyExists(uninstKey)
                && RegistryHelpers.RegValueExists(uninstKey, InstallLocationValueName)
                && !string.IsNullOrWhiteSpace(RegistryHelpers.GetRegValue(uninstKey, InstallLocationValueName) as string);
            }
            catch
            {
                return false;
            }
        }

        public static void SetInstallLocationInRegistry()
        {
            string uninstKey = Path.Combine(UninstallRegKey, GetProductCodeFromReg());

            // Writes only into an uninstall key that already exists; it never creates one.
            if (RegistryHelpers.RegKeyExists(uninstKey))
            {
                // Records the exe folder, so the result does not depend on the working directory.
                string currDir = AppExeDir;

                RegistryHelpers.SetRegValue(uninstKey, InstallLocationValueName, currDir, RegistryValueKind.String);
            }
        }

        #endregion // Registry

        #region Logging

        /// <summary>
        /// Uses the general date and long time pattern of the current culture, in local time.
        /// </summary>
        public static string GetLogTimeStamp()
        {
            return DateTime.Now.ToString(@"G");
        }

        /// <summary>
        /// Fire-and-forget: the caller continues at once and the lines are written on a thread-pool
        /// task, one line per field plus the detail text when it is non-blank. Separate calls run
        /// as separate tasks, so their lines are not ordered against each other.
        /// </summary>
        public static async void LogErrorAsync(string errMsg,
            string memberName = null, string assemblyName = null, string sourceFile = null, int sourceLine = 0,
            string errorDetail = null)
        {
            await Task.Run(() =>
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("{0} ERROR:  {1}", GetLogTimeStamp(), errMsg));
                System.Diagnostics.Trace.WriteLine(
                    string.Format("{0}       MEMBER: {1}", GetLogTimeStamp(), memberName));
                System.Diagnostics.Trace.WriteLine(
                    string.Format("{0}     ASSEMBLY: {1}", GetLogTimeStamp(), assemblyName));
                System.Diagnostics.Trace.WriteLine(
                    string.Format("{0}  SOURCE FILE: {1}", GetLogTimeStamp(), sourceFile));
                System.Diagnostics.Trace.WriteLine(
                    string.Format("{0}       LINE #: {1}", GetLogTimeStamp(), sourceLine));
                if (!string.IsNullOrWhiteSpace(errorDetail))
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format("{0}       DETAIL:", GetLogTimeStamp()));
                    System.Diagnostics.Trace.WriteLine(errorDetail);
                }
            });
        }

        /// <summary>
        /// A blank message writes an empty line with no timestamp.
        /// </summary>
        public static async void LogInformationAsync(string msg)
        {
            await Task.Run(() =>
            {
                System.Diagnostics.Trace.WriteLine(
                    string.IsNullOrWhiteSpace(msg) ? string.Empty : string.Format("{0}:  {1}", GetLogTimeStamp(), msg));
            });
        }

        /// <summary>
        /// Logs only an error when the provider or its AccountInfo is null; otherwise writes the
        /// account settings, then the signed-in operator and roles.
        /// </summary>
        public static void LogAccountInfo(IMeldaRixDataProvider sfprovider)
        {
            if (sfprovider == null)
            {
                LogErrorAsync("MeldaRix Data provider missing / null.");
                return;
            }

            if (sfprovider.AccountInfo == null)
            {
                LogErrorAsync("MeldaRix Account info missing / null.");
                return;
            }

            LogInformationAsync(string.Format("MeldaRix Subdomain:  {0} [{1}]",
                    sfprovider.AccountInfo.Subdomain, sfprovider.AccountInfo.AccountID));
            LogInformationAsync(string.Format("         AD Enabled:  {0}", sfprovider.AccountInfo.IsActiveDirectoryEnabled));
            // Zone and quota details are added only when the feature is on; for example HasQuotas
            // true with QuotaLimit 50 logs "Quotas Enabled:  True [ Default Quota Limit = 50 GB
            // ]".
            LogInformationAsync(string.Format("      Zones Enabled:  {0}{1}",
                sfprovider.AccountInfo.AreZonesEnabled,
                sfprovider.AccountInfo.AreZonesEnabled ? string.Format(" [ Default Zone ID = {0} ]", sfprovider.AccountInfo.DefaultZoneID) : string.Empty));
            LogInformationAsync(string.Format("     Quotas Enabled:  {0}{1}",
                sfprovider.AccountInfo.HasQuotas,
                sfprovider.AccountInfo.HasQuotas ? string.Format(" [ Default Quota Limit = {0} GB ]", sfprovider.AccountInfo.QuotaLimit) : string.Empty));

            LogInformationAsync(string.Format("  Logged-in User: {0} ", sfprovider.OperatorName));
            LogInformationAsync(string.Format("               Is Employee:  {0}", sfprovider.Roles.Employee));
            LogInformationAsync(string.Format("                 SSO Admin:  {0}", sfprovider.Roles.AdminSSO));
            LogInformationAsync(string.Format("    Can Select Folder Zone:  {0}", sfprovider.Roles.CanSelectFolderZone));
            LogInformationAsync(string.Format("      Can Select User Zone:  {0}", sfprovider.CanSelectUserZone));
        }
        #endregion

        #region Analytics

        /// <summary>
        /// Disables the connector rather than dropping it, so it stays in _analyticsConnector; with
        /// no connector yet, this only logs the message.
        /// </summary>
        private static void HandleAnalyticsSendError(Exception ex)
        {
            if (_analyticsConnector != null)
            {
                _analyticsConnector.IsEnabled = false;
            }

            Configuration.LogInformationAsync("* Google Analytics Connector Disabled due to handled exception. *");
        }

        /// <summary>
        /// Forwards hits raised through the Analytics.Analytics event to the connector; hits
        /// arriving before the connector exists, or with null args, are dropped. The method is
        /// async void, so send failures are handled here by HandleAnalyticsSendError.
        /// </summary>
        private static async void AnalyticsOnAnalyticsEventReported(object sender, Analytics.AnalyticsHitArgs args)
        {
            if (_analyticsConnector == null || args == null)
            {
                return;
            }

            try
            {
                await _analyticsConnector.SendAsync(args.Hit, args.OptionalParams);
            }
            catch (Exception ex)
            {
                HandleAnalyticsSendError(ex);
            }
        }

        /// <summary>
        /// Checks the base key, the UMT key and the ClientID value in turn; any registry error
        /// counts as not present.
        /// </summary>
        public static bool IsAnalyticsIdRegSettingPresent()
        {
            try
            {
                return RegistryHelpers.RegKeyExists(MeldaRixBaseRegKey)
                && RegistryHelpers.RegKeyExists(UmtRegKey)
                && RegistryHelpers.RegValueExists(UmtRegKey, AnalyticsIDValueName);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the new client ID as its 16 raw bytes in a binary value, which
        /// LoadAnalyticsIDFromReg turns back into a Guid.
        /// </summary>
        public static void CreateAnalyticsIdRegistryValue()
        {
            Guid newClientId = JalvaRa.Analytics.GoogleAnalyticsClient.MakeNewClientID();

            byte[] idBytes = newClientId.ToByteArray();
            if (idBytes.Length > 0)
            {
                RegistryHelpers.SetRegValue(UmtRegKey, AnalyticsIDValueName, idBytes, RegistryValueKind.Binary);
            }
        }

        /// <summary>
        /// A missing value throws a registry CorruptedInstallationException; a value that is not a
        /// 16-byte array fails in the cast or in the Guid constructor.
        /// </summary>
        private static Guid LoadAnalyticsIDFromReg()
        {
            object brawKeyValue = RegistryHelpers.GetRegValue(UmtRegKey, AnalyticsIDValueName);

            if (brawKeyValue == null)
            {
                throw new CorruptedInstallationException(CorruptionCategory.Reg, new Exception("Failed to load Analytics ID from Registry."));
            }

            return new Guid((byte[])brawKeyValue);
        }

        /// <summary>
        /// If analytics has not yet been initialized, the size is kept and applied once the
        /// connector is built.
        /// </summary>
        public static void SetAnalyticsMainWindowSize(System.Windows.Size windowSize)
        {
            // Example: a 1024 by 768 window gives "1024x768"; the numbers use the current
            // culture's formatting.
            string size = string.Format(@"{0}x{1}", windowSize.Width, windowSize.Height);
            // The pending value is kept even when a connector exists, and the shared lock with
            // InitAnalytics keeps the size from being lost between the check and the hand-off.
            lock (_analyticsLock)
            {
                _pendingWindowSize = size;
                if (_analyticsConnector != null)
                {
                    _analyticsConnector.WindowSize = size;
                }
            }
        }

        /// <summary>
        /// A null connector here is caught and disables analytics instead of throwing.
        /// </summary>
        public static async void SendLoginEventAsync(MeldaRixRestApiWrapper api = null)
        {
            // The send runs on a thread-pool task and the method is async void, so the caller
            // neither waits nor sees errors. Account properties are set from api, which may be
            // null, before the Account_Login hit is sent with no optional parameters.
            await Task.Run(async () =>
            {
                try
                {
                    _analyticsConnector.SetAccountProperties(api);

                    var loginHit = new JalvaRa.Analytics.EventHit(
                        Analytics.EventCategory.Account.ToString(),
                        Analytics.EventAction.Account_Login.ToString());

                    await _analyticsConnector.SendAsync(loginHit, JalvaRa.Analytics.OptionalHitParameters.None);
                }
                catch (Exception ex)
                {
                    HandleAnalyticsSendError(ex);
                }
            });
        }

        /// <summary>
        /// Same as SendLoginEventAsync, but sends the Account_ReAuth action.
        /// </summary>
        public static async void SendReAuthEventAsync(MeldaRixRestApiWrapper api = null)
        {
            await Task.Run(async () =>
            {
                try
                {
                    _analyticsConnector.SetAccountProperties(api);

                    var loginHit = new JalvaRa.Analytics.EventHit(
                        Analytics.EventCategory.Account.ToString(),
                        Analytics.EventAction.Account_ReAuth.ToString());

                    await _analyticsConnector.SendAsync(loginHit, JalvaRa.Analytics.OptionalHitParameters.None);
                }
                catch (Exception ex)
                {
                    HandleAnalyticsSendError(ex);
                }
            });
        }

        #endregion

        #region Entropy Settings
        /// <summary>
        /// Uses the entropy loaded by Initialize; before that, the provider receives null.
        /// </summary>
        public static ProtectedDataProvider GetProtectedDataProvider()
        {
            return new ProtectedDataProvider(_entropy);
        }

        public static bool IsEntropyRegSettingPresent()
        {
            try
            {
                return RegistryHelpers.RegKeyExists(MeldaRixBaseRegKey)
                && RegistryHelpers.RegKeyExists(UmtRegKey)
                && RegistryHelpers.RegValueExists(UmtRegKey, EntropyValueName);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Makes sure the keys exist, then stores a fresh string from
        /// RandomNumberGenerator.GetRandomString(64) as the entropy value;
        /// LoadEntropySettingsFromReg decodes it to bytes on the next Initialize.
        /// </summary>
        public static void CreateEntropyRegSetting()
        {
            CheckRegistryBaseKeys();

            string saltVal = RandomNumberGenerator.GetRandomString(64);
            RegistryHelpers.SetRegValue(UmtRegKey, EntropyValueName, saltVal, RegistryValueKind.String);
        }

        /// <summary>
        /// A missing value throws a registry CorruptedInstallationException, which Initialize wraps
        /// again; the stored string is turned into bytes by
        /// RandomNumberGenerator.UrlTokenDecodeString.
        /// </summary>
        private static void LoadEntropySettingsFromReg()
        {
            object brawKeyValue = RegistryHelpers.GetRegValue(UmtRegKey, EntropyValueName);

            if (brawKeyValue == null)
            {
                throw new CorruptedInstallationException(CorruptionCategory.Reg, new Exception("Failed to load entropy value from Registry."));
            }

            _entropy = RandomNumberGenerator.UrlTokenDecodeString((string)brawKeyValue);
        }

        #endregion // Entropy Settings

        #region Simulations

        /// <summary>
        /// Builds umt.sim in the app data folder, or umt_&lt;job&gt;.sim for a named job; for
        /// example "nightly" gives umt_nightly.sim. Path.ChangeExtension replaces any dotted tail
        /// of the name, so job "a.b" gives umt_a.sim.
        /// </summary>
        public static string GetSimulationFilePath(string jobname = null)
        {
            string umtSimName = "umt";
            if (!string.IsNullOrEmpty(jobname))
            {
                umtSimName += string.Format(@"_{0}", jobname);
            }

            return Path.Combine(AppDataDirectory, Path.ChangeExtension(umtSimName, SimulationFileExtension));
        }

        #endregion // Simulations

        #region Results
        /// <summary>
        /// Returns every file in the Results folder regardless of extension; Directory.GetFiles
        /// throws if the folder is missing.
        /// </summary>
        public static System.Collections.Generic.ICollection<string> GetResultsFiles()
        {
            return Directory.GetFiles(ResultsFolderPath);
        }

        /// <summary>
        /// Load available UmtSyncRunResult files
        /// </summary>
        public static System.Collections.Generic.Dictionary<UmtSyncRunResult, string> LoadResults()
        {
            System.Collections.Generic.Dictionary<UmtSyncRunResult, string> outDict = null;
            System.Collections.Generic.ICollection<string> umtResults = Configuration.GetResultsFiles();

            if (umtResults == null)
            {
                outDict = new System.Collections.Generic.Dictionary<UmtSyncRunResult, string>(0);
            }
            else
            {
                outDict = new System.Collections.Generic.Dictionary<UmtSyncRunResult, string>(umtResults.Count);
                // Files for which UmtSyncRunResult.LoadJson returns null are skipped; each loaded
                // result maps to the path it came from.
                foreach (string res in umtResults)
                {
                    UmtSyncRunResult resDto = UmtSyncRunResult.LoadJson(res);
                    if (resDto != null)
                    {
                        outDict.Add(resDto, res);
                    }
                }
            }

            return outDict;
        }

        #endregion

        #region Emergency ADLink Reset
        /// <summary>
        /// Opens the UMT key under HKEY_CURRENT_USER for reading only. Returns true whenever the
        /// value exists, even when it is not a string, in which case dataValue is null; a missing
        /// key, a missing value or any error returns false.
        /// </summary>
        public static bool IsAdLinkResetRegistryValuePresent(out string dataValue)
        {
            dataValue = null;
            try
            {
                using (RegistryKey umtKey = Registry.CurrentUser.OpenSubKey(UmtRegKey,
                    RegistryKeyPermissionCheck.Default, RegistryRights.ExecuteKey))
                {
                    object v = umtKey?.GetValue(ADLinkResetValueName, null);

                    if (v == null)
                    {
                        return false;
                    }

                    dataValue = v as string;
                    return true;
                }
            }
            catch
            {
                dataValue = null;
                return false;
            }

        }

        /// <summary>
        /// Opens the key writable; a missing key makes this a no-op.
        /// </summary>
        public static void ClearEnableADLinkResetRegSetting()
        {
            using (RegistryKey ceKey = Registry.CurrentUser.OpenSubKey(UmtRegKey, true))
            {
                if (ceKey == null)
                {
                    return;
                }

                // This DeleteValue overload throws when the value is absent, so the value should
                // be known to exist, for example through IsAdLinkResetRegistryValuePresent.
                ceKey.DeleteValue(ADLinkResetValueName);
            }
        }
        #endregion // Emergency ADLink Reset
    }
}
