/*
 * Checks the data-access lookups behind a branch's configuration pick lists: centres, storages,
 * contractor and product groups, prices, services, series and picture attributes. Each fact
 * inserts its own rows through Ref, then compares a single-row lookup, the full list and, where
 * one exists, the filtered "available" list. It also checks what a lookup gives back for a key
 * with no matching row.
 */
using System.Linq;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using Dalnerix.LORDAVEL.Offline.Tests;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Tests
{
    /// <summary>The lists a branch's configuration is picked from.</summary>
    public class PickListTests
    {
        /// <summary>
        /// xUnit creates a new instance for each fact, so DB.ConnectionString is set before every
        /// test's first DA call; Ref and TestDb.Scalar open their own Npgsql connections and do not
        /// depend on it.
        /// </summary>
        public PickListTests() { TestDb.Use(); }

        [Fact]
        public void Centres()
        {
            // Both centres carry frs_oddzial 1. Only "taken" is given a branch on the next line,
            // and that is the only thing that keeps it out of the available list.
            int free = Ref.Centre("PL-WOLNE", 1), taken = Ref.Centre("PL-ZAJETE", 1);
            Ref.Branch((short)BranchType.Optima, taken);
            Assert.Equal("PL-WOLNE", CentreDA.SelectCentre(free).Name);
            // A key with no row still yields an object, whose CentreID is 0 rather than null.
            Assert.Equal(0, CentreDA.SelectCentre(-5).CentreID);
            // With true the list holds the new centre but not centre 1, and with false centre 1
            // comes back.
            var branches = CentreDA.SelectAllCenters(true).Select(c => c.CentreID).ToList();
            Assert.Contains(free, branches);
            Assert.DoesNotContain(1, branches);
            Assert.Contains(CentreDA.SelectAllCenters(false), c => c.CentreID == 1);
            // The free centre has no branch of its own, yet it is listed for Optima and not for
            // XL.
            Assert.Contains(CentreDA.SelectAllCenters(BranchType.Optima), c => c.CentreID == free);
            Assert.DoesNotContain(CentreDA.SelectAllCenters(BranchType.XL), c => c.CentreID == free);
            // The available list drops the centre that a branch already points at.
            var avaliable = CentreDA.SelectAvaliableCenters(true).Select(c => c.CentreID).ToList();
            Assert.Contains(free, avaliable);
            Assert.DoesNotContain(taken, avaliable);
        }

        [Fact]
        public void Storages()
        {
            // "free" and "taken" get mag_pico 1 and "central" gets 0, and only the pico 0 storage
            // is missing from the list built with true.
            int free = Ref.Storage("PL-MW", 1), taken = Ref.Storage("PL-MZ", 1), central = Ref.Storage("PL-MC", 0);
            // Only the branch type and the storage number are passed, by name, to the same
            // database function Ref.Branch uses, so "taken" becomes a branch's storage.
            TestDb.Scalar("SELECT cdn.offlxl_aktualizujoddzial(pck_typ := 1, pck_magnumer := @p0)", taken);
            Assert.Equal("PL-MW", StorageDA.SelectStorage(free).Code);
            var all = StorageDA.SelectAllStorages(true).Select(m => m.StorageID).ToList();
            Assert.Contains(free, all);
            Assert.DoesNotContain(central, all);
            Assert.Contains(StorageDA.SelectAllStorages(false), m => m.StorageID == central);
            var avaliable = StorageDA.SelectAvaliableStorages(true).Select(m => m.StorageID).ToList();
            Assert.Contains(free, avaliable);
            Assert.DoesNotContain(taken, avaliable);
        }

        [Fact]
        public void ContractorGroups()
        {
            // The group is stored with type -32, so it is looked up with -32. Looked up with 0,
            // the same number gives the fixed "Grupa Główna" acronym.
            int nr = Ref.KntGroup(103, "PL-GRUPA");
            Assert.Equal("PL-GRUPA", ContractorGroupDA.SelectContractorGroup(-32, nr).Acronym);
            Assert.Equal("Grupa Główna", ContractorGroupDA.SelectContractorGroup(0, nr).Acronym);
            // The pair 944/77 is what Ref.Storage writes into every storage's
            // mag_prctyp/mag_prcnumer. Passing such a storage's id adds that pseudo-group to the
            // list.
            Assert.Equal("<Tego akwizytora>", ContractorGroupDA.SelectContractorGroup(944, 77).Acronym);
            Assert.Contains(ContractorGroupDA.SelectAllContractorGroups(), g => g.GidNumer == nr);
            var withAgent = ContractorGroupDA.SelectAllContractorGroups(Ref.Storage("PL-AKW", 1));
            Assert.Contains(withAgent, g => g.GidTyp == 944 && g.GidNumer == 77 && g.Acronym == "<Tego akwizytora>");
            Assert.Contains(withAgent, g => g.GidNumer == nr);
        }

        [Fact]
        public void ProductGroups()
        {
            // Ref.TwrGroup stores type -16 and writes the code into both name columns, so Code and
            // Name both read back "PL-TWG".
            int nr = Ref.TwrGroup(103, "PL-TWG");
            Assert.Equal("PL-TWG", ProductGroupDA.SelectProductGroup(-16, nr).Code);
            // Positive 16 with the same number does not find the row.
            Assert.NotEqual("PL-TWG", ProductGroupDA.SelectProductGroup(16, nr).Code);
            Assert.Contains(ProductGroupDA.SelectAllProductGroups(), g => g.GidNumer == nr && g.Name == "PL-TWG");
        }

        [Fact]
        public void Prices()
        {
            // The row is stored as "Specjalna cena", yet the lookups return the name "Specjalna".
            short lp = Ref.Price(14, "Specjalna cena");
            Assert.Equal("Specjalna", PriceDA.SelectSourcePrice(lp).Name);
            // Price 0 is a fixed "<Brak>" entry. It appears in the previous-price list but never
            // among the source prices.
            Assert.Equal("<Brak>", PriceDA.SelectPreviousPrice(0).Name);
            Assert.Equal("Specjalna", PriceDA.SelectPreviousPrice(lp).Name);
            Assert.Contains(PriceDA.SelectAllSourcePrices(), p => p.PriceID == lp);
            Assert.DoesNotContain(PriceDA.SelectAllSourcePrices(), p => p.PriceID == 0);
            Assert.Contains(PriceDA.SelectAllPreviousPrices(), p => p.PriceID == 0 && p.Name == "<Brak>");
        }

        [Fact]
        public void Services()
        {
            // Only the twr_typ 4 card is a service. The type 1 card comes back with GidNumer 0 and
            // is left out of the list.
            int service = Ref.Service("PL-USLUGA", 4), product = Ref.Service("PL-TOWAR", 1);
            Assert.Equal("PL-USLUGA", ServiceDA.SelectService(16, service).Code);
            Assert.Equal(0, ServiceDA.SelectService(16, product).GidNumer);
            var all = ServiceDA.SelectAllServices();
            Assert.Contains(all, s => s.GidNumer == service);
            Assert.DoesNotContain(all, s => s.GidNumer == product);
        }

        [Fact]
        public void PakSeries()
        {
            // "own" has ser_oddzial 0 and "branch" has 1. Only the first is found, by id and by
            // name, and listed.
            int own = Ref.Series("PLS"), branch = Ref.Series("PLO", 1);
            Assert.Equal("PLS", PakSeriesDA.SelectPakSeries(own).Name);
            Assert.Equal(own, PakSeriesDA.SelectPakSeries("PLS").SeriesID);
            Assert.Equal(0, PakSeriesDA.SelectPakSeries(branch).SeriesID);
            var all = PakSeriesDA.SelectAllPakSeries();
            Assert.Contains(all, s => s.SeriesID == own);
            Assert.DoesNotContain(all, s => s.SeriesID == branch);
        }

        [Fact]
        public void PictureAttributes()
        {
            // Both attributes are found one by one, but the list keeps only the atk_typ 8
            // attribute.
            int picture = Ref.Picture("PL-ZDJ", 8), text = Ref.Picture("PL-TXT", 1);
            Assert.Equal("PL-ZDJ", PictureAttributeDA.SelectPictureAttribute(picture).Name);
            Assert.Equal("PL-TXT", PictureAttributeDA.SelectPictureAttribute(text).Name);
            var all = PictureAttributeDA.SelectAllPictureAttributes();
            Assert.Contains(all, a => a.AttributeID == picture);
            Assert.DoesNotContain(all, a => a.AttributeID == text);
        }
    }
}
