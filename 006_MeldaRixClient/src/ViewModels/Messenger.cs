using GalaSoft.MvvmLight.Messaging;

namespace MeldaRix.Client.ViewModels
{
    /// <summary>
    /// Provides access to the app's instance of <see cref="IMessenger"/>.
    /// </summary>
    public static class Messenger
    {
        /// <summary>
        /// Gets the app's instance of <see cref="IMessenger"/>.
        /// </summary>
        public static IMessenger Current => ViewModelLocator.Current.MessengerInstance;
    }
}
