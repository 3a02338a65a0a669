/*
 * Tests FenlaVexClient against the HTTP and HTTPS test services. They cover a byte round trip
 * through SendData and ReceiveData on a fresh branch id, queries answered as text and as XML, and
 * the secure variants that also take a certificate thumbprint. The HTTPS round trip first calls
 * Services.ClientCertificate, which installs the client certificate and the server-certificate
 * check that the secure calls depend on. The failure tests pin which inputs return 0, which throw
 * ArgumentException and which throw a plain Exception carrying its message.
 */
using System;
using System.IO;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class FenlaVexClientTests
    {
        [Fact]
        public void SendDataThenReceiveDataGivesTheSameBytes()
        {
            var client = new FenlaVexClient.FenlaVexClient();
            // A new id keeps this run's stored data apart from data left by earlier runs, because
            // the services' data folder survives between runs.
            int branch = Services.NewId();
            string sent = Path.GetTempFileName(), received = Path.GetTempFileName();
            // Bytes 0 and 255 are included so the comparison at the end would catch any text or
            // sign conversion of the payload.
            File.WriteAllBytes(sent, new byte[] { 0, 1, 2, 250, 255 });

            Assert.Equal(1, client.SendData(branch, sent, Services.Http));
            Assert.Equal(1, client.ReceiveData(branch, received, "http://" + Services.Http));

            Assert.Equal(File.ReadAllBytes(sent), File.ReadAllBytes(received));
        }

        [Fact]
        public void ReceiveDataWithNothingStoredThrowsAndWritesNoFile()
        {
            // A GUID-named path that does not exist yet, so File.Exists afterwards shows that a
            // failed download created no file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            var ex = Assert.Throws<Exception>(() => new FenlaVexClient.FenlaVexClient().ReceiveData(Services.NewId(), file, Services.Http));
            Assert.Equal("Błąd podczas pobierania danych z serwera.", ex.Message);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ReceiveDataWithAnEmptyServerNameSkips()
        {
            // An empty server name makes ReceiveData return 0 instead of throwing, unlike the
            // secure variants, which throw ArgumentException for the same input.
            Assert.Equal(0, new FenlaVexClient.FenlaVexClient().ReceiveData(1, "unused", ""));
        }

        [Fact]
        public void ExecuteSQLCommandAndExecuteSQLXmlCommandAnswerFromTheCentralDatabase()
        {
            var client = new FenlaVexClient.FenlaVexClient();
            Assert.Equal("42", client.ExecuteSQLCommand("SELECT 40 + 2", Services.Http));
            // generate_series(1, 2) yields two rows, and the two xmlelement results come back
            // joined with no separator as UTF-8 bytes.
            Assert.Equal("<a>1</a><a>2</a>", System.Text.Encoding.UTF8.GetString(client.ExecuteSQLXmlCommand("SELECT xmlelement(name a, n) FROM generate_series(1, 2) n", Services.Http)));
        }
            [Fact]
        public void SecureVariantsGoOverHTTPSWithTheClientCertificate()
        {
            var client = new FenlaVexClient.FenlaVexClient();
            // The thumbprint is lower-cased before use, so the secure calls have to find the
            // certificate whatever the case of its fingerprint.
            string thumbprint = Services.ClientCertificate().ToLower();
            int branch = Services.NewId();
            string sent = Path.GetTempFileName(), received = Path.GetTempFileName();
            File.WriteAllBytes(sent, new byte[] { 7, 0, 7 });

            client.SecureSendData(branch, sent, Services.Https, thumbprint);
            client.SecureReceiveData(branch, received, "https://" + Services.Https, thumbprint);

            Assert.Equal(File.ReadAllBytes(sent), File.ReadAllBytes(received));
            // The same thumbprint also authorises SQL; the query runs as the database user erp.
            Assert.Equal("erp", client.SecureExecuteSQLCommand("SELECT current_user", Services.Https, thumbprint));
        }

        [Fact]
        public void SecureVariantsRefuseAnEmptyServerName()
        {
            var client = new FenlaVexClient.FenlaVexClient();
            Assert.Throws<ArgumentException>(() => client.SecureSendData(1, "unused", "", "00"));
            // A null server name is refused in the same way as an empty one.
            Assert.Throws<ArgumentException>(() => client.SecureReceiveData(1, "unused", null, "00"));
            Assert.Throws<ArgumentException>(() => client.SecureExecuteSQLCommand("SELECT 1", "", "00"));
        }

        [Fact]
        public void SecureCallWithAnUnknownCertificateIsRefused()
        {
            var ex = Assert.Throws<ArgumentException>(() => new FenlaVexClient.FenlaVexClient().SecureExecuteSQLCommand("SELECT 1", Services.Https, "0000"));
            // An unknown thumbprint is reported through ParamName certFingerprint rather than as a
            // connection failure.
            Assert.Equal("certFingerprint", ex.ParamName);
        }
    }
}
