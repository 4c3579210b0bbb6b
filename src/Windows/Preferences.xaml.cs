using System;
using System.Windows;
using BRADEZO.Model;
using BRADEZO.Utility;

namespace BRADEZO.Windows
{
    public partial class Preferences : WindowBase
    {
        public NetworkHelper.HandleRequest stoppingServers;

        public Preferences(MAMPSettings data, PHPEngine phpEngine, NetworkHelper.HandleRequestInBoolOutVoid startApps,
            Action<int> changeStartButtonState, bool serversRunning, Parser parser, RoutedEventHandler register,
            RoutedEventHandler buy, RoutedEventHandler learnMore, Action<bool> changeCloudStatuses)
        {
            InitializeComponent();
        }
    }
}
