/*
 * Parses semicolon- or comma-separated text into rows of typed objects and writes rows back as
 * delimited text, working either in memory through RawData or through subclass streams. Read pulls
 * lines one by one, records each in RawLines, and splits each into cells. Once at least one row is
 * stored, it searches the stored rows for a header matching the descriptions of the enum T. After
 * a header is found, each cell is converted to the Type that GetEnumValue gives for the enum value
 * mapped to its column. Cells without such a mapping get their type inferred. Virtual hooks let
 * subclasses change stream opening, header skipping, row filtering and post-processing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;

using NLog;

namespace Atom.Core
{
    public class DelimitedStream<T> where T : struct, IConvertible
    {
        /// <summary>
        /// Replaces the null logger set by the field initializer with a logger for this class.
        /// </summary>
        public DelimitedStream()
        {
            // the logger of this class
            this._logger = NLog.LogManager.GetCurrentClassLogger();

            this._rawLines = new List<string>();
        }

        /// <summary>
        /// Source bytes for the in-memory reader, and the target that receives the bytes produced
        /// when Write uses the in-memory writer. It must be set before Read when the base
        /// GetStreamReader is used, because the MemoryStream constructor rejects null.
        /// </summary>
        byte[] _rawData;
        public byte[] RawData
        {
            get { return _rawData; }
            set { _rawData = value; }
        }

        /// <summary>
        /// Lines of the last Read, exactly as read. The list is cleared at the start of every Read.
        /// </summary>
        readonly List<string> _rawLines;
        public ReadOnlyCollection<string> RawLines { get { return _rawLines.AsReadOnly(); } }

        /// <summary>
        /// A cell equal to this text becomes null instead of being kept as a string.
        /// </summary>
        string _emptyValue;
        public string EmptyValue
        {
            get { return _emptyValue; }
            set { _emptyValue = value; }
        }

        Logger _logger = LogManager.CreateNullLogger();
        public Logger Logger { get { return _logger; } }

        char _separator = ';';
        public char Separator
        {
            get { return _separator; }
            set { _separator = value; }
        }

        /// <summary>
        /// Count of stored rows scanned by FindColMapping up to and including the header row. If
        /// the header is the second row, it is 2, which is also the index of the first data row.
        /// </summary>
        int _firstRow;
        public int FirstRow { get { return _firstRow; } }

        readonly Dictionary<T, int> _colMapping = new Dictionary<T, int>();
        public Dictionary<T, int> ColMapping { get { return _colMapping; } }

        bool _colMappingFound = false;
        public bool IsColMappingFound { get { return _colMappingFound; } }

        /// <summary>
        /// Returns an empty list if no reader can be opened. Mapping is attempted only before rows
        /// after the first, so the first line is always parsed with type inference alone.
        /// </summary>
        public virtual List<object[]> Read()
        {
            List<object[]> data = new List<object[]>();

            _rawLines.Clear();

            StreamReader sr = OpenStreamReader();
            if (sr == null)
                return data;

            int maxNumColumn = 0;
            ReadDummyHeader(sr);

            while (!sr.EndOfStream)
            {
                string line = ReadLineFromStream(sr);
                if (line != null)
                {
                    if (data.Count > 0)
                        if (EnumerableTools.IsNullOrEmpty(_colMapping))
                            FindColMapping(ref data);

                    ReadLine(line, ref data, ref maxNumColumn);
                }
            }

            sr.Close();

            PostProcessData(ref data);

            return data;
        }

        public virtual bool Write(List<object[]> mainHeader, List<object[]> data)
        {
            StreamWriter sw = OpenStreamWriter();
            if (sw == null)
                return false;

            // Each row is joined with the separator and ends with a trailing separator: [1, "x"]
            // becomes "1;x;".
            foreach (var line in mainHeader)
                sw.WriteLine(string.Join(_separator.ToString(), line.Select(o => o)) + _separator);

            // Rows are written starting at index 1, so data[0] is not part of the output.
            for (int i = 1; i < data.Count; i++)
            {
                var l = data[i];

                sw.WriteLine(string.Join(_separator.ToString(), l.Select(o => o)) + _separator);
            }

            // Flushing first pushes buffered text into the stream, so RawData captures the
            // complete output before the writer is closed. A file-backed writer is not a
            // MemoryStream, and RawData is left unchanged in that case.
            sw.Flush();
            if (sw.BaseStream is MemoryStream written)
                _rawData = written.ToArray();
            sw.Close();

            return true;
        }

        /// <summary>
        /// Compares the number of pieces each separator splits the line into. A tie picks ';', so
        /// "a,b;c" gives 2 against 2 and keeps the semicolon.
        /// </summary>
        public void AutoDetectSeparator(string line)
        {
            int nbComma = line.Split(',').Length;
            int nbSemicolon = line.Split(';').Length;

            if (nbComma > nbSemicolon)
                _separator = ',';
            else
                _separator = ';';
        }

        /// <summary>
        /// True only when the column has a real index. Columns that FindColMapping did not locate
        /// stay at -1.
        /// </summary>
        public bool HasColumn(T column)
        {
            int index;
            return _colMapping != null && _colMapping.TryGetValue(column, out index) && index > -1;
        }

        #region Virtual methods
        protected virtual void ReadDummyHeader(StreamReader sr)
        {
            // nothing in the base version
        }

        protected virtual object[] ApplyCustomFilter(object[] line)
        {
            // do nothing
            return line;
        }

        protected virtual StreamReader OpenStreamReader()
        {
            return GetStreamReader();
        }
        protected virtual StreamReader GetStreamReader()
        {
            return new StreamReader(new MemoryStream(_rawData), Atom.Core.StringTools.DefaultWindowsEncoding);
        }

        protected virtual string ReadLineFromStream(StreamReader sr)
        {
            string line = sr.ReadLine();
            _rawLines.Add(line);

            return line;
        }

        protected virtual StreamWriter OpenStreamWriter()
        {
            return GetStreamWriter();
        }
        protected virtual StreamWriter GetStreamWriter()
        {
            return new StreamWriter(new MemoryStream(), Atom.Core.StringTools.DefaultWindowsEncoding);
        }

        protected virtual void PreProcessHeaderLine(int headerLineNumber, ref string line)
        {
            // do nothing
        }

        protected virtual void PostProcessData(ref List<object[]> data)
        {
            // do nothing
        }

        #endregion

        #region Internal Methods
        protected bool ReadLine(string aLine, ref List<object[]> data, ref int maxNumColumn)
        {
            // Trailing separators are removed first, so a line made only of separators counts as
            // empty and is skipped.
            aLine = aLine.TrimEnd(_separator);
            if (EnumerableTools.IsNullOrEmpty(aLine))
                return false;

            string[] contents = aLine.Split(_separator);
            // The widest line seen so far sets the array size. A shorter later line is padded with
            // nulls: after "a;b;c", the line "x;y" becomes [x, y, null].
            maxNumColumn = Math.Max(maxNumColumn, contents.Length);

            object[] line = new object[maxNumColumn];
            for (int i = 0; i < contents.Length; i++)
            {
                line[i] = ManageContent(contents[i], i);
            }

            line = ApplyCustomFilter(line);
            // Since maxNumColumn never shrinks, the length test can only reject a row when
            // ApplyCustomFilter returns an array shorter than the first stored row.
            if (data != null)
                if (data.Count == 0 || (data.Count > 0 && data[0].Length <= line.Length))
                {
                    data.Add(line);
                    return true;
                }
            return false;
        }

        private object ManageContent(string content, int i)
        {
            String sContent;
            Type columnType;

            // A typed conversion applies only when some enum value is mapped to column i and
            // GetEnumValue yields a Type. Otherwise, or when that Type is not one of the five
            // handled here, the cell falls through to inference.
            if (!EnumerableTools.IsNullOrEmpty(_colMapping))
            {
                IEnumerable<KeyValuePair<T, int>> search = _colMapping.Where(a => a.Value == i);
                if (!EnumerableTools.IsNullOrEmpty(search) && (columnType = (search.First().Key.GetEnumValue() as Type)) != null)
                {
                    // Commas become dots so that a decimal comma parses with the invariant
                    // culture: "3,14" gives 3.14.
                    sContent = content.Replace(',', '.');

                    if (columnType == typeof(string))
                        return (content == EmptyValue) ? null : (object)content;
                    else if (columnType == typeof(double))
                        return (double.TryParse(sContent, NumberStyles.Float, CultureInfo.InvariantCulture, out double dResult)) ? dResult : ((sContent == EmptyValue) ? null : (object)sContent);
                    else if (columnType == typeof(int))
                        return (int.TryParse(sContent, NumberStyles.Integer, CultureInfo.InvariantCulture, out int iResult)) ? iResult : ((sContent == EmptyValue) ? null : (object)sContent);
                    else if (columnType == typeof(TimeSpan))
                    {
                        // A value such as "12:30:15.500" becomes "1.12:30:15.500", which TimeSpan
                        // parses with a day part of 1.
                        if (sContent.Contains(":") && sContent.Contains("."))
                            sContent = "1." + sContent;

                        return (TimeSpan.TryParse(sContent, out TimeSpan tsResult)) ? tsResult : ((sContent == EmptyValue) ? null : (object)sContent);
                    }
                    else if (columnType == typeof(System.DateTime))
                    {
                        if (TryParseDateTime(sContent, out DateTime dtResult))
                        {
                            // Time-only text, with a colon but no dot or slash, that parses to a
                            // year before 2000 is shifted forward by 2000 years.
                            if (sContent.Contains(":") && !sContent.Contains(".") && !sContent.Contains("/") && dtResult.Year < 2000) //hh:mm:ss hh:mm / hh:mm:ss.fff
                                dtResult = dtResult.AddYears(2000);

                            return dtResult;
                        }

                        // An unparseable value is kept as the comma-replaced string, unless it
                        // equals EmptyValue.
                        return (sContent == EmptyValue) ? null : (object)sContent;
                    }
                }
            }

            // default case
            if (!string.IsNullOrEmpty(content))
            {
                // Inference order matters: double is tried first, so "12" and "1.5" become
                // doubles. A TimeSpan is returned only for text containing both ':' and '.', such
                // as "08:15:30.25". Anything else with a colon is tried as a DateTime.
                bool isTimeSpanWithoutDays = false;
                bool isTimeWithoutDate = false;

                sContent = content.Replace(',', '.');
                if (sContent.Contains(":") && sContent.Contains("."))
                {
                    sContent = "1." + sContent;
                    isTimeSpanWithoutDays = true;
                }
                else if (sContent.Contains(":") && !sContent.Contains("/"))
                    isTimeWithoutDate = true;

                if (double.TryParse(sContent, NumberStyles.Float, CultureInfo.InvariantCulture, out double dResult))
                    return dResult;
                else if (TimeSpan.TryParse(sContent, out TimeSpan tsResult) && isTimeSpanWithoutDays)
                    return tsResult;
                else if (TryParseDateTime(sContent, out DateTime dtResult))
                {
                    if (isTimeWithoutDate && dtResult.Year < 2000) //hh:mm:ss hh:mm / hh:mm:ss.fff
                        dtResult = dtResult.AddYears(2000);

                    return dtResult;
                }
                else
                {
                    if (sContent == EmptyValue)
                        return null;

                    return sContent;
                }
            }

            // Null or empty cells map to null.
            return null;
        }
        /// <summary>
        /// The current culture is tried first and the invariant culture only if that fails, so a
        /// value like "01/02/2020" is read by the machine's date order whenever it is valid there.
        /// </summary>
        private bool TryParseDateTime(string sContent, out DateTime dtResult)
        {
            bool bRes = DateTime.TryParse(sContent, CultureInfo.CurrentCulture, DateTimeStyles.None, out dtResult);
            if (!bRes)
                bRes = DateTime.TryParse(sContent, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtResult);

            return bRes;
        }

        /// <summary>
        /// Every enum value is reset to -1, and the stored rows are scanned in order. Each string
        /// cell is compared case-insensitively with each enum description, and the first match sets
        /// that value's column. Scanning stops after the first row with any match. If no row
        /// matches, _firstRow ends equal to the row count.
        /// </summary>
        private bool FindColMapping(ref List<object[]> data)
        {
            _colMapping.Clear();
            foreach (T value in typeof(T).GetEnumValues()) // every column starts unmapped
                _colMapping.Add(value, -1);

            if (EnumerableTools.IsNullOrEmpty(_colMapping))
                return false;

            _firstRow = 0;
            _colMappingFound = false;

            foreach (var line in data)
            {
                for (int i = 0; i < line.Length; i++)
                {
                    if (line[i] is string sValue && !string.IsNullOrEmpty(sValue))
                    {
                        // ToList takes a snapshot, because the dictionary is updated inside the
                        // loop. If two cells match the same description, the later column index
                        // wins.
                        foreach (var value in _colMapping.ToList())
                        {
                            if (value.Key.GetEnumDescription().Equals(sValue, StringComparison.InvariantCultureIgnoreCase))
                            {
                                _colMapping[value.Key] = i;
                                _colMappingFound = true;
                                break;
                            }
                        }
                    }
                }
                _firstRow++;
                if (_colMappingFound)
                    break;
            }

            return _colMappingFound;
        }
        #endregion
    }
}
