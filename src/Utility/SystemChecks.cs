using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using BRADEZO.Interfaces;
using BRADEZO.Model;
using Newtonsoft.Json;

namespace BRADEZO.Utility
{
    /// <summary>
    /// The current user's Modify rights on the bundle folders the servers write to (Windows only).
    /// </summary>
    public class FileSystemAccessRights
    {
        private static readonly string[] workingFolders = { "logs", "conf", "db\\mysql", "bin\\php\\sessions" };
        private const string htdocsFolder = "htdocs";

        private readonly string path;
        private readonly string ntAccount;

        public FileSystemAccessRights(string path, string ntAccount)
        {
            this.path = path;
            this.ntAccount = ntAccount;
        }

        /// <summary>False when the user lacks Modify rights on at least one folder, htdocs included.</summary>
        public bool CheckFileSystemRights()
        {
            return workingFolders.Concat(new[] { htdocsFolder }).All(HasRights);
        }

        /// <summary>
        /// Grants Modify (inherited by subfolders and files) on every folder that lacks it; htdocs
        /// only when includeHtdocs. Reports the first folder whose rights could not be set.
        /// </summary>
        public FileSystemAccessRightsData CheckAndSetACL(AppLog dv, bool includeHtdocs)
        {
            var result = new FileSystemAccessRightsData { IsSuccess = true };
            IEnumerable<string> folders = includeHtdocs ? workingFolders.Concat(new[] { htdocsFolder }) : workingFolders;

            foreach (string folder in folders.Where(f => !HasRights(f)))
            {
                string dir = path + folder;
                try
                {
                    var info = new DirectoryInfo(dir);
                    DirectorySecurity security = info.GetAccessControl();
                    security.AddAccessRule(new FileSystemAccessRule(ntAccount, FileSystemRights.Modify,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None, AccessControlType.Allow));
                    info.SetAccessControl(security);
                    dv.Add2Log("I", "Set access rights on folder: " + dir);
                }
                catch (Exception exc)
                {
                    dv.Add2Log("E", "Setting access rights on " + dir + " failed: " + exc.Message);
                    if (result.IsSuccess) result.name = dir;
                    result.IsSuccess = false;
                }
            }
            return result;
        }

        private bool HasRights(string folder)
        {
            try
            {
                FileSystemRights rights = ServiceHelper.GetAllRulesForDirAndUser(path + folder, ntAccount);
                return (rights & FileSystemRights.Modify) == FileSystemRights.Modify;
            }
            catch (ArgumentException)
            {
                return false; // the folder is missing
            }
            catch (IOException)
            {
                return false; // no rule names the user
            }
        }
    }

    /// <summary>
    /// Whether the Visual C++ runtimes the bundle's programs need are installed, found by their DLLs:
    /// 2008 (msvcr90) in the side-by-side store, 2010, 2012 and 2015 in the system folder.
    /// </summary>
    public class CheckVisualCppRuntimes
    {
        public bool IsSuccess { get; set; }
        public bool IsVC2008 { get; set; }
        public bool IsVC2010 { get; set; }
        public bool IsVC2012 { get; set; }
        public bool IsVC2015 { get; set; }
        public bool IsVistaOrNewer { get; set; }

        // basePath is taken for the caller's sake: the runtimes are looked for in Windows' folders.
        public CheckVisualCppRuntimes(string basePath, bool vistaOrNewer)
        {
            IsVistaOrNewer = vistaOrNewer;
        }

        public bool CheckIfAllRuntimesAreOk()
        {
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            return CheckIfAllRuntimesAreOk(Environment.SystemDirectory, Path.Combine(windows, "WinSxS"));
        }

        /// <summary>True when the check ran; IsSuccess is false when a needed runtime is missing.</summary>
        public bool CheckIfAllRuntimesAreOk(string systemFolder, string sideBySideFolder)
        {
            try
            {
                IsVC2008 = Directory.Exists(sideBySideFolder) &&
                    Directory.GetDirectories(sideBySideFolder, "*_microsoft.vc90.crt_*")
                        .Any(d => File.Exists(Path.Combine(d, "msvcr90.dll")));
                IsVC2010 = File.Exists(Path.Combine(systemFolder, "msvcr100.dll"));
                IsVC2012 = File.Exists(Path.Combine(systemFolder, "msvcr110.dll"));
                IsVC2015 = File.Exists(Path.Combine(systemFolder, "vcruntime140.dll"));
                IsSuccess = IsVC2008 && IsVC2010 && (!IsVistaOrNewer || (IsVC2012 && IsVC2015));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>The user's web link, as the start page reads it from bin\mamp\mamp.conf.json.</summary>
    public class WebStartHelper
    {
        /// <summary>
        /// An absolute http(s) link stays as it is; a path becomes an address on the local web server.
        /// Before the server is chosen (webServer null) the port comes from the web server setting.
        /// </summary>
        public string FixLinkToMampWebLink(string url, IWebServer webServer, MAMPSettings data)
        {
            url = url ?? string.Empty;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return url;

            int port = webServer != null ? webServer.GetPort()
                : data.WebServer == Constants.nginx_app ? data.nginxport : data.apacheport;
            return "http://localhost:" + port + "/" + url.TrimStart('/', '\\');
        }

        /// <summary>Writes the link into mamp.conf.json, keeping the file's other entries.</summary>
        public void DoMatching(string link)
        {
            string confPath = Settings.GetBaseMampPath() + "bin\\mamp\\mamp.conf.json";
            MAMPConfFile conf = JsonConvert.DeserializeObject<MAMPConfFile>(FileManager.LoadTextFromFile(confPath))
                ?? new MAMPConfFile();
            conf.myWebLink = link;
            File.WriteAllText(confPath, JsonConvert.SerializeObject(conf, Formatting.Indented));
        }
    }
}
