/*
 * Asks to register a world by sending its number byte, a 16-byte padded name, a 16-byte padded IP
 * string and a four-byte port.
 */
using Atom.Core.Networking.Messages;
using Atom.Core.Serialization;

namespace Atom.Core.Networking.Messages.Structures.Local
{
    public sealed class PROTO_NC_LOCAL_REGISTERWORLD_REQ : NetworkMessage
    {
        public PROTO_NC_LOCAL_REGISTERWORLD_REQ(byte worldNo, string name, string ip, int port) : base(MessageProtocol.NC_LOCAL_REGISTERWORLD_REQ)
        {
            this.Write(worldNo);
            this.Write(name, 16);
            this.Write(ip, 16);
            this.Write(port);
        }
    }
}
