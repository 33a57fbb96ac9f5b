/*
 * Tutorial states 0 to 3, with TS_MAX at 4, one past the last.
 */
namespace Atom.Core.Game.Tutorial
{
    public enum TutorialState
    {
        TS_PROGRESS = 0,
        TS_DONE = 1,
        TS_SKIP = 2,
        TS_EXCEPTION = 3,
        TS_MAX = 4
    }
}
