/*
 * Code-behind for the help page. Once the page has loaded, it fills the Eusa and privacy policy
 * link buttons from the app's localized resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Lorroro.Resources;
using GalaSoft.MvvmLight.Command;

namespace MeldaRix.Lorroro.Views
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : Page
    {
        public HelpView()
        {
            InitializeComponent();
        }

        private void HelpView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // If setting the labels fails, the error is reported to IReportingService as a handled
            // exception, so it does not escape the Loaded event.
            try
            {
                EusaLinkButton.Text = AppResources.Label_Eusa;
                PrivacyPolicyLinkButton.Text = AppResources.Label_PrivacyPolicy;
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<IReportingService>()
                    .HandledException(ex);
            }
        }
    }
}
