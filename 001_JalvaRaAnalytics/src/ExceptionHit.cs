/*
 * Builds an exception hit from a description and a crash flag, both fixed after construction by
 * their protected setters; HitBase then adds the hit type and any custom fields to the parameters
 * returned here.
 */
using System;
using System.Collections.Generic;

namespace JalvaRa.Analytics
{
    /// <summary>
    /// An Exception hit to send to google to track app/process errors
    /// https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters?hl=en#KeyParam
    /// </summary>
    public class ExceptionHit : HitBase
    {
        public ExceptionHit(string errDesc, bool isCrash = false)
        {
            this.ErrDescription = errDesc;
            this.IsCrash = isCrash;
        }

        public override string HitType
        {
            get { return Constants.ExceptionHitType; }
        }

        public string ErrDescription { get; protected set; }

        public bool IsCrash { get; protected set; }

        protected override Dictionary<string, string> _BuildHitParams()
        {
            Dictionary<string, string> output = new Dictionary<string, string>();
            if (!String.IsNullOrEmpty(this.ErrDescription))
            {
                output.Add(Constants.ExceptionParamName, ErrDescription);
            }

            // "exf" is always sent: an empty description drops "exd", but a non-crash still
            // reports "0".
            output.Add(Constants.ExceptionIsFatalParamName, IsCrash ? Constants.TrueValue : Constants.FalseValue);

            return output;
        }

    }
}
