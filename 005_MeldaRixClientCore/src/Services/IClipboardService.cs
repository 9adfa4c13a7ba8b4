/*
 * Puts plain text or a Uri on the clipboard.
 */
using System;

namespace MeldaRix.Client.Core.Services
{
    public interface IClipboardService
    {
        void SetText(string text);

        void SetUri(Uri uri);
    }
}
