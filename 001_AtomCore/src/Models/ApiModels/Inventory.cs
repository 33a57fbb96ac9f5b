/*
 * Defines the object graph that Newtonsoft.Json fills from an inventory response and can write
 * back out, with each JSON key bound to a property by its JsonProperty attribute. The root holds a
 * header and a body, and the body holds top-level arrays of countries, cities, data centers,
 * protocols, packages, groups and similar entries. The same entry types also nest inside one
 * another, so a protocol can appear under a country, a city, a package and the body at once.
 * Nearly every entry type derives from Updatable and so carries added, updated and deleted flags.
 * Nine of them implement ICustomAttributes, which lets shared code reach their custom attributes
 * without knowing the concrete type.
 */
namespace Atom.Core.Models.ApiModels {
    /// <summary>
    /// The class is internal, so its public nested types cannot be used outside this assembly even
    /// though they are declared public.
    /// </summary>
    internal class Inventory {
        /// <summary>
        /// Without a JsonProperty attribute, Newtonsoft serializes this under its own name and,
        /// when reading, matches a key case-insensitively by default.
        /// </summary>
        public Header header { get; set; }

        public Inventory.Body body { get; set; }

        /// <summary>
        /// Holds the payload proper; any key absent from the JSON leaves its property null, so
        /// consumers must null-check each array before iterating.
        /// </summary>
        public class Body {
            [Newtonsoft.Json.JsonPropertyAttribute("reseller")]
            public Inventory.Reseller Reseller { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("data_centers")]
            public Inventory.DataCenter[] DataCenters { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("countries")]
            public Inventory.Country[] Countries { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("cities")]
            public Inventory.City[] Cities { get; set; }

            /// <summary>
            /// Despite the singular name, this is an array bound to "default_account"; an empty or
            /// missing array yields no account.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("default_account")]
            public Inventory.DefaultAccount[] DefaultAccount { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("ovpn_configuration")]
            public Inventory.OvpnConfiguration[] OvpnConfiguration { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("smart_connect")]
            public Inventory.SmartConnect[] SmartConnect { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("channels")]
            public Inventory.Channel[] Channels { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("purposes")]
            public Inventory.Purpose[] Purposes { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("protocols")]
            public Inventory.Protocol[] Protocols { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("packages")]
            public Inventory.Package[] Packages { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("groups")]
            public Inventory.Group[] Groups { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("dns")]
            public Inventory.Dns[] Dns { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("custom_attributes")]
            public Inventory.CustomAttribute[] CustomAttributes { get; set; }

            /// <summary>
            /// Reseller and Extras are the only single objects here; every other body member is an
            /// array.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("extras")]
            public Inventory.Extras Extras { get; set; }
        }

        /// <summary>
        /// Countries and protocols nested here are separate instances from the body's top-level
        /// arrays; nothing in these types links the two copies.
        /// </summary>
        public class Purpose : Inventory.Updatable, Inventory.ICustomAttributes {
            [Newtonsoft.Json.JsonPropertyAttribute("id")]
            public int Id { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("name")]
            public string Name { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("countries")]
            public Inventory.Country[] Countries { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("protocols")]
            public Inventory.Protocol[] Protocols { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("custom_attributes")]
            public Inventory.CustomAttribute[] CustomAttributes { get; set; }
        }

        public class Channel : Inventory.Updatable, Inventory.ICustomAttributes {
            [Newtonsoft.Json.JsonPropertyAttribute("id")]
            public int Id { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("name")]
            public string Name { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("protocols")]
            public Inventory.Protocol[] Protocols { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("custom_attributes")]
            public Inventory.CustomAttribute[] CustomAttributes { get; set; }
        }

        /// <summary>
        /// Lets code walk custom attributes across Purpose, Channel, City, Country, DataCenter,
        /// Group, Package, Protocol and SmartConnect uniformly; Body carries the same property but
        /// does not implement this interface.
        /// </summary>
        public interface ICustomAttributes {
            Inventory.CustomAttribute[] CustomAttributes {
                get;
                set;
            }
        }

        /// <summary>
        /// Every field, including the value, is a string, so any typed use must parse Value
        /// according to Datatype itself.
        /// </summary>
        public class CustomAttribute : Inventory.Updatable {
            [Newtonsoft.Json.JsonPropertyAttribute("id")]
            public string Id { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("attribute")]
            public string Attribute { get; set; }

            /// <summary>
            /// The C# name differs from the JSON key "type", so renaming either side breaks the
            /// binding.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("type")]
            public string Datatype { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("value")]
            public string Value { get; set; }
        }

        /// <summary>
        /// The timestamp is kept as the raw string from the response; no date parsing happens in
        /// this model.
        /// </summary>
        public class Extras {
            [Newtonsoft.Json.JsonPropertyAttribute("time_stamp")]
            public string Timestamp { get; set; }
        }

