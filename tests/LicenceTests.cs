/*
 * Tests the trial and registration checks, which keep their state in registry values under the
 * current user. The constructor and Dispose both call Clear, so no test sees another's values.
 * StartOperation reads the stored trial end date and registration data and returns a
 * ZendUnitTestTypes code, and it also sets the static DaysTrialLeft field. SetTrialEnd lets a test
 * store any end date directly.
 */
using System;
using BRADEZO.Utility;
using MAMPLib.Utility;
using Microsoft.Win32;
using Xunit;
using RegistrySettings = MAMPLib.Settings.Settings;

namespace BRADEZO.Tests
{
    // Each test starts and ends without the trial, registration and path values in the registry.
    public class LicenceTests : IDisposable
    {
        /// <summary>
        /// The subkey path is read once for the class and shared by Clear, SetTrialEnd and the
        /// read-back test.
        /// </summary>
        private static readonly string RegPath = RegistrySettings.GetRegistryPathForMamp();

        public LicenceTests() { Clear(); }

        public void Dispose() { Clear(); }

        private static void Clear()
        {
            // The key is opened writable. OpenSubKey gives null when the subkey doesn't exist yet,
            // and then there is nothing to delete.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegPath, true))
            {
                if (key == null) return;
                // Passing false makes DeleteValue skip a missing value instead of throwing, so
                // Clear works on a fresh or half-filled key.
                key.DeleteValue(Constants.registryCloudTrialEnd, false);
                key.DeleteValue(Constants.registryCloudData, false);
                key.DeleteValue(Constants.registryMAMPPathKey, false);
            }
        }

        [Fact]
        public void TrialStartsOnceAndRunsWithItsDaysLeft()
        {
            // With no end date stored yet, StartOperation returns PDFDocError.
            Assert.Equal(ZendUnitTestTypes.PDFDocError, CloudTypeOperation.StartOperation());

            Assert.True(CloudTypeOperation.StartTrialCloud());
            Assert.Equal(DateTime.Today.AddDays(Constants.CloudTrialDays), CloudTypeOperation.dtMAMPCloudActiveUntil);
            // Zeroing the static first shows that StartOperation itself recomputes the days left.
            // With the end at today plus CloudTrialDays, it comes back as CloudTrialDays.
            CloudTypeOperation.DaysTrialLeft = 0;
            Assert.Equal(ZendUnitTestTypes.UnitTestServerIp, CloudTypeOperation.StartOperation());
            Assert.Equal(Constants.CloudTrialDays, CloudTypeOperation.DaysTrialLeft);

            // The end date is already stored, so a second trial start is refused.
            Assert.False(CloudTypeOperation.StartTrialCloud());
        }

        [Fact]
        public void TrialHasALastDayThenExpiresAndStoredRegistrationWins()
        {
            // An end date of today is the last day: days left is 0 and the code is
            // CloudDemoLastDayExpired.
            SetTrialEnd(DateTime.Today);
            Assert.Equal(ZendUnitTestTypes.CloudDemoLastDayExpired, CloudTypeOperation.StartOperation());
            Assert.Equal(0, CloudTypeOperation.DaysTrialLeft);

            // Yesterday gives -1 days left and the code JavaScript10. StartTrialCloud still
            // refuses because an end date exists.
            SetTrialEnd(DateTime.Today.AddDays(-1));
            Assert.Equal(ZendUnitTestTypes.JavaScript10, CloudTypeOperation.StartOperation());
            Assert.Equal(-1, CloudTypeOperation.DaysTrialLeft);
            Assert.False(CloudTypeOperation.StartTrialCloud());

            // What EnterSerialCloud stores after the licence server's yes.
            Assert.False(RegistrySettings.IsCloudRegistered());
            // Once registration data is saved, StartOperation returns JavaScript01 even though the
            // trial has expired.
            RegistrySettings.SaveDataRegistry("registration data");
            Assert.True(RegistrySettings.IsCloudRegistered());
            Assert.Equal(ZendUnitTestTypes.JavaScript01, CloudTypeOperation.StartOperation());
        }

        [Fact]
        public void SerialIsRefusedWithoutTheLicenceServersYes()
        {
            // No licence server is reachable here.
            var net = new NetworkCtas();
            // The serial check fails, compressdata stays null and no registration is written.
            Assert.False(net.TestTdpas("ABCD-EFGH"));
            Assert.Null(net.compressdata);
            Assert.False(RegistrySettings.IsCloudRegistered());
        }

        [Fact]
        public void SetRegistryKeyValueIsReadBack()
        {
            // The value is read back through a separate OpenSubKey call, so it must really be in
            // the registry.
            RegistrySettings.SetRegistryKey(RegPath, Constants.registryMAMPPathKey, Settings.GetBaseMampPath());
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegPath))
                Assert.Equal(Settings.GetBaseMampPath(), key.GetValue(Constants.registryMAMPPathKey));
        }

        private static void SetTrialEnd(DateTime lastDay)
        {
            // The date is stored as text in year-month-day form, for example a 2-day offset from
            // today written as its yyyy-MM-dd string.
            RegistrySettings.SetRegistryKey(RegPath, Constants.registryCloudTrialEnd, lastDay.ToString("yyyy-MM-dd"));
        }
    }
}
