/*
 * Carries an authentication outcome as three settable values: a success flag, an exception and a
 * message.
 */
using System;

namespace MeldaRix.Lorroro
{
    public class AuthenticationResult
    {
        public bool Success { get; set; }
        public Exception Error { get; set; }
        public string Message { get; set; }
    }
}
