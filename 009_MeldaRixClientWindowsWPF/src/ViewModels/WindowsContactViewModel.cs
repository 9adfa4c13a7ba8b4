/*
 * Adds to the shared contact view model an IsAdded flag for WPF binding, which raises a change
 * notice only on a real change and is cleared on Reset.
 */
using GalaSoft.MvvmLight.Ioc;
using MeldaRix.Client.Core;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels;

namespace MeldaRix.Client.Windows.WPF.ViewModels
{
    public class WindowsContactViewModel : ContactViewModel
    {
        private bool _isAdded;

        public WindowsContactViewModel([NotNull, ServiceKey] string key,
            IAppService appService) : base(key, appService)
        {
        }

        public bool IsAdded
        {
            get
            {
                return _isAdded;
            }

            set
            {
                // Equal values are skipped, so setting true twice raises one PropertyChanged
                // event.
                if (_isAdded != value)
                {
                    _isAdded = value;

                    this.OnPropertyChanged("IsAdded");
                }
            }
        }

        public override void Reset()
        {
            base.Reset();

            // Going through the property rather than the field lets bound views see the cleared
            // flag.
            IsAdded = false;
        }
    }
}
