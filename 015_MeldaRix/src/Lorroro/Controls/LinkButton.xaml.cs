/*
 * Provides a clickable text link that can run a command and raise a Click event. The displayed
 * text is copied from Text into _linkTextRun on load and whenever the Text setter runs, and
 * IsTextUnderlined toggles the underline on _link. Changing Command moves the CanExecuteChanged
 * subscription from the old command to the new one and recomputes IsEnabled at once. A click then
 * executes the command before notifying Click subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace MeldaRix.Lorroro.Controls
{
    /// <summary>
    /// Interaction logic for LinkButton.xaml
    /// </summary>
    public partial class LinkButton : UserControl, ICommandSource
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(LinkButton), new PropertyMetadata("Link Text"));
        public static readonly DependencyProperty IsTextUnderlinedProperty = DependencyProperty.Register("IsTextUnderlined", typeof(bool), typeof(LinkButton), new PropertyMetadata(true));

        /// <summary>
        /// The change callback keeps the CanExecuteChanged subscription in step with Command,
        /// whether Command is assigned in code or through a binding.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(LinkButton), new PropertyMetadata(null, new PropertyChangedCallback(CommandChanged)));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(LinkButton));

        public event EventHandler<RoutedEventArgs> Click;

        public LinkButton()
        {
            InitializeComponent();
        }

        private void LinkButton_Loaded(object sender, RoutedEventArgs e)
        {
            this.RefreshLinkText();
        }

        private void RefreshLinkText()
        {
            this._linkTextRun.Text = this.Text;
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
                this.RefreshLinkText();
            }
        }

        public bool IsTextUnderlined
        {
            get
            {
                return (bool)GetValue(IsTextUnderlinedProperty);
            }
            set
            {
                // The decoration is applied before the value is stored. Passing false assigns
                // null, which removes all text decorations from the link.
                this._link.TextDecorations = value ? TextDecorations.Underline : null;
                SetValue(IsTextUnderlinedProperty, value);
            }
        }

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            this.OnClick();
        }
        #region ICommandSource Members

        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LinkButton)d).HookUpCommand((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        void HookUpCommand(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null)
            {
                RemoveCommand(oldCommand);
            }
            AddCommand(newCommand);
            // Calling the handler directly sets IsEnabled for the new command without waiting for
            // that command to raise its first CanExecuteChanged.
            Command_CanExecuteChanged(this, EventArgs.Empty);
        }

        void RemoveCommand(ICommand oldCommand)
        {
            if (oldCommand != null)
            {
                oldCommand.CanExecuteChanged -= Command_CanExecuteChanged;
            }
        }

        void AddCommand(ICommand newCommand)
        {
            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += Command_CanExecuteChanged;
            }
        }

        private void Command_CanExecuteChanged(object sender, EventArgs e)
        {
            // When there is no command, IsEnabled keeps its current value. For example, a command
            // whose CanExecute returns false for the current parameter disables the control.
            if (this.Command != null)
            {
                // A routed command is queried with CommandTarget as well as the parameter, while
                // any other command sees only the parameter.
                RoutedCommand routed = this.Command as RoutedCommand;
                if (routed != null)
                    this.IsEnabled = routed.CanExecute(this.CommandParameter, this.CommandTarget);
                else
                    this.IsEnabled = this.Command.CanExecute(this.CommandParameter);
            }
        }
        #endregion

        #region ICommandSchource Members
        public object CommandParameter
        {
            get
            {
                return this.GetValue(CommandParameterProperty);
            }
            set
            {
                this.SetValue(CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// This is a plain property, not a dependency property, so it cannot be bound and changing
        /// it does not query CanExecute again.
        /// </summary>
        public IInputElement CommandTarget
        {
            get;
            set;
        }
        #endregion

        protected void OnClick()
        {
            // The command runs before Click is raised, so Click handlers see whatever effects the
            // command had.
            if (this.Command != null)
            {
                RoutedCommand routedCommand = this.Command as RoutedCommand;
                if (routedCommand != null)
                    routedCommand.Execute(this.CommandParameter, this.CommandTarget);
                else
                    this.Command.Execute(this.CommandParameter);
            }

            if (Click != null)
            {
                // These arguments carry no RoutedEvent, because Click is an ordinary CLR event
                // rather than a routed one.
                this.Click(this, new RoutedEventArgs());
            }
        }
    }
}
