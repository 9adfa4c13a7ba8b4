/*
 * A display item backed by an IADObject that loads asynchronously, supports cancellation and
 * optional progress, and reports IsLoaded.
 */
using MeldaRix.Lorroro;
using System;
using System.Threading;
using System.Threading.Tasks;


namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    public interface IADObjectDisplayItem : IDisplayItem, IDisposable
    {
        string ID { get; }

        Task LoadAsync(CancellationToken cancellation, IProgress<IDisplayItem> progress = null);

        bool IsLoaded { get; }

        string Name { get; }

        IADObject Object { get; }
    }
}
