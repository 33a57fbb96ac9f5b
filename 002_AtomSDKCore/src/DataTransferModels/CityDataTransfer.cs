/*
 * Holds a list of City models as one response payload.
 */
using Atom.Core.Models;
using System.Collections.Generic;
namespace Atom.SDK.Core.DataTransferModels
{
    class CityDataTransfer
    {
        internal List<City> Cities { get; set; }
    }
}
