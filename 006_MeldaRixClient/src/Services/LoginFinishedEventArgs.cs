/*
 * Carries whether a login succeeded; the flag is set once, in the constructor.
 */
namespace MeldaRix.Client.Services
{
    public class LoginFinishedEventArgs
    {
        public LoginFinishedEventArgs(bool success)
        {
            Success = success;
        }

        public bool Success { get; }
    }
}
