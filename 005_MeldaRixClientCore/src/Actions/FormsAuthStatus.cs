namespace MeldaRix.Client.Core.Actions
{
    /// <summary>
    /// Result of forms or OAuth sign-in; Success is the only value meaning sign-in fully completed.
    /// </summary>
    public enum FormsAuthStatus
    {
        /// <summary>
        /// Partial success
        /// </summary>
        Incomplete,

        /// <summary>
        /// Completely successful result
        /// </summary>
        Success,

        /// <summary>
        /// The OAuth process failed
        /// </summary>
        OAuthError,

        /// <summary>
        /// The OAuth token exchange failed
        /// </summary>
        TokenExchangeFailed,

        UnknownError,
    }
}
