namespace Atom.SDK.Core.Enumerations
{
    /// <summary>
    /// What made a connection redial; no reconnect type is read or set anywhere yet.
    /// </summary>
    internal enum ReconnectType
    {
    }
}
