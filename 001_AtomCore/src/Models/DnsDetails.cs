/*
 * Entity mapped to the DnsDetails table that ties a DnsId and config version to active and
 * multiport flags, to virtual navigation collections of related rows, and to unmapped lists used
 * only on temporary instances.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Atom.Core.Models;

namespace Atom.Core.Models
{
    [Table ("DnsDetails")]
    public class DnsDetails : IModels.ITable
    {
        public bool IsActive { get; set; }
        public int Id { get; set; }
        public int DnsId { get; set; }
        public string ConfigVersion { get; set; }
        public bool IsMultiportEnabled { get; set; }
        /// <summary>
        /// Collections hold related entities, not their keys; the keys for unsaved instances go in
        /// the lists below instead.
        /// </summary>
        public virtual ICollection<Dns> Dns { get; set; }
        public virtual ICollection<Protocol> Protocols { get; set; }
        public virtual ICollection<Country> Countries { get; set; }
        public virtual ICollection<City> Cities { get; set; }
        public virtual ICollection<Purpose> Purposes { get; set; }
        public virtual ICollection<Channel> Channels { get; set; }
        public virtual ICollection<SmartConnect> SmartConnects { get; set; }

        // The below six properties (and their setters) are only used to create temporary DnsDetailss we don't want to save. Never call the getters.
        [NotMapped]
        internal List<string> CountryIsos { get; set; }
        /// <summary>
        /// NotMapped keeps each of these lists out of the table, so nothing set here is stored.
        /// </summary>
        [NotMapped]
        internal List<int> CityIds { get; set; }
        [NotMapped]
        internal List<int> ChannelIds { get; set; }
        [NotMapped]
        internal List<int> PurposeIds { get; set; }
        [NotMapped]
        internal List<int> SmartConnectIds { get; set; }
        [NotMapped]
        internal List<string> ProtocolNames { get; set; }
    }
}
