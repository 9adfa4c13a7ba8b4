using System;
using System.Collections.Generic;

namespace JalvaRa.Analytics
{
    /// <summary>
    /// A hit for a particular "screen" that the user goes to in the app
    /// </summary>
    public class ScreenHit : HitBase
    {
        /// <summary>
        /// A description of the screen name we are tracking.  We don't provide a lot of meaningful
        /// description for this hit that might be outside of GA's UI.
        /// </summary>
        public ScreenHit(string screenname)
        {
            this.ScreenName = screenname;
        }

        public override string HitType
        {
            get { return Constants.ScreenHitType; }
        }

        public string ScreenName { get; set;}

        /// <summary>
        /// Screen name uses key "cd", which is distinct from the "cdN" custom dimension keys.
        /// </summary>
        protected override Dictionary<string, string> _BuildHitParams()
        {
            Dictionary<string,string> output = new Dictionary<string, string>();
            // A null or empty name sends no "cd"; the hit then carries only its type.
            if (!String.IsNullOrEmpty(ScreenName))
            {
                output.Add(Constants.ContentDescriptionParamName, ScreenName);
            }
            return output;
        }
    }
}
