/*
 * Checks that need no outside service: the settings dirty flags and equality, the encryption box's
 * messages, the port checker's callbacks and an app setting's round trip. The assembly attribute
 * turns off parallel test runs, so test classes that change shared files, environment variables
 * and the bundle folder never run at the same time.
 */
using System.Net;
using System.Net.Sockets;
using BRADEZO.Model;
using BRADEZO.Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRADEZO.Tests
{
    public class BaseTests
    {
        /// <summary>
        /// Runtime state (IsRunning, CloudDaysLeft) raises neither flag; StartWhenMAMPStart raises
        /// only BasicSettingsChanged, and a port raises ModelChanged.
        /// </summary>
        [Fact]
        public void SettingsMarkTheRightDirtyFlag()
        {
            var data = new MAMPSettings();
            Assert.False(data.ModelChanged || data.BasicSettingsChanged);

            data.IsRunning = true;
            data.CloudDaysLeft = 3;
            Assert.False(data.ModelChanged || data.BasicSettingsChanged);

            data.StartWhenMAMPStart = true;
            Assert.True(data.BasicSettingsChanged);
            Assert.False(data.ModelChanged);

            data.apacheport = 8888;
            Assert.True(data.ModelChanged);
        }

        [Fact]
        public void SettingsEqualityIgnoresRuntimeState()
        {
            var a = new MAMPSettings { apacheport = 80, DocumentRoot = "htdocs" };
            var b = new MAMPSettings { apacheport = 80, DocumentRoot = "htdocs", IsRunning = true };
            // b differs from a only in IsRunning and still compares equal; a different mysqlport
            // then breaks equality.
            Assert.True(a.Equals(b));

            b.mysqlport = 3307;
            Assert.False(a.Equals(b));
        }

        [Fact]
        public void EncryptionBoxValidatesLengthAndMatch()
        {
            var box = new ModelEncryptionBox(new MAMPSettings());
            // 5 and 33 characters each give exactly one FirstCode error, so 16 to 32 characters
            // are accepted; two different 16-character codes then count 2 errors.
            box.FirstCode = "short";
            Assert.Equal("The minimum is 16 characters.", Assert.Single(box.GetErrors("FirstCode")));

            box.FirstCode = new string('a', 33);
            Assert.Equal("The maximum is 32 characters.", Assert.Single(box.GetErrors("FirstCode")));

            box.FirstCode = new string('a', 16);
            box.SecondCode = new string('b', 16);
            Assert.Equal(2, box.NumberOfErrors);
            Assert.Equal("Passwords need to match.", Assert.Single(box.GetErrors("SecondCode")));

            // Fixing either box clears both.
            box.FirstCode = new string('b', 16);
            Assert.False(box.HasErrors);
            // With no errors left, GetErrors gives null rather than an empty list.
            Assert.Null(box.GetErrors("SecondCode"));
        }

        [Fact]
        public void PortCheckCallsFailureForAHeldPortAndOkForFreeOnes()
        {
            // Port 0 makes the system pick an unused port, which stays held until the finally
            // block, so the checker finds it taken.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int held = ((IPEndPoint)listener.LocalEndpoint).Port;
            int free = FreePort();
            try
            {
                string failedApp = null;
                int failedPort = 0;
                bool ok = false;
                // The held port is passed second; the failure callback reports it with
                // Constants.APP_MYSQL, and the success callback is not called.
                new CheckAllPorts(() => ok = true, (app, port) => { failedApp = app; failedPort = port; }, free, held, "Apache")
                    .StartBasicCheckingPorts();
                Assert.False(ok);
                Assert.Equal(Constants.APP_MYSQL, failedApp);
                Assert.Equal(held, failedPort);

                new CheckAllPorts(() => ok = true, (app, port) => failedApp = app, free, FreePort(), "Apache").StartCheckingPorts();
                Assert.True(ok);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void AppSettingIsSavedAndReadBack()
        {
            // Ticks makes the value new on each run, so a value left by an earlier run cannot pass
            // the check.
            string page = "/start-" + System.DateTime.Now.Ticks + "/";
            Settings.SaveAppSetting("StartPageForMAMP", page);
            Assert.Equal(page, Settings.ReadAppSetting("StartPageForMAMP"));
        }

        /// <summary>
        /// Binds port 0 to learn an unused loopback port number, then stops the listener and
        /// returns that number.
        /// </summary>
        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
