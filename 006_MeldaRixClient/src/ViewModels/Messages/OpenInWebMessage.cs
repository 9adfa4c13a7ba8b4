/*
 * Carries the Uri to open on the web, fixed at construction.
 */
using System;

namespace MeldaRix.Client.ViewModels.Messages
{
    public class OpenInWebMessage
    {
        public readonly Uri Uri;

        public OpenInWebMessage(Uri uri)
        {
            Uri = uri;
        }
    }
}
