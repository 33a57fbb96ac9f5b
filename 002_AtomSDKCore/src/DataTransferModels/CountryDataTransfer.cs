/*
 * Holds a list of Country models as one response payload.
 */
using Atom.Core.Models;
using System.Collections.Generic;

namespace Atom.SDK.Core.DataTransferModels
{
    class CountryDataTransfer
    {
        internal List<Country> Countries { get; set; }
    }
}
