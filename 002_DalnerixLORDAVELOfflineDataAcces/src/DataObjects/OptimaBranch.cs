/*
 * Holds the settings of an Optima-type branch. A branch is built with defaults, as a deep copy of
 * another branch, or from one configuration row whose group, storage, price and series references
 * are resolved through the DataAccess classes. Exchange file names come from ExchangeDirectory and
 * Centre.Name. DefaultInputFileName and DefaultOutputFileName are recomputed on every read, while
 * ExchangePath is fixed once in the constructors from the output name plus ".xlo".
 * OptimaBranchCollection creates one branch per table row, in row order.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects
{
    public class OptimaBranch : BranchERPs
    {
        /// <summary>
        /// Every reference setting starts as an empty object and every switch as a fixed default.
        /// Centre, read while building ExchangePath, belongs to the base class, and the base
        /// constructor has already run by this point.
        /// </summary>
        public OptimaBranch() : base(BranchType.Optima)
        {
            contractorImportGroup = new ContractorGroup();
            priceListExport = true;
            priceListProductGroup = new ProductGroup();
            priceListExportType = ExportType.Differential;
            groupExport = false;
            groupExportType = ExportType.Differential;
            orderAutoConfirm = false;
            mainStorage = new Storage();
            returnStorage = new Storage();
            orderStorage = new Storage();
            exchangeDirectory = "";
			// DefaultOutputFileName reads exchangeDirectory, so this line must stay after that
			// field is assigned. With the empty directory above and a centre named B1, the result
			// is \od_B1.xlo.
			exchangePath = DefaultOutputFileName + ".xlo";
            archivePath = "";
            contractorExportGroup = new ContractorGroup();
            contractorExport = true;
            contractorExportType = ExportType.Differential;
            contractorPaymentExport = true;
            priceListZeroStateExport = true;
            priceListBuyPriceExport = true;
            priceListAutonomousPriceCount = 0;
            priceListSourcePrice = new Price();
            priceListAutonomousPriceAsDefault = false;
            saleExport = true;
            saleExportType = ExportType.Differential;
            lockMask = 0;
            mmBuffer = false;
            detailedLogging = false;
            pakSeries = new PakSeries();
            fsFromPaDayCount = 7;
            autoSynchroPaymentException = false;
            autoSynchroPaymentExceptionFrom = new DateTime(1990, 1, 1);
            autoSynchroPaymentExceptionTo = new DateTime(1990, 1, 1);
        }

        public OptimaBranch(OptimaBranch branch) : base(branch)
        {
            // For a null source the body stops here. Every field of this class keeps its CLR
            // default, null references included, unlike the parameterless constructor.
            if (branch == null) return;

            // Unlike the e-shop branch copy, every reference setting here is copied through its
            // own copy constructor: groups, storages, source price and series. Changing them
            // through the copy leaves the source unchanged. Strings, flags and dates are assigned
            // directly.
            contractorImportGroup = new ContractorGroup(branch.ContractorImportGroup);
            priceListExport = branch.PriceListExport;
            priceListProductGroup = new ProductGroup(branch.PriceListProductGroup);
            priceListExportType = branch.PriceListExportType;
            groupExport = branch.GroupExport;
            groupExportType = branch.GroupExportType;
            orderAutoConfirm = branch.OrderAutoConfirm;
            mainStorage = new Storage(branch.MainStorage);
            returnStorage = new Storage(branch.ReturnStorage);
            orderStorage = new Storage(branch.OrderStorage);
            exchangeDirectory = branch.ExchangeDirectory;
            // Copied as stored, not rebuilt from DefaultOutputFileName.
            exchangePath = branch.ExchangePath;
            archivePath = branch.ArchivePath;
            contractorExportGroup = new ContractorGroup(branch.ContractorExportGroup);
            contractorExport = branch.ContractorExport;
            contractorExportType = branch.ContractorExportType;
            contractorPaymentExport = branch.ContractorPaymentExport;
            priceListZeroStateExport = branch.PriceListZeroStateExport;
            priceListBuyPriceExport = branch.PriceListBuyPriceExport;
            priceListAutonomousPriceCount = branch.PriceListAutonomousPriceCount;
            priceListSourcePrice = new Price(branch.PriceListSourcePrice);
            priceListAutonomousPriceAsDefault = branch.PriceListAutonomousPriceAsDefault;
            saleExport = branch.SaleExport;
            saleExportType = branch.SaleExportType;
            lockMask = branch.LockMask;
            mmBuffer = branch.MmBuffer;
            detailedLogging = branch.DetailedLogging;
            pakSeries = new PakSeries(branch.PakSeries);
            fsFromPaDayCount = branch.FsFromPaDayCount;
            autoSynchroPaymentException = branch.AutoSynchroPaymentException;
            autoSynchroPaymentExceptionFrom = branch.AutoSynchroPaymentExceptionFrom;
            autoSynchroPaymentExceptionTo = branch.AutoSynchroPaymentExceptionTo;
        }

        public OptimaBranch(DataRow branchDataRow) : base(branchDataRow)
        {
            // For a null row the body stops here and this class's fields keep their CLR defaults.
            if (branchDataRow == null) return;

            // Reference settings are resolved from their type and number columns through the
            // DataAccess lookups. Each Convert call throws on DBNull, and the Int16 conversions
            // also throw on values outside the short range.
            contractorImportGroup = DataAccess.ContractorGroupDA.SelectContractorGroup(Convert.ToInt16(branchDataRow["PcK_KnGITyp"]), Convert.ToInt32(branchDataRow["PcK_KnGINumer"]));
            priceListExport = Convert.ToBoolean(branchDataRow["PcK_ExpCennik"]);
            priceListProductGroup = DataAccess.ProductGroupDA.SelectProductGroup(Convert.ToInt16(branchDataRow["PcK_TwGTyp"]), Convert.ToInt32(branchDataRow["PcK_TwGNumer"]));
            priceListExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpCennikTyp"]);
            groupExport = Convert.ToBoolean(branchDataRow["PcK_ExpGrup"]);
            groupExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpGrupTyp"]);
            orderAutoConfirm = Convert.ToBoolean(branchDataRow["PcK_ZamPotwierdzaj"]);
            mainStorage = DataAccess.StorageDA.SelectStorage(Convert.ToInt32(branchDataRow["PcK_MagNumer"]));
            returnStorage = DataAccess.StorageDA.SelectStorage(Convert.ToInt32(branchDataRow["PcK_MagZwrNumer"]));
            orderStorage = DataAccess.StorageDA.SelectStorage(Convert.ToInt32(branchDataRow["PcK_MagZamNumer"]));
            // The directory is read from PcK_PicoSMTP and must be assigned before the next line
            // builds ExchangePath from it. For directory X:\exch and centre B1, the path is
            // X:\exch\od_B1.xlo.
            exchangeDirectory = Convert.ToString(branchDataRow["PcK_PicoSMTP"]);
			exchangePath = DefaultOutputFileName + ".xlo";
            archivePath = Convert.ToString(branchDataRow["PcK_KatalogArchiwum"]);
            contractorExportGroup = DataAccess.ContractorGroupDA.SelectContractorGroup(Convert.ToInt16(branchDataRow["PcK_KnGETyp"]), Convert.ToInt32(branchDataRow["PcK_KnGENumer"]));
            contractorExport = Convert.ToBoolean(branchDataRow["PcK_ExpKnt"]);
            // As with the other ExportType casts here, any stored short is accepted, even one with
            // no named member.
            contractorExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpKntTyp"]);
            contractorPaymentExport = Convert.ToBoolean(branchDataRow["PcK_ExpKntPlatnosci"]);
            priceListZeroStateExport = Convert.ToBoolean(branchDataRow["PcK_ExpCennikStanyZerowe"]);
            priceListBuyPriceExport = Convert.ToBoolean(branchDataRow["PcK_CenaZakupu"]);
            // Narrowed to a short, so a stored count above 32767 throws OverflowException.
            priceListAutonomousPriceCount = Convert.ToInt16(branchDataRow["PcK_IloscCenAutonomicznych"]);
            priceListSourcePrice = DataAccess.PriceDA.SelectSourcePrice(Convert.ToInt16(branchDataRow["PcK_NrCenyWzorcowej"]));
            priceListAutonomousPriceAsDefault = Convert.ToBoolean(branchDataRow["PcK_NrCenyDomyslnej"]);
            saleExport = Convert.ToBoolean(branchDataRow["PcK_ExpPrm"]);
            saleExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpPrmTyp"]);
            // Cast straight from the integer column, so any stored value is kept without checking
            // it against the defined options.
            lockMask = (OptimaBranchLockOption)Convert.ToInt32(branchDataRow["PcK_Blokady"]);
            mmBuffer = Convert.ToBoolean(branchDataRow["PcK_MMInfo"]);
            detailedLogging = Convert.ToBoolean(branchDataRow["PcK_LogFlag"]);
            // The series is looked up by the text in PcK_SeriaRAK rather than by a number.
            pakSeries = DataAccess.PakSeriesDA.SelectPakSeries(Convert.ToString(branchDataRow["PcK_SeriaRAK"]));
            fsFromPaDayCount = Convert.ToInt32(branchDataRow["PcK_IloscDniFAPA"]);
            autoSynchroPaymentException = Convert.ToBoolean(branchDataRow["PcK_ASTermin"]);
            // Convert.ToDateTime throws InvalidCastException on DBNull, so both date columns must
            // hold values.
            autoSynchroPaymentExceptionFrom = Convert.ToDateTime(branchDataRow["PcK_ASTerminOd"]);
            autoSynchroPaymentExceptionTo = Convert.ToDateTime(branchDataRow["PcK_ASTerminDo"]);
        }

        #region Fields

        private ContractorGroup contractorImportGroup;
        private bool priceListExport;
        private ProductGroup priceListProductGroup;
        private ExportType priceListExportType;
        private bool groupExport;
        private ExportType groupExportType;
        private bool orderAutoConfirm;
        private Storage mainStorage;
        private Storage returnStorage;
        private Storage orderStorage;
        private string exchangeDirectory;
        /// <summary>
        /// Set in the constructors or through the setter. It does not follow later changes to
        /// exchangeDirectory or the centre name.
        /// </summary>
        private string exchangePath;
        private string archivePath;
        private ContractorGroup contractorExportGroup;
        private bool contractorExport;
        private ExportType contractorExportType;
        private bool contractorPaymentExport;
        private bool priceListZeroStateExport;
        private bool priceListBuyPriceExport;
        private short priceListAutonomousPriceCount;
        private Price priceListSourcePrice;
        private bool priceListAutonomousPriceAsDefault;
        private bool saleExport;
        private ExportType saleExportType;
        private OptimaBranchLockOption lockMask;
        private bool mmBuffer;
        private bool detailedLogging;
        private PakSeries pakSeries;
        private int fsFromPaDayCount;
        private bool autoSynchroPaymentException;
        private DateTime autoSynchroPaymentExceptionFrom;
        private DateTime autoSynchroPaymentExceptionTo;

        #endregion

        #region Properties

        public ContractorGroup ContractorImportGroup
        {
            get { return contractorImportGroup; }
            set { contractorImportGroup = value; }
        }

        public bool PriceListExport
        {
            get { return priceListExport; }
            set { priceListExport = value; }
        }

        public ProductGroup PriceListProductGroup
        {
            get { return priceListProductGroup; }
            set { priceListProductGroup = value; }
        }

        public ExportType PriceListExportType
        {
            get { return priceListExportType; }
            set { priceListExportType = value; }
        }

        public bool GroupExport
        {
            get { return groupExport; }
            set { groupExport = value; }
        }

        public ExportType GroupExportType
        {
            get { return groupExportType; }
            set { groupExportType = value; }
        }

        public bool OrderAutoConfirm
        {
            get { return orderAutoConfirm; }
            set { orderAutoConfirm = value; }
        }

        public Storage MainStorage
        {
            get { return mainStorage; }
            set { mainStorage = value; }
        }

        public Storage ReturnStorage
        {
            get { return returnStorage; }
            set { returnStorage = value; }
        }

        public Storage OrderStorage
        {
            get { return orderStorage; }
            set { orderStorage = value; }
        }

        public string ExchangeDirectory
        {
            get { return exchangeDirectory; }
            set { exchangeDirectory = value; }
        }

        public string ExchangePath
        {
            get { return exchangePath; }
            set { exchangePath = value; }
        }

        public string ArchivePath
        {
            get { return archivePath; }
            set { archivePath = value; }
        }

        public ContractorGroup ContractorExportGroup
        {
            get { return contractorExportGroup; }
            set { contractorExportGroup = value; }
        }

        public bool ContractorExport
        {
            get { return contractorExport; }
            set { contractorExport = value; }
        }

        public ExportType ContractorExportType
        {
            get { return contractorExportType; }
            set { contractorExportType = value; }
        }

        public bool ContractorPaymentExport
        {
            get { return contractorPaymentExport; }
            set { contractorPaymentExport = value; }
        }

        public bool PriceListZeroStateExport
        {
            get { return priceListZeroStateExport; }
            set { priceListZeroStateExport = value; }
        }

        public bool PriceListBuyPriceExport
        {
            get { return priceListBuyPriceExport; }
            set { priceListBuyPriceExport = value; }
        }

        public short PriceListAutonomousPriceCount
        {
            get { return priceListAutonomousPriceCount; }
            set { priceListAutonomousPriceCount = value; }
        }

        public Price PriceListSourcePrice
        {
            get { return priceListSourcePrice; }
            set { priceListSourcePrice = value; }
        }

        public bool PriceListAutonomousPriceAsDefault
        {
            get { return priceListAutonomousPriceAsDefault; }
            set { priceListAutonomousPriceAsDefault = value; }
        }

        public bool SaleExport
        {
            get { return saleExport; }
            set { saleExport = value; }
        }

        public ExportType SaleExportType
        {
            get { return saleExportType; }
            set { saleExportType = value; }
        }

        public OptimaBranchLockOption LockMask
        {
            get { return lockMask; }
            set { lockMask = value; }
        }

        public bool MmBuffer
        {
            get { return mmBuffer; }
            set { mmBuffer = value; }
        }

        public bool DetailedLogging
        {
            get { return detailedLogging; }
            set { detailedLogging = value; }
        }

        public PakSeries PakSeries
        {
            get { return pakSeries; }
            set { pakSeries = value; }
        }

        public int FsFromPaDayCount
        {
            get { return fsFromPaDayCount; }
            set { fsFromPaDayCount = value; }
        }

        public bool AutoSynchroPaymentException
        {
            get { return autoSynchroPaymentException; }
            set { autoSynchroPaymentException = value; }
        }

        public DateTime AutoSynchroPaymentExceptionFrom
        {
            get { return autoSynchroPaymentExceptionFrom; }
            set { autoSynchroPaymentExceptionFrom = value; }
        }

        public DateTime AutoSynchroPaymentExceptionTo
        {
            get { return autoSynchroPaymentExceptionTo; }
            set { autoSynchroPaymentExceptionTo = value; }
        }

        /// <summary>
        /// Built on every read from the directory, a backslash, dla_ and Centre.Name. For X:\exch
        /// and B1 this is X:\exch\dla_B1, with no extension. A directory that already ends in a
        /// backslash gives a doubled separator.
        /// </summary>
        public String DefaultInputFileName
        {
            get
            {
                return new StringBuilder().AppendFormat(@"{0}\dla_{1}", exchangeDirectory, Centre.Name).ToString();
            }
        }

        /// <summary>
        /// Same pattern with od_. The constructors append ".xlo" to this value to form
        /// ExchangePath. An empty directory gives a name that starts with a backslash.
        /// </summary>
        public String DefaultOutputFileName
        {
            get
            {
                return new StringBuilder().AppendFormat(@"{0}\od_{1}", exchangeDirectory, Centre.Name).ToString();
            }
        }

        #endregion
    }
    /// <summary>A collection that stores 'OptimaBranch' objects.</summary>
    [Serializable()]
    public class OptimaBranchCollection : System.Collections.Generic.List<OptimaBranch>
    {
        /// <summary>Initializes a new instance of the 'OptimaBranchCollection' class.</summary>
        public OptimaBranchCollection() : base()
        {
        }

        /// <summary>Initializes a new instance of the 'OptimaBranchCollection' class.</summary>
        /// <param name="branchDataTable">DataTable to get object's data from.</param>
        public OptimaBranchCollection(DataTable branchDataTable)
            : base()
        {
            // A null table throws when Rows is read, and an empty table gives an empty collection.
            // Each row runs the full DataRow constructor with its DataAccess lookups.
            foreach (DataRow branchDataRow in branchDataTable.Rows)
            {
                this.Add(new OptimaBranch(branchDataRow));
            }
        }

    }
}
