/*
 * Carries the encrypted email from a completed creation. Its property is assigned only in the
 * constructor.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.ViewModels.Messages
{
    public class CreateEncryptedEmailCompleteMessage
    {
        public EncryptedEmail EncryptedEmail { get; private set; }
        public CreateEncryptedEmailCompleteMessage(EncryptedEmail encryptedEmail)
        {
            this.EncryptedEmail = encryptedEmail;
        }
    }
}
