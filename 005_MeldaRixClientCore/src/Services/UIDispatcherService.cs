/*
 * Runs UI work directly on the calling thread and keeps a process-wide slot for the dispatcher the
 * app registers.
 */
using System;
using System.Threading.Tasks;

namespace MeldaRix.Client.Core.Services
{
    public class DefaultUIDispatcherService : IUIDispatcherService
    {
        public void CheckBeginInvokeOnUI(Action action)
        {
            // The action runs synchronously, so it has finished, or its exception has propagated,
            // before this method returns; the priority overload behaves the same.
            action();
        }

        public void CheckBeginInvokeOnUI(Action action, UiDispatcherPriority priority)
        {
            action();
        }

        public Task<bool> RunAsync(Action action)
        {
            // An exception from the action escapes RunAsync directly instead of faulting the
            // returned task.
            action();
            return Task.FromResult(true);
        }

        public bool IsInitialized()
        {
            return true;
        }
    }

    public static class UIDispatcherService
    {
        /// <summary>
        /// Null until Register is called; GetDispatcherService returns whatever was last
        /// registered, including null.
        /// </summary>
        private static IUIDispatcherService dispatcherService;

        public static IUIDispatcherService GetDispatcherService()
        {
            return dispatcherService;
        }

        public static void Register(IUIDispatcherService suppliedDispatcherService)
        {
            dispatcherService = suppliedDispatcherService;
        }
    }
}
