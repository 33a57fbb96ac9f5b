/*
 * Plain data holder for a byte slot and two ushort values, Code and Value.
 */
namespace Atom.Core.Game
{
    public class Shortcut
    {
        public byte Slot { get; set; }

        public ushort Code {get;set;}

        public ushort Value { get; set; }

        public Shortcut(){ }
    }
}
