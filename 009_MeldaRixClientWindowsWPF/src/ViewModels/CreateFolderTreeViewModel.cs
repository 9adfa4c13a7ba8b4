/*
 * Tree node that starts in rename state so the user can type the new folder's name, then validates
 * it and creates the folder. One command serves both the create and rename bindings, with
 * IsValidName as its can-execute check, so the UI can block confirmation while the name is
 * invalid. On success it sends CreateFolderCompleteMessage with the parent and the new folder;
 * when the result is null, nothing is sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.WPF.Enums;

namespace MeldaRix.Client.Windows.WPF.ViewModels
{
    /// <summary>
    /// The placeholder tree node in which the user names a new folder under parent.
    /// </summary>
    public class CreateFolderTreeViewModel : FolderTreeViewModel, IInlineEditableTextBlockNewFolderViewModel
    {
        private readonly FolderTreeViewModel parentFolder;
        /// <summary>
        /// A single command instance is exposed under both names, so creating and renaming run the
        /// same code.
        /// </summary>
        private readonly RelayCommand<string> createCommand;

        public CreateFolderTreeViewModel(IAppService appService, FolderTreeViewModel parent, string defaultName, SelectFolderMode mode, Action<Folder> selectionCompleted)
            : base(appService)
        {
            parentFolder = parent;
            DefaultName = defaultName;
            Mode = mode;
            SelectionCompleted = selectionCompleted;
            // Uses the parent's root, or the parent itself when it has no root.
            RootNode = parent.RootNode ?? parent;
            ItemState = ItemState.Renaming;
            createCommand = new RelayCommand<string>(ExecuteCreateFolder, IsValidName);
        }

        public string DefaultName { get; }

        public ItemState ItemState { get; set; }

        public ICommand CancelCreateFolderCommand { get; set; }

        RelayCommand<string> IInlineEditableTextBlockNewFolderViewModel.CreateFolderCommand => createCommand;

        public RelayCommand<string> RenameCommand => createCommand;

        public bool IsValidName(string name) => IsValidName(name, out _, out _);

        public bool IsValidName(string name, out char[] invalidCharacters, out InvalidItemNameReason reason)
        {
            // Invalid characters are collected from the untrimmed text.
            invalidCharacters = (name ?? string.Empty).Intersect(Path.GetInvalidFileNameChars()).ToArray();
            var trimmed = (name ?? string.Empty).Trim();
            // The checks run in order and the first match wins. Examples: "   " gives NullOrEmpty,
            // "a:b" gives InvalidCharacters, "..." gives IsOnlyPeriod, " .x" trims to ".x" and
            // gives StartsWithPeriod, and "x." gives EndsWithPeriod.
            reason = trimmed.Length == 0 ? InvalidItemNameReason.NullOrEmpty
                : invalidCharacters.Length > 0 ? InvalidItemNameReason.InvalidCharacters
                : trimmed.Trim('.').Length == 0 ? InvalidItemNameReason.IsOnlyPeriod
                : trimmed.StartsWith(".") ? InvalidItemNameReason.StartsWithPeriod
                : trimmed.EndsWith(".") ? InvalidItemNameReason.EndsWithPeriod
                : InvalidItemNameReason.None;
            return reason == InvalidItemNameReason.None;
        }

        private async void ExecuteCreateFolder(string name)
        {
            var parent = parentFolder.Data.Folder;
            // The name is trimmed before sending, matching the trimmed text that IsValidName
            // checked.
            var result = await ActionService.FolderActions.CreateFolderAsync(parent, name.Trim());
            if (result.Result != null)
            {
                MessengerInstance.Send(new CreateFolderCompleteMessage(parent, result.Result));
            }
        }
    }
}
