using System;
using System.IO;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    /// <summary>The stand-in remote servers (stubs/services, started by stubs/services/start.sh) for the tests.</summary>
    public static class Services
    {
        static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        public static string Http { get { return "127.0.0.1:" + Setting("SERVICES_HTTP_PORT", "8790"); } }
        public static string Https { get { return "127.0.0.1:" + Setting("SERVICES_HTTPS_PORT", "8791"); } }
        public static string Data { get { return Setting("SERVICES_DATA", "/tmp/branchsynchro-services"); } }

        /// <summary>A path in the services' data folder, its folder created.</summary>
        public static string DataPath(params string[] parts)
        {
            var path = Path.Combine(Data, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>An id no earlier run has used (the data folder outlives the runs).</summary>
        public static int NewId()
        {
            return (int)(DateTime.UtcNow.Ticks / 10000 % 1000000000) + new Random().Next(1000);
        }
    }
}
