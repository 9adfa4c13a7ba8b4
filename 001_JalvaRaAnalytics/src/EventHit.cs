/*
 * Models a Google Analytics event hit: the constructor fixes category and action, callers may add
 * a label and a numeric value, and HitBase.GetHitParams calls _BuildHitParams to get these event
 * fields, then merges in custom dimensions, metrics and the "t" hit type.
 */
using System;
using System.Collections.Generic;

namespace JalvaRa.Analytics
{
    /// <summary>
    /// Event Hit 
    /// https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters?hl=en#event
    /// </summary>
    public class EventHit : HitBase
    {
        public override string HitType
        {
            get { return Constants.EventHitType; }
        }

        /// <summary>
        /// https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters?hl=en#event
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters?hl=en#event
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters?hl=en#event
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters?hl=en#event
        /// </summary>
        public Int64? Value { get; set; }

        public EventHit(string category, string action)
        {
            this.Category = category;
            this.Action = action;
        }

        /// <summary>
        /// Each property is written only when set (non-empty string, non-null value), so an event
        /// built with a null action sends no "ea" key at all; a new dictionary is made on every
        /// call, so Add never meets a duplicate key.
        /// </summary>
        protected override Dictionary<string, string> _BuildHitParams()
        {
            Dictionary<string, string> output = new Dictionary<string, string>();
            if (!String.IsNullOrEmpty(Action))
            {
                output.Add(Constants.EventActionParamName, Action);
            }
            if (!String.IsNullOrEmpty(Category))
            {
                output.Add(Constants.EventCatetoryParamName, Category);
            }
            if (!String.IsNullOrEmpty(Label))
            {
                output.Add(Constants.EventLabelParamName, Label);
            }
            if (Value != null)
            {
                // Only null is skipped, so a Value of 0 is still sent, as "ev"="0"; 42 becomes
                // "ev"="42".
                output.Add(Constants.EventValueParamName, Value.Value.ToString());
            }
            return output;
        }
    }
}
