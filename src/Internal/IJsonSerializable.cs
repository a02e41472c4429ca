/*
 * Contract for types that write themselves into a JsonStringWriter.
 */
namespace TorviVio.Internal
{
    internal interface IJsonSerializable
    {
        void WriteTo(JsonStringWriter jsonBuilder);
    }
}
