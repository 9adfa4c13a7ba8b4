/*
 * Registers services into an MvvmLight SimpleIoc container and exposes an event named
 * NavigationServiceRegistered.
 */
namespace MeldaRix.Client.ViewModels.Services
{
    using System;

    using GalaSoft.MvvmLight.Ioc;

    public interface IServiceRegister
    {
        event EventHandler<EventArgs> NavigationServiceRegistered;

        void RegisterServices(SimpleIoc ioc);
    }
}
