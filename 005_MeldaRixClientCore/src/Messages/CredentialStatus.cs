/*
 * Outcomes and states a credential request can report, from success through re-authentication.
 */
namespace MeldaRix.Client.Core.Messages
{
    public enum CredentialStatus
    {
        Successful,
        Added,
        Failed,
        Unknown,
        Available,
        Unavailable,
        Unchanged,
        Canceled,
        Authentication,
        ReAuthenticate
    }
}
