/*
 * Lowercase string tags for the two rule kinds and the two rule source kinds.
 */
namespace MeldaRix.Lorroro
{
    public static class RuleConstants
    {
        public const string UserRule = "userrule";
        public const string GroupRule = "grouprule";
        public const string GroupSource = "group";
        public const string OUSource = "ou";
    }
}
