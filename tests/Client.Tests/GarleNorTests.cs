/*
 * Tests GarleNor, the shop exchange client, through the shop service at /shopsrv and the
 * PostgreSQL test database. Registration via SetHash gives each test its own shop id and hash.
 * Sends are checked by reading the numbered files the service writes under fromerp, and receives
 * by placing toerp.xml in the shop's folder first. The CreateXml tests need a client connected
 * with TestDb.Use. They build a branch row and goods in cdn tables, then inspect the XML: a mask
 * of 0 gives only the INFOBLOK header. CreateSendXml is checked end to end, down to the state
 * column of the binary data it sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class GarleNorTests
    {
        static readonly string Shop = Services.Url("/shopsrv");

        /// <summary>
        /// Only the CreateXml methods read the database, so only the tests that call them use a
        /// client with a connection string; the SetHash and send/receive tests use a bare client.
        /// </summary>
        static GarleNor.GarleNor Connected()
        {
            var client = new GarleNor.GarleNor();
            client.ConnectionString(TestDb.Use());
            return client;
        }

        static int NewBranch()
        {
            // Inserts a picokonfig row of type 2 and returns its generated pck_picoid, which the
            // XML export then reports as the INFOBLOK ID.
            return Convert.ToInt32(TestDb.Scalar("INSERT INTO cdn.picokonfig (pck_nazwa, pck_typ) VALUES (@p0, 2) RETURNING pck_picoid", "e-Sklep"));
        }

        /// <summary>A shop registered through SetHash; returns its id.</summary>
        static int Registered(GarleNor.GarleNor client, string hash)
        {
            // The acronym carries a new id so each call registers a separate shop; -1 as the id
            // argument asks for a new registration.
            return client.SetHash("FIRMA" + Services.NewId(), "1234", "Sklep testowy", -1, hash, Shop);
        }

        static string[] Sent(int shopId)
        {
            // The trailing "x" is only there so DataPath creates the fromerp folder; the folder
            // itself is then taken from the path.
            string dir = Services.DataPath("eshop", shopId.ToString(), "fromerp", "x");
            dir = Path.GetDirectoryName(dir);
            // Reads 1.xml up to n.xml, where n is the number of files present, so the result is in
            // send order and depends on the files being numbered from 1 with no gaps.
            return Enumerable.Range(1, Directory.GetFiles(dir).Length).Select(n => File.ReadAllText(Path.Combine(dir, n + ".xml"))).ToArray();
        }

        [Fact]
        public void SetHashRegistersTheShopAndKeepsItsIdForTheSameAcronym()
        {
            var client = new GarleNor.GarleNor();
            string acronym = "FIRMA" + Services.NewId();
            int id = client.SetHash(acronym, "1234", "Sklep", -1, "h1", Shop);

            Assert.True(id > 0);
            // A second SetHash with the same acronym and the returned id gives back the same id.
            // It also replaces the stored hash, which the next line checks as the first line of
            // shop.txt.
            Assert.Equal(id, client.SetHash(acronym, "1234", "Sklep", id, "h2", Shop));
            Assert.Equal("h2", File.ReadLines(Services.DataPath("eshop", id.ToString(), "shop.txt")).First());
        }

        [Fact]
        public void SendFromMemoryAndSendFromFileDeliverTheDataToTheShop()
        {
            var client = new GarleNor.GarleNor();
            int shop = Registered(client, "hash");
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<ROOT>plik ż</ROOT>");

            client.SendFromMemory(Encoding.UTF8.GetBytes("<ROOT>pamięć</ROOT>"), shop, "hash", Shop);
            client.SendFromFile(file, shop, "hash", Shop);

            // The first send becomes 1.xml and the second 2.xml. The Polish letters show both
            // paths keep UTF-8 text intact.
            Assert.Equal(new[] { "<ROOT>pamięć</ROOT>", "<ROOT>plik ż</ROOT>" }, Sent(shop));
        }

        [Fact]
        public void ReceiveToMemoryAndReceiveToFileGiveWhatTheShopHolds()
        {
            var client = new GarleNor.GarleNor();
            int shop = Registered(client, "hash");
            // toerp.xml in the shop's folder is what the service hands back, so both receive
            // methods must return it byte for byte, Polish letters included.
            File.WriteAllText(Services.DataPath("eshop", shop.ToString(), "toerp.xml"), "<ROOT><INFOBLOK/><KNT Akronim=\"Łoś\"/></ROOT>");
            string file = Path.GetTempFileName();

            Assert.Equal("<ROOT><INFOBLOK/><KNT Akronim=\"Łoś\"/></ROOT>", client.ReceiveToMemory(shop, "hash", Shop));
            client.ReceiveToFile(file, shop, "hash", Shop);
            Assert.Equal("<ROOT><INFOBLOK/><KNT Akronim=\"Łoś\"/></ROOT>", File.ReadAllText(file));
        }

        [Fact]
        public void AWrongHashIsRefusedByTheShop()
        {
            var client = new GarleNor.GarleNor();
            int shop = Registered(client, "hash");
            // ThrowsAny accepts any SoapException subtype the service raises for a hash that does
            // not match the registered one.
            Assert.ThrowsAny<System.Web.Services.Protocols.SoapException>(() => client.ReceiveToMemory(shop, "other", Shop));
        }

        [Fact]
        public void CreateXmlToMemoryAndToFileExportTheBranchFromPostgreSQL_MaskZeroIsTheHeaderAlone()
        {
            var client = Connected();
            int branch = NewBranch();
            int twr = Convert.ToInt32(TestDb.Scalar("INSERT INTO cdn.twrkarty (twr_kod, twr_nazwa) VALUES (@p0, 'Towar') RETURNING twr_gidnumer", "S" + branch));
            string file = Path.GetTempFileName();

            var doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(client.CreateXmlToMemory(branch, 0)));
            var fromFile = new XmlDocument();
            // Mask 2, unlike mask 0 above, adds the goods export: a TWG element and the inserted
            // goods as TWRI/TWR with the GIDNumer returned by the insert.
            client.CreateXmlToFile(file, branch, 2);
            fromFile.Load(file);

            Assert.Equal(branch.ToString(), doc.SelectSingleNode("/ROOT/INFOBLOK/@ID").Value);
            Assert.Equal("0", doc.SelectSingleNode("/ROOT/INFOBLOK/@NRPACZKI").Value);
            // With mask 0 the ROOT holds exactly one child, the INFOBLOK header, whose NRPACZKI is
            // 0.
            Assert.Equal(1, doc.SelectNodes("/ROOT/*").Count);
            Assert.Equal(branch.ToString(), fromFile.SelectSingleNode("/ROOT/INFOBLOK/@ID").Value);
            Assert.NotNull(fromFile.SelectSingleNode("/ROOT/TWG"));
            Assert.NotNull(fromFile.SelectSingleNode("/ROOT/TWRI/TWR[@GIDNumer='" + twr + "']"));
        }

        [Fact]
        public void CreateXmlToMemoryOfAnUnknownBranchThrowsItsOwnMessage()
        {
            // Branch -5 has no picokonfig row. The failure surfaces as a plain Exception whose
            // message starts with the client's own prefix, followed by the underlying detail.
            var ex = Assert.Throws<Exception>(() => Connected().CreateXmlToMemory(-5, 0));
            Assert.StartsWith("Wystąpił nieoczekiwany błąd podczas tworzenia danych do wysłania XML:", ex.Message);
        }

        [Fact]
        public void CreateSendXmlSendsGroupsGoodsBinaryDataAndTheClosingMessage_APackageRefusedOnceIsSentWhole()
        {
            var client = Connected();
            int branch = NewBranch(), shop = Registered(client, "hash");
            // An empty busy file is placed in the shop's folder before sending, and the later
            // assertions check that every kind of package still arrived.
            File.WriteAllText(Services.DataPath("eshop", shop.ToString(), "busy"), "");
            int twr = Convert.ToInt32(TestDb.Scalar("INSERT INTO cdn.twrkarty (twr_kod, twr_nazwa) VALUES (@p0, 'Towar') RETURNING twr_gidnumer", "T" + branch));
            // 600 zero bytes stand for a binary attachment named zdjecie.png; it must come out as
            // a DAB element carrying that name.
            TestDb.Scalar("INSERT INTO cdn.esklepdanebinarne (edb_picoid, edb_nazwa, edb_dane) VALUES (@p0, 'zdjecie.png', @p1)", branch, new byte[600]);

            client.CreateSendXml(shop, "hash", Shop, branch, 0);

            var sent = Sent(shop);
            Assert.Contains("<TWG ", sent[0]);
            Assert.Contains(sent, s => s.Contains("<TWR GIDNumer=\"" + twr + "\""));
            Assert.Contains(sent, s => s.Contains("<DAB ") && s.Contains("Nazwa=\"zdjecie.png\""));
            // Groups go first and the last file sent is the closing message with NRPACZKI="0";
            // after the send, the binary row's edb_stan reads 2.
            Assert.Contains("NRPACZKI=\"0\"", sent.Last());
            Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT edb_stan FROM cdn.esklepdanebinarne WHERE edb_picoid = @p0", branch)));
        }
    }
}
