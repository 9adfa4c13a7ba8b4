/*
 * Lists the server environments to target, with separate FedRamp production and staging entries.
 */
namespace MeldaRix.Client.Windows.WPF.Enums
{
    public enum SFEnvironmentType
    {
        Production,
        Test,
        Staging,
        Dev,
        FedRampProduction,
        FedRampStaging,
    }
}
