namespace Atom.Core
{
    /// <summary>
    /// Filters of the file dialogs of the editors.
    /// </summary>
    public static class FileFilter
    {
        public const string AllFilter = "All files (*.*)|*.*";
        public const string CsvFilter = "CSV files (*.csv)|*.csv";
        public const string CsvOutputFilter = "CSV files (*.csv)|*.csv|" + AllFilter;
    }
}
