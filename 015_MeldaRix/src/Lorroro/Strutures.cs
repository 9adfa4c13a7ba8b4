using System.Security;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MeldaRix.Client.Windows.Umt.Ui.ViewModels;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// A wrapper struct for displaying Action Buttons in the UI.
    /// This allows the app to generically interpret Buttons that do not have to set clr-wpf declarations.
    /// 
    /// This includes support for imagebuttons and links, which is reasonable for command visibility (who wants button for disabled commands?).
    /// </summary>
    public struct ActionItem
    {
        /// <summary>
        /// Only one ControlType applies per item; Separator ignores Command and text.
        /// </summary>
        public ActionControlType ControlType;

        public string DisplayText;

        public string ToolTipText;

        public ImageSource ImageSource;

        public ICommand Command;

        /// <summary>
        /// Passed to both CanExecute and Execute of Command.
        /// </summary>
        public object CommandParameter;

        /// <summary>
        /// IsDefault and IsCancel map to Enter and Escape when the item renders as a button.
        /// </summary>
        public bool IsDefault;

        public bool IsCancel;

        /// <summary>
        /// Only relevant to ImageButtons
        /// </summary>
        public string NormalBrushName;

        /// <summary>
        /// Only Relevant to ButtonDrawing types.
        /// </summary>
        public Brush MouseOverBrush;
        /// <summary>
        /// Only Relevant to ButtonDrawing Types
        /// </summary>
        public Brush PressedBrush;

        /// <summary>
        /// Only evaluated during binding (Once). 
        /// </summary>
        public string VisibilityBindingPropertyName;

        /// <summary>
        /// Only evaluted during binding (Once)
        /// </summary>
        public IValueConverter VisisbilityBindingConverter;

		/// <summary>
		/// When null the control sizes itself; a value forces a fixed width.
		/// </summary>
		public double? WidthOverride;

    }

    /// <summary>
    /// Struct for keeping track of AD Credentials within the UMT.
    /// </summary>
    internal struct AdCredentials
    {
        public string DomainName;
        public string UserName;
        public SecureString Password;
    }
}
