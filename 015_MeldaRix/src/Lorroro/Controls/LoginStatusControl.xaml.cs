/*
 * Constructs a user control by loading its markup through InitializeComponent, with no logic of
 * its own.
 */
namespace MeldaRix.Lorroro.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for LoginStatusControl.xaml
    /// </summary>
    public partial class LoginStatusControl : UserControl
    {
        public LoginStatusControl()
        {
            this.InitializeComponent();
        }
    }
}
