namespace Atom.SDK.Core.Enumerations.AtomShield
{
    /// <summary>
    /// What the shield blocks on a connection.
    /// </summary>
    public enum AtomShieldFeatureType
    {
        BlockMalicious,
        BlockTrackers
    }
}
