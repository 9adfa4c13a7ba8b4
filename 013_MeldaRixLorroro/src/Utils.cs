/*
 * Small helpers for the primary screen size and a readable Windows version string. GetOSVersion
 * reads the version and build from the LocalMachine registry, with the 32-bit view as a fallback,
 * and normalizes the version through SafeParse. It then maps platform and major/minor numbers to a
 * Windows name. Unknown versions and any exception fall back to
 * Environment.OSVersion.VersionString. The registry helpers log failures and return null instead
 * of throwing.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Text;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Utility methods.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Business Logic")]
    public static class Utils
    {
        /// <summary>
        /// The registry key and value names that the version and build helpers below read.
        /// </summary>
        private const string OsVersionKeyName = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string OsVersionValueName = "CurrentVersion";
        private const string OsBuildValueName = "CurrentBuild";
        private const string OsCurrentMajorVersionNumberValueName = "CurrentMajorVersionNumber";
        private const string OsCurrentMinorVersionNumberValueName = "CurrentMinorVersionNumber";

        /// <summary>
        /// Obtains the system's primary screen size in WPF units (Device Independent Pixel).
        /// </summary>
        public static Size GetScreenSize()
        {
            try
            {
                return new Size(SystemParameters.PrimaryScreenWidth,
                                SystemParameters.PrimaryScreenHeight);
            }
            catch
            {
                return Size.Empty;
            }
        }

        /// <summary>
        /// A more sophisticated version of <seealso cref="System.Environment.OSVersion"/>.VersionString
        /// </summary>
        /// <returns>Something more user friendly.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Code Readability")]
        public static string GetOSVersion()
        {
            try
            {
                string winVer = null;
                string winNtVer = null;
                string arch = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";

                string ver = GetOsVersionFromRegistry();
                string build = GetOsBuildFromRegistry();

                Version v = SafeParse(ver);

                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Win32Windows:
                        {
                            // This branch reports the runtime's own version string and picks the
                            // name from the minor number of the registry version.
                            winNtVer = Environment.OSVersion.VersionString;
                            switch (v.Minor)
                            {
                                case 0:
                                    winVer = "95";
                                    break;
                                case 10:
                                    winVer = Environment.OSVersion.Version.Revision.ToString() == "2222" ? "98SE" : "98";
                                    break;
                                case 90:
                                    winVer = "ME";
                                    break;
                                default:
                                    break;
                            }
                            break;
                        }
                    case PlatformID.Win32NT:
                        {
                            // Built from registry strings. For example, ver "10.0" and build
                            // "19045" give "Microsoft Windows NT 10.0.19045.0".
                            winNtVer = "Microsoft Windows NT " + ver + "." + build + ".0";
                            switch (v.Major)
                            {
                                case 3:
                                    winVer = "NT 3.51";
                                    break;
                                case 4:
                                    winVer = "NT 4.0";
                                    break;
                                case 5:
                                    winVer = v.Minor == 0 ? "2000" : "XP";
                                    break;
                                case 6:
                                    // Minor 0 is Vista, 1 is 7, 2 is 8, and any other minor falls
                                    // to "8.1".
                                    winVer = v.Minor == 0 ? "Vista" : (v.Minor == 1 ? "7" : (v.Minor == 2 ? "8" : "8.1"));
                                    break;
                                case 10:
                                    winVer = "10";
                                    break;
                                default:
                                    break;
                            }
                            break;
                        }
                    default:
                        break;
                }

                // A null or empty name means the version was not recognized, so only the runtime
                // string plus the architecture is returned.
                if (!string.IsNullOrEmpty(winVer))
                {
                    var winString = new StringBuilder("Windows");
                    winString.Append(winVer).Append(" ");
                    winString.Append(arch).Append(" ");
                    if (Environment.OSVersion.ServicePack != null)
                    {
                        winString.Append(Environment.OSVersion.ServicePack).Append(" ");
                    }
                    winString.Append("(").Append(winNtVer).Append(")");

                    return winString.ToString();
                }
                else
                {
                    return string.Concat(Environment.OSVersion.VersionString, " ", arch);
                }
            }
            catch
            {
                // Any exception while building the friendly string returns the runtime's version
                // string.
                return Environment.OSVersion.VersionString;
            }
        }

        /// <summary>
        /// Parse Environment.OsVersion.Version.ToString() taking into account undetermined build and revision.
        /// Trying to parse versions like '10.0.*' will fail. So this method corrects that, making it '10.0.0.0'.
        /// Parsing '10.0.10240.*' will be corrected to '10.0.10240.0' by this method.
        /// </summary>
        public static Version SafeParse(string version)
        {
            // For example, "10.0" parses with Build −1 and becomes 10.0.0.0. "10.0.10240" has
            // Revision −1 and becomes 10.0.10240.0. Null or unparsable text gives 0.0.0.0.
            Version v;
            if (Version.TryParse(version, out v))
            {
                if (v.Build < 0)
                {
                    return new Version(v.Major, v.Minor, 0, 0);
                }
                else if (v.Revision < 0)
                {
                    return new Version(v.Major, v.Minor, v.Build, 0);
                }

                return v;
            }

            return new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// First reads through the given base key. If that yields null, it reopens the hive in the
        /// 32-bit registry view and tries once more. Any base key other than CurrentUser is treated
        /// as LocalMachine. Exceptions are logged and null is returned.
        /// </summary>
        private static object GetRegistryValueObject6432(RegistryKey baseKey, string key, string valueName)
        {
            object obj = null;
            try
            {
                obj = GetRegObj(baseKey, key, valueName);

                // Try 32 bit registry view from Machine and User.
                if (obj == null)
                {
                    if (baseKey == Registry.CurrentUser)
                    {
                        baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                    }
                    else /* Assume LocalMachine */
                    {
                        baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    }

                    obj = GetRegObj(baseKey, key, valueName);
                }
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync("Error retrieving value from registry: " + valueName, ex: ex.ToString());
            }

            return obj;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Code Readability")]
        private static string GetOsVersionFromRegistry()
        {
            // If both the major and minor number values exist, they replace the CurrentVersion
            // string. For example, 10 and 0 give "10.0" whatever CurrentVersion holds.
            string ver = GetRegistryValueObject6432(Registry.LocalMachine, OsVersionKeyName, OsVersionValueName) as string;

            // GetValue returns these number values as boxed ints, so "as int?" yields null only
            // when a value is missing or has another type.
            int? n1 = GetRegistryValueObject6432(Registry.LocalMachine, OsVersionKeyName, OsCurrentMajorVersionNumberValueName) as int?;
            int? n2 = GetRegistryValueObject6432(Registry.LocalMachine, OsVersionKeyName, OsCurrentMinorVersionNumberValueName) as int?;
            if (n1.HasValue && n2.HasValue)
            {
                ver = string.Format("{0}.{1}", n1.Value, n2.Value);
            }

            return ver ?? "0";
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Code Readability")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Code Readability")]
        private static string GetOsBuildFromRegistry()
        {
            // Returns null when the value is missing or is not a string.
            return GetRegistryValueObject6432(Registry.LocalMachine, OsVersionKeyName, OsBuildValueName) as string;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Code Readability")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Code Readability")]
        private static object GetRegObj(RegistryKey baseKey, string key, string valueName)
        {
            // Opening the key, reading the value and closing the key each have their own try, so a
            // failed read still closes the key. A missing key or a failed open returns null right
            // away.
            RegistryKey osVerKey = null;
            object regObj = null;

            try
            {
                osVerKey = baseKey.OpenSubKey(key);
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync("Exception thrown opening registry key: " + key, ex: ex.ToString());
                return null;
            }

            if (osVerKey == null) return null;

            try
            {
                regObj = osVerKey.GetValue(valueName);
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync("Exception thrown getting registry value, key: " + key, ex: ex.ToString());
            }

            try
            {
                osVerKey.Close();
            }
            catch (Exception ex)
            {
                Configuration.LogErrorAsync("Unable to close registry key: " + (osVerKey != null ? osVerKey.Name : "null"), ex: ex.ToString());
            }

            return regObj;
        }
    }
}
