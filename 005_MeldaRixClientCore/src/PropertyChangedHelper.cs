using System;
using System.Runtime.CompilerServices;
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.Core
{
    /// <summary>
    /// Helper methods to Test/Disable OnPropertyChanged
    /// </summary>
    public static class PropertyChangedHelper
    {
        /// <summary>
        /// Stays null until SetDispatcherService is called. Until then, notifications run on the
        /// calling thread.
        /// </summary>
        private static IUIDispatcherService dispatcherService = null;

        /// <summary>
        /// Default behavior for RaisePropertyChanged(), for ViewModels which support it.
        /// </summary>
        public static void NotifyOnUI(Action raiseEvent)
        {
            // Always dispatch on UI - seems to be how translators always worked in the desktop app,
            // Though there's definitely an argument to be made for not doing so.
            if (dispatcherService != null)
            {
                // Hands the raise to the dispatcher through CheckBeginInvokeOnUI, so the event may
                // fire after this method returns instead of inline.
                dispatcherService.CheckBeginInvokeOnUI(raiseEvent);
            }
            else
            {
                // Assume we're Running on UI 
                raiseEvent();
            }
            
        }

        /// <summary>
        /// Can be called with null to go back to raising events directly, for example in tests.
        /// </summary>
        public static void SetDispatcherService(IUIDispatcherService service)
        {
            dispatcherService = service;
        }
    }
}
