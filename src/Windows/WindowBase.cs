using System;
using System.Diagnostics;
using System.Threading;
using BRADEZO.Interfaces;
using BRADEZO.Model;
using BRADEZO.Utility;
using MahApps.Metro.Controls;

namespace BRADEZO.Windows
{
    /// <summary>
    /// What every window of the control panel shares: the log, the settings it shows, the
    /// configuration parser and the callbacks the server checks hand on.
    /// </summary>
    public class WindowBase : MetroWindow
    {
        public AppLog dv = new AppLog();

        public MAMPSettings data;
        public Parser ParserConfiguration;

        public NetworkHelper.HandleRequest portCheckOKHandler;
        public NetworkHelper.HandleError portCheckFailedHandler;
        public NetworkHelper.HandleRequest startFailed;
        public NetworkHelper.HandleRequest finishedrequest;
        public Action<MAMPSettings> handleMAMPSettings;

        public Thread threadApacheStart;
        public Thread threadMYSQLStart;

        public WindowBase()
        {
        }

        /// <summary>The Apache or Nginx server named by the "WebServer" setting, null when unknown.</summary>
        public IWebServer ChooseWebServer(string webServerSetting, Parser parser)
        {
            if (webServerSetting == Constants.apache_app)
                return new ApacheWebServer(parser);
            if (webServerSetting == Constants.nginx_app)
                return new NginxWebServer(parser);
            return null;
        }

        public void OpenDocumentOnSystem(string document)
        {
            try
            {
                OpenDocumentOnSystemWithException(document);
            }
            catch (Exception exc)
            {
                dv.Add2Log("E", "Could not open: " + document + " " + exc.Message);
            }
        }

        public void OpenDocumentOnSystemWithException(string document)
        {
            Process.Start(new ProcessStartInfo(document) { UseShellExecute = true });
        }

        public void OpenNotepad(string path)
        {
            try
            {
                Process.Start("notepad.exe", "\"" + path + "\"");
            }
            catch (Exception exc)
            {
                dv.Add2Log("E", "Could not open: " + path + " " + exc.Message);
            }
        }

        public string GetFileNameForCloudFile()
        {
            return CloudOperations.CloudName(data);
        }
    }
}
