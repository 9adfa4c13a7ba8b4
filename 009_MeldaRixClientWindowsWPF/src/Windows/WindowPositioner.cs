using System;
using System.Linq;
using System.Windows;

namespace MeldaRix.Client.Windows.WPF.Windows
{
    /// <summary>
    /// Places new windows: the main window on the screen's centre, others on the centre of an open main window.
    /// </summary>
    public static class WindowPositioner
    {
        public static Type MainWindowType { get; set; }

        public static void Position(Window window)
        {
            var main = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.GetType() == MainWindowType && w.IsVisible);
            if (main != null && main != window)
            {
                window.Owner = main;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
    }
}
