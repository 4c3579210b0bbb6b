/*
 * Runs a real mariadbd for tests, and its static helpers are reused by ServersTests for a second
 * server. The constructor needs a fixed order: create the system tables, start mariadbd with its
 * socket and pid kept in the temp folder, drain its output, and wait until the port accepts TCP.
 * Sql and Run call the client tools and return their output. Dispose stops the server and removes
 * the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace BRADEZO.Tests
{
    /// <summary>
    /// A throwaway MariaDB server from Debian's packages on a free loopback port, with a fresh data
    /// folder whose root@localhost has an empty password. Use as a class fixture.
    /// </summary>
    public sealed class MariaDb : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form is 32 hex digits with no hyphens, so each fixture gets its own
        /// folder.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "mariadb-" + Guid.NewGuid().ToString("N"));
        public string DataDir => Path.Combine(Folder, "data");
        /// <summary>
        /// Auto-property initializers run before the constructor body, so Folder and Port are set
        /// when it uses them.
        /// </summary>
        public int Port { get; } = BaseTests.FreePort();

        private readonly Process server;

        public MariaDb()
        {
            // The system tables are created before the server is started on the folder.
            InstallDataDir(DataDir);
            server = Process.Start(new ProcessStartInfo("mariadbd", ServerArguments(DataDir, Port, Folder))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });
            // The redirected output is read asynchronously so mariadbd cannot block on a full
            // pipe.
            server.BeginErrorReadLine();
            server.BeginOutputReadLine();
            // Process.Start returns before mariadbd listens, so the constructor blocks until it
            // accepts connections.
            WaitForPort(Port);
        }

        /// <summary>Creates the system tables of a new data folder.</summary>
        public static void InstallDataDir(string dataDir)
        {
            Directory.CreateDirectory(dataDir);
            // --no-defaults ignores the host's option files. With normal authentication,
            // root@localhost logs in by password, and that password is empty.
            Run("mariadb-install-db", "--no-defaults --datadir=" + dataDir + " --user=root --auth-root-authentication-method=normal --skip-test-db");
        }

        /// <summary>mariadbd's arguments for a server that keeps its socket and pid beside the data.</summary>
        public static string ServerArguments(string dataDir, int port, string runDir)
        {
            // Socket and pid files go into runDir rather than the system defaults. ServersTests
            // passes the data folder here.
            return "--no-defaults --user=root --datadir=" + dataDir + " --port=" + port +
                   " --bind-address=127.0.0.1 --socket=" + Path.Combine(runDir, "mysqld.sock") +
                   " --pid-file=" + Path.Combine(runDir, "mysqld.pid") + " --skip-log-bin";
        }

        public static void WaitForPort(int port)
        {
            // 300 tries 100 ms apart give roughly 30 seconds, plus the time each connect takes.
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    // A successful connect means the port is listening, and the connection is
                    // closed at once.
                    using (var client = new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("MariaDB did not listen on port " + port);
        }

        /// <summary>Runs SQL with the mariadb client as root and returns what it printed.</summary>
        public string Sql(string sql, string password = "")
        {
            // -N -B prints rows tab-separated without column names, so Sql("SELECT 1") returns "1"
            // and a newline. An empty password omits -p, and double quotes inside sql are
            // backslash-escaped.
            return Run("mariadb", "--no-defaults -h127.0.0.1 -P" + Port + " -uroot" +
                       (password.Length > 0 ? " -p" + password : "") + " -N -B -e \"" + sql.Replace("\"", "\\\"") + "\"");
        }

        public static string Run(string file, string arguments)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            }))
            {
                string output = p.StandardOutput.ReadToEnd();
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                // A nonzero exit throws with stderr followed by stdout.
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(file + " failed: " + error + output);
                return output;
            }
        }

        public void Dispose()
        {
            try
            {
                // The server may already have stopped. Otherwise it is killed and given up to 10
                // seconds to exit before its folder goes.
                if (!server.HasExited)
                {
                    server.Kill();
                    server.WaitForExit(10000);
                }
            }
            finally
            {
                // The finally block deletes the folder even if stopping threw, and an IOException
                // during deletion is ignored.
                try { Directory.Delete(Folder, true); } catch (IOException) { }
            }
        }
    }
}
