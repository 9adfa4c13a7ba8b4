using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace MeldaRix.Lorroro
{
    internal static class NativeMethods
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Removes the title-bar system menu (icon and close box); call once the window has a handle.
        /// </summary>
        internal static void RemoveSystemMenu(Window window)
        {
            var hwnd = new WindowInteropHelper(window).EnsureHandle();
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
