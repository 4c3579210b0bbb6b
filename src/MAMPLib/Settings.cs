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

        public static bool IsCloudRegistered()
        {
            throw new System.NotImplementedException("cloud licence issue");
        }

        public static void SaveDataRegistry(string data)
        {
            throw new System.NotImplementedException("cloud licence issue");
        }
    }
}
