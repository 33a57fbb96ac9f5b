/*
 * A custom attribute value, identified by Id, that links to its attribute and to collections of
 * protocols, countries, cities, groups and other entities; those collections are kept out of JSON.
 */
using System.Collections.Generic;
using Atom.Core.IModels;
using Newtonsoft.Json;

namespace Atom.Core.Models
{
    public class CustomAttributeValue : ITable
    {
        public bool IsActive { get; set; }

        public virtual CustomAttribute CustomAttribute { get; set; }

        public string Id { get; set; }
        public string Value { get; set; }

        [JsonIgnore] internal virtual ICollection<Protocol> Protocols { get; set; }
        [JsonIgnore] internal virtual ICollection<Country> Countries { get; set; }
        [JsonIgnore] internal virtual ICollection<City> Cities { get; set; }
        [JsonIgnore] internal virtual ICollection<Purpose> Purposes { get; set; }
        [JsonIgnore] internal virtual ICollection<Channel> Channels { get; set; }
        [JsonIgnore] internal virtual ICollection<SmartConnect> SmartConnect { get; set; }
        [JsonIgnore] internal virtual ICollection<DataCenter> DataCenters { get; set; }
        [JsonIgnore] internal virtual ICollection<Group> Groups { get; set; }
        [JsonIgnore] internal virtual ICollection<Package> Packages { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as CustomAttributeValue;
            return other != null && other.Id == Id;
        }

        /// <summary>
        /// Equals compares only Id, and this constant hash code stays consistent with it, but it
        /// puts every instance in a single hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}
