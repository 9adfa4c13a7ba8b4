/*
 * Base contract requiring a display string, which every action uses to build its SafeName and
 * SafeDescription.
 */
namespace MeldaRix.Client.Windows.Umt.Core.Interfaces
{
    public interface IMeldaRixBaseObject
    {
        string SafeDescription { get; }
    }
}
