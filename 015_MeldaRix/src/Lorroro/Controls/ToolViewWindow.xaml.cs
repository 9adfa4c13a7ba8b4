/*
 * Window that hosts a view model. It binds the view model as DataContext, closes itself when the
 * view model raises CloseRequested, and adds to commandsStack each action control that
 * App.GetActionControl resolves. Once the window has loaded, its system menu is removed.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace MeldaRix.Lorroro.Controls
{
    /// <summary>
    /// Interaction logic for ToolViewWindow.xaml
    /// </summary>
    public partial class ToolViewWindow : Window
    {
        public ToolViewWindow(UmtViewModelBase vm)
        {
            InitializeComponent();

            if (vm != null)
            {
                vm.CloseRequested += delegate { Close(); };
                this.DataContext = vm;
                // A null ContentActions list counts as empty, and actions for which no control
                // comes back are skipped.
                foreach (var item in vm.ContentActions ?? new List<ActionItem>())
                {
                    var control = App.GetActionControl(item);
                    if (control != null)
                        commandsStack.Children.Add(control);
                }
            }
        }

        private void ToolViewWindow_OnLoaded(object sender, EventArgs e)
        {
            NativeMethods.RemoveSystemMenu(this);
        }
    }
}
