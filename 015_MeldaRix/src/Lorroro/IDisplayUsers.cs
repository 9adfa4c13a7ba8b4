/*
 * Display item that exposes its directory users as IUser values and as an observable collection of
 * T wrappers for binding.
 */
namespace MeldaRix.Lorroro
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    public interface IDisplayUsers<T> : IADObjectDisplayItem, IDisplayItem, INotifyPropertyChanged, IDisposable
    {
        IEnumerable<IUser> Users { get; }

        ObservableCollection<T> DisplayUsers { get; }
    }
}
