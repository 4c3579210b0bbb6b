using BRADEZO.Utility;
using Microsoft.Win32;

namespace MAMPLib.Settings
{
    /// <summary>The program's values in the current user's registry.</summary>
    public static class Settings
    {
        public static string GetRegistryPathForMamp()
        {
            return @"Software\BRADEZO";
        }

        public static void SetRegistryKey(string path, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>A value written by SetRegistryKey, null when it is missing.</summary>
        public static string GetRegistryKey(string path, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        /// <summary>True once the licence server's registration data has been stored.</summary>
        public static bool IsCloudRegistered()
        {
            return !string.IsNullOrEmpty(GetRegistryKey(GetRegistryPathForMamp(), Constants.registryCloudData));
        }

        /// <summary>Stores the registration data the licence server returned for a serial.</summary>
        public static void SaveDataRegistry(string data)
        {
            SetRegistryKey(GetRegistryPathForMamp(), Constants.registryCloudData, data);
        }
    }
}
