/*
 * Describes one stored configuration record: the version, protocol and active flag map to table
 * columns, while Config and ProtocolNames are kept only in memory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Atom.Core.IModels;

namespace Atom.Core.Models
{
    [Table("OvpnConfig")]
    public class OvpnConfig : ITable
    {
        /// <summary>
        /// New records start active unless set otherwise.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public int Id { get; set; } = 0;

        public string Version { get; set; } = null;
        public virtual Protocol Protocol { get; set; } = null;

        /// <summary>
        /// Excluded from the table, so this stays null after loading until code sets it.
        /// </summary>
        [NotMapped]
        public string Config { get; set; } = null;

        [NotMapped]
        internal List<string> ProtocolNames { get; set; } = null;
        
        internal string Key { get; set; } = null;
        internal string Cert { get; set; } = null;
        internal string Auth { get; set; } = null;
        internal string Ca { get; set; } = null;

        internal string MinifiedConfig { get; set; } = null;
    }
}
