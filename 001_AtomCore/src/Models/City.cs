using Atom.Core.IModels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Atom.Core.Models
{
    /// <summary>
    /// Entity for the Cities table and for a city object in service JSON. Unlike Channel,
    /// DnsDetails here carries no JsonIgnore, so it is left to the serializer's default handling of
    /// internal members.
    /// </summary>
    [Table("Cities")]
    public class City : ITable
    {
        #region Public Properties
        /// <summary>
        /// Always reads true and assignments are discarded, so a city can never be marked inactive
        /// through this property.
        /// </summary>
        [JsonIgnore]
        public bool IsActive { get => true; set { } }

        /// <summary>
        /// Gets or sets the Id of the city.
        /// </summary>
        [JsonProperty("id")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the city.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets country slug.
        /// </summary>

        [JsonIgnore]
        public string CountrySlug { get; set; }

        /// <summary>
        /// Gets or sets the DnsDetails.
        /// </summary>
        internal virtual ICollection<DnsDetails> DnsDetails { get; set; }

        /// <summary>
        /// Gets or sets the Country.
        /// </summary>
        [JsonIgnore]
        public virtual Country Country { get; set; }

        /// <summary>
        /// Gets or sets the protocols.
        /// </summary>
        [JsonProperty(PropertyName = "protocols", NullValueHandling = NullValueHandling.Ignore)]
        public virtual ICollection<Protocol> Protocols { get; set; }

        /// <summary>
        /// The first of its protocols; null leaves the choice to the SDK.
        /// </summary>
        [JsonIgnore]
        public Protocol RecommendedProtocol => Protocols?.FirstOrDefault();

        /// <summary>
        /// Gets or sets the groups associated with a city.
        /// </summary>
        [JsonIgnore]
        internal virtual ICollection<Group> Groups { get; set; }

        /// <summary>
        /// Gets or sets the packages.
        /// </summary>
        [JsonIgnore]
        internal virtual ICollection<Package> Packages { get; set; }

        /// <summary>
        /// Gets or sets the custom attributes associated with the city.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<CustomAttributeValue> CustomAttributes { get; set; }

        /// <summary>
        /// Protocol names as plain strings, kept out of both the table mapping and JSON; Protocols
        /// is the serialized, mapped form and is omitted from output when null.
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        internal List<string> ProtocolNames { get; set; }
        #endregion
    }
}
