/*
 * Contract for a bindable list entry with display text, selection state and Selected/UnSelected
 * events, plus FillDisplay/ClearDisplay with an IsFilled flag.
 */
namespace MeldaRix.Lorroro
{
    using System;
    using System.ComponentModel;

    public interface IDisplayItem : INotifyPropertyChanged
    {
        string DisplayText { get; }

        bool IsSelected { get; set; }

        event EventHandler Selected;
        event EventHandler UnSelected;

        void ClearDisplay();
        void FillDisplay();

        bool IsFilled { get; }
    }
}
