/*
 * Extension helpers that flatten an exception's InnerException chain into an outermost-first
 * stack, join its messages into one trace, and classify exceptions as collection-modified or
 * cancellation errors. GetMessageTrace on an exception builds the stack and passes it to the stack
 * overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MeldaRix.Lorroro
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Recurses down InnerException, queuing outer before inner. For A→B→C the queue is A,B,C.
        /// Reversed, that is C,B,A, which the Stack constructor pushes in order, leaving A on top.
        /// Enumeration therefore yields A,B,C again, and the recursive result is queued in that
        /// same order.
        /// </summary>
        public static Stack<Exception> GetExceptionStack(this Exception ex)
        {
            var exStack = new Queue<Exception>();

            exStack.Enqueue(ex);

            if (ex.InnerException != null)
            {
                var innerStack = GetExceptionStack(ex.InnerException);

                if (innerStack != null)
                {
                    foreach (var inEx in innerStack)
                    {
                        exStack.Enqueue(inEx);
                    }
                }
            }

            return new Stack<Exception>(exStack.Reverse());
        }

        public static string GetMessageTrace(this Exception ex)
        {
            // GetExceptionStack reads ex.InnerException directly, so the null check must come
            // first.
            if (ex == null)
            {
                return string.Empty;
            }

            var stack = ex.GetExceptionStack();

            return stack.GetMessageTrace();
        }

        public static string GetMessageTrace(this Stack<Exception> exceptions)
        {
            if (exceptions == null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();

            foreach (var e in exceptions)
            {
                // Blank or whitespace-only messages are dropped, so the trace can have fewer lines
                // than the chain has exceptions.
                if (!string.IsNullOrWhiteSpace(e.Message))
                {
                    sb.AppendLine(e.Message);
                }
            }

            return sb.ToString();
        }

        public static bool IsCollectionModifiedError(this Exception ex)
        {
            bool isCollectionModified = false;

            // Matches on message text, not a distinct type. A null ex fails the is test, and the
            // && stops before Message is read, so it returns false.
            if (ex is InvalidOperationException && ex.Message.StartsWith("Collection was modified", StringComparison.OrdinalIgnoreCase))
            {
                isCollectionModified = true;
            }

            return isCollectionModified;
        }

        public static bool IsAsyncCancellation(this Exception ex)
        {
            // Derived types such as TaskCanceledException also count.
            return ex is OperationCanceledException;
        }
    }
}
