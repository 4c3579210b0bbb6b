using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BRADEZO.Model;
using BRADEZO.Utility;
using Xunit;

namespace BRADEZO.Tests
{
    public class ServersTests : IClassFixture<MariaDb>
    {
        private readonly MariaDb db;

        public ServersTests(MariaDb db)
        {
            this.db = db;
        }

        [Fact]
        public void ConnectionTestsThePasswordAndThePasswordChangeFailsOnMariaDb()
        {
            Assert.True(new MySQLDBConnection("localhost", "mysql", "root", "", db.Port).TestConnection());
            Assert.False(new MySQLDBConnection("localhost", "mysql", "root", "wrong", db.Port).TestConnection());
            Assert.Contains("mysql", new MySQLDBConnection("localhost", "mysql", "root", "", db.Port).GetDatabaseNames());
            Assert.Empty(new MySQLDBConnection("localhost", "mysql", "root", "wrong", db.Port).GetDatabaseNames());

            // The control panel's statement for the first start. On MariaDB 10.4 and later
            // mysql.user is a view that can't be updated: the change reports false and the empty
            // password stays.
            var connection = new MySQLDBConnection("127.0.0.1", "mysql", "root", "", db.Port);
            Assert.False(connection.ExecuteSQLOnPHPInlineForUserPasswordChange(""
                + "UPDATE mysql.user SET authentication_string = PASSWORD('root'), "
                + "password_expired = 'N' "
                + "WHERE User = 'root' AND Host = 'localhost';"));
            Assert.True(connection.TestConnection());
        }

        [Fact]
        public void StartAndStopTheWebServerAndMySQL()
        {
            // The bundle's programs run copies of sleep and mariadbd named httpd and mysqld, so
            // the processes carry the names the program looks for. They run as children of the
            // wrappers: Mono names a process it started itself after the program it started (the
            // wrapper). The stand-in mysqld ignores --defaults-file and keeps its .pid file in the
            // data folder, as mysqld does by default.
            string temp = Path.Combine(Path.GetTempPath(), "servers-" + Guid.NewGuid().ToString("N"));
            string dataDir = Path.Combine(temp, "data");
            int port = BaseTests.FreePort();
            var web = new ApacheWebServer(null);
            try
            {
                MariaDb.InstallDataDir(dataDir);
                string httpd = Executable("/usr/bin/sleep", temp, "httpd");
                string mysqld = Executable("/usr/sbin/mariadbd", temp, "mysqld");
                TestBundle.Wrapper(Constants.apacheexepath, httpd + " 600 & wait");
                TestBundle.Wrapper(Constants.mysqldexepath, mysqld + " " + MariaDb.ServerArguments(dataDir, port, dataDir) + " & wait");
                TestBundle.Wrapper(Constants.mysqladminexepath, "exec mariadb-admin --no-defaults \"$@\"");

                Assert.False(web.IsRunning());
                Assert.False(ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, dataDir));

                Exception error = null;
                var started = new ManualResetEventSlim();
                new ProccessStartManager(started.Set, e => { error = e; started.Set(); }, dataDir, 0, null, null)
                    .StartProcesses(web);
                Assert.True(started.Wait(30000));
                Assert.Null(error);
                MariaDb.WaitForPort(port);

                Assert.True(web.IsRunning());
                Assert.True(ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, dataDir));
                Assert.True(ProccessHelper.IsProcessActiveByNameAndPort(Constants.PROC_MYSQL, port, dataDir));
                Assert.False(ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, temp));
                Assert.False(ProccessHelper.IsProcessActiveByNameAndPort(Constants.PROC_MYSQL, BaseTests.FreePort(), dataDir));

                // The control panel sets root's password to "root" on the first start; stopping
                // shuts mysqld down with it.
                MariaDb.Run("mariadb", "--no-defaults -h127.0.0.1 -P" + port + " -uroot -e \"SET PASSWORD = PASSWORD('root')\"");

                // Quit shuts the program down right after StopProcesses: only a foreground thread
                // keeps it alive until the servers are down.
                bool? stoppedInForeground = null;
                var finished = new ManualResetEventSlim();
                new ProccessStartManager(finished.Set, port, dataDir, 8889, null, null)
                    .StopProcesses(() => stoppedInForeground = !Thread.CurrentThread.IsBackground, web);
                Assert.True(finished.Wait(60000));
                Assert.True(stoppedInForeground);

                Assert.False(web.IsRunning());
                Assert.False(ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, dataDir));
            }
            finally
            {
                foreach (string name in new[] { Constants.PROC_APACHE, Constants.PROC_MYSQL })
                foreach (Process p in Process.GetProcessesByName(name))
                {
                    p.Kill();
                    p.WaitForExit(10000);
                }
                string bin = Path.Combine(TestBundle.Base, "bin");
                Directory.Delete(Path.Combine(bin, "apache"), true);
                Directory.Delete(Path.Combine(bin, "mysql"), true);
                if (Directory.GetFileSystemEntries(bin).Length == 0)
                    Directory.Delete(bin);
                Directory.Delete(temp, true);
            }
        }

        [Fact]
        public void AWebServerThatCannotStartReachesOnError()
        {
            // No bin\nginx\nginx.exe in the bundle.
            Exception error = null;
            bool finished = false;
            var done = new ManualResetEventSlim();
            new ProccessStartManager(() => { finished = true; done.Set(); }, e => { error = e; done.Set(); },
                Path.GetTempPath(), 0, null, null).StartProcesses(new NginxWebServer(null));
            Assert.True(done.Wait(30000));
            Assert.False(finished);
            Assert.NotNull(error);
            Assert.False(new NginxWebServer(null).IsRunning());
        }

        [Fact]
        public void UpgradeTextNamesTheMySQLVersion()
        {
            Assert.Equal(MySQLVersion.Version55, MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText("5.5.62"));
            Assert.Equal(MySQLVersion.Version56, MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText("5.6.34\r\n"));
            Assert.Equal(MySQLVersion.Version57, MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText("5.7.24-log"));
            Assert.Equal(MySQLVersion.VersionUnknown, MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText("10.11.6-MariaDB"));
            Assert.Equal(MySQLVersion.VersionUnknown, MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(null));
        }

        private static string Executable(string source, string folder, string name)
        {
            string path = Path.Combine(folder, name);
            File.Copy(source, path);
            MariaDb.Run("chmod", "+x " + path);
            return path;
        }
    }
}
