using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AutoMapper;
using BRADEZO.Model;
using BRADEZO.Utility;

namespace BRADEZO.Windows
{
    /// <summary>
    /// Edits a copy of the settings: Cancel drops it, OK saves it and hands it to the control
    /// panel's handleMAMPSettings. Only the cloud switch acts at once, through changeCloudStatuses,
    /// as the control panel's own switch does.
    /// </summary>
    public partial class Preferences : WindowBase
    {
        public NetworkHelper.HandleRequest stoppingServers;

        private MAMPSettings settings;
        private ModelEncryptionBox keyBox;
        private PHPEngine phpEngine;
        private NetworkHelper.HandleRequestInBoolOutVoid startApps;
        private Action<int> changeStartButtonState;
        private bool serversRunning;
        private Action<bool> changeCloudStatuses;

        public Preferences(MAMPSettings data, PHPEngine phpEngine, NetworkHelper.HandleRequestInBoolOutVoid startApps,
            Action<int> changeStartButtonState, bool serversRunning, Parser parser, RoutedEventHandler register,
            RoutedEventHandler buy, RoutedEventHandler learnMore, Action<bool> changeCloudStatuses)
        {
            InitializeComponent();
            this.data = data;
            this.phpEngine = phpEngine;
            this.startApps = startApps;
            this.changeStartButtonState = changeStartButtonState;
            this.serversRunning = serversRunning;
            this.changeCloudStatuses = changeCloudStatuses;
            ParserConfiguration = parser;

            // An instance mapper: the static one may be initialized only once per process, and the
            // control panel's hand-back initializes it.
            settings = new MapperConfiguration(cfg => cfg.CreateMap<MAMPSettings, MAMPSettings>()).CreateMapper()
                .Map<MAMPSettings, MAMPSettings>(data);
            // Mapping went through the setters, which set the flags.
            settings.ModelChanged = false;
            settings.BasicSettingsChanged = false;
            keyBox = new ModelEncryptionBox(settings);
            DataContext = settings;

            // Lists whose selection a binding would write back (and so mark changed) when the
            // items arrive are filled here and read back on OK.
            cbPHPVersion.ItemsSource = settings.PHPData;
            cbPHPVersion.SelectedIndex = settings.PHPVersionID;
            cbPHPCache.SelectedIndex = settings.PHPCacheID;
            // The databases of the running server, with the password the control panel gives root.
            settings.Databases.Clear();
            foreach (string name in new MySQLDBConnection("localhost", "mysql", "root", "root", settings.mysqlport).GetDatabaseNames())
                settings.Databases.Add(name);
            cbCloudDatabase.ItemsSource = settings.Databases;
            cbCloudDatabase.SelectedItem = settings.CloudDatabase;
            cbCloud.IsChecked = settings.IsCloudActive;
            // The MyWebLink setter saves at once, so the field is set only on OK.
            tbWebLink.Text = settings.MyWebLink;

            btnRegister.Click += register;
            btnBuy.Click += buy;
            btnLearnMore.Click += learnMore;

            tbName.Text = About.ProgramName();
            tbVersion.Text = About.ProgramVersion();
        }

        private void PHPVersion_Changed(object sender, SelectionChangedEventArgs e)
        {
            cbPHPCache.ItemsSource = ((PHPVersionMAMP)cbPHPVersion.SelectedItem).CacheUnit;
            cbPHPCache.SelectedIndex = 0;
        }

        private void Cloud_Click(object sender, RoutedEventArgs e)
        {
            // The control panel switches its own settings (and may offer the trial); the copy
            // follows the outcome.
            changeCloudStatuses(cbCloud.IsChecked == true);
            settings.IsCloudActive = data.IsCloudActive;
            cbCloud.IsChecked = data.IsCloudActive;
        }

        private void Key_Changed(object sender, RoutedEventArgs e)
        {
            keyBox.FirstCode = pbKey1.Password;
            keyBox.SecondCode = pbKey2.Password;
            tbKeyErrors.Text = string.Join(" ", keyBox.GetErrors(null).Cast<List<string>>().SelectMany(l => l).Distinct());
        }

        /// <summary>
        /// A changed model stops the servers, writes the configuration files and the app settings
        /// and restarts; changed basic settings are only saved. A key typed with errors keeps the
        /// window open on the cloud tab.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(keyBox.FirstCode))
            {
                if (keyBox.HasErrors)
                {
                    tabControl.SelectedIndex = 4;
                    return;
                }
                settings.CloudEncryptionKey = keyBox.FirstCode;
            }
            if (cbPHPVersion.SelectedIndex != settings.PHPVersionID)
                settings.PHPVersionID = cbPHPVersion.SelectedIndex;
            if (cbPHPCache.SelectedIndex != settings.PHPCacheID)
                settings.PHPCacheID = cbPHPCache.SelectedIndex;
            if (cbCloudDatabase.SelectedItem != null && (string)cbCloudDatabase.SelectedItem != settings.CloudDatabase)
                settings.CloudDatabase = (string)cbCloudDatabase.SelectedItem;
            if (tbWebLink.Text != (settings.MyWebLink ?? ""))
                settings.MyWebLink = tbWebLink.Text;

            // The About tab is opened without an owner; the control panel is then the main window.
            WindowBase owner = (Owner ?? Application.Current.MainWindow) as WindowBase;
            if (settings.ModelChanged)
            {
                dv.Add2Log("I", "Preferences changed: stopping the servers to write the configuration.");
                stoppingServers?.Invoke();
                changeStartButtonState(1);
                // The running servers are the ones of the settings as they were.
                ProccessStartManager manager = new ProccessStartManager(() => Dispatcher.Invoke(() => SaveAndRestart(owner)),
                    data.mysqlport, ParserConfiguration.GetMySQLDataDirFromConf(), 0, null, null);
                manager.StopProcesses(null, ChooseWebServer(data.WebServer, ParserConfiguration));
            }
            else if (settings.BasicSettingsChanged)
            {
                dv.Add2Log("I", "Saving changes for general settings.");
                FindFreePorts.SaveAllChanges(settings);
                HandBack(owner);
            }
            Close();
        }

        private void SaveAndRestart(WindowBase owner)
        {
            dv.Add2Log("I", "Doing parsing and saving configurations.");
            FindFreePorts.DoParsingAndSaving(settings, phpEngine);
            dv.Add2Log("I", "Saving changes for general settings.");
            FindFreePorts.SaveAllChanges(settings);
            HandBack(owner);
            startApps(serversRunning);
        }

        /// <summary>
        /// Clears both flags and hands the saved copy to the control panel. The cloud state its
        /// register and cloud callbacks changed meanwhile lives in the original and is carried over.
        /// </summary>
        private void HandBack(WindowBase owner)
        {
            settings.ModelChanged = false;
            settings.BasicSettingsChanged = false;
            settings.IsCloudUsed = data.IsCloudUsed;
            settings.IsCloudBought = data.IsCloudBought;
            settings.IsCloudExpired = data.IsCloudExpired;
            settings.CloudDaysLeft = data.CloudDaysLeft;
            if (owner?.handleMAMPSettings != null)
                owner.handleMAMPSettings(settings);
        }
    }
}
