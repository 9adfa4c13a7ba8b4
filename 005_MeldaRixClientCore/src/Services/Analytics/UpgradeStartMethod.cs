namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// Describes how the user set the time of their upgrade.
    /// </summary>
    public enum UpgradeStartMethod
    {
        [Name("auto")]
        Auto,

        [Name("user")]
        User
    }
}
