namespace BRADEZO.Utility
{
    /// <summary>
    /// Names, paths and addresses shared by the control panel. Paths are relative to
    /// Settings.GetBaseMampPath().
    /// </summary>
    public static class Constants
    {
        public const string apacheconfpath = "conf\\apache\\httpd.conf";
        public const string mysqlconfpath = "conf\\mysql\\my.ini";
        public const string nginxconfpath = "conf\\nginx\\nginx.conf";
        public const string mainlogsPath = "logs\\";

        // Compared with ServiceControllerStatus names.
        public const string serviceStatusRunning = "Running";
        public const string serviceStatusStopped = "Stopped";
        public const int serviceruntimeout = 30;

        public const string apacheservicename = "BRADEZOPROApache";
        public const string mysqlservicename = "BRADEZOPROMySQL";
        public const string eventLog_Application = "Application";
        // Lowercase: compared with an event source's name in lowercase.
        public const string eventLog_apacheservice = "bradezoproapache";
        public const string mysql_app = "mysql";

        public const string PROC_MYSQL = "mysqld";
        public const string PROC_APACHE = "httpd";
        public const string APP_MYSQL = "MySQL";
        public const string apache_app = "Apache";
        public const string nginx_app = "Nginx";

        public const string registryIsFree = "IsFree";
        public const string registryMAMPPathKey = "MAMPPath";

        public const string urlBannerData = "https://apps.vendor.example/Win/banner/{0}/banner.json";
        public const string MAMPStoreLink = "https://www.vendor.example/en/buy/";
        public const string LicenceServerUrl = "https://licence.vendor.example/cloud/register";

        public const string LocalhostCloudName = "localhost.zip";
        public const string LocalhostCloudEncryptedName = "localhost.enc.zip";
        public const string MAMPCloudArchiveFolder = "CloudArchive";

        // Logging switches read by SimpleLogger: a file of this name beside the program, or this
        // word on the command line.
        public const string fileUseDirectLog = "usedirectlog.txt";
        public const string commandLineDebug = "/debug";

        // Cloud trial and registration: the trial's length in days, the registry values (under
        // the program's registry path) holding the trial's last day and the registration data.
        public const int CloudTrialDays = 30;
        public const string registryCloudTrialEnd = "CloudTrialEnd";
        public const string registryCloudData = "CloudData";

        // The bundle's server programs, relative to Settings.GetBaseMampPath(). nginx is also the
        // process name of the Nginx server.
        public const string PROC_NGINX = "nginx";
        public const string apacheexepath = "bin\\apache\\bin\\httpd.exe";
        public const string nginxexepath = "bin\\nginx\\nginx.exe";
        public const string mysqldexepath = "bin\\mysql\\bin\\mysqld.exe";
        public const string mysqladminexepath = "bin\\mysql\\bin\\mysqladmin.exe";
    }
}
