using System;

namespace Atom.Core.Platform
{
    /// <summary>
    /// Provides data about system time.
    /// </summary>
    public static class SystemTime
    {
        /// <summary>
        /// Returns the current date and time in total number of seconds in UTC/Unix Time.
        /// </summary>
        /// <returns>The total number of seconds of the current date.</returns>
        public static long Seconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Returns the current date and time in total number of milliseconds in UTC/Unix Time.
        /// </summary>
        /// <returns>The total number of milliseconds of the current date.</returns>
        public static long Milliseconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
