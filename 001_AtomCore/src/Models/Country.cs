/*
 * Describes a country both as a row of the Countries table and as an object read from JSON with
 * Json.NET, with attributes choosing which members are stored, read from JSON, or both. The slug,
 * read from the "country" key, is the primary key, while Id is neither stored nor serialized.
 * Smart-dialing support sits in a nullable field behind a plain bool property.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Atom.Core.IModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Atom.Core.Models
{
    [Table("Countries")]
    public class Country : ITable
    {
        private string _CountrySlug;

        [JsonIgnore]
        private bool? isSmartDialingSupported;

        [JsonIgnore]
        public bool IsActive { get; set; }

        [JsonIgnore]
        [NotMapped]
        public int Id { get; set; }

        /// <summary>
        /// The database does not generate this key, so the slug must be set before a country is
        /// saved.
        /// </summary>
        [Key]
        [JsonProperty("country")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string CountrySlug
        {
            get { return _CountrySlug; }
            set { _CountrySlug = value; }
        }

        [JsonProperty("iso_code")]
        public string ISOCode { get; set; }

        [JsonIgnore]
        public long Latency { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [JsonIgnore]
        internal string AcknowledgementServer { get; set; }

        [JsonProperty("protocols")]
        public ICollection<Protocol> Protocols { get; set; }

        /// <summary>
        /// The first of its protocols; null leaves the choice to the SDK.
        /// </summary>
        [JsonIgnore]
        public Protocol RecommendedProtocol => Protocols?.FirstOrDefault();

        /// <summary>
        /// Unlike the other internal collections, data centers are read from the "data_centers"
        /// JSON key.
        /// </summary>
        [JsonProperty("data_centers")]
        internal virtual ICollection<DataCenter> DataCenters { get; set; }

        [JsonIgnore]
        internal virtual ICollection<City> Cities { get; set; }

        [JsonIgnore]
        internal virtual ICollection<Purpose> Purposes { get; set; }

        [JsonIgnore]
        internal virtual ICollection<DnsDetails> DnsDetails { get; set; }

        [JsonIgnore]
        internal virtual ICollection<Group> Groups { get; set; }

        [JsonIgnore]
        internal virtual ICollection<Package> Packages { get; set; }

        [JsonIgnore]
        public virtual ICollection<CustomAttributeValue> CustomAttributes { get; set; }

        /// <summary>
        /// This is neither a column nor a JSON member, so it holds only values set in code.
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        internal List<string> ProtocolNames { get; set; }

        [JsonIgnore]
        public bool IsSmartDialingSupported
        {
            // An unset field reads as false.
            get { return isSmartDialingSupported.GetValueOrDefault(); }
            set { isSmartDialingSupported = value; }
        }

        /// <summary>
        /// With null handling set to Ignore, a JSON null leaves this property untouched and a null
        /// value is left out when writing.
        /// </summary>
        [JsonProperty(PropertyName = "is_smart_dns", NullValueHandling = NullValueHandling.Ignore)]
        internal bool? is_smart_dns { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal bool? smart_dialing_supported { get; set; }
    }
}
