/*
 * Describes a group row in the "Groups" table, with its settings and its many-valued links to
 * packages, countries, cities, channels, purposes, smart connects and protocols. Beside each link
 * it keeps an internal list of plain keys that stays out of the database mapping.
 */
using System.Collections.Generic;
using Atom.Core.IModels;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;

namespace Atom.Core.Models
{
    [Table("Groups")]
    public class Group : ITable
    {
        /// <summary>
        /// New groups start active unless set otherwise.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public string ParentId { get; set; }
        public virtual ICollection<Package> Packages { get; set; }

        /// <summary>
        /// The database does not generate this key, so Id must be set before insert.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string Id { get; set; }
        public string Name { get; set; }
        public int MultiLoginsAllowed { get; set; }
        public int SessionLimit { get; set; }

        public virtual ICollection<Country> Countries { get; set; }
        public virtual ICollection<City> Cities { get; set; }
        public virtual ICollection<Channel> Channels { get; set; }
        public virtual ICollection<Purpose> Purposes { get; set; }
        public virtual ICollection<SmartConnect> SmartConnects { get; set; }
        public virtual ICollection<Protocol> Protocols { get; set; }

        /// <summary>
        /// Not mapped to a column, so these country keys live only in memory beside the Countries
        /// navigation.
        /// </summary>
        [NotMapped]
        internal List<string> CountryIsos { get; set; }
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

        /// <summary>
        /// Left out of Newtonsoft JSON output but still mapped for the database.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<CustomAttributeValue> CustomAttributes { get; set; }
    }
}
