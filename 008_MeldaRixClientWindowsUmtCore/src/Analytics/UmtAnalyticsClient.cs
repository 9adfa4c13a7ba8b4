/*
 * Sends usage analytics through a GoogleAnalyticsClient subclass. The constructor fills in the
 * user language, screen resolution and OS dimension. SetAccountProperties adds a user-type
 * dimension taken from CurrentUserInfo. SendAsync reimplements the base send so a slow or
 * unreachable endpoint is cut off after SendTimeout milliseconds, and so failures while writing
 * the request body do not escape.
 */
using NullGuardEx;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Lorroro;
using JalvaRa.Analytics;
using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace MeldaRix.Client.Windows.Umt.Core.Analytics
{
    public class UmtAnalyticsClient : GoogleAnalyticsClient
    {
        private const string AdminUserType = "admin";
        private const string EmployeeUserType = "employee";
        private const string ClientUserType = "client";

        /// <summary>
        /// The endpoint is read from the UMT_ANALYTICS_ENDPOINT environment variable. If that
        /// leaves the stored endpoint blank, SendAsync throws once analytics is enabled.
        /// </summary>
        public UmtAnalyticsClient(string appname, string appver, string clientid)
            : base("UA-00000000-0", appname, appver, clientid, MeldaRix.WebHelpers.GetWebRequest, Environment.GetEnvironmentVariable("UMT_ANALYTICS_ENDPOINT"))
        {
            /* "&ul" */
            this.UserLanguage = CultureInfo.CurrentCulture.Name;

            /* "&sr" */
            var screenSize = Utils.GetScreenSize();
            // Produces values such as "1920x1080".
            this.ScreenResolution = string.Format("{0}x{1}", screenSize.Width, screenSize.Height);

            this.SetCustomDimension(Analytics.OsCustomDimension, Utils.GetOSVersion());

            // Set default seconds send timeout
            this.SendTimeout = 5000;
        }

        /// <summary>
        /// The dimension is set only for a non-null api and a non-blank user type. Before user info
        /// is loaded it keeps whatever value it had.
        /// </summary>
        public void SetAccountProperties(MeldaRixRestApiWrapper api)
        {
            if (api != null)
            {
                string userType = GetUserType();
                if (!string.IsNullOrWhiteSpace(userType))
                    this.SetCustomDimension(Analytics.UserTypeDimension, userType);
            }
        }

        /// <summary>
        /// The checks run in order. Missing user info gives an empty string, master admin wins over
        /// employee status, and any remaining non-employee is a client. Example: a master admin who
        /// is not an employee returns "admin".
        /// </summary>
        public static string GetUserType()
        {
            if (!CurrentUserInfo.HasCurrentUserInfo)
                return string.Empty;
            if (CurrentUserInfo.IsMasterAdmin)
                return AdminUserType;
            if (!CurrentUserInfo.IsEmployee)
                return ClientUserType;
            return EmployeeUserType;
        }

        #region New client configuration extension

        /// <summary>
        /// Hides the base property with new, so code holding a GoogleAnalyticsClient reference sees
        /// the base value. The value is in milliseconds, because it feeds HttpWebRequest.Timeout
        /// and Task.Delay.
        /// </summary>
        public new int SendTimeout { get; set; }

        /// <summary>
        /// Also hidden with new rather than overridden, so only calls made through a
        /// UmtAnalyticsClient reference get this timeout handling.
        /// </summary>
        public new async Task SendAsync([CheckNull] HitBase hit, OptionalHitParameters includeOptional = OptionalHitParameters.None)
        {
            if (hit == null) throw new ArgumentNullException("hit", "[NullGuardEx] hit is null.");

            /* Preserve original base class behavior, which performs a few basic checks 
             * before attempting to send.
             */
            if (!IsEnabled)
                return;
            if (string.IsNullOrWhiteSpace(_analyticsEndpoint))
                throw new Exception("Invalid Google Analytics Client state: GA collection endpoint not set.");
            if (_webReqFactory == null)
                throw new Exception("Invalid Google Analytics Client state: Web Request factory delegate not set.");

            // A factory result that is not an HttpWebRequest makes the send return without sending
            // anything.
            HttpWebRequest req = _webReqFactory(_analyticsEndpoint) as HttpWebRequest;
            if (req == null)
                return;

            /* Execute the original send method in a separate task to bypass the exception thown by the base method
             * if the analytics endpoint is unreachable for any reason.
             */
            await Task.Run(() =>
            {
                try
                {
                    WriteToRequest(req, hit, includeOptional);
                }
                catch { }
            });

            req.Timeout = this.SendTimeout;

            /* This is the same as the client's base method, but setting the timeout. */
            Task<WebResponse> respTask = req.GetResponseAsync();
            // Races the response against a delay of SendTimeout ms. If the delay wins, the request
            // is aborted, and the await on respTask below then surfaces the abort as a
            // WebException.
            if (await Task.WhenAny(respTask, Task.Delay(this.SendTimeout)) != respTask)
                req.Abort();
            using (WebResponse resp = await respTask)
            {
                HttpWebResponse httpResp = resp as HttpWebResponse;
                if (httpResp != null)
                {
                    Exception respErr;
                    // When IsResponseError reports an error for the HTTP response, that exception
                    // is thrown to the caller.
                    if (httpResp.IsResponseError(out respErr))
                        throw respErr;
                }
            }
        }
        #endregion
    }
}
