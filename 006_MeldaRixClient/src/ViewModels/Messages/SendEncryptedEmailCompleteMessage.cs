/*
 * An empty marker message that signals an encrypted email was sent.
 */
namespace MeldaRix.Client.ViewModels.Messages
{
	public class SendEncryptedEmailCompleteMessage
	{
	}
}
