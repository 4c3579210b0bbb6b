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

        public MySQLTransferDatabasesSimple(int mySQLType, int finishOperation, int userType, MAMPSettings data, AppLog dv, NetworkHelper.HandleRequest finished)
        {
            InitializeComponent();
        }
    }
}
