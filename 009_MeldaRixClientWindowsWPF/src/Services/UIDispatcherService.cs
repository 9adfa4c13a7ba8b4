/*
 * Runs actions on the WPF UI thread through MvvmLight's DispatcherHelper, calling them inline when
 * already on that thread and queuing them on its dispatcher otherwise. DispatcherHelper must be
 * initialized first, and IsInitialized reports whether it is.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Threading;
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.Windows.WPF.Services
{
	/// <summary>
	/// A wrapper around MvvmLight's <see cref="DispatcherHelper"/>. Also see <see cref="IUIDispatcherService"/> for explanation. 
	/// </summary>
	public class UIDispatcherService : IUIDispatcherService
	{
		public void CheckBeginInvokeOnUI(System.Action action)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(action);
		}

		public void CheckBeginInvokeOnUI(System.Action action, UiDispatcherPriority priority)
		{
			// The priority is mapped to UiThreadPriority and then cast by number onto
			// DispatcherPriority.
			if (DispatcherHelper.UIDispatcher.CheckAccess()) action(); else DispatcherHelper.UIDispatcher.BeginInvoke(action, (System.Windows.Threading.DispatcherPriority)ToThreadPriority(priority));
		}

		/// <summary>
		/// The task tells whether the action ran: false for a null action or an aborted dispatcher
		/// operation, and true when it ran inline or the operation completed.
		/// </summary>
		public Task<bool> RunAsync(System.Action action)
		{
			if (action == null)
				return Task.FromResult(false);

			if (DispatcherHelper.UIDispatcher == null)
				throw new System.InvalidOperationException("The DispatcherHelper is not initialized");

			if (DispatcherHelper.UIDispatcher.CheckAccess())
			{
				action();
				return Task.FromResult(true);
			}

            var dispatcherOperation = DispatcherHelper.UIDispatcher.BeginInvoke(action);
			var waiter = new TaskCompletionSource<bool>();
			dispatcherOperation.Aborted += (s, e) => waiter.TrySetResult(false);
			dispatcherOperation.Completed += (s, e) => waiter.TrySetResult(true);
			// Checked after the handlers are attached, in case the operation finished before that;
			// TrySetResult ignores a second result.
			if (dispatcherOperation.Status == System.Windows.Threading.DispatcherOperationStatus.Completed)
				waiter.TrySetResult(true);
			else if (dispatcherOperation.Status == System.Windows.Threading.DispatcherOperationStatus.Aborted)
				waiter.TrySetResult(false);
			return waiter.Task;
		}

		public bool IsInitialized()
		{
			return DispatcherHelper.UIDispatcher != null;
		}

		/// <summary>
		/// Any value other than Normal or High maps to Low.
		/// </summary>
		private UiThreadPriority ToThreadPriority(UiDispatcherPriority priority)
		{
			switch(priority)
			{
				case UiDispatcherPriority.Normal:
					return UiThreadPriority.Normal;
				case UiDispatcherPriority.High:
					return UiThreadPriority.High;
				default:
					return UiThreadPriority.Low;
			}
		}
	}
}
