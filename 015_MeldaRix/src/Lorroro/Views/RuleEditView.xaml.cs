/*
 * Code-behind for the rule editing page; the constructor only loads the XAML-defined layout.
 */
using System.Diagnostics.CodeAnalysis;

using System.Windows;

using System.Windows.Controls;

using MeldaRix.Client.Windows.Umt.Core.Extensions;

using MeldaRix.Client.Windows.Umt.Core.Rules;

namespace MeldaRix.Lorroro.Views
{
	/// <summary>
	///     Interaction logic for RuleEditView.xaml
	/// </summary>
public partial class RuleEditView : Page
{
public RuleEditView()
{
InitializeComponent();
}
}
}
