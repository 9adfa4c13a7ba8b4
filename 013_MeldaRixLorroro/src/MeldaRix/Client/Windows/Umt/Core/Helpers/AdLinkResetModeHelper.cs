using MeldaRix.Lorroro;
using System;

namespace MeldaRix.Client.Windows.Umt.Core.Helpers
{
    /// <summary>
    /// Decides how shared-link reset rules are handled; a local registry setting always takes
    /// precedence over the account-wide setting.
    /// </summary>
    public static class AdLinkResetModeHelper
    {
        /// <summary>
        /// Determine whether the sharing status is tracked on local machine only or it is syncronized within a Master mode
        /// </summary>
        /// <param name="sfprovider">MeldaRix data provider</param>
        /// <param name="globalStatus">Not null only if the return value is OnGlobalMaster. conatins data related to the state of the Master mode</param>
        /// <returns></returns>
        public static AdLinkResetMode EvaluateAdLinkResetMode(IMeldaRixDataProvider sfprovider, out GlobalLinkResetModeStatus globalStatus)
        {
            globalStatus = null;

            string resetRuleErrorCorrectionRegistryValue;
            // When the registry value is present the account is never queried, so globalStatus
            // stays null.
            if (Configuration.IsAdLinkResetRegistryValuePresent(out resetRuleErrorCorrectionRegistryValue))
            {
                // Any value other than "false", in any case, selects plain local master, including
                // empty or unexpected text; only "false" turns on error correction.
                if (!resetRuleErrorCorrectionRegistryValue.Equals(bool.FalseString, StringComparison.InvariantCultureIgnoreCase))
                {
                    return AdLinkResetMode.OnLocalMaster;
                }

                return AdLinkResetMode.OnLocalMasterWithErrorCorrection;
            }

            // Look if a Global master mode is configured for the account
            globalStatus = sfprovider.GetLinkResetModeStatus();
            if (globalStatus != null && globalStatus.IsEnabled)
            {
                return AdLinkResetMode.OnGlobalMaster;
            }

            return AdLinkResetMode.Off;
        }

        /// <summary>
        /// Checks if we can modify or delete directory reset rules
        /// </summary>
        /// <returns></returns>
        public static Boolean CanModifyRules(AdLinkResetMode mode)
        {
            return mode == AdLinkResetMode.OnLocalMaster || mode == AdLinkResetMode.OnLocalMasterWithErrorCorrection;
        }

        /// <summary>
        /// Returns true if the current mode is Off
        /// </summary>
        /// <returns></returns>
        public static Boolean CanScheduleJobsActions(AdLinkResetMode mode)
        {
            return mode == AdLinkResetMode.Off;
        }
    }
}
