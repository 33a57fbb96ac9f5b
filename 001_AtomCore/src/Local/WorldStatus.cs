/*
 * World status codes as a byte; 7 and 8 have no name, and Medium and High are 9 and 10.
 */
namespace Atom.Core.Local
{
    public enum WorldStatus : byte
    {
        Offline = 0x00,
        Maintenance = 0x01,
        Empty = 0x02,
        Reserved = 0x03,
        OfflineUnk = 0x04,
        Full = 0x05,
        Low = 0x06,
        Medium = 0x09,
        High = 0x0A
    }
}
