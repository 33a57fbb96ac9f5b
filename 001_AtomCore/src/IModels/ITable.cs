/*
 * Contract for records that expose a settable active flag.
 */
namespace Atom.Core.IModels
{
    internal interface ITable
    {
        bool IsActive { get; set; }
    }
}
