/*
 * Version constants; AssemblyVersion is defined from PublicVersion and so always equals it.
 */
namespace ObteNex
{
    class AtomVersion
    {
        public const string CopyrightYear = "2017-2018";

        public const string PublicVersion = "1.0.0";

        public const string AssemblyVersion = PublicVersion;
    }
}
