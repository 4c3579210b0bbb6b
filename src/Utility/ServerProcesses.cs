using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BRADEZO.Interfaces;
using MySqlConnector;

namespace BRADEZO.Utility
{
    public static class ProccessHelper
    {
        /// <summary>
        /// Whether a process of that name runs with that data folder. mysqld writes its process id
        /// to a .pid file in its data folder (host name.pid unless configured otherwise) and removes
        /// it when it shuts down, so a .pid file there naming a running process of that name ties
        /// the two, however the data folder was given (command line or --defaults-file).
        /// The two flags are always passed as false, true.
        /// </summary>
        public static bool IsProcessActiveByName(string proc, bool a, bool b, string dataDir)
        {
            try
            {
                if (string.IsNullOrEmpty(dataDir) || !Directory.Exists(dataDir))
                    return false;

                foreach (string pidFile in Directory.GetFiles(dataDir, "*.pid"))
                {
                    int pid;
                    if (int.TryParse(File.ReadAllText(pidFile).Trim(), out pid) && IsProcessRunning(proc, pid))
                        return true;
                }
            }
            catch (IOException)
            {
                // The .pid file went away while it was read: the server stopped.
            }
            catch (UnauthorizedAccessException)
            {
            }

            return false;
        }

        /// <summary>As IsProcessActiveByName, and something listens on the TCP port.</summary>
        public static bool IsProcessActiveByNameAndPort(string proc, int port, string dataDir)
        {
            return IsProcessActiveByName(proc, false, true, dataDir) && !CheckAllPorts.CheckSinglePort(port);
        }

        /// <summary>Whether a process of that name runs; with a pid of -1 any one, else that one.</summary>
        internal static bool IsProcessRunning(string name, int pid)
        {
            bool found = false;
            foreach (Process p in Process.GetProcessesByName(name))
            {
                found |= pid == -1 || p.Id == pid;
                p.Dispose();
            }
            return found;
        }
    }

    /// <summary>
    /// Starts the web server and MySQL of the bundle, or stops them, on a background task, and
    /// calls back when done.
    /// </summary>
    public class ProccessStartManager
    {
        private const string defaultMySQLPassword = "root";

        private readonly NetworkHelper.HandleRequest finished;
        private readonly ServiceHelper.HandleErrorRequest onError;
        private readonly int mysqlPort;
        private readonly string dataDir;
        private readonly int proPort;
        private readonly string proPass;
        private readonly string allUsersDbFolder;

        /// <summary>For stopping: the bundle's MySQL port, and the PRO port and password when known.</summary>
        public ProccessStartManager(NetworkHelper.HandleRequest finished, int mysqlPort, string dataDir, int proPort, string proPass, string allUsersDbFolder)
            : this(finished, null, mysqlPort, dataDir, proPort, proPass, allUsersDbFolder)
        {
        }

        /// <summary>For starting: failures go to onError.</summary>
        public ProccessStartManager(NetworkHelper.HandleRequest finished, ServiceHelper.HandleErrorRequest onError, string dataDir, int proPort, string proPass, string allUsersDbFolder)
            : this(finished, onError, 0, dataDir, proPort, proPass, allUsersDbFolder)
        {
        }

        private ProccessStartManager(NetworkHelper.HandleRequest finished, ServiceHelper.HandleErrorRequest onError, int mysqlPort, string dataDir, int proPort, string proPass, string allUsersDbFolder)
        {
            this.finished = finished;
            this.onError = onError;
            this.mysqlPort = mysqlPort;
            this.dataDir = dataDir;
            this.proPort = proPort;
            this.proPass = proPass;
            this.allUsersDbFolder = allUsersDbFolder;
        }

        /// <summary>
        /// Kills the web server's processes and shuts down the bundle's mysqld (and the PRO one
        /// when its password is known) through mysqladmin, then calls stoppedAll and finished. It
        /// runs on a foreground thread, so a program that quits meanwhile ends once they are down.
        /// </summary>
        public void StopProcesses(NetworkHelper.HandleRequest stoppedAll, IWebServer webServer)
        {
            new Thread(() =>
            {
                try
                {
                    foreach (Process p in Process.GetProcessesByName(((BundleWebServer)webServer).ProcessName))
                    using (p)
                    {
                        try
                        {
                            p.Kill();
                            p.WaitForExit(10000);
                        }
                        catch (Exception exc)
                        {
                            // Already gone (an Apache child ends with its parent), or not ours to end.
                            new AppLog().Add2Log("E", "Could not stop process " + p.Id + ": " + exc.Message);
                        }
                    }

                    ShutdownMySQL(mysqlPort, dataDir, defaultMySQLPassword);
                    if (proPass != null)
                        ShutdownMySQL(proPort, allUsersDbFolder, proPass);
                }
                catch (Exception exc)
                {
                    new AppLog().Add2Log("E", "Stopping servers failed: " + exc.Message);
                }

                stoppedAll?.Invoke();
                finished?.Invoke();
            }).Start();
        }

