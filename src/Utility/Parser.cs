using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BRADEZO.Utility
{
    /// <summary>
    /// Reads and writes the bundle's configuration files: httpd.conf, my.ini, nginx.conf, php.ini
    /// and phpMyAdmin's config.inc.php. Writes are kept until SaveChanges(); reads see the files
    /// as they are, with the writes still pending. Paths are written with forward slashes, which
    /// Apache, MySQL and PHP all take, and read back with the system's separator.
    /// </summary>
    public class Parser
    {
        public enum phpCaches
        {
            none,
            opcache,
            apcu
        }

        // A configuration file in memory: its lines, its line ending and its text as last read.
        private class ConfFile
        {
            public string Text;
            public string NewLine;
            public List<string> Lines;
        }

        private readonly string httpdConf;
        private readonly string myIni;
        private readonly string phpIni;
        private readonly string basePath = Settings.GetBaseMampPath();
        private readonly Dictionary<string, ConfFile> pending = new Dictionary<string, ConfFile>();

        // The PHP module line of httpd.conf: the PHP version is the folder under bin/php/.
        private static readonly Regex phpModule = new Regex(@"^\s*LoadModule\s+\S+\s+""?[^""]*bin/php/([^/""]+)/", RegexOptions.IgnoreCase);
        private static readonly Regex phpLibrary = new Regex(@"^\s*LoadFile\s+""?[^""]*bin/php/", RegexOptions.IgnoreCase);
        private static readonly Regex cacheLine = new Regex(@"^\s*(zend_)?extension\s*=\s*""?(php_)?(opcache|apcu)\b", RegexOptions.IgnoreCase);

        public Parser(string httpdConf, string myIni) : this(httpdConf, myIni, null) { }

        public Parser(string httpdConf, string myIni, string phpIni)
        {
            this.httpdConf = httpdConf;
            this.myIni = myIni;
            this.phpIni = phpIni;
        }

        // Without a php.ini given, the one of the PHP version httpd.conf names (pending writes included).
        private string PhpIni => phpIni ?? basePath + "conf\\" + GetPHPversion() + "\\php.ini";
        private string NginxConf => basePath + Constants.nginxconfpath;
        private string PhpMyAdminConf => basePath + "bin\\phpMyAdmin\\config.inc.php";

        public string getDocumentRootFromConf() { return GetPath(httpdConf, "DocumentRoot"); }
        public string getApachePortFromConf() { return Get(httpdConf, "Listen"); }
        public string GetServerRootFromConf() { return GetPath(httpdConf, "ServerRoot"); }
        public string GetPHPIniDirFromConf() { return GetPath(httpdConf, "PHPIniDir"); }
        public string GetCustomLogFromConf() { return GetPath(httpdConf, "CustomLog"); }
        public string GetScriptAliasFromConf() { return GetPath(httpdConf, "ScriptAlias /cgi-bin/"); }
        public string GetMySQLPortFromConf() { return Get(myIni, "port"); }

        public string GetPHPversion()
        {
            return Load(httpdConf).Lines.Select(l => phpModule.Match(l)).Where(m => m.Success)
                .Select(m => m.Groups[1].Value).FirstOrDefault();
        }

        public string GetMySQLDataDirFromConf()
        {
            string dir = GetPath(myIni, "datadir");
            return dir == null || dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
        }

        public int getNginxListenPort() { return int.Parse(Get(NginxConf, "listen")); }
        public void writeNginxPortToConf(int port) { Set(NginxConf, "listen", port.ToString()); }

        public string GetPhpMin() { return GetShippedPHPVersions().FirstOrDefault(); }
        public string GetPhpMax() { return GetShippedPHPVersions().LastOrDefault(); }

        public bool DoesPHPVersionSetInConfigExists()
        {
            string version = GetPHPversion();
            return version != null && Directory.Exists(basePath + "bin\\php\\" + version);
        }

        /// <summary>
        /// Gives every shipped PHP version without conf\&lt;version&gt;\php.ini one: a copy of the php.ini
        /// the version ships (php.ini, else php.ini-development or php.ini-production), else an
        /// empty [PHP] section. True when one was missing.
        /// </summary>
        public bool ConfirmPHPDirectoriesAndConfigurationsExist()
        {
            bool missing = false;
            foreach (string version in GetShippedPHPVersions())
            {
                string ini = basePath + "conf\\" + version + "\\php.ini";
                if (File.Exists(ini)) continue;

                missing = true;
                Directory.CreateDirectory(basePath + "conf\\" + version);
                string shipped = new[] { "php.ini", "php.ini-development", "php.ini-production" }
                    .Select(n => basePath + "bin\\php\\" + version + "\\" + n).FirstOrDefault(File.Exists);
                if (shipped != null)
                    File.Copy(shipped, ini);
                else
                    File.WriteAllText(ini, "[PHP]\r\n");
            }
            return missing;
        }

        public phpCaches GetCacheversion()
        {
            Match m = Load(PhpIni).Lines.Select(l => cacheLine.Match(l)).FirstOrDefault(x => x.Success);
            return m == null ? phpCaches.none : (phpCaches)Enum.Parse(typeof(phpCaches), m.Groups[3].Value, true);
        }

        public string GetCacheName() { return GetCacheversion().ToString(); }

        public void writeDocumentRootToConf(string path) { SetPath(httpdConf, "DocumentRoot", path); }
        public void writeApachePortToConf(int port) { Set(httpdConf, "Listen", port.ToString()); }

        public void WriteServerRootToConf(string path)
        {
            SetPath(httpdConf, "ServerRoot", path);
            SetPath(httpdConf, "ScriptAlias /cgi-bin/", path + "\\cgi-bin\\");
        }

        public void writePHPVersion(string version)
        {
            // PHP 5 and 7 name their Apache module php5_module / php7_module, PHP 8 php_module.
            int major = Version.Parse(version.Substring(3)).Major;
            string line = "LoadModule " + (major >= 8 ? "php" : "php" + major) + "_module " +
                          Quote(basePath + "bin\\php\\" + version + "\\php" + major + "apache2_4.dll");
            ConfFile conf = Edit(httpdConf);
            int i = conf.Lines.FindIndex(l => phpModule.IsMatch(l));
            if (i < 0) Append(conf, line);
            else conf.Lines[i] = line;
        }

        public void writePHPIniDir(string version) { SetPath(httpdConf, "PHPIniDir", basePath + "conf\\" + version); }

        /// <summary>One LoadFile line for every library the version ships beside php itself, before its module line.</summary>
        public void writeAdditionalLibrariesToPHP(string version)
        {
            ConfFile conf = Edit(httpdConf);
            conf.Lines.RemoveAll(l => phpLibrary.IsMatch(l));
            string dir = basePath + "bin\\php\\" + version;
            if (!Directory.Exists(dir)) return;

            List<string> libraries = new DirectoryInfo(dir).GetFiles("*.dll").Select(f => f.Name)
                .Where(n => !n.StartsWith("php", StringComparison.OrdinalIgnoreCase))
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                .Select(n => "LoadFile " + Quote(dir + "\\" + n)).ToList();
            int i = conf.Lines.FindIndex(l => phpModule.IsMatch(l));
            conf.Lines.InsertRange(i < 0 ? conf.Lines.Count : i, libraries);
        }

        public void WriteErrorLogPathToConf(string path) { SetPath(httpdConf, "ErrorLog", path); }
        public void WriteCustomLogPathToConf(string path) { SetPath(httpdConf, "CustomLog", path); }
        public void WriteMAMPAliasToConf(string path) { WriteAlias(path); }
        public void WritePHPMyAdminPathToConf(string path) { WriteAlias(path); }
        public void WriteSQLiteManagerPathToConf(string path) { WriteAlias(path); }
        public void WritephpLiteAdminPathToConf(string path) { WriteAlias(path); }
        public void writePythonHomePath() { SetPath(httpdConf, "WSGIPythonHome", basePath + "bin\\python"); }
        public void writePythonLibPath() { SetPath(httpdConf, "WSGIPythonPath", basePath + "bin\\python\\Lib"); }

        public void writeMySQLPortToConf(int port) { Set(myIni, "port", port.ToString()); }
        public void WriteMySQLLogErrorToConf(string path) { SetPath(myIni, "log-error", path); }
        public void WriteMySQLBaseDirToConf(string path) { SetPath(myIni, "basedir", path); }
        public void WriteMySQLDataDirToConf(string path) { SetPath(myIni, "datadir", path); }

        /// <summary>Replaces the cache extension line of php.ini with the one of the cache named ("none": no line).</summary>
        public void writeCacheToPHPIni(string cacheName)
        {
            ConfFile ini = Edit(PhpIni);
            ini.Lines.RemoveAll(l => cacheLine.IsMatch(l));
            phpCaches cache = (phpCaches)Enum.Parse(typeof(phpCaches), cacheName, true);
            if (cache != phpCaches.none)
                Append(ini, (cache == phpCaches.opcache ? "zend_extension=" : "extension=") + CacheLibrary(cache));
        }

        public void WritePHPErrorLogToConf(string path) { SetPath(PhpIni, "error_log", path); }
        public void WritePHPExtensionDirToConf(string path) { SetPath(PhpIni, "extension_dir", path); }
        public void WritePHPSessionSavePathToConf(string path) { SetPath(PhpIni, "session.save_path", path); }

        public void WritemySQLPortToPhpMyAdminConf(string port) { Set(PhpMyAdminConf, "$cfg['Servers'][$i]['port']", "'" + port + "'"); }

        /// <summary>Writes every file with pending changes once, when its text has changed.</summary>
        public void SaveChanges()
        {
            foreach (KeyValuePair<string, ConfFile> file in pending)
            {
                string text = string.Join(file.Value.NewLine, file.Value.Lines);
                if (text != file.Value.Text) File.WriteAllText(file.Key, text);
            }
            pending.Clear();
        }

        /// <summary>The PHP version folders under bin\php\ ("php" and the version), lowest version first.</summary>
        internal static List<string> GetShippedPHPVersions()
        {
            DirectoryInfo dir = new DirectoryInfo(Settings.GetBaseMampPath() + "bin\\php\\");
            return !dir.Exists ? new List<string>() : dir.GetDirectories().Select(d => d.Name)
                .Where(n => n.StartsWith("php") && Version.TryParse(n.Substring(3), out _))
                .OrderBy(n => Version.Parse(n.Substring(3))).ToList();
        }

        /// <summary>The file in a PHP version's ext folder that holds a cache.</summary>
        internal static string CacheLibrary(phpCaches cache) { return "php_" + cache + ".dll"; }

        private ConfFile Load(string path)
        {
            ConfFile conf;
            if (pending.TryGetValue(path, out conf)) return conf;
            string text = FileManager.LoadTextFromFile(path);
            return new ConfFile
            {
                Text = text,
                NewLine = text.Contains("\r\n") ? "\r\n" : "\n",
                Lines = text.Replace("\r\n", "\n").Split('\n').ToList()
            };
        }

        private ConfFile Edit(string path)
        {
            return pending[path] = Load(path);
        }

        // A setting line: the key (words separated by blanks), then "=" or blanks, then the value
        // (quoted, or up to a blank or ";"), then the rest of the line.
        private static Regex Setting(string key)
        {
            return new Regex(@"^(\s*" + Regex.Escape(key).Replace("\\ ", "\\s+") +
                             @"(?:\s*=\s*|\s+))(""[^""]*""|'[^']*'|[^\s;""']+)(.*)$", RegexOptions.IgnoreCase);
        }

        private string Get(string path, string key)
        {
            Regex setting = Setting(key);
            Match m = Load(path).Lines.Select(l => setting.Match(l)).FirstOrDefault(x => x.Success);
            return m == null ? null : m.Groups[2].Value.Trim('"', '\'');
        }

        private string GetPath(string path, string key)
        {
            string value = Get(path, key);
            return value == null ? null : value.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>Sets the value of every line of the key, keeping the rest of each line; appends the key when it has none.</summary>
        private void Set(string path, string key, string value)
        {
            ConfFile conf = Edit(path);
            Regex setting = Setting(key);
            bool found = false;
            for (int i = 0; i < conf.Lines.Count; i++)
            {
                Match m = setting.Match(conf.Lines[i]);
                if (!m.Success) continue;
                conf.Lines[i] = m.Groups[1].Value + value + m.Groups[3].Value;
                found = true;
            }
            if (!found) Append(conf, key + (path == httpdConf ? " " : " = ") + value);
        }

        private void SetPath(string path, string key, string value) { Set(path, key, Quote(value)); }

        // An alias is named after the folder it points to, e.g. /phpMyAdmin for bin/phpMyAdmin/.
        private void WriteAlias(string path)
        {
            SetPath(httpdConf, "Alias /" + Path.GetFileName(path.Replace('\\', '/').TrimEnd('/')), path);
        }

        private static string Quote(string path) { return "\"" + path.Replace('\\', '/') + "\""; }

        // Keeps a final line break at the end of the file.
        private static void Append(ConfFile conf, string line)
        {
            int last = conf.Lines.Count - 1;
            conf.Lines.Insert(conf.Lines[last].Length == 0 ? last : last + 1, line);
        }
    }
}
