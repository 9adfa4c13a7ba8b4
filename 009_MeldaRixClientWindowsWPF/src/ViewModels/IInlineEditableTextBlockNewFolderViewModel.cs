/*
 * Extends inline text editing with new-folder commands. CreateFolderCommand takes the typed name
 * as its string parameter, and CancelCreateFolderCommand abandons creation.
 */
using System.Windows.Input;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Windows.WPF.Controls;
using MeldaRix.Client.Windows.WPF.Enums;

namespace MeldaRix.Client.Windows.WPF.ViewModels
{
    public interface IInlineEditableTextBlockNewFolderViewModel : IInlineEditableTextBlockViewModel
    {
        ICommand CancelCreateFolderCommand { get; }
        RelayCommand<string> CreateFolderCommand { get; }
    }
}
