/*
 * Closes a rule editor after settling any unsaved changes with the user. Execute treats its
 * parameter as the editor: unchanged closes at once; changed and valid asks Yes (accept, close),
 * No (reject, close) or Cancel (stay); changed but invalid asks OK (reject, close) or Cancel
 * (stay). OnCompleted runs whether or not the editor closed, and any exception goes to
 * ErrorHandler instead.
 */
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using System;
using System.Windows;

namespace MeldaRix.Lorroro.ViewModels
{
    public sealed class CloseRuleEditCommand : UmtCommand
    {
        /// <summary>
        /// Always enabled; every check happens in Execute.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Starts false, so a parameter that is not an IRuleEditViewModel, or a Cancel
                // answer, leaves the editor open.
                bool okToClose = false;

                IRuleEditViewModel iRuleEditViewModel = parameter as IRuleEditViewModel;
                if(iRuleEditViewModel != null)
                {
                    if (!iRuleEditViewModel.IsChanged)
                    {
                        okToClose = true;
                    }
                    else
                    {
                        MessageBoxResult mbr = MessageBoxResult.None;
                        // An invalid rule cannot be saved, so the other branch offers only
                        // discarding the edits or going back to fix them.
                        if(iRuleEditViewModel.IsValid)
                        {
                            mbr = MessageBox.Show("Do you want to Save your changes?", "You have unsaved changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                            switch (mbr)
                            {
                                case MessageBoxResult.Yes:
                                    iRuleEditViewModel.AcceptChanges();
                                    okToClose = true;
                                    break;

                                case MessageBoxResult.No:
                                    iRuleEditViewModel.RejectChanges();
                                    okToClose = true;
                                    break;

                                default:    // Includes Cancel options
                                    okToClose = false;
                                    break;
                            }
                        }
                        else
                        {
                            mbr = MessageBox.Show("Cannot save changes due to errors in rule settings.\n\nClick CANCEL to return to the Rule and correct the errors, \nor click OK to lose all your changes.", "You have unsaved changes", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                            if (mbr == MessageBoxResult.OK)
                            {
                                iRuleEditViewModel.RejectChanges();
                                okToClose = true;
                            }
                            else
                            {
                                okToClose = false;
                            }
                        }
                    }
                }

                if(okToClose)
                {
                    // Closing also needs the parameter to derive from UmtViewModelBase; if it does
                    // not, nothing closes even after the changes were accepted or rejected.
                    UmtViewModelBase umtViewModelBase = parameter as UmtViewModelBase;
                    if(umtViewModelBase != null)
                    {
                        umtViewModelBase.RaiseCloseRequested();
                    }
                }

                OnCompleted();
            }
            catch (System.Exception e)
            {
                ErrorHandler(e);
            }
        }
    }
}
