/*
 * Logs messages of four severities to an optional file and to the coloured console. Each severity
 * has a short overload that passes a null file, so it logs to the console only, and a long
 * overload that takes a file base name. Every call funnels into AddMessage, which holds one static
 * lock for the whole write so file lines and console colour changes from different threads don't
 * interleave. Severity picks only the console colour and prefix; file lines carry no severity
 * text.
 */
using System;
using System.IO;

namespace Atom.Core.Diagnostics
{
    public static class Log
    {
        /// <summary>
        /// Guards both the file append and the sequence of console colour changes.
        /// </summary>
        private static readonly object LogLock = new object();
        
        public static void Info(string message)
        {
            Info(null, message);
        }

        public static void Info(string file, string message, bool outToConsole = true, bool timeStamp = true)
        {
            AddMessage(MessageSeverity.Info, file, message, outToConsole, timeStamp);
        }

        public static void Warning(string message)
        {
            Warning(null, message);
        }

        public static void Warning(string file, string message, bool outToConsole = true, bool timeStamp = true)
        {
            AddMessage(MessageSeverity.Warning, file, message, outToConsole, timeStamp);
        }

        public static void PerformanceWarning(string message)
        {
            PerformanceWarning(null, message);
        }

        public static void PerformanceWarning(string file, string message, bool outToConsole = true, bool timeStamp = true)
        {
            AddMessage(MessageSeverity.PerformanceWarning, file, message, outToConsole, timeStamp);
        }

        public static void CriticalError(string message)
        {
            CriticalError(null, message);
        }

        public static void CriticalError(string file, string message, bool outToConsole = true, bool timeStamp = true)
        {
            AddMessage(MessageSeverity.CriticalError, file, message, outToConsole, timeStamp);
        }

        private static void AddMessage(MessageSeverity severity, string file, string message, bool outToConsole = true, bool timeStamp = true)
        {
            lock (LogLock)
            {
                // A null or empty file name skips file output entirely.
                if (!string.IsNullOrEmpty(file))
                {
                    try
                    {
                        // Creates the file's directory if needed; a failure here is swallowed, so
                        // a bad path fails later when the StreamWriter opens.
                        var path = Path.GetDirectoryName(file);
                        if (!string.IsNullOrEmpty(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                    }
                    catch { }
                    // With timeStamp on, the current hour is appended to the name (yyyyMMddHH), so
                    // each hour gets its own file; the writer appends rather than overwrites.
                    using (var writer = new StreamWriter($"{file}{(timeStamp ? DateTime.Now.ToString("yyyyMMddHH") : "")}.txt", true))
                    {
                        writer.AutoFlush = true;
                        // The time prefix uses the current culture's long time pattern and appears
                        // only when timeStamp is set.
                        writer.WriteLine($"{(timeStamp ? DateTime.Now.ToString("T") + " : " : "")}{message}");
                        writer.Close();
                    }
                }

                if (outToConsole)
                {
                    Console.ForegroundColor = ConsoleColor.DarkGray;
                    // The console line always gets a millisecond time stamp, whatever timeStamp
                    // says.
                    Console.Write($"[{DateTime.Now:yyyy.MM.dd-HH.mm.ss:fff}] ");
                    Console.ForegroundColor = GetLogColor(severity);
                    Console.WriteLine($"{GetSeverityText(severity)}{message}");
                    // Restores the default colours so later console output is not tinted.
                    Console.ResetColor();
                }
            }
        }

        private static ConsoleColor GetLogColor(MessageSeverity severity)
        {
            switch (severity)
            {
                case MessageSeverity.PerformanceWarning:
                case MessageSeverity.Warning:
                    return ConsoleColor.Yellow;

                case MessageSeverity.CriticalError:
                    return ConsoleColor.Red;
            }

            // Info, and any value not listed, gets the same dark grey as the time stamp.
            return ConsoleColor.DarkGray;
        }

        private static string GetSeverityText(MessageSeverity severity)
        {
            switch (severity)
            {
                case MessageSeverity.CriticalError:
                    return "Critical Error: ";
                case MessageSeverity.PerformanceWarning:
                    return "Performance Warning: ";

                case MessageSeverity.Warning:
                    return "Warning: ";
            }

            // Info has no prefix, so its console line is the bare message.
            return "";
        }
    }
}
