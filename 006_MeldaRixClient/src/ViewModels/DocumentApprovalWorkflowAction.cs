/*
 * Lists the actions available for a bundle, either viewing or downloading it.
 */
namespace MeldaRix.Client.ViewModels
{
    /// <summary>
    /// The default value is OpenViewForBundle.
    /// </summary>
    public enum DocumentApprovalWorkflowAction
    {
        OpenViewForBundle,
        OpenDownloadForBundle
    }
}
