/*
 * Chooses which workflow list GetWorkflows fetches: initiated or shared.
 */
namespace MeldaRix.Client.Core.Actions
{
    public enum DashboardView
    {
        Initiated,
        Shared
    }
}
