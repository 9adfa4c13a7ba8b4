using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Services.Analytics;

namespace MeldaRix.Client.Core.Actions
{
    /// <summary>
    /// Turns an async action into one whose outcome is returned as an ActionResult&lt;T&gt; rather
    /// than thrown, so callers can await it directly and then check Success.
    /// </summary>
    public class SafeAction<T>
    {
        /// <summary>
        /// Built once in the constructor; each call starts the wrapped action anew, so every await
        /// or Result read reruns the work.
        /// </summary>
        private readonly Func<Task<ActionResult<T>>> action;

        public SafeAction(Func<Task<T>> action)
        {
            // Because action() is called inside the async lambda's try, both a synchronous throw
            // and a faulted task end up as a failed result.
            this.action = async () =>
            {
                try
                {
                    return ActionResult<T>.Create(await action().ConfigureAwait(AppConfig.ContinueOnCapturedContext));
                }
                catch (Exception e)
                {
                    return ActionResult<T>.Create(e);
                }
            };
        }

        /// <summary>
        /// Blocks the calling thread until the action completes, and runs the action again on every
        /// read.
        /// </summary>
        public ActionResult<T> Result { get { return action().Result; } }

        [DebuggerStepThrough]
        public TaskAwaiter<ActionResult<T>> GetAwaiter()
        {
            // Exposing GetAwaiter is what lets instances be used directly with await.
            return action().GetAwaiter();
        }
    }

    public class SafeAction
    {
        private readonly Func<Task<ActionResult>> action;

        public SafeAction(Func<Task> action)
        {
            // Same capture as the generic form, producing a value-less ActionResult.
            this.action = async () =>
            {
                try
                {
                    await action().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    return ActionResult.Create();
                }
                catch (Exception e)
                {
                    return ActionResult.Create(e);
                }
            };
        }

        [DebuggerStepThrough]
        public TaskAwaiter<ActionResult> GetAwaiter()
        {
            return action().GetAwaiter();
        }
    }

    [DebuggerDisplay("Exception: {{Exception}}")]
    public class ActionResult
    {
        public readonly Exception Exception;
        public readonly ODataFeed<AsyncOperation> AsyncOperations;

        protected ActionResult(Exception exception = null)
        {
            // A scheduled-operation exception is not treated as failure: Exception stays null, so
            // Success and IsAsyncOperation are both true, with an empty feed when the exception
            // carries none.
            var ex = exception as AsyncOperationScheduledException;

            if (ex != null)
            {
                AsyncOperations = ex.ScheduledOperations ?? new ODataFeed<AsyncOperation>();
            }
            else
            {
                Exception = exception;
            }

        }

        public bool Success { get { return (Exception == null); } }

        public bool IsAsyncOperation {get { return AsyncOperations != null; }}
        /// <summary>
        /// Done also covers scheduled async operations, since those leave Exception null.
        /// </summary>
        public EventResult EventResult
        {
            get
            {
                if (!Success)
                {
                    return EventResult.Error;
                }
                else
                {
                    return EventResult.Done;
                }
            }
        }

        public static ActionResult Create(Exception exception = null)
        {
            return new ActionResult(exception);
        }

        public static ActionResult<T> Create<T>(T result, Exception exception = null)
        {
            return new ActionResult<T>(result, exception);
        }

        /// <summary>
        /// A failed result carries default(T), for example null for reference types or 0 for int.
        /// </summary>
        public static ActionResult<T> Create<T>(Exception exception = null)
        {
            return new ActionResult<T>(default(T), exception);
        }
    }

    [DebuggerDisplay("Success: {Success}")]
    public class ActionResult<T> : ActionResult
    {
        public readonly T Result;

        internal ActionResult(T result, Exception exception) : base(exception)
        {
            Result = result;
        }

        /// <summary>
        /// Hides the base Create overloads so ActionResult&lt;T&gt;.Create(x) yields the typed
        /// result; Create(null) here gives a success whose Result is default(T).
        /// </summary>
        public static new ActionResult<T> Create(T result)
        {
            return new ActionResult<T>(result, null);
        }

        public static new ActionResult<T> Create(Exception exception = null)
        {
            return new ActionResult<T>(default(T),exception);
        }

    }
}
