/*
 * Screens reported through ReportViewHit, which sends each member name as the screen name, so
 * renaming a member changes what is reported.
 */
namespace MeldaRix.Lorroro.Analytics
{
    public enum Screen
    {
        GettingStarted,
        Dashboard,
        LoginMeldaRix,
        DomainConnect,
        Users,
        Groups,
        Rules,
        RuleEdit,
        Options,
        Help,
        About,
        Empty,
        Loading,
        Jobs,
        ConflictsWarning,
        Zones,
        UnavailableZones,        
        DiagnosticConsole,
        SearchOptions
    }
}
