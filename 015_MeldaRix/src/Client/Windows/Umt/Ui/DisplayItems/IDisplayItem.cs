using System;
using System.ComponentModel;

namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    public interface IDisplayItem : INotifyPropertyChanged
    {
        /// <summary>
        /// If the item is of a type that should be shown in a grid, then the DisplayText  contains the Proper text
        /// that should be shown on the grid.
        /// </summary>
        string DisplayText { get; }

        /// <summary>
        /// Changing this is expected to raise Selected or UnSelected.
        /// </summary>
        bool IsSelected { get; set; }

        event EventHandler Selected;

        event EventHandler UnSelected;

        /// <summary>
        /// Clears any expensive bits that can be re-lazyloaded later. It is safe to assume that items
        /// that are of no worthwhile connection to the current view state can be cleared at will.
        /// This must not clear items that do not have an efficient secondary source
        /// </summary>
        void ClearDisplay();

        /// <summary>
        /// Obtains from backup sources any items that may have been cleared by ClearDisplay, so they will be quickly available for
        /// the presentation layer.
        /// 
        /// Most items are lazy loaded at their initialization, and do not need to actually be filled if they have not been cleared.
        /// Some secondary sources, such as AD, are efficient enough to not do this. Most nodes just use the lazy loading when accessing the 
        /// child collection, which should include a defensive fill.
        /// 
        /// </summary>
        void FillDisplay();

        /// <summary>
        /// Indicates that item is empty of any of its large collections.
        /// Used mainly to differentiate lazily loaded items from those that have had their contents cleared.
        /// </summary>
        bool IsFilled { get; }
    }
}
