using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Microsoft.Win32;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Client.Core;
using MeldaRix.Client.Windows.WPF.Enums;

namespace MeldaRix.Client.Windows.Umt.Core
{
    /// <summary>
    /// This class that houses the global variables for UMT.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Subfolder for storing UMT settings.
        /// </summary>
        [NotNull]
        public const string SettingsSubFolder = "UMT";

        /// <summary>
        /// Registry subkey for storing UMT settings and other information.
        /// </summary>
        [NotNull]
        public const string RegistrySubKey = "UMT";

        /// <summary>
        /// The OAuth ClientId for the production environment.
        /// </summary>
        public static string MeldaRixOAuthClientId { get; private set; }
        /// <summary>
        /// The OAuth ClientSecret for the production environment.
        /// </summary>
        public static string MeldaRixOAuthClientSecret { get; private set; }
        /// <summary>
        /// This value is based as the key value for UM Tools PBA
        /// rules of type <see cref="RuleType.GroupPBA"/> &amp; <see cref="RuleType.UserPBA"/>
        /// </summary>
        [NotNull]
        public const string UmtConfigKey = "umt-pba";

        /// <summary>
        /// Max number of Users the <see cref="Api.MeldaRixApiClient.Groups.AddUsers"/> API will accept per
        /// call.
        /// </summary>
        public const Int32 GroupContactListSingleCallLimit = 250;

        /// <summary>
        /// Constant defining the longest API timeout according to 
        /// RequestTimeout property of MeldaRixApiClient type.
        /// </summary>
        public static readonly Int32 ApiLongRequestTimeoutDefaultMs = 600000;//10 minutes

        /// <summary>
        /// Filename for MeldaRix AD Diagnostics log
        /// </summary>
        public const String ADDiagnosticLogFileName = "Umt_AD_Diagnostic.log";

        #region MESSAGES

        /// <summary>
        /// Message shown when more users are added to a newly created group than a single call allows.
        /// </summary>
        [NotNull]
        public const String GroupContactListSingleCallLimitExceededOnCreateMessage = "Since you are trying to add 250+ users to the group that was just created in MeldaRix, you will need to refresh and commit the UMT rules a second time.";
          #endregion //MESSAGES

        /// <summary>
        /// Knowledge base article for PBA rules.
        /// </summary>
        [NotNull]
        public const string PbaKbArticleUrl = "https://support.example/article/KB217124";

        /// <summary>
        /// Raygun API client ID - used by the Raygun 
        /// crash reporting service to identify this application.
        /// </summary>
        public const string RaygunId = "YOUR_RAYGUN_API_KEY";

        /// <summary>
        /// Sets the OAuth keys for the given environment.
        /// </summary>
        /// <param name="envType"></param>
        public static void SetSFEnvironment(SFEnvironmentType envType)
        {
            // The environment argument is not read; every environment gets the same client id and
            // secret.
            MeldaRixOAuthClientId = "YOUR_OAUTH_CLIENT_ID";
            MeldaRixOAuthClientSecret = "YOUR_OAUTH_CLIENT_SECRET";
        }

        /// <summary>
        /// Time to wait for the initial connection to be made to MeldaRix - default 12.5 seconds.
        /// </summary>
        public const Int32 MeldaRixClientConnectionTimeout = 12500;

        /// <summary>
        /// Exceptions in this list should not be logged or reported as there is no way they can
        /// be fixed. Handling of these exceptions should never depend on such events should the
        /// report mechanism be unavailable.
        /// </summary>
        public static readonly ICollection<Type> BlackListedExceptions =
            new[] { typeof(WebAuthenticationException) };

        /// <summary>
        /// static ctor.
        /// </summary>
        static Globals()
        {          
            // Runs before any static member is first read, so the OAuth properties are never null
            // when read through this class.
            SetSFEnvironment(default(SFEnvironmentType));
        }
    }
}
