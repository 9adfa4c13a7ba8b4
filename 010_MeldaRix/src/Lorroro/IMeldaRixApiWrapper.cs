using System;
using System.Net;


namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Interface implemented by MeldaRix Api Wrapper
    /// </summary>
    public interface IMeldaRixApiWrapper
    {
        /// <summary>
        /// Nullable, so that null can mean no long timeout was set.
        /// </summary>
        Nullable<Int32> LongRequestTimeout { get; set; }
        Boolean LogApiCallDetails { get; set; }
        Boolean IsLoggedIn { get; }

        /// <summary>
        /// Login to the specified subdomain with the given AuthID
        /// </summary>
        void Login(String subdomain, String authId);

        /// <summary>
        /// Event raised when login state has changed
        /// </summary>
        event EventHandler LoginChanged;

        /// <summary>
        /// The caller owns the returned HttpWebResponse and must dispose it.
        /// </summary>
        HttpWebResponse SendApiCall(ApiCallBase call);
        HttpWebResponse SendApiCallWithPostData(ApiCallBase call);
    }
}
