/*
 * Login failure codes as ushort values between 0x42 and 0x49, with gaps.
 */
namespace Atom.Core
{
    public enum LoginFailedErrorCode : ushort
    {
        Exception = 0x42,
        DbError = 0x43,
        WrongCredentials = 0x45,
        Banned = 0x47,
        Maintenance = 0x48,
        Timeout = 0x49
    }
}
