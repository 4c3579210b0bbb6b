using System.Windows;
using BRADEZO.Model;
using BRADEZO.Utility;

namespace BRADEZO.Windows
{
    public partial class PortsUsedWarning : WindowBase
    {
        private NetworkHelper.HandleRequestInBoolOutVoid startApps;
        private PHPEngine phpEngine;
        private bool isServersRunning;

        public PortsUsedWarning(MAMPSettings data, string message, NetworkHelper.HandleRequestInBoolOutVoid startApps, PHPEngine phpEngine, bool isServersRunning)
        {
            InitializeComponent();
            this.data = data;
            this.startApps = startApps;
            this.phpEngine = phpEngine;
            this.isServersRunning = isServersRunning;
            tbMessage.Text = message;
        }

        /// <summary>FindFreePorts takes over: it scans, asks, writes the new ports and restarts.</summary>
        private void FindFreePorts_Click(object sender, RoutedEventArgs e)
        {
            FindFreePorts findPorts = new FindFreePorts(data, startApps, phpEngine, isServersRunning);
            findPorts.Owner = Owner;
            Close();
            findPorts.Show();
        }
    }
}
