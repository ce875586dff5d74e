/*
 * Contract for types that write and read themselves through binary streams.
 */
using System.IO;

namespace Ascent.Airspaces.Internal
{
    internal interface ISerializeableInternal
    {
        void Serialize(BinaryWriter writer);
        void Deserialize(BinaryReader reader);
    }
}
