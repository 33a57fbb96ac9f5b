/*
 * Appends a timestamped line to a per-day text file in a Logs folder under the application's base
 * directory. It creates the folder and the file on first use, and it catches every exception so
 * that a logging failure never reaches the caller.
 */
using System;
using System.IO;

namespace Atom.SDK.Core.Helper
{
    class ServiceLogger
    {
        public static void Log(string message)
        {

            try
            {
                string folderPath = AppDomain.CurrentDomain.BaseDirectory + "\\Logs";
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                // The file name holds today's date in the current culture's short form with each
                // '/' turned into '_', so month/day/year becomes ServiceLog_month_day_year.txt,
                // while any other separator is kept.
                string filepath = AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\ServiceLog_" + DateTime.Now.Date.ToShortDateString().Replace('/', '_') + ".txt";
                if (!File.Exists(filepath))
                {
                    // Create a file to write to.   
                    using (StreamWriter sw = File.CreateText(filepath))
                    {
                        sw.WriteLine(DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.ffff tt") + " : "+ message);
                    }
                }
                else
                {
                    using (StreamWriter sw = File.AppendText(filepath))
                    {
                        sw.WriteLine(DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.ffff tt") + " : " + message);
                    }
                }
            }
            catch
            {

            }
        }

    }
}
