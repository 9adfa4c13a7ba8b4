/*
 * Builds a readable Windows version string from registry values, and reads the primary screen
 * size. GetOSVersion gets the version and build through GetRegistryValueObject6432, which calls
 * GetRegObj and retries in the 32-bit registry view. It then normalises the version with SafeParse
 * and maps major and minor numbers to a product name. Registry failures are logged and become
 * null. Any other failure falls back to Environment.OSVersion.VersionString.
 */
using System;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.ViewModels;
using System.Linq;

namespace MeldaRix.Client.Windows.Umt.Core
{
    public static class Utils
    {
        private const string OsVersionKeyName = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string OsVersionValueName = "CurrentVersion";
        private const string OsBuildValueName = "CurrentBuild";

        // Used for Windows 10+
        private const string OsCurrentMajorVersionNumberValueName = "CurrentMajorVersionNumber";
        private const string OsCurrentMinorVersionNumberValueName = "CurrentMinorVersionNumber";        

        /// <summary>
        /// Resolved once, when the class is first used; the null-conditional yields null when no
        /// service locator is current.
        /// </summary>
        private static IUmtLoggingProvider logger = ServiceLocator.Current?.GetInstance<IUmtLoggingProvider>();

        public static Size GetScreenSize()
        {
            try
            {
                // Through a lambda, so a missing WPF assembly (Mono) is caught here.
                return new Func<Size>(() => new Size(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight))();
            }
            catch
            {
                // Any failure reading the screen gives Size.Empty, so callers should check
                // IsEmpty.
                return Size.Empty;
            }
        }

        /// <summary>
        /// Returns an OS version string where the string contains a user friendly display name for the OS major version.
        /// If the OS is not one of a Windows named, formats the string using the string returned by Environment.OSVersion.VersionString
        /// </summary>
        public static string GetOSVersion()
        {
            try
            {
                string friendlyName = null;
                string platformName = null;
                // Reflects the operating system's bitness, not the current process's.
                string bitName = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";

                // Holds "major.minor", such as "10.0" or "6.3", or "0" when neither registry form
                // is found.
                var osShortVersion = GetOsVersionFromRegistry();
                var osBuild = GetOsBuildFromRegistry();                
                
                var ver = SafeParse(osShortVersion);

                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Win32Windows:
                        platformName = Environment.OSVersion.VersionString;
                        // On the Win9x platform the minor number picks the name: 0 gives 95, 10
                        // gives 98 or 98SE, 90 gives ME.
                        switch (ver.Minor)
                        {
                            case 0:
                                friendlyName = "95";
                                break;
                            case 10:
                                if(Environment.OSVersion.Version.Revision.ToString() == "2222")
                                {
                                    friendlyName = "98SE";
                                }
                                else
                                {
                                    friendlyName = "98";
                                }
                                break;
                            case 90:
                                friendlyName = "ME";
                                break;
                        }
                        break;
                    case PlatformID.Win32NT:
                        // With "6.1" and build "7601" this gives "Microsoft Windows NT
                        // 6.1.7601.0".
                        platformName = string.Format("Microsoft Windows NT {0}.{1}.0", osShortVersion, osBuild);

                        switch (ver.Major)
                        {
                            case 3:
                                friendlyName = "NT 3.51";
                                break;
                            case 4:
                                friendlyName = "NT 4.0";
                                break;
                            case 5:
                                friendlyName = ver.Minor == 0 ? "2000" : "XP";
                                break;
                            case 6:
                                // 6.0 is Vista, 6.1 is 7, 6.2 is 8, and any other 6.x minor is
                                // reported as 8.1.
                                friendlyName = ver.Minor == 0 ? "Vista" : ver.Minor == 1 ? "7" : ver.Minor == 2 ? "8" : "8.1";
                                break;
                            case 10:
                                // Every system whose registry reports major 10 is named "10".
                                friendlyName = "10";
                                break;
                        }
                        break;
                }

                // friendlyName stays null when the platform or major version matches no case.
                if(!string.IsNullOrEmpty(friendlyName))
                {
                    StringBuilder strBuilder = new StringBuilder("Windows ");
                    strBuilder.Append(friendlyName).Append(" ");
                    strBuilder.Append(bitName).Append(" ");

                    if(Environment.OSVersion.ServicePack != null)
                    {
                        strBuilder.Append(Environment.OSVersion.ServicePack).Append(" ");
                    }

                    // For example "Windows 7 64-bit Service Pack 1 (Microsoft Windows NT
                    // 6.1.7601.0)".
                    strBuilder.Append("(").Append(platformName).Append(")");
                    return strBuilder.ToString();
                }
                else
                {
                    // Unknown versions keep the runtime's own string, plus the bitness.
                    return string.Format("{0} {1}", Environment.OSVersion.VersionString, bitName);
                }
            }
            catch
            {
                return Environment.OSVersion.VersionString;
            }
        }

