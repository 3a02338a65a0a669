/*
 * Runs XLSynchro's import and export for e-shop branches against a shop service that keeps its
 * data in files under Stand.Services. Shop writes the branch's config row and a shop directory
 * whose toerp.xml holds what the import receives; the export writes files into the shop's fromerp
 * folder. The import tests run ImportXml twice, editing toerp.xml in between to check what a
 * repeated import does. Results are checked with SQL on the written rows and on the branch's log
 * text from Stand.Log.
 */
using System;
using System.IO;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.Synchro;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class EShopTests
    {
        /// <summary>An e-shop branch with its shop registered in the e-shop stand-in; the shop holds toErp.</summary>
        static int Shop(string toErp, int delivery)
        {
            // Random.Next excludes its upper bound, so ids run from 100000 to 999998. This makes
            // it unlikely that two tests share a shop directory or pck_isklepid.
            int shop = new Random().Next(100000, 999999);
            // The values line up with the columns: shop id, hash "h" + id, service address, 1, 16,
            // the delivery argument as pck_exptwgnumer, then 1.
            int branch = Stand.Branch(BranchType.EShop, ", pck_isklepid, pck_isklephash, pck_asserwer, pck_zampotwierdzaj, pck_exptwgtyp, pck_exptwgnumer, pck_impzamxml",
                ", " + shop + ", 'h" + shop + "', 'http://" + Stand.Server + "/shopsrv', 1, 16, " + delivery + ", 1");
            string dir = Directory.CreateDirectory(Path.Combine(Stand.Services, "eshop", shop.ToString())).FullName;
            // The first line matches the hash written to pck_isklephash.
            File.WriteAllLines(Path.Combine(dir, "shop.txt"), new[] { "h" + shop, "SKLEP" + shop, "1234", "Sklep" });
            File.WriteAllText(Path.Combine(dir, "toerp.xml"), toErp);
            TestDb.Scalar("INSERT INTO cdn.picorelacje (pcr_id, pcr_obinumer, pcr_obi2typ, pcr_obi2numer) VALUES (@p0, 3, 736, 5)", branch);
            return branch;
        }

        /// <summary>
        /// Each import gets a fresh session row, and its id is passed to ImportXml.
        /// </summary>
        static int Session() { return Stand.Int("INSERT INTO cdn.sesje (ses_opeident) VALUES ('ADMIN') RETURNING ses_sesjaid"); }

        [Fact]
        public void ImportXml_EShop_WritesWhatTheShopHoldsOnceThroughTheApi()
        {
            int product = Stand.Int("INSERT INTO cdn.twrkarty (twr_kod, twr_nazwa) VALUES ('KUBEK', 'Kubek') RETURNING twr_gidnumer");
            int delivery = Stand.Int("INSERT INTO cdn.twrkarty (twr_kod, twr_nazwa, twr_typ) VALUES ('DOSTAWA', 'Dostawa', 4) RETURNING twr_gidnumer");
            int known = Stand.Int("INSERT INTO cdn.kntkarty (knt_akronim) VALUES (@p0) RETURNING knt_gidnumer", "ZNANY" + product);
            // The product number is reused as the binary-data id. The consent's attachment link is
            // later expected to point at it.
            int group = product;
            string kind = Guid.NewGuid().ToString(), version = Guid.NewGuid().ToString(), attachment = Guid.NewGuid().ToString();
            // The picolog row ties the attachment GUID to that number, and the same GUID is sent
            // as the consent version's ZDP VerID.
            TestDb.Scalar("INSERT INTO cdn.picolog (pcl_pckid, pcl_obityp, pcl_obinumer, pcl_obiektguid) VALUES (0, -14400, @p0, @p1); " +
                "INSERT INTO cdn.danebinarne (dab_id, dab_dbgid) VALUES (@p0, @p0)", group, attachment);
            // Whole seconds from the fixed base date to today fill the order's and the complaint's
            // time attributes.
            int seconds = (int)(DateTime.Today - new DateTime(2000, 1, 1)).TotalSeconds;
            string address = "KntNazwa1=\"Jan Kowalski\" KntNazwa2=\"\" KntUlica=\"Polna\" KntNrBudynek=\"5\" KntKodP=\"30-001\" KntMiasto=\"Kraków\" KntNIP=\"\" " +
                "KntDocNazwa1=\"Jan Kowalski\" KntDocNazwa2=\"\" KntDocUlica=\"Morska 1\" KntDocKodP=\"80-001\" KntDocMiasto=\"Gdańsk\" KntDocTelefon=\"123\"";
            // The shop data holds the sync marker 77, a PTW entry mapping shop id 502 to the known
            // customer, and a consent kind with texts in two languages. It also has a new customer
            // 501 with a contact person and an accepted consent, an address for 502 and order 701
            // with a product line of 40 and a delivery line of 15. A complaint on element 801
            // names defect 9 from the dictionary.
            int branch = Shop("<ROOT><INFOBLOK TSSynchrKnt=\"77\"/><PTW Typ=\"7\" ID=\"502\" GIDNumer=\"" + known + "\"/>" +
                "<ZGDI><ZGD ID=\"" + kind + "\" VerID=\"" + version + "\" Kategoria=\"1\" DataOd=\"2024-01-02\"><ZGDJI><ZGDJ JezykID=\"1\" Nazwa=\"Marketing\" Tresc=\"Zgoda\"/>" +
                "<ZGDJ JezykID=\"2\" Nazwa=\"Marketing EN\" Tresc=\"Consent\"/></ZGDJI></ZGD></ZGDI>" +
                "<KNTI><KNT ID=\"501\" Nazwa1=\"Jan Kowalski\" Ulica=\"Polna\" NrBudynek=\"5\" NrLokal=\"3\" Miasto=\"Kraków\" KodP=\"30-001\" NIP=\"\" Email=\"jan@example.com\" Typ=\"0\">" +
                "<KNTP><KNTO LoginID=\"601\" LoginImie=\"Jan\" LoginNaz=\"Kowalski\" LoginEmail=\"jan@example.com\" LoginTel=\"123\">" +
                "<ZGD VerID=\"" + version + "\" Stan=\"1\" Data=\"2024-01-03\" IP=\"10.0.0.1\"><ZDPI><ZDP VerID=\"" + attachment + "\"/></ZDPI></ZGD></KNTO></KNTP></KNT></KNTI>" +
                "<KNAI><KNA ID=\"502\" Nazwa=\"Znany\" Nazwa2=\"\" Ulica=\"Leśna 2\" KodP=\"00-001\" Miasto=\"Warszawa\"/></KNAI>" +
                "<ZAMI><ZAM ID=\"701\" KntID=\"501\" DataWys=\"" + seconds + "\" FormaPlID=\"3\" FormaPl=\"Przelew\" Waluta=\"PLN\" Typ=\"0\" Dokument=\"FS\" " + address + ">" +
                "<ZAE EID=\"801\" TwrID=\"" + product + "\" TwrNazwa=\"Kubek\" Ilosc=\"2\" Wartosc=\"40.00\" JM=\"szt\" JMZ=\"szt\"/>" +
                "<ZAE EID=\"802\" TwrID=\"-1\" TwrNazwa=\"Dostawa\" Ilosc=\"1\" Wartosc=\"15.00\"/></ZAM></ZAMI>" +
                "<REDI><RED RekSlownikID=\"2\" RekTypID=\"1\" RekJezykID=\"1\" RekNazwa=\"Naprawa\"/><RED RekSlownikID=\"9\" RekTypID=\"2\" RekJezykID=\"1\" RekNazwa=\"Pęknięcie\"/></REDI>" +
                "<REKI><REK RekID=\"1001\" RekZamID=\"701\" RekZamElemID=\"801\" RekIlosc=\"1\" RekDataWys=\"" + seconds + "\" RekKntID=\"501\" RekDataWady=\"" + seconds +
                "\" RekDefektID=\"9\" RekWiad=\"Pęknięty\" RekZadID=\"2\" RekStatusID=\"0\" RekTwrID=\"" + product + "\"/></REKI></ROOT>", delivery);

            // Returns the new log's id, and the log text is shown when the check fails.
            int log = new XLSynchro().ImportXml(TestDb.Use(), Session(), branch, (int)SynchroMode.Manual, "", 0);

            Assert.True(log > 0, Stand.Log(branch));
            Assert.Equal(0L, TestDb.Scalar("SELECT count(*) FROM cdn.picologwpisy WHERE pcw_pcnid = @p0 AND pcw_status >= 2", log));
            // The new customer's acronym is "ES" + branch + "-" + shop id (branch 12 gives
            // "ES12-501"). Street, building and flat are joined as "street 5/3", and the card is
            // flagged with knt_esklep 1.
            int customer = Stand.Int("SELECT knt_gidnumer FROM cdn.kntkarty WHERE knt_akronim = @p0 AND knt_ulica = 'Polna 5/3' AND knt_esklep = 1", "ES" + branch + "-501");
            Assert.Equal(77, Stand.Int("SELECT pcl_wartosc FROM cdn.picolog WHERE pcl_pckid = @p0 AND pcl_obityp = -1 AND pcl_obiektnazwa = 'TSSynchrKnt'", branch));
            // Through the PTW mapping, address 502 is attached to the existing customer.
            Assert.Equal("Leśna 2", TestDb.Scalar("SELECT kna_ulica FROM cdn.kntadresy WHERE kna_kntnumer = @p0", known));
            int consent = Stand.Int("SELECT z.zgo_id FROM cdn.zgody z JOIN cdn.kntosoby o ON o.kns_kntnumer = z.zgo_obinumer AND o.kns_kntlp = z.zgo_obilp " +
                "JOIN cdn.picolog l ON l.pcl_obinumer = z.zgo_rodzajzgody AND l.pcl_obiektguid = @p1 WHERE o.kns_kntnumer = @p0 AND o.kns_imie = 'Jan'", customer, version);
            Assert.Equal("Consent", TestDb.Scalar("SELECT tlm_tekst FROM cdn.slwtlumaczenia t JOIN cdn.zgody z ON z.zgo_rodzajzgody = t.tlm_slwid WHERE z.zgo_id = @p0 AND tlm_jezyk = 2 AND tlm_pole = 3", consent));
            Assert.Equal(group, Stand.Int("SELECT dao_dabid FROM cdn.daneobiekty WHERE dao_obityp = 6560 AND dao_obinumer = @p0", consent));
            // The KntDoc* attributes become the customer's shipping address.
            Assert.Equal("Gdańsk", TestDb.Scalar("SELECT kna_miasto FROM cdn.kntadresy WHERE kna_kntnumer = @p0 AND kna_wysylkowy = 1", customer));
            // FormaPlID 3 from the shop is stored as zan_formapl 5.
            int order = Stand.Int("SELECT zan_gidnumer FROM cdn.zamnag WHERE zan_pckid = @p0 AND zan_odddokid = 701 AND zan_kntnumer = @p1 AND zan_stan = 2 AND zan_formapl = 5", branch, customer);
            // 40.00 + 15.00 = 55.
            Assert.Equal(55m, TestDb.Scalar("SELECT sum(zae_wartosc) FROM cdn.zamelem WHERE zae_gidnumer = @p0", order));
            Assert.Contains("\t960\t" + order + "\t", File.ReadAllText(Path.Combine(Stand.Dir, "binary", "index.txt")));
            // The complaint is keyed by branch and shop id, and its reason is the dictionary name
            // for defect 9.
            Assert.Equal("ZS-", ((string)TestDb.Scalar("SELECT rln_zamowienie FROM cdn.reklnag r JOIN cdn.reklelem e ON e.rle_rlnid = r.rln_id " +
                "WHERE rln_zewnetrznysys = @p0 AND rln_zewnetrznyid = 1001 AND rle_przyczyna = 'Pęknięcie' AND rle_zadanie > 0", branch)).Substring(0, 3));

            string held = Path.Combine(Stand.Services, "eshop", TestDb.Scalar("SELECT pck_isklepid FROM cdn.picokonfig WHERE pck_picoid = @p0", branch).ToString(), "toerp.xml");
            // Switching the consent state from 1 to 0 before re-importing the same order and
            // complaint.
            File.WriteAllText(held, File.ReadAllText(held).Replace("Stan=\"1\"", "Stan=\"0\""));
            new XLSynchro().ImportXml(TestDb.Use(), Session(), branch, (int)SynchroMode.Manual, "", 0);

            // The repeat adds no second order or complaint and logs that order 701 was already
            // added. The consent gets a withdrawal date.
            Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM cdn.zamnag WHERE zan_pckid = @p0 AND zan_odddokid = 701", branch));
            Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM cdn.reklnag WHERE rln_zewnetrznysys = @p0", branch));
            Assert.Contains("Zamówienie o ID=701 zostało już dodane", Stand.Log(branch));
            Assert.True(Stand.Int("SELECT zgo_datawycofania FROM cdn.zgody WHERE zgo_id = @p0", consent) > 0);
        }

        [Fact]
        public void ImportXml_EShop_CustomerByNumberAddressWithoutName2NetShipping_BrokenOrderNotLeftOpen()
        {
            int product = Stand.Int("INSERT INTO cdn.twrkarty (twr_kod, twr_nazwa) VALUES ('KUBEK', 'Kubek') RETURNING twr_gidnumer");
            int delivery = Stand.Int("INSERT INTO cdn.twrkarty (twr_kod, twr_nazwa, twr_typ) VALUES ('DOSTAWA', 'Dostawa', 4) RETURNING twr_gidnumer");
            int known = Stand.Int("INSERT INTO cdn.kntkarty (knt_akronim) VALUES (@p0) RETURNING knt_gidnumer", "ZNANY" + product);
            // {0} is the order id and {1} the element id. The order sends shipping cost 12.30 and
            // has no Nazwa2 or building number in its address.
            string order = "<ZAMI><ZAM ID=\"{0}\" KntID=\"511\" FormaPlID=\"3\" FormaPl=\"Przelew\" Waluta=\"PLN\" Typ=\"1\" Dokument=\"FS\" KosztPrzesylki=\"12.30\" " +
                "KntNazwa1=\"Jan Kowalski\" KntUlica=\"Polna\" KntKodP=\"30-001\" KntMiasto=\"Kraków\" KntDocNazwa1=\"Jan Kowalski\" KntDocUlica=\"Morska 1\" KntDocKodP=\"80-001\" KntDocMiasto=\"Gdańsk\">" +
                "<ZAE EID=\"{1}\" TwrID=\"" + product + "\" TwrNazwa=\"Kubek\" Ilosc=\"2\" Wartosc=\"40.00\" JM=\"szt\" JMZ=\"szt\"/></ZAM></ZAMI>";
            // Customer 511 carries the known customer's GIDNumer, so it is matched to that card
            // instead of creating a new one.
            int branch = Shop("<ROOT><INFOBLOK/><KNTI><KNT ID=\"511\" GIDNumer=\"" + known + "\" Nazwa1=\"Jan Kowalski\" Ulica=\"Polna\" NrBudynek=\"5\" Miasto=\"Kraków\" KodP=\"30-001\" NIP=\"\" Email=\"\"/></KNTI>" +
                "<KNAI><KNA ID=\"511\" Nazwa=\"Jan\" Ulica=\"Leśna 2\" KodP=\"00-001\" Miasto=\"Warszawa\"/></KNAI>" + string.Format(order, 711, 811) + "</ROOT>", delivery);

            int log = new XLSynchro().ImportXml(TestDb.Use(), Session(), branch, (int)SynchroMode.Manual, "", 0);

            Assert.True(log > 0, Stand.Log(branch));
            Assert.Equal(known, Stand.Int("SELECT pcl_obinumer FROM cdn.picolog WHERE pcl_pckid = @p0 AND pcl_obityp = 32 AND pcl_obiektid = 511", branch));
            // With no flat number the street becomes "street 5".
            Assert.Equal("Polna 5", TestDb.Scalar("SELECT knt_ulica FROM cdn.kntkarty WHERE knt_gidnumer = @p0", known));
            Assert.Equal("Leśna 2", TestDb.Scalar("SELECT kna_ulica FROM cdn.kntadresy WHERE kna_kntnumer = @p0 AND kna_miasto = 'Warszawa'", known));
            // For the sent shipping cost of 12.30, the delivery line holds 10.
            Assert.Equal(10m, TestDb.Scalar("SELECT zae_wartosc FROM cdn.zamelem JOIN cdn.zamnag ON zan_gidnumer = zae_gidnumer WHERE zan_pckid = @p0 AND zan_odddokid = 711 AND zae_twrnumer = @p1", branch, delivery));

            string held = Path.Combine(Stand.Services, "eshop", TestDb.Scalar("SELECT pck_isklepid FROM cdn.picokonfig WHERE pck_picoid = @p0", branch).ToString(), "toerp.xml");
            // Element id "x" is not a number, so adding order 712 fails.
            File.WriteAllText(held, "<ROOT><INFOBLOK/>" + string.Format(order, 712, "x") + "</ROOT>");
            new XLSynchro().ImportXml(TestDb.Use(), Session(), branch, (int)SynchroMode.Manual, "", 0);

            Assert.Contains("Błąd podczas dodawnia zamówienia o ID=712", Stand.Log(branch));
            // The failed order leaves no header behind for the known customer.
            Assert.Equal(0L, TestDb.Scalar("SELECT count(*) FROM cdn.zamnag WHERE zan_kntnumer = @p0 AND zan_odddokid = 712", known));
        }

        [Fact]
        public void ExportXml_EShop_SendsTheExportToTheShop()
        {
            // An empty ROOT and delivery 0 are enough for the export.
            int branch = Shop("<ROOT/>", 0);
            string shop = TestDb.Scalar("SELECT pck_isklepid FROM cdn.picokonfig WHERE pck_picoid = @p0", branch).ToString();

            Assert.Equal(0, new XLSynchro().ExportXml(TestDb.Use(), branch, 0, (int)SynchroMode.Manual, 0));

            // The export counts as sent when any file in the shop's fromerp folder names this shop
            // in SKLEPID.
            string[] sent = Directory.GetFiles(Path.Combine(Stand.Services, "eshop", shop, "fromerp"));
            Assert.Contains(sent, f => File.ReadAllText(f).Contains("SKLEPID=\"" + shop + "\""));
        }
    }
}
