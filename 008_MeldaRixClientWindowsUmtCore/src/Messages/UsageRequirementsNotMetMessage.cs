/*
 * Message reporting which usage requirement failed: a missing role, a missing account setting, or
 * both.
 */
namespace MeldaRix.Client.Windows.Umt.Core.Messages
{
    public class UsageRequirementsNotMetMessage
    {
        /// <summary>
        /// Both flags default to false, so a bare construction names neither cause.
        /// </summary>
        public UsageRequirementsNotMetMessage(bool missingRole = false, bool missingAccountSetting = false)
        {
            MissingRole = missingRole;
            MissingAccountSetting = missingAccountSetting;
        }

        public bool MissingRole { get; }
        public bool MissingAccountSetting { get; }
    }
}
