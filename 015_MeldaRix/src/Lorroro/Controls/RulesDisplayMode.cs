/*
 * Selects whether rules are shown for users or for groups.
 */
namespace MeldaRix.Lorroro.Controls
{
    public enum RulesDisplayMode
    {
        User,
        Group
    }
    
}
