using System;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace MeldaRix.Lorroro
{
    /// <summary>
    ///     Abstracts retrieving/storing variables in the local registry.
    /// </summary>
    public class LocalConfig
    {
        /// <summary>
        ///     The registry path to the current user's subkey.
        /// </summary>
        public const string UserSettingsRegRelPath = @"Software\Obrotro\MeldaRix\UMT";

        /// <summary>
        ///     The value name for the MeldaRix account URL setting.
        /// </summary>
        public const string AccountUrlValName = @"AccountUrl";

        /// <summary>
        ///     The value name for the MeldaRix user name settings.
        /// </summary>
        public const string MeldaRixUserValName = @"MeldaRixUser";

        /// <summary>
        ///     The value name for the AD domain auto-connect setting.
        /// </summary>
        public const string DomainAutoConnectValName = @"AutoConnectDomainAutoConnectValName";

        /// <summary>
        ///     The value name for storing the window height of the user interface.
        /// </summary>
        public const string WinHeightValName = @"WindowHeight";

        /// <summary>
        ///     The value name for storing the window width of the user interface.
        /// </summary>
        public const string WinWidthValName = @"WindowWidth";

        /// <summary>
        ///     The value name for storing if the window was maximized when the user last ran UMT.
        /// </summary>
        public const string WinMaximizedValName = @"WindowMaximized";

        /// <summary>
        ///     Whether to enable processor diagnostic logging or not.
        /// </summary>
        public const string EnableProcessingDiagnosticLoggingValName = @"EnableProcessingDiagnosticLogging";

        /// <summary>
        ///     Whether to enable Active Directory diagnostic logging or not.
        /// </summary>
        public const string EnableADDiagnosticsValName = @"EnableADDiagnostics";

        /// <summary>
        ///     API Long Request Timeout.
        /// </summary>
        public const string ApiLongRequestTimeoutValName = @"ApiLongRequestTimeout";
        
        /// <summary>
        ///     Stores the specified URL to the local registry.
        ///     OK to pass NULL or Empty.
        /// </summary>
        public static void SaveAccountUrl(string url)
        {
            // Failures are logged and swallowed, so a setting that cannot be written is simply
            // lost and the caller is never told.
            try
            {
                // CreateSubKey opens the key, or creates it if it is missing, under
                // HKEY_CURRENT_USER, so the setting is per Windows user.
                using (RegistryKey reghand = Registry.CurrentUser.CreateSubKey(UserSettingsRegRelPath))
                {
                    if (reghand != null)
                    {
                        // Passing null here makes SetValue throw, which the catch below logs, so a
                        // null URL leaves the previous value unchanged.
                        reghand.SetValue(AccountUrlValName, url, RegistryValueKind.String);
                    }
                }
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync(string.Format("Error saving Account URL.\n{0}", ex.Message), "SaveAccountUrl", exception: ex.ToString());
                // oh well
            }
        }

        /// <summary>
        ///     Loads the specified URL from the local registry.  Returns an empty string if the URL is not set.
        /// </summary>        
        public static string LoadAccountUrl()
        {
            // Empty is also the result when the key is missing or the read fails, so callers
            // cannot tell "not set" apart from "error".
            string retVal = string.Empty;
            try
            {
                // OpenSubKey returns null rather than throwing when the key has never been
                // created, for example before the first save.
                using (RegistryKey reghand = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    if (reghand != null)
                    {
                        // The cast throws if the value was stored with a non-string kind; the
                        // catch turns that into an empty result.
                        retVal = (string)reghand.GetValue(AccountUrlValName, string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync(string.Format("Error loading Account URL.\n{0}", ex.Message), "LoadAccountUrl", exception: ex.ToString());
                // oh well
            }
            return retVal;
        }

        /// <summary>
        ///     Stores the specified MeldaRix username to the local registry.
        ///     OK to pass NULL or Empty.
        /// </summary>
        public static void SaveMeldaRixUser(string sfuser)
        {
            try
            {
                using (RegistryKey reghand = Registry.CurrentUser.CreateSubKey(UserSettingsRegRelPath))
                {
                    if (reghand != null)
                    {
                        reghand.SetValue(MeldaRixUserValName, sfuser, RegistryValueKind.String);
                    }
                }
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync(string.Format("Error saving MeldaRix User.\n{0}", ex.Message), "SaveMeldaRixUser", exception: ex.ToString());
                // oh well
            }
        }

        /// <summary>
        ///     Loads the specified MeldaRix user from the local registry.  Returns an empty string if the user is not set.
        /// </summary>        
        public static string LoadMeldaRixUser()
        {
            string retVal = string.Empty;
            try
            {
                using (RegistryKey reghand = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    if (reghand != null)
                    {
                        // The cast throws if the value was stored with a non-string kind; the
                        // catch turns that into an empty result.
                        retVal = (string)reghand.GetValue(MeldaRixUserValName, string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync(string.Format("Error loading MeldaRix User.\n{0}", ex.Message), "LoadMeldaRixUser", exception: ex.ToString());
                // oh well
            }
            return retVal;
        }

        /// <summary>
        ///     Stores/overwrites an OS-level setting (to determine whether a domain should be auto-connected at launch).
        /// </summary>        
        public static void SaveDomainAutoConnect(bool autoconnect)
        {
            try
            {
                using (RegistryKey reghand = Registry.CurrentUser.CreateSubKey(UserSettingsRegRelPath))
                {
                    if (reghand != null)
                    {
                        // Booleans are stored as the strings "True" or "False" so that
                        // Convert.ToBoolean can parse them back on load.
                        reghand.SetValue(DomainAutoConnectValName, Convert.ToString(autoconnect), RegistryValueKind.String);
                    }
                }
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync(string.Format("Error saving Domain auto-connect setting.\n{0}", ex.Message), "SaveDomainAutoConnect", exception: ex.ToString());
                // oh well
            }
        }


        /// <summary>
        ///     Loads the locally-stored OS-level setting regarding whether to auto-connect to a domain at launch.  
        ///     Returns the default value (false) if no setting is stored.
        /// </summary>
        public static bool LoadDomainAutoConnect()
        {
            try
            {
                using (RegistryKey reghand = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    if (reghand == null)
                    {
                        return false;
                    }

                    // Convert.ToBoolean accepts "True"/"False" in any case; any other string
                    // throws FormatException, and the catch then returns false.
                    return Convert.ToBoolean(reghand.GetValue(DomainAutoConnectValName, false));
                }
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync(string.Format("Error loading Domain auto-connect setting.\n{0}", ex.Message), "LoadDomainAutoConnect", exception: ex.ToString());
                // oh well

                return false;
            }
        }


        /// <summary>
        ///     Stores/overwrites the OS-level Enable Processing Diagnostics setting for a user.
        /// </summary>        
        public static void SaveEnableProcessingDiagnosticLogging(bool newval)
        {
            try
            {
                using (RegistryKey reghand = Registry.CurrentUser.CreateSubKey(UserSettingsRegRelPath))
                {
                    if (reghand == null)
                    {
                        return; // screw it
                    }

                    // Stored as the string "True" or "False"; the load side parses it with
                    // Convert.ToBoolean.
                    reghand.SetValue(EnableProcessingDiagnosticLoggingValName, Convert.ToString(newval), RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync(string.Format("Error saving Enable Processing Diagnostic Logging setting.\n{0}", ex.Message), "SaveEnableProcessingDiagnosticLogging", exception: ex.ToString());
                // oh well
            }
        }

        /// <summary>
        ///     Loads the locally-stored OS-level setting regarding whether to emit processor diagnostics.  
        ///     Returns the default value (false) if no setting is stored.
        /// </summary>
        public static bool LoadEnableProcessingDiagnosticLogging()
        {
            try
            {
                using (RegistryKey reghand = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    if (reghand == null)
                    {
                        return false;  // dunno
                    }

                    // A string other than "True"/"False" throws here, and the catch turns that
                    // into false.
                    return Convert.ToBoolean(reghand.GetValue(EnableProcessingDiagnosticLoggingValName, false));
                }
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync(string.Format("Error loading Enable Processing Diagnostic Logging setting.\n{0}", ex.Message), "LoadEnableProcessingDiagnosticLogging", exception: ex.ToString());
                // oh well

                return false;
            }
        }
        
        /// <summary>
        ///     Stores/overwrites the OS-level Enable ADDiagnostics setting for a user.
        /// </summary>        
        public static void SaveEnableADDiagnostics(bool newval)
        {
            try
            {
                using (RegistryKey reghand = Registry.CurrentUser.CreateSubKey(UserSettingsRegRelPath))
                {
                    if (reghand == null)
                    {
                        return; // screw it
                    }

                    // Stored as the string "True" or "False"; the load side parses it with
                    // Convert.ToBoolean.
                    reghand.SetValue(EnableADDiagnosticsValName, Convert.ToString(newval), RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync(string.Format("Error saving Enable AD Diagnostic Logging setting.\n{0}", ex.Message), "SaveEnableADDiagnostics", exception: ex.ToString());
                // oh well
            }
        }

        /// <summary>
        ///     Loads the locally-stored OS-level setting regarding whether to emit AD diagnostics.  
        ///     Returns the default value (false) if no setting is stored.
        /// </summary>
        public static bool LoadEnableADDiagnostics()
        {
            try
            {
                using (RegistryKey reghand = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    if (reghand == null)
                    {
                        return false;  // dunno
                    }

                    // A string other than "True"/"False" throws here, and the catch turns that
                    // into false.
                    return Convert.ToBoolean(reghand.GetValue(EnableADDiagnosticsValName, false));
                }
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync(string.Format("Error loading Enable AD Diagnostic Logging setting.\n{0}", ex.Message), "LoadEnableADDiagnostics", exception: ex.ToString());
                // oh well

                return false;
            }
        }

        /// <summary>
        /// Save the "long" API request timeout.
        /// </summary>
        /// <param name="timeoutMs">The new long timeout, in milliseconds.</param>
        public static void SaveApiLongRequestTimeout(int timeoutMs)
        {
            try
            {
                using (RegistryKey reghand = Registry.CurrentUser.CreateSubKey(UserSettingsRegRelPath))
                {
                    if (reghand != null)
                    {
                        // Stored as a DWORD, not a string, so a zero or negative timeout is still
                        // written; the load side treats those as unset.
                        reghand.SetValue(ApiLongRequestTimeoutValName, timeoutMs, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync(string.Format("Error saving API Long Request Timeout setting.\n{0}", ex.Message), "SaveApiLongRequestTimeout", exception: ex.ToString());
                // oh well
            }
        }

        /// <summary>
        /// Load the "long" API request timeout.
        /// </summary>
        /// <returns>The stored API timeout if it exists and is positive, or null otherwise.</returns>
        public static int? LoadApiLongRequestTimeout()
        {
            try
            {
                using (RegistryKey reghand = Registry.CurrentUser.OpenSubKey(UserSettingsRegRelPath))
                {
                    if (reghand == null)
                    {
                        return null;  // dunno
                    }

                    // -1 is the default for a missing value, so that it falls into the "not
                    // positive" branch below.
                    int timeout = Convert.ToInt32(reghand.GetValue(ApiLongRequestTimeoutValName, -1));

                    // Zero, negative and missing values all give null. For example, 30000 stored
                    // gives 30000, while 0 stored gives null.
                    return timeout > 0 ? (int?)timeout : null;
                }
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync(string.Format("Error loading API Long Request Timeout setting.\n{0}", ex.Message), "LoadApiLongRequestTimeout", exception: ex.ToString());
                // oh well

                return null;
            }
        }
    }
}
