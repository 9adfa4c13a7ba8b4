/*
 * Message object whose only content is optional display text, set through MessageText after
 * construction.
 */
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Core.Messages
{
    public class OutOfEmployeeLicensesMessage
    {
        public OutOfEmployeeLicensesMessage()
        {
            
        }

        public string MessageText { get; set; }
    }
}