        public static Version SafeParse(string version)
        {
            Version ver;

            if (Version.TryParse(version, out ver))
            {
                if (ver.Build < 0) return new Version(ver.Major, ver.Minor, 0, 0);
                if (ver.Revision < 0) return new Version(ver.Major, ver.Minor, ver.Build, 0);
                return ver;
            }
            return new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Returns a registry value for the given key and value name, falling back to the 32-bit registry view
        /// </summary>
        private static object GetRegistryValueObject6432(RegistryKey baseKey, string key, string valueName)
        {            
            object result = null;

            try
            {
                // The first read uses the view the base key was opened with. A null result, either
                // a missing key or a missing value, triggers a second read.
                result = GetRegObj(baseKey, key, valueName);
                // Note, some reg values can only be found in 32bit registry, despite OS being x64
                if (result == null)
                {
                    // Any base key other than CurrentUser is treated as LocalMachine when the
                    // 32-bit view is reopened.
                    var name = baseKey == Microsoft.Win32.Registry.CurrentUser
                        ? RegistryHive.CurrentUser : RegistryHive.LocalMachine;

                    baseKey = RegistryKey.OpenBaseKey(name, RegistryView.Registry32);
                    result = GetRegObj(baseKey, key, valueName);
                }
            }
            catch (Exception)
            {
                // An exception is logged at Information level and the method returns null; it is
                // not rethrown.
                logger.Report("Error retrieving value from registry: " + valueName, Serilog.Events.LogEventLevel.Information);
            }
            
            return result;
        }

        private static string GetOsVersionFromRegistry()
        {
            var objVersion = GetRegistryValueObject6432(Microsoft.Win32.Registry.LocalMachine, OsVersionKeyName, OsVersionValueName) as string;
            // REG_DWORD values come back boxed as int, so "as int?" yields null when the value is
            // missing or of another type.
            int? majorVersion = GetRegistryValueObject6432(Microsoft.Win32.Registry.LocalMachine, OsVersionKeyName, OsCurrentMajorVersionNumberValueName) as int?;
            int? minorVersion = GetRegistryValueObject6432(Microsoft.Win32.Registry.LocalMachine, OsVersionKeyName, OsCurrentMinorVersionNumberValueName) as int?;

            // Windows 10+ has seperate major/minor keys for OS versions
            if(majorVersion.HasValue && minorVersion.HasValue)
            {
                return string.Format("{0}.{1}", majorVersion.Value, minorVersion.Value);
            }

            // Windows 7 and below - this value is just a string such as "6.3"
            return objVersion ?? "0";
        }

        private static string GetOsBuildFromRegistry()
        {
            // Returns null when the value is missing or is not a string.
            return GetRegistryValueObject6432(Microsoft.Win32.Registry.LocalMachine, OsVersionKeyName, OsBuildValueName) as string;            
        }

        /// <summary>
        /// Opens the subkey read-only, reads one value and closes the key. An exception at any step
        /// is logged and swallowed, and a missing key or value returns null.
        /// </summary>
        private static object GetRegObj(RegistryKey baseKey, string key, string valueName)
        {
            RegistryKey subKey = null;
            object result = null;

            try
            {
                subKey = baseKey.OpenSubKey(key);
            }
            catch (Exception)
            {
                logger.Report("Exception thrown opening registry key: " + key, Serilog.Events.LogEventLevel.Information);
            }

            if (subKey == null)
            {
                return null;
            }

            try
            {
                result = subKey.GetValue(valueName);
            }
            catch (Exception)
            {
                logger.Report("Exception thrown getting registry value, key: " + key + ", value: " + valueName, Serilog.Events.LogEventLevel.Information);
            }

            try
            {
                // The key is closed even when GetValue threw, because that exception was already
                // caught above.
                subKey.Close();
            }
            catch (Exception)
            {
                logger.Report("Unable to close registry key: " + (subKey?.Name ?? "null"), Serilog.Events.LogEventLevel.Information);
            }
            return result;
        }
    }
}
