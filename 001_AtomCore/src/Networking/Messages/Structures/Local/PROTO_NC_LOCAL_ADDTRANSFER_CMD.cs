/*
 * Sends one validate_new string, written as ASCII and padded with zero bytes to 64 bytes.
 */
using Atom.Core.Networking.Messages;
using Atom.Core.Serialization;

namespace Atom.Core.Networking.Messages.Structures.Local
{
    public sealed class PROTO_NC_LOCAL_ADDTRANSFER_CMD : NetworkMessage
    {
        public PROTO_NC_LOCAL_ADDTRANSFER_CMD(string validate_new) : base(MessageProtocol.NC_LOCAL_ADDTRANSFER_CMD)
        {
            this.Write(validate_new, 64);
        }
    }
}
