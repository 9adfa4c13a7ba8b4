/*
 * Lets an object act as a drag-and-drop target. It supplies the adorner's label, judges each drag
 * in IsValidDrop and takes the dropped data in Drop.
 */
using System.Windows;
using MeldaRix.Client.Windows.WPF.Dialogs;
using MeldaRix.Client.Windows.WPF.Enums;
using MeldaRix.Client.Windows.WPF.Services;
using MeldaRix.Client.Windows.WPF.ViewModels;

namespace MeldaRix.Client.Windows.WPF.Helpers
{
    public interface IDragDroppable
    {
        string DragAdornerLabel { get; }

        DragEventArgs DragDropArgs { get; set; }

        bool IsValidDrop(DragEventArgs e);

        bool Drop(IDataObject data);
    }
}
