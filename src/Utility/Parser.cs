using System;

namespace BRADEZO.Utility
{
    /// <summary>
    /// Reads and writes the bundle's configuration files: httpd.conf, my.ini, nginx.conf, php.ini
    /// and phpMyAdmin's config.inc.php. Writes are kept until SaveChanges().
    /// </summary>
    public class Parser
    {
        public enum phpCaches
        {
            none
        }

        public Parser(string httpdConf, string myIni) { throw new NotImplementedException(); }
        public Parser(string httpdConf, string myIni, string phpIni) { throw new NotImplementedException(); }

        public string getDocumentRootFromConf() { throw new NotImplementedException(); }
        public string getApachePortFromConf() { throw new NotImplementedException(); }
        public string GetServerRootFromConf() { throw new NotImplementedException(); }
        public string GetPHPversion() { throw new NotImplementedException(); }
        public string GetPHPIniDirFromConf() { throw new NotImplementedException(); }
        public string GetCustomLogFromConf() { throw new NotImplementedException(); }
        public string GetScriptAliasFromConf() { throw new NotImplementedException(); }
        public string GetMySQLPortFromConf() { throw new NotImplementedException(); }
        public string GetMySQLDataDirFromConf() { throw new NotImplementedException(); }
        public int getNginxListenPort() { throw new NotImplementedException(); }
        public void writeNginxPortToConf(int port) { throw new NotImplementedException(); }
        public string GetPhpMin() { throw new NotImplementedException(); }
        public string GetPhpMax() { throw new NotImplementedException(); }
        public bool DoesPHPVersionSetInConfigExists() { throw new NotImplementedException(); }
        public bool ConfirmPHPDirectoriesAndConfigurationsExist() { throw new NotImplementedException(); }
        public phpCaches GetCacheversion() { throw new NotImplementedException(); }
        public string GetCacheName() { throw new NotImplementedException(); }
        public void writeDocumentRootToConf(string path) { throw new NotImplementedException(); }
        public void writeApachePortToConf(int port) { throw new NotImplementedException(); }
        public void WriteServerRootToConf(string path) { throw new NotImplementedException(); }
        public void writePHPVersion(string version) { throw new NotImplementedException(); }
        public void writePHPIniDir(string version) { throw new NotImplementedException(); }
        public void writeAdditionalLibrariesToPHP(string version) { throw new NotImplementedException(); }
        public void WriteErrorLogPathToConf(string path) { throw new NotImplementedException(); }
        public void WriteCustomLogPathToConf(string path) { throw new NotImplementedException(); }
        public void WriteMAMPAliasToConf(string path) { throw new NotImplementedException(); }
        public void WritePHPMyAdminPathToConf(string path) { throw new NotImplementedException(); }
        public void WriteSQLiteManagerPathToConf(string path) { throw new NotImplementedException(); }
        public void WritephpLiteAdminPathToConf(string path) { throw new NotImplementedException(); }
        public void writePythonHomePath() { throw new NotImplementedException(); }
        public void writePythonLibPath() { throw new NotImplementedException(); }
        public void writeMySQLPortToConf(int port) { throw new NotImplementedException(); }
        public void WriteMySQLLogErrorToConf(string path) { throw new NotImplementedException(); }
        public void WriteMySQLBaseDirToConf(string path) { throw new NotImplementedException(); }
        public void WriteMySQLDataDirToConf(string path) { throw new NotImplementedException(); }
        public void writeCacheToPHPIni(string cacheName) { throw new NotImplementedException(); }
        public void WritePHPErrorLogToConf(string path) { throw new NotImplementedException(); }
        public void WritePHPExtensionDirToConf(string path) { throw new NotImplementedException(); }
        public void WritePHPSessionSavePathToConf(string path) { throw new NotImplementedException(); }
        public void WritemySQLPortToPhpMyAdminConf(string port) { throw new NotImplementedException(); }
        public void SaveChanges() { throw new NotImplementedException(); }
    }
}
