/*
 * Chooses the fax provider. None is the zero and default value and means no provider is set.
 */
using System.Windows;
using AutoNotifier;
using MeldaRix.Client.Services;
using MeldaRix.Client.Windows.WPF.Dialogs;
using MeldaRix.Client.Windows.WPF.Enums;
using MeldaRix.Client.Windows.WPF.Helpers;
using MeldaRix.Client.Windows.WPF.ViewModels;

namespace MeldaRix.Client.Windows.WPF.Enums
{
    public enum FaxProvider
    {
        None,
        SFax
    }
}
