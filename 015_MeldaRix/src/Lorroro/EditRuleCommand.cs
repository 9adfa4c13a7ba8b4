using System;
using System.Windows;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Lorroro.Analytics;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Attempts to show the 'Edit Rule' view for the corresponding Rule.
    /// The Rule that should be edited is specified by the command's parameter:
    /// -   If the specified parameter is a RulesViewModel, then the edit view is
    ///     loaded on RulesViewModel.SelectedRule.
    /// -   If the specified parameter is an IRule, then the edit view is loaded on that Rule.
    /// </summary>
    public sealed class EditRuleCommand : UmtCommand
    {

        /// <summary>
        /// Can Execute: true if rules may be modified and the Rule (RulesViewModel.SelectedRule or the IRule parameter) is not null
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            // The reset mode is checked first, so no parameter can enable editing when rule
            // changes are blocked.
            if (!AdLinkResetModeHelper.CanModifyRules(App.LocalAdLinkResetMode)) return false;

            if (parameter is RulesViewModel)
            {
                RulesViewModel viewModel = parameter as RulesViewModel;
                // A locked view disables editing even when a rule is selected.
                return (false == viewModel.IsLocked && null != viewModel.SelectedRule);
            }
            else if (parameter is IRule)
            {
                // The type test above already excludes null, so this always returns true here.
                return (parameter != null);
            }
            else return false;
        }

        public override void Execute(object parameter)
        {
            try
            {
                IRule ruleToEdit = null;
                if (parameter is RulesViewModel)
                {
                    ruleToEdit = (parameter as RulesViewModel).SelectedRule;
                }
                else if (parameter is IRule)
                {
                    ruleToEdit = parameter as IRule;
                }
                if (null != ruleToEdit)
                {
                    Configuration.LogInformationAsync(string.Format("Edit Rule: {0}", ruleToEdit.Name));
                    UmtViewModelBase vm;

                    // Any rule that is not a users rule is treated as a group rule; the "as" cast
                    // yields null for a third kind.
                    IUsersRule usersRule = ruleToEdit as IUsersRule;
                    if (null != usersRule)
                    {
                        Analytics.Analytics.ReportAnalyticsEvent(EventCategory.RulesView, EventAction.EditUserRule);
                        vm = new UserRuleEditViewModel(usersRule);

                    }
                    else
                    {
                        Analytics.Analytics.ReportAnalyticsEvent(EventCategory.RulesView, EventAction.EditGroupRule);
                        vm = new GroupRuleEditViewModel(ruleToEdit as IGroupRule);
                    }
                    // The popup is requested before completion is reported.
                    App.RequestPopupView(this, vm);
                    // Completion carries the rule's active flag and true for success.
                    OnCompleted(ruleToEdit.IsActive, true);
                }
                else
                {
                    // Reached when the view model has no selected rule; reports no result and
                    // false.
                    OnCompleted(null, false);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
