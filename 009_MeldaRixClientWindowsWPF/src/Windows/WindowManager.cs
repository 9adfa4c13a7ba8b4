using System.Windows;

namespace MeldaRix.Client.Windows.WPF.Windows
{
    /// <summary>
    /// Creates and shows the app's windows and keeps the primary window that hosts modal dialogs.
    /// </summary>
    public static class WindowManager
    {
        public static IPrimaryWindow CurrentWindow { get; set; }

        /// <summary>
        /// Shows a new window of type T; a non-null dataContext becomes its DataContext.
        /// </summary>
        public static T Show<T>(object dataContext) where T : Window, new()
        {
            var window = new T();
            if (dataContext != null)
            {
                window.DataContext = dataContext;
            }
            WindowPositioner.Position(window);
            window.Show();
            return window;
        }
    }
}
