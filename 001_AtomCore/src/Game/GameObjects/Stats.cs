/*
 * Stats has only an empty constructor; GameObject creates one for each object.
 */
namespace Atom.Core.Game.GameObjects
{
    public class Stats
    {
        public Stats()
        {

        }
    }
}
