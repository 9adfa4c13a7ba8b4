using GalaSoft.MvvmLight.Ioc;
using MeldaRix.Client.Services;

namespace MeldaRix.Client.Windows.WPF.ViewModels
{
    /// <summary>
    /// Registers the Windows client's own view models, after the client's default ViewModelProvider.
    /// </summary>
    public class WindowsClientViewModelProvider : IViewModelProvider
    {
        public void RegisterViewModels(SimpleIoc ioc)
        {
            ioc.Register<WindowsContactViewModel>();
        }
    }
}
