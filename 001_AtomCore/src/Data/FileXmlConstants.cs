namespace Atom.Core.Data;
/// <summary>
/// Constants used by the fileXml
/// </summary>
public class FileXmlConstants
{
    /// <summary>
    /// File extension for backup file
    /// </summary>
    public const string BackupExtension = ".bak";
    /// <summary>
    /// File extension for temporary file
    /// </summary>
    public const string TempExtension = ".tmp";
    /// <summary>
    /// File extension for recover file
    /// </summary>
    public const string RecoverExtension = ".recover";
}
