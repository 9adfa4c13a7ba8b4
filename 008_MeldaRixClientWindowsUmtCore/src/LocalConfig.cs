using System;
using System.Security.Cryptography;
using Microsoft.Win32;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.ViewModels;

namespace MeldaRix.Client.Windows.Umt.Core
{
    /// <summary>
    /// Class for managing user settings on the local machine.
    /// </summary>
    /// <remarks>
    /// This could potentially grow into a full-fledged
    /// interface
    /// </remarks>
    public class LocalConfig
    {
        /// <summary>
        /// Every setting lives as a value under this one key in HKEY_CURRENT_USER, so each is per
        /// Windows user.
        /// </summary>
        public const String UserSettingsRegRelPath = @"Software\Obrotro\MeldaRix\UMT";

        /// <summary>
        /// Key name for MeldaRix Subdomain Registry value.
        /// </summary>
        public const String MeldaRixSubdomainValName = @"MeldaRixSubdomain";

        /// <summary>
        /// Key name for MeldaRix UserName Registry value.
        /// </summary>
        public const String MeldaRixUserNameValName = @"MeldaRixUser";
        /// <summary>
        /// Key name for Domain auto-connect Registry value.
        /// </summary>
        public const String DomainAutoConnectValName = @"AutoConnectDomainAutoConnectValName";

        public const string WinHeightValName = @"WindowHeight";

        public const string WinWidthValName = @"WindowWidth";

        public const string WinMaximizedValName = @"WindowMaximized";

        /// <summary>
        ///  Key name for EnableProcessingDiagnosticLogging Setting
        /// </summary>
        public const string EnableProcessingDiagnosticLoggingValName = "EnableProcessingDiagnosticLogging";

        /// <summary>
        /// Key name for EnableDebugLogging Setting
        /// </summary>
        public const string EnableDebugLevelLoggingValName = "EnableDebugLevelLogging";

        /// <summary>
        /// Key name for EnableADDiagnostics
        /// </summary>
        public const string EnableADDiagnosticsValName = "EnableADDiagnostics";

        /// <summary>
        /// Key name for ApiLongRequestTimeoutMs
        /// </summary>
        public const String ApiLongRequestTimeoutValName= "ApiLongRequestTimeout";

        /// <summary>
        /// Key name for NumberOfDaysToRetainZip
        /// </summary>
        public const String NumberOfDaysToRetainZipValName = "NumberOfDaysToRetainZip";

        /// <summary>
        /// Used both when the value is missing and when reading it fails.
        /// </summary>
        private const int DefaultNumberOfDaysToRetainZip = 7;

        private static IUmtLoggingProvider logger;
        private static IUmtLoggingProvider Logger
        {
            get
            {
                // Resolved lazily and only once found; when no locator is set this stays null and
                // a later Report call in a catch block throws NullReferenceException.
                if (logger == null)
                {
                    logger = ServiceLocator.Current?.GetInstance<IUmtLoggingProvider>();
                }
                return logger;
            }
        }

