using BRADEZO.Interfaces;

namespace BRADEZO.Utility
{
    /// <summary>
    /// A web server of the bundle: its name, its port from the configuration, whether its process
    /// runs, and the program and arguments ProccessStartManager starts it with.
    /// </summary>
    public abstract class BundleWebServer : IWebServer
    {
        protected readonly Parser parser;

        protected BundleWebServer(Parser parser)
        {
            this.parser = parser;
        }

        /// <summary>The process name, without ".exe".</summary>
        public abstract string ProcessName { get; }

        /// <summary>The program, relative to the bundle folder.</summary>
        public abstract string Program { get; }

        /// <summary>The arguments that hand the program its configuration file.</summary>
        public abstract string Arguments { get; }

        public abstract string GetName();
        public abstract int GetPort();

        public bool IsRunning()
        {
            return ProccessHelper.IsProcessRunning(ProcessName, -1);
        }

        protected static string ConfPath(string relativePath)
        {
            return "\"" + Settings.GetBaseMampPath() + relativePath + "\"";
        }
    }

    public class ApacheWebServer : BundleWebServer
    {
        public ApacheWebServer(Parser parser) : base(parser)
        {
        }

        public override string ProcessName => Constants.PROC_APACHE;
        public override string Program => Constants.apacheexepath;
        public override string Arguments => "-f " + ConfPath(Constants.apacheconfpath);

        public override string GetName()
        {
            return Constants.apache_app;
        }

        public override int GetPort()
        {
            return int.Parse(parser.getApachePortFromConf());
        }
    }

    public class NginxWebServer : BundleWebServer
    {
        public NginxWebServer(Parser parser) : base(parser)
        {
        }

        public override string ProcessName => Constants.PROC_NGINX;
        public override string Program => Constants.nginxexepath;
        public override string Arguments => "-c " + ConfPath(Constants.nginxconfpath);

        public override string GetName()
        {
            return Constants.nginx_app;
        }

        public override int GetPort()
        {
            return parser.getNginxListenPort();
        }
    }
}
