using System.Collections.Generic;
using System.IO;
using BRADEZO.Model;

namespace BRADEZO.Utility
{
    /// <summary>The lowest and highest PHP version the bundle ships, each with its caches.</summary>
    public class PHPEngine
    {
        public PHPVersionMAMP minphp;
        public PHPVersionMAMP maxphp;

        public PHPEngine(Parser parser)
        {
            minphp = Describe(parser.GetPhpMin());
            maxphp = Describe(parser.GetPhpMax());
        }

        /// <summary>The version's folder name: versionId 0 is the lowest version, 1 the highest.</summary>
        public string GetVersionName(int versionId, int cacheId) { return Version(versionId).name; }

        /// <summary>The name of the version's cache, as writeCacheToPHPIni takes it.</summary>
        public string GetCacheName(int versionId, int cacheId) { return Version(versionId).CacheUnit[cacheId].name; }

        private PHPVersionMAMP Version(int versionId) { return versionId == 0 ? minphp : maxphp; }

        // A version offers no cache, and each cache whose library its ext folder holds.
        private static PHPVersionMAMP Describe(string name)
        {
            string ext = Settings.GetBaseMampPath() + "bin\\php\\" + name + "\\ext\\";
            List<PHPCacheSingle> caches = new List<PHPCacheSingle>();
            foreach (Parser.phpCaches cache in System.Enum.GetValues(typeof(Parser.phpCaches)))
                if (cache == Parser.phpCaches.none || File.Exists(ext + Parser.CacheLibrary(cache)))
                    caches.Add(new PHPCacheSingle { name = cache.ToString() });
            return new PHPVersionMAMP { name = name, CacheUnit = caches };
        }
    }

    /// <summary>Writes the configuration of every PHP version the bundle ships.</summary>
    public class PHPSettings
    {
        /// <summary>Points the extension folder, error log and session folder of each version's php.ini into the bundle's folder.</summary>
        public void WriteAllConfigs()
        {
            string basePath = Settings.GetBaseMampPath();
            foreach (string version in Parser.GetShippedPHPVersions())
            {
                string ini = basePath + "conf\\" + version + "\\php.ini";
                if (!FileManager.FileExists(ini)) continue;

                Parser parser = new Parser(basePath + Constants.apacheconfpath, basePath + Constants.mysqlconfpath, ini);
                parser.WritePHPExtensionDirToConf(FileManager.ClearExcessBackSlashes(basePath + "bin\\php\\" + version + "\\ext\\"));
                parser.WritePHPErrorLogToConf(FileManager.ClearExcessBackSlashes(basePath + Constants.mainlogsPath + "php_error.log"));
                parser.WritePHPSessionSavePathToConf(basePath + "bin\\php\\sessions\\");
                parser.SaveChanges();
            }
        }
    }
}
