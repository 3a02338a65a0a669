/*
 * Runs the DorleDor client against the shop platform endpoint of the services stub. Each list test
 * first writes a small XML file into the stub's platform folder. It then expects the client to
 * return that list unchanged, both as a string and written to a file, with only the root's empty
 * namespace added. Other tests check that the database methods fail before a connection string is
 * set, that a braced ODBC password is accepted, and that ChangeErp succeeds once and then fails on
 * the already-bound account.
 */
using System;
using System.IO;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class DorleDorTests
    {
        static readonly string Platform = Services.Url("/iGaleria24/Service_2_0.asmx");

        /// <summary>Stores a list the platform serves; returns it as SOAP carries it (in no namespace).</summary>
        static string Hold(string file)
        {
            // The apostrophes check that quotes come back unchanged, and the fresh Guid makes each
            // stored list differ from whatever an earlier test or run left in the same file.
            string xml = "<lista><pozycja id=\"1\">Kawa 'arabica'</pozycja><pozycja id=\"2\">" + Guid.NewGuid() + "</pozycja></lista>";
            File.WriteAllText(Services.DataPath("platform", file), xml);
            return xml.Replace("<lista>", "<lista xmlns=\"\">");
        }

        [Fact]
        public void ReceiveParametersGivesThePlatformXMLAsItIs()
        {
            var client = new DorleDor.DorleDor();
            string xml = Hold("parameters.xml"), file = Path.GetTempFileName();

            Assert.Equal(xml, client.ReceiveParametersToMemory(Platform));
            // A ToFile call answers 1 when it has written the list, and the file must then hold
            // exactly the same text that ToMemory returned.
            Assert.Equal(1, client.ReceiveParametersToFile(Platform, file));
            Assert.Equal(xml, File.ReadAllText(file));
        }

        [Fact]
        public void GroupsAttributesAndValuesComeAsThePlatformGivesThem_ApostrophesNotDoubled()
        {
            var client = new DorleDor.DorleDor();
            // Each entry pairs a served file with a ToMemory call passing -1 and a ToFile call
            // passing 0 as the date. The stub ignores the date, so both calls must return the same
            // list.
            var readers = new (string File, Func<string> ToMemory, Func<string, int> ToFile)[]
            {
                ("categories.xml", () => client.ReceiveArticleGroupsToMemory(Platform, -1), f => client.ReceiveArticleGroupsToFile(Platform, 0, f)),
                ("attributes.xml", () => client.ReceiveAttributesToMemory(Platform, -1), f => client.ReceiveAttributesToFile(Platform, 0, f)),
                ("attributevalues.xml", () => client.ReceiveAttributesValuesToMemory(Platform, -1), f => client.ReceiveAttributesValuesToFile(Platform, 0, f)),
            };
            foreach (var reader in readers)
            {
                string expected = Hold(reader.File), file = Path.GetTempFileName();
                Assert.Equal(expected, reader.ToMemory());
                Assert.Equal(1, reader.ToFile(file));
                Assert.Equal(expected, File.ReadAllText(file));
            }
        }

        [Fact]
        public void ToDBMethodsRefuseBeforeAnyCallWithoutConnectionString()
        {
            var client = new DorleDor.DorleDor();
            const string message = "Nie ustawiono poprawnie połączenia z bazą danych. Przed wykonaniem metody wykonaj metodę: ConnectionString";
            // The platform address passed is null, so the only failure this test accepts is the
            // message asking for ConnectionString first.
            Assert.Equal(message, Assert.Throws<Exception>(() => client.ReceiveParametersToDB(null, "p")).Message);
            Assert.Equal(message, Assert.Throws<Exception>(() => client.ReceiveArticleGroupsToDB(null, 0, "p")).Message);
            Assert.Equal(message, Assert.Throws<Exception>(() => client.ReceiveAttributesToDB(null, 0, "p")).Message);
            Assert.Equal(message, Assert.Throws<Exception>(() => client.ReceiveAttributesValuesToDB(null, 0, "p")).Message);
        }

        [Fact]
        public void ConnectionStringTakesAnODBCStringWithABracedPassword()
        {
            var client = new DorleDor.DorleDor();
            // The password is wrapped in braces and itself contains an opening brace. The test
            // only checks that the string was accepted; it never opens a connection.
            client.ConnectionString("DRIVER={SQL Server};SERVER=serwer\\XL;UID=sa;PWD={ta{jne};DATABASE=ERPXL;Application Name=ERP");
            Assert.True(client.IsConnectionStringSet);
        }

        [Fact]
        public void ChangeErpBindsTheAccountOnceAndThenGivesItsOwnMessage()
        {
            var client = new DorleDor.DorleDor();
            int customer = Services.NewId();

            // The first call makes the stub write platform/erp/<customerId> and answer code 1,
            // reported as true. The second call finds that file and gets code 11, which the client
            // turns into an Exception with its own message.
            Assert.True(client.ChangeErp(customer, 1, "hash", 1234, Platform));
            var ex = Assert.Throws<Exception>(() => client.ChangeErp(customer, 1, "hash", 1234, Platform));
            Assert.StartsWith("Nie powiodło się przeniesienie obsługi konta wszystko.pl", ex.Message);
        }
    }
}
