/*
 * Carries a caught exception with a breadcrumb string and an optional sender that defaults to
 * null.
 */
using System;

namespace MeldaRix.Client.Core.Messages
{
    public class ErrorMessage
    {
        public ErrorMessage(Exception exception, string breadcrumb, object sender = null)
        {
            Exception = exception;
            Breadcrumb = breadcrumb;
            Sender = sender;
        }

        public Exception Exception { get; }

        public string Breadcrumb { get; }

        public object Sender { get; }
    }
}
