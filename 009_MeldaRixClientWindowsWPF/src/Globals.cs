namespace MeldaRix.Client.Windows.WPF
{
    public static class Globals
    {
        /// <summary>
        /// The environment list is shown only when there is more than one environment to choose.
        /// </summary>
        public static bool ShowEnvironmentSwitcher => SFEnvironment.Environments.Count > 1;

        /// <summary>
        /// Clipboard format id for dragging item uris inside the app.
        /// </summary>
        public static readonly short InternalDragDropFormatId = (short)System.Windows.DataFormats.GetDataFormat("MeldaRixItemUris").Id;
    }
}
