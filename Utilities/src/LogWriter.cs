/*
 * Writes timestamped lines to a text file in a subfolder of the user's Documents folder, but only
 * when a registry value opts in. The static constructor reads that opt-in once. LogSystem then
 * creates one shared writer through Sys on first use and passes each message to its Log method.
 * Any failure while creating the writer or writing clears the shared enabled flag, and after that
 * LogSystem returns at once for the rest of the process.
 */
using System;
using System.IO;
using Microsoft.Win32; 

namespace Utilities
{
    /// <summary>
    /// Log file writer for writing out event logs to a user-readible file
    /// </summary>
    public class LogWriter
    {
        private const string SubFolder = "SteelSeriesSystemLog";
        /// <summary>
        /// Set by the static constructor and afterwards only ever set to false; no code path turns
        /// it back on.
        /// </summary>
        private static bool _sysLogIsEnabled;
        private static LogWriter _systemLog;

        private readonly DateTime _startTime;
        private readonly StreamWriter _streamWriter;

        /// <summary>
        /// Creates the shared writer on first access. LogSystem reaches this only while logging is
        /// enabled, so no file is opened when logging is off.
        /// </summary>
        private static LogWriter Sys
        {
            get 
            {
                if (_systemLog == null)
                {
                    _systemLog = new LogWriter();
                }
                return _systemLog;
            }
        }

        static LogWriter()
        {
            _sysLogIsEnabled = RegSysLogEnabled();
        }

        /// <summary>
        /// Creates new LogWriter. Creates a new Log file 
        /// at path {Documents}/SteelSeriesSystemLog/Engine {date and time}.txt
        /// </summary>
        public LogWriter()
        {
            _startTime = DateTime.Now;
            string fileName = GetUnusedFileName();
            // Opening the file throws if the log folder is missing, which is why RegSysLogEnabled
            // checks for that folder. A throw here leaves Sys through LogSystem's catch.
            _streamWriter = new StreamWriter(fileName);
            Log(string.Format("Start at {0} {1}", _startTime.ToShortDateString(), _startTime.ToLongTimeString()));
        }

        public static string GetLogDirectory()
        {
            var directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            directory = Path.Combine(directory, SubFolder);
            return directory;
        }

        /// <summary>
        /// Builds the path from the current time to the second, in the form Engine
        /// yyyy_MM_dd_HH_mm_ss.txt inside the log folder.
        /// </summary>
        private string GetUnusedFileName()
        {
            var directory = GetLogDirectory();

            var now = DateTime.Now;
            var dateString = now.ToString("yyyy_MM_dd_HH_mm_ss");

            foreach (var character in Path.GetInvalidFileNameChars())
            {
                dateString = dateString.Replace(character, '.');
            }
            dateString = dateString.Replace(":", ".");

            var fileNameString = string.Format("Engine {0}.txt", dateString);
            var fileName = Path.Combine(directory, fileNameString);
            return fileName;
        }


        public static void LogSystem(string message)
        {
            if (!_sysLogIsEnabled)
            {
                return;
            }

            try
            {
                Sys.Log(message);
            }
            catch
            {
                _sysLogIsEnabled = false;
            }
        }

        private void Log(string message)
        {
            try
            {
                var timeFromStart = DateTime.Now.Subtract(_startTime);
                // Minutes are total minutes rounded down, and no field is zero-padded. For
                // example, 1 minute 5 seconds 7 ms after start gives 1:5.7.
                var timestamp = string.Format("{0}:{1}.{2}", (int)Math.Floor(timeFromStart.TotalMinutes),
                    timeFromStart.Seconds, timeFromStart.Milliseconds);

                _streamWriter.WriteLine("{0}\t{1}", timestamp, message);
                _streamWriter.Flush();
            }
            catch
            {
                // A write failure in any instance clears the shared system-log flag, not just this
                // writer.
                _sysLogIsEnabled = false;
            }
        }

        public static bool RegSysLogEnabled()
        {
            const string regKeyPath = @"HKEY_CURRENT_USER\SOFTWARE\SteelSeries\SteelSeries Engine";
            const string regKeyName = "LogSSExceptionsAndEvents";

            //Check that output folder exists
            if (!Directory.Exists(GetLogDirectory()))
            {
                return false;
            }

            //Default value requested
            var defaultValue = (object)0;

            //Check that registery key is valid integer
            object logSSExceptionsAndEventsValue = null;
            // GetValue returns null when the key is missing and the default 0 when the value is
            // missing. A string value is not an int, so each of these cases leaves logging off.
            logSSExceptionsAndEventsValue = Registry.GetValue(regKeyPath, regKeyName, defaultValue);
            if (!(logSSExceptionsAndEventsValue is int))
            {
                return false;
            }

            //Check that registery key is '1'
            var preference = (int)logSSExceptionsAndEventsValue;
            if (preference != 1)
            {
                return false;
            }

            return true;
        }
    }
}
