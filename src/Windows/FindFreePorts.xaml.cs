/*
 * Finds which configured server ports (Apache, Nginx, MySQL) are taken and offers new ones. After
 * the window renders, a background task collects the busy ports and scans upward from each one for
 * a free number. A continuation on the UI thread lists the proposals and asks Yes/No. Yes writes
 * the new ports into the shared settings, closes, rewrites the config files, saves app settings
 * and calls the restart callback. Any other answer just closes.
 */
using BRADEZO.Model;
using BRADEZO.Utility;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using static BRADEZO.Utility.NetworkHelper;
using FileManager = BRADEZO.Utility.FileManager;

namespace BRADEZO.Windows
{
    /// <summary>
    /// Interaction logic for FindFreePorts.xaml
    /// </summary>
    public partial class FindFreePorts : WindowBase
    {
        private MAMPSettings dataContext;
        /// <summary>
        /// Callback invoked after saving, passed the running state captured at construction; may be
        /// null.
        /// </summary>
        private HandleRequestInBoolOutVoid startAppsReq;
        private bool isServersRunning;
        private PHPEngine phpEngine;
        public FindFreePorts(MAMPSettings dataContext, HandleRequestInBoolOutVoid startAppsReq, PHPEngine phpEngine, bool isServersRunning)
        {
            InitializeComponent();
            this.dataContext = dataContext;
            this.startAppsReq = startAppsReq;
            this.isServersRunning = isServersRunning;
            this.phpEngine = phpEngine;
        }

        /// <summary>
        /// Running the check here, not in the constructor, lets the window appear before the
        /// background scan and prompt.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            CheckProvideAndSetNewValues();
        }