        /// <summary>
        /// Starts whichever of the web server and mysqld (with conf\mysql\my.ini) is not running
        /// yet, then calls finished. A program that cannot start or ends at once goes to onError.
        /// </summary>
        public void StartProcesses(IWebServer webServer)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var web = (BundleWebServer)webServer;
                    Process webProcess = web.IsRunning() ? null : Launch(web.Program, web.Arguments);
                    Process mysqlProcess = ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, dataDir)
                        ? null
                        : Launch(Constants.mysqldexepath, "--defaults-file=\"" + Settings.GetBaseMampPath() + Constants.mysqlconfpath + "\"");

                    foreach (Process p in new[] { webProcess, mysqlProcess })
                    {
                        if (p != null && p.WaitForExit(1000))
                            throw new Exception(p.StartInfo.FileName + " ended at once with exit code " + p.ExitCode + ".");
                    }

                    finished?.Invoke();
                }
                catch (Exception exc)
                {
                    onError?.Invoke(exc);
                }
            });
        }

        private static Process Launch(string program, string arguments)
        {
            string path = Settings.GetBaseMampPath() + program;
            return Process.Start(new ProcessStartInfo(path, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetDirectoryName(path)
            });
        }

        /// <summary>mysqladmin shutdown for the mysqld of that data folder, with the password, then an empty one.</summary>
        private static void ShutdownMySQL(int port, string folder, string password)
        {
            if (!ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, folder))
                return;

            foreach (string pass in new[] { password, string.Empty })
            {
                using (Process admin = Launch(Constants.mysqladminexepath, "-u root" +
                    (pass.Length > 0 ? " \"--password=" + pass + "\"" : "") + " --host=127.0.0.1 --port=" + port + " shutdown"))
                {
                    if (admin.WaitForExit(60000) && admin.ExitCode == 0)
                    {
                        // mysqladmin can return before mysqld has ended.
                        for (int i = 0; i < 600 && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, folder); i++)
                            Thread.Sleep(100);
                        return;
                    }
                }
            }

            new AppLog().Add2Log("E", "mysqladmin could not shut down MySQL on port " + port + ".");
        }
    }

    public static class ProcessPortsUtility
    {
        /// <summary>
        /// The name of the process listening on the TCP port, from Windows' "netstat -ano" (a
        /// listener's line: TCP, local address:port, remote address:0, state, process id); null
        /// when none is found or netstat can't tell.
        /// </summary>
        public static string GetProcessNameByUsedPort(int port)
        {
            try
            {
                string output;
                using (Process netstat = Process.Start(new ProcessStartInfo("netstat", "-ano")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                }))
                {
                    output = netstat.StandardOutput.ReadToEnd();
                    netstat.WaitForExit();
                }

                foreach (string line in output.Split('\n'))
                {
                    string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    int pid;
                    if (f.Length == 5 && f[0] == "TCP" && f[1].EndsWith(":" + port) && f[2].EndsWith(":0") && int.TryParse(f[4], out pid))
                    {
                        using (Process owner = Process.GetProcessById(pid))
                            return owner.ProcessName;
                    }
                }
            }
            catch (Exception)
            {
                // The caller shows "UNKNOWN" for null.
            }

            return null;
        }
    }

    public class MySQLDBConnection
    {
        private readonly string connectionString;

        public MySQLDBConnection(string host, string db, string user, string pass, int port)
        {
            connectionString = new MySqlConnectionStringBuilder
            {
                Server = host,
                Database = db,
                UserID = user,
                Password = pass ?? string.Empty,
                Port = (uint)port,
                Pooling = false
            }.ConnectionString;
        }

        /// <summary>True when a connection opens.</summary>
        public bool TestConnection()
        {
            try
            {
                using (var connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    return true;
                }
            }
            catch (MySqlException)
            {
                return false;
            }
        }

        /// <summary>The names of the server's databases; none when it can't be reached.</summary>
        public List<string> GetDatabaseNames()
        {
            var names = new List<string>();
            try
            {
                using (var connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    using (var command = new MySqlCommand("SHOW DATABASES", connection))
                    using (MySqlDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                            names.Add(reader.GetString(0));
                }
            }
            catch (MySqlException)
            {
            }
            return names;
        }

        /// <summary>
        /// Runs the caller's statement on mysql.user, then FLUSH PRIVILEGES so the changed password
        /// holds at once. False when either fails.
        /// </summary>
        public bool ExecuteSQLOnPHPInlineForUserPasswordChange(string sql)
        {
            try
            {
                using (var connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    using (var command = new MySqlCommand(sql, connection))
                        command.ExecuteNonQuery();
                    using (var flush = new MySqlCommand("FLUSH PRIVILEGES", connection))
                        flush.ExecuteNonQuery();
                    return true;
                }
            }
            catch (MySqlException)
            {
                return false;
            }
        }
    }

    public static class MySQLUpgradeInfo
    {
        /// <summary>The version in mysql_upgrade_info or dbversion.txt, e.g. "5.7.24-log".</summary>
        public static Model.MySQLVersion GetMySQLVersionFromUpgradeText(string text)
        {
            string version = (text ?? string.Empty).Trim();
            if (version.StartsWith("5.5.", StringComparison.Ordinal))
                return Model.MySQLVersion.Version55;
            if (version.StartsWith("5.6.", StringComparison.Ordinal))
                return Model.MySQLVersion.Version56;
            if (version.StartsWith("5.7.", StringComparison.Ordinal))
                return Model.MySQLVersion.Version57;
            return Model.MySQLVersion.VersionUnknown;
        }
    }
}
