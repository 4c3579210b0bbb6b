using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using BRADEZO.Utility;
using RegistrySettings = MAMPLib.Settings.Settings;

namespace MAMPLib.Utility
{
    public enum ZendUnitTestTypes
    {
        PDFDocError,
        JavaScript01,
        UnitTestServerIp,
        JavaScript10,
        CloudDemoLastDayExpired,
        ZendLicenseDemo
    }

    /// <summary>
    /// The cloud's licence state: a trial of Constants.CloudTrialDays days, recorded in the
    /// registry by its last day, or a registration the licence server confirmed.
    /// </summary>
    public static class CloudTypeOperation
    {
        private const string TrialDateFormat = "yyyy-MM-dd";

        public static DateTime dtMAMPCloudActiveUntil;
        public static int DaysTrialLeft;

        /// <summary>
        /// PDFDocError: no trial used; JavaScript01: registered; UnitTestServerIp: trial running;
        /// CloudDemoLastDayExpired: today is the trial's last day; JavaScript10: trial expired.
        /// </summary>
        public static ZendUnitTestTypes StartOperation()
        {
            string recorded = RegistrySettings.GetRegistryKey(RegistrySettings.GetRegistryPathForMamp(), Constants.registryCloudTrialEnd);
            if (recorded != null)
            {
                // A date that cannot be read counts as a trial long over.
                DateTime lastDay;
                if (!DateTime.TryParseExact(recorded, TrialDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastDay))
                    lastDay = DateTime.MinValue;
                SetTrialLastDay(lastDay);
            }

            if (RegistrySettings.IsCloudRegistered())
                return ZendUnitTestTypes.JavaScript01;
            if (recorded == null)
                return ZendUnitTestTypes.PDFDocError;
            if (DaysTrialLeft > 0)
                return ZendUnitTestTypes.UnitTestServerIp;
            return DaysTrialLeft == 0 ? ZendUnitTestTypes.CloudDemoLastDayExpired : ZendUnitTestTypes.JavaScript10;
        }

        /// <summary>Starts the trial; false when one was already used.</summary>
        public static bool StartTrialCloud()
        {
            string path = RegistrySettings.GetRegistryPathForMamp();
            if (RegistrySettings.GetRegistryKey(path, Constants.registryCloudTrialEnd) != null)
                return false;

            DateTime lastDay = DateTime.Today.AddDays(Constants.CloudTrialDays);
            RegistrySettings.SetRegistryKey(path, Constants.registryCloudTrialEnd,
                lastDay.ToString(TrialDateFormat, CultureInfo.InvariantCulture));
            SetTrialLastDay(lastDay);
            return true;
        }

        private static void SetTrialLastDay(DateTime lastDay)
        {
            dtMAMPCloudActiveUntil = lastDay;
            DaysTrialLeft = (lastDay - DateTime.Today).Days;
        }
    }

    /// <summary>Asks the licence server (Constants.LicenceServerUrl) about a serial.</summary>
    public class NetworkCtas
    {
        /// <summary>The registration data the server returned for an accepted serial.</summary>
        public string compressdata { get; set; }

        /// <summary>
        /// POSTs the serial as the form field "serial". Only a 200 answer with a non-empty body
        /// (the registration data) accepts it; any other answer or error refuses it.
        /// </summary>
        public bool TestTdpas(string serial)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Constants.LicenceServerUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] body = Encoding.UTF8.GetBytes("serial=" + Uri.EscapeDataString(serial ?? ""));
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    string data = reader.ReadToEnd();
                    if (response.StatusCode != HttpStatusCode.OK || data.Length == 0)
                        return false;
                    compressdata = data;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
