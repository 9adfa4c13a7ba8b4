using System;
using System.Threading;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Implements a command that filters the current domain's AD Object list (GroupsViewModel.Groups).
    /// </summary>
    public sealed class SearchCommand : UmtCommand
    {
        /// <summary>
        /// The parameter is ignored; only a loaded domain is required.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            // parameter will be a GroupsViewModel.
            // Can Execute if there is a current domain object.
            return (null != App._CurrentDomainState && null != App._CurrentDomainState.Domain);
        }

        /// <summary>
        /// Async void: cancellation completes the command; any other exception goes to ErrorHandler.
        /// </summary>
        public async override void Execute(object parameter)
        {
            // parameter is GroupsViewModel.
            var glvm = parameter as GroupsViewModel;
            if (null == glvm)
            {
                OnCompleted(null, false);
                return;
            }

            try
            {
                // Entry is signalled before the search starts.
                OnEntered(new EventArgs());
                SearchCriteria searchCriteria = glvm.SearchCriteria;
                // A missing SearchCriteria reports failure without searching.
                if (null != searchCriteria)
                {
                    await App._CurrentDomainState.Domain.SearchGroupsAsync(searchCriteria.CancellationToken, searchCriteria.Progress, searchCriteria.FilterText, searchCriteria.ComparisonMethod);
                    OnCompleted(null, true);
                }
                else
                    OnCompleted(null, false);
            }
            catch (OperationCanceledException)
            {
                // This is okay, the user cancelled the operation
                OnCompleted(true);  // true, force command manager requery
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
