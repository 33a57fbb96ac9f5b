/*
 * Entity for the ProtocolSwitches table, also filled from JSON, where id, protocol and protocol_id
 * map across and IsActive and Protocols are skipped.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Atom.Core.Models
{
    [Table ("ProtocolSwitches")]
    public class ProtocolSwitch : IModels.ITable
    {
        [JsonIgnore]
        public bool IsActive { get; set; }

        /// <summary>
        /// The database does not generate Id, so the supplied value is stored.
        /// </summary>
        [JsonProperty ("id")]
        [DatabaseGenerated (DatabaseGeneratedOption.None)]
        public int Id { get; set; }

        [JsonProperty ("protocol")]
        public string ProtocolSlug { get; set; }

        [JsonProperty ("protocol_id")]
        public string ProtocolID { get; set; }

        [JsonIgnore]
        internal virtual ICollection<Protocol> Protocols { get; set; }
    }
}
