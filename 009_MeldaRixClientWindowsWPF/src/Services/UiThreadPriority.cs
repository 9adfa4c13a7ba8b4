using System.Windows.Threading;

namespace MeldaRix.Client.Windows.WPF.Services
{
    /// <summary>
    /// Priorities of work sent to the UI thread, as dispatcher priorities.
    /// </summary>
    public enum UiThreadPriority
    {
        Low = DispatcherPriority.Background,
        Normal = DispatcherPriority.Normal,
        High = DispatcherPriority.Send
    }
}
