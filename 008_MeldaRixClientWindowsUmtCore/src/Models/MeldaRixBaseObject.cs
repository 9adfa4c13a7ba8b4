using MeldaRix.Client.Windows.Umt.Core.Interfaces;

namespace MeldaRix.Client.Windows.Umt.Core.Models
{
    /// <summary>
    /// Makes each derived model supply a SafeDescription.
    /// </summary>
    public abstract class MeldaRixBaseObject : IMeldaRixBaseObject
    {
        public abstract string SafeDescription { get; }
    }
}
