using System;

namespace BRADEZO.Utility
{
    /// <summary>
    /// The program's own log, logs\mampapp.log under the program's folder: one line per entry with
    /// time and level ("I" information, "E" error, "F" finish).
    /// </summary>
    public class AppLog
    {
        private static readonly object fileLock = new object();

        public string LogFile { get; private set; }

        public AppLog()
        {
            LogFile = Settings.GetBaseMampPath() + Constants.mainlogsPath + "mampapp.log";
        }

        public void Add2Log(string level, string msg)
        {
            try
            {
                lock (fileLock)
                {
                    FileManager.AppendTextToFile(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + msg + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not stop the program.
            }
        }
    }
}
