namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// Describes how upgrade start delay is being measured.
    /// </summary>
    public enum UpgradeStartDelayUnits
    {
        [Name("hours")]
        Hours,

        [Name("count")]
        Count
    }
}
