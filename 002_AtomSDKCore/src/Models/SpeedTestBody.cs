/*
 * Wrapper that holds a queue of speed-test servers in its servers property.
 */
using System.Collections.Generic;

namespace Atom.SDK.Core.Models
{
    internal class SpeedTestBody
    {
        internal Queue<SpeedTestServer> servers { get; set; }
    }
}
