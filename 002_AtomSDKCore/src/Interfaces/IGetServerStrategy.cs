/*
 * Base for strategies that return a queue of speed-test servers for an access token and
 * credentials, using VPNProperties.
 */
using Atom.Core.Models;
using Atom.SDK.Core.Models;
using System.Collections.Generic;
using System.Net.Http;


namespace Atom.SDK.Core.Interfaces
{
    abstract class IGetServerStrategy
    {
        internal abstract Queue<SpeedTestServer> GetServers(string accessToken, Credentials credentials);
        internal VPNProperties VPNProperties { get; set; }
    }
}
