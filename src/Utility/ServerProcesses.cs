using System;
using BRADEZO.Interfaces;

namespace BRADEZO.Utility
{
    public static class ProccessHelper
    {
        public static bool IsProcessActiveByName(string proc, bool a, bool b, string dataDir) { throw new NotImplementedException(); }
        public static bool IsProcessActiveByNameAndPort(string proc, int port, string dataDir) { throw new NotImplementedException(); }
    }

    public class ProccessStartManager
    {
        public ProccessStartManager(NetworkHelper.HandleRequest finished, int mysqlPort, string dataDir, int proPort, string proPass, string allUsersDbFolder) { throw new NotImplementedException(); }
        public ProccessStartManager(NetworkHelper.HandleRequest finished, ServiceHelper.HandleErrorRequest onError, string dataDir, int proPort, string proPass, string allUsersDbFolder) { throw new NotImplementedException(); }

        public void StopProcesses(NetworkHelper.HandleRequest stoppedAll, IWebServer webServer) { throw new NotImplementedException(); }
        public void StartProcesses(IWebServer webServer) { throw new NotImplementedException(); }
    }

    public static class ProcessPortsUtility
    {
        public static string GetProcessNameByUsedPort(int port) { throw new NotImplementedException(); }
    }

    public class MySQLDBConnection
    {
        public MySQLDBConnection(string host, string db, string user, string pass, int port) { throw new NotImplementedException(); }
        public bool TestConnection() { throw new NotImplementedException(); }
        public bool ExecuteSQLOnPHPInlineForUserPasswordChange(string sql) { throw new NotImplementedException(); }
    }

    public static class MySQLUpgradeInfo
    {
        public static Model.MySQLVersion GetMySQLVersionFromUpgradeText(string text) { throw new NotImplementedException(); }
    }
}
