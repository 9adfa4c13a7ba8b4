/*
 * Holds a credential status message and an added flag, plus a callback for when credential entry
 * is canceled.
 */
namespace MeldaRix.Client.Services
{
    using MeldaRix.Client.Core.Messages;

    public interface ICredentialVerifier
    {
        CredentialStatusMessage CredentialMessage { get; set; }

        bool CredentialsAdded { get; set; }

        void CanceledCredentials();
    }
}
