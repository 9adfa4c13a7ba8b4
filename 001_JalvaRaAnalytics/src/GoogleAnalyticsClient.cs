using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace JalvaRa.Analytics
{
    /// <summary>
    /// A class that implements all parameters required for Google Measurement Proto Protocol
    /// https://developers.google.com/analytics/devguides/collection/protocol/v1/reference
    /// This may be a PCL library eventually, but for now keep it(relatively) simple and dependency free.
    /// We're also avoid sending any of the user's data to Google, instead we're getting a random ID.
    /// User ID's require a server implementation
    /// </summary>
    public class GoogleAnalyticsClient
    {
        /// <summary>
        ///     Url Endpoint that accepts measurement protocol requests
        /// </summary>
        protected readonly string _analyticsEndpoint = "http://www.google-analytics.com/collect";

        /// <summary>
        ///     ID associated with this connection recieved from Google
        /// </summary>
        protected readonly string _trackingId = "";

        /// <summary>
        ///     Human readable description of the app
        /// </summary>
        protected readonly string _appName = "";

        /// <summary>
        ///     Version description of the app.
        /// </summary>
        protected readonly string _appVersion;

        /// <summary>
        ///     An id that we're tracking this particular app version against.
        ///     In this case this is a client ID we create ourselves.
        /// </summary>
        protected readonly string _clientId;

        /// <summary>
        ///     An abstraction of a WebRequest creation routine
        /// </summary>
        protected readonly Func<String, WebRequest> _webReqFactory;

        /// <summary>
        ///     A helper collection that simplifies compositing the GET url, which includes a bunch
        ///     of boilerplate parameters sent with every request
        /// </summary>
        protected readonly Dictionary<string, string> _clientParams;

        /// <summary>
        ///     Gets a read-only property that represents a URL pointing to Google's Analytics endpoint
        /// </summary>
        public string AnalyticsEndpoint
        {
            get { return _analyticsEndpoint; }
        }

        /// <summary>
        ///     Gets a readonly that represents the Tracking ID of the app (client or server).  Supplied by Google.
        /// </summary>
        public string TrackingId
        {
            get { return _trackingId; }
        }

        /// <summary>
        ///     Gets a readonly that represents the App name of the by an Anaylitics customer typically MeldaRix, MeldaRix-iOS, etc.
        /// </summary>
        public string AppName
        {
            get { return _appName; }
        }

        /// <summary>
        ///     Gets a readonly that represents the App Version in use
        /// </summary>
        public string AppVersion
        {
            get { return _appVersion; }
        }

        /// <summary>
        ///     Gets a readonly that represents the Client ID that we are reporting for
        /// </summary>
        public string ClientId
        {
            get { return _clientId; }
        }

        /// <summary>
        ///     Gets/sets whether this client is enabled for communication with Google Analytics
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        ///     The screen width and height of the app (i.e. "800X600")
        /// </summary>
        public string ScreenResolution { get; set; }

        /// <summary>
        ///     Gets/sets the user window size that the app is rendering it's window into (i.e. "800X600")
        /// </summary>
        public string WindowSize { get; set; }

        /// <summary>
        ///     Gets/sets the language currently in use by the user (i.e. "en-us")
        /// </summary>
        public string UserLanguage { get; set; }

        /// <summary>
        ///     Response timeout in milliseconds for Send; 0 keeps the WebRequest default
        /// </summary>
        public int SendTimeout { get; set; }

        /// <summary>
        ///     Constructor for a google analytics client representing a particular app installation
        /// </summary>
        /// <param name="trackingId">
        ///     ID associated with this connection recieved from Google
        /// </param>
        /// <param name="appName">
        ///     Human readable description of the app
        /// </param>
        /// <param name="appVersion">
        ///     Version description of the app
        /// </param>
        /// <param name="clientID">
        ///     An id that we're tracking this particular app version against.
        ///     This will generally be a uniqueID created for this particular installation.
        ///     User ID's require a server implementation.
        /// </param>
        /// <param name="webRequestFactory">
        ///     An abstraction of a WebRequest creation routine, we located it here to make unit testing easier, pinvoke'd dlls, etc
        /// </param>
        /// <param name="endpoint">
        ///     Normally this is google's measurement protocol endpoing but we control that here in case we are forced to tunnel through an
        ///     a meldaRix endpoint or for testing
        /// </param>
        public GoogleAnalyticsClient(string trackingId, string appName, string appVersion,
            string clientID, Func<String, WebRequest> webRequestFactory = null, string endpoint = null)
        {
            // An empty or null endpoint keeps the default field value; only a non-empty one
            // replaces it.
            if (!String.IsNullOrEmpty(endpoint))
            {
                this._analyticsEndpoint = endpoint;
            }
            this._trackingId = trackingId;
            this._appName = appName;
            this._appVersion = appVersion;
            this._clientId = clientID;
            // Must run after the four fields above are assigned, because _BuildClientParams reads
            // them through the properties; moving it earlier would capture nulls.
            this._clientParams = this._BuildClientParams();
            // The default factory ignores its string argument and always targets
            // _analyticsEndpoint, so a custom endpoint still applies.
            this._webReqFactory = webRequestFactory ?? ((String s) => WebRequest.Create(_analyticsEndpoint) as HttpWebRequest);
            // New clients start enabled; setting IsEnabled to false turns Send into a no-op.
            this.IsEnabled = true;
        }

        /// Used to set dimensions used in all analytics records created with this client
        public void SetCustomDimension(short index, string value)
        {
            // Index 3 gives key "cd3"; setting the same index again overwrites the earlier value.
            string key = string.Format("cd{0}", index);
            // Client-level dimensions go into every later request, and a hit's own dimension with
            // the same key replaces it when the hit params are appended.
            this._clientParams[key] = value;
        }

        public void ClearCustomDimension(short index)
        {
            // Clearing an index that was never set does nothing.
            string key = string.Format("cd{0}", index);
            if (this._clientParams.ContainsKey(key))
            {
                this._clientParams.Remove(key);
            }
        }

        /// <summary>
        /// Builds the five base parameters, matching Constants.BaseParamsRequiredCount, that are
        /// sent with every hit.
        /// </summary>
        private Dictionary<string, string> _BuildClientParams()
        {
            Dictionary<string, string> output = new Dictionary<string, string>();
            output.Add("v", Constants.ProtocolVersion);
            output.Add("tid", TrackingId);
            output.Add("cid", ClientId);
            output.Add("an", AppName);
            output.Add("av", AppVersion);
            return output;
        }

        /// <summary>
        ///     This is where "the magic happens".  We take the GA post and write it out to
        ///     the provided HttpWebRequest object.  We have to take extra measures to
        ///     make the POST look similar to an HTML POST with headers
        /// </summary>
        /// <param name="req">
        ///     The base webrequest object to write the POST data to
        /// </param>
        /// <param name="hit">
        ///     The GA session we are writing out
        /// </param>
        /// <param name="includeOptional">
        ///     A flags enum.  Set which params (screen res, window size, user sys language) are important to send
        /// </param>
        protected void WriteToRequest(WebRequest req, HitBase hit, OptionalHitParameters includeOptional = OptionalHitParameters.None)
        {
            if (req == null)
                throw new ArgumentNullException("req");

            if (hit == null)
                throw new ArgumentNullException("hit");

            // Checked before any request property is touched, so a hit without a type leaves the
            // request unchanged.
            if (String.IsNullOrEmpty(hit.HitType))
                throw new Exception("Missing required value: 'HitType'");

            req.Method = Constants.WebMethod;
            req.ContentType = Constants.ContentType;
            // Copied per request so hit and optional parameters never leak into _clientParams, and
            // so keys that differ only in case collapse together.
            Dictionary<string,string> @params = new Dictionary<string, string>(this._clientParams, StringComparer.OrdinalIgnoreCase);
            // Append overwrites, so hit parameters take precedence over client-level ones with the
            // same key.
            @params.Append(hit.GetHitParams);
            // An optional parameter is sent only when its flag is requested and the property is
            // non-empty; an empty property is silently skipped.
            if (includeOptional.HasFlag(OptionalHitParameters.ScreenResolution) && !string.IsNullOrEmpty(this.ScreenResolution))
            {
                // Add, not indexer: if the hit already carries an "sr" key this throws
                // ArgumentException; the same holds for "ul" and "vp" below.
                @params.Add("sr", this.ScreenResolution);
            }
            if (includeOptional.HasFlag(OptionalHitParameters.UserLanguage) && !string.IsNullOrEmpty(this.UserLanguage))
            {
                @params.Add("ul", this.UserLanguage);
            }
            if (includeOptional.HasFlag(OptionalHitParameters.WindowSize) && !string.IsNullOrEmpty(this.WindowSize))
            {
                @params.Add("vp", this.WindowSize);
            }
            // The whole body is encoded before the stream is opened, so an encoding failure leaves
            // nothing written.
            byte[] body = @params.UrlEncodeForPost().ToArray();
            using (var stream = req.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
        }

        public virtual void Send(HitBase hit, OptionalHitParameters includeOptional = OptionalHitParameters.None)
        {
            // When disabled, returns before the null check, so a null hit is accepted silently.
            if (!IsEnabled)
                return;

            if (hit == null)
                throw new ArgumentNullException("hit");

            WebResponse resp = null;
            try
            {
                // A factory result that is not an HttpWebRequest, or null, means nothing is sent
                // and no error is raised.
                HttpWebRequest req = _webReqFactory(_analyticsEndpoint) as HttpWebRequest;
                if (req != null)
                {
                    this.WriteToRequest(req, hit, includeOptional);
                    if (SendTimeout > 0)
                        req.Timeout = SendTimeout;
                    // GetResponse may throw on its own for error statuses before IsResponseError
                    // runs; either way the exception propagates to the caller.
                    resp = req.GetResponse();
                    Exception err;
                    if ((resp as HttpWebResponse).IsResponseError(out err))
                        throw err;
                }
            }
            finally
            {
                // Closed in finally so the connection is released even when a status error is
                // thrown.
                if (resp != null)
                    resp.Close();
            }
        }

        public virtual System.Threading.Tasks.Task SendAsync(HitBase hit, OptionalHitParameters includeOptional = OptionalHitParameters.None)
        {
            return System.Threading.Tasks.Task.Run(() => Send(hit, includeOptional));
        }

        /// <summary>
        /// Returns a new random Guid on every call; the caller must persist it to keep one ID per
        /// install.
        /// </summary>
        public static Guid MakeNewClientID()
        {
            return Guid.NewGuid();
        }
    }
}
