using System.Collections.Generic;
using System.Collections.ObjectModel;
using MeldaRix.Lorroro;
using System;
using System.ComponentModel;

namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    public interface INodeDisplayItem : IADObjectDisplayItem, IDisplayItem, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Raw directory children, as opposed to the wrapped DisplayChildren used for binding.
        /// </summary>
        IEnumerable<IADObject> Children { get; }

        /// <summary>
        /// To be appended only. SelectStaticNode is currently the only meaningful thing that calls this, and it is not 
        /// assured to be removed from the Node.
        /// </summary>
        ObservableCollection<IADObjectDisplayItem> DisplayChildren { get; }

        bool IsExpanded { get; set; }

        /// <summary>
        /// Tells whether users may be looked for under this node, as opposed to only further
        /// containers.
        /// </summary>
        bool CanHaveUsers { get; }
    }
}
