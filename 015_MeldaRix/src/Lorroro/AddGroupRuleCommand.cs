/*
 * Adds a rule for the group selected in the groups view and opens an editor popup for it.
 * CanExecute and Execute both resolve the selection through GetSelectedNavObjectFromParam. Execute
 * refuses a group that already has a rule, builds a new active rule, and registers it in the
 * shared App._CurrentDomainState before the popup opens. Completion is reported only when the
 * editor asks to close.
 */
using System;
using System.Windows;
using MeldaRix.Lorroro.Analytics;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro
{
    internal sealed class AddGroupRuleCommand : UmtCommand
    {
        // Get the ADObject associated with the specified parameter.
        //   parameter should be a GroupsViewModel with SelectedNavItem != null and SelectedNavItem._Object is Group.
        private Group GetSelectedNavObjectFromParam(object parameter)
        {
            if (null == parameter) return null;
            // Every failed step returns null instead of throwing, so callers only need a single
            // null test.
            var viewModel = parameter as GroupsViewModel;
            if (null == viewModel || null == viewModel.SelectedNavItem) return null;
            var navItem = viewModel.SelectedNavItem as DisplayGroup;
            if (null == navItem || null == navItem._Object) return null;
            return navItem._Object as Group;
        }

        // Can Execute: true if AD Object (GroupsViewModel.SelectedNavObject) is not null
        public override bool CanExecute(object parameter)
        {
            var viewModel = parameter as GroupsViewModel;
            var ADObject = GetSelectedNavObjectFromParam(parameter);
            // A locked view disables the command even when a valid group is selected.
            return (null != viewModel && !viewModel.IsLocked && null != ADObject);
        }

        // Execute: Create and show the GroupRuleEditControl.
        public override void Execute(object parameter)
        {
            try
            {
                Group ADObject = GetSelectedNavObjectFromParam(parameter);
                if (null == ADObject) return;

                // The duplicate test runs before analytics and rule creation, so a refused add
                // reports no event and builds nothing.
                if (App._CurrentDomainState.ContainsGroupRuleForObject(ADObject))
                {
                    MessageBox.Show("A Rule already exists for this AD Object.", "Rule Not Added", MessageBoxButton.OK, MessageBoxImage.Information);
                    OnCompleted(true);
                    return;
                }


                Analytics.Analytics.ReportAnalyticsEvent(EventCategory.RulesView, EventAction.AddGroupRule);
                IGroupRule newGroupRule = null;
                newGroupRule = RulesProcessingHelpers.CreateGroupRuleForObject(ADObject, App._sfprovider);
                // A null result becomes an exception that names the group, and the catch below
                // passes it to ErrorHandler.
                if (null == newGroupRule)
                    throw new Exception(String.Format("Failed to create new Group Rule for:  {0}", ADObject.DisplayName));

                newGroupRule.IsActive = true;

                // The rule is in the domain state before its editor opens, so it is already stored
                // while it is being edited.
                App._CurrentDomainState.AddRule(newGroupRule);

                var vm = new GroupRuleEditViewModel(newGroupRule);
                // OnCompleted is deferred to this handler and is not called right after
                // RequestPopupView.
                vm.CloseRequested += (sender, args) =>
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
