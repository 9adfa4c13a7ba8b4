using System.Collections.Generic;

namespace JalvaRa.Analytics
{
    /// <summary>
    /// Describes a GA event being tracked in Google Analytics.  
    /// This is actually used as a base for multiple types of GA records
    /// https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters?hl=en
    /// </summary>
    public abstract class HitBase
    {
        /// <summary>Abstract piece that describes the type of hit being sent</summary>
        public abstract string HitType { get; }

        /// <summary>
        /// Page and Event hits are considered "interactive" in that they keep the session open.
        /// Setting this to "true" ensures that this hit is not "interactive".
        /// This is less relevant for native clients and is primarily used for web clients.
        /// </summary>
        public bool? IsNonInteractiveHit { get; set; }

        /// <summary>
        /// Abstraction of hit parameters that must be implemented by sub class
        /// This is always required.
        /// </summary>
        protected abstract Dictionary<string, string> _BuildHitParams();

        /// <summary>
        /// Extra tracking dimensions.  Addition tracking dimensions can be added here if necessary
        /// We don't have any customer dimensions in this application at the moment.
        /// </summary>
        protected Dictionary<string, string> _customDimensions;

        /// <summary>
        /// Used to set dimensions used in a particular hit sets
        /// </summary>
        public void SetCustomDimension(short index, string value)
        {
            // Created lazily, so a hit with no custom values carries a null dictionary, which
            // Append treats as empty.
            if (this._customDimensions == null)
            {
                this._customDimensions = new Dictionary<string, string>();
            }
            // Per-hit dimensions use the same "cdN" keys as the client's and override them for
            // this hit only.
            string key = string.Format("cd{0}", index);
            this._customDimensions[key] = value;
        }

        /// <summary>
        /// Removes custom dimension from the output
        /// </summary>
        public void ClearCustomDimension(short index)
        {
            if (this._customDimensions != null)
            {
                string key = string.Format("cd{0}", index);
                if (this._customDimensions.ContainsKey(key))
                {
                    this._customDimensions.Remove(key);
                }
            }
        }


        /// <summary>
        /// Keys follow the "cmN" form; lazily created like _customDimensions.
        /// </summary>
        protected Dictionary<string, string> _customMetrics;

        /// <summary>
        /// Used to set metrics used insets
        /// </summary>
        public void SetCustomMetric(short index, string value)
        {
            if (this._customMetrics == null)
            {
                this._customMetrics = new Dictionary<string, string>();
            }
            string key = string.Format("cm{0}", index);
            this._customMetrics[key] = value;
        }

        /// <summary>
        /// Removes custom metric from the output
        /// </summary>
        public void ClearCustomMetric(short index)
        {
            if (this._customMetrics != null)
            {
                string key = string.Format("cm{0}", index);
                if (this._customMetrics.ContainsKey(key))
                {
                    this._customMetrics.Remove(key);
                }
            }
        }

        /// <summary>
        /// Returns a dictionary of parameters(as strings) that will be used to compose the
        /// measurement protocol request data
        /// </summary>
        public Dictionary<string, string> GetHitParams
        {
            // Builds a new dictionary on each read, so callers may modify the result without
            // affecting the hit.
            get
            {
                //hitscomposed here are "additive" and simply define themselves with
                //the params that are necessary for a particular hit type
                Dictionary<string, string> hpOut = this._BuildHitParams();
                //the main app composes with dimentions and metrics that we define
                hpOut.Append(this._customDimensions);
                // Metrics are appended after dimensions; both overwrite any same-named key from
                // _BuildHitParams.
                hpOut.Append(this._customMetrics);
                // A "t" already supplied by a subclass is kept; otherwise HitType fills it.
                if (!hpOut.ContainsKey(Constants.HitTypeParamName))
                {
                    hpOut.Add(Constants.HitTypeParamName, this.HitType);
                }
                // Only true adds "ni=1"; false and null both leave the parameter out.
                if (this.IsNonInteractiveHit != null)
                {
                    if (this.IsNonInteractiveHit.Value)
                        hpOut.Add(Constants.NonInteractiveHitParamName, Constants.TrueValue);
                }
                return hpOut;
            }
        }
    }
}
