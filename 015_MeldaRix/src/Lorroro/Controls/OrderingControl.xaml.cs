using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MeldaRix.Lorroro.Controls
{
    /// <summary>
    /// Interaction logic for OrderingControl.xaml
    /// </summary>
    public partial class OrderingControl : UserControl
    {
        /// <summary>
        /// Run by both buttons: the up button passes RuleOrderChangeType.UpOne and the down button
        /// RuleOrderChangeType.DownOne as the command parameter.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(OrderingControl), new PropertyMetadata(null));

        public OrderingControl()
        {
            InitializeComponent();
        }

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
    }
}
