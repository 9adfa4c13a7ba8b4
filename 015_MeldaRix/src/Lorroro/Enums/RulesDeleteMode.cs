/*
 * Selects whether user rules or group rules are deleted.
 */
using MeldaRix.Lorroro.Resources;

namespace MeldaRix.Lorroro.Enums
{
    public enum RulesDeleteMode
    {
        UserRules,

        GroupRules
    }
}
