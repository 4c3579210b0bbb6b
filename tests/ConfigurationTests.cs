/*
 * Tests the Parser class against the bundle's shipped configuration files. They cover reading the
 * defaults, deferred writes that touch only their own lines, numeric ordering of PHP versions and
 * their caches, creation of missing php.ini files, rewriting every path after the bundle has
 * moved, and handing on ports that do not parse. Tests lay out empty PHP versions with the Php
 * helper, which records each version folder and its conf folder so that Dispose can delete them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRADEZO.Utility;
using Xunit;

namespace BRADEZO.Tests
{
    /// <summary>
    /// The shipped httpd.conf and my.ini are copied to a temporary folder; nginx.conf and
    /// phpMyAdmin's config.inc.php, which the Parser finds in the bundle folder, are put back
    /// afterwards, and the PHP versions a test lays out under bin\php\ are removed.
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        private static readonly string Base = TestBundle.Base;
        private static readonly string NginxConf = Base + "conf/nginx/nginx.conf";
        private static readonly string PhpMyAdminConf = Base + "bin/phpMyAdmin/config.inc.php";
        private readonly string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Read when each instance is built, before any test writes to them, so that Dispose can
        /// restore the shipped text.
        /// </summary>
        private readonly string nginxShipped = File.ReadAllText(NginxConf);
        private readonly string phpMyAdminShipped = File.ReadAllText(PhpMyAdminConf);
        private readonly List<string> created = new List<string>();

        /// <summary>
        /// The Parser is built on these copies, never on the shipped httpd.conf and my.ini.
        /// </summary>
        private string Httpd => Path.Combine(temp, "httpd.conf");
        private string MyIni => Path.Combine(temp, "my.ini");

        public ConfigurationTests()
        {
            Directory.CreateDirectory(temp);
            File.Copy(Base + "conf/apache/httpd.conf", Httpd);
            File.Copy(Base + "conf/mysql/my.ini", MyIni);
        }

        public void Dispose()
        {
            created.ForEach(FileManager.DeleteDirectory);
            // bin\php is removed only when it is empty once the created versions are gone, so any
            // other content there stays.
            if (Directory.Exists(Base + "bin/php") && !Directory.EnumerateFileSystemEntries(Base + "bin/php").Any())
                Directory.Delete(Base + "bin/php");
            File.WriteAllText(NginxConf, nginxShipped);
            File.WriteAllText(PhpMyAdminConf, phpMyAdminShipped);
            Directory.Delete(temp, true);
        }

        // A PHP version under bin\php\ holding the files named (empty); its conf folder goes too.
        private void Php(string version, params string[] files)
        {
            // Base ends in a separator; creating ext also creates the version folder, and each
            // listed file, such as ext/php_opcache.dll, is written relative to it.
            string dir = Base + "bin/php/" + version + "/";
            created.Add(dir);
            created.Add(Base + "conf/" + version);
            Directory.CreateDirectory(dir + "ext");
            foreach (string file in files)
                File.WriteAllText(dir + file, "");
        }

        private Parser NewParser() => new Parser(Httpd, MyIni);

        private static string Local(string path) => path.Replace('/', Path.DirectorySeparatorChar);

        // The number of lines that differ from before; the file has as many lines as before.
        private static int ChangedLines(string[] before, string path)
        {
            string[] after = File.ReadAllLines(path);
            Assert.Equal(before.Length, after.Length);
            // Lines are compared at equal index; the length assertion above rules out inserted or
            // removed lines, which would shift every later line.
            return before.Where((line, i) => line != after[i]).Count();
        }

        [Fact]
        public void ShippedFilesReadToTheDefaults()
        {
            Parser parser = NewParser();

            // The Apache and MySQL ports come back as strings and the nginx port as an int, as in
            // UnparsablePortsAreHandedOnAsTheyAre.
            Assert.Equal("80", parser.getApachePortFromConf());
            Assert.Equal("3306", parser.GetMySQLPortFromConf());
            Assert.Equal(80, parser.getNginxListenPort());
            // Local turns forward slashes into the platform separator, so the paths written with
            // slashes in the files come back with that separator.
            Assert.Equal(Local("C:/BRADEZO/htdocs"), parser.getDocumentRootFromConf());
            Assert.Equal(Local("C:/BRADEZO/bin/apache"), parser.GetServerRootFromConf());
            Assert.Equal(Local("C:/BRADEZO/db/mysql/"), parser.GetMySQLDataDirFromConf());
            Assert.Equal(Local("C:/BRADEZO/logs/access.log"), parser.GetCustomLogFromConf());
            Assert.Equal("php7.4.1", parser.GetPHPversion());
            Assert.Equal(Local("C:/BRADEZO/conf/php7.4.1"), parser.GetPHPIniDirFromConf());
        }

        [Fact]
        public void WritesWaitForSaveChangesAndChangeOnlyTheirLines()
        {
            // Only php7.2.10 has opcache; the assertions below show that index 0 picks php7.2.10
            // and cache index 1 picks opcache.
            Php("php7.2.10", "ext/php_opcache.dll");
            Php("php7.4.1");
            Parser parser = NewParser();
            parser.ConfirmPHPDirectoriesAndConfigurationsExist();
            PHPEngine engine = new PHPEngine(parser);
            string[] httpd = File.ReadAllLines(Httpd), my = File.ReadAllLines(MyIni), nginx = File.ReadAllLines(NginxConf);

            parser.writeApachePortToConf(8080);
            parser.writeMySQLPortToConf(3307);
            parser.writeNginxPortToConf(8081);
            parser.writeDocumentRootToConf(Base + "site");
            parser.writePHPVersion(engine.GetVersionName(0, 1));
            // Without a php.ini given, the one of the version just written.
            parser.writeCacheToPHPIni(engine.GetCacheName(0, 1));
            // Nothing reaches disk before SaveChanges: httpd.conf still holds its original lines
            // after all six writes.
            Assert.Equal(httpd, File.ReadAllLines(Httpd));
            parser.SaveChanges();

            Parser saved = NewParser();
            Assert.Equal("8080", saved.getApachePortFromConf());
            Assert.Equal("3307", saved.GetMySQLPortFromConf());
            Assert.Equal(8081, saved.getNginxListenPort());
            Assert.Equal(Base + "site", saved.getDocumentRootFromConf());
            Assert.Equal("php7.2.10", saved.GetPHPversion());
            Assert.Equal(Parser.phpCaches.opcache, saved.GetCacheversion());
            Assert.Equal("opcache", saved.GetCacheName());
            // ChangedLines also checks that each file kept its line count, so these writes replace
            // lines in place rather than adding any.
            Assert.Equal(3, ChangedLines(httpd, Httpd));
            Assert.Equal(2, ChangedLines(my, MyIni));
            Assert.Equal(1, ChangedLines(nginx, NginxConf));

            // The name "none" sets the cache back to Parser.phpCaches.none once saved.
            saved.writeCacheToPHPIni("none");
            saved.SaveChanges();
            Assert.Equal(Parser.phpCaches.none, NewParser().GetCacheversion());
        }

        [Fact]
        public void LowestAndHighestVersionsAreFoundNumericallyWithTheirCaches()
        {
            Php("php7.2.10");
            // php7.10.1 must rank above php7.2.10, the reverse of a plain string comparison, and
            // the sessions folder is neither minimum nor maximum.
            Php("php7.10.1", "ext/php_opcache.dll", "ext/php_apcu.dll");
            Php("php5.6.40");
            Php("sessions");
            Parser parser = NewParser();

            Assert.Equal("php5.6.40", parser.GetPhpMin());
            Assert.Equal("php7.10.1", parser.GetPhpMax());

            PHPEngine engine = new PHPEngine(parser);
            // Each version's cache list starts with none; opcache and apcu are added only where
            // their dll is under ext.
            Assert.Equal(new[] { "none" }, engine.minphp.CacheUnit.Select(c => c.name));
            Assert.Equal(new[] { "none", "opcache", "apcu" }, engine.maxphp.CacheUnit.Select(c => c.name));
            Assert.Equal("php7.10.1", engine.GetVersionName(1, 0));
            Assert.Equal("apcu", engine.GetCacheName(1, 2));
        }

        [Fact]
        public void MissingPhpIniIsCreatedAndPointedIntoTheBundle()
        {
            Php("php7.2.10", "php.ini-development");
            // Php writes the file empty, so it is filled here to show that the created php.ini
            // keeps the copied text.
            File.WriteAllText(Base + "bin/php/php7.2.10/php.ini-development", "[PHP]\nmemory_limit = 128M\n");
            Php("php7.4.1");
            Parser parser = NewParser();

            // The first call returns true because it created a missing php.ini; the second returns
            // false because nothing was missing any more.
            Assert.True(parser.ConfirmPHPDirectoriesAndConfigurationsExist());
            Assert.False(parser.ConfirmPHPDirectoriesAndConfigurationsExist());
            Assert.Equal("[PHP]\nmemory_limit = 128M\n", File.ReadAllText(Base + "conf/php7.2.10/php.ini"));

            // WriteAllConfigs points extension_dir and session.save_path into the bundle with
            // forward slashes for both versions, and keeps the other settings of the copied file.
            new PHPSettings().WriteAllConfigs();
            string b = Base.Replace('\\', '/');
            foreach (string version in new[] { "php7.2.10", "php7.4.1" })
            {
                string ini = File.ReadAllText(Base + "conf/" + version + "/php.ini");
                Assert.Contains("extension_dir = \"" + b + "bin/php/" + version + "/ext/\"", ini);
                Assert.Contains("session.save_path = \"" + b + "bin/php/sessions/\"", ini);
            }
            Assert.Contains("memory_limit = 128M", File.ReadAllText(Base + "conf/php7.2.10/php.ini"));
        }

        [Fact]
        public void MovedBundleIsFoundAndEveryPathRewritten()
        {
            Php("php7.2.10");
            Php("php8.1.2", "libssh2.dll", "php8ts.dll");
            Parser parser = NewParser();
            // What the control panel checks at start.
            Assert.False(parser.GetServerRootFromConf().ToUpper().StartsWith(Base.ToUpper()));
            Assert.False(parser.DoesPHPVersionSetInConfigExists());
            Assert.True(parser.ConfirmPHPDirectoriesAndConfigurationsExist());

            // What it then rewrites (ReconfigureConfPaths).
            parser.writeDocumentRootToConf(FileManager.ClearExcessBackSlashes(Base + "htdocs"));
            // Base already ends in a separator, so ClearExcessBackSlashes removes the doubled one
            // in front of bin.
            parser.WriteServerRootToConf(FileManager.ClearExcessBackSlashes(Base + "\\bin\\apache"));
            string max = parser.GetPhpMax();
            parser.writePHPVersion(max);
            parser.writePHPIniDir(max);
            // The highest version, php8.1.2, supplies the version, the php.ini folder and the
            // extra libraries; only libssh2.dll becomes a LoadFile line, not php8ts.dll.
            parser.writeAdditionalLibrariesToPHP(max);
            parser.WriteErrorLogPathToConf(Base + "logs\\apache_error.log");
            parser.WriteCustomLogPathToConf(Base + "logs\\access.log");
            parser.WritePHPExtensionDirToConf(Base + "bin\\php\\" + max + "\\ext\\");
            parser.WriteMySQLLogErrorToConf(Base + "logs\\mysql_error_log.err");
            parser.WriteMySQLBaseDirToConf(Base + "bin\\mysql\\");
            parser.WriteMySQLDataDirToConf(Base + "db\\mysql\\");
            parser.WriteMAMPAliasToConf(Base + "bin/start/");
            parser.WritePHPMyAdminPathToConf(Base + "bin/phpMyAdmin/");
            parser.WriteSQLiteManagerPathToConf(Base + "bin/SQLiteManager/");
            parser.WritephpLiteAdminPathToConf(Base + "bin/phpLiteAdmin/");
            parser.writePythonHomePath();
            parser.writePythonLibPath();
            // The port goes into config.inc.php, which Dispose restores.
            parser.WritemySQLPortToPhpMyAdminConf("3310");
            parser.SaveChanges();

            string httpd = File.ReadAllText(Httpd), b = Base.Replace('\\', '/');
            // No quoted path to the old C:/BRADEZO location may remain in either file.
            Assert.DoesNotContain("\"C:/BRADEZO", httpd + File.ReadAllText(MyIni));
            Assert.Contains("LoadModule php_module \"" + b + "bin/php/php8.1.2/php8apache2_4.dll\"", httpd);
            Assert.Equal("LoadFile \"" + b + "bin/php/php8.1.2/libssh2.dll\"", Assert.Single(File.ReadAllLines(Httpd), l => l.StartsWith("LoadFile")));
            Assert.Contains("Alias /start \"" + b + "bin/start/\"", httpd);
            Assert.Contains("$cfg['Servers'][$i]['port'] = '3310';", File.ReadAllText(PhpMyAdminConf));
            Assert.Contains("bin/php/php8.1.2/ext/", File.ReadAllText(Base + "conf/php8.1.2/php.ini"));

            // A fresh Parser rereads the saved files and now passes both checks that failed before
            // the rewrite.
            Parser moved = NewParser();
            Assert.StartsWith(Base.ToUpper(), moved.GetServerRootFromConf().ToUpper());
            Assert.True(moved.DoesPHPVersionSetInConfigExists());
            Assert.Equal(moved.GetPhpMax(), moved.GetPHPversion());
            Assert.Equal(Local(b + "db/mysql/"), moved.GetMySQLDataDirFromConf());
        }

        [Fact]
        public void UnparsablePortsAreHandedOnAsTheyAre()
        {
            // 33o6 has a letter o in it; the MySQL port is returned exactly as written, while a
            // listen line with no number makes getNginxListenPort throw a FormatException or a
            // subclass.
            File.WriteAllText(MyIni, "[mysqld]\nport = 33o6\n");
            File.WriteAllText(NginxConf, "server {\n    listen localhost;\n}\n");
            Parser parser = NewParser();

            Assert.Equal("33o6", parser.GetMySQLPortFromConf());
            Assert.ThrowsAny<FormatException>(() => parser.getNginxListenPort());
            // A missing httpd.conf gives a null Apache port instead of an exception.
            Assert.Null(new Parser(temp + "/missing.conf", MyIni).getApachePortFromConf());
        }
    }
}
