/*
 * Plain data types and enums shared by the panel: server kinds with their display names, port
 * pairs, MySQL versions and tool commands, and the JSON shapes of the start page's configuration
 * file, the banner and PHP cache lists. Only GetName holds logic.
 */
using System.Collections.Generic;
using BRADEZO.Utility;

namespace BRADEZO.Model
{
    public enum AppType
    {
        Apache,
        MySQL,
        Nginx
    }

    /// <summary>
    /// Pairs a server kind with two port numbers, port and portNew.
    /// </summary>
    public class PortsUsed
    {
        public int port { get; set; }
        public int portNew { get; set; }
        public AppType typeApp { get; set; }
    }

    public static class GetNameBasedOnAppType
    {
        public static string GetName(AppType type)
        {
            // Apache and MySQL map to their own names; every other value falls to the default
            // branch.
            switch (type)
            {
                case AppType.Apache: return Constants.apache_app;
                case AppType.MySQL: return Constants.APP_MYSQL;
                // Nginx and any enum member added later both get the Nginx name here, since there
                // is no separate Nginx case.
                default: return Constants.nginx_app;
            }
        }
    }

    public class FileSystemAccessRightsData
    {
        public bool IsSuccess { get; set; }
        public string name { get; set; }
    }

    public enum MySQLVersion
    {
        Version55,
        Version56,
        Version57,
        VersionUnknown
    }

    public enum MySQLToolsCommandEnum
    {
        verify,
        repair,
        update
    }

    public class PHPVersion
    {
    }

    public class PHPCacheVersions
    {
    }

    public class AppSettings
    {
    }

    public class AppPredefinedDefault
    {
    }

    /// <summary>bin\mamp\mamp.conf.json, read by the start page.</summary>
    public class MAMPConfFile
    {
        public string myWebLink { get; set; }

        /// <summary>The file's other entries, written back unchanged.</summary>
        [Newtonsoft.Json.JsonExtensionData]
        public IDictionary<string, Newtonsoft.Json.Linq.JToken> Others { get; set; }
    }

    /// <summary>The banner metadata: one entry per language.</summary>
    public class BannerData
    {
        /// <summary>
        /// Json.NET binds these properties by name, so the banner file's language keys must be de
        /// and en.
        /// </summary>
        public BannerLanguage de { get; set; }
        public BannerLanguage en { get; set; }
    }

    public class BannerLanguage
    {
        public BannerEntry current { get; set; }
    }

    public class BannerEntry
    {
        public string imageUrl { get; set; }
        public string actionTop { get; set; }
        public string actionLower { get; set; }
    }

    public class PHPVersionMAMP
    {
        public string name { get; set; }
        /// <summary>
        /// Left null when the JSON has no such entry, so readers must allow for null.
        /// </summary>
        public List<PHPCacheSingle> CacheUnit { get; set; }
    }

    public class PHPCacheSingle
    {
        public string name { get; set; }
    }
}
