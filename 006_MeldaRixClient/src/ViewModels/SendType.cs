/*
 * Kinds of send: a file, mixed items, a request for items, or an encrypted email.
 */
namespace MeldaRix.Client.ViewModels
{
    public enum SendType
    {
        SendFile,

        SendMixed,

        RequestItems,

        EncryptedEmail,
    }
}
