/*
 * UI-thread dispatch: queue actions with an optional UiDispatcherPriority, run one awaitably with
 * a bool result, and check initialization.
 */
using System;
using System.Threading.Tasks;

namespace MeldaRix.Client.Core.Services
{
    public interface IUIDispatcherService
    {
        void CheckBeginInvokeOnUI(Action action);

        void CheckBeginInvokeOnUI(Action action, UiDispatcherPriority priority);

        Task<bool> RunAsync(Action action);

        bool IsInitialized();
    }

    public enum UiDispatcherPriority
    {
        Low,
        Normal,
        High
    }
}