        /// <summary>
        /// Bound under the "dns" key of a Protocol through its Properties member, not from the
        /// body's own "dns" array, which uses the Dns type.
        /// </summary>
        public class DnsProperties : Inventory.Updatable {
            [Newtonsoft.Json.JsonPropertyAttribute("dns_id")]
            public int? DnsId { get; set; }

            /// <summary>
            /// NullValueHandling.Ignore skips a JSON null on read, leaving the prior value, and
            /// omits the key on write when the property is null.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("configuration_version", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public string ConfigurationVersion { get; set; }

            /// <summary>
            /// Because bool is not nullable, Ignore matters here: a JSON null is skipped rather
            /// than failing conversion, and the property stays false; on write the key is always
            /// emitted, since a bool is never null.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("multiport_enabled", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public bool MultiportEnabled { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("port_number", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public int? PortNumber { get; set; }

            /// <summary>
            /// Nullable int, so a null or absent key leaves null rather than zero, letting callers
            /// tell "not given" from 0.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("api_endpoint")]
            public int? ApiEndpoint { get; set; }
        }

        /// <summary>
        /// Country is a plain string here, not a nested Country object, so linking a city to its
        /// country means matching this string against Country fields.
        /// </summary>
        public class City : Inventory.Updatable, Inventory.ICustomAttributes {
            [Newtonsoft.Json.JsonPropertyAttribute("id")]
            public int Id { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("name")]
            public string Name { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("country")]
            public string Country { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("data_centers")]
            public Inventory.DataCenter[] DataCenters { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("protocols")]
            public Inventory.Protocol[] Protocols { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("custom_attributes")]
            public Inventory.CustomAttribute[] CustomAttributes { get; set; }
        }

        /// <summary>
        /// Carries only an id plus the inherited change flags.
        /// </summary>
        public class Reseller : Inventory.Updatable {
            [Newtonsoft.Json.JsonPropertyAttribute("id")]
            public int Id { get; set; }
        }

        /// <summary>
        /// Unlike most entries this type has no numeric id; its JSON "country" key is bound to Iso.
        /// </summary>
        public class Country : Inventory.Updatable, Inventory.ICustomAttributes {
            [Newtonsoft.Json.JsonPropertyAttribute("name")]
            public string Name { get; set; }

            /// <summary>
            /// The key "country" maps to Iso, which is distinct from Name bound to "name".
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("country")]
            public string Iso { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("latitude")]
            public double Latitude { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("longitude")]
            public double Longitude { get; set; }

            /// <summary>
            /// The property name says Enabled while the JSON key says supported; both refer to this
            /// one bool, which defaults to false if the key is absent.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("smart_dialing_supported")]
            public bool SmartDialingEnabled { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("data_centers")]
            public Inventory.DataCenter[] DataCenters { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("protocols")]
            public Inventory.Protocol[] Protocols { get; set; }

            /// <summary>
            /// Kept as a raw string with no parsing or validation in this model.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("acknowledgement_server")]
            public string AcknowledgementServer { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("custom_attributes")]
            public Inventory.CustomAttribute[] CustomAttributes { get; set; }
        }

        /// <summary>
        /// Ip and Hostname are both plain strings; nothing here requires either to be present or
        /// checks its format.
        /// </summary>
        public class DataCenter : Inventory.Updatable, Inventory.ICustomAttributes {
            [Newtonsoft.Json.JsonPropertyAttribute("id")]
            public int Id { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("name")]
            public string Name { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("ip")]
            public string Ip { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("hostname")]
            public string Hostname { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("custom_attributes")]
            public Inventory.CustomAttribute[] CustomAttributes { get; set; }
        }

        /// <summary>
        /// Holds credentials as plain strings exactly as received, and they are written back out
        /// unchanged if this model is serialized.
        /// </summary>
        public class DefaultAccount : Inventory.Updatable {
            [Newtonsoft.Json.JsonPropertyAttribute("vpn_username")]
            public string VpnUsername { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("vpn_password")]
            public string VpnPassword { get; set; }
        }

        /// <summary>
        /// The id is an int here while Group and Package use string ids, so ids cannot be compared
        /// across types without conversion.
        /// </summary>
        public class Dns : Inventory.Updatable {
            [Newtonsoft.Json.JsonPropertyAttribute("hostname")]
            public string Hostname { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("type")]
            public string Type { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("id")]
            public int Id { get; set; }
        }

