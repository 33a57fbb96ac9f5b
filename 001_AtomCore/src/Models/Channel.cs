using Atom.Core.IModels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Atom.Core.Models
{
    /// <summary>
    /// Entity for the Channels table and for a channel object in service JSON. Navigation
    /// collections are virtual so the ORM can proxy and lazy-load them; all but Protocols and
    /// CustomAttributes are internal and hidden from JSON.
    /// </summary>
    [Table("Channels")]
    public class Channel : ITable
    {
        #region Public Properties
        /// <summary>
        /// Always reads true and ignores writes, so every channel counts as active whatever is
        /// stored or sent; excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsActive { get => true; set { } }

        /// <summary>
        /// Gets or sets the Id of the channel.
        /// </summary>
        [JsonProperty("id")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the channel.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the protocols supported by the channel.
        /// </summary>
        [JsonProperty(PropertyName = "protocols", NullValueHandling = NullValueHandling.Ignore)]
        public virtual ICollection<Protocol> Protocols { get; set; }

        /// <summary>
        /// Gets or sets the url for the channels home page.
        /// </summary>
        [JsonProperty("channel_url")]
        public string ChannelUrl { get; set; }

        /// <summary>
        /// Gets or sets the channel order number.
        /// </summary>
        [JsonProperty("order")]
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the icon url.
        /// </summary>
        [JsonProperty("icon_url")]
        public string IconUrl { get; set; }

        /// <summary>
        /// Gets or sets the dns details.
        /// </summary>
        [JsonIgnore]
        internal virtual ICollection<DnsDetails> DnsDetails { get; set; }

        /// <summary>
        /// Gets or sets a value to transform protocols between c# and javascript.
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        internal List<string> ProtocolNames { get; set; }

        /// <summary>
        /// Gets or sets the groups associated.
        /// </summary>
        [JsonIgnore]
        internal virtual ICollection<Group> Groups { get; set; }

        /// <summary>
        /// Gets or sets the packages.
        /// </summary>
        [JsonIgnore]
        internal virtual ICollection<Package> Packages { get; set; }

        /// <summary>
        /// Gets or sets the custom attributes associated with the channel.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<CustomAttributeValue> CustomAttributes { get; set; }
        #endregion
    }
}
