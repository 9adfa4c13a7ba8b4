using GalaSoft.MvvmLight.Ioc;

namespace MeldaRix.Client.ViewModels
{
    /// <summary>
    /// Provides access to the view model locator's <see cref="SimpleIoc"/> instance.
    /// <para/>
    /// All registrations should go through <see cref="ViewModelLocator"/>. <see cref="ViewModelLocator.Reset"/> uses
    /// <see cref="ViewModelLocator"/>'s static view model providers to re-register services on app resume.
    /// This is called by the platform-specific view model locator implementations.
    /// </summary>
    public static class ServiceLocator
    {
        /// <summary>
        /// Gets the view model locator's <see cref="SimpleIoc"/> instance.
        /// </summary>
        public static SimpleIoc Current => ViewModelLocator.Current.ServiceLocator;
    }
}
