/*
 * Defines name validation and rename support for items edited in place. InvalidItemNameReason
 * names the rule that a rejected name broke, and ItemState tracks the item's current state.
 */
using Newtonsoft.Json;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Windows.WPF.Enums;
using System.Net.Http;

namespace MeldaRix.Client.Windows.WPF.ViewModels
{
    public enum InvalidItemNameReason
    {
        None,

        NullOrEmpty,

        InvalidCharacters,

        StartsWithPeriod,

        EndsWithPeriod,

        IsOnlyPeriod
    }

    public interface IInlineEditableTextBlockViewModel
    {
        /// <summary>
        /// The out parameters return the offending characters and the broken rule. None is the
        /// enum's zero value.
        /// </summary>
        bool IsValidName(string name, out char[] invalidCharacters, out InvalidItemNameReason reason);

        bool IsValidName(string name);

        ItemState ItemState { get; set; }

        RelayCommand<string> RenameCommand { get; }
    }
}
