namespace MeldaRix.Client.Core.Messages
{
    /// <summary>
    /// Messages after which the current selection is cleared.
    /// </summary>
    public interface IDeselectMessage
    {
    }
}
