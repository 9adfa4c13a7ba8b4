/*
 * A simulation result entry that writes itself to the given JSON writer.
 */
namespace MeldaRix.Lorroro
{
    public interface ISimulationEntry
    {
        void WriteJson(Newtonsoft.Json.JsonWriter jw);
    }
}
