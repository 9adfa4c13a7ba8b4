/*
 * Reports Windows 7 by checking for the NT platform with OS version 6.1.
 */
using System;

namespace MeldaRix.Client.Windows.WPF.Helpers
{
    public static class EnvironmentHelpers
    {
        public static bool IsWin7() => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1;
    }
}
