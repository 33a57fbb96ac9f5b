/*
 * A Vector2 point plus a short D value; the parameterless constructor sets X, Y and D all to 0.
 */
using Atom.Core.Game.GameObjects;
using Atom.Core.Mathematics;

namespace Atom.Core.Game
{
    public class Position : Vector2
    {
        public short D { get; set; }

        public Position() : base(0, 0)
        {
            this.D = 0;
        }

        public Position(int x, int y, short d) : base(x, y)
        {
            this.D = d;
        }
    }
}
