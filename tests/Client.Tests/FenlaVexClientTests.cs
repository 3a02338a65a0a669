using System;
using System.IO;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class FenlaVexClientTests
    {
        [Fact]
        public void SendData_then_ReceiveData_gives_the_same_bytes()
        {
            var client = new FenlaVexClient.FenlaVexClient();
            int branch = Services.NewId();
            string sent = Path.GetTempFileName(), received = Path.GetTempFileName();
            File.WriteAllBytes(sent, new byte[] { 0, 1, 2, 250, 255 });

            Assert.Equal(1, client.SendData(branch, sent, Services.Http));
            Assert.Equal(1, client.ReceiveData(branch, received, "http://" + Services.Http));

            Assert.Equal(File.ReadAllBytes(sent), File.ReadAllBytes(received));
        }

        [Fact]
        public void ReceiveData_with_nothing_stored_throws_and_writes_no_file()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            var ex = Assert.Throws<Exception>(() => new FenlaVexClient.FenlaVexClient().ReceiveData(Services.NewId(), file, Services.Http));
            Assert.Equal("Błąd podczas pobierania danych z serwera.", ex.Message);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ReceiveData_with_an_empty_server_name_skips()
        {
            Assert.Equal(0, new FenlaVexClient.FenlaVexClient().ReceiveData(1, "unused", ""));
        }

        [Fact]
        public void ExecuteSQLCommand_answers_from_the_central_database()
        {
            Assert.Equal("42", new FenlaVexClient.FenlaVexClient().ExecuteSQLCommand("SELECT 40 + 2", Services.Http));
        }
    }
}