        /// <summary>
        /// ParentGroupId is a string reference, not a nested object, so a group hierarchy has to be
        /// rebuilt by matching it against other groups' Id values.
        /// </summary>
        public class Group : Inventory.Updatable, Inventory.ICustomAttributes {
            [Newtonsoft.Json.JsonPropertyAttribute("id")]
            public string Id { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("name")]
            public string Name { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("parent_group_id")]
            public string ParentGroupId { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("channels")]
            public Inventory.Channel[] Channels { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("countries")]
            public Inventory.Country[] Countries { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("cities")]
            public Inventory.City[] Cities { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("protocols")]
            public Inventory.Protocol[] Protocols { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("smart_connect")]
            public Inventory.SmartConnect[] SmartConnects { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("purposes")]
            public Inventory.Purpose[] Purposes { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("packages")]
            public Inventory.Package[] Packages { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("custom_attributes")]
            public Inventory.CustomAttribute[] CustomAttributes { get; set; }
        }

        /// <summary>
        /// Pairs a configuration version string with the protocols it applies to.
        /// </summary>
        public class OvpnConfiguration : Inventory.Updatable {
            [Newtonsoft.Json.JsonPropertyAttribute("configuration_version")]
            public string ConfigurationVersion { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("protocols")]
            public Inventory.Protocol[] Protocols { get; set; }
        }

        /// <summary>
        /// Ids here are strings, unlike Channel, City and Purpose, which use ints.
        /// </summary>
        public class Package : Inventory.Updatable, Inventory.ICustomAttributes {
            [Newtonsoft.Json.JsonPropertyAttribute("id")]
            public string Id { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("name")]
            public string Name { get; set; }

            /// <summary>
            /// These limits are nullable, so null means the response gave no value and must not be
            /// read as zero.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("multi_login")]
            public int? MultiLogin { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("session_limit")]
            public int? SessionLimit { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("channels")]
            public Inventory.Channel[] Channels { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("countries")]
            public Inventory.Country[] Countries { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("cities")]
            public Inventory.City[] Cities { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("smart_connect")]
            public Inventory.SmartConnect[] SmartConnects { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("protocols")]
            public Inventory.Protocol[] Protocols { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("purposes")]
            public Inventory.Purpose[] Purposes { get; set; }

            /// <summary>
            /// Nullable like MultiLogin; a missing "bandwidth" key leaves null.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("bandwidth")]
            public int? Bandwidth { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("custom_attributes")]
            public Inventory.CustomAttribute[] CustomAttributes { get; set; }
        }

        /// <summary>
        /// The JSON key "protocol" is bound to Name, so a protocol's name arrives under that key.
        /// </summary>
        public class Protocol : Inventory.Updatable, Inventory.ICustomAttributes {
            [Newtonsoft.Json.JsonPropertyAttribute("protocol")]
            public string Name { get; set; }

            /// <summary>
            /// With Ignore, a JSON null leaves this null and a null value is omitted on write; for
            /// example, {"protocol":"x","port_number":null} reads as PortNumber null.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("port_number", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public int? PortNumber { get; set; }

            /// <summary>
            /// Kept as an unparsed string; splitting or validating the range is left to callers.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("multiport_range", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public string MultiportRange { get; set; }

            /// <summary>
            /// Recursive: each entry is itself a Protocol and may carry its own ProtocolSwitch, so
            /// a walk over this tree must stop at null arrays.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("protocol_switch")]
            public Inventory.Protocol[] ProtocolSwitch { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("custom_attributes")]
            public Inventory.CustomAttribute[] CustomAttributes { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("configuration")]
            public string Configuration { get; set; }

            /// <summary>
            /// The JSON key "dns" is bound to Properties, an array of DnsProperties rather than the
            /// body-level Dns type.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("dns")]
            public Inventory.DnsProperties[] Properties { get; set; }
        }

        /// <summary>
        /// The JSON key for lists of these is "smart_connect" in Body, Group and Package; only
        /// Group and Package name the property SmartConnects.
        /// </summary>
        public class SmartConnect : Inventory.Updatable, Inventory.ICustomAttributes {
            [Newtonsoft.Json.JsonPropertyAttribute("id")]
            public int Id { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("name")]
            public string Name { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("title")]
            public string Title { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("protocols")]
            public Inventory.Protocol[] Protocols { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("custom_attributes")]
            public Inventory.CustomAttribute[] CustomAttributes { get; set; }
        }

        /// <summary>
        /// Base for the entry types; its three flags are independent bools, so nothing here
        /// prevents more than one being true for the same entry.
        /// </summary>
        public class Updatable {
            /// <summary>
            /// Each flag defaults to false when its key is missing, so an entry with none of the
            /// keys reads as not added, not updated and not deleted.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("added")]
            public bool IsAdded { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("updated")]
            public bool IsUpdated { get; set; }

            [Newtonsoft.Json.JsonPropertyAttribute("deleted")]
            public bool IsDeleted { get; set; }
        }
    }
}
