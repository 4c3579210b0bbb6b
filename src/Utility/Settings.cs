using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace BRADEZO.Utility
{
    public static class Settings
    {
        /// <summary>The program's folder, ending with a separator.</summary>
        public static string GetBaseMampPath()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;
            if (!path.EndsWith("\\") && !path.EndsWith("/"))
                path += Path.DirectorySeparatorChar;
            return path;
        }

        public static bool IsThis64BitBinariesDistro()
        {
            return Environment.Is64BitProcess;
        }

        public static bool DoesCommandLineContains(string argument)
        {
            return Environment.GetCommandLineArgs().Any(a => string.Equals(a, argument, StringComparison.OrdinalIgnoreCase));
        }

        public static string GetGeneralMAMPLogsFolder()
        {
            return GetBaseMampPath() + Constants.mainlogsPath;
        }

        /// <summary>Writes an appSettings entry of the program's configuration file.</summary>
        public static void SaveAppSetting(string key, string value)
        {
            Configuration config = OpenConfiguration();
            if (config.AppSettings.Settings[key] == null)
                config.AppSettings.Settings.Add(key, value);
            else
                config.AppSettings.Settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>An appSettings entry as the file holds it now, null when it is missing.</summary>
        public static string ReadAppSetting(string key)
        {
            KeyValueConfigurationElement entry = OpenConfiguration().AppSettings.Settings[key];
            return entry == null ? null : entry.Value;
        }

        private static Configuration OpenConfiguration()
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        /// <summary>True when the PRO edition has registered itself on this computer.</summary>
        public static bool IsProVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MAMPLib.Settings.Settings.GetRegistryPathForMamp() + "\\PRO"))
            {
                return key != null;
            }
        }

        /// <summary>The PRO edition's MySQL data folder for all users, ending with a separator.</summary>
        public static string GetAllUsersDBFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BRADEZO PRO", "db", "mysql") + Path.DirectorySeparatorChar;
        }

        /// <summary>Adds the interface language to the start page address.</summary>
        public static string StartPageUpdateUrl(string url)
        {
            return url + (url.Contains("?") ? "&" : "?") + "language=" + GetCurrentLanguageCodeGetDefault();
        }

        public static string GetCurrentLanguageCodeGetDefault()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>"de" or "en", the languages the help and banner come in.</summary>
        public static string GetCurrentLanguageCodeOnlyAvailable()
        {
            return GetCurrentLanguageCodeGetDefault() == "de" ? "de" : "en";
        }

        /// <summary>The current user's folder for cloud archives, ending with a separator.</summary>
        public static string GetCurrentUserMAMPFreeCloudPackFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BRADEZO") + Path.DirectorySeparatorChar;
        }
    }
}
