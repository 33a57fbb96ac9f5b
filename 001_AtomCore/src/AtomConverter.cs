namespace Atom.Core
{
    public static class AtomConverter
    {
        /// <summary>
        /// 1970-01-01, the start of Unix time; the date helpers leave it as it is.
        /// </summary>
        public static readonly DateTime EpochDateTimeStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
