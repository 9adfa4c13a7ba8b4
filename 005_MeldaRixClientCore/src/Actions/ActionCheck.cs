/*
 * Wraps the outcome of a permission check as a Reason and lets it act as a bool, so checks can be
 * used directly in if statements and chained with &&. Reason, ActionCheck and bool convert to one
 * another implicitly.
 */
namespace MeldaRix.Client.Core.Actions
{
    public struct ActionCheck
    {
        /// <summary>
        /// The reason for the outcome of the check
        /// </summary>
        public readonly Reason Reason;

        public ActionCheck(Reason reason)
        {
            Reason = reason;
        }

        public bool IsAllowed => Reason == Reason.Allowed;

        public static implicit operator bool(ActionCheck x)
        {
            return x.IsAllowed;
        }

        /// <summary>
        /// A true value yields the default Reason value. A false value yields Reason.Unspecified.
        /// </summary>
        public static implicit operator ActionCheck(bool x)
        {
            return x ? new ActionCheck() : new ActionCheck(Reason.Unspecified);
        }

        public static implicit operator Reason(ActionCheck x)
        {
            return x.Reason;
        }
        public static implicit operator ActionCheck(Reason x)
        {
            return new ActionCheck(x);
        }

        /// <summary>
        /// With operator false and operator &amp;, this lets x &amp;&amp; y return x when x is not
        /// allowed, without evaluating y.
        /// </summary>
        public static bool operator true(ActionCheck x)
        {
            return x.IsAllowed;
        }
        public static bool operator false(ActionCheck x)
        {
            return !x.IsAllowed;
        }
        /// <summary>
        /// Combines the two reasons with a bitwise OR of the Reason values.
        /// </summary>
        public static ActionCheck operator &(ActionCheck x, ActionCheck y)
        {
            return new ActionCheck(x.Reason | y.Reason);
        }

        public override string ToString()
        {
            return Reason.ToString();
        }
    }
}
