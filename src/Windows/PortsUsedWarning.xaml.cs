using BRADEZO.Model;
using BRADEZO.Utility;

namespace BRADEZO.Windows
{
    public partial class PortsUsedWarning : WindowBase
    {
        public PortsUsedWarning(MAMPSettings data, string message, NetworkHelper.HandleRequestInBoolOutVoid startApps, PHPEngine phpEngine, bool isServersRunning)
        {
            InitializeComponent();
        }
    }
}
