/*
 * Runs an asynchronous operation to completion while blocking the calling thread, for callers that
 * cannot await. The operation is started inside a delegate passed to Task.Factory.StartNew, and a
 * ManualResetEvent signals when it has finished, whether normally or with an exception.
 */
#region using

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using NullGuardEx;

#endregion

namespace MeldaRix.Client.Core
{
  public static class TaskWaiter
  {
    public static void Wait([CheckNullAttribute] Func<Task> task)
    {
      if (task == null) throw new ArgumentNullException("task", "[NullGuardEx] task is null.");

			var resetEvent = new ManualResetEvent(false);
      ExceptionDispatchInfo error = null;
      Task.Factory.StartNew(async () =>
      {
        // If task() throws, the exception is captured and rethrown after WaitOne below.
        try
        {
          await task();
        }
        catch (Exception e)
        {
          // Capturing with ExceptionDispatchInfo lets the exception be rethrown on the waiting
          // thread with its original stack trace.
          error = ExceptionDispatchInfo.Capture(e);
        }
        finally
        {
          // Set in finally so that WaitOne below returns after a failure as well as after success.
          resetEvent.Set();
        }
      }).ConfigureAwait(false);
      resetEvent.WaitOne();
      resetEvent.Dispose();
      if (error != null) error.Throw();

    }

    public static T Wait<T>([CheckNullAttribute] Func<Task<T>> task)
    {
      if (task == null) throw new ArgumentNullException("task", "[NullGuardEx] task is null.");

			var resetEvent = new ManualResetEvent(false);
      // Stays default(T) only when task() throws, and in that case error.Throw runs before the
      // return.
      T result = default(T);
      ExceptionDispatchInfo error = null;
      Task.Factory.StartNew(async () =>
      {
        try
        {
          result = await task();
        }
        catch (Exception e)
        {
          error = ExceptionDispatchInfo.Capture(e);
        }
        finally
        {
          resetEvent.Set();
        }
      }).ConfigureAwait(false);
      resetEvent.WaitOne();
      resetEvent.Dispose();
      if (error != null) error.Throw();
      return result;
    }
  }
}
