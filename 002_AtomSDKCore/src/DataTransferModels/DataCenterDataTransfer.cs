/*
 * Holds a list of DataCenter models as one response payload.
 */
using Atom.Core.Models;
using System.Collections.Generic;

namespace Atom.SDK.Core.DataTransferModels
{
    class DataCenterDataTransfer
    {
        internal List<DataCenter> Data_Centers { get; set; }
    }
}
