/*
 * Analytics client that fills in app-wide details when it is built and sends hits with its own
 * timeout. The constructor passes the fixed AppID and a proxy-aware request factory to the base,
 * then records the current culture, the screen size and the OS version. SetAccountProperties adds
 * a user-type dimension derived from the account's roles. SendAsync hides the base method: it
 * writes the request on a worker thread, applies SendTimeout and rethrows any error found in the
 * response.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using JalvaRa.Analytics;
using MeldaRix;

namespace MeldaRix.Lorroro.Analytics
{
    public class UmtAnalyticsClient : JalvaRa.Analytics.GoogleAnalyticsClient
    {
        public UmtAnalyticsClient(string appname, string appver, string clientid) : base(
            Analytics.AppID, appname, appver, clientid, WebHelpers.GetWebRequestWithProxy)
        {
            UserLanguage = CultureInfo.CurrentCulture.Name;

            var res = Utils.GetScreenSize();
            // Formatted as width x height, for example "1920x1080".
            ScreenResolution = string.Format("{0}x{1}", res.Width, res.Height);
            SetCustomDimension(Analytics.OsCustomDimension, Utils.GetOSVersion());

            // Milliseconds, as HttpWebRequest.Timeout expects, so five seconds.
            SendTimeout = 5000;
        }

        public void SetAccountProperties(MeldaRixRestApiWrapper api)
        {
            if (api != null)
            {
                var usertype = GetUserType(api.Roles);
                if (!string.IsNullOrWhiteSpace(usertype))
                    SetCustomDimension(Analytics.UserTypeDimension, usertype);
            }
        }

        /// <summary>
        /// Admin takes precedence over Employee, and a flag that is false or null falls through to
        /// "client". Null roles give an empty string, which SetAccountProperties skips so that no
        /// dimension is set.
        /// </summary>
        public static string GetUserType(OperatorRoles roles)
        {
            if (roles == null)
                return string.Empty;
            if (roles.Admin == true)
                return "admin";
            if (roles.Employee == true)
                return "employee";
            return "client";
        }

        public int SendTimeout { get; set; }

        /// <summary>
        /// Because this is declared with new, a call made through a base-class reference reaches
        /// the base method instead.
        /// </summary>
        public new async Task SendAsync(HitBase hit, OptionalHitParameters includeOptional = OptionalHitParameters.None)
        {
            // A disabled client returns before the argument checks, so a null hit is not rejected
            // then.
            if (!IsEnabled)
                return;

            if (hit == null)
                throw new ArgumentNullException("hit");
            if (string.IsNullOrWhiteSpace(_analyticsEndpoint))
                throw new Exception("Invalid Google Analytics Client state: GA collection endpoint not set.");
            if (_webReqFactory == null)
                throw new Exception("Invalid Google Analytics Client state: Web Request factory delegate not set.");

            // If the factory returns anything other than an HttpWebRequest, nothing is sent and no
            // error is raised.
            var req = _webReqFactory(_analyticsEndpoint) as HttpWebRequest;
            if (req != null)
            {
                await Task.Run(() => WriteToRequest(req, hit, includeOptional));
                req.Timeout = SendTimeout;

                using (var resp = await req.GetResponseAsync())
                {
                    var httpResp = resp as HttpWebResponse;
                    if (httpResp != null)
                    {
                        Exception err;
                        // When IsResponseError reports an error, it supplies the exception that is
                        // thrown here.
                        if (httpResp.IsResponseError(out err))
                            throw err;
                    }
                }
            }
        }
    }
}
