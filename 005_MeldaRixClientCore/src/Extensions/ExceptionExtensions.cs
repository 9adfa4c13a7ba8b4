using System;
using System.Net;
using System.Net.Http;

namespace MeldaRix.Client
{
    /// <summary>
    /// Sorts exceptions for reporting and retry decisions.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Cancellations are expected and only logged.
        /// </summary>
        public static bool IsIgnorableException(this Exception exception) => exception is OperationCanceledException;

        public static bool IsConnectionError(this Exception exception) =>
            exception is WebException || exception is HttpRequestException || (exception?.InnerException?.IsConnectionError() ?? false);

        /// <summary>
        /// A transfer that failed for any reason other than the connection is not retried.
        /// </summary>
        public static bool IsFatalTransferException(this Exception exception) => !exception.IsConnectionError();
    }
}
