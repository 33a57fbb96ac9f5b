/*
 * Entity mapped to the SmartConnect table, linked to protocols, DNS details, groups, packages and
 * custom attribute values through navigation collections.
 */
namespace Atom.Core.Models
{
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using IModels;

	[Table("SmartConnect")]
	public class SmartConnect : ITable
	{
		#region Public Properties
		/// <summary>
		/// The database does not generate this key, so callers must set Id before an insert.
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.None)]
		public int Id { get; set; }
		public bool IsActive { get; set; } = true;
		public string Name { get; set; }
		public string Title { get; set; }
		public virtual ICollection<Protocol> Protocols { get; set; }
		public virtual ICollection<DnsDetails> DnsDetails { get; set; }

		/// <summary>
		/// Left out of the table mapping and held only in memory.
		/// </summary>
		[NotMapped]
		internal List<string> ProtocolNames { get; set; }
		#endregion

		#region Internal Properties
		internal virtual ICollection<Group> Groups { get; set; }
		internal virtual ICollection<Package> Packages { get; set; }
		#endregion

		#region Custom Attributes
		public virtual ICollection<CustomAttributeValue> CustomAttributes { get; set; }
		#endregion
	}
}
