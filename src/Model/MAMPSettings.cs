/*
 * Holds the application's server, PHP, MySQL and cloud-backup settings as a bindable model that
 * raises PropertyChanged when properties are assigned. OnPropertyChanged also records whether a
 * change touched basic settings or the wider model. A few setters do more: IsCloudActive and
 * CloudFileRev persist values with Settings.SaveAppSetting, and IsCloudActive then calls the
 * optional cloud-settings callback. MyWebLink saves itself and passes the link to the optional
 * web-link callback. The two callbacks come only from the two-argument constructor, which runs the
 * parameterless one first. Equals compares a fixed set of 18 settings and ignores status values
 * such as IsRunning.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Dropbox.Api.Files;
using System;
using System.Threading.Tasks;
using System.Collections.Specialized;
using BRADEZO.Utility;

namespace BRADEZO.Model
{
    public class MAMPSettings : INotifyPropertyChanged, IEquatable<MAMPSettings>
    {
        /// <summary>
        /// Optional callback that SaveWebApps calls with the new MyWebLink value; it is null after
        /// the parameterless constructor, and the call is then skipped.
        /// </summary>
        private NetworkHelper.HandleRequestWithStringParam handleForWebLink;
        /// <summary>
        /// Optional callback that CheckCloudChanges calls after IsCloudActive actually changes; the
        /// call is skipped when it is null.
        /// </summary>
        private NetworkHelper.HandleRequest handleForCloudSettings;

        private int _PHPCacheID;
        private int _PHPVersionID;
        private int _apacheport;
        private int _mysqlport;
        private int _nginxport;
        private string _DocumentRoot;
        private bool _SystemStartApacheMySQL;
        private bool _StartWhenMAMPStart;
        private bool _StopWhenMAMPStop;
        private bool _OpenStartPageOnMAMPStart;
        private bool _CheckForMAMPPro;
        private bool _IsMenuVisibile;
        private bool _IsMySQLActiveProcess;
        private string _StartPageForMAMP;
        private string _StopMysqlCommand;
        private string _CheckMysqlCommand;
        private string _RepairMysqlCommand;
        private string _UpgradeMysqlCommand;
        private string _PHPMin;
        private string _PHPMax;
        private string _appversion;
        private bool _IsRunning;
        private string _WebServer;
        private bool _UpdateAccessRights;
        private string _TransferMessages;
        private int _MySQLOldDBVersion;
        private int _MySQLDBVersion;
        private string _MySQLDbVersionAsText;
        private string _MySQLDbPath;
        private BannerData _bannerData;
        private byte[] _bannerByteArrayImage;
        private bool _IsCloudActive;
        private bool _IsCloudBought;
        private bool _IsCloudExpired;
        private string _CloudDatabase;
        private int _CloudDaysLeft;
        private bool _IsCloudUsed;
        private bool _IsCloudEncrypted;
        private string _CloudEncryptionKey;
        private bool _IsCloudKeyOnDesktop;
        private string _CloudFileRev;
        private bool _IsInternetConnected;
        private bool _IsUploading;
        /// <summary>
        /// Public backing field; assigning it directly bypasses the Databases setter, so no
        /// PropertyChanged is raised and ModelChanged is not set.
        /// </summary>
        public ObservableCollection<string> _Databases;
        private string _MyWebLink;
        private double _PopUpHorizontalOffset;
        private bool _IsFinishedInitialization;
        /// <summary>
        /// Public backing field for CloudFiles; direct writes raise no notification, and a
        /// collection placed here is not hooked to CloudFiles_CollectionChanged.
        /// </summary>
        public ObservableCollection<Metadata> _CloudFiles;
        /// <summary>
        /// OnPropertyChanged sets this to true for most property names, and this class never clears
        /// it after construction.
        /// </summary>
        public bool ModelChanged { get; set; }
        /// <summary>
        /// OnPropertyChanged sets this to true only for the start/stop options, the start-page
        /// option, the MAMP Pro check and the cloud settings; like ModelChanged, it is cleared only
        /// by the constructor.
        /// </summary>
        public bool BasicSettingsChanged { get; set; }

        /// <summary>
        /// Both flags start false. Reading CloudFiles here creates the collection through its lazy
        /// getter, which raises no notification, and then subscribes so that any change to the
        /// collection's items raises CloudFiles.
        /// </summary>
        public MAMPSettings()
        {
            ModelChanged = false;
            BasicSettingsChanged = false;
            CloudFiles.CollectionChanged += CloudFiles_CollectionChanged;
        }

        /// <summary>
        /// Turns any add, remove, replace, move or reset in the collection into a CloudFiles
        /// property change, which also sets ModelChanged because that name is not excluded in
        /// OnPropertyChanged.
        /// </summary>
        void CloudFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("CloudFiles");
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the collection subscription and flag
        /// reset happen while both callbacks are still null.
        /// </summary>
        public MAMPSettings(NetworkHelper.HandleRequestWithStringParam handleForWebLink, NetworkHelper.HandleRequest handleForCloudSettings) : this()
        {
            this.handleForWebLink = handleForWebLink;
            this.handleForCloudSettings = handleForCloudSettings;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Plain auto-properties such as this one raise no PropertyChanged and never touch
        /// ModelChanged.
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// Like most setters here, it notifies on every assignment, even when the value is
        /// unchanged, so reassigning the same number still sets ModelChanged.
        /// </summary>
        public int PHPCacheID
        {
            get { return _PHPCacheID; }
            set
            {
                _PHPCacheID = value;
                OnPropertyChanged("PHPCacheID");
            }
        }
        public int PHPVersionID
        {
            get { return _PHPVersionID; }
            set
            {
                _PHPVersionID = value;
                OnPropertyChanged("PHPVersionID");
            }
        }
        public string serveradmin { get; set; }
        public string servername { get; set; }
        public int apacheport
        {
            get { return _apacheport; }
            set { _apacheport = value; OnPropertyChanged("apacheport"); }
        }
        public int mysqlport
        {
            get { return _mysqlport; }
            set { _mysqlport = value; OnPropertyChanged("mysqlport"); }
        }
        public int nginxport
        {
            get { return _nginxport; }
            set { _nginxport = value; OnPropertyChanged("nginxport"); }
        }
        public string DocumentRoot
        {
            get { return _DocumentRoot; }
            set { _DocumentRoot = value; OnPropertyChanged("DocumentRoot"); }
        }
        public bool SystemStartApacheMySQL
        {
            get { return _SystemStartApacheMySQL; }
            set { _SystemStartApacheMySQL = value; OnPropertyChanged("SystemStartApacheMySQL"); }
        }
        public bool StartWhenMAMPStart
        {
            get { return _StartWhenMAMPStart; }
            set { _StartWhenMAMPStart = value; OnPropertyChanged("StartWhenMAMPStart"); }
        }
        public bool StopWhenMAMPStop
        {
            get { return _StopWhenMAMPStop; }
            set { _StopWhenMAMPStop = value; OnPropertyChanged("StopWhenMAMPStop"); }
        }
        public bool OpenStartPageOnMAMPStart
        {
            get { return _OpenStartPageOnMAMPStart; }
            set { _OpenStartPageOnMAMPStart = value; OnPropertyChanged("OpenStartPageOnMAMPStart"); }
        }
        public bool CheckForMAMPPro
        {
            get { return _CheckForMAMPPro; }
            set { _CheckForMAMPPro = value; OnPropertyChanged("CheckForMAMPPro"); }
        }
        public bool IsMenuVisibile
        {
            get { return _IsMenuVisibile; }
            set { _IsMenuVisibile = value; OnPropertyChanged("IsMenuVisibile"); }
        }
        public bool IsMySQLActiveProcess
        {
            get { return _IsMySQLActiveProcess; }
            set { _IsMySQLActiveProcess = value; OnPropertyChanged("IsMySQLActiveProcess"); }
        }
        public string logfilesdir { get; set; }
        public string mysqlerrorloglocation { get; set; }
        public string StartPageForMAMP
        {
            get { return _StartPageForMAMP; }
            set { _StartPageForMAMP = value; OnPropertyChanged("StartPageForMAMP"); }
        }
        public string StopMysqlCommand
        {
            get { return _StopMysqlCommand; }
            set { _StopMysqlCommand = value; OnPropertyChanged("StopMysqlCommand"); }
        }
        public string CheckMysqlCommand
        {
            get { return _CheckMysqlCommand; }
            set { _CheckMysqlCommand = value; OnPropertyChanged("CheckMysqlCommand"); }
        }
        public string RepairMysqlCommand
        {
            get { return _RepairMysqlCommand; }
            set { _RepairMysqlCommand = value; OnPropertyChanged("RepairMysqlCommand"); }
        }
        public string UpgradeMysqlCommand
        {
            get { return _UpgradeMysqlCommand; }
            set { _UpgradeMysqlCommand = value; OnPropertyChanged("UpgradeMysqlCommand"); }
        }
        public string PHPMin
        {
            get { return _PHPMin; }
            set { _PHPMin = value; OnPropertyChanged("PHPMin"); }
        }
        public string PHPMax
        {
            get { return _PHPMax; }
            set { _PHPMax = value; OnPropertyChanged("PHPMax"); }
        }
        public string appversion
        {
            get { return _appversion; }
            set { _appversion = value; OnPropertyChanged("appversion"); }
        }
        public bool IsRunning
        {
            get { return _IsRunning; }
            set { _IsRunning = value; OnPropertyChanged("IsRunning"); }
        }

        public string WebServer
        {
            get { return _WebServer; }
            set { _WebServer = value; OnPropertyChanged("WebServer"); }
        }

        public bool UpdateAccessRights
        {
            get { return _UpdateAccessRights; }
            set { _UpdateAccessRights = value; OnPropertyChanged("UpdateAccessRights"); }
        }

        public string TransferMessages
        {
            get { return _TransferMessages; }
            set { _TransferMessages = value; OnPropertyChanged("TransferMessages"); }
        }

        public int MySQLOldDBVersion
        {
            get { return _MySQLOldDBVersion; }
            set { _MySQLOldDBVersion = value; OnPropertyChanged("MySQLOldDBVersion"); }
        }

        public int MySQLDBVersion
        {
            get { return _MySQLDBVersion; }
            set { _MySQLDBVersion = value; OnPropertyChanged("MySQLDBVersion"); }
        }
        public string MySQLDbVersionAsText
        {
            get { return _MySQLDbVersionAsText; }
            set { _MySQLDbVersionAsText = value; OnPropertyChanged("MySQLDbVersionAsText"); }
        }
        public string MySQLDbPath
        {
            get { return _MySQLDbPath; }
            set { _MySQLDbPath = value; OnPropertyChanged("MySQLDbPath"); }
        }
        public BannerData bannerData
        {
            get { return _bannerData; }
            set { _bannerData = value; OnPropertyChanged("bannerData"); }
        }

        public byte[] bannerByteArrayImage
        {
            get { return _bannerByteArrayImage; }
            set { _bannerByteArrayImage = value; OnPropertyChanged("bannerByteArrayImage"); }
        }

        /// <summary>
        /// Only a real change acts: it raises IsCloudActive, which sets BasicSettingsChanged,
        /// writes IsCloudActive and CloudFileRev to app settings, and then calls the cloud-settings
        /// callback. Assigning the current value does nothing.
        /// </summary>
        public bool IsCloudActive
        {
            get { return _IsCloudActive; }
            set
            {
                if (_IsCloudActive != value)
                {
                    _IsCloudActive = value;
                    OnPropertyChanged("IsCloudActive");
                    // Writes both cloud keys, not just this one, so CloudFileRev is saved again
                    // with its current value.
                    SaveLocalProperties();
                    CheckCloudChanges();

                    var task = Task.Factory.StartNew(() =>
                    {
                    });

                    var task_with_exception_handling = task.ContinueWith(cont =>
                    {
                        if (cont.Exception != null)
                        {
                            IsCloudActive = false;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Invokes the cloud-settings callback if one was supplied; after the parameterless
        /// constructor this does nothing.
        /// </summary>
        private void CheckCloudChanges()
		{
			if(handleForCloudSettings != null) handleForCloudSettings();
		}

        public bool IsCloudBought
        {
            get { return _IsCloudBought; }
            set
            {
                _IsCloudBought = value;
                OnPropertyChanged("IsCloudBought");
            }
        }

        public bool IsCloudExpired
        {
            get { return _IsCloudExpired; }
            set
            {
                _IsCloudExpired = value;
                OnPropertyChanged("IsCloudExpired");
            }
        }

        public string CloudDatabase
        {
            get { return _CloudDatabase; }
            set
            {
                _CloudDatabase = value;
                OnPropertyChanged("CloudDatabase");
            }
        }

        public int CloudDaysLeft
        {
            get { return _CloudDaysLeft; }
            set
            {
                _CloudDaysLeft = value;
                OnPropertyChanged("CloudDaysLeft");
            }
        }

        public bool IsCloudUsed
        {
            get { return _IsCloudUsed; }
            set
            {
                _IsCloudUsed = value;
                OnPropertyChanged("IsCloudUsed");
            }
        }
        public bool IsCloudEncrypted
        {
            get { return _IsCloudEncrypted; }
            set
            {
                _IsCloudEncrypted = value;
                OnPropertyChanged("IsCloudEncrypted");
            }
        }

        public string CloudEncryptionKey
        {
            get { return _CloudEncryptionKey; }
            set
            {
                _CloudEncryptionKey = value;
                OnPropertyChanged("CloudEncryptionKey");
            }
        }

        public bool IsCloudKeyOnDesktop
        {
            get { return _IsCloudKeyOnDesktop; }
            set
            {
                _IsCloudKeyOnDesktop = value;
                OnPropertyChanged("IsCloudKeyOnDesktop");
            }
        }

        /// <summary>
        /// Every assignment, even of the same revision, raises CloudFileRev (which sets
        /// ModelChanged) and rewrites both IsCloudActive and CloudFileRev to app settings.
        /// </summary>
        public string CloudFileRev
        {
            get { return _CloudFileRev; }
            set
            {
                _CloudFileRev = value;
                OnPropertyChanged("CloudFileRev");
                SaveLocalProperties();
            }
        }

        /// <summary>
        /// Guarded by an equality check, and its name is excluded in OnPropertyChanged, so
        /// connectivity updates never set either change flag.
        /// </summary>
        public bool IsInternetConnected
        {
            get { return _IsInternetConnected; }
            set
            {
                if (_IsInternetConnected != value)
                {
                    _IsInternetConnected = value;
                    OnPropertyChanged("IsInternetConnected");
                }
            }
        }

        /// <summary>
        /// Notifies only on a real change; unlike IsInternetConnected, its name is not excluded, so
        /// each toggle sets ModelChanged.
        /// </summary>
        public bool IsUploading
        {
            get { return _IsUploading; }
            set
            {
                if (_IsUploading != value)
                {
                    _IsUploading = value;
                    OnPropertyChanged("IsUploading");
                }
            }
        }

        /// <summary>
        /// Lazily creates an empty collection, so the getter never returns null, even after null is
        /// assigned through the setter.
        /// </summary>
        public ObservableCollection<string> Databases
        {
            get
            {
                if (_Databases == null)
                    _Databases = new ObservableCollection<string>();

                return _Databases;
            }
            set
            {
                _Databases = value;
                OnPropertyChanged("Databases");
            }
        }

        /// <summary>
        /// Each assignment raises MyWebLink, which sets ModelChanged, saves the value under the
        /// MyWebLink app setting and forwards it to the web-link callback when one exists.
        /// </summary>
        public string MyWebLink
        {
            get { return _MyWebLink; }
            set
            {
                _MyWebLink = value;
                OnPropertyChanged("MyWebLink");
                SaveWebApps(_MyWebLink);
            }
        }

        public double PopUpHorizontalOffset
        {
            get { return _PopUpHorizontalOffset; }
            set
            {
                _PopUpHorizontalOffset = value;
                OnPropertyChanged("PopUpHorizontalOffset");
            }
        }

        /// <summary>
        /// Changes only when the value differs; because the name is not excluded, finishing
        /// initialization also sets ModelChanged.
        /// </summary>
        public bool IsFinishedInitialization
        {
            get { return _IsFinishedInitialization; }
            set
            {
                if (_IsFinishedInitialization != value)
                {
                    _IsFinishedInitialization = value;
                    OnPropertyChanged("IsFinishedInitialization");
                }
            }
        }

        /// <summary>
        /// Auto-property with no default value, so it is null until assigned; replacing it raises
        /// no notification.
        /// </summary>
        public ObservableCollection<PHPVersionMAMP> PHPData { get; set; }

        /// <summary>
        /// Never returns null. A collection assigned here raises CloudFiles once, but only the
        /// constructor's collection has its item changes forwarded as CloudFiles notifications.
        /// </summary>
        public ObservableCollection<Metadata> CloudFiles
        {
            get
            {
                if (_CloudFiles == null)
                    _CloudFiles = new ObservableCollection<Metadata>();

                return _CloudFiles;
            }
            set
            {
                _CloudFiles = value;
                OnPropertyChanged("CloudFiles");
            }
        }

        /// <summary>
        /// Classifies the change before notifying: the nine names in the first test set
        /// BasicSettingsChanged only, the six status names in the second test set nothing, and
        /// every other name sets ModelChanged. For example, apacheport set to 8080 sets
        /// ModelChanged, CloudEncryptionKey sets BasicSettingsChanged, and IsRunning sets neither.
        /// Flags are only ever raised here, never lowered.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (name == "StartWhenMAMPStart" || name == "StopWhenMAMPStop" || name == "OpenStartPageOnMAMPStart" ||
                name == "CheckForMAMPPro" || name == "IsCloudActive" || name == "CloudDatabase" || name == "IsCloudEncrypted" ||
                name == "CloudEncryptionKey" || name == "IsCloudKeyOnDesktop")
                BasicSettingsChanged = true;
            else if (name != "IsRunning" && name != "IsCloudBought" && name != "IsCloudExpired" &&
                name != "CloudDaysLeft" && name != "IsCloudUsed" && name != "IsInternetConnected")
                ModelChanged = true;

            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Compares 18 settings: the three ports, the start/stop and start-page options, the MAMP
        /// Pro check, the PHP version and cache IDs, the document root, the web server, the cloud
        /// options and MyWebLink. It ignores id, status flags, MySQL commands and collections.
        /// Strings compare by value, so two null document roots count as equal.
        /// </summary>
        public bool Equals(MAMPSettings modeldata)
        {
            if (apacheport == modeldata.apacheport && nginxport == modeldata.nginxport && mysqlport == modeldata.mysqlport && StartWhenMAMPStart == modeldata.StartWhenMAMPStart &&
                StopWhenMAMPStop == modeldata.StopWhenMAMPStop && CheckForMAMPPro == modeldata.CheckForMAMPPro &&
                OpenStartPageOnMAMPStart == modeldata.OpenStartPageOnMAMPStart && StartPageForMAMP == modeldata.StartPageForMAMP &&
                PHPVersionID == modeldata.PHPVersionID && PHPCacheID == modeldata.PHPCacheID && DocumentRoot == modeldata.DocumentRoot &&
                WebServer == modeldata.WebServer && IsCloudActive == modeldata.IsCloudActive && CloudDatabase == modeldata.CloudDatabase &&
                IsCloudEncrypted==modeldata.IsCloudEncrypted && CloudEncryptionKey==modeldata.CloudEncryptionKey &&
                IsCloudKeyOnDesktop==modeldata.IsCloudKeyOnDesktop && MyWebLink==modeldata.MyWebLink
                )
                return true;
            else
                return false;
        }

        /// <summary>
        /// Stores the bool as "True" or "False" via Convert.ToString; both the IsCloudActive and
        /// CloudFileRev setters call this.
        /// </summary>
        void SaveLocalProperties()
        {
            Settings.SaveAppSetting("IsCloudActive", Convert.ToString(IsCloudActive));
            Settings.SaveAppSetting("CloudFileRev", Convert.ToString(CloudFileRev));
        }

        /// <summary>
        /// Saves the MyWebLink property, which equals url when called from the setter, and then
        /// hands url to the callback if one is present.
        /// </summary>
        void SaveWebApps(string url)
		{
			Settings.SaveAppSetting("MyWebLink", MyWebLink);
			if(handleForWebLink != null)
			{
				handleForWebLink(url);
			}
		}
    }
}
