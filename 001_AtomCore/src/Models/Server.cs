/*
 * Describes one VPN server's connection details, and keeps hub_key, server type and speed-test
 * method internal to the assembly.
 */
using Atom.Core.IModels;
using Newtonsoft.Json;

namespace Atom.Core.Models
{
    public class Server
    {
        public string host { get; set; }
        internal string hub_key { get; set; }
        public string acknowledgement_server { get; set; }
        public string port_number { get; set; }
        public string protocol { get; set; }
        public string country { get; set; }
        internal string server_type { get; set; }
        internal string speedtest_method { get; set; }
        public string configuration_version { get; set; }
        public string configuration { get; set; }
        public bool multiport { get; set; }
        /// <summary>
        /// Wraps hub_key in the OpenVPN static key header and footer lines, each ending in a
        /// newline, to form the shared key text.
        /// </summary>
        internal string shared_key => "-----BEGIN OpenVPN Static key V1-----\n" + hub_key + "\n-----END OpenVPN Static key V1-----\n";
    }
}
