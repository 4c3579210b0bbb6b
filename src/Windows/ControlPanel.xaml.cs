/*
 * Drives the main control window: it loads the server configuration, starts and stops the local
 * web server and MySQL, shows their status and runs the cloud save and load features. The
 * constructor starts two BackgroundWorkers. One builds the shared Parser, repairs
 * install-dependent paths, fills data and then binds it and may start the servers. The other
 * checks whether the PRO Apache or MySQL Windows services are active. Three polling threads
 * refresh the status lights once a second on the UI thread until IsClosing is set. Start and stop
 * requests go through port checks and ProccessStartManager callbacks, while cloud actions go
 * through CloudOperations with a wait overlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using AutoMapper;
using Ionic.Zip;
using BRADEZO.Helpers;
using BRADEZO.Interfaces;
using BRADEZO.Model;
using BRADEZO.Properties;
using BRADEZO.Utility;
using MAMPLib.Utility;
using MAMPLib.Utility.Pro;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using AssemblyVersion = MAMPLib.Utility.AssemblyVersion;
using Binding = System.Windows.Data.Binding;
using Button = System.Windows.Controls.Button;
using CheckAllPorts = BRADEZO.Utility.CheckAllPorts;
using Constants = BRADEZO.Utility.Constants;
using Control = System.Windows.Controls.Control;
using FileManager = BRADEZO.Utility.FileManager;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Settings = BRADEZO.Utility.Settings;

namespace BRADEZO.Windows
{
    /// <summary>
    ///     Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Polling thread for the web server light, created in CheckAndNotifyFromBackground; like
        /// threadMYSQL and threadCloud it loops until IsClosing becomes true, and
        /// StopAllStatusThreads aborts it.
        /// </summary>
        private Thread threadApache;
        private Thread threadMYSQL;
        private Thread threadCloud;
        /// <summary>
        /// Runs configuration loading off the UI thread; its completion handler then continues
        /// startup on the UI thread, binding data and enabling the preference and cloud buttons.
        /// </summary>
        private BackgroundWorker workerInitilizeUIData;
        /// <summary>
        /// Checks the PRO Apache and MySQL services independently of the UI data load; startup
        /// never waits for it, and its completion only shows a warning.
        /// </summary>
        private BackgroundWorker workerCheckMAMPPROServices;

        protected static AppSettings appDataSettings;

        protected ICollection<AppPredefinedDefault> appDataPredefinedDefault;
        protected IWebServer webServer;

        /// <summary>
        /// Static and set true by every constructor; CheckMySQLIfFirstStart clears it after one
        /// password attempt, so the empty-password check runs at most once while it stays false.
        /// </summary>
        protected static bool isMySQLFirstStart { get; set; }

        protected static bool ProMAMPStarts { get; set; }

        private String mysqldbversion = "5.6";

        /// <summary>
        /// True unless a command-line argument equals /disableaccessrights in any letter case; the
        /// value is passed to CheckAndSetACL when folder rights have to be set.
        /// </summary>
        private bool setHTDocsAccessRights;

        private PHPEngine phpEngine { get; set; }

        /// <summary>
        /// True from construction until the first finishedStartRequest, so the start page can open
        /// after the first successful start but not after restarts triggered from preferences.
        /// </summary>
        public bool AppStarted { get; set; }

        private bool StoppingProcesses { get; set; }

        /// <summary>
        /// Loop condition of all three polling threads; MainWindow_Closing sets it on every path,
        /// after the stop or shutdown request has been made.
        /// </summary>
        private bool IsClosing { get; set; }

        private EventLog eventLog { get; set; }

        /// <summary>
        /// Click target of the upper banner button; this default and the lower one stay until
        /// ShowBanner replaces both with the language-specific actions from the downloaded banner
        /// metadata.
        /// </summary>
        private String actionUpper =
            "https://apps.vendor.example/Win/tour/4.0/index.html";

        private String actionLower = "https://www.youtube.com/user/vendorTV/";

        /// <summary>
        /// Set after the cloud flags and the first connectivity check have run at the end of
        /// startup; until then the cloud poll, the first-start MySQL check and live cloud tracking
        /// all do nothing.
        /// </summary>
        private bool FinishedInitialization { get; set; }

        /// <summary>
        /// Holds the CloudOperations of the most recent upload or download so
        /// CancelCloudOperation_Click can cancel it; it is replaced by each new operation and never
        /// cleared.
        /// </summary>
        private CloudOperations cloudReference { get; set; }

        /// <summary>
        /// Created once, the first time the cloud is active and initialization has finished, and
        /// set to null when the cloud conditions in HandleChangesInCloudOptions no longer hold.
        /// </summary>
        private CloudOperations cloudLiveTracking { get; set; }

        private PHPSettings phpSettings { get; set; }

        /// <summary>
        /// Makes this window the application's main window, resets the startup flags, then starts
        /// both workers and the polling threads without waiting for them. The polling ticks return
        /// early until the initialization worker has created ParserConfiguration and webServer, so
        /// the threads can safely start before any configuration is loaded.
        /// </summary>
        public ControlPanel()
        {
            InitializeComponent();


            //don't make main window null, sometimes it can bubble up
            Application.Current.MainWindow = this;
            // Closing may cancel the first close request so that running servers are stopped
            // before the application shuts down.
            Application.Current.MainWindow.Closing += MainWindow_Closing;
            // KeyUp is hooked so the Alt key can show and hide the main menu.
            Application.Current.MainWindow.KeyUp += MainWindow_KeyUp;
            AppStarted = true;
            isMySQLFirstStart = true;
            StoppingProcesses = false;
            ProMAMPStarts = false;

            setHTDocsAccessRights = true;
            
            dv.Add2Log("I", "Starting MAMP");
            dv.Add2Log("I", "MAMP Build version: " + FileManager.GetMAMPBuildVersion(Assembly.GetExecutingAssembly()));

            if (Settings.IsThis64BitBinariesDistro())
            {
                dv.Add2Log("I", "MAMP x64 release binaries.");
            }
            else
            {
                dv.Add2Log("I", "MAMP x86 release binaries.");
            }


            IsClosing = false;

            //this will try to load all data on initialize
            //and CheckAndStartApps() will be started only when foreground is finished
            //if there are exceptions stop execution
            InitilizeBackgroundWorker();
            workerInitilizeUIData.RunWorkerAsync();
            //try backgroun check for services, full app initialization
            //doesn waitfor this task
            workerCheckMAMPPROServices.RunWorkerAsync();
            // Three polling threads start here, while the initialization worker may still be
            // running; each tick checks for a null parser or web server and skips that second.
            CheckAndNotifyFromBackground();


            // Popup positions come from placePopup, which returns two candidate placements instead
            // of WPF's default placement.
            myPopup.CustomPopupPlacementCallback = this.placePopup;


            // Every network address change triggers a new reachability ping; the handler ignores
            // events that arrive before data exists.
            NetworkChange.NetworkAddressChanged += AddressChangedCallback;
        }

        /// <summary>
        /// Private static field of SystemParameters found by reflection; when the runtime has no
        /// field with that name it stays null and EnsureStandardPopupAlignment never writes
        /// anything.
        /// </summary>
        private static readonly FieldInfo _menuDropAlignmentField;

        /// <summary>
        /// Runs once per application domain before the first ControlPanel is constructed, so the
        /// alignment fix and the property-changed hook are installed only once.
        /// </summary>
        static ControlPanel()
        {
            // On some machines this value can be corrupted.
            // Setting correct value as the control panel starts for first time.

            SimpleLogger.Add2LogDirectly("Setting menuDropAlignmentField.");

            // Debug.Assert is compiled only into debug builds; in release builds a missing field
            // just leaves the value null.
            _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
            Debug.Assert(_menuDropAlignmentField != null);

            // Correct the alignment now, then again on every later SystemParameters static
            // property change, because the system setting can change while the app runs.
            EnsureStandardPopupAlignment();
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;

            SimpleLogger.Add2LogDirectly("Finished menuDropAlignmentField.");
        }

        /// <remarks>
        /// This would clobber user changes to the menu drop alignment.
        /// This has to install a static propery changed handler to handle the case of 
        /// user-initiated "sticky menu" scenario where this changes.
        /// </remarks>
        private static void SystemParameters_StaticPropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            SimpleLogger.Add2LogDirectly("Ensuring Standard Popup Alignment.");
            // Fires for any static SystemParameters property, not only the drop alignment;
            // EnsureStandardPopupAlignment writes only when the value is currently true.
            EnsureStandardPopupAlignment();
        }

        /// <summary>
        /// When SystemParameters.MenuDropAlignment reports true, meaning menus drop to the
        /// right-handed side, this writes false into the private field so menus and popups open
        /// left-aligned; when the value is already false nothing is written.
        /// </summary>
        private static void EnsureStandardPopupAlignment()
        {
            if (SystemParameters.MenuDropAlignment && _menuDropAlignmentField != null)
            {
                SimpleLogger.Add2LogDirectly("Setting Menu Drop Alignment.");
                _menuDropAlignmentField.SetValue(null, false);
            }

        }

        /// <summary>
        /// Pings on a pool thread so the network event or the caller is not blocked, then writes
        /// the result to data.IsInternetConnected through the dispatcher; SwitchStatusCloud reads
        /// that flag every second. Startup also calls this directly with null arguments to set the
        /// first value.
        /// </summary>
        private void AddressChangedCallback(object sender, EventArgs e)
        {
            if (data == null)
                return;

            var task1 = Task.Factory.StartNew(() => NetworkHelper.CheckInternetPing());
            Task task2 = task1.ContinueWith(cont =>
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    data.IsInternetConnected = cont.Result;
                }));
            });
        }

        /// <summary>
        /// Key.System is reported for Alt and Alt-combinations; each such key release flips the
        /// main menu between collapsed and visible.
        /// </summary>
        private void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System)
            {
                if (MainMenu.Visibility == Visibility.Collapsed)
                    MainMenu.Visibility = Visibility.Visible;
                else
                    MainMenu.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only creates the workers and attaches their handlers; the constructor starts both
        /// immediately after this returns, so the handlers must be attached first.
        /// </summary>
        private void InitilizeBackgroundWorker()
        {
            workerInitilizeUIData = new BackgroundWorker();
            workerInitilizeUIData.DoWork += workerInitilizeUIData_DoWork;
            workerInitilizeUIData.RunWorkerCompleted += workerInitilizeUIData_RunWorkerCompleted;


            workerCheckMAMPPROServices = new BackgroundWorker();
            workerCheckMAMPPROServices.DoWork += workerCheckMAMPProServices_DoWork;
            workerCheckMAMPPROServices.RunWorkerCompleted +=
                workerCheckMAMPProServices_RunWorkerCompleted;
        }

        /// <summary>
        /// Runs on a pool thread. Steps: record system info, read command switches, build the
        /// Parser, repair conf files, fill data, read the MySQL version, then optionally fix folder
        /// rights. Any exception here ends the worker and reaches the completion handler as
        /// e.Error, which then skips binding data and starting servers.
        /// </summary>
        private void workerInitilizeUIData_DoWork(object sender, DoWorkEventArgs e)
        {
            // get systems info ones
            foreach (string s in Helpers.SytemInformation.SysInfo().Split('\n'))
            {
                dv.Add2Log("I", s);
            }

            //check commands
            string[] args = Environment.GetCommandLineArgs();
            // Each argument is lowercased and compared exactly; any other argument, including the
            // executable path, has no effect.
            foreach (string arg in args)
            {
                // check for commands like this /DisableAccessRights
                if (arg.ToLower() == "/disableaccessrights")
                {
                    setHTDocsAccessRights = false;
                }
            }

            // Stored in the shared ParserConfiguration before any check, so the polling threads
            // stop returning early and later handlers reuse this same parser instance.
            ParserConfiguration = new Parser(
                Settings.GetBaseMampPath() + Constants.apacheconfpath,
                Settings.GetBaseMampPath() + Constants.mysqlconfpath);


            // Must run before the data load, because it may rewrite the server root, PHP version
            // and other paths that InitilizeDataOnStart reads afterwards.
            CheckIfConfFilesAreValid(ParserConfiguration);

            InitilizeDataOnStart(ParserConfiguration);

            // Placed after the data load because the fallback in GetPROMySQLVersionAsTextDataFiles
            // needs data.MySQLDbPath.
            data.MySQLDbVersionAsText = GetPROMySQLVersionAsText();

            // Folder rights are only checked when the UpdateAccessRights app setting was read as
            // true.
            if (data.UpdateAccessRights) SetWorkingFoldersPermissions();

            // Fire-and-forget: PHP configs are written on a separate task, the worker completes
            // without waiting for it, and exceptions from it are not reported here.
            var task1 = Task.Factory.StartNew(() =>
            {
                phpSettings = new PHPSettings();
                phpSettings.WriteAllConfigs();
            });
        }

        /// <summary>
        /// Checks rights on the base path for the current Windows identity and only sets ACLs when
        /// that check fails; a failed ACL update is recorded and startup continues.
        /// </summary>
        private void SetWorkingFoldersPermissions()
        {
            //checking folder permissions and setting rights
            WindowsIdentity identity = WindowsIdentity.GetCurrent();

            dv.Add2Log("I", "Checking file access rights:" + identity.Name.ToString());

            FileSystemAccessRights accessRights = new FileSystemAccessRights(Settings.GetBaseMampPath(),
                identity.Name.ToString());

            // Only a failed check leads to CheckAndSetACL, so installs whose rights are already
            // correct skip the slower ACL update.
            if (!accessRights.CheckFileSystemRights())
            {
                dv.Add2Log("I", "MAMP detected that it needs to set file access rights for at least one file.");
                FileSystemAccessRightsData rightsData = accessRights.CheckAndSetACL(dv, setHTDocsAccessRights);
                if (!rightsData.IsSuccess)
                {
                    dv.Add2Log("E", "Could not set access rights on folder: " + rightsData.name);
                }
            }
        }

        /// <summary>
        /// Decides whether conf paths must be rewritten: either the PHP directories or
        /// configurations had to be created, or IsAnySystemStateChanged found a moved server root
        /// or an unusable PHP version. An exception from the PHP check shows a message and is
        /// rethrown, which fails the worker. On systems older than Vista it also forces the maximum
        /// PHP version when the configured one is neither min nor max.
        /// </summary>
        private void CheckIfConfFilesAreValid(Parser parse)
        {
            dv.Add2Log("I", "Checking configuration files variables.");

            SimpleLogger.Add2LogDirectly("mampPath: " + Settings.GetBaseMampPath());

            dv.Add2Log("I", "Base MAMP path is: " + Settings.GetBaseMampPath());

            bool reconfigurePhpVersionsPaths = false;

            try
            {
                // A true result means something was missing and had to be created, so a full path
                // rewrite follows even if nothing else changed.
                if (parse.ConfirmPHPDirectoriesAndConfigurationsExist())
                {
                    reconfigurePhpVersionsPaths = true;

                    dv.Add2Log("I",
                        "For php version there is missing php.ini configuration. Now system needs to reconfigure itself.");
                }
            }catch(Exception exAll)
            {
                MessageBox.Show(
                    "MAMP could not create configuration files for PHP version. Please check your configuration permissions and write rights and try again. MAMP will exit now.",
                    "Saving configuration", MessageBoxButton.OK, MessageBoxImage.Error);

                dv.Add2Log("E",
                    "MAMP could not create configuration files for PHP version. Please check your configuration permissions and write rights and try again. MAMP will exit now.");
                if (exAll.Message != null)
                    dv.Add2Log("E", exAll.Message.ToString());

                if(exAll.InnerException != null)
                    dv.Add2Log("E", exAll.InnerException.Message.ToString());

                // Rethrowing makes the worker end with e.Error, so the completion handler shows
                // the configuration message instead of starting servers.
                throw exAll;
            }

            bool HasFileConfigChanged = IsAnySystemStateChanged(parse);

            // Single | evaluates both operands, but both are already computed, so the result is
            // the same as ||.
            if (HasFileConfigChanged | reconfigurePhpVersionsPaths)
            {
                dv.Add2Log("I", "System state changed. MAMP needs to reconfigure.");

                ReconfigureConfPaths(false);
            }

            // OS details decide the extra PHP version rule for Windows 5.x systems below.
            OSDetails osDetails = SytemInformation.GetOSDetails();

            if (!osDetails.VistaOrNewer)
            {
                dv.Add2Log("I", "This is old Win 5.x system");
                dv.Add2Log("I", "PHP version set in configuration: " + parse.GetPHPversion());
                dv.Add2Log("I", "PHP min version: " + parse.GetPhpMin());
                dv.Add2Log("I", "PHP max version: " + parse.GetPhpMax());

                if (parse.GetPHPversion() == parse.GetPhpMin() ||
                    parse.GetPHPversion() == parse.GetPhpMax())
                {
                    dv.Add2Log("I", "Current php version is valid for system: " + parse.GetPHPversion());
                }
                else
                {
                    dv.Add2Log("I",
                        "Current php version is not compatible with Win 5.x version.Reconfiguring paths.");
                    ReconfigurePhpVersion();
                }
            }
        }

        /// <summary>
        /// Returns true at the first of three tests that fails: ServerRoot must start with the base
        /// path, the configured PHP version must exist, and it must equal the min or max version.
        /// Example: base path C:\App\ with ServerRoot D:\Old\bin\apache returns true before PHP is
        /// even looked at; a 7.3 config with min 7.2 and max 8.0 returns true at the last test.
        /// </summary>
        private Boolean IsAnySystemStateChanged(Parser parse)
        {
            //base path

            string baseConfPath = parse.GetServerRootFromConf();

            dv.Add2Log("I", "Server root is: '" + baseConfPath + "'");

            // Both sides are uppercased before the prefix test, so c:\app\bin\apache matches a
            // base path of C:\App\.
            if (!baseConfPath.ToUpper().StartsWith(Settings.GetBaseMampPath().ToUpper()))
            {
                SimpleLogger.Add2LogDirectly("Reconfiguring paths as serverroot is: " + baseConfPath);
                dv.Add2Log("I", "Reconfiguring paths as serverroot is: " + baseConfPath);
                return true;
            }
            //php settings are valid
            SimpleLogger.Add2LogDirectly("Checking if current php version is valid.");
            dv.Add2Log("I", "Checking if current php version is valid.");

            if (!parse.DoesPHPVersionSetInConfigExists())
            {
                SimpleLogger.Add2LogDirectly("Current PHP Version does not exist: " + parse.GetPHPversion());
                dv.Add2Log("I", "Current PHP Version does not exist: " + parse.GetPHPversion());
                return true;
            }

            SimpleLogger.Add2LogDirectly("Now checking if current PHP Version is max or min php version:" + parse.GetPHPversion());
            dv.Add2Log("I", "Now checking if current PHP Version is max or min php version:" + parse.GetPHPversion());

            SimpleLogger.Add2LogDirectly("PHP Min Version is:" + parse.GetPhpMin());
            dv.Add2Log("I", "PHP Min Version is:" + parse.GetPhpMin());


            SimpleLogger.Add2LogDirectly("PHP Max Version is:" + parse.GetPhpMax());
            dv.Add2Log("I", "PHP Max Version is:" + parse.GetPhpMax());

            // The empty branch lets a min or max version fall through to the final false.
            if (parse.GetPHPversion() == parse.GetPhpMin() || parse.GetPHPversion() == parse.GetPhpMax())
            {
            }
            else
            {
                SimpleLogger.Add2LogDirectly("Need reconfiguration as current PHP Version is not Min or Max.");
                dv.Add2Log("I", "Need reconfiguration as current PHP Version is not Min or Max.");
                return true;
            }

            return false;
            
        }

        private void SaveConfFromTemplate()
        {
        }

        private void InitilizeDataOnStart(Parser ParserConf)
        {
            InitUISettings(ParserConf);
        }

        /// <summary>
        /// Runs on the UI thread. On a worker error it shows the configuration message and skips
        /// CheckAndStartApps, so data is never set as DataContext in that run. In both cases it
        /// still enables the preference and cloud controls and goes on to event watching, runtime
        /// checks, banner download and cloud setup.
        /// </summary>
        private void workerInitilizeUIData_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            // e.Error holds whatever exception escaped DoWork, such as an unparsable port, a
            // missing web server or the rethrown PHP configuration failure.
            if (e.Error != null)
            {
                dv.Add2Log("E", "Exception in initilizing UI interface data.");

                if (e.Error.Message != null)
                    dv.Add2Log("E", e.Error.Message.ToString());

                if (e.Error.InnerException != null)
                    dv.Add2Log("E", e.Error.InnerException.ToString());

                MessageBox.Show(
                    "MAMP has detected errors in configuration files. Please check logs for more details.",
                    "Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                // false: servers start here only when the StartWhenMAMPStart setting is true.
                CheckAndStartApps(false);
            }


            Debug.WriteLine("I", "Finished initilizing UI interface data.");
            dv.Add2Log("I", "Finished initilizing UI interface data.");


            btnPreferences.IsEnabled = true;
            btnCloud.IsEnabled = true;
            menuPreferences.IsEnabled = true;
            

            dv.Add2Log("I", "Enabled Preferences button.");


            // Event log access can fail, for example without sufficient rights; that failure is
            // recorded and startup continues.
            try
            {

                dv.Add2Log("I", "Trying to start logging events for Windows events generated by MAMP PRO servers.");
                StartLoggingEvents();
            }
            catch (Exception exx)
            {
                dv.Add2Log("E", "Failed to start logging for events from Windows Events log.");
            }

            // Runtime checks run on their own task; their result is reported later through message
            // boxes.
            CheckVisualCPPRuntimes();

            InitilizeBannerData();

            dv.Add2Log("I", "Finished main app initialization.");

            // Three chained steps: cloud flags and the first ping on a pool thread, then
            // FinishedInitialization and hiding the indicator, then the post-initialization tasks.
            // No continuation options are given, so each step runs even when the previous one
            // faulted.
            var task1 = Task.Factory.StartNew(() =>
            {
                SetCloudStatusFlags();
                AddressChangedCallback(null, null);
            });
            Task task2 = task1.ContinueWith(cont =>
            {
                // From here on the cloud poll, the first-start MySQL check and
                // HandleChangesInCloudOptions stop returning early.
                FinishedInitialization = true;
                HideLoadingIndicatorUI();
            });

            Task task3 = task2.ContinueWith(cont =>
            {
                //tasks to do after MAMP is finished
                DoPostInitializationTasks();
            });
        }

        /// <summary>
        /// Called only after FinishedInitialization is true, which HandleChangesInCloudOptions
        /// requires before it starts live cloud tracking.
        /// </summary>
        private void DoPostInitializationTasks()
        {
            HandleChangesInCloudOptions();
        }

        private string GetPROMySQLVersionAsText()
        {
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Settings.GetBaseMampPath() + Constants.mysqldexepath);
            string version = fileVersionInfo.ProductVersion;
            Debug.WriteLine(version);

            dv.Add2Log("I", "MySQL bin version: " + version);

            try
            {
                // LastIndexOf returns -1 when there is no dot, and Substring with length -1
                // throws, which sends control to the fallback.
                int lastDotIndex = version.LastIndexOf(".");
                string shortVersion = version.Substring(0, lastDotIndex);
                Debug.WriteLine(shortVersion);

                return shortVersion;
            }
            catch (Exception exc)
            {
                dv.Add2Log("E", "Error in fetching MySQL bin version.");
                dv.Add2Log("E", MAMPLib.Utility.FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(exc));
            }

            return GetPROMySQLVersionAsTextDataFiles();
        }

        /// <summary>
        /// Tries mysql_upgrade_info and then dbversion.txt in the MySQL data directory and returns
        /// the whole text of the first one that exists, without trimming; if neither exists a fixed
        /// 5.7.24 is returned.
        /// </summary>
        private string GetPROMySQLVersionAsTextDataFiles()
        {
            string path = FileManager.ClearExcessBackSlashes(
                FileManager.ChangeSlashToBackSlash(data.MySQLDbPath) +
                @"\mysql_upgrade_info");
            // Forward slashes in the data path are turned into backslashes and doubled separators
            // collapsed before the file name is appended.
            if (FileManager.FileExists(path))
            {
                string versionTxt = FileManager.LoadTextFromFile(path);
                return versionTxt;
            }

            path = FileManager.ClearExcessBackSlashes(
                FileManager.ChangeSlashToBackSlash(data.MySQLDbPath) + @"\dbversion.txt");

            if (FileManager.FileExists(path))
            {
                string versionTxt = FileManager.LoadTextFromFile(path);
                return versionTxt;
            }

            return "5.7.24";
        }

        /// <summary>
        /// Downloads the banner JSON on a pool thread; because this is called from the completion
        /// handler on the UI thread, the continuation runs on the UI context. Any download or JSON
        /// error leaves data.bannerData null and no banner is shown.
        /// </summary>
        private void InitilizeBannerData()
        {
            BannerData bannerMetaData = null;

            var task1 = Task.Factory.StartNew(() =>
            {
                FileDownloader fileLoader = new FileDownloader();

                // Constants.urlBannerData is a format string whose placeholder receives the short
                // file version of the running assembly.
                string url = string.Format(Constants.urlBannerData, FileManager.GetMAMPFileVersionSmall(Assembly.GetExecutingAssembly()));

                dv.Add2Log("I", "Downloading banner metadata from : " + url);

                var metadata = fileLoader.DownloadAsStringNonThread(url);

                bannerMetaData = JsonConvert.DeserializeObject<BannerData>(metadata);
            });

            // continuation.Exception is non-null only when the download or deserialization task
            // faulted.
            var task2 = task1.ContinueWith(continuation =>
            {
                if (continuation.Exception != null)
                {
                    dv.Add2Log("E", "Error in downloading banner metadata.");

                    data.bannerData = null;
                }
                else
                {
                    data.bannerData = bannerMetaData;

                    ShowBanner(data.bannerData);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Selects the German entry when the current language code is de and the English entry
        /// otherwise, updates both button targets, then downloads and decodes the image on a pool
        /// thread. The raw bytes go into data.bannerByteArrayImage only after both download and
        /// decode succeed.
        /// </summary>
        private void ShowBanner(BannerData banner)
        {
            BitmapImage image = null;
            byte[] bimage = null;

            var task1 = Task.Factory.StartNew(() =>

            {
                string imageUrl = string.Empty;

                dv.Add2Log("I", "Downloading image banner.");

                // The button targets are replaced before the image download, so they change even
                // if the image later fails to load.
                if (Utility.Settings.GetCurrentLanguageCodeOnlyAvailable() == "de")
                {
                    imageUrl = banner.de.current.imageUrl;

                    actionUpper = banner.de.current.actionTop;
                    actionLower = banner.de.current.actionLower;
                }
                    else
                {
                    imageUrl = banner.en.current.imageUrl;

                    actionUpper = banner.en.current.actionTop;
                    actionLower = banner.en.current.actionLower;
                }

                dv.Add2Log("I", "Image banner url:" + imageUrl);

                FileDownloader fileLoader = new FileDownloader();
                // Synchronous download is fine here because this already runs inside a pool task.
                bimage = fileLoader.DoDownloadSynchronous(imageUrl);

                dv.Add2Log("I", "Decoding image from byte array.");

                MemoryStream ms = new MemoryStream(bimage);
                image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                image.StreamSource = ms;
                // Setting only DecodePixelWidth makes WPF scale the height by the same ratio, so a
                // 400 by 100 image decodes as 200 by 50.
                image.DecodePixelWidth = 200;

                image.EndInit();
            });

            // Runs on the UI context captured when ShowBanner was called from the banner
            // continuation, so data is updated on the UI thread.
            var task2 = task1.ContinueWith(continuation =>
            {
                if (continuation.Exception != null)
                {
                    dv.Add2Log("E", "There was an error in downloading or decoding image for banner.");
                }
                else
                {
                    if(bimage != null)  data.bannerByteArrayImage = bimage;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());


        }

        /// <summary>
        /// Used at startup and passed as the restart callback to PortsUsedWarning and Preferences.
        /// It installs the handlers that StartApps' port check calls, then sets DataContext and
        /// runs PostDataContextInit on the UI thread; restartAnyway starts servers even when
        /// StartWhenMAMPStart is off.
        /// </summary>
        private void CheckAndStartApps(bool restartAnyway = false)
        {
            dv.Add2Log("I", "Checking ports.");

            // PortChecksOK starts the processes, PortChecksFailed shows the busy-port dialog, and
            // startFailed hides the indicator when StartApps itself fails.
            portCheckOKHandler = PortChecksOK;
            portCheckFailedHandler = PortChecksFailed;
            startFailed = HideLoadingIndicatorUI;

            try
            {
                if (Settings.IsProVersion())
                {
                    dv.Add2Log("I", "MAMP PRO also used on this computer.");
                }
            }
            catch (Exception exAll)
            {
                dv.Add2Log("E", "Problem with openening registry key.");
                dv.Add2Log("E", exAll.Message.ToString());
            }

            dv.Add2Log("I", "Start when MAMP start check.");

            dv.Add2Log("I", "Set data to data context.");

            // Invoke runs the body synchronously on the UI thread; called from the UI thread it
            // simply runs inline.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                DataContext = data;
                PostDataContextInit(restartAnyway);
            }));
        }

        /// <summary>
        /// Starts servers when StartWhenMAMPStart is set or startservers is true; otherwise it only
        /// hides the indicator. The registry keys are written on every path, including when data is
        /// null.
        /// </summary>
        private void PostDataContextInit(bool startservers = false)
        {
            if (data == null)
            {
                dv.Add2Log("E",  "Data should not be null.");
            }
            else if (data.StartWhenMAMPStart)
            {
                dv.Add2Log("I",  "ShowLoadingIndicatorUI");
                ShowLoadingIndicatorUI();
                dv.Add2Log("I", "Starting MAMP server processes.");
                StartApps();
            }
            else if (startservers)
            {
                dv.Add2Log("I", "ShowLoadingIndicatorUI");
                ShowLoadingIndicatorUI();
                dv.Add2Log("I", "Starting MAMP server processes as befre were started.");
                StartApps();
            }
            else
            {
                HideLoadingIndicatorUI();
            }

            dv.Add2Log("I",  "Init registry.");
            InitRegistry();
            dv.Add2Log("I", "Finished Init registry.");
        }

        /// <summary>
        /// Creates data on first use, reads document root and ports from the conf files, then app
        /// settings, cloud settings, MySQL data directory, PHP data and the web server choice. An
        /// unparsable Apache or MySQL port or a null web server throws and fails the worker; a bad
        /// Nginx port keeps 80; cloud settings are read in one try.
        /// </summary>
        private void InitUISettings(Parser ParserConf)
        {
            dv.Add2Log("I", "Initilizing UI Settings from conf files.");

            // The two callbacks let data open web links and react to cloud option changes through
            // this window.
            if (data == null)
                data = new MAMPSettings(HandleWebLinkOpening, HandleChangesInCloudOptions);

            if (ParserConf == null)
            {
                dv.Add2Log("E", "General Exception! Parse object is null for MAMP Servers in InitUISet.!");
            }

            string docRoot = ParserConf.getDocumentRootFromConf();

            int apport = 80;


            // TryParse sets apport to 0 on failure, but the failure branch throws, so 0 is never
            // stored in data.
            if (int.TryParse(ParserConf.getApachePortFromConf(), out apport))
            {
                dv.Add2Log("I", "Apache port for MAMP:" + apport.ToString());
            }
            else
            {
                dv.Add2Log("E",
                    "There was an error in parsing configuration files for Apache: " +
                    ParserConf.getApachePortFromConf());
                throw new Exception(
                    "There was an error in parsing configuration files for Apache: " +
                    ParserConf.getApachePortFromConf());
            }

            int mysqlport = 3306;

            if (int.TryParse(ParserConf.GetMySQLPortFromConf(), out mysqlport))
            {
                dv.Add2Log("I", "MySQL port for MAMP:" + mysqlport.ToString());
            }
            else
            {
                dv.Add2Log("E",
                    "There was an error in parsing configuration files for MySQL: " +
                    ParserConf.GetMySQLPortFromConf());
                throw new Exception(
                    "There was an error in parsing configuration files for MySQL: " +
                    ParserConf.GetMySQLPortFromConf());
            }

            //default loaded from sample conf
            int nginxPort = 80;
            // Nginx errors are recorded with every inner message and do not stop startup; the port
            // then stays 80.
            try
            {
                nginxPort = ParserConf.getNginxListenPort();

                dv.Add2Log("I", "Nginx port for MAMP from configuration file:" + nginxPort.ToString());
            }
            catch (Exception exp)
            {
                dv.Add2Log("E", "There was an error in parsing configuration files for Nginx!");

                StringBuilder sBuilder = new StringBuilder();
                var messages = FileManager.GetAllMessagesFromExceptionAndInnerException(exp);
                foreach (string msg in messages)
                {
                    sBuilder.AppendLine(msg);
                }

                dv.Add2Log("E", sBuilder.ToString());

            }

            string phpfromConf = ParserConf.GetPHPIniDirFromConf();

            Parser.phpCaches cacheVersion = ParserConf.GetCacheversion();

            data.apacheport = apport;
            data.mysqlport = mysqlport;
            data.nginxport = nginxPort;

            // Convert.ToBoolean returns false for a null setting and throws FormatException for
            // text other than true or false, which would fail the worker.
            data.StartWhenMAMPStart =
                Convert.ToBoolean(Settings.ReadAppSetting("StartWhenMAMPStart"));
            data.StopWhenMAMPStop = Convert.ToBoolean(Settings.ReadAppSetting("StopWhenMAMPStop"));
            data.OpenStartPageOnMAMPStart =
                Convert.ToBoolean(Settings.ReadAppSetting("OpenStartPageOnMAMPStart"));
            data.CheckForMAMPPro = Convert.ToBoolean(Settings.ReadAppSetting("CheckForMAMPPro"));
            data.StartPageForMAMP = Settings.ReadAppSetting("StartPageForMAMP");
            data.WebServer = Settings.ReadAppSetting("WebServer");
            data.UpdateAccessRights =
                Convert.ToBoolean(Settings.ReadAppSetting("UpdateAccessRights"));



            //check and turn cloud live operations
            

            try
            {
                // All cloud settings are read in one try, so the first missing or malformed value
                // skips every setting after it while the earlier ones keep their values.
                dv.Add2Log("I", "Initialize CloudFileRev.");
                data.CloudFileRev = Settings.ReadAppSetting("CloudFileRev");
                dv.Add2Log("I", "Initialize cloud option active.");

                data.IsCloudActive = Convert.ToBoolean(Settings.ReadAppSetting("IsCloudActive"));

                

                dv.Add2Log("I", "Initialize cloud database.");
                data.CloudDatabase = Settings.ReadAppSetting("CloudDatabase");

                dv.Add2Log("I", "Initialize cloud IsCloudEncrypted.");
                data.IsCloudEncrypted = Convert.ToBoolean(Settings.ReadAppSetting("IsCloudEncrypted"));

                dv.Add2Log("I", "Initialize cloud enc key.");
                data.CloudEncryptionKey = Settings.ReadAppSetting("CloudEncryptionKey");

                dv.Add2Log("I", "Initialize cloud IsCloudKeyOnDesktop.");
                data.IsCloudKeyOnDesktop =
                    Convert.ToBoolean(Settings.ReadAppSetting("IsCloudKeyOnDesktop"));

                dv.Add2Log("I", "Initialize MyWebLink.");
                data.MyWebLink = Settings.ReadAppSetting("MyWebLink");

            }
            catch (Exception exDat)
            {
                dv.Add2Log("E", "Missing app setting in initialize section.");
            }
            

            // This data directory is what GetPROMySQLVersionAsTextDataFiles searches for version
            // files later in the worker.
            data.MySQLDbPath = ParserConf.GetMySQLDataDirFromConf();

            data.appversion = FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly());

            // Cleared before InitPHPData rebuilds the PHP list and the banner download fills
            // bannerData again.
            data.PHPData = null;

           data.bannerData = null;
            

            InitPHPData(ParserConf);

            // Picks the web server implementation from the WebServer app setting; a null result is
            // treated as fatal just below.
            webServer = ChooseWebServer(data.WebServer, ParserConf);

            if (webServer == null)
            {
                dv.Add2Log("E", "General Exception! WebServer is null.");
                dv.Add2Log("E", "WebServer is:" + data.WebServer);

                throw new Exception("General Exception! WebServer is null.");
            }

            

            dv.Add2Log("I", "webServer port is: " + webServer.GetPort().ToString());

            data.DocumentRoot = docRoot;
            // handleMAMPSettings is given ReInitMAMPDataSettings, which copies a settings object
            // onto this window's data.
            handleMAMPSettings = ReInitMAMPDataSettings;

            dv.Add2Log("I", "Doc root:" + docRoot);
            dv.Add2Log("I", "Apache port:" + apport.ToString());
            dv.Add2Log("I", "Mysql port is:" + mysqlport.ToString());
            dv.Add2Log("I", "Finished Initilizing UI Settings.");
        }

        /// <summary>
        /// The list always has two entries, index 0 the min and index 1 the max version.
        /// PHPVersionID is 0 only when the min name equals the configured version, otherwise 1, so
        /// any other version selects max. PHPCacheID is the index of the last cache entry matching
        /// GetCacheName, or 0 when none matches; e.g. caches [none, apc, opcache] with name opcache
        /// gives 2.
        /// </summary>
        private void InitPHPData(Parser parser)
        {
            phpEngine = new PHPEngine(parser);
            
            data.PHPData = new ObservableCollection<PHPVersionMAMP>();

            data.PHPData.Add(phpEngine.minphp);
            data.PHPData.Add(phpEngine.maxphp);

            string cacheName = parser.GetCacheName();

            //must be before cache search
            if (data.PHPData[0].name == parser.GetPHPversion())
            {
                // The version index must be set first, because the cache search below walks the
                // selected version's CacheUnit.
                data.PHPVersionID = 0;
            }
            else
            {
                data.PHPVersionID = 1;
            }


            data.PHPCacheID = 0;

            int indPhpCach = 0;
            foreach (PHPCacheSingle phpcache in data.PHPData[data.PHPVersionID].CacheUnit)
            {
                // Only the entry name is lowercased; cacheName is compared as returned by the
                // parser.
                if (phpcache.name.ToLower() == cacheName)
                {
                    data.PHPCacheID = indPhpCach;
                }

                indPhpCach++;
            }
        }

        /// <summary>
        /// Invoke lets background threads and tasks call this; an exception while changing the
        /// indicator image is swallowed.
        /// </summary>
        private void ShowLoadingIndicatorUI()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    try
                    {
                        imgProgessStartStop.Visibility = Visibility.Visible;
                    }
                    catch (Exception exa)
                    {
                    }
                }));
        }

        /// <summary>
        /// Same pattern as ShowLoadingIndicatorUI: marshaled to the UI thread and exception-free
        /// for callers.
        /// </summary>
        private void HideLoadingIndicatorUI()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    try
                    {
                        imgProgessStartStop.Visibility = Visibility.Hidden;
                    }
                    catch (Exception exa)
                    {
                    }
                }));
        }

        /// <summary>
        /// Finds the process holding the busy port on a pool thread, then on the UI thread builds
        /// the localized message, using UNKNOWN when no name was found. It hides the indicator,
        /// calls finishedrequest if set, and opens PortsUsedWarning modally with CheckAndStartApps
        /// as its restart callback.
        /// </summary>
        private void PortChecksFailed(String app, int port)
        {
            dv.Add2Log("E", "Port is already used! Blocked app is: " + app + " and port: " + port.ToString());
            // The port-to-process lookup can be slow, so it stays off the UI thread.
            Task<String> task1 = Task.Factory.StartNew<String>(() => ProcessPortsUtility.GetProcessNameByUsedPort(port));
            task1.ContinueWith(continuation =>
            {
                string processNameUsingPort = continuation.Result;
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // create the message
                    if (String.IsNullOrEmpty(processNameUsingPort))
                    {
                        processNameUsingPort = "UNKNOWN";
                    }
                    // Resource format arguments: the uppercased app name, the port and the process
                    // name.
                    string blockedServers = String.Format(BRADEZO.Properties.Resources.MAMP_PortUsed, app.ToUpper(), port.ToString(), processNameUsingPort);
                    HideLoadingIndicatorUI();
                    if (finishedrequest != null)
                        finishedrequest();

                    PortsUsedWarning portsWindow = new PortsUsedWarning(data, blockedServers,
                        CheckAndStartApps, phpEngine, false);
                    bool? dr = portsWindow.ShowDialog();
                }));
            });
        }

        /// <summary>
        /// Writes registryIsFree as 1 and the current base path under this application's registry
        /// key; it runs after every DataContext bind.
        /// </summary>
        private void InitRegistry()
        {
            MAMPLib.Settings.Settings.SetRegistryKey(
                MAMPLib.Settings.Settings.GetRegistryPathForMamp(),
                Constants.registryIsFree, "1");
            MAMPLib.Settings.Settings.SetRegistryKey(
                MAMPLib.Settings.Settings.GetRegistryPathForMamp(),
                Constants.registryMAMPPathKey,
                Settings.GetBaseMampPath());
        }

        /// <summary>
        /// Start/stop toggle. Servers start only when neither the web server nor MySQL for the
        /// configured data directory is running; if either one runs, everything is stopped.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Type 2 never matches in the wait loop, so this keeps the button disabled for the
            // 10-second limit unless the StartApps or stop call below resets it earlier.
            ChangeStartButtonEnabledState(2);

            if (webServer == null)
            {
                dv.Add2Log("E", "General exception, WebServer is null! Probably configuration is not valid?");
                MessageBox.Show("MAMP could not start servers as configuration is not valid. Please check logs for more details and after editing configuration restart MAMP.", "Server start", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Without a web server the method has already returned, so webServer is non-null here.
            if (!webServer.IsRunning() && !ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()))
            {

                StartApps();
            }
            else
            {
                TerminateActiveServers();
            }
        }

        /// <summary>
        /// Shows the indicator, disables the button until both servers stop (type 1), then asks
        /// ProccessStartManager to stop everything with the PRO MySQL port and password read from
        /// disk. finishedStopRequest hides the indicator and stoppedAllProcesses also clears
        /// StoppingProcesses.
        /// </summary>
        private void TerminateActiveServers()
        {
            ShowLoadingIndicatorUI();

            StoppingProcesses = true;
            ChangeStartButtonEnabledState(1);

            // The PRO port and password are read on each stop because ProccessStartManager
            // receives them alongside the configured MySQL port and data directory.
            MAMPPROProcessData processData = GetMAMPPROProcessMySQLPassword();

            ProccessStartManager processManager = new ProccessStartManager(finishedStopRequest, data.mysqlport, ParserConfiguration.GetMySQLDataDirFromConf(),
                processData.port, processData.mysqlpass, Settings.GetAllUsersDBFolder());
            processManager.StopProcesses(stoppedAllProcesses, webServer);
        }

        private void finishedStopRequest()
        {
            Debug.WriteLine("Finsihed stop request.");
            HideLoadingIndicatorUI();
        }

        private void stoppedAllProcesses()
        {
            dv.Add2Log("I", "Stopped all processes is called.");
            HideLoadingIndicatorUI();
            StoppingProcesses = false;
        }

        /// <summary>
        /// Handles only the Apache and MySQL constants; any other name changes nothing. Turning
        /// MySQL on also enables the check, repair and upgrade menu items, and turning it off
        /// disables them.
        /// </summary>
        private void SwitchStatusLights(String app, bool activity)
        {
            if (activity)
            {
                if (app == Constants.PROC_APACHE)
                {
                    xmlApacheOn.Visibility = Visibility.Visible;
                    xmlApacheOff.Visibility = Visibility.Collapsed;
                }
                else if (app == Constants.PROC_MYSQL)
                {
                    xmlMySQLOn.Visibility = Visibility.Visible;
                    xmlMySQLOff.Visibility = Visibility.Collapsed;

                    Menu_MySQLCheck.IsEnabled = true;
                    Menu_MySQLRepair.IsEnabled = true;
                    Menu_MySQLUpgrade.IsEnabled = true;
                }
            }
            else
            {
                if (app == Constants.PROC_APACHE)
                {
                    xmlApacheOn.Visibility = Visibility.Collapsed;
                    xmlApacheOff.Visibility = Visibility.Visible;
                }
                else if (app == Constants.PROC_MYSQL)
                {
                    xmlMySQLOn.Visibility = Visibility.Collapsed;
                    xmlMySQLOff.Visibility = Visibility.Visible;

                    Menu_MySQLCheck.IsEnabled = false;
                    Menu_MySQLRepair.IsEnabled = false;
                    Menu_MySQLUpgrade.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Called every second from the MySQL poll on the UI thread. Acts once initialization is
        /// finished and MySQL runs for the configured data directory: offers a database upgrade,
        /// then tries root with an empty password and, if that works, sets the fixed user_password.
        /// If data is null or the port is 0, the flag stays set and the check repeats on the next
        /// tick.
        /// </summary>
        protected void CheckMySQLIfFirstStart()
        {
            String defaultMySQLPass = string.Empty;

            if (isMySQLFirstStart &&
                ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()) && FinishedInitialization
            )
            {
                // Upgrade prompts and dialogs run on the UI thread inside the poll tick, so the
                // MySQL polling thread stays blocked in Dispatcher.Invoke until they close.
                MySQLUpgradeVersion();
                if (data != null)
                {
                    if (data.mysqlport != 0)
                    {
                        // Either outcome clears isMySQLFirstStart, so a failed empty-password
                        // login is not retried.
                        if (TestMySQLConnection(defaultMySQLPass, data.mysqlport))
                        {
                            const string user_password = "root";
                            bool changedPass = ChangeMySQLPasswordOnServer(defaultMySQLPass, user_password, data.mysqlport);
                            dv.Add2Log("I", "First check when MySQL password is updated from empty to default was success.");

                            isMySQLFirstStart = false;
                        }
                        else
                        {
                            isMySQLFirstStart = false;
                            dv.Add2Log("I", "First check when password is changed from empty to default was not success. Probably empty passowrd is now updated to default or new.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A 5.5 result shows a message and returns. A 5.6 result or no version file at all asks
        /// the user, and Yes opens the transfer dialog modally as an upgrade. Because an existing
        /// file with unrecognized text counts as 5.5, Unknown here means neither version file
        /// exists.
        /// </summary>
        private void MySQLUpgradeVersion()
        {
            MySQLVersion version = TryToGetMySQLVersionFromFiles();

            if (version == MySQLVersion.Version55)
            {
                MessageBox.Show(
                    "MAMP PRO has detected version MySQL 5.5. Please install MAMP PRO 3.3.1 and upgrade to MySQL 5.6 before continuing. Thank you.",
                    "MySQL version", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            // Each comparison reads the version files again; the first check has already excluded
            // 5.5.
            if ((TryToGetMySQLVersionFromFiles() == MySQLVersion.Version56) ||
                (TryToGetMySQLVersionFromFiles() == MySQLVersion.VersionUnknown))
            {
                dv.Add2Log("I", "Database version 5.6 upgrading to 5.7.");

                if (MessageBox.Show(
                        "MySQL need to upgrade databases to version 5.7. It is highly recommended that you do upgrade process now. Would you continue with upgrade process now?",
                        "MySQL upgrade",
                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    // Type MAMP5270 and finish operation Upgrade make MySQLTransferDatabasesSimple
                    // upgrade the databases in place.
                    const int mySQLType = (int)MySQLTransferDatabasesSimple.MySQLType.MAMP5270;

                    //there is no user mode anyway so it doesn t matter if you choose 0 or 1
                    const int mySQLUserType = 0;
                    const int mySQLFinishOperation =
                        (int)MySQLTransferDatabasesSimple.MySQLFinishOperation.Upgrade;


                    MySQLTransferDatabasesSimple transferDB = new MySQLTransferDatabasesSimple(mySQLType, mySQLFinishOperation,
                        mySQLUserType, data, dv, null);
                    transferDB.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="oldpassword"></param>
        /// <param name="password"></param>
        /// <param name="mysqlport"></param>
        /// <returns></returns>
        public static bool ChangeMySQLPasswordOnServer(string oldpassword, string password, int mysqlport)
        {
            try

            {
                var mysqlCon = new MySQLDBConnection(
                    "127.0.0.1",
                    "mysql",
                    "root",
                    oldpassword,
                    mysqlport
                    );

                
                try
                {
                    // Backslashes are doubled first, then single quotes, so the quotes added in
                    // the second step are not changed again; null becomes empty. Example: a'b\c
                    // becomes a''b\\c.
                    string escapedPassword = (password ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");

                    if (mysqlCon.ExecuteSQLOnPHPInlineForUserPasswordChange(""
                        + "UPDATE mysql.user SET authentication_string = PASSWORD('"+escapedPassword+"'), "
                        + "password_expired = 'N' "
                        + "WHERE User = 'root' AND Host = 'localhost';"
                        ))
                    {
                        return true;
                    }

                    return false;
                }
                catch (Exception ex)
                {
                    ex.Message.ToString();
                    return false;
                }


                
            }
            catch(Exception ex)
            {
                ex.Message.ToString();
            }

            return false;
        }

        /// <summary>
        /// Uses data.mysqlport and returns false when data is null or the root login fails.
        /// </summary>
        public bool TestMySQLConnection(string password)
        {
            if (data != null)
            {
                var mysqlCon = new MySQLDBConnection(
                    "localhost",
                    "mysql",
                    "root",
                    password,
                    data.mysqlport
                );

                if (mysqlCon.TestConnection())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same test with an explicit port, used before data-independent checks such as the
        /// first-start password update.
        /// </summary>
        public bool TestMySQLConnection(string password, int mysqlport)
        {
            var mysqlCon = new MySQLDBConnection(
                "localhost",
                "mysql",
                "root",
                password,
                mysqlport
            );

            if (mysqlCon.TestConnection())
            {
                return true;
            }
            else
                return false;
        }

        protected void TextSetter(TextBlock tb, string text)
        {
            tb.Text = text;
        }

        private delegate void TextSetterDelegate(TextBlock tb, string text);

        private bool ScanPort(int port)
        {
            // 127.0.0.1
            string host = "127.0.0.1";
            IPAddress ipaddress = Dns.GetHostAddresses(host)[0];

            try
            {
                var sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                    ProtocolType.Tcp);
                sck.ReceiveTimeout = 20;
                sck.Connect(ipaddress, port);
                return true;
            }
            catch (SocketException e)
            {
                Debug.WriteLine(e.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return false;
        }

        private void butOpen_Click(object sender, RoutedEventArgs e)
        {
        }

        private void dispatcherOp_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs the block on a pool task and waits up to timeSpan. Returns false when time runs
        /// out, and the block keeps running in that case. If the block throws within the wait, Wait
        /// raises an AggregateException and its first inner exception is rethrown.
        /// </summary>
        public static bool ExecuteWithTimeLimit(TimeSpan timeSpan, Action codeBlock)
        {
            try
            {
                var task = Task.Factory.StartNew(() => codeBlock.Invoke());
                task.Wait(timeSpan);
                return task.IsCompleted;
            }
            catch (AggregateException ae)
            {
                throw ae.InnerExceptions[0];
            }
        }

        /// <summary>
        /// Called each second by both polling threads. Only when neither the web server nor MySQL
        /// for the configured data directory runs does it show Start All and disable the start page
        /// button; if either runs it shows Stop All. data.IsRunning mirrors the same state.
        /// </summary>
        private void ChangeStartButton()
        {
            if (webServer == null) return;

            if (!webServer.IsRunning() && !ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()))
            {
                lblStart.Text = BRADEZO.Properties.Resources.ControlPanel_StartAll;
                xmlStartServers.Visibility = Visibility.Visible;
                xmlStopServers.Visibility = Visibility.Collapsed;
                xmlWebStart.Visibility = Visibility.Collapsed;
                xmlWebStartDisabled.Visibility = Visibility.Visible;

                butOpenStartPage.IsEnabled = false;

                if (data != null) data.IsRunning = false;
            }
            else
            {
                lblStart.Text = BRADEZO.Properties.Resources.ControlPanel_StopAll;

                xmlStartServers.Visibility = Visibility.Collapsed;
                xmlStopServers.Visibility = Visibility.Visible;
                xmlWebStart.Visibility = Visibility.Visible;
                xmlWebStartDisabled.Visibility = Visibility.Collapsed;

                butOpenStartPage.IsEnabled = true;

                if (data != null) data.IsRunning = true;
            }
        }

        /// <summary>
        /// Each thread loops: a synchronous Invoke onto the UI thread, then a 1000 ms sleep. The
        /// Invoke waits for the UI work, so ticks never pile up, and each thread checks roughly
        /// once a second plus the time its work takes.
        /// </summary>
        private void CheckAndNotifyFromBackground()
        {
            threadApache = new Thread(() =>
            {
                while (!IsClosing)
                {
                    xmlApacheOn.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (ParserConfiguration == null) return;

                        if (webServer == null) return;

                        if (webServer.GetName() == Constants.nginx_app)
                        {
                            lblApacheServer.Text = BRADEZO.Properties.Resources.ControlPanel_Nginx;
                        }
                        else
                        {
                            lblApacheServer.Text = BRADEZO.Properties.Resources.ControlPanel_Apache;
                        }

                        // The web light also turns on when the PRO Apache service is active, even
                        // if this app did not start a web server.
                        if (webServer.IsRunning() || ServiceHelper.IsServiceActive(Constants.apacheservicename))
                        {
                            SwitchStatusLights(Constants.PROC_APACHE, true);
                        }
                        else
                        {
                            SwitchStatusLights(Constants.PROC_APACHE, false);
                        }
                        ChangeStartButton();
                    }));
                    // Sleeping on the polling thread, outside the Invoke, keeps the UI thread free
                    // between ticks.
                    Thread.Sleep(1000);
                }
            });
            threadApache.Start();

            threadMYSQL = new Thread(() =>
            {
                while (!IsClosing)
                {
                    xmlMySQLOn.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (ParserConfiguration == null) return;

                        // MySQL counts as running for the all-users DB folder, the configured data
                        // directory or the PRO MySQL service; only the first two are checked for
                        // the first-start password logic.
                        if (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, Settings.GetAllUsersDBFolder()) ||
                            ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf())
                            || ServiceHelper.IsServiceActive(Constants.mysqlservicename))
                        {
                            SwitchStatusLights(Constants.PROC_MYSQL, true);
                            CheckMySQLIfFirstStart();
                        }
                        else
                        {
                            SwitchStatusLights(Constants.PROC_MYSQL, false);
                        }
                        ChangeStartButton();
                    }));
                    Thread.Sleep(1000);
                }
            });
            threadMYSQL.Start();

            //cloud status check
            threadCloud = new Thread(() =>
            {
                // The cloud poll uses the MySQL light's dispatcher, which is the same window
                // dispatcher.
                while (!IsClosing)
                {
                    xmlMySQLOn.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (ParserConfiguration == null) return;

                        // If we do not wait until all is initialized then CloudStates
                        // dlls can return null if they are not registered correctly.
                        if (!FinishedInitialization) return;

                        SwitchStatusCloud();
                    }));
                    Thread.Sleep(1000);
                }
            });
            threadCloud.Start();
        }

        /// <summary>
        /// Branch order matters: inactive shows off, bought shows on, expired shows the expired
        /// icon, no internet shows off with a message, otherwise a running demo with its days.
        /// Example: active, not bought, not expired, connected, 12 days left gives Demo active 12
        /// days left - . Nothing changes when data is null.
        /// </summary>
        private void SwitchStatusCloud()
        {
            if (data == null) return;

            if (!data.IsCloudActive)
            {
                xmlCloudOn.Visibility = Visibility.Collapsed;
                xmlCloudOff.Visibility = Visibility.Visible;
                xmlCloudExpired.Visibility = Visibility.Collapsed;

                lblCloudState.Text = string.Empty;
            }
            else if (data.IsCloudBought)
            {
                xmlCloudOn.Visibility = Visibility.Visible;
                xmlCloudOff.Visibility = Visibility.Collapsed;
                xmlCloudExpired.Visibility = Visibility.Collapsed;

                lblCloudState.Text = string.Empty;
            }
            else if (data.IsCloudExpired)
            {
                xmlCloudOn.Visibility = Visibility.Collapsed;
                xmlCloudOff.Visibility = Visibility.Collapsed;
                xmlCloudExpired.Visibility = Visibility.Visible;

                lblCloudState.Text = "Demo has expired - ";
            }
            else if (!data.IsInternetConnected)
            {
                xmlCloudOn.Visibility = Visibility.Collapsed;
                xmlCloudOff.Visibility = Visibility.Visible;
                xmlCloudExpired.Visibility = Visibility.Collapsed;

                lblCloudState.Text = "No internet connection - ";
            }
            else if (!data.IsCloudBought && !data.IsCloudExpired)
            {
                xmlCloudOn.Visibility = Visibility.Visible;
                xmlCloudOff.Visibility = Visibility.Collapsed;
                xmlCloudExpired.Visibility = Visibility.Collapsed;

                // Reaching this branch already means the cloud is neither bought nor expired, so
                // any connected active demo lands here.
                lblCloudState.Text = "Demo active " + data.CloudDaysLeft + " days left - ";
            }
        }


        /// <summary>
        /// Loads a file from the all-users DB folder. When it has text,
        /// Conversions.basicconverttodecMySQL converts it and the result is split on '|': the first
        /// part is the password, the second the port. An unparsable port is recorded and port keeps
        /// its default; an empty file returns a fresh object.
        /// </summary>
        private MAMPPROProcessData GetMAMPPROProcessMySQLPassword()
        {
            string password_mamp_file = FileManager.LoadTextFromFile(Settings.GetAllUsersDBFolder() +
                                                                     "mydpltdataxcv.tmp");
            MAMPPROProcessData processData = new MAMPPROProcessData();

            if (!string.IsNullOrEmpty(password_mamp_file))
            {
                string decodedFileData = Conversions.basicconverttodecMySQL(password_mamp_file);
                string[] strsplit = decodedFileData.Split('|');

                processData.mysqlpass = strsplit[0].ToString();

                int portPro = 0;
                if (!int.TryParse(strsplit[1].ToString(), out portPro))
                {
                    dv.Add2Log("E", "Error in parsing port for MAMP PRO MySQL data.");
                } else {
                    processData.port = portPro;
                }
            }

            return processData;
        }


        /// <summary>
        /// If either server runs and StopWhenMAMPStop is set, it stops the processes and cancels
        /// this close; StopAllStatusThreads then shuts the application down when stopping finishes.
        /// Otherwise, or when anything throws, it aborts the threads and shuts down at once.
        /// IsClosing is set on every path.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if ((webServer.IsRunning() || ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()))
                    && data.StopWhenMAMPStop)
                {
                    ShowLoadingIndicatorUI();

                    // A fixed port with null password and folder are passed here instead of the
                    // values GetMAMPPROProcessMySQLPassword reads for TerminateActiveServers.
                    ProccessStartManager processManager = new ProccessStartManager(StopAllStatusThreads, data.mysqlport, ParserConfiguration.GetMySQLDataDirFromConf(),
                        8889, null,null);
                    processManager.StopProcesses(null, webServer);
                    e.Cancel = true;
                }
                else
                {
                    StopAllStatusThreads();
                }
            } catch (Exception exa)
            {
                dv.Add2Log("E","Error in closing MAMP application.");
                dv.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(exa));

                dv.Add2Log("E", "Stopping all threads.");
                StopAllStatusThreads();
            }

            // Set last, so the polling threads may still run one more tick during an asynchronous
            // stop.
            IsClosing = true;

            dv.Add2Log("F", "Closing MAMP application.");
        }

        /// <summary>
        /// Aborts the three polling threads and the two start threads when they exist, then calls
        /// Application.Current.Shutdown through the dispatcher; exceptions from the shutdown are
        /// swallowed. It runs either directly from closing or as the finish callback of a stop.
        /// </summary>
        private void StopAllStatusThreads()
        {
            if (threadApache != null)
            {
                threadApache.Abort();
            }

            if (threadMYSQL != null)
            {
                threadMYSQL.Abort();
            }

            if (threadCloud != null)
            {
                threadCloud.Abort();
            }

            if (threadApacheStart != null)
            {
                threadApacheStart.Abort();
            }

            if (threadMYSQLStart != null)
            {
                threadMYSQLStart.Abort();
            }

            try
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        Application.Current.Shutdown();
                    }
                    catch (Exception exa)
                    {
                        exa.Message.ToString();
                    }
                }));
            }
            catch (Exception exb)
            {
                exb.Message.ToString();
            }
        }

        /// <summary>
        /// Issues the stop request when StopWhenMAMPStop is set, then calls Shutdown right away
        /// without waiting for the stop callbacks.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (data.StopWhenMAMPStop)
            {
                TerminateActiveServers();
            }

            Application.Current.Shutdown();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            OpenWebStartPage();
        }

        /// <summary>
        /// Opens Preferences modally, owned by this window. It passes the restart and button-state
        /// callbacks, the shared parser and the cloud handlers. Preferences can call
        /// stoppingServers to show the loading indicator.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            bool webIsRunning = true;

            if (webServer == null)
            {
                dv.Add2Log("E", "General exception, WebServer is null! Probably configuration is not valid?");
                MessageBox.Show("MAMP could not start servers as configuration is not valid. Please check logs for more details and after editing configuration restart MAMP.", "Server start", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                webIsRunning = false;

                return;
            }

            webIsRunning = webServer.IsRunning();

            // Because of &&, isMySQLRunning is true only when both the web server and MySQL for
            // the configured data directory are running.
            bool isMySQLRunning = webIsRunning &&
                                  ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf());

            

            Preferences pref = new Preferences(data, phpEngine, CheckAndStartApps,
                ChangeStartButtonEnabledState, isMySQLRunning, ParserConfiguration, Cloud_Register, Cloud_Register,Cloud_LearnMore,ChangeCloudStatuses);
            pref.Owner = this;
            pref.stoppingServers = ShowLoadingIndicatorUI;

            bool? dr = pref.ShowDialog();
        }

        /// <summary>
        /// Called by CheckAllPorts when the ports are free, and directly by StartApps when both
        /// servers already run. It chooses the web server again from data.WebServer, so a server
        /// change in preferences takes effect here. Then it starts the processes with the PRO MySQL
        /// data; finishedStartRequest or ApacheStartException reports back.
        /// </summary>
        protected void PortChecksOK()
        {
            dv.Add2Log("I", "Ports ok.");
            dv.Add2Log("I", "Starting all processes.");

            // A null web server is only recorded here; StartProcesses still receives it.
            webServer = ChooseWebServer(data.WebServer, ParserConfiguration);

            if (webServer == null)
            {
                dv.Add2Log("E", "WebServer is null on starting processes!");
            }

            MAMPPROProcessData processData = GetMAMPPROProcessMySQLPassword();

            ProccessStartManager processManager = new ProccessStartManager(finishedStartRequest, ApacheStartException, ParserConfiguration.GetMySQLDataDirFromConf(), 
                processData.port, processData.mysqlpass, Settings.GetAllUsersDBFolder());
            processManager.StartProcesses(webServer);
        }

        /// <summary>
        /// Runs after all processes are started; the start page opens at most once per application
        /// run and only when OpenStartPageOnMAMPStart is true.
        /// </summary>
        private void finishedStartRequest()
        {
            dv.Add2Log("I", "Finished starting all processes.");

            if (AppStarted)
            {
                AppStarted = false; //this is because if you ask to start web server for any change on preferences it will start start page 

                if (data.OpenStartPageOnMAMPStart)
                {
                    OpenWebStartPage();
                }
            }
            HideLoadingIndicatorUI();
        }

        private void ApacheResultOnStart(string result)
        {
            Debug.WriteLine(result.ToString());
        }

        private void ApacheStartedOk(int ProcID)
        {
            Debug.WriteLine(ProcID.ToString());
        }

        /// <summary>
        /// Error callback of ProccessStartManager; it can arrive from a worker thread, so the
        /// message box and indicator change go through Invoke.
        /// </summary>
        private void ApacheStartException(Exception exc)
        {
            dv.Add2Log("E", "Starting process failed with Exception.");
            if (exc.Message != null)
                dv.Add2Log("E", "Exception message:" + exc.Message.ToString());

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                dv.Add2Log("E", "Error in starting Apache.");
                dv.Add2Log("E", exc.Message.ToString());
                MessageBox.Show(exc.Message.ToString(), BRADEZO.Properties.Resources.MAMP_ErrorStart, MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);

                HideLoadingIndicatorUI();
            }));
        }

        private void OpenWebStartPage()
        {
            if (webServer == null) return;

            string port = ":" + webServer.GetPort();
            string starpage = data.StartPageForMAMP;

            if (!starpage.StartsWith("/"))
            {
                starpage = "/" + starpage;
            }

            string startUrl = "http://localhost" + port + starpage;
            startUrl = Settings.StartPageUpdateUrl(startUrl);

            SimpleLogger.Add2LogDirectly("Opening start address on clicking WebStart: " + startUrl);

            OpenDocumentOnSystem(startUrl);
        }

        /// <summary>
        /// Opens the vendor site in the current language; failures such as no default browser are
        /// recorded instead of shown.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenDocumentOnSystemWithException(
                    "http://www.vendor.example/" + Settings.GetCurrentLanguageCodeGetDefault() + "/");
            }
            catch (Exception exp)
            {
                dv.Add2Log("E", "There was an error opening vendor.example site, maybe browser is not set? ");
            }
        }

        /// <summary>
        /// The verify, repair and upgrade menu items open the same tool window modally with a
        /// different MySQLToolsCommandEnum value.
        /// </summary>
        private void MenuItem_Click_MySQLVerify(object sender, RoutedEventArgs e)
        {
            MySQLCheckCommandWindow MySQLCheckWindow = new MySQLCheckCommandWindow(MySQLToolsCommandEnum.verify);
            MySQLCheckWindow.ShowDialog();
        }

        private void MenuItem_Click_MySQLRepair(object sender, RoutedEventArgs e)
        {
            MySQLCheckCommandWindow MySQLCheckWindow = new MySQLCheckCommandWindow(MySQLToolsCommandEnum.repair);
            MySQLCheckWindow.ShowDialog();
        }

        private void MenuItem_Click_MySQLUpgrade(object sender, RoutedEventArgs e)
        {
            MySQLCheckCommandWindow MySQLCheckWindow = new MySQLCheckCommandWindow(MySQLToolsCommandEnum.update);
            MySQLCheckWindow.ShowDialog();
        }

        /// <summary>
        /// Rewrites all install-dependent conf paths on demand, the same routine startup uses when
        /// the install moved.
        /// </summary>
        private void testbtn_Click_1(object sender, RoutedEventArgs e)
        {
            ReconfigureConfPaths(false);
        }

        /// <summary>
        /// Builds a parser that also covers php.ini for the PHP version and cache selected in data,
        /// then reads each main value through it.
        /// </summary>
        private void DoParsing()
        {
            string basempampath = Settings.GetBaseMampPath();
            // The php.ini path is conf\<version name>\php.ini under the base path, with the name
            // taken from phpEngine for the current version and cache IDs.
            Parser aconf = new Parser(
                basempampath + Constants.apacheconfpath,
                basempampath + Constants.mysqlconfpath,
                basempampath + "conf\\" + phpEngine.GetVersionName(data.PHPVersionID, data.PHPCacheID)+"\\php.ini");

            string docRoot = aconf.getDocumentRootFromConf();

            string apport = aconf.getApachePortFromConf();

            string mysqlport = aconf.GetMySQLPortFromConf();

            string serverRoot = aconf.GetServerRootFromConf();

            string customLog = aconf.GetCustomLogFromConf();

            string scriptAlias = aconf.GetScriptAliasFromConf();

            string phpversion = aconf.GetPHPversion();

            string phpfromConf = aconf.GetPHPIniDirFromConf();

            Parser.phpCaches cacheUsed = aconf.GetCacheversion();
        }

        /// <summary>
        /// Reads bin\mamp\mamp.conf.json under the base path and deserializes it into MAMPConfFile
        /// with Json.NET.
        /// </summary>
        private void InitMAMPJsonFileConf()
        {
            string MAMPConfigJsonPath = Settings.GetBaseMampPath() + "bin\\mamp\\mamp.conf.json";
            //load mamp json file for conf

            string defaultJsonFileText = FileManager.LoadTextFromFile(MAMPConfigJsonPath);

            MAMPConfFile MAMP_FILE =
                JsonConvert.DeserializeObject<MAMPConfFile>(defaultJsonFileText);
        }

        /// <summary>
        /// Reads an embedded resource as text. GetManifestResourceStream returns null for an
        /// unknown name, and the StreamReader constructor then throws ArgumentNullException.
        /// </summary>
        private string GetResourceText(string resourceName)
        {
            Assembly a = Assembly.GetExecutingAssembly();
            using (Stream stream = a.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                string result = reader.ReadToEnd();
                return result;
            }
        }

        /// <summary>
        /// Rewrites every install-dependent setting from the current base path: Apache document and
        /// server root, PHP version, logs, extension and session paths, MySQL log, base and data
        /// directories, alias paths, Python paths and the phpMyAdmin MySQL port. All writes happen
        /// before the single SaveChanges call at the end. At startup it runs on the worker thread,
        /// so the indicator calls go through the dispatcher.
        /// </summary>
        private void ReconfigureConfPaths(bool IsDynamic)
        {
            ShowLoadingIndicatorUI();
            string basempampath = Settings.GetBaseMampPath();
            Parser aconf = new Parser(
                basempampath + Constants.apacheconfpath,
                basempampath + Constants.mysqlconfpath);

            SimpleLogger.Add2LogDirectly("apache section reconfig!");

            //apache changes
            aconf.writeDocumentRootToConf(
                FileManager.ClearExcessBackSlashes(basempampath + "htdocs"));

            // Suffixes are joined both with and without a leading backslash, and each result goes
            // through ClearExcessBackSlashes before it is written.
            aconf.WriteServerRootToConf(FileManager.ClearExcessBackSlashes(basempampath +
                                                                           "\\bin\\apache"));

            // Same rule as IsAnySystemStateChanged: a min or max version is kept and written back,
            // and any other version is replaced by the max.
            if (aconf.GetPHPversion() == aconf.GetPhpMin() ||
                aconf.GetPHPversion() == aconf.GetPhpMax())
            {
                aconf.writePHPVersion(aconf.GetPHPversion());
                aconf.writePHPIniDir(aconf.GetPHPversion());
                aconf.writeAdditionalLibrariesToPHP(aconf.GetPHPversion());
            }
            else
            {
                dv.Add2Log("<I>", "Set php version to current php max version:" + aconf.GetPhpMax());
                aconf.writePHPVersion(aconf.GetPhpMax());
                aconf.writePHPIniDir(aconf.GetPhpMax());
                aconf.writeAdditionalLibrariesToPHP(aconf.GetPhpMax());
            }

            aconf.WriteErrorLogPathToConf(
                FileManager.ClearExcessBackSlashes(basempampath + @"\logs\apache_error.log"));

            aconf.WriteCustomLogPathToConf(
                FileManager.ClearExcessBackSlashes(basempampath + @"logs\access.log"));

            SimpleLogger.Add2LogDirectly("PHP section reconfig!");
            //php changes
            aconf.WritePHPErrorLogToConf(
                FileManager.ClearExcessBackSlashes(basempampath + Constants.mainlogsPath +
                                                   "php_error.log"));

            String phpset = aconf.GetPHPversion();
            SimpleLogger.Add2LogDirectly("phpversion from config:" + phpset);
            // The version may pass the min/max test but still fail
            // DoesPHPVersionSetInConfigExists; then the max version is written again with its own
            // extension directory.
            if (!aconf.DoesPHPVersionSetInConfigExists())
            {
                phpset = aconf.GetPhpMax();
                SimpleLogger.Add2LogDirectly("phpversion does not exist, using version :" + phpset);
                aconf.WritePHPExtensionDirToConf(
                    FileManager.ClearExcessBackSlashes(basempampath + "bin\\php\\" + phpset + "\\ext\\"));

                aconf.WritePHPSessionSavePathToConf(basempampath + "bin\\php\\sessions\\");

                aconf.writePHPVersion(phpset);
                aconf.writePHPIniDir(phpset);
                aconf.writeAdditionalLibrariesToPHP(phpset);
            }
            else
            {
                
                aconf.WritePHPExtensionDirToConf(
                    FileManager.ClearExcessBackSlashes(basempampath + "bin\\php\\" + phpset + "\\ext\\"));

                aconf.WritePHPSessionSavePathToConf(basempampath + "bin\\php\\sessions\\");
            }

            SimpleLogger.Add2LogDirectly("MySQL section reconfig!");
            //mysql changes
            aconf.WriteMySQLLogErrorToConf(FileManager.ClearExcessBackSlashes(basempampath +
                                                                              Constants
                                                                                  .mainlogsPath +
                                                                              "mysql_error_log.err"));

            aconf.WriteMySQLBaseDirToConf(FileManager.ClearExcessBackSlashes(basempampath
                                                                             + "bin\\mysql\\"));

            aconf.WriteMySQLDataDirToConf(FileManager.ClearExcessBackSlashes(basempampath
                                                                             + "db\\mysql\\"));

            SimpleLogger.Add2LogDirectly("Aliases section reconfig!");
            //aliases
            aconf.WriteMAMPAliasToConf(FileManager.ClearExcessBackSlashes(basempampath + "bin/MAMP/"));
            aconf.WritePHPMyAdminPathToConf(FileManager.ClearExcessBackSlashes(basempampath +
                                                                               "bin/phpMyAdmin/"));
            aconf.WriteSQLiteManagerPathToConf(FileManager.ClearExcessBackSlashes(basempampath +
                                                                                  "bin/SQLiteManager/"));
            aconf.WritephpLiteAdminPathToConf(FileManager.ClearExcessBackSlashes(basempampath +
                                                                                 "bin/phpLiteAdmin/"));

            //PHPMyAdmin php conf
            SimpleLogger.Add2LogDirectly("phpmyadmin section reconfig!");

            aconf.writePythonHomePath();

            aconf.writePythonLibPath();

            SimpleLogger.Add2LogDirectly("python section reconfig!");

            string mysqlpor = aconf.GetMySQLPortFromConf();
            if (data == null)
            {
                SimpleLogger.Add2LogDirectly("data is null!!!");
            }
            SimpleLogger.Add2LogDirectly("portmysql!" + mysqlpor);
            // phpMyAdmin's config receives the port read from the MySQL conf, so both stay on the
            // same port after a move.
            aconf.WritemySQLPortToPhpMyAdminConf(mysqlpor);
            aconf.SaveChanges();

            HideLoadingIndicatorUI();
        }

        /// <summary>
        /// Used on Windows 5.x when the PHP version is neither min nor max. It forces the max
        /// version into the shared ParserConfiguration and updates the PHP error log, extension
        /// dir, session path, phpMyAdmin port and Python paths, then saves. Apache and MySQL paths
        /// are left unchanged, and this error log file is phperror.log.
        /// </summary>
        private void ReconfigurePhpVersion()
        {
            ShowLoadingIndicatorUI();

            string basempampath = Settings.GetBaseMampPath();
            Parser aconf = ParserConfiguration;

            // The max version is read from the parser before any write, and the same value is used
            // for version, ini dir and extra libraries.
            aconf.writePHPVersion(aconf.GetPhpMax());
            aconf.writePHPIniDir(aconf.GetPhpMax());
            aconf.writeAdditionalLibrariesToPHP(aconf.GetPhpMax());

            dv.Add2Log("I", "Saved php max version to config file.");

            aconf.WritePHPErrorLogToConf(
                FileManager.ClearExcessBackSlashes(basempampath + Constants.mainlogsPath +
                                                   "phperror.log"));

            string phpset = aconf.GetPhpMax();
            aconf.WritePHPExtensionDirToConf(
                FileManager.ClearExcessBackSlashes(basempampath + "bin\\php\\" + phpset + "\\ext\\"));

            aconf.WritePHPSessionSavePathToConf(basempampath + "bin\\php\\sessions\\");

            string mysqlpor = aconf.GetMySQLPortFromConf();
            aconf.WritemySQLPortToPhpMyAdminConf(mysqlpor);

            aconf.writePythonHomePath();

            aconf.writePythonLibPath();


            aconf.SaveChanges();

            HideLoadingIndicatorUI();
        }

        private void ReInitMAMPDataSettings(MAMPSettings initData)
        {
            // Maps the copy onto this window's own data, which keeps its callbacks and stays the
            // DataContext and the cloud watch's object. The static mapper takes one configuration at a time.
            Mapper.Reset();
            // A same-type map copies every matching public property from initData onto the
            // existing data instance.
            Mapper.Initialize(cfg => cfg.CreateMap<MAMPSettings, MAMPSettings>());

            Mapper.Map(initData, data);
        }

        /// <summary>
        /// Disables the button until both servers run, ensures a parser on a pool thread, then
        /// decides on the UI context. PRO services active: just hide the indicator. Web server plus
        /// MySQL on the all-users folder: hide. Web server plus MySQL on the configured data
        /// directory: go straight to portCheckOKHandler. Otherwise CheckAllPorts checks the web and
        /// MySQL ports and calls the OK or failed handler.
        /// </summary>
        protected void StartApps()
        {
            try
            {
                ChangeStartButtonEnabledState(0);
                StoppingProcesses = false;

                // The MySQL port is captured before the task starts, so the port check uses the
                // value current at the time of the call.
                int mysql = data.mysqlport;

                var task1 = Task.Factory.StartNew(() =>
                {
                    if (ParserConfiguration == null)
                    {
                        ParserConfiguration = new Parser(
                            Settings.GetBaseMampPath() + Constants.apacheconfpath,
                            Settings.GetBaseMampPath() + Constants.mysqlconfpath);
                    }
                });

                // FromCurrentSynchronizationContext needs a UI context on the calling thread;
                // every caller here reaches StartApps from the dispatcher or a UI event.
                Task task2 = task1.ContinueWith(continuation =>
                {
                    if (continuation.Exception == null)
                    {
                        // Active PRO services mean this app does not start its own servers; the
                        // warning about them comes from the service worker.
                        if (ServiceHelper.IsServiceActive(Constants.apacheservicename) ||
                            ServiceHelper.IsServiceActive(Constants.mysqlservicename))
                        {
                            HideLoadingIndicatorUI();
                        }
                        else if (webServer.IsRunning() && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL,false,true,Settings.GetAllUsersDBFolder()))
                        {
                            HideLoadingIndicatorUI();
                        }
                        else if (webServer.IsRunning() && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL,false,true,ParserConfiguration.GetMySQLDataDirFromConf()))
                        {
                            dv.Add2Log("I", "WebServer and mysql are active.");

                            // Both servers already run for this install, so no port check is
                            // needed and the start request goes straight to PortChecksOK.
                            if (portCheckOKHandler != null)
                                portCheckOKHandler();
                        }
                        else
                        {
                            dv.Add2Log("I", "WebServer or mysql are not active, checking ports.");
                            IWebServer webServeCheck = ChooseWebServer(data.WebServer, ParserConfiguration);
                            // The web server is chosen again from the current setting, so the port
                            // checked matches the server that PortChecksOK will start.
                            CheckAllPorts ports = new CheckAllPorts(portCheckOKHandler,
                                portCheckFailedHandler, webServeCheck.GetPort(),
                                mysql,
                                webServeCheck.GetName());

                            ports.StartBasicCheckingPorts();
                        }
                    }
                    else
                    {
                        dv.Add2Log("E", "Exception in start apps.");
                        if (continuation.Exception.Message != null)
                        {
                            dv.Add2Log("E", "Exception on start apps:" + continuation.Exception.Message.ToString());
                        }

                        if (startFailed != null)
                        {
                            startFailed();
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                dv.Add2Log("E", "Exception in start apps.");
                if (ex.Message != null)
                {
                    dv.Add2Log("E", "Exception on start apps:" + ex.Message.ToString());
                }

                if (startFailed != null)
                    startFailed();
            }
        }

        /// <summary>
        /// Disables the start button at once, then a pool task polls every 300 ms. Type 0 waits
        /// until the web server and MySQL on data.mysqlport both run, type 1 until both have
        /// stopped, and any other type never matches. After 10 seconds the wait is cancelled, and
        /// the outer continuation re-enables the button in every case.
        /// </summary>
        private void ChangeStartButtonEnabledState(int type)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    Debug.WriteLine("Changing enabled state of the button.");
                    lblStartButton.IsEnabled = false;
                }));

            Task task1 = Task.Factory.StartNew(() =>
            {
                var cancellationTokenSource = new CancellationTokenSource();
                var cancellationToken = cancellationTokenSource.Token;

                Task task2 = Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        // must wait that apache stops or starts
                        //type : 0-bisy, 1-stopping,2-initilize value on form open
                        if (type == 0)
                        {
                            if (ParserConfiguration == null)
                                return;

                            // Type 0 also ends immediately when no parser exists yet.
                            if ((webServer.IsRunning() && ProccessHelper.IsProcessActiveByNameAndPort(Constants.PROC_MYSQL, data.mysqlport,
                                ParserConfiguration.GetMySQLDataDirFromConf())))
                            {
                                return;
                            }
                        }
                        else if (type == 1)
                        {
                            if ((!webServer.IsRunning() && !ProccessHelper.IsProcessActiveByNameAndPort(Constants.PROC_MYSQL, data.mysqlport,
                                ParserConfiguration.GetMySQLDataDirFromConf())))
                            {
                                return;
                            }
                        }
                        else
                        {
                        }

                        // If the 10-second limit passes first, the token is cancelled, the loop
                        // ends on its next check and the inner continuation does not run.
                        Thread.Sleep(300);
                        Debug.WriteLine("IsCancellationRequested: " + cancellationToken.IsCancellationRequested.ToString());
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                    }
                }).ContinueWith((obj) =>
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            Debug.WriteLine("Changing enabled state of the button.");
                            lblStartButton.IsEnabled = true;
                        }));
                }, cancellationToken);

                // Wait blocks the outer pool task, not the UI thread.
                task2.Wait(10000);
                if (!task2.IsCompleted)
                {
                    cancellationTokenSource.Cancel();
                }
            }).ContinueWith((t) =>
            {
                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() => lblStartButton.IsEnabled = true));
            });
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens Preferences on tab index 5 with the running flag fixed false; unlike the
        /// preferences button it sets no Owner.
        /// </summary>
        private void ShowAboutWindowTab(object sender, RoutedEventArgs e)
        {
            bool webIsRunning = false;

            Preferences pref = new Preferences(data, phpEngine, CheckAndStartApps,
                ChangeStartButtonEnabledState, webIsRunning, ParserConfiguration, Cloud_Register, Cloud_Register, Cloud_LearnMore, ChangeCloudStatuses);
            pref.stoppingServers = ShowLoadingIndicatorUI;
            pref.tabControl.SelectedIndex = 5;
            bool? dr = pref.ShowDialog();
        }

        /// <summary>
        /// Opens the localized help index under the base path in an 800 by 400 browser window,
        /// using only language codes that are available.
        /// </summary>
        private void Menu_MAMPHelpClick(object sender, RoutedEventArgs e)
        {
            string lang = Settings.GetCurrentLanguageCodeOnlyAvailable();

            WebBrowserWindow windowBrowser =
                new WebBrowserWindow("MAMP Help", Settings.GetBaseMampPath() + lang + "\\MAMP Help\\index.html", 800, 400);
            windowBrowser.Show();
        }

        /// <summary>
        /// Builds a short code: A when the PRO web server service is active, M when the PRO MySQL
        /// service is active; both give AM, neither gives an empty string.
        /// </summary>
        private void workerCheckMAMPProServices_DoWork(object sender, DoWorkEventArgs e)
        {
            string serviceNames = string.Empty;

            if (ServiceHelper.IsServiceActive(Constants.apacheservicename))
            {
                Debug.WriteLine("mamp pro web server service is runnig.");
                serviceNames += "A";
            }

            if (ServiceHelper.IsServiceActive(Constants.mysqlservicename))
            {
                Debug.WriteLine("mamp pro mysql service is runnig.");
                serviceNames += "M";
            }

            e.Result = serviceNames;
        }

        /// <summary>
        /// An empty or null result is only recorded. Otherwise the letters are turned into readable
        /// names, and a warning asks the user to stop those services with the PRO app first.
        /// </summary>
        private void workerCheckMAMPProServices_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            string serviceNames = (string)e.Result;
            string servName = string.Empty;

            if (serviceNames == string.Empty || serviceNames == null)
            {
                dv.Add2Log("I", "MAMP checked MAMPPRO services are not active.");
            }
            else
            {
                if (serviceNames.Contains("A") && serviceNames.Contains("M"))
                {
                    servName = "Web Server service and MySQL";
                }
                else if (serviceNames.Contains("A"))
                {
                    servName = "Web Server service";
                }
                else if (serviceNames.Contains("M"))
                {
                    servName = "MySQL";
                }

                dv.Add2Log("E", "MAMP checked MAMPPRO service are active! Servers: " + servName + " " + serviceNames);

                //display dialog for users that there MAMP PRO services are running
                MessageBox.Show("MAMP has detected that MAMPPRO services (" + servName + ") are active. Please exit MAMP and use MAMPPRO to stop services before using MAMP servers.",
                    "MAMPPRO services active", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Opens the Windows Application log and subscribes to new entries; EntryWritten fires only
        /// while EnableRaisingEvents is true.
        /// </summary>
        private void StartLoggingEvents()
        {
            this.eventLog = new EventLog(Constants.eventLog_Application);
            if (this.eventLog == null)
            {
                dv.Add2Log("E", "Could not log events.");
                return;
            }
            else
            {
                dv.Add2Log("I", "Started logging events form Windows Application events generated  by MAMP PRO servers.");
            }

            this.eventLog.EntryWritten += new EntryWrittenEventHandler(OnEntryWritten);
            // Enabled after the handler is attached, so no entry is raised before someone listens.
            this.eventLog.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Only entries whose lowercased Source equals Constants.mysql_app or
        /// Constants.eventLog_apacheservice are kept; each is written as one block of labelled
        /// fields.
        /// </summary>
        private void OnEntryWritten(object sender, EntryWrittenEventArgs e)
        {
            if (e != null)
            {
                if (e.Entry.Source.ToLower() == Constants.mysql_app || e.Entry.Source.ToLower() == Constants.eventLog_apacheservice)
                {
                    Debug.WriteLine(e.Entry.Message);
                    Debug.WriteLine(e.Entry.MachineName);
                    Debug.WriteLine(e.Entry.Source);
                    Debug.WriteLine(e.Entry.Category);
                    Debug.WriteLine(Convert.ToString(e.Entry.EntryType));
                    Debug.WriteLine(e.Entry.EventID.ToString());
                    Debug.WriteLine(e.Entry.UserName);
                    Debug.WriteLine(e.Entry.TimeGenerated.ToShortTimeString());

                    StringBuilder sBuilder = new StringBuilder();
                    sBuilder.AppendLine("");
                    sBuilder.AppendLine("******************New event received******************");
                    sBuilder.AppendLine("Message:"+e.Entry.Message);
                    sBuilder.AppendLine("MachineName:" + e.Entry.MachineName);
                    sBuilder.AppendLine("Source:" + e.Entry.Source);
                    sBuilder.AppendLine("Category:" + e.Entry.Category);
                    sBuilder.AppendLine("EntryType:" + Convert.ToString(e.Entry.EntryType));
                    sBuilder.AppendLine("EventID:" + e.Entry.EventID.ToString());
                    sBuilder.AppendLine("UserName:" + e.Entry.UserName);
                    sBuilder.AppendLine("TimeGenerated:" + e.Entry.TimeGenerated.ToShortTimeString());

                    dv.Add2Log("I", sBuilder.ToString());
                }
            }
        }

        /// <summary>
        /// Checks the runtime libraries on a pool task, then on the UI context shows one error box
        /// per missing runtime. 2008 and 2010 are always checked, 2012 and 2015 only on Vista or
        /// newer. Example: on a newer Windows with 2010 and 2015 missing and IsSuccess false, two
        /// boxes appear.
        /// </summary>
        private void CheckVisualCPPRuntimes()
        {
            dv.Add2Log("I", "Starting checking VC rutime versions.");

            var task1 = Task<CheckVisualCppRuntimes>.Factory.StartNew(() => {

                OSDetails osDetails = SytemInformation.GetOSDetails();

                CheckVisualCppRuntimes versions = new CheckVisualCppRuntimes(Settings.GetBaseMampPath(), osDetails.VistaOrNewer);
                // CheckIfAllRuntimesAreOk only decides what is recorded; the dialogs below depend
                // on the separate IsSuccess flag.
                if (versions.CheckIfAllRuntimesAreOk())
                {
                    dv.Add2Log("I", "Executed checking VC versions was success.");
                    dv.Add2Log("I", "VC2008 runtime:" + versions.IsVC2008.ToString());
                    dv.Add2Log("I", "VC2010 runtime:" + versions.IsVC2010.ToString());

                    if (osDetails.VistaOrNewer)
                    {
                        dv.Add2Log("I", "VC2012 runtime:" + versions.IsVC2012.ToString());
                        dv.Add2Log("I", "VC2015 runtime:" + versions.IsVC2015.ToString());
                    }

                }
                else
                {
                    dv.Add2Log("E", "Checking VC versions was not success.");
                }

                return versions;
            });

            Task task2 = task1.ContinueWith(continuation =>
            {
                if (continuation.Exception == null)
                {
                    if (continuation.Result != null)
                    {
                        CheckVisualCppRuntimes versions = continuation.Result;
                        if (!versions.IsSuccess)
                        {
                            dv.Add2Log("E", "VC runtimes tests failed.");

                            string errMsg = "System has detected corrupted VC version:";
                            string messageAppend = " Please exit application, reinstall VC runtime and run again.";
                            String resultBuilder;

                            if (!versions.IsVC2008)
                            {
                                resultBuilder = errMsg + " VC++ 2008." + messageAppend;
                                MessageBox.Show(resultBuilder, "VC runtime test failed", MessageBoxButton.OK
                                    , MessageBoxImage.Error);
                            }

                            if (!versions.IsVC2010)
                            {
                                resultBuilder = errMsg + " VC++ 2010." + messageAppend;
                                MessageBox.Show(resultBuilder, "VC runtime test failed", MessageBoxButton.OK
                                    , MessageBoxImage.Error);
                            }

                            // IsVistaOrNewer comes from the check object, matching the OS flag it
                            // was built with.
                            if (versions.IsVistaOrNewer)
                            {
                                if (!versions.IsVC2012)
                                {
                                    resultBuilder = errMsg + " VC++ 2012." + messageAppend;
                                    MessageBox.Show(resultBuilder, "VC runtime test failed", MessageBoxButton.OK
                                        , MessageBoxImage.Error);
                                }

                                if (!versions.IsVC2015)
                                {
                                    resultBuilder = errMsg + " VC++ 2015." + messageAppend;
                                    MessageBox.Show(resultBuilder, "VC runtime test failed", MessageBoxButton.OK
                                        , MessageBoxImage.Error);
                                }
                            }
                        }
                        else
                        {
                            dv.Add2Log("I", "VC runtimes tests were ok.");
                        }

                    }
                    else
                    {
                        dv.Add2Log("E", "VC runtimes tests produced null as result.");
                    }

                }
                else
                {
                    dv.Add2Log("E", "VC runtimes tests failed with Exception from main class.");
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Opens the upper banner target, which is the default tour link until ShowBanner replaces
        /// it.
        /// </summary>
        private void UpperButton_Click(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem(actionUpper);
        }

        /// <summary>
        /// Opens the lower banner target, which keeps its default until banner metadata is loaded.
        /// </summary>
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem(actionLower);
        }

        private void DownloadMAMPbuttonMetaData()
        {
        }

        /// <summary>
        /// Shows the overlay, packs the document root and the optional database on a pool thread as
        /// MySQL user root, then on the UI context uploads the archive under
        /// GetFileNameForCloudFile with the encryption flag. After the upload AfterUploadCleanup
        /// deletes the temporary pack folder and hides the overlay.
        /// </summary>
        private void CloudUpButton_Click(object sender, RoutedEventArgs e)
        { 
            CloudLayerChangeState(Visibility.Visible);
            CloudLayerSetMessage("Creating document root archive...");

            CloudOperations cloud = new CloudOperations(dv, data, CloudLayerChangeState, CloudLayerSetMessage, PostProgressInit, PostProgressChange, null, RestartMachineUnderCloudMessageAndAction);

            string database = string.Empty;
            // An empty or whitespace-only CloudDatabase leaves database empty.
            if (!string.IsNullOrEmpty(data.CloudDatabase) && !string.IsNullOrWhiteSpace(data.CloudDatabase))
            {
                database = data.CloudDatabase;
            }

            cloudReference = cloud;

            // PackFolder returns the archive path; a null path is treated as failure in the
            // continuation.
            var task1 = Task.Factory.StartNew(() => cloud.PackFolder(data.mysqlport,"root",database));
             
            Task task2 = task1.ContinueWith(cont =>
            {
                if (cont.Exception != null) 
                {
                    dv.Add2Log("E", "Error in Dropbox operations");
                }
                else
                {
                    if (cont.Result == null)
                    {
                        dv.Add2Log("E", "Error in Dropbox operations, filepath is null");
                        return;
                    }

                    // AfterUploadCleanup is handed in as the completion callback, so the cleanup
                    // runs after LogAndSave reports back.
                    cloud.LogAndSave(GetFileNameForCloudFile(), cont.Result, AfterUploadCleanup, data.IsCloudEncrypted);

                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Deletes the temporary pack folder under the current user's cloud folder and then hides
        /// the overlay, which clears IsUploading two seconds later.
        /// </summary>
        private void AfterUploadCleanup()
        {
            CloudLayerSetMessage("Doing a file cleanup...");

            string tempFolder = Settings.GetCurrentUserMAMPFreeCloudPackFolder() + Constants.MAMPCloudArchiveFolder + "\\";
            FileManager.DeleteDirectory(tempFolder);

            CloudLayerChangeState(Visibility.Collapsed);
        }

        /// <summary>
        /// Checks whether the plain and the encrypted archive exist, then picks an action. Download
        /// when the plain one exists with encryption off, or the encrypted one exists with
        /// encryption on and a key. Neither exists: a no-data dialog. Encrypted file with
        /// encryption off: a key dialog. Only the encrypted file with encryption on and no key: the
        /// same dialog. Otherwise a generic warning; for example both files exist, encryption on
        /// and no key.
        /// </summary>
        private void CloudDownButton_Click(object sender, RoutedEventArgs e)
        {
            CloudLayerChangeState(Visibility.Visible);

            
            CloudOperations dropbox = new CloudOperations(dv, data, CloudLayerChangeState, CloudLayerSetMessage, PostProgressInit, PostProgressChange, null, RestartMachineUnderCloudMessageAndAction);
            cloudReference = dropbox;

            bool normal = false;
            bool encrypted = false;

            //will start download to temp folder then extract folder to real folder

            var task1 = dropbox.DoesFileExists("/" + Constants.LocalhostCloudName);

            // No scheduler is passed, so this continuation runs on a pool thread; the dialogs
            // below are marshaled with Dispatcher.Invoke.
            Task task2 = task1.ContinueWith(cont =>
            {
                if (cont.Status != TaskStatus.RanToCompletion || cont.Exception != null)
                {
                    dv.Add2Log("E", "Error in Dropbox operations.");
                    dv.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(cont.Exception));
                    CloudLayerChangeState(Visibility.Collapsed);
                    return;
                }
                else
                {
                    if (cont.Exception == null && cont.Result != null)
                    {
                        normal = true;
                    }

                    var task3 = dropbox.DoesFileExists("/" + Constants.LocalhostCloudEncryptedName);

                    Task task4 = task3.ContinueWith(contx =>
                    {
                        if (contx.Status != TaskStatus.RanToCompletion || contx.Exception != null)
                        {
                            dv.Add2Log("E", "Error in Dropbox operations.");
                            dv.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(contx.Exception));
                            CloudLayerChangeState(Visibility.Collapsed);
                            return;
                        }
                        else
                        {
                            if (contx.Exception == null && contx.Result != null)
                            {
                                encrypted = true;
                            }

                            // The first test allows the plain archive only with encryption off;
                            // the second needs the encrypted archive, encryption on and a
                            // non-empty key.
                            if ((normal && !data.IsCloudEncrypted) || (encrypted && data.IsCloudEncrypted && !string.IsNullOrEmpty(data.CloudEncryptionKey)))
                            {
                                try
                                {
                                    Task<bool> task5 = dropbox.LogAndDownload(data.mysqlport, "root");

                                    Task task6 = task5.ContinueWith(contb =>
                                    {
                                        dv.Add2Log("I", "Result of log and download: " + contb.ToString());

                                        dv.Add2Log("I", "Finished log and download from cloud.");

                                        if (contb.Exception != null)
                                        {
                                            dv.Add2Log("E", "Error in Dropbox operations.");
                                            dv.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(contb.Exception));

                                            // Only inner exceptions whose message starts with
                                            // PKZIPError- show a dialog and hide the overlay;
                                            // other download errors are only recorded.
                                            foreach (var ex in contb.Exception.Flatten().InnerExceptions)
                                            {
                                                if (ex.Message != null)
                                                {
                                                    if (ex.Message.StartsWith("PKZIPError-"))
                                                    {
                                                        Dispatcher.Invoke(DispatcherPriority.Normal,
                                                        new Action(() =>
                                                        {
                                                            MessageBoxIconOkCancel swin = new MessageBoxIconOkCancel();
                                                            // messagebox theme based on theme of the main form
                                                            swin.Owner = this;
                                                            bool? res = swin.ShowDialog();
                                                            CloudLayerChangeState(Visibility.Collapsed);
                                                        }));
                                                    }
                                                }
                                            }
                                        }
                                    });

                                }
                                catch (Exception exaf)
                                {
                                    dv.Add2Log("E", "Error in Dropbox operations.");
                                    dv.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(exaf));
                                }
                            }
                            else if (!normal && !encrypted)
                            {
                                // "No data on the cloud" 
                                dv.Add2Log("E", "No data available on the Cloud.");

                                Dispatcher.Invoke(DispatcherPriority.Normal,
                                    new Action(() =>
                                    {
                                        MessageBoxIconOkCancel swin =
                                            new MessageBoxIconOkCancel(true,
                                                BRADEZO.Properties.Resources.ControlPanel_CloudNoData,
                                                String.Empty,
                                                BRADEZO.Properties.Resources.ControlPanel_CloudNoDataTitle);
                                        // messagebox theme based on theme of the main form
                                        swin.Owner = this;
                                        bool? res = swin.ShowDialog();
                                        CloudLayerChangeState(Visibility.Collapsed);
                                    }));
                            }
                            else if (encrypted && !data.IsCloudEncrypted)
                            {
                                // "Encrypted fie, but encryption option is not set, and you do not have key"
                                dv.Add2Log("E",
                                    "Data is encrypted in cloud, encryption is not enabled in MAMP.");

                                Dispatcher.Invoke(DispatcherPriority.Normal,
                                    new Action(() =>
                                    {
                                        MessageBoxIconOkCancel swin = new MessageBoxIconOkCancel(true, BRADEZO.Properties.Resources.ControlPanel_EmptyEncryptionKey,
                                        String.Empty,
                                        BRADEZO.Properties.Resources.ControlPanel_EmptyEncryptionKeyTitle);
                                        // messagebox theme based on theme of the main form
                                        swin.Owner = this;
                                        bool? res = swin.ShowDialog();
                                        CloudLayerChangeState(Visibility.Collapsed);
                                    }));
                            }
                            else if (encrypted && !normal && data.IsCloudEncrypted && string.IsNullOrEmpty(data.CloudEncryptionKey))
                            {
                                // Encrypted file, encryption option is set, but there is no key
                                dv.Add2Log("E",
                                    "Data is encrypted in cloud, encryption is enabled in MAMP but no encryption key provided.");

                                Dispatcher.Invoke(DispatcherPriority.Normal,
                                    new Action(() =>
                                    {
                                        MessageBoxIconOkCancel swin = new MessageBoxIconOkCancel(true,
                                            BRADEZO.Properties.Resources.ControlPanel_EmptyEncryptionKey,
                                            String.Empty,
                                            BRADEZO.Properties.Resources.ControlPanel_EmptyEncryptionKeyTitle);
                                        // messagebox theme based on theme of the main form
                                        swin.Owner = this;
                                        bool? res = swin.ShowDialog();
                                        CloudLayerChangeState(Visibility.Collapsed);
                                    }));
                            }
                            else
                            {

                                dv.Add2Log("E", "There was an error in downloading data from cloud.");

                                MessageBox.Show(
                                "There was an error in downloading data from cloud. Check your local preferences, Dropbox account and try again.",
                                BRADEZO.Properties.Resources.ControlPanel_CloudFileEncryptedErrorTitle, MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                                CloudLayerChangeState(Visibility.Collapsed);
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Visible sets data.IsUploading immediately; hiding clears it on a pool task two seconds
        /// later. Invoke makes it callable from any thread.
        /// </summary>
        private void CloudLayerChangeState(Visibility state)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    CloudPleaseWaitLayer.Visibility = state;

                    //when not visible it shouldn't be allowed to cancel operations
                    if (state == Visibility.Visible)
                        data.IsUploading = true;
                    else
                    {
                        //we must wait for file to clos, not full safe way if file is opaned too long
                        //in general dropbox will open file for operation just a second and so will MAMP
                        var task1 = Task.Factory.StartNew(() => Thread.Sleep(2000));

                        Task task2 = task1.ContinueWith(cont =>
                        {
                            data.IsUploading = false;
                            Debug.WriteLine("Uploading/downloading is set to false.");
                        });
                    }
                }));
        }

        /// <summary>
        /// Marshaled through the dispatcher, so cloud callbacks may call it from any thread.
        /// </summary>
        private void CloudLayerSetMessage(string message)
        {
            Debug.WriteLine(message);
            Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    tbMessagesCloudLayer.Text = message;
                }));
        }

        private void btnThingToClick_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// WPF tries the placements in array order and uses the first that fits on screen. The
        /// first is 85 left and 32 down from the target's top-left with a vertical primary axis,
        /// the second 10 right and 20 down with a horizontal one.
        /// </summary>
        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement
                placement = new CustomPopupPlacement(new Point(-85, 32), PopupPrimaryAxis.Vertical);
                CustomPopupPlacement placement2 = new CustomPopupPlacement(new Point(10, 20), PopupPrimaryAxis.Horizontal);

            // order CustomPopupPlacement
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[] { placement, placement2 };
            return ttplaces;
        }

        /// <summary>
        /// An open popup does not follow its moving window, so closing and reopening it makes WPF
        /// compute the placement again; Window_SizeChanged does the same on resize.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (myPopup.IsOpen)
            {
                myPopup.IsOpen = false;
                myPopup.IsOpen = true;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (myPopup.IsOpen)
            {
                myPopup.IsOpen = false;
                myPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// The popup toggles only after data exists, since its menu items use data.
        /// </summary>
        private void Button_Cloud_Click(object sender, RoutedEventArgs e)
        {
            if (data != null)
            {
                myPopup.IsOpen = !myPopup.IsOpen;
            }
        }

        /// <summary>
        /// Returns (p2 - p1) / 2, or 0 when either value is 0. Example: p1 200 and p2 100 give -100
        /// + 50 = -50.
        /// </summary>
        private double CalculateNewPopupOffset(double p1, double p2)
        {
            double resulPopupTranslationX = 0;

            double ap1 = 0;
            double bp2 = 0;


            if (p1 == 0 || p2 == 0)
                return resulPopupTranslationX;

            ap1 = -(p1 / 2);
            bp2 = p2 / 2;

            resulPopupTranslationX = ap1 + bp2;

            return resulPopupTranslationX;
        }

        private void CloudEnterSerial()
        {
            EnterSerialCloud keyEnter = new EnterSerialCloud(data);
            bool? resultKeyReg = keyEnter.ShowDialog();
        }

        /// <summary>
        /// Closes the popup, then asks for a serial when the cloud is unused or expired and
        /// otherwise starts an upload.
        /// </summary>
        private void Cloud_Register(object sender, RoutedEventArgs e)
        {
            myPopup.IsOpen = false;
            if ((data.IsCloudUsed == false) || (data.IsCloudExpired))
            {
                CloudEnterSerial();
            }
            else
            {
                CloudUpButton_Click(null, null);
            }
        }

        /// <summary>
        /// Closes the popup, then opens the store link when the cloud is unused or expired and
        /// otherwise starts a download.
        /// </summary>
        private void Cloud_Buy(object sender, RoutedEventArgs e)
        {
            myPopup.IsOpen = false;
            if ((data.IsCloudUsed == false) || (data.IsCloudExpired))
            {
                OpenDocumentOnSystem(Constants.MAMPStoreLink);
            }
            else
            {
                CloudDownButton_Click(null, null);
            }
        }

        /// <summary>
        /// Opens the cloud information page in the default browser.
        /// </summary>
        private void Cloud_LearnMore(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("https://www.vendor.example/en/cloud/");
        }

        private void Menu_MAMPAboutClick(object sender, RoutedEventArgs e)
        {
            About about = new About();
            about.Owner = this;
            bool? dr = about.ShowDialog();
        }

        private void SetSetiing_Click(object sender, RoutedEventArgs e)
        {
            bool isRegistered = MAMPLib.Settings.Settings.IsCloudRegistered();
        }

        /// <summary>
        /// Works as a toggle: an active cloud is switched off and its flags refreshed; an inactive
        /// one goes through ChangeCloudStatuses(true), which may offer a trial.
        /// </summary>
        private void TurnOnCloud_Click(object sender, RoutedEventArgs e)
        {
            if (myPopup != null)
            {
                myPopup.IsOpen = false;
            }

            if (data == null)
            {
                dv.Add2Log("E", "Data is null in 'turn on cloud'?");
            }

            //when menu item cloud checked box is changed by system, it will trigger this
            if (data.IsCloudActive)
            {
                // 'cloud operation is active so we are just changing it into false so it wont be required for registration any more 
                data.IsCloudActive = false;
                // Refreshing the flags after switching off keeps the poll's icons and the tracking
                // condition in step with the new state.
                SetCloudStatusFlags();
            }
            else
            {
                ChangeCloudStatuses(true);
            }
        }

        /// <summary>
        /// When StartOperation returns PDFDocError the user is asked to start a trial. On Yes and a
        /// successful StartTrialCloud, the end date is shown, the cloud is activated and the days
        /// left copied. Declining leaves IsCloudActive unchanged, and any other result sets it to
        /// activeState. SetCloudStatusFlags runs at the end in every case.
        /// </summary>
        private void ChangeCloudStatuses(bool activeState)
        {
            MAMPLib.Utility.ZendUnitTestTypes cloudDemo = MAMPLib.Utility.CloudTypeOperation.StartOperation();

            if (cloudDemo == MAMPLib.Utility.ZendUnitTestTypes.PDFDocError)
            {
                //'no demo has been used at all

                if (MessageBox.Show("MAMP Cloud is not active. Would you like to start your Cloud features trial period now?",
                    "MAMP Cloud", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {

                    //'User has requested demo for cloud

                    if (MAMPLib.Utility.CloudTypeOperation.StartTrialCloud())
                    {
                        MessageBox.Show("MAMP Cloud trial is active until " + MAMPLib.Utility.CloudTypeOperation.dtMAMPCloudActiveUntil.ToShortDateString(),
                            "MAMP Cloud",MessageBoxButton.OK,MessageBoxImage.Information);

                        data.IsCloudActive = true;
                        data.CloudDaysLeft = MAMPLib.Utility.CloudTypeOperation.DaysTrialLeft;
                    }
                }
            }
            else
            {
                //'demo has been requested
                data.IsCloudActive = activeState;
            }

            SetCloudStatusFlags();
        }

        /// <summary>
        /// IsCloudUsed is false for PDFDocError, CloudDemoLastDayExpired and ZendLicenseDemo and
        /// true for every other result. Then PDFDocError clears active, bought and expired;
        /// JavaScript01 marks bought; UnitTestServerIp marks a running demo and copies the days
        /// left; JavaScript10 marks expired. Any other value leaves bought and expired as they
        /// were.
        /// </summary>
        private void SetCloudStatusFlags()
        {
            MAMPLib.Utility.ZendUnitTestTypes cloudDemo = MAMPLib.Utility.CloudTypeOperation.StartOperation();

            data.IsCloudUsed = true;
            if ((cloudDemo == MAMPLib.Utility.ZendUnitTestTypes.PDFDocError) ||
                (cloudDemo == MAMPLib.Utility.ZendUnitTestTypes.CloudDemoLastDayExpired) ||
                (cloudDemo == MAMPLib.Utility.ZendUnitTestTypes.ZendLicenseDemo))
            {
                data.IsCloudUsed = false;
            }

            if (cloudDemo == MAMPLib.Utility.ZendUnitTestTypes.PDFDocError)
            {
                //'no demo has been used yet

                data.IsCloudActive = false;
                data.IsCloudBought = false;
                data.IsCloudExpired = false;
                return;
                
            }
            else if (cloudDemo == MAMPLib.Utility.ZendUnitTestTypes.JavaScript01)
            {
                //'serial number has been registered
                data.IsCloudBought = true;
                data.IsCloudExpired = false;
                return;
                
            }
            else if (cloudDemo == MAMPLib.Utility.ZendUnitTestTypes.UnitTestServerIp)
            {
                //'demo is running
                data.IsCloudBought = false;
                data.IsCloudExpired = false;
                data.CloudDaysLeft = MAMPLib.Utility.CloudTypeOperation.DaysTrialLeft;

                return;
                
            }
            else if (cloudDemo == MAMPLib.Utility.ZendUnitTestTypes.JavaScript10)
            {
                //'demo has been requested but it has expired

                data.IsCloudBought = false;
                data.IsCloudExpired = true;
                return;
                
            }
        }

        private void Menu_EnterSerialClick(object sender, RoutedEventArgs e)
        {
            CloudEnterSerial();
        }

        private void CloudOperation_Click(object sender, RoutedEventArgs e)
        {
            myPopup.IsOpen = false;
        }

        private void ExitMenu_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MenuCloudStart_Click(object sender, RoutedEventArgs e)
        {
            TurnOnCloud_Click(null, null);
        }

        private void MenuCloudBuy_Click(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem(Constants.MAMPStoreLink);
        }

        private void MenuCloudRegister_Click(object sender, RoutedEventArgs e)
        {
            CloudEnterSerial();
        }

        private void MenuCloudSave_Click(object sender, RoutedEventArgs e)
        {
            Cloud_Register(null, null);
        }

        private void MenuCloudLoad_Click(object sender, RoutedEventArgs e)
        {
            Cloud_Buy(null, null);
        }

        /// <summary>
        /// After a Yes confirmation, deletes the cloud file through a CloudOperations that has only
        /// the elevation callback, so no overlay or progress is shown.
        /// </summary>
        private void MenuCloudDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to delete data from cloud?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
            {

                CloudOperations dropbox = new CloudOperations(dv, data, null,null,null,null,null, RestartMachineUnderCloudMessageAndAction);
                dropbox.LogAndDelete(
                    GetFileNameForCloudFile());
            }
        }

        private void MenuCloudLearn_Click(object sender, RoutedEventArgs e)
        {
            Cloud_LearnMore(null, null);
        }

        /// <summary>
        /// Cancels the most recent upload or download; nothing happens before the first one has
        /// started.
        /// </summary>
        private void CancelCloudOperation_Click(object sender, RoutedEventArgs e)
        {
            if (cloudReference != null)
                cloudReference.CancelPendingOperation(true);
        }

        /// <summary>
        /// Sets the progress bar directly without the dispatcher, so CloudOperations must call it
        /// on the UI thread.
        /// </summary>
        private void PostProgressInit(int max)
        {
            progressCloudOperations.Minimum = 0;
            progressCloudOperations.Maximum = max;
            progressCloudOperations.Value = 0;
            progressCloudOperations.IsIndeterminate = false;
        }

        /// <summary>
        /// Reaching Maximum switches the bar to indeterminate; for example with Maximum 100, a
        /// value of 99 stays determinate and 100 switches.
        /// </summary>
        private void PostProgressChange(int newvalue)
        {
            progressCloudOperations.Value = newvalue;
            if (newvalue == progressCloudOperations.Maximum)
                progressCloudOperations.IsIndeterminate = true;
        }

        /// <summary>
        /// Callback given to data. It rewrites the URL with the current web server and data through
        /// FixLinkToMampWebLink, then passes the result to DoMatching.
        /// </summary>
        private void HandleWebLinkOpening(string url)
        {
            WebStartHelper webStart = new WebStartHelper();
            string w = webStart.FixLinkToMampWebLink(url, webServer,data);
            webStart.DoMatching(w);
        }

        /// <summary>
        /// Runs after initialization and whenever data signals a cloud option change. Tracking
        /// needs an active cloud that is bought or not expired, and does nothing before
        /// FinishedInitialization. The tracker is created once, and CheckChangesOnFolder is called
        /// on every qualifying call. Example: active, not bought and expired fails the test and
        /// drops the tracker.
        /// </summary>
        private void HandleChangesInCloudOptions()
        {
            //check cloud status
            if (data.IsCloudActive && (data.IsCloudBought || !data.IsCloudExpired ) )
            {
                if (FinishedInitialization)
                {
                    if(cloudLiveTracking == null)
                    cloudLiveTracking = new CloudOperations(dv, data, null, null, null, null, ShowNewCloudFileMessage, RestartMachineUnderCloudMessageAndAction);

                    cloudLiveTracking.CheckChangesOnFolder();
                }
            }
            else
            {
                    if (cloudLiveTracking != null)
                    {
                        cloudLiveTracking = null;
                    }
            }
        }

        /// <summary>
        /// Callback from live tracking. It does nothing if the cloud was switched off meanwhile,
        /// and starts a download only when Yes was clicked and No was not.
        /// </summary>
        private void ShowNewCloudFileMessage()
        {
            if (!data.IsCloudActive)
            {
                return;
            }

            Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    MessageBoxGeneral swin = new MessageBoxGeneral(true,
                        "There is newer data available in the Cloud!",
                        "Do you want to load the data from the cloud?",
                        "Cloud");
                    // messagebox theme based on theme of the main form
                    swin.Owner = this;
                    bool? res = swin.ShowDialog();

                    // The dialog reports both buttons separately, so a closed dialog with neither
                    // clicked does not start a download.
                    if (swin.clickedYes && !swin.clickedNo)
                    {
                        CloudDownButton_Click(null, null);
                    }
                }));
        }

        /// <summary>
        /// Checks mysql_upgrade_info first, then dbversion.txt, in the configured data directory.
        /// An existing file with unrecognized text counts as 5.5, so Unknown is returned only when
        /// neither file exists. Each comparison calls CheckMySQLVersion again, so a file can be
        /// read up to four times.
        /// </summary>
        private MySQLVersion TryToGetMySQLVersionFromFiles()
        {
            string path = ParserConfiguration.GetMySQLDataDirFromConf() + "mysql_upgrade_info";
            if (FileManager.FileExists(path))
            {
                if (CheckMySQLVersion(path) == MySQLVersion.Version55)
                {
                    return MySQLVersion.Version55;
                }
                else if (CheckMySQLVersion(path) == MySQLVersion.VersionUnknown)
                {
                    return MySQLVersion.Version55;
                }
                else if (CheckMySQLVersion(path) == MySQLVersion.Version56)
                {
                    return MySQLVersion.Version56;
                }
                else if (CheckMySQLVersion(path) == MySQLVersion.Version57)
                {
                    return MySQLVersion.Version57;
                }
            }

            path = ParserConfiguration.GetMySQLDataDirFromConf() + "dbversion.txt";
            if (FileManager.FileExists(path))
            {
                if (CheckMySQLVersion(path) == MySQLVersion.Version55)
                {
                    return MySQLVersion.Version55;
                }
                else if (CheckMySQLVersion(path) == MySQLVersion.VersionUnknown)
                {
                    return MySQLVersion.Version55;
                }
                else if (CheckMySQLVersion(path) == MySQLVersion.Version56)
                {
                    return MySQLVersion.Version56;
                }
                else if (CheckMySQLVersion(path) == MySQLVersion.Version57)
                {
                    return MySQLVersion.Version57;
                }
            }

            return MySQLVersion.VersionUnknown;
        }

        /// <summary>
        /// Reads the file and maps its text through
        /// MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText; any result other than 5.5, 5.6 or 5.7
        /// becomes VersionUnknown.
        /// </summary>
        private MySQLVersion CheckMySQLVersion(string path)
        {
            dv.Add2Log("I", "Cheking version with: " + path);

            string defaultMYSQLVersionTxt = FileManager.LoadTextFromFile(path);


            dv.Add2Log("I", "Current MySQL version is: " + defaultMYSQLVersionTxt);

            if (MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(defaultMYSQLVersionTxt) ==
                MySQLVersion.Version55)
            {
                return MySQLVersion.Version55;
            }
            else if (MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(defaultMYSQLVersionTxt) ==
                     MySQLVersion.Version56)
            {
                return MySQLVersion.Version56;
            }
            else if (MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(defaultMYSQLVersionTxt) ==
                     MySQLVersion.Version57)
            {
                return MySQLVersion.Version57;
            }
            else return MySQLVersion.VersionUnknown;
        }

        private void testPHPsett_Click(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// Asks on the UI thread whether to restart with administrator rights. Yes closes this
        /// window and starts the executing assembly through the shell with verb runas, which shows
        /// the elevation prompt. Any failure, such as a declined prompt, is swallowed. No switches
        /// the cloud off.
        /// </summary>
        private void RestartMachineUnderCloudMessageAndAction()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    if (MessageBox.Show(
                            "Cloud needs administrator rights to authorize login. Would you like to restart now?",
                            "Cloud login",
                            MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        dv.Add2Log("I", "Restarting as administrator.");

                        string mampPath = Assembly.GetExecutingAssembly().Location.ToString();
                        dv.Add2Log("I", "Exe path: " + mampPath);

                        ProcessStartInfo psi = new ProcessStartInfo();
                        psi.UseShellExecute = true;
                        psi.WorkingDirectory = Environment.CurrentDirectory;
                        psi.FileName = Assembly.GetExecutingAssembly().Location.ToString();
                        // runas with UseShellExecute is what makes Windows request elevation for
                        // the new process.
                        psi.Verb = "runas";

                        try
                        {
                            // Close raises MainWindow_Closing before Process.Start runs, so
                            // servers may already be stopping when the elevated copy is launched.
                            this.Close();
                            Process.Start(psi);
                        }
                        catch
                        {

                        }
                    }
                    else
                    {

                        data.IsCloudActive = false;
                    }
                }));

           
        }
    }
}
