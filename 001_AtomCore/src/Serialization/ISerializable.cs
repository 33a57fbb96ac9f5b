/*
 * Contract for writing an object into a NetworkMessage, chosen by a SerializeType mode that has
 * only Default.
 */
using Atom.Core.Networking.Messages;

namespace Atom.Core.Serialization
{
    public interface ISerializable
    {
        void Serialize(NetworkMessage msg, SerializeType type = SerializeType.Default);
    }

    public enum SerializeType
    {
        Default,
    }
}
