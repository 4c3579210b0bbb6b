using System;
using System.Threading.Tasks;
using System.Windows;
using BRADEZO.Model;
using Dropbox.Api.Files;

namespace BRADEZO.Utility
{
    /// <summary>Backs the document root and a database up to the cloud drive and back.</summary>
    public class CloudOperations
    {
        public delegate void HandleVisibility(Visibility state);
        public delegate void HandleInt(int value);

        public CloudOperations(AppLog dv, MAMPSettings data, HandleVisibility layer, NetworkHelper.HandleRequestWithStringParam message,
            HandleInt progressInit, HandleInt progressChange, NetworkHelper.HandleRequest newCloudFile, NetworkHelper.HandleRequest restartAsAdmin) { throw new NotImplementedException(); }

        public string PackFolder(int mysqlPort, string user, string database) { throw new NotImplementedException(); }
        public void LogAndSave(string cloudName, string localPath, NetworkHelper.HandleRequest afterUpload, bool encrypted) { throw new NotImplementedException(); }
        public Task<Metadata> DoesFileExists(string cloudPath) { throw new NotImplementedException(); }
        public Task<bool> LogAndDownload(int mysqlPort, string user) { throw new NotImplementedException(); }
        public void LogAndDelete(string cloudName) { throw new NotImplementedException(); }
        public void CancelPendingOperation(bool cancel) { throw new NotImplementedException(); }
        public void CheckChangesOnFolder() { throw new NotImplementedException(); }
    }

    public class FileDownloader
    {
        public string DownloadAsStringNonThread(string url) { throw new NotImplementedException(); }
        public byte[] DoDownloadSynchronous(string url) { throw new NotImplementedException(); }
    }
}
