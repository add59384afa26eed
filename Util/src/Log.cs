/*
 * Appends timestamped lines to a single text file, which defaults to the roaming application data
 * folder until Init supplies a folder. Nothing is written before the first Init call, because
 * every writer checks _initialized and returns early. Public calls produce a line, WriteLogLine
 * stamps it with the local time and a newline, and WriteToLogFile raises LogHook with the finished
 * text and then appends it under a lock. Failures to create the folder, run the hook or append the
 * text are shown in a message box instead of being thrown.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Management;

namespace Util
{
    public static class Log
    {
        public class LogHookEventArgs : EventArgs
        {
            public string Line { get; set; }
        };

        /// <summary>
        /// Raised on the writing thread with the exact text about to be appended, including the
        /// timestamp and trailing newline; the sender is null.
        /// </summary>
        public static event EventHandler<LogHookEventArgs> LogHook;
        /// <summary>
        /// Set once by Init and never cleared.
        /// </summary>
        private static bool _initialized = false;
        /// <summary>
        /// Replaced by Init before any write; the same string also serves as the lock object for
        /// appends.
        /// </summary>
        private static string LogFileName = System.IO.Path.Combine(System.Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData), "IC Measure\\log.txt");
        private static string ProgramName;

        /// <summary>
        /// The box is modal, so the logging thread waits for the user, once for every failing
        /// write.
        /// </summary>
        static void ReportLogError(Exception ex)
        {
            MessageBox.Show(
                String.Format(
                    "{0}",
                    ex.Message),
                    "Log Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
        }

        static void CreateLogFileDirectory()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFileName));
            }
            catch (Exception ex)
            {
                ReportLogError(ex);
            }
        }

        /// <summary>
        /// Only the first call has any effect: a later call with another path is ignored and the
        /// file stays in the first folder. The path names a folder, and the file inside it is
        /// always log.txt.
        /// </summary>
        public static void Init(string path)
        {
            if( !_initialized )
            {
                LogFileName = System.IO.Path.Combine(path, "log.txt");

                ProgramName = "IC Measure";

                // A folder that cannot be created is reported but does not stop initialization;
                // later appends then fail, and each failure is reported.
                CreateLogFileDirectory();
                // Set before the first writes because every writer returns early while it is
                // false.
                _initialized = true;
                // The two bare newlines carry no timestamp and leave blank lines between sessions
                // in the same file.
                WriteToLogFile(System.Environment.NewLine);
                WriteToLogFile(System.Environment.NewLine);

                WriteLogLine("--- Session Started ---");
                WriteLogLine("OSVersion: " + System.Environment.OSVersion.ToString());
                // A WMI failure (Mono has no WMI) is logged, not thrown: the log is already initialized.
                try
                {
                ManagementObjectSearcher videoControllerSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController");
                // Only controllers that report CurrentBitsPerPixel are logged, each adding up to
                // three lines.
                foreach (ManagementObject obj in videoControllerSearcher.Get())
                {
                    PropertyData bpp = obj.Properties["CurrentBitsPerPixel"];
                    if (bpp != null)
                    {
                        PropertyData description = obj.Properties["Description"];
                        PropertyData driverVersion = obj.Properties["DriverVersion"];
                        PropertyData deviceID = obj.Properties["DeviceID"];
                        if (driverVersion != null && description != null)
                        {
                            // A property that exists but has a null Value writes an empty value.
                            WriteLogLine("Description: " + description.Value);
                        }
                        if (driverVersion != null)
                        {
                            WriteLogLine("DriverVersion: " + driverVersion.Value);
                        }
                        if (deviceID != null)
                        {
                            WriteLogLine("deviceID: " + deviceID.Value);
                        }
                    }
                }
                }
                catch (Exception ex)
                {
                    WriteLogLine("Video controller query failed: " + ex.Message);
                }
            }
        }

        static int i = 0;
        /// <summary>
        /// args follow String.Format rules, so braces in format without matching arguments throw
        /// FormatException to the caller and nothing is logged.
        /// </summary>
        public static void WriteLine(string format, params object[] args)
        {
            if (!_initialized)
                return;

            int enable_log = 0;

            object val = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\BeldaBex Europe GmbH\\" + ProgramName, "log", 0);
            string line = String.Format(format, args);

            if (enable_log == 0)
            {
                WriteLogLine(line);
            }
        }

        public static void WriteException(Exception ex)
        {
            if (!_initialized)
                return;
            // The full ToString puts the message, type, stack trace and any inner exceptions into
            // one timestamped entry that spans several lines.
            WriteLogLine(ex.ToString());
        }

        static void WriteLogLine(string line)
        {
            if (!_initialized)
                return;

            int enable_log = 0;

            object val = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\BeldaBex Europe GmbH\\" + ProgramName, "log", 0);

            if (enable_log == 0)
            {
                // DateTime.Now is formatted with the current culture, so the timestamp layout
                // follows the thread's culture settings.
                String txt = String.Format(
                    "[{0}] {1}{2}",
                    DateTime.Now, line,
                    System.Environment.NewLine);

                WriteToLogFile(txt);
            }
        }

        static void WriteToLogFile(string txt)
        {
            if (!_initialized)
                return;

            try
            {
                // The hook runs before the file write and inside the try, so a handler that throws
                // is reported and that text is not appended.
                if ( LogHook != null)
                {
                    LogHook(null, new LogHookEventArgs { Line = txt });
                }

                // The lock serializes appends from threads in this process only; it does not
                // coordinate with other processes.
                lock (LogFileName)
                {
                    // AppendAllText creates the file if needed, then appends and closes it on each
                    // call, so no handle is kept between lines.
                    File.AppendAllText( LogFileName, txt);
                }
            }
            catch (Exception e)
            {
                ReportLogError(e);
                return;
            }

        }
    }
}
