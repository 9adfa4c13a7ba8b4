#region using

using System;
using System.Threading;
using System.Threading.Tasks;
using NullGuardEx;

#endregion

namespace MeldaRix.Client.Core
{
  /// <summary>
  /// Blocks the calling thread until async work finishes, by waiting on an event the work sets when
  /// it completes.
  /// </summary>
  public static class TaskWaiter
  {
    public static void Wait([CheckNullAttribute] Func<Task> task)
    {
      if (task == null) throw new ArgumentNullException("task", "[NullGuardEx] task is null.");

			var resetEvent = new ManualResetEvent(false);
      Task.Factory.StartNew(async () =>
      {
        // If task() throws, Set is never reached and WaitOne below blocks forever.
        await task();
        resetEvent.Set();
      }).ConfigureAwait(false);
      resetEvent.WaitOne();
      resetEvent.Dispose();

    }

    public static T Wait<T>([CheckNullAttribute] Func<Task<T>> task)
    {
      if (task == null) throw new ArgumentNullException("task", "[NullGuardEx] task is null.");

			var resetEvent = new ManualResetEvent(false);
      T result = default(T);
      Task.Factory.StartNew(async () =>
      {
        result = await task();
        resetEvent.Set();
      }).ConfigureAwait(false);
      resetEvent.WaitOne();
      resetEvent.Dispose();
      return result;
    }
  }
}
