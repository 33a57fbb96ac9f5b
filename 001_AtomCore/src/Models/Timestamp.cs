/*
 * Key/value row in the Timestamps table; IsActive defaults to true and Id follows Entity
 * Framework's default key convention.
 */
namespace Atom.Core.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using IModels;

    [Table("Timestamps")]
    public class Timestamp : ITable
    {
        public int Id { get; set; }
        public bool IsActive { get; set; } = true;
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
