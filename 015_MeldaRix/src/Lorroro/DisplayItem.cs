/*
 * Base for selectable list entries: it holds the selection, fill and error flags and reports them
 * through INotifyPropertyChanged. Selecting an item raises Selected and then calls FillDisplay;
 * unselecting raises UnSelected and then calls ClearDisplay. Subclasses override those two methods
 * to build or drop their text and call the base versions to keep IsFilled in step.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MeldaRix.Lorroro
{
    public abstract class DisplayItem : IDisplayItem, INotifyPropertyChanged
    {
        protected bool _isSelected = false;
        protected bool _isFilled = false;
        protected bool _hasError = false;

        public virtual string DisplayText { get; protected set; }

        public virtual bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Setting the same value again does nothing, so neither the events nor the fill or
                // clear run twice. On a change the order is the IsSelected notification, then the
                // Selected or UnSelected handlers, then the fill or clear.
                if (value != _isSelected)
                {
                    _isSelected = value;

                    OnPropertyChanged("IsSelected");

                    if (_isSelected == true)
                        OnSelected();
                    else
                        OnUnSelected();
                }
            }
        }

        public event EventHandler Selected;
        protected void OnSelected()
        {
            if (Selected != null)
                Selected(this, EventArgs.Empty);

            // Runs after the Selected handlers, so they see the item before it is refilled.
            FillDisplay();
        }

        public event EventHandler UnSelected;
        protected void OnUnSelected()
        {
            if (UnSelected != null)
                UnSelected(this, EventArgs.Empty);

            // Runs after the UnSelected handlers, so they still see the filled text.
            ClearDisplay();
        }

        public bool IsFilled
        {
            get
            {
                return _isFilled;
            }
            // Only this class and its subclasses can set it; the base FillDisplay sets it to true
            // and the base ClearDisplay sets it to false.
            protected set
            {
                _isFilled = value;
                OnPropertyChanged("IsFilled");
            }
        }

        public bool HasError
        {
            get
            {
                return _hasError;
            }
            // Each set raises the HasError notification, even when the value has not changed.
            set
            {
                _hasError = value;
                OnPropertyChanged("HasError");
            }
        }

        public virtual void ClearDisplay()
        {
            this.IsFilled = false;
        }

        public virtual void FillDisplay()
        {
            this.IsFilled = true;
        }

        public virtual BitmapImage Image { get; protected set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters above pass their names explicitly; a call with no argument gets the calling
        /// member's name through CallerMemberName.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyname = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }
    }
}
