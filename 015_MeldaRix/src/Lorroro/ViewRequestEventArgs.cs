/*
 * Event data naming the view model to show, plus an optional item that defaults to null.
 */
using System;

namespace MeldaRix.Lorroro
{
    public sealed class ViewRequestEventArgs : EventArgs
    {
        public ViewRequestEventArgs(UmtViewModelBase vm, object item = null)
        {
            ViewModel = vm;
            Item = item;
        }

        public UmtViewModelBase ViewModel { get; set; }

        public object Item { get; set; }
    }//end class ViewRequestEventArgs
}
