using System;
using MeldaRix.Client.Core.Extensions;

namespace MeldaRix.Client.Core.Exceptions
{
    /// <summary>
    /// Wraps an exception with the messageForUser
    /// </summary>
    public class ActionExecuteException : UserDisplayableException
    {
        /// <summary>
        /// Gets the breadcrumb.
        /// </summary>
        public BreadcrumbBase Breadcrumb { get; private set; }

        /// <summary>
        /// Wraps an exception with the messageForUser
        /// </summary>
        /// <param name="message">The message intended for the consumer.</param>
        /// <param name="innerException">The exception thrown when loading.</param>
        /// <param name="breadcrumb">The inner BreadcrumbBase</param>
        public ActionExecuteException(string message, Exception innerException, BreadcrumbBase breadcrumb)
            : base(message, innerException)
        {
            // The breadcrumb is stored exactly as given and may be null; it cannot be changed
            // after construction.
            Breadcrumb = breadcrumb;
        }

    }
}
