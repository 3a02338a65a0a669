/*
 * Supplies the tests with the addresses, data folder and client certificate of the test services.
 * Each port and the data folder can be overridden by an environment variable and otherwise fall
 * back to a fixed default. DataPath and NewId let tests place files in the service's folder and
 * pick ids unused by earlier runs. ClientCertificate sets up HTTPS once per process: it makes or
 * reuses a key pair with openssl, imports it with certmgr, and registers it with the services. It
 * also replaces the process-wide server-certificate check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    /// <summary>The stand-in remote servers (stubs/services, started by stubs/services/start.sh) for the tests.</summary>
    public static class Services
    {
        static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            // An unset or empty variable both select the fallback.
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        public static string Http { get { return "127.0.0.1:" + Setting("SERVICES_HTTP_PORT", "8790"); } }
        public static string Url(string path) { return "http://" + Http + path; }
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
            // Ticks / 10000 is milliseconds. Taking it modulo 1e9 wraps about every 11.6 days, and
            // adding up to 999 keeps the result below int.MaxValue (1,000,000,999 at most).
            return (int)(DateTime.UtcNow.Ticks / 10000 % 1000000000) + new Random().Next(1000);
        }
            /// <summary>
            /// Holds the thumbprint once set at the end of ClientCertificate, so the imports and
            /// callback setup run only on the first call in a process.
            /// </summary>
            static string clientThumbprint;

        /// <summary>
        /// A client certificate in the current user's store (Mono: ~/.config/.mono/certs/My and keypairs) that the
        /// services' HTTPS port trusts; the services' own certificate is trusted in turn. Returns the thumbprint.
        /// </summary>
        public static string ClientCertificate()
        {
            if (clientThumbprint != null) return clientThumbprint;
            string dir = Path.Combine(Path.GetTempPath(), "client-tests-cert");
            Directory.CreateDirectory(dir);
            // The key pair is only generated when cert.pfx is missing, so later runs reuse the
            // same certificate from the temp folder.
            if (!File.Exists(Path.Combine(dir, "cert.pfx")))
            {
                Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=branch-client-test -keyout key.pem -out cert.pem", dir);
                Run("openssl", "x509 -outform der -in cert.pem -out cert.cer", dir);
                // The pfx gets the password test, which certmgr -importKey reads back with -p test
                // below.
                Run("openssl", "pkcs12 -export -inkey key.pem -in cert.pem -out cert.pfx -passout pass:test -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1", dir);
            }
            Run("certmgr", "-add -c My cert.cer", dir);
            Run("certmgr", "-importKey -c -p test My cert.pfx", dir);
            var cert = new X509Certificate2(Path.Combine(dir, "cert.cer"));
            // The certificate is copied into trusted-clients under its thumbprint, overwriting any
            // earlier copy, which lets the services' HTTPS port accept it.
            File.Copy(Path.Combine(dir, "cert.cer"), DataPath("trusted-clients", cert.Thumbprint + ".cer"), true);
            var server = File.ReadAllBytes(DataPath("server.cer"));
            // This callback applies to the whole process: a server certificate passes only when
            // its raw bytes equal server.cer from the data folder.
            ServicePointManager.ServerCertificateValidationCallback = (s, c, chain, errors) => c.GetRawCertData().SequenceEqual(server);
            return clientThumbprint = cert.Thumbprint;
        }

        static void Run(string file, string arguments, string dir)
        {
            var info = new ProcessStartInfo(file, arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                // Standard output is read fully before standard error, and both go into the
                // exception message when the tool exits with a nonzero code.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new InvalidOperationException(file + " " + arguments + ": " + output);
            }
        }
    }
}
