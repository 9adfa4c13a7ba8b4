/*
 * Contract for simulation records that serialise themselves onto a JsonWriter supplied by the
 * caller.
 */
using Newtonsoft.Json;

namespace MeldaRix.Client.Windows.Umt.Core
{
    public interface ISimulationEntry
    {
        void WriteJson(JsonWriter jw);
    }
}
