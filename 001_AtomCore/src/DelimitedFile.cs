/*
 * Adds file-path handling and retrying opens on top of the delimited reader and writer in
 * DelimitedStream. Read and Write first check that FilePath is set and that its extension matches
 * FileExtension, then hand off to the base parsing or formatting. The base calls OpenStreamReader
 * and OpenStreamWriter, which retry GetStreamReader and GetStreamWriter once a second. They return
 * null once the attempt limit is passed, and the base then yields an empty result or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Atom.Core
{
    public class DelimitedFile<T> : DelimitedStream<T> where T : struct, IConvertible
    {
        public DelimitedFile() : base()
        { }

        string _filepath = string.Empty;
        public string FilePath
        {
            get { return _filepath; }
            set { _filepath = value; }
        }

        /// <summary>
        /// Compared against the upper-cased extension of FilePath, so this value must itself be
        /// upper case: with ".CSV", both "a.csv" and "a.CSV" pass, while setting ".csv" would
        /// reject every file.
        /// </summary>
        string _fileExtension = ".CSV";
        public string FileExtension
        {
            get { return _fileExtension; }
            set { _fileExtension = value; }
        }

        int _openMaxAttempt = 30;
        public int OpenMaxAttempt
        {
            get { return _openMaxAttempt; }
            set { _openMaxAttempt = value; }
        }

        int _writeMaxAttempt = 3;
        public int WriteMaxAttempt
        {
            get { return _writeMaxAttempt; }
            set { _writeMaxAttempt = value; }
        }

        /// <summary>
        /// Validation order is path set, file exists, extension matches. Each failure throws
        /// ApplicationException instead of returning an empty list.
        /// </summary>
        public override List<object[]> Read()
        {
            if (string.IsNullOrEmpty(FilePath))
                throw new ApplicationException($"{GetType().Name}.Read ; FilePath not defined");

            FileInfo fileInfo = new FileInfo(FilePath);
            if (!fileInfo.Exists)
                throw new ApplicationException($"{GetType().Name}.Read ; FilePath doesn't exist: {FilePath}");

            if (fileInfo.Extension.ToUpperInvariant() != FileExtension)
                throw new ApplicationException($"{GetType().Name}.Read ; FilePath: invalid file extension / {FileExtension} expected");

            return base.Read();
        }

        /// <summary>
        /// Unlike Read, the file does not need to exist, because the writer creates or overwrites
        /// it.
        /// </summary>
        public override bool Write(List<object[]> mainHeader, List<object[]> data)
        {
            if (string.IsNullOrEmpty(FilePath))
                throw new ApplicationException($"{GetType().Name}.Write ; FilePath not defined");

            FileInfo fileInfo = new FileInfo(FilePath);
            if (fileInfo.Extension.ToUpperInvariant() != FileExtension)
                throw new ApplicationException($"{GetType().Name}.Write ; FilePath: invalid file extension / {FileExtension} expected");

            return base.Write(mainHeader, data);
        }

        /// <summary>
        /// Every failed open, whether an exception or a null reader, counts one attempt and waits
        /// one second before trying again.
        /// </summary>
        protected override StreamReader OpenStreamReader()
        {
            int attempts = 0;
            bool opened = false;
            StreamReader streamReader = null;

            while (!opened)
            {
                try
                {
                    streamReader = GetStreamReader();
                    opened = (streamReader != null);
                    if (streamReader == null)
                    {
                        attempts++;
                        Thread.Sleep(1000);
                    }
                }
                catch (System.Exception)
                {
                    attempts++;
                    Thread.Sleep(1000);
                }

                // With the default OpenMaxAttempt of 30, the 31st failure makes attempts 31, which
                // exceeds 30. The method gives up and returns null after about 31 seconds of
                // waiting.
                if (attempts > OpenMaxAttempt)
                {
                    return null;
                }
            }

            return streamReader;
        }
        protected override StreamReader GetStreamReader()
        {
            return new StreamReader(FilePath, Atom.Core.StringTools.DefaultWindowsEncoding);
        }

        /// <summary>
        /// Only exceptions count as failures here, because a writer that is created without
        /// throwing ends the loop at once.
        /// </summary>
        protected override StreamWriter OpenStreamWriter()
        {
            int attempts = 0;
            bool opened = false;
            StreamWriter streamWriter = null;

            while (!opened)
            {
                try
                {
                    streamWriter = GetStreamWriter();
                    opened = true;
                }
                catch (System.Exception)
                {
                    attempts++;
                    Thread.Sleep(1000);
                }

                // With the default WriteMaxAttempt of 3, the fourth failed open returns null, and
                // the base Write then reports false.
                if (attempts > WriteMaxAttempt)
                {
                    return null;
                }
            }

            return streamWriter;
        }
        protected override StreamWriter GetStreamWriter()
        {
            // The false append flag truncates any existing file, so each Write replaces the whole
            // file content.
            return new StreamWriter(FilePath, false, Atom.Core.StringTools.DefaultWindowsEncoding);
        }
    }
}
