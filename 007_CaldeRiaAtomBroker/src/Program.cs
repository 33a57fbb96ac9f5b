using System.Net.Security;
using System.Net.Sockets;
using System.ServiceProcess;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CaldeRia.AtomBroker
{
    /// <summary>
    /// The transport the gateway uses.
    /// </summary>
    internal enum GatewayTransport
    {
        Ike,

        Tcp,
    }
}
