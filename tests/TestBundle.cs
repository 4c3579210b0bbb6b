using System.Diagnostics;
using System.IO;
using BRADEZO.Utility;

namespace BRADEZO.Tests
{
    /// <summary>
    /// The bundle folder of a test run is the program's folder (the test output). Tests put the
    /// bundle's programs there as small shell wrappers: the host's stand-in.
    /// </summary>
    public static class TestBundle
    {
        public static string Base => Settings.GetBaseMampPath();

        /// <summary>Writes an executable shell script at a path relative to the bundle, e.g. bin\mysql\bin\mysqld.exe.</summary>
        public static string Wrapper(string relativePath, string script)
        {
            string path = Path.Combine(Base, relativePath.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }
    }
}
