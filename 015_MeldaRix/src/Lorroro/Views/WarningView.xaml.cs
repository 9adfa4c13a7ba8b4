using System.Windows.Controls;

namespace MeldaRix.Lorroro.Views
{
/// <summary>
///     Interaction logic for WarningView.xaml
/// </summary>
public partial class WarningView : Page
{
/// <summary>
/// Code-behind holds no logic; the warning text and command buttons live in the XAML.
/// </summary>
public WarningView()
{
InitializeComponent();
}
}
}
