namespace Atom.SDK.Core.Enumerations
{
    /// <summary>
    /// How a server filter applies; no filter type is read or set anywhere yet.
    /// </summary>
    public enum ServerFilterType
    {
    }
}
