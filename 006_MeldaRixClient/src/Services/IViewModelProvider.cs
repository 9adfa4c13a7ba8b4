/*
 * Registers view models into an MvvmLight SimpleIoc container.
 */
namespace MeldaRix.Client.Services
{
    using GalaSoft.MvvmLight.Ioc;

    public interface IViewModelProvider
    {
        void RegisterViewModels(SimpleIoc ioc);
    }
}
