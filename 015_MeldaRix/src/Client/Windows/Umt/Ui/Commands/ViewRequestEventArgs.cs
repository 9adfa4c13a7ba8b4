/*
 * Event data pairing a requested view model with an optional item, which defaults to null.
 */
using System;

namespace MeldaRix.Client.Windows.Umt.Ui.Commands
{
    public sealed class ViewRequestEventArgs : EventArgs
    {

        public ViewRequestEventArgs(Sfadi.UmtViewModelBase vm, object item = null)
        {
            ViewModel = vm;
            Item = item;
        }

        public Sfadi.UmtViewModelBase ViewModel { get; set; }

        public object Item { get; set; }
    }
}
