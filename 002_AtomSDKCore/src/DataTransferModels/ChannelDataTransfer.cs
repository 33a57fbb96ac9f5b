/*
 * Holds a list of Channel models as one response payload.
 */
using Atom.Core.Models;
using System.Collections.Generic;

namespace Atom.SDK.Core.DataTransferModels
{
    class ChannelDataTransfer
    {
        internal List<Channel> Channels { get; set; }
    }
}
