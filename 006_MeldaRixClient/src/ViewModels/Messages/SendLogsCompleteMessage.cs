/*
 * Signals that logs were sent and carries a receipt id string, fixed at construction.
 */
namespace MeldaRix.Client.ViewModels.Messages
{
	public class SendLogsCompleteMessage
	{
		private readonly string receiptId;

		public SendLogsCompleteMessage(string receiptId)
		{
			this.receiptId = receiptId;
		}

		public string ReceiptId
		{
			get { return receiptId; }
		}
	}
}
