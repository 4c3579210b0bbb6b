using System.Threading.Tasks;
using BRADEZO.Model;
using BRADEZO.Utility;

namespace BRADEZO.Windows
{
    public partial class MySQLTransferDatabasesSimple : WindowBase
    {
        public enum MySQLType
        {
            MAMP5270
        }

        public enum MySQLFinishOperation
        {
            Upgrade
        }

        /// <summary>
        /// Upgrades the databases of the running server (data.mysqlport) with mysql_upgrade. Only
        /// the 5.6 to 5.7 upgrade exists, so the type, operation and user type choose nothing.
        /// finished may be null; it is called when the upgrade is done.
        /// </summary>
        public MySQLTransferDatabasesSimple(int mySQLType, int finishOperation, int userType, MAMPSettings data, AppLog dv, NetworkHelper.HandleRequest finished)
        {
            InitializeComponent();
            this.data = data;
            this.dv = dv;
            DataContext = data;

            data.MySQLOldDBVersion = ReadDBVersion();
            data.MySQLDBVersion = 0;
            data.TransferMessages = "Upgrading the databases, please wait..." + System.Environment.NewLine;
            dv.Add2Log("I", "Upgrading databases with mysql_upgrade.");

            Task.Factory.StartNew(() =>
            {
                return MySQLCheckCommandWindow.RunMySQLTool(MySQLCheckCommandWindow.mysqlupgradePath, data.mysqlport.ToString(), "");
            }).ContinueWith(t =>
            {
                string result = t.Exception == null ? t.Result : FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(t.Exception);
                dv.Add2Log("I", "mysql_upgrade finished: " + result);
                data.TransferMessages += result;
                data.MySQLDBVersion = ReadDBVersion();
                finished?.Invoke();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// The version noted in the data folder as 55, 56 or 57, from mysql_upgrade_info, else from
        /// dbversion.txt, the two files the control panel reads; 0 when unknown.
        /// </summary>
        private int ReadDBVersion()
        {
            foreach (string file in new[] { "mysql_upgrade_info", "dbversion.txt" })
            {
                switch (MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(FileManager.LoadTextFromFile(data.MySQLDbPath + file)))
                {
                    case MySQLVersion.Version55: return 55;
                    case MySQLVersion.Version56: return 56;
                    case MySQLVersion.Version57: return 57;
                }
            }
            return 0;
        }
    }
}
