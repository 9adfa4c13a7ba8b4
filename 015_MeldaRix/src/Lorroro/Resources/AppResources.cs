/*
 * Gives typed access to the strings in the embedded resource whose base name is passed to the
 * ResourceManager. Every property looks up the key equal to its own name through Get, under the
 * culture in Culture. The ResourceManager is built on first use and shared by all lookups. A key
 * absent from the resources yields null rather than an error.
 */
using System.Globalization;
using System.Resources;

namespace MeldaRix.Lorroro.Resources
{
    public static class AppResources
    {
        /// <summary>
        /// Set on first read of ResourceManager. The check and assignment are not locked, so two
        /// threads reading it at once can each build a manager.
        /// </summary>
        private static ResourceManager resourceMan;

        /// <summary>
        /// The base name must match the full name of the embedded resources. Otherwise, lookups
        /// throw MissingManifestResourceException.
        /// </summary>
        public static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("MeldaRix.Lorroro.Resources.AppResources", typeof(AppResources).Assembly));

        /// <summary>
        /// Null means ResourceManager uses the current UI culture. Setting it changes every later
        /// lookup, not only future ones on this thread.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Callers pass nameof of the property, so renaming a property changes the key it reads
        /// unless the resource key is renamed too.
        /// </summary>
        private static string Get(string key) => ResourceManager.GetString(key, Culture);

        public static string Caption_RuleNotValid => Get(nameof(Caption_RuleNotValid));
        public static string CopyrightNotice => Get(nameof(CopyrightNotice));
        public static string Error_FailedToAddRuleInternal_Format => Get(nameof(Error_FailedToAddRuleInternal_Format));
        public static string Error_FailedToRemoveRuleInternal_Format => Get(nameof(Error_FailedToRemoveRuleInternal_Format));
        public static string Header_Members => Get(nameof(Header_Members));
        public static string Header_SearchActiveDirectory => Get(nameof(Header_SearchActiveDirectory));
        public static string Label_Eusa => Get(nameof(Label_Eusa));
        public static string Label_Members => Get(nameof(Label_Members));
        public static string Label_PrivacyPolicy => Get(nameof(Label_PrivacyPolicy));
        public static string Message_ADConnectFailed => Get(nameof(Message_ADConnectFailed));
        public static string Message_Header_MeldaRixLogin_Failed => Get(nameof(Message_Header_MeldaRixLogin_Failed));
        public static string Message_CannotStartUmt => Get(nameof(Message_CannotStartUmt));
        public static string Message_ErrorInvalidRules => Get(nameof(Message_ErrorInvalidRules));
        public static string Message_LoadingFromMeldaRix => Get(nameof(Message_LoadingFromMeldaRix));
        public static string Message_MultipleUMTs => Get(nameof(Message_MultipleUMTs));
        public static string Message_RuleNotValid => Get(nameof(Message_RuleNotValid));
        public static string Message_ScreenSizeTooSmallError => Get(nameof(Message_ScreenSizeTooSmallError));
        public static string Message_ValidatingRules_Format => Get(nameof(Message_ValidatingRules_Format));
        public static string Message_WindowMaximizedRegSettingError => Get(nameof(Message_WindowMaximizedRegSettingError));
        public static string Title_ScreenSizeTooSmall => Get(nameof(Title_ScreenSizeTooSmall));
        public static string Title_Search => Get(nameof(Title_Search));
        public static string TrademarkNotice => Get(nameof(TrademarkNotice));
    }
}
