/*
 * Lists the outcomes of sending a digital fax: in-progress states, local input and credential
 * failures, success, and errors reported by the provider.
 */
using System.Windows;
using AutoNotifier;
using MeldaRix.Client.Windows.WPF.Dialogs;
using MeldaRix.Client.Windows.WPF.Helpers;
using MeldaRix.Client.Windows.WPF.Services;

namespace MeldaRix.Client.Windows.WPF.Enums
{
    public enum DigitalFaxStatus
    {
        Initialized,
        CreatingRequest,
        FilesNotSpecified,
        ErrorLoadingFiles,
        MissingCredentials,
        InvalidCredentials,
        ResponseFormatUnreadable,
        /// <summary>
        /// Values are implicit, so reordering members changes their numbers, and Initialized, at
        /// zero, is the default.
        /// </summary>
        Success,
        RequestRejectedByProvider,
        ServiceUnavailable,
        InvalidAccount,
        InvalidFaxNumber,
        InvalidCoverPage,
    }
}
