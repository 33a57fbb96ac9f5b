/*
 * Packs a DateTime into one int bit field: minute from bit 25, hour from bit 19, day from bit 13,
 * month from bit 8, and years since 2000 in the low byte.
 */
using System;

namespace Atom.Core.Extensions
{
    public static class DateTimeExtensions
    {
        public static int Shift(this DateTime value, bool neverIfNull = false)
        {
            int binary = 0;
            // Seconds are dropped; a minute of up to 59 fits in bits 25 to 30.
            binary |= value.Minute << 25;

            binary |= (value.Hour & 0b111111) << 19;

            binary |= (value.Day & 0b111111) << 13;

            binary |= (value.Month & 0b11111) << 8;
            
            // The byte cast keeps the offset in 0 to 255, e.g. 2018 stores 18.
            binary |= (byte) (value.Year - 2000);

            if (neverIfNull && binary == 0)
                return 0x76BBECFF;

            return binary;
        }
    }
}
