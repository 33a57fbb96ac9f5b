/*
 * Holds speed-test servers in a queue, so consumers take them first-in, first-out.
 */
using Atom.SDK.Core.Models;
using System.Collections.Generic;

namespace Atom.SDK.Core.DataTransferModels
{
    class SpeedTestDataTransfer
    {
        internal Queue<SpeedTestServer> Servers { get; set; }
    }
}
