/*
 * A row of the DefaultAccount table that holds a VPN username and password, with an Id and an
 * IsActive flag; no JSON attributes apply.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Atom.Core.IModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Atom.Core.Models
{
    [Table("DefaultAccount")]
    public class DefaultAccount : ITable
    {
        public bool IsActive { get; set; }

        public int Id { get; set; }

        public string VpnUsername { get; set; }

        public string VpnPassword { get; set; }
    }
}
