/*
 * Display item exposing users both as IUser values and as an observable collection of T for
 * binding.
 */
using MeldaRix.Lorroro;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    public interface IDisplayUsers<T> : IADObjectDisplayItem, IDisposable
    {
        IEnumerable<IUser> Users { get; }
        
        ObservableCollection<T> DisplayUsers { get; }
    }
}
