namespace MeldaRix.Client.Core.Actions
{
    /// <summary>
    /// The result of a forms based authentication request.
    /// </summary>
    public class FormsAuthenticationResponse
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="status"></param>
        /// <param name="message"></param>
        public FormsAuthenticationResponse(FormsAuthStatus status, string message = "")
        {
            Status = status;
            // Message defaults to an empty string, but callers may pass null, as the failed token
            // exchange does when no exception was captured.
            Message = message;
        }

        /// <summary>
        /// The status of the authentication.
        /// </summary>
        public FormsAuthStatus Status { get; }

        /// <summary>
        /// The message associated with the status.
        /// </summary>
        public string Message { get; }
    }
}
