using System.Linq;

namespace MeldaRix
{
    /// <summary>
    /// What content-type the api response will be. Use Auto to specify using the default 
    /// content-type that the API response will have for a particular call (Json for some polls, Xml for others, etc...)
    /// Other formats can also be specified and requested from the server, if supported for the call being made.
    /// </summary>
    public enum ApiContentFormat
    {
        /// <summary>
        /// The MeldaRix API will return a simple text response back, as opposed to a Json or Xml message
        /// </summary>
        Text,
        /// <summary>
        /// The MeldaRix API will return a Json message back with information about the request
        /// </summary>
        Json,
        /// <summary>
        /// The Meldarix API will return an Xml message back with information about the request
        /// </summary>
        Xml,
        /// <summary>
        /// Used for downloading the contents of a file.
        /// Must be set so that we get the raw response back instead of checking it for errors and trying to parse it.
        /// </summary>
        Binary     
    }

    /// <summary>
    /// subset of error codes used in api calls by MeldaRix.Sfadi
    /// </summary>
    public enum ApiErrorCode
    {
        /// <summary>
        /// Codes are grouped by hundreds: 1xx authentication, 2xx operation, 3xx target, 4xx create
        /// and edit, 5xx service, 6xx storage-side failures; the numbers are compared against what
        /// the server sends, so never renumber them.
        /// </summary>
        Auth_General            = 120, // General authentication error
        Auth_Required           = 121, // Authentication tokens were missing in request
        Auth_LoginFail          = 122, // Password authentication failed.
        Auth_ReauthRequired     = 123, // Session is expired, or re-authorization required for security sensitive operation.
        Auth_BadAuth            = 124, // Access token are not valid. Should request new tokens.
        Auth_BadSubdomain       = 125, // Subdomain used does not match authorization tokens.
        Auth_ToolDenied         = 126, // Authorized tool denied (e.g. OAuth/API keys ability to create more API Keys).
        Auth_BadControlPlane    = 127, // The request (e.g. authentication) should have been directed to a different ControlPlane instance.
        /// <summary>
        /// Single sign-on failures sit at 150 and up, apart from the 12x session codes, so checks
        /// on the 12x range do not catch them.
        /// </summary>
        Auth_SSO_InvalidSignature = 150,
        Auth_SSO_InvalidTimeStamp = 151,
        Auth_SSO_InvalidClaim   = 152,

        Op_General              = 220,
        Op_Unsupported          = 221,
        Op_MissingParam         = 222,
        Op_InvalidParam         = 223,
        Op_InvalidForTarget     = 224,
        /// <summary>
        /// Within a group, codes from 50 upward are denials or not-found results, while the lower
        /// ones are general or parameter failures.
        /// </summary>
        Op_DeniedForAccount     = 250, // Operation not allowed on target account (scope)
        Op_DeniedForApiUser     = 251, // Not authorized for target
        Op_DeniedForTarget      = 252, // Not authorized for target.
        Op_DeniedForTargetOwner = 253, // Owner of target item is not permitted.

        Target_General          = 320,
        Target_WrongContext     = 321, // Opening a file in a share vs opening a copy of the file in a folder owned by the API user.
        Target_PartialFailure   = 322,
        /// <summary>
        /// Not-found is 350 rather than 323, so a check for "320 to 329" misses it.
        /// </summary>
        Target_NotFound         = 350, // Target not found.

        Create_GeneralFail      = 420,
        Create_InvalidParent    = 421,

        Edit_GeneralFail        = 430,
        
        /// <summary>
        /// Already-exists codes are 450 and 460 rather than falling inside the 42x and 43x create
        /// and edit ranges.
        /// </summary>
        Create_AlreadyExists    = 450, // Item already exists when creating
        Edit_AlreadyExists      = 460,

        SF_General              = 500,
        /// <summary>
        /// Maintenance, rate limiting and over-capacity (502 to 504) describe service state rather
        /// than the request.
        /// </summary>
        SF_Maintenance          = 502, // MeldaRix Service is in Maintenance
        SF_RateLimit            = 503, // MeldaRix Service is rate limiting.
        SF_OverCapacity         = 504, // MeldaRix Service is over capacity.
        SF_HTTPSRequired        = 505, // HTTPS is required and HTTP incoming, or HTTPS is expected for a call but HTTP was used, or when policy says HTTPS required for current file sharing usage.
        SF_InvalidResource      = 506, //-- the target specified for the API request doesn't have an associated API endpoint

        /// <summary>
        /// These 6xx values are the service's own error codes and are distinct from HTTP status
        /// codes.
        /// </summary>
        SC_General              = 600,
        SC_ServerOverCapacity   = 601,
        SC_UploadPrepFailed     = 602,
        SC_DownloadPrepFailed   = 603,
        SC_Unavailable          = 604,
    }
}
