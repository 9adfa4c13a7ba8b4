/*
 * Tree-node display item with child IADObjects, observable child display items, an expansion flag
 * and CanHaveUsers, which ZonesViewModel reads to decide whether an empty node shows its no-users
 * overlay.
 */
namespace MeldaRix.Lorroro
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    public interface INodeDisplayItem : IADObjectDisplayItem, IDisplayItem, INotifyPropertyChanged, IDisposable
    {
        IEnumerable<IADObject> Children { get; }

        ObservableCollection<IADObjectDisplayItem> DisplayChildren { get; }

        bool IsExpanded { get; set; }

        bool CanHaveUsers { get; }
    }
}
