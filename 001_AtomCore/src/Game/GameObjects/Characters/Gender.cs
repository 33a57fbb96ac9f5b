/*
 * Character gender stored as a byte; Female is 0 and Male 1.
 */
namespace Atom.Core.Game.GameObjects.Characters
{
    public enum Gender : byte
    {
        Female,
        Male
    }
}
