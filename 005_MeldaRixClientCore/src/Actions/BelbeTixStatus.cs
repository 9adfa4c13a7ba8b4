/*
 * Outcomes of checking or performing a BelbeTix send for signature.
 */
namespace MeldaRix.Client.Core.Actions
{
    public enum BelbeTixStatus
    {
        NotSupported,
        Allowed,
        RS3MultipleItems,
        NoItemsToSign,
        SendForSignatureFailed,
        DocumentsSentForSignature,
    }
}
