/*
 * Groups inventory data into one object: a single timestamp plus one list per entity type, from
 * resellers to protocols. No constructor creates the lists, so each stays null until assigned.
 */
namespace Atom.Core.Models.Helpers
{
    using System.Collections.Generic;

    internal class InventoryTables
    {
        #region Internal Properties
        /// <summary>
        /// Holds a single Timestamp record, unlike every other member here, which holds a list of
        /// rows.
        /// </summary>
        internal Timestamp InventoryTimestamp { get; set; }
        internal List<Reseller> Resellers { get; set; }
        internal List<DefaultAccount> DefaultAccounts { get; set; }
        internal List<CustomAttribute> CustomAttributes { get; set; }
        internal List<Package> Packages { get; set; }
        internal List<Group> Groups { get; set; }
        internal List<DnsDetails> DnsDetails { get; set; }
        /// <summary>
        /// Kept apart from DnsDetails above; each list has its own entity type.
        /// </summary>
        internal List<Dns> Dns { get; set; }
        internal List<DataCenter> DataCenters { get; set; }
        internal List<OvpnConfig> OvpnConfigs { get; set; }
        internal List<SmartConnect> SmartConnects { get; set; }
        internal List<Channel> Channels { get; set; }
        internal List<City> Cities { get; set; }
        internal List<Purpose> Purposes { get; set; }
        internal List<Country> Countries { get; set; }
        internal List<ProtocolSwitch> ProtocolSwitches { get; set; }
        internal List<Protocol> Protocols { get; set; }
        #endregion
    }
}
