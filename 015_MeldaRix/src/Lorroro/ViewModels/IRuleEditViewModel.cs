/*
 * Edit contract read by rule commands. SaveRuleChangesCommand uses IsChanged, IsValid and
 * AcceptChanges from IRevertibleChangeTracking. ToggleRuleEditHelpCommand flips
 * IsContextualHelpVisible.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace MeldaRix.Lorroro.ViewModels
{
    interface IRuleEditViewModel : INotifyPropertyChanged, IRevertibleChangeTracking
    {
        string RuleId { get; }

        Control RuleEditControl { get; }

        string UpdateText { get; }

        string CreateText { get; }

        bool CanCreate { get; }
        bool CanUpdate { get; }

        bool IsValid { get; }
        Client.Windows.Umt.Ui.Commands.UmtCommand SaveCommand { get; }

        Client.Windows.Umt.Ui.Commands.UmtCommand CloseCommand { get; }
        bool HasContextualHelp { get;}

        bool IsContextualHelpVisible { get; set; }

        Client.Windows.Umt.Ui.Commands.UmtCommand ToggleContextualHelpCommand { get; }
    }
}
