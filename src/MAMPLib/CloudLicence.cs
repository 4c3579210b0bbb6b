using System;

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

    public static class CloudTypeOperation
    {
        public static DateTime dtMAMPCloudActiveUntil;
        public static int DaysTrialLeft;

        public static ZendUnitTestTypes StartOperation()
        {
            throw new NotImplementedException("cloud licence issue");
        }

        public static bool StartTrialCloud()
        {
            throw new NotImplementedException("cloud licence issue");
        }
    }

    public class NetworkCtas
    {
        public string compressdata { get; set; }

        public bool TestTdpas(string serial)
        {
            throw new NotImplementedException("cloud licence issue");
        }
    }
}
