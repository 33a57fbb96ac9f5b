/*
 * Base for game objects, with a handle, level, position and stats; the constructor creates a
 * default Position and Stats so neither starts null.
 */
namespace Atom.Core.Game.GameObjects
{
    public class GameObject
    {
        public ushort Handle { get; set; }

        public byte Level { get; set; }

        public Position Position { get; set; }

        public Stats Stats { get; set; }

        public GameObject()
        {
            this.Position = new Position();
            this.Stats = new Stats();
        }
    }
}
