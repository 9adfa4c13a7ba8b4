using System.Collections.Generic;

namespace JalvaRa.Analytics
{
    /// <summary>
    /// Implementing a class to mark when a native session has started.
    /// All apps are "non-interactive hits" because they aren't using cookies/transpoert layers that indicate that a sesion is active
    /// </summary>
    public class SessionStartHit : HitBase
    {
        public override string HitType
        {
            get { return Constants.EventHitType; }
        }

        public SessionStartHit()
        {
            // Always marked non-interactive; callers may reset IsNonInteractiveHit after
            // construction.
            this.IsNonInteractiveHit = true;
        }
        protected override Dictionary<string, string> _BuildHitParams()
        {
            Dictionary<string, string> output = new Dictionary<string, string>();
            // Sent as an event hit with "sc=start".
            output.Add(Constants.SessionControlParamName, Constants.SessionStart);
            return output;
        }
    }
}
