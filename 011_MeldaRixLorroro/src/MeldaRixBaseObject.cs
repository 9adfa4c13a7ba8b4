/*
 * Abstract base whose subclasses must supply a readable and writable SafeDesc string.
 */
namespace MeldaRix.Lorroro
{
    public abstract class MeldaRixBaseObject
    {
        public abstract string SafeDesc { get; set; }
    }
}
