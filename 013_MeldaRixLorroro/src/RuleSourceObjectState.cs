/*
 * Outcome of resolving a rule's source object, with OK as the default.
 */
namespace MeldaRix.Lorroro
{
    public enum RuleSourceObjectState
    {
        OK = 0,
        NotSet,
        NotFound,
        InvalidType,
        Error
    }
}
