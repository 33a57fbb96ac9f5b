/*
 * Integer 2D point with a copy constructor and Euclidean distance, computed in double and returned
 * as float; from (0, 0) to (3, 4) the distance is 5.
 */
using Atom.Core.Diagnostics;

namespace Atom.Core.Mathematics
{
    public class Vector2
    {
        public int X { get; set; }

        public int Y { get; set; }

        public Vector2(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public Vector2(Vector2 vector)
        {
            this.X = vector.X;
            this.Y = vector.Y;
        }

        public float DistanceTo(Vector2 target)
        {
            return this.DistanceTo(target.X, target.Y);
        }

        public float DistanceTo(int x, int y)
        {
            return (float)System.Math.Sqrt(System.Math.Pow(x - this.X, 2) + System.Math.Pow(y - this.Y, 2));
        }
    }
}
