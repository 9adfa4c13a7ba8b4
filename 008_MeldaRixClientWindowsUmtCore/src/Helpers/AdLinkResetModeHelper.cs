using NullGuardEx;
using MeldaRix.Client.Windows.Umt.Core.Services;
using MeldaRix.Lorroro;
using IMeldaRixDataProvider = MeldaRix.Client.Windows.Umt.Core.Services.IMeldaRixDataProvider;
using System;

namespace MeldaRix.Client.Windows.Umt.Core.Helpers
{
    /// <summary>
    /// Maps link-reset configuration to a mode and to what the mode permits.
    /// </summary>
    public static class AdLinkResetModeHelper
    {
        #region Public Methods

        /// <summary>
        /// Evaluates the AD Link Reset Mode
        /// </summary>
        /// <param name="sfprovider">The MeldaRix Provider</param>
        /// <param name="globalStatus">The global status from dynamic settings or null</param>
        /// <returns>AD Link Reset Mode</returns>
        public static AdLinkResetMode EvaluateAdLinkResetMode([CheckNull] IMeldaRixDataProvider sfprovider, out GlobalLinkResetModeStatus globalStatus)
        {
            if (sfprovider == null)
            {
                throw new ArgumentNullException(nameof(sfprovider), "[NullGuardEx] sfprovider is null.");
            }

            // Initialize
            globalStatus = null;

            // Local Settings
            string regAdlrValue;
            // A local registry value takes precedence over the global setting. In that case
            // globalStatus stays null.
            if (Configuration.IsAdLinkResetRegistryValuePresent(out regAdlrValue))
            {
                // If this registry key is not a valid "false" then we assume it is true.
                bool isDisabled = regAdlrValue.Equals("false", StringComparison.InvariantCultureIgnoreCase);

                // "false" in any case selects error correction. Any other value, including an
                // empty one, gives OnLocalMaster.
                return isDisabled ? AdLinkResetMode.OnLocalMasterWithErrorCorrection : AdLinkResetMode.OnLocalMaster;
            }

            // Global Settings
            globalStatus = sfprovider.GetLinkResetModeStatus();
            // A null status from the provider counts as disabled and yields Off.
            return globalStatus != null && globalStatus.IsEnabled ? AdLinkResetMode.OnGlobalMaster : AdLinkResetMode.Off;
        }

        /// <summary>
        /// Determines if the specified AD Link Reset Mode will allow the application to edit Rules
        /// </summary>
        /// <param name="mode">AD Link Reset Mode</param>
        /// <returns>Returns <c>true</c> if rules can be modified.</returns>
        public static bool CanModifyRules(AdLinkResetMode mode)
        {
            // Rules stay editable only when the mode is Off or local-master with error correction.
            return mode == AdLinkResetMode.Off || mode == AdLinkResetMode.OnLocalMasterWithErrorCorrection;
        }

        /// <summary>
        /// Determines if the specified AD Link Reset Mode will allow the application to schedule Jobs Actions
        /// </summary>
        /// <param name="mode">AD Link Reset Mode</param>
        /// <returns>Returns <c>true</c> if actions can be scheduled.</returns>
        public static bool CanScheduleJobsActions(AdLinkResetMode mode)
        {
            // This is stricter than CanModifyRules: jobs can be scheduled only when the mode is
            // Off.
            return mode == AdLinkResetMode.Off;
        }

        #endregion
    }
}
