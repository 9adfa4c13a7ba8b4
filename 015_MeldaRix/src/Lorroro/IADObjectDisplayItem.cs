/*
 * Contract for a display item wrapping an IADObject that loads asynchronously with cancellation,
 * can report loaded items through an optional progress sink, and reports completion through
 * IsLoaded.
 */
namespace MeldaRix.Lorroro
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;

    public interface IADObjectDisplayItem : IDisplayItem, INotifyPropertyChanged, IDisposable
    {
        string ID { get;}
        Task LoadAsync(CancellationToken cancellation, IProgress<IDisplayItem> progress = null);

        bool IsLoaded {get; }
        string Name {get;}

        IADObject _Object { get; }
    }
}
