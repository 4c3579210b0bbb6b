/*
 * Appends text to log files, gated by the static IsEnabled switch that every write path checks
 * first and that starts as false. The instance methods write raw text to the file given at
 * construction or per call. The static Add2LogDirectly overloads prefix each line with the local
 * time and ":::" and end it with CRLF. The one-argument overload writes to debug.log in the
 * general logs folder and rolls it over to debug.log.old once it grows past MAX_LOG_SIZE, and
 * Add2LogDirectlyException writes an exception through that same path.
 */
using System;
using System.IO;

namespace BRADEZO.Utility
{
    public class SimpleLogger
    {
        /// <summary>
        /// Target of the one-argument Add2Log; the two-argument overload's parameter shadows it.
        /// </summary>
        string filename;

        public static bool IsEnabled {
            get;
            set;
        }

        /// <summary>
        /// Second gate after IsEnabled, checked by every write method except the overload taking
        /// global.
        /// </summary>
        static bool logmessages = true;

        /// <summary>
        /// In bytes, about 10 MB; debug.log rolls over only when it is strictly larger.
        /// </summary>
        static long MAX_LOG_SIZE = 10000000;

        /// <summary>
        /// Runs once before the class is first used; a marker file in the base folder or the debug
        /// command-line switch turns logmessages on.
        /// </summary>
        static SimpleLogger()
        {
            if (FileManager.FileExistsInMampFolder(Constants.fileUseDirectLog))
                logmessages = true;

            if (Settings.DoesCommandLineContains(Constants.commandLineDebug))
                logmessages = true;
        }

        public SimpleLogger(string filename)
        {
            this.filename = filename;
        }

        public void Add2Log(string text)
        {
            if (IsEnabled)
            {
                if (logmessages)
                {
                    FileManager.AppendTextToFile(filename, text);
                }
            }
        }

        /// <summary>
        /// Writes raw text, with no timestamp or line break, to the given file instead of the
        /// instance's one.
        /// </summary>
        public void Add2Log(string filename, string text)
        {
            if (IsEnabled)
            {
                if (logmessages)
                {
                    FileManager.AppendTextToFile(filename, text);
                }
            }
        }

        public static void Add2LogDirectly(string filename, string text)
        {
            if (IsEnabled)
            {
                if (logmessages)
                {
                    // Relative names are resolved against the base path from Settings before the
                    // write.
                    filename = FileManager.CheckAndCreateRootedPath(filename, Settings.GetBaseMampPath());
                    // Line format: for text Started this writes the DateTime.Now.ToString()
                    // output, then :::Started, then CRLF; the date part follows the current
                    // culture.
                    FileManager.AppendTextToFile(filename, DateTime.Now.ToString() + ":::" + text + "\r\n");
                }
            }
        }

        public static void Add2LogDirectly(string text)
        {
            if (IsEnabled)
            {
                if (logmessages)
                {
                    string filename = Settings.GetGeneralMAMPLogsFolder() + "debug.log";

                    try
                    {
                        FileInfo fi = new FileInfo(filename);

                        if (fi.Exists)
                        {
                            long size = fi.Length;

                            // Example: at 10,000,001 bytes the file is copied over any existing
                            // debug.log.old, and the original is deleted only if both lengths
                            // match, so a short copy never costs the log; the append below then no
                            // longer adds to the old content.
                            if (size > MAX_LOG_SIZE)
                            {
                                string newpath = filename + ".old";
                                File.Copy(filename, newpath, true);

                                FileInfo fi_after_copy = new FileInfo(filename);
                                FileInfo fi_old_after_copy = new FileInfo(newpath);
                                long size_1 = fi_after_copy.Length;
                                long size_2 = fi_old_after_copy.Length;

                                if (size_1 == size_2)
                                    File.Delete(filename);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed rollover is recorded in the same file, and the caller's line is
                        // still appended after it.
                        FileManager.AppendTextToFile(filename, DateTime.Now.ToString() + ":::There was an error in renaming old debug file\r\n");
                        
                        if (ex.Message != null)
                            FileManager.AppendTextToFile(filename, DateTime.Now.ToString() + ":::Exception:" + ex.Message.ToString() + "\r\n");
                        
                    }

                    FileManager.AppendTextToFile(filename, DateTime.Now.ToString() + ":::" + text + "\r\n");
                }
            }
        }

        public static void Add2LogDirectlyException(Exception exc)
        {

            if (IsEnabled)
            {

                if (logmessages)
                {
                    string filename = Settings.GetGeneralMAMPLogsFolder() + "directlog.log";


                    // Each part is a separate call, so each gets its own timestamp, its own line
                    // and its own size check; the markers hold \n rather than CRLF.
                    Add2LogDirectly(DateTime.Now.ToString());
                    Add2LogDirectly("\n----Exception------\n");
                    if (exc.Message != null)
                    {
                        Add2LogDirectly(exc.Message.ToString());
                    }

                    Add2LogDirectly("\n----InnerException------\n");
                    // Only the first inner exception's message is written, not its stack trace or
                    // any deeper inner exception.
                    if (exc.InnerException != null)
                    {
                        Add2LogDirectly(exc.InnerException.Message.ToString());
                    }
                    Add2LogDirectly("\n----StackTrace------\n");
                    if (exc.StackTrace != null)
                    {
                        Add2LogDirectly(exc.StackTrace.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Skips logmessages: with IsEnabled true, global alone decides whether the line is
        /// written, and false writes nothing.
        /// </summary>
        public static void Add2LogDirectly(string filename, string text, Boolean global)
        {

            if (IsEnabled)
            {
                if (global)
                {
                    filename = FileManager.CheckAndCreateRootedPath(filename, Settings.GetBaseMampPath());
                    FileManager.AppendTextToFile(filename, DateTime.Now.ToString() + ":::" + text + "\r\n");
                }
            }
        }
    }
}
