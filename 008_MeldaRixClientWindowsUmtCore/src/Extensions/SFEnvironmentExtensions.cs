/*
 * Picks the control-plane text shown for an environment: a non-production environment shows its
 * own AppControlPlane, while production always shows a fixed label.
 */
namespace MeldaRix.Client.Windows.Umt.Core.Extensions
{
    using NullGuardEx;

    using MeldaRix.Client.Windows.WPF;
    using MeldaRix.Client.Windows.WPF.Enums;

    public static class SFEnvironmentExtensions
    {
        public static string GetAppControlPlaneDisplayText([CheckNull] this SFEnvironment env)
        {
            if (env == null)
            {
                throw new System.ArgumentNullException("env", "[NullGuardEx] env is null.");
            }
            return env.Type != SFEnvironmentType.Production ? env.AppControlPlane : "meldarix.com / .eu";
        }
    }
}
