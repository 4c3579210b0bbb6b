/*
 * Gathers facts about the running system. SysInfo builds newline-separated text about the OS,
 * bitness, processor count, runtime version and user for the log. GetOSDetails reports whether
 * Windows is NT 6 or later.
 */
using System;
using System.Text;

namespace BRADEZO.Helpers
{
    /// <summary>
    /// Holds the result of GetOSDetails.
    /// </summary>
    public class OSDetails
    {
        public bool VistaOrNewer { get; set; }
    }

    public static class SytemInformation
    {
        /// <summary>Facts about this computer for the log, one per line.</summary>
        public static string SysInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("OS: " + Environment.OSVersion).Append('\n');
            sb.Append("64-bit OS: " + Environment.Is64BitOperatingSystem).Append('\n');
            sb.Append("64-bit process: " + Environment.Is64BitProcess).Append('\n');
            sb.Append("Processors: " + Environment.ProcessorCount).Append('\n');
            sb.Append("CLR: " + Environment.Version).Append('\n');
            // The last line gets no trailing newline, so the text ends without a blank line.
            sb.Append("User: " + Environment.UserName);
            return sb.ToString();
        }

        public static OSDetails GetOSDetails()
        {
            OperatingSystem os = Environment.OSVersion;
            // Vista is Windows NT 6.0; any other platform is taken as new.
            return new OSDetails { VistaOrNewer = os.Platform != PlatformID.Win32NT || os.Version.Major >= 6 };
        }
    }
}
