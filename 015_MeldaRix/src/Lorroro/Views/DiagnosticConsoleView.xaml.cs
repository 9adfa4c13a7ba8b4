/*
 * Handles a job file dropped on the page. Exactly one file with the configured job extension is
 * accepted and loaded through a protected data provider. A plain-text summary goes into
 * JobSettingsTextBlock: the signed-in account, the job's AllowDisables flag, and each rule's
 * source object, update and create flags and user options. The context menu handler copies that
 * summary to the clipboard, and errors from either handler are shown in a message box instead of
 * propagating.
 */
using System;

using System.Diagnostics.CodeAnalysis;

using System.IO;

using System.Linq;

using System.Text;

using System.Windows;

using System.Windows.Controls;

using MeldaRix.Client.Core;

using MeldaRix.Client.Windows.Umt.Core;

using MeldaRix.Client.Windows.Umt.Core.Extensions;

using MeldaRix.Client.Windows.Umt.Core.Rules;


namespace MeldaRix.Lorroro.Views
{
/// <summary>
///     Interaction logic for DiagnosticConsoleView.xaml
/// </summary>
public partial class DiagnosticConsoleView : Page
{
public DiagnosticConsoleView()
{
InitializeComponent();
}

private void JobDropTarget_OnDrop(object sender, DragEventArgs e)
{
try
{
if (e.Data.GetDataPresent(DataFormats.FileDrop))
{
var data = e.Data.GetData(DataFormats.FileDrop) as string[];
if (data == null || data.Length < 1)
{
MessageBox.Show("No Files dropped", "", MessageBoxButton.OK, MessageBoxImage.Warning);
}

else
{
if (data.Length > 1)
{
MessageBox.Show("Please open 1 job file at a time.", "Can't Open Multiple Job Files", MessageBoxButton.OK, MessageBoxImage.Warning);
}

else
{
var file = new FileInfo(data.First());

// The comparison ignores case, so an upper-case extension on the dropped file is accepted as well.
if (!String.Equals(file.Extension, Configuration.JobFileExtension, StringComparison.OrdinalIgnoreCase))
{
MessageBox.Show($"Can only open files with the {Configuration.JobFileExtension} extension.", "Unexpected File Type", MessageBoxButton.OK, MessageBoxImage.Warning);
}

else
{
var sb = new StringBuilder();
sb.AppendLine(file.Name);
sb.AppendLine();

// The provider is disposed only after the job has been loaded and the whole summary built from it.
using (var protectedDataProvider = Configuration.GetProtectedDataProvider())
{
var job = SfadiSyncJob.Load(file.FullName, protectedDataProvider);

sb.AppendLine($"  SF Account = {App.MeldaRixSubdomain}");
sb.AppendLine($"  SF User = {App.UserName}");
sb.AppendLine();
sb.AppendLine($"  AllowDisables = {job.AllowDisables}");
sb.AppendLine();

// Rules are grouped by rule type in descending order, then sorted by name within each type.
var rules = job.Rules.OrderByDescending(r => r.RuleType).ThenBy(r => r.Name).ToArray();

sb.AppendLine($"  Rules:  {rules.Length:N0}");
sb.AppendLine();

foreach (var rule in rules)
{
sb.AppendLine(("    " + rule.Name + " [ " + rule.RuleType + " ]:").ToUpper());
sb.AppendLine();
sb.AppendLine("      AD Object:");
sb.AppendLine("        ID = " + rule.SourceObjectId);
sb.AppendLine("        Type = " + rule.SourceObjectType);
sb.AppendLine();
sb.AppendLine($"      Update? = {rule.CanUpdate}");
sb.AppendLine();
sb.AppendLine($"      Create? = {rule.CanCreate}");

// User options are listed only for rules that report as user rules.
if (rule.IsUsersRule())
{
sb.AppendLine();
sb.AppendLine("      User Settings:");
sb.AppendLine($"        NotifyOnCreate = {rule.UserOptions.NotifyOnCreate}");
sb.AppendLine("        CompanyNameDefault = " + rule.UserOptions.CompanyNameDefault);
}

sb.AppendLine();
sb.AppendLine();
}
}

JobSettingsTextBlock.Text = sb.ToString();
}
}
}
}
}

catch (Exception ex)
{
MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
}

// The drop is marked handled even when a warning or error was shown.
e.Handled = true;
}

private void MenuItem_OnClick(object sender, RoutedEventArgs e)
{
try
{
// Trim removes the two blank lines that follow the last rule.
Clipboard.SetText(JobSettingsTextBlock.Text.Trim());
}

catch (Exception ex)
{
MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
}
}
}
}
