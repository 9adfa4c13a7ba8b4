namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// Mode that a helper app is running under.
    /// </summary>
    public enum HelperMode
    {
        [Name("import")]
        Import,

        [Name("export")]
        Export,

        [Name("open")]
        Open,

        [Name("open_share")]
        OpenShare,

        [Name("move")]
        Move,
    }
}
