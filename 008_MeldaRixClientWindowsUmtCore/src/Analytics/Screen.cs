/*
 * Screens of the application that can be reported as viewed in analytics hits.
 */
namespace MeldaRix.Client.Windows.Umt.Core.Analytics
{
    public enum Screen
    {
        GettingStarted,
        Dashboard,
        LoginMeldaRix,
        DomainConnect,
        Users,
        Search,
        Rules,
        RuleEdit,
        Options,
        Help,
        About,
        Empty,
        Loading,
        Jobs,
        Warning,
        DiagnosticConsole,
        SearchOptions
    }
}
