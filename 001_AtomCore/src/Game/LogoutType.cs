/*
 * Logout kinds stored as a byte, numbered 0, 1 and 2.
 */
namespace Atom.Core.Game
{
    public enum LogoutType : byte
    {
        LT_SERVERSELECT = 0x0,
        LT_CHARSELECT,
        LT_EXIT
    }
}
