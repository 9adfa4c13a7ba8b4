/*
 * Adds a user rule for the object selected in the users view and opens an editor popup for it. The
 * selection must resolve to an ICanHaveUsers through its display item. The new rule is built with
 * the app's default user options, checked against existing rules, marked active and added to
 * App._CurrentDomainState. The command completes only when the editor requests close.
 */
using System;
using System.Windows;
using MeldaRix.Lorroro;
using MeldaRix.Lorroro.Analytics;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro
{
    internal sealed class AddUserRuleCommand : UmtCommand
    {
        // Get the ADObject associated with the specified parameter.
        //   parameter should be a UsersViewModel with SelectedNavItem != null and SelectedNavItem._Object is ICanHaveUsers.
        private ICanHaveUsers GetSelectedNavObjectFromParam(object parameter)
        {
            if (null == parameter) return null;
            var viewModel = parameter as UsersViewModel;
            if (null == viewModel || null == viewModel.SelectedNavItem) return null;
            // Any IADObjectDisplayItem is accepted here, not one concrete display class; only its
            // _Object must implement ICanHaveUsers.
            var navItem = viewModel.SelectedNavItem as IADObjectDisplayItem;
            if (null == navItem || null == navItem._Object) return null;
            return navItem._Object as ICanHaveUsers;
        }

        // Can Execute: true if AD Object (UsersViewModel.SelectedNavObject) is not null
        public override bool CanExecute(object parameter)
        {
            var viewModel = parameter as UsersViewModel;
            var ADObject = GetSelectedNavObjectFromParam(parameter);
            // Both a non-locked UsersViewModel and a resolvable selection are required.
            return (null != viewModel && !viewModel.IsLocked && null != ADObject);
        }

        // Execute: Create and show the UserRuleEditControl.
        public override void Execute(object parameter)
        {
            try
            {
                ICanHaveUsers ADObject = GetSelectedNavObjectFromParam(parameter);
                if (null == ADObject) return;

                Analytics.Analytics.ReportAnalyticsEvent(EventCategory.RulesView, EventAction.AddUserRule);

                // The rule is built before the duplicate test, because that test looks up the
                // created rule's SourceObject and not the selected object itself.
                var newUserRule = RulesProcessingHelpers.CreateUserRuleForObject(ADObject, App._sfprovider, App.GetDefaultUserOptions());
                // On a duplicate, the built rule is never activated or added, and the command
                // completes at once.
                if (App._CurrentDomainState.ContainsUsersRuleForObject(newUserRule.SourceObject))
                {
                    MessageBox.Show("A Rule already exists for this AD Object.", "Rule Not Added", MessageBoxButton.OK, MessageBoxImage.Information);
                    OnCompleted(true);
                    return;
                }

                newUserRule.IsActive = true;
                App._CurrentDomainState.AddRule(newUserRule);

                var vm = new UserRuleEditViewModel(newUserRule);
                // Completion waits for the editor popup to raise CloseRequested.
                vm.CloseRequested += (sender2, args2) =>
                                         {
                                             OnCompleted();
                                             return;
                                         };
                App.RequestPopupView(this, vm);
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
