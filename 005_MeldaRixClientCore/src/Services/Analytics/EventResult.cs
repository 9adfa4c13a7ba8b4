namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// Describes the result of the completed event
    /// </summary>
    public enum EventResult
    {
        [Name("done")]
        Done,

        [Name("quit")]
        Aborted,

        [Name("error")]
        Error,

        Unknown
    }
}