        private void CheckProvideAndSetNewValues()
        {
            // Port probing runs off the UI thread so the window stays responsive while ports are
            // tested one by one.
            Task<List<PortsUsed>> task = Task.Factory.StartNew(() =>
            {
                return CheckAndProvideNewPorts();
            });

            // FromCurrentSynchronizationContext is taken on the UI thread here, so the
            // continuation can show the message box and close the window.
            Task t = task.ContinueWith((continuation) =>
            {
                List<PortsUsed> res = continuation.Result;
                StringBuilder s = new StringBuilder();
                s.AppendLine("MAMP PRO can help by setting following ports to new values:");
                // Each line shows the app name, its configured port and the first free port found
                // for it; if no port is busy, the prompt shows only the heading line.
                foreach (PortsUsed p in res)
                {
                    s.AppendLine(GetNameBasedOnAppType.GetName(p.typeApp) + " Current port: " + p.port + " -> New port: " + p.portNew);
                }
                MessageBoxResult msg = MessageBox.Show(s.ToString(), "Set ports", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch(msg)
                {
                    case MessageBoxResult.Yes:
                        {
                            SetAllNewPorts(res);
                            break;
                        }
                    default:
                        {
                            Close();
                            break;
                        }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Copies each proposed port into the matching settings field; entries of any other app
        /// type are skipped.
        /// </summary>
        private void SetAllNewPorts(List<PortsUsed> usedports)
        {
            foreach (PortsUsed pu in usedports)
            {
                if (pu.typeApp == AppType.Apache)
                {
                    dataContext.apacheport = pu.portNew;
                }
                else if (pu.typeApp == AppType.MySQL)
                {
                    dataContext.mysqlport = pu.portNew;
                }
                else if (pu.typeApp == AppType.Nginx)
                {
                    dataContext.nginxport = pu.portNew;
                }
            }
            // The window closes before the slower save and restart work begins, so that work is
            // not tied to its lifetime.
            Close();
            SavingAndRestarting();
        }

        /// <summary>
        /// Writes config files first and app settings second, then clears both change flags so the
        /// settings no longer count as unsaved.
        /// </summary>
        private void SavingAndRestarting()
        {
            dv.Add2Log("I", "Doing parsing and saving configurations.");
            DoParsingAndSaving(dataContext, phpEngine);
            dv.Add2Log("I", "Saving changes for general settings.");
            SaveAllChanges(dataContext);
            dataContext.ModelChanged = false;
            dataContext.BasicSettingsChanged = false;

            // The null-conditional call makes the restart step optional when no callback was
            // supplied.
            startAppsReq?.Invoke(isServersRunning);
        }

        /// <summary>
        /// Persists general and cloud settings as strings under fixed keys; booleans and other
        /// values go through Convert.ToString.
        /// </summary>
        internal static void SaveAllChanges(MAMPSettings dataContext)
        {
            BRADEZO.Utility.Settings.SaveAppSetting("StartWhenMAMPStart", Convert.ToString(dataContext.StartWhenMAMPStart));
            BRADEZO.Utility.Settings.SaveAppSetting("StopWhenMAMPStop", Convert.ToString(dataContext.StopWhenMAMPStop));
            BRADEZO.Utility.Settings.SaveAppSetting("OpenStartPageOnMAMPStart", Convert.ToString(dataContext.OpenStartPageOnMAMPStart));
            BRADEZO.Utility.Settings.SaveAppSetting("CheckForMAMPPro", Convert.ToString(dataContext.CheckForMAMPPro));
            BRADEZO.Utility.Settings.SaveAppSetting("StartPageForMAMP", dataContext.StartPageForMAMP);
            BRADEZO.Utility.Settings.SaveAppSetting("WebServer", dataContext.WebServer);
            BRADEZO.Utility.Settings.SaveAppSetting("IsCloudActive", Convert.ToString(dataContext.IsCloudActive));
            BRADEZO.Utility.Settings.SaveAppSetting("CloudDatabase", Convert.ToString(dataContext.CloudDatabase));
            BRADEZO.Utility.Settings.SaveAppSetting("IsCloudEncrypted", Convert.ToString(dataContext.IsCloudEncrypted));
            BRADEZO.Utility.Settings.SaveAppSetting("CloudEncryptionKey", Convert.ToString(dataContext.CloudEncryptionKey));
            BRADEZO.Utility.Settings.SaveAppSetting("IsCloudKeyOnDesktop", Convert.ToString(dataContext.IsCloudKeyOnDesktop));
            BRADEZO.Utility.Settings.SaveAppSetting("MyWebLink", Convert.ToString(dataContext.MyWebLink));
            BRADEZO.Utility.Settings.SaveAppSetting("CloudFileRev", Convert.ToString(dataContext.CloudFileRev));
        }

        /// <summary>
        /// Builds a Parser over the Apache config, MySQL config and the php.ini of the selected PHP
        /// version, all resolved under the base path. It applies every setting to them and writes
        /// them out with SaveChanges at the end.
        /// </summary>
        internal static void DoParsingAndSaving(MAMPSettings dataContext, PHPEngine phpEngine)
        {
            string parentpath = BRADEZO.Utility.Settings.GetBaseMampPath();
            // The php.ini path takes the form base + "conf\" + versionName + "\php.ini", where
            // versionName depends on both the PHP version id and the cache id.
            Parser parser = new Parser(parentpath + Constants.apacheconfpath, parentpath + Constants.mysqlconfpath, parentpath + "conf\\" + phpEngine.GetVersionName(dataContext.PHPVersionID, dataContext.PHPCacheID) + "\\php.ini");
            parser.writeDocumentRootToConf(dataContext.DocumentRoot);
            parser.writeApachePortToConf(dataContext.apacheport);
            parser.writeMySQLPortToConf(dataContext.mysqlport);
            parser.writePHPVersion(phpEngine.GetVersionName(dataContext.PHPVersionID, dataContext.PHPCacheID));
            parser.writePHPIniDir(phpEngine.GetVersionName(dataContext.PHPVersionID, dataContext.PHPCacheID));
            parser.writeAdditionalLibrariesToPHP(phpEngine.GetVersionName(dataContext.PHPVersionID, dataContext.PHPCacheID));
            parser.writeNginxPortToConf(dataContext.nginxport);
            parser.writeCacheToPHPIni(phpEngine.GetCacheName(dataContext.PHPVersionID, dataContext.PHPCacheID));

            parser.WritePHPErrorLogToConf(FileManager.ClearExcessBackSlashes(parentpath + Constants.mainlogsPath + "phperror.log"));

            string currentphpversion = phpEngine.GetVersionName(dataContext.PHPVersionID, dataContext.PHPCacheID);
            // Points PHP at the ext folder of the current version; ClearExcessBackSlashes is
            // applied to the combined path.
            parser.WritePHPExtensionDirToConf(FileManager.ClearExcessBackSlashes(parentpath + "bin\\php\\" + currentphpversion + "\\ext\\"));

            parser.WritePHPSessionSavePathToConf(parentpath + "bin\\php\\sessions\\");
            parser.WritemySQLPortToPhpMyAdminConf(dataContext.mysqlport.ToString());

            parser.writePythonHomePath();
            parser.writePythonLibPath();
            // Earlier write calls only stage changes on the parser; this call writes them out.
            parser.SaveChanges();
        }
        /// <summary>
        /// Each busy entry is given its replacement in place and the same list is returned.
        /// </summary>
        private List<PortsUsed> CheckAndProvideNewPorts()
        {
            List<PortsUsed> usedPort = GetAllUsedPorts();
            foreach(PortsUsed p in usedPort)
            {
                p.portNew = FindNewPort(p.port);
            }
            return usedPort;
        }

        /// <summary>
        /// Linear scan upward that treats a true result from CheckSinglePort as available. Example:
        /// with 80 busy and 81 available, 80 fails, then 81 is returned.
        /// </summary>
        private int FindNewPort(int startport)
        {
            while (true)
            {
                if (CheckAllPorts.CheckSinglePort(startport))
                {
                    return startport;
                }
                startport++;
            }
        }

        /// <summary>
        /// Checks Apache, then Nginx, then MySQL, and adds an entry only for a port whose check
        /// returns false; the result can hold zero to three entries.
        /// </summary>
        private List<PortsUsed> GetAllUsedPorts()
        {
            List<PortsUsed> usedpors = new List<PortsUsed>();
            if (!CheckAllPorts.CheckSinglePort(dataContext.apacheport))
            {
                PortsUsed pus = new PortsUsed
                {
                    port = dataContext.apacheport,
                    typeApp = AppType.Apache
                };
                usedpors.Add(pus);
            }
            if (!CheckAllPorts.CheckSinglePort(dataContext.nginxport))
            {
                PortsUsed pus = new PortsUsed
                {
                    port = dataContext.nginxport,
                    typeApp = AppType.Nginx
                };
                usedpors.Add(pus);
            }
            if (!CheckAllPorts.CheckSinglePort(dataContext.mysqlport))
            {
                PortsUsed pus = new PortsUsed
                {
                    port = dataContext.mysqlport,
                    typeApp = AppType.MySQL
                };
                usedpors.Add(pus);
            }

            return usedpors;
        }
    }


}
