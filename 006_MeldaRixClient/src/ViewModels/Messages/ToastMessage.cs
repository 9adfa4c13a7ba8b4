using System;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.ViewModels.Messages
{
    // a message which signifies that a toast needs to appear (or disappear) providing feedback to the user that a successful event has happened.
    public class ToastMessage
    {
        public string Message { get; private set; }
        public System.Windows.Input.ICommand Command { get; private set; }
        public object CommandParameter { get; private set; }

        public ToastMessage(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Wraps the action in a relay command so the toast can offer a button.
        /// </summary>
        public ToastMessage(string message, Action action)
        {
            Message = message;
            Command = new RelayCommand(action);
        }

        /// <summary>
        /// Lets the toast run an existing command, passing the given parameter when invoked.
        /// </summary>
        public ToastMessage(string message, System.Windows.Input.ICommand command, object commandParameter = null)
        {
            Message = message;
            Command = command;
            CommandParameter = commandParameter;
        }
    }
}
