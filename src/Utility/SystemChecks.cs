using System;
using BRADEZO.Interfaces;
using BRADEZO.Model;

namespace BRADEZO.Utility
{
    public class FileSystemAccessRights
    {
        public FileSystemAccessRights(string path, string ntAccount) { throw new NotImplementedException(); }
        public bool CheckFileSystemRights() { throw new NotImplementedException(); }
        public FileSystemAccessRightsData CheckAndSetACL(AppLog dv, bool includeHtdocs) { throw new NotImplementedException(); }
    }

    public class CheckVisualCppRuntimes
    {
        public bool IsSuccess { get; set; }
        public bool IsVC2008 { get; set; }
        public bool IsVC2010 { get; set; }
        public bool IsVC2012 { get; set; }
        public bool IsVC2015 { get; set; }
        public bool IsVistaOrNewer { get; set; }

        public CheckVisualCppRuntimes(string basePath, bool vistaOrNewer) { throw new NotImplementedException(); }
        public bool CheckIfAllRuntimesAreOk() { throw new NotImplementedException(); }
    }

    public class WebStartHelper
    {
        public string FixLinkToMampWebLink(string url, IWebServer webServer, MAMPSettings data) { throw new NotImplementedException(); }
        public void DoMatching(string link) { throw new NotImplementedException(); }
    }
}
