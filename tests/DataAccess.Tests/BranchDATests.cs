/*
 * Tests BranchDA, which stores every branch kind as a cdn.picokonfig row, through write, read,
 * change and delete cycles for each branch class. Referenced rows such as centres, storages,
 * groups, prices and series are made with Ref helpers and loaded through their own DA classes
 * before InsertBranch. The tests pin path handling: Optima adds exactly one trailing backslash on
 * insert, while XL, XLClient and Altum keep the path as given on insert and add it on update.
 * Selects for a missing or differently typed id return an object with PicoID 0, and
 * CheckBranchType then gives null. The last tests cover the synchronizable filter, failing writes,
 * and DBText running in a transaction.
 */
using System;
using System.Linq;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using Dalnerix.LORDAVEL.Offline.Tests;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Tests
{
    public class BranchDATests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test starts with TestDb.Use pointing
        /// the data layer at the test database.
        /// </summary>
        public BranchDATests() { TestDb.Use(); }

        [Fact]
        public void OptimaBranchIsWrittenReadChangedAndDeleted()
        {
            var b = new OptimaBranch();
            b.Centre = CentreDA.SelectCentre(Ref.Centre("OPT-C", 1));
            b.MainStorage = StorageDA.SelectStorage(Ref.Storage("OPT-M", 1));
            b.ReturnStorage = StorageDA.SelectStorage(Ref.Storage("OPT-Z", 1));
            b.OrderStorage = StorageDA.SelectStorage(Ref.Storage("OPT-O", 1));
            // A doubled trailing backslash comes back as a single one (502), and the archive path
            // without one gains it (503).
            b.ExchangeDirectory = @"C:\Wymiana\\";
            b.ArchivePath = @"C:\Archiwum";
            b.ContractorImportGroup = ContractorGroupDA.SelectContractorGroup(-32, Ref.KntGroup(101, "OPT-KI"));
            b.PriceListProductGroup = ProductGroupDA.SelectProductGroup(-16, Ref.TwrGroup(101, "OPT-TG"));
            b.PriceListSourcePrice = PriceDA.SelectSourcePrice(Ref.Price(11, "Hurtowa"));
            b.PriceListAutonomousPriceAsDefault = true;
            b.PriceListExportType = ExportType.Full;
            b.PakSeries = PakSeriesDA.SelectPakSeries(Ref.Series("OPT"));
            b.LockMask = OptimaBranchLockOption.SalePriceChange | OptimaBranchLockOption.OrderPriceChange;
            // The date part of these values is not kept; only the time of day is compared after
            // reading.
            b.AutoSynchroPaymentExceptionFrom = new DateTime(1990, 1, 1, 8, 30, 0);
            b.AutoSynchroPaymentExceptionTo = new DateTime(1990, 1, 1, 17, 45, 0);
            b.FsFromPaDayCount = 14;

            int id = BranchDA.InsertBranch(b);
            Assert.True(id > 0);
            Assert.Equal(BranchType.Optima, BranchDA.CheckBranchType(id));
            var r = BranchDA.SelectOptimaBranch(id);
            Assert.Equal("OPT-C", r.BranchName);
            Assert.Equal(5, r.CompanyId);
            Assert.Equal(SynchroStatus.None, r.LastSynchroStatus);
            Assert.Equal(@"C:\Wymiana\", r.ExchangeDirectory);
            Assert.Equal(@"C:\Archiwum\", r.ArchivePath);
            Assert.Equal(new[] { "OPT-M", "OPT-Z", "OPT-O" }, new[] { r.MainStorage.Code, r.ReturnStorage.Code, r.OrderStorage.Code });
            Assert.Equal("OPT-KI", r.ContractorImportGroup.Acronym);
            Assert.Equal("OPT-TG", r.PriceListProductGroup.Code);
            Assert.Equal("Hurtowa", r.PriceListSourcePrice.Name);
            Assert.True(r.PriceListAutonomousPriceAsDefault);
            Assert.Equal(ExportType.Full, r.PriceListExportType);
            Assert.Equal("OPT", r.PakSeries.Name);
            // The two lock flags combine into one mask that is read back equal.
            Assert.Equal(b.LockMask, r.LockMask);
            Assert.Equal(new TimeSpan(8, 30, 0), r.AutoSynchroPaymentExceptionFrom.TimeOfDay);
            Assert.Equal(new TimeSpan(17, 45, 0), r.AutoSynchroPaymentExceptionTo.TimeOfDay);
            Assert.Equal(14, r.FsFromPaDayCount);

            r.ExchangeDirectory = @"D:\Inny";
            r.ContractorExport = false;
            r.DetailedLogging = true;
            r.State = BranchState.Exported;
            // UpdateBranch returns the branch id when a row was changed, and 0 when none matched
            // (see 721).
            Assert.Equal(id, BranchDA.UpdateBranch(r));
            var c = BranchDA.SelectOptimaBranch(id);
            Assert.Equal(@"D:\Inny\", c.ExchangeDirectory);
            Assert.False(c.ContractorExport);
            Assert.True(c.DetailedLogging);
            Assert.Equal(BranchState.Exported, c.State);
            Assert.Contains(BranchDA.SelectAllOptimaBranches(), x => x.PicoID == id);

            BranchDA.DeleteBranch(id);
            // A deleted branch reads back as an object with PicoID 0 rather than null.
            Assert.Equal(0, BranchDA.SelectOptimaBranch(id).PicoID);
            Assert.Null(BranchDA.CheckBranchType(id));
        }

        [Fact]
        public void XLBranchKeepsItsPathsOnInsertAndNormalisesThemOnUpdate()
        {
            var b = new XLBranch();
            b.Centre = CentreDA.SelectCentre(Ref.Centre("XL-C", 3));
            b.ExchangeDirectory = @"C:\XL";
            b.ContractorExportGroup = ContractorGroupDA.SelectContractorGroup(-32, Ref.KntGroup(102, "XL-KE"));
            b.PakSeries = PakSeriesDA.SelectPakSeries(Ref.Series("XLS"));
            b.SaleExportType = ExportType.Full;
            b.LockMask = XlBranchLockOption.SynchroErrorMM;

            int id = BranchDA.InsertBranch(b);
            var r = BranchDA.SelectXLBranch(id);
            Assert.Equal(XlBranchLockOption.SynchroErrorMM, r.LockMask);
            Assert.Equal(id, r.PicoID);
            // On insert the XL directory is kept without a trailing backslash, while ExchangePath
            // is built as the directory plus od_ and the centre name plus .xlo.
            Assert.Equal(@"C:\XL", r.ExchangeDirectory);
            Assert.Equal(@"C:\XL\od_XL-C.xlo", r.ExchangePath);
            Assert.Equal("XL-KE", r.ContractorExportGroup.Acronym);
            Assert.Equal("XLS", r.PakSeries.Name);
            Assert.Equal(ExportType.Full, r.SaleExportType);
            // Reading an XL id as an Optima branch finds nothing, giving PicoID 0.
            Assert.Equal(0, BranchDA.SelectOptimaBranch(id).PicoID);

            r.ArchivePath = @"E:\Arch\\";
            // An empty ContractorGroup clears the export group, read back as GidNumer 0.
            r.ContractorExportGroup = new ContractorGroup();
            r.MmBuffer = true;
            r.LockMask = XlBranchLockOption.SynchroErrorDoc;
            Assert.Equal(id, BranchDA.UpdateBranch(r));
            var c = BranchDA.SelectXLBranch(id);
            // Update adds the trailing backslash that insert left off, and reduces the doubled one
            // in the archive path to one.
            Assert.Equal(@"C:\XL\", c.ExchangeDirectory);
            Assert.Equal(@"E:\Arch\", c.ArchivePath);
            Assert.Equal(0, c.ContractorExportGroup.GidNumer);
            Assert.True(c.MmBuffer);
            Assert.Equal(XlBranchLockOption.SynchroErrorDoc, c.LockMask);
            Assert.Contains(BranchDA.SelectAllXLBranches(), x => x.PicoID == id);
            BranchDA.DeleteBranch(id);
        }

        [Fact]
        public void XLClientBranchIsWrittenReadChangedAndDeleted()
        {
            var b = new XLClientBranch();
            b.Centre = CentreDA.SelectCentre(Ref.Centre("XLK-C", 0));
            b.ExchangeDirectory = @"C:\Klient";
            b.AutoSynchroServer = "SERWER";
            int id = BranchDA.InsertBranch(b);
            // Without an id, SelectXLClientBranch returns a branch of type XLClient.
            Assert.Equal(BranchType.XLClient, BranchDA.SelectXLClientBranch().BranchType);
            var r = BranchDA.SelectAllXLClientBranches().Single(x => x.PicoID == id);
            // A client branch's exchange file uses the dla_ prefix where the XL branch uses od_.
            Assert.Equal(@"C:\Klient\dla_XLK-C.xlo", r.ExchangePath);
            Assert.Equal("SERWER", r.AutoSynchroServer);

            r.ArchivePath = @"C:\KlientArch";
            r.SynchroState = SynchroState.Import;
            Assert.Equal(id, BranchDA.UpdateBranch(r));
            var c = BranchDA.SelectAllXLClientBranches().Single(x => x.PicoID == id);
            Assert.Equal(@"C:\Klient\", c.ExchangeDirectory);
            Assert.Equal(@"C:\KlientArch\", c.ArchivePath);
            Assert.Equal(SynchroState.Import, c.SynchroState);
            BranchDA.DeleteBranch(id);
            Assert.DoesNotContain(BranchDA.SelectAllXLClientBranches(), x => x.PicoID == id);
        }

        [Fact]
        public void AltumBranchIsWrittenReadAndChanged()
        {
            var b = new AltumBranch();
            b.Centre = CentreDA.SelectCentre(Ref.Centre("ALT-C", 5));
            b.ExchangeDirectory = @"C:\Altum";
            b.PriceListExport = false;
            int id = BranchDA.InsertBranch(b);
            var r = BranchDA.SelectAltumBranch(id);
            Assert.Equal(@"C:\Altum", r.ExchangeDirectory);
            Assert.False(r.PriceListExport);
            Assert.Equal(BranchType.Altum, BranchDA.CheckBranchType(id));

            r.ExchangeDirectory = @"C:\Altum2";
            r.PriceListExport = true;
            r.SaleExport = false;
            Assert.Equal(id, BranchDA.UpdateBranch(r));
            var c = BranchDA.SelectAllAltumBranches().Single(x => x.PicoID == id);
            Assert.Equal(@"C:\Altum2\", c.ExchangeDirectory);
            Assert.True(c.PriceListExport);
            Assert.False(c.SaleExport);
            BranchDA.DeleteBranch(id);
        }

        [Fact]
        public void MobileSalesBranchIsReadAndChanged()
        {
            // The mobile branch row is written with Ref.Branch, not InsertBranch;
            // SelectMobileSalesBranch then reads the stored paths, series and time.
            int id = Ref.Branch((short)BranchType.MobileSales, Ref.Centre("MOB-C", 4));
            Ref.Series("MOB");
            var r = BranchDA.SelectMobileSalesBranch(id);
            Assert.Equal(@"C:\Mob\", r.ExchangeDirectory);
            Assert.Equal("MOB", r.PakSeries.Name);
            Assert.Equal(new TimeSpan(9, 0, 0), r.AutoSynchroPaymentExceptionFrom.TimeOfDay);

            r.ArchivePath = @"C:\MobArch";
            r.GroupExport = true;
            Assert.Equal(id, BranchDA.UpdateBranch(r));
            var c = BranchDA.SelectAllMobileSalesBranches().Single(x => x.PicoID == id);
            Assert.Equal(@"C:\MobArch\", c.ArchivePath);
            Assert.True(c.GroupExport);
            BranchDA.DeleteBranch(id);
        }

        [Fact]
        public void EShopBranchIsWrittenReadChangedAndDeleted()
        {
            var b = new EShopBranch();
            b.Centre = CentreDA.SelectCentre(Ref.Centre("ESK-C", 2));
            b.PriceListPictureAttribute = PictureAttributeDA.SelectPictureAttribute(Ref.Picture("ESK-Zdjęcie", 8));
            b.DeliveryCostService = ServiceDA.SelectService(16, Ref.Service("ESK-DOST", 4));
            b.PriceListCurrentPrice = PriceDA.SelectSourcePrice(Ref.Price(12, "Detal"));
            b.PriceListPreviousPrice = PriceDA.SelectPreviousPrice(Ref.Price(13, "Poprz"));
            b.CertFingerprint = "AB:CD";
            b.StorageStateExport = true;
            int id = BranchDA.InsertBranch(b);
            var r = BranchDA.SelectEShopBranch(id);
            Assert.Equal("ESK-Zdjęcie", r.PriceListPictureAttribute.Name);
            Assert.Equal("ESK-DOST", r.DeliveryCostService.Code);
            Assert.Equal("Detal", r.PriceListCurrentPrice.Name);
            Assert.Equal("Poprz", r.PriceListPreviousPrice.Name);
            Assert.Equal("AB:CD", r.CertFingerprint);
            Assert.True(r.StorageStateExport);
            Assert.Equal(id, Convert.ToInt32(r.Config["pck_picoid"]));

            TestDb.Scalar("UPDATE cdn.picokonfig SET pck_autoexpgrup = 1, pck_autoexpknt = 1, pck_isklepid = 4711, pck_isklephash = 'h4711' WHERE pck_picoid = @p0", id);
            // Setting pck_autoexpgrup and pck_autoexpknt gives ExportOptionMask 516 (4 + 512). The
            // copy constructor carries that mask, the shop id and the hash.
            Assert.Equal(4 + 512, BranchDA.SelectEShopBranch(id).ExportOptionMask);
            var copy = new EShopBranch(BranchDA.SelectEShopBranch(id));
            Assert.Equal(new object[] { 4 + 512, 4711, "h4711" }, new object[] { copy.ExportOptionMask, copy.ISklepId, copy.Hash });

            // Previous price 0 clears the previous price; it then reads back with the name <Brak>.
            r.PriceListPreviousPrice = PriceDA.SelectPreviousPrice(0);
            r.StorageStateExport = false;
            Assert.Equal(id, BranchDA.UpdateBranch(r));
            var c = BranchDA.SelectAllEShopBranches().Single(x => x.PicoID == id);
            Assert.Equal("<Brak>", c.PriceListPreviousPrice.Name);
            Assert.False(c.StorageStateExport);

            // With no picorelacje rows for the branch, filling the mapping throws.
            Assert.Throws<Exception>(() => c.FILL_TABLEIMALL_XL_MAPPING(id));
            // Relation 5 points at nazwy 976/13, so delivery 5 maps to Kurier; relation 6 carries
            // pcr_obi2numer 2, which is what payment 6 returns.
            TestDb.Scalar("INSERT INTO cdn.picorelacje (pcr_id, pcr_obinumer, pcr_obi2typ, pcr_obi2numer) VALUES (@p0, 5, 976, 13), (@p0, 6, 736, 2)", id);
            TestDb.Scalar("INSERT INTO cdn.nazwy VALUES (976, 13, 'Kurier')");
            TestDb.Scalar("INSERT INTO cdn.konfig VALUES (736, 13, 'Przelew')");
            c.FILL_TABLEIMALL_XL_MAPPING(id);
            Assert.Equal("Kurier", c.GET_TABLEISHOP_XL_MAPPING_DELIVERY(5));
            Assert.Equal(2, c.GET_TABLEISHOP_XL_MAPPING_PAYMENT(6));
            BranchDA.DeleteBranch(id);
            Assert.Equal(0, BranchDA.SelectEShopBranch(id).PicoID);
        }

        [Fact]
        public void IMall24BranchIsReadNotInserted()
        {
            // InsertBranch stores nothing for an IMall24Branch and returns 0, so the branch row is
            // made with Ref.Branch and filled with an update.
            Assert.Equal(0, BranchDA.InsertBranch(new IMall24Branch()));
            int id = Ref.Branch((short)BranchType.iMall24, Ref.Centre("IM-C", 7));
            TestDb.Scalar("UPDATE cdn.picokonfig SET pck_imallid = 44, pck_imallserwer = 'imall.local', pck_certyfikat = 'AB:CD', pck_expgrup = 1 WHERE pck_picoid = @p0", id);
            var r = BranchDA.SelectIMall24Branch(id);
            Assert.Equal(44, r.IMallID);
            Assert.Equal("imall.local", r.HostName);
            var copy = new IMall24Branch(r);
            Assert.Equal(new object[] { 44, "AB:CD", true, r.ExportOptionMask }, new object[] { copy.IMallID, copy.CertFingerprint, copy.GroupExport, copy.ExportOptionMask });
            Assert.Contains(BranchDA.SelectAllIMall24Branch(0), x => x.PicoID == id);
            BranchDA.DeleteBranch(id);
        }

        [Fact]
        public void SynchronizableBranchesAreThoseOfThisComputer()
        {
            int centre = Ref.Centre("SYN-C", 3);
            // The computer name is stored lower-cased and still matches this machine; the other
            // branches differ only in computer name or in AutoSynchro being off, and both are left
            // out.
            var here = new XLBranch { Centre = CentreDA.SelectCentre(centre), AutoSynchro = true, AutoSynchroComputer = Environment.MachineName.ToLower() };
            var there = new XLBranch { Centre = here.Centre, AutoSynchro = true, AutoSynchroComputer = "INNY-KOMPUTER" };
            var off = new XLBranch { Centre = here.Centre, AutoSynchro = false, AutoSynchroComputer = Environment.MachineName };
            int h = BranchDA.InsertBranch(here), t = BranchDA.InsertBranch(there), o = BranchDA.InsertBranch(off);
            var ids = BranchDA.SelectSynchronizableXLBranches().Select(x => x.PicoID).ToList();
            Assert.Contains(h, ids);
            Assert.DoesNotContain(t, ids);
            Assert.DoesNotContain(o, ids);
            Assert.True(BranchDA.SelectXLBranch(h).Synchronizable);
            // An XL branch never appears in the Altum list, even when it is synchronizable.
            Assert.DoesNotContain(BranchDA.SelectSynchronizableAltumBranches(), x => x.PicoID == h);
            foreach (int id in new[] { h, t, o }) BranchDA.DeleteBranch(id);
        }

        [Fact]
        public void WritesTheDatabaseRefusesThrowAndOnesItCannotMatchReturnZero()
        {
            var b = new XLBranch { Centre = CentreDA.SelectCentre(Ref.Centre("ERR-C", 3)) };
            b.PakSeries.Name = "ZADLUGA";
            // The database refuses the series name ZADLUGA, so InsertBranch throws, and the count
            // below shows no row was left for the centre.
            Assert.ThrowsAny<Exception>(() => BranchDA.InsertBranch(b));
            Assert.Equal(0, Ref.Id("SELECT count(*) FROM cdn.picokonfig WHERE pck_centrumid = @p0", b.Centre.CentreID));
            var missing = new XLClientBranch { PicoID = int.MaxValue };
            // An update matching no row returns 0 rather than throwing.
            Assert.Equal(0, BranchDA.UpdateBranch(missing));
            Assert.Throws<NullReferenceException>(() => BranchDA.InsertBranch(new OptimaBranch { MainStorage = null }));
        }

        [Fact]
        public void ACommandGivenAnIsolationLevelRunsInItsTransaction()
        {
            // Giving an isolation level makes DBText run its commands inside a transaction on its
            // own connection.
            using (var db = new DBText("INSERT INTO cdn.konfig VALUES (919, 1, 'T')", System.Data.IsolationLevel.ReadCommitted))
            {
                db.ExecNonQuery();
                db.CmdText = "SELECT kon_wartosc FROM cdn.konfig WHERE kon_numer = 919";
                Assert.Equal("T", db.ExecS());
                // A separate connection does not see the uncommitted row under ReadCommitted.
                Assert.Null(TestDb.Scalar("SELECT kon_wartosc FROM cdn.konfig WHERE kon_numer = 919"));
                db.Cmd.Transaction.Commit();
            }
            // Only after Commit does a separate connection read the row.
            Assert.Equal("T", TestDb.Scalar("SELECT kon_wartosc FROM cdn.konfig WHERE kon_numer = 919"));
        }
    }
}