        /// <summary>
        /// Saves the MeldaRix subdomain to the local machine's registry.
        /// </summary>
        /// <param name="subdomain"></param>
        public static void SaveMeldaRixSubdomain(string subdomain)
        {
            try
            {
                // CreateSubKey opens the key or creates it, so a first save works on a machine
                // with no settings yet.
                using (var hkcu = Registry.CurrentUser.CreateSubKey(UserSettingsRegRelPath))
                {
                    if (hkcu != null)
                        hkcu.SetValue(MeldaRixSubdomainValName, subdomain, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged but not rethrown, so saving settings never interrupts the
                // caller.
                Logger.Report(ex, "Error saving MeldaRix Subdomain", false);
            }
        }
        
        /// <summary>
        /// Gets the MeldaRix Subdomain from the local machine's registry.
        /// </summary>
        /// <returns></returns>
        public static string LoadMeldaRixSubdomain()
        {
            // Stays empty when the key or value is missing, or when loading fails.
            var sfSubdomain = string.Empty;
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    if (key != null)
                        sfSubdomain = (string) key.GetValue(MeldaRixSubdomainValName, string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error loading MeldaRix Subdomain.", false);
            }
            return sfSubdomain;
        }

        /// <summary>
        /// Saves the MeldaRix UserName to the local machine's registry.
        /// </summary>
        /// <param name="sfUserName"></param>
        public static void SaveMeldaRixUserName(string sfUserName)
        {
            try
            {
                using (var hkcu = Registry.CurrentUser.CreateSubKey(UserSettingsRegRelPath))
                {
                    // ReSharper disable once PossibleNullReferenceException
                    if (hkcu != null)
                        hkcu.SetValue(MeldaRixUserNameValName, sfUserName, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error saving MeldaRix UserName", false);
            }
        }

        /// <summary>
        /// Loads the MeldaRix UserName from the local machine's registry.
        /// </summary>
        /// <returns></returns>
        public static string LoadMeldaRixUserName()
        {
            var sfUserName = string.Empty;
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    // ReSharper disable once PossibleNullReferenceException
                    if (key != null)
                        sfUserName = (string) key.GetValue(MeldaRixUserNameValName, string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error loading MeldaRix UserName", false);
            }
            return sfUserName;
        }

        /// <summary>
        /// Saves the Domain auto-connect setting to the local machine's registry.
        /// </summary>
        /// <param name="autoconnect"></param>
        public static void SaveDomainAutoConnect(bool autoconnect)
        {
            try
            {
                using (var hkcu = Registry.CurrentUser.CreateSubKey(UserSettingsRegRelPath))
                {
                    if (hkcu != null)
                        hkcu.SetValue(DomainAutoConnectValName, Convert.ToString(autoconnect), RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error saving Domain auto-connect setting", false);
            }
        }

        /// <summary>
        /// Loads the Domain auto-connect setting from the local machine's registry.
        /// </summary>
        /// <returns></returns>
        public static bool LoadDomainAutoConnect()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    // ReSharper disable once PossibleNullReferenceException
                    return key != null && Convert.ToBoolean(key.GetValue(DomainAutoConnectValName, false));
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error loading Domain auto-connect setting.", false);
                return false;
            }
        }

        /// <summary>
        /// Saves the EnableProcessingDiagnosticLogging setting to the local machine's registry.
        /// </summary>
        /// <param name="newval"></param>
        public static void SaveEnableProcessingDiagnosticLogging(bool newval)
        {
            
            try
            {
                using (var hkcu = Registry.CurrentUser.CreateSubKey(UserSettingsRegRelPath))
                {
                    
                    if (hkcu == null)
                    { return; }

                    hkcu.SetValue(
                        EnableProcessingDiagnosticLoggingValName,
                        Convert.ToString(newval),
                        RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error saving Enable Processing Diagnostic Logging setting", false);
            }
        }
        /// <summary>
        /// Gets the setting for "Capture Processing Diagnostics Logging Job File" from the local machine's registry.
        /// </summary>
        /// <returns></returns>
        public static bool LoadEnableProcessingDiagnosticLogging()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    return key != null && Convert.ToBoolean(
                               key.GetValue(EnableProcessingDiagnosticLoggingValName, false));
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error loading Enable Processing Diagnostic Logging setting", false);
                return false;
            }
        }

        /// <summary>
        /// Saves the Enable Debug level logging setting to the local machine's registry.
        /// </summary>
        /// <param name="newval"></param>
        public static void SaveEnableDebugLevelLogging(bool newval)
        {
            try
            {
                using (var hkcu = Registry.CurrentUser.CreateSubKey(UserSettingsRegRelPath))
                {
                    // Unlike the other savers this has no null check; a null key throws
                    // NullReferenceException, which is then caught and logged.
                    hkcu.SetValue(
                        EnableDebugLevelLoggingValName,
                        Convert.ToString(newval),
                        RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error saving Enable Debug Level Logging setting", false);
            }

        }
        /// <summary>
        /// Gets the Debug Level Logging setting from the local machine's registry.
        /// </summary>
        /// <returns></returns>
        public static bool LoadEnableDebugLevelLogging()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    return key != null && Convert.ToBoolean(
                        key.GetValue(EnableDebugLevelLoggingValName, false));
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error loading Enable Debug Level Logging setting", false);
                return false;
            }
        }

        /// <summary>
        /// Saves the Enable ADDiagnostics setting to the local machine's registry.
        /// </summary>
        /// <param name="newval"></param>
        public static void SaveEnableADDiagnostics(bool newval)
        {
            
            try
            {
                using (var hkcu = Registry.CurrentUser.CreateSubKey(UserSettingsRegRelPath))
                {
                    if (hkcu == null)
                        return;

                    hkcu.SetValue(
                            EnableADDiagnosticsValName,
                            Convert.ToString(newval),
                            RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error saving Enable AD Diagnostic Logging setting", false);
            }
        }
        /// <summary>
        /// Gets the Enable ADDiagnostics setting from the local machine's registry.
        /// </summary>
        /// <returns></returns>
        public static bool LoadEnableADDiagnostics()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    // ReSharper disable once PossibleNullReferenceException
                    return key != null && Convert.ToBoolean(key.GetValue(EnableADDiagnosticsValName, false));
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error loading Enable AD Diagnostic Logging setting.", false);
                return false;
            }
        }

        /// <summary>
        /// Saves the Api Long Request Timeout to the local machine's registry.
        /// </summary>
        /// <param name="timeoutMs"></param>
        public static void SaveApiLongRequestTimeout(Int32 timeoutMs)
        {
            try
            {
                using (var hkcu = Registry.CurrentUser.CreateSubKey(UserSettingsRegRelPath))
                {
                    // Stored as a DWORD, unlike the boolean settings, which are strings.
                    if(hkcu != null)
                        hkcu.SetValue(
                            ApiLongRequestTimeoutValName,
                            timeoutMs,
                            RegistryValueKind.DWord);
                }                    
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error saving API Long Request Timeout setting.", false);
            }
        }
        /// <summary>
        /// Gets the Api Long Request Timeout Setting
        /// </summary>
        /// <returns>NULL if setting is undefined or fails to load</returns>
        public static Int32? LoadApiLongRequestTimeout()
        {
            Int32 val;
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    if (key == null) return null;

                    // -1 marks "not set". Zero, negative and missing values all yield null, so
                    // callers fall back to their default, for example
                    // Globals.ApiLongRequestTimeoutDefaultMs = 600000 ms.
                    val = Convert.ToInt32(key.GetValue(ApiLongRequestTimeoutValName, -1));
                    return val > 0 ? val : (Int32?) null;
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error loading API Long Request Timeout setting.", false);
                return null;
            }
        }

        public static Int32 LoadNumberOfDaysToRetainZip()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    if (key == null) return DefaultNumberOfDaysToRetainZip;

                    // No range check: a stored 0 or a negative value is returned as is.
                    return Convert.ToInt32(key.GetValue(NumberOfDaysToRetainZipValName, DefaultNumberOfDaysToRetainZip));
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, "Error loading number of days to retain zip files", false);
                return DefaultNumberOfDaysToRetainZip;
            }
        }
    }
}
