/*
 * Tests XLWszystkoPL against the marketplace service at /wszystkopl and the test database. A
 * sign-in starts from a device-code file written into the service's folder; GetAccessToken turns
 * it into tokens stored in cdn.wszystkopltokeny. Later calls pass the access token and connection
 * string and return 1 or 0. The offer test walks one offer through create, update, status
 * retrieval and delete, comparing the service's JSON file with cdn.wszystkoploferty. The category
 * test writes the service's category and parameter files, then checks what the client copies into
 * cdn tables.
 */
using System;
using System.IO;
using System.Linq;
using FenlaVexClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class XLWszystkoPLTests
    {
        static readonly string Srv = Services.Url("/wszystkopl");

        /// <summary>A device code the account owner has confirmed (owner null: not confirmed), valid for the seconds given.</summary>
        static string DeviceCode(string owner, int seconds = 600)
        {
            string code = "KOD" + Services.NewId();
            // The file holds the validity in seconds on its first line and the confirming owner on
            // the second; a null owner leaves that line empty, meaning not confirmed.
            File.WriteAllText(Services.DataPath("wszystkopl", "devices", code), seconds + "\n" + owner + "\n");
            return code;
        }

        static string Token(string column, string where, object value)
        {
            // Column and filter names go into the SQL text, while the value is passed as @p0;
            // Scalar gives null when no row matches.
            return (string)TestDb.Scalar("SELECT " + column + " FROM cdn.wszystkopltokeny WHERE " + where + " = @p0", value);
        }

        /// <summary>A signed-in account of its own: its access token.</summary>
        static string SignedIn(XLWszystkoPL client, string owner)
        {
            string code = DeviceCode(owner);
            Assert.Equal(1, client.GetAccessToken(Srv, code, TestDb.Use()));
            // The newest token row by wtk_id is taken as the one this sign-in just stored.
            return (string)TestDb.Scalar("SELECT wtk_accesstoken FROM cdn.wszystkopltokeny ORDER BY wtk_id DESC LIMIT 1");
        }

        [Fact]
        public void AConfirmedDeviceCodeGivesTokensKeptInTheDatabase_RefreshGivesANewOne_ADeletedSessionIsRefused()
        {
            var client = new XLWszystkoPL();
            string owner = "konto" + Services.NewId() + "@example.pl", cs = TestDb.Use(), devices;
            string access = SignedIn(client, owner), refresh = Token("wtk_refreshtoken", "wtk_accesstoken", access), received;

            Assert.Equal(1, client.GetConnectedDevices(Srv, access, cs, out devices));
            // The devices answer is a JSON array with exactly one entry, whose username is the
            // owner that confirmed the code.
            Assert.Equal(owner, (string)JArray.Parse(devices).Single()["username"]);

            // Refreshing returns a new access token stored in the same row as the refresh token.
            // The old access token is refused afterwards (0 at the next check).
            Assert.Equal(1, client.RefreshAccessToken(Srv, refresh, access, cs, out received));
            Assert.NotEqual(access, received);
            Assert.Equal(received, Token("wtk_accesstoken", "wtk_refreshtoken", refresh));
            Assert.Equal(0, client.GetConnectedDevices(Srv, access, cs, out devices));

            Assert.Equal(1, client.DeleteSession(Srv, received, cs));
            // DeleteSession removes the token row, so the lookup by refresh token finds nothing
            // and gives null.
            Assert.Null(Token("wtk_accesstoken", "wtk_refreshtoken", refresh));
            Assert.Equal(0, client.GetConnectedDevices(Srv, received, cs, out devices));
        }

        [Fact]
        public void ADeviceCodeNotConfirmedBeforeItExpiresGivesNoTokens()
        {
            long before = (long)TestDb.Scalar("SELECT count(*) FROM cdn.wszystkopltokeny");
            // A code valid for one second and never confirmed returns 0, and the token table keeps
            // the row count read just before.
            Assert.Equal(0, new XLWszystkoPL().GetAccessToken(Srv, DeviceCode(null, 1), TestDb.Use()));
            Assert.Equal(before, (long)TestDb.Scalar("SELECT count(*) FROM cdn.wszystkopltokeny"));
        }

        [Fact]
        public void AnOffersLife_SentWithTheProductsParameters_Updated_StatusesRetrieved_Deleted()
        {
            var client = new XLWszystkoPL();
            string cs = TestDb.Use(), access = SignedIn(client, "oferty" + Services.NewId() + "@example.pl"), message;
            int twr = Services.NewId(), red = Services.NewId(), glass = red + 1;
            TestDb.Scalar("INSERT INTO cdn.kgtslownik (kslo_id, kslo_wszystkoplid) VALUES (@p0, 501), (@p1, 502)", red, glass);
            // One goods item gets a parameter of each type 0 to 5, plus id 8 of type 2 with an
            // empty value; red and glass point at dictionary entries 501 and 502.
            TestDb.Scalar("INSERT INTO cdn.wszystkopltwrparametry (wtp_twrnumer, wtp_katid, wtp_parametrid, wtp_typ, wtp_wartosc) VALUES " +
                "(@p0, 7, 1, 1, '9.5'), (@p0, 7, 2, 2, '330'), (@p0, 7, 3, 3, @p1), (@p0, 7, 4, 4, '-20;90'), (@p0, 7, 5, 5, @p2), (@p0, 7, 6, 0, 'w kropki'), (@p0, 7, 8, 2, '')",
                twr, red + "," + glass, glass.ToString());

            // The price "29,99" is read as 29.99 (checked below), unlike ParameterCreator, where a
            // comma does not mark decimals.
            client.SendOffer("590", "KUBEK", 16, 1, twr, "Kubek", "Kubek ceramiczny", 7, "29,99", "23", "24h", "szt.", 10, "41,99", false, Srv, access, "", cs, 0, 0, "", "", "c1", "g1", "z1", "r1");
            int offer = (int)TestDb.Scalar("SELECT wof_ofertaid FROM cdn.wszystkoploferty WHERE wof_gidtyp = 16 AND wof_gidnumer = @p0", twr);
            // Re-reads the service's stored offer on every call, so each assertion sees the state
            // after the latest request.
            Func<JObject> held = () => JObject.Parse(File.ReadAllText(Services.DataPath("wszystkopl", "offers", offer + ".json")));
            // Traced: type 3 "red,glass" becomes [501,502], type 4 "-20;90" becomes from -20 to
            // 90, type 5 glass becomes 502, and id 8 with its empty value is left out.
            Assert.Equal("[{\"value\":9.5,\"id\":1},{\"value\":330,\"id\":2},{\"value\":[501,502],\"id\":3},{\"value\":{\"from\":-20,\"to\":90},\"id\":4},{\"value\":502,\"id\":5},{\"value\":\"w kropki\",\"id\":6}]",
                held()["parameters"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(29.99, (double)held()["price"]);

            Assert.Equal(1, client.UpdateOffer("active", 1, 0, "590", "KUBEK", 16, 1, twr, "Kubek 330 ml", "", 7, "29,99", "23", "24h", "szt.", 10, "41,99", true, Srv, access, "", cs, 0, 0, "", "", "", "", "", "", 0));
            Assert.Equal("Kubek 330 ml", (string)held()["title"]);
            // "19.50" and quantity 4 reach the service as 19.5 and 4, and the status argument
            // draft is also written to wof_status.
            Assert.Equal(1, client.UpdateOffer("draft", 1, 1, "590", "KUBEK", 16, 1, twr, "", "", 7, "19.50", "23", "", "", 4, "", true, Srv, access, "", cs, 0, 0, "", "", "", "", "", "", 1));
            Assert.Equal(new[] { 19.5, 4 }, new[] { (double)held()["price"], (double)held()["stockQuantity"] });
            Assert.Equal("draft", (string)TestDb.Scalar("SELECT wof_status FROM cdn.wszystkoploferty WHERE wof_ofertaid = @p0", offer));

            JObject ended = held();
            ended["status"] = "ended";
            // Marking the offer ended only in the service's file lets the test see
            // RetrieveStatuses copy that status into the database.
            File.WriteAllText(Services.DataPath("wszystkopl", "offers", offer + ".json"), ended.ToString());
            Assert.Equal(1, client.RetrieveStatuses(Srv, access, cs, offer.ToString(), twr.ToString(), "16", "KUBEK", 0, out message));
            Assert.Equal("ended", (string)TestDb.Scalar("SELECT wof_status FROM cdn.wszystkoploferty WHERE wof_ofertaid = @p0", offer));

            Assert.Equal(1, client.DeleteOffer(Srv, access, cs, out message, twr, 16, offer));
            Assert.Equal(0L, TestDb.Scalar("SELECT count(*) FROM cdn.wszystkoploferty WHERE wof_gidnumer = @p0", twr));
            // A second delete of the same offer returns 0 and sets a message naming its id; an
            // update after deletion also returns 0.
            Assert.Equal(0, client.DeleteOffer(Srv, access, cs, out message, twr, 16, offer));
            Assert.Equal("Nie ma oferty o id=" + offer + ".", message);
            Assert.Equal(0, client.UpdateOffer("", 1, 1, "590", "KUBEK", 16, 1, twr, "", "", 7, "1", "23", "", "", 1, "", false, Srv, access, "", cs, 0, 0, "", "", "", "", "", "", 1));
        }

        [Fact]
        public void CategoriesOverTwoPages_TheOffersLists_AndACategorysParametersWithTheirDictionaryValues()
        {
            var client = new XLWszystkoPL();
            string cs = TestDb.Use(), access = SignedIn(client, "kategorie" + Services.NewId() + "@example.pl");
            // The ids are consecutive from one new id so they stay unique across runs; colour is
            // used both as a parameter id and as the id of its only dictionary value.
            int root = Services.NewId(), leaf = root + 1, colour = root + 2, twr = root + 3;
            File.WriteAllText(Services.DataPath("wszystkopl", "categories", "1.json"), "[{\"id\": " + root + ", \"name\": \"Dom\", \"parentId\": null}]");
            File.WriteAllText(Services.DataPath("wszystkopl", "categories", "2.json"), "[{\"id\": " + leaf + ", \"name\": \"Kubki\", \"parentId\": " + root + "}]");
            File.WriteAllText(Services.DataPath("wszystkopl", "parameters.json"), "{\"shippingTariffs\": [{\"id\": \"c" + root + "\", \"name\": \"Kurier\"}]}");
            File.WriteAllText(Services.DataPath("wszystkopl", "categoryparameters", leaf + ".json"), "[{\"id\": " + colour + ", \"name\": \"Kolor\", \"type\": 3, " +
                "\"values\": [{\"id\": " + colour + ", \"name\": \"czerwony\"}]}, {\"id\": " + (colour + 1) + ", \"name\": \"Pojemność\", \"type\": 2}]");
            // A stored parameter from category 1 for the same goods; the aggregate at 452 lists
            // only the leaf's two parameters, so this row is gone afterwards.
            TestDb.Scalar("INSERT INTO cdn.wszystkopltwrparametry (wtp_twrnumer, wtp_katid, wtp_parametrid, wtp_wartosc) VALUES (@p0, 1, 1, 'z innej kategorii')", twr);

            // The last argument 2 matches the two page files 1.json and 2.json; the leaf's parent
            // id from page 2 must end up as wkt_rodzicid.
            client.GetCategories(Srv, access, cs, 2);
            client.GetParameters(Srv, access, cs);
            client.GetCategoriesParameters(Srv, cs, twr, leaf);
            TestDb.Scalar("UPDATE cdn.wszystkopltwrparametry SET wtp_wartosc = 'x' WHERE wtp_twrnumer = @p0 AND wtp_parametrid = @p1", twr, colour);
            // The second call keeps the value x set in between, as 452 shows, while the parameter
            // without values is stored with an empty value.
            client.GetCategoriesParameters(Srv, cs, twr, leaf);

            Assert.Equal(root, (int)TestDb.Scalar("SELECT wkt_rodzicid FROM cdn.wszystkoplkategorie WHERE wkt_id = @p0 AND wkt_nazwa = 'Kubki'", leaf));
            Assert.Equal("Kurier", (string)TestDb.Scalar("SELECT wpa_nazwa FROM cdn.wszystkoplparametry WHERE wpa_lista = 'shippingTariffs' AND wpa_id = @p0", "c" + root));
            Assert.Equal(colour + ":3:x|" + (colour + 1) + ":2:", (string)TestDb.Scalar("SELECT string_agg(wtp_parametrid || ':' || wtp_typ || ':' || wtp_wartosc, '|' ORDER BY wtp_parametrid) " +
                "FROM cdn.wszystkopltwrparametry WHERE wtp_twrnumer = @p0", twr));
            Assert.Equal("czerwony", (string)TestDb.Scalar("SELECT string_agg(kslo_nazwa, '|') FROM cdn.kgtslownik WHERE kslo_wszystkoplid = @p0 AND kslo_wszystkoplparametrid = @p0", colour));
            // An unknown category id -1 makes GetCategoriesParameters throw.
            Assert.Throws<Exception>(() => client.GetCategoriesParameters(Srv, cs, twr, -1));
        }
    }
}
