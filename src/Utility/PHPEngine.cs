using System;
using BRADEZO.Model;

namespace BRADEZO.Utility
{
    /// <summary>The lowest and highest PHP version the bundle ships, each with its caches.</summary>
    public class PHPEngine
    {
        public PHPVersionMAMP minphp;
        public PHPVersionMAMP maxphp;

        public PHPEngine(Parser parser) { throw new NotImplementedException(); }

        public string GetVersionName(int versionId, int cacheId) { throw new NotImplementedException(); }
        public string GetCacheName(int versionId, int cacheId) { throw new NotImplementedException(); }
    }

    /// <summary>Writes the configuration of every PHP version the bundle ships.</summary>
    public class PHPSettings
    {
        public void WriteAllConfigs() { throw new NotImplementedException(); }
    }
}
