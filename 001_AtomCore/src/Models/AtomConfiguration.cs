using System;
using Atom.Core.IModels;
using Newtonsoft.Json;

namespace Atom.Core.Models
{
    public class AtomConfiguration
    {
        /// <summary>
        /// Gets or sets the secret key.
        /// </summary>
        public string SecretKey { get; set; }

        /// <summary>
        /// Gets or sets the base URL.
        /// </summary>
        public Uri BaseUrl { get; set; }
        
        private bool EnableWhitelisting { get; set; }

        /// <summary>
        /// Gets or sets the name of the VPN interface.
        /// </summary>
        public string VpnInterfaceName { get; set; }

        /// <summary>
        /// Only the secret key is set here; BaseUrl and VpnInterfaceName stay null until assigned.
        /// </summary>
        public AtomConfiguration(string secretKey)
        {
            SecretKey = secretKey;
        }

        /// <summary>
        /// A white-labelled configuration: the names of the Windows service, the VPN adapter and the
        /// application that the SDK uses in place of its own.
        /// </summary>
        public AtomConfiguration(string secretKey, string serviceName, string vpnInterfaceName, string applicationName) : this(secretKey)
        {
            ServiceName = serviceName;
            VpnInterfaceName = vpnInterfaceName;
            ApplicationName = applicationName;
        }

        public string ServiceName { get; set; }

        public string ApplicationName { get; set; }

        /// <summary>
        /// Whether the SDK keeps the details of the last connection for the next start.
        /// </summary>
        public bool PersistVPNDetails { get; set; }
    }
}
