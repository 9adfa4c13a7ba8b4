/*
 * Marks the transient state of a listed item: idle, uploading, renaming, marked as cut,
 * downloading or animating. Default is zero.
 */
using System.Windows;
using AutoNotifier;
using Newtonsoft.Json;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Windows.WPF.Controls;
using MeldaRix.Client.Windows.WPF.Dialogs;
using MeldaRix.Client.Windows.WPF.Helpers;

namespace MeldaRix.Client.Windows.WPF.Enums
{
    public enum ItemState
    {
        Default,

        Uploading,

        Renaming,

        Cut,

        Downloading,

        Animating
    }
}
