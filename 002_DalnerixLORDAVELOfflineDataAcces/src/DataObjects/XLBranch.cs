/*
 * Holds the settings of an XL branch built on BranchERPs, plus a lighter XLClientBranch built on
 * Branch, and lists of each filled from a DataTable one object per row. The XLBranch row
 * constructor reads flags, enum types and paths from PcK_ columns. It also calls
 * ContractorGroupDA, ProductGroupDA and PakSeriesDA to load the referenced groups and series, so
 * building one from a row performs further lookups. Both classes derive an exchange file path from
 * the exchange directory and the inherited Centre.Name, which must both be set before the path is
 * computed. ExportOptionMask packs eleven export settings into one integer bit mask.
 */
namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Data;

    public class XLBranch : BranchERPs
    {
        #region Statement fields

        /// <summary>
        /// The import and export contractor groups, the price list product group and the pack
        /// series are owned objects. The copy constructor builds new instances of each instead of
        /// sharing them.
        /// </summary>
        private ContractorGroup contractorImportGroup;
        private Boolean priceListExport;
        private ProductGroup priceListProductGroup;
        private Common.ExportType priceListExportType;
        private Boolean groupExport;
        private Common.ExportType groupExportType;
        private Boolean orderAutoConfirm;
        private String exchangeDirectory;
        /// <summary>
        /// exchangePath is derived once in the constructors from the exchange directory; setting
        /// ExchangeDirectory later does not refresh it.
        /// </summary>
        private String exchangePath;
		private String archivePath;

		private ContractorGroup contractorExportGroup;
        private Boolean contractorExport;
        private Common.ExportType contractorExportType;
		private Boolean contractorPaymentExport;
		private Boolean priceListBuyPriceExport;
        private Boolean saleExport;
        private Common.ExportType saleExportType;

        private Boolean mmBuffer;
        private PakSeries pakSeries;

        private Boolean autoSynchroPaymentException;
        private DateTime autoSynchroPaymentExceptionFrom;
        private DateTime autoSynchroPaymentExceptionTo;

        /// <summary>
        /// Holds the PcK_Blokady value cast to XlBranchLockOption; it is zero when built by the
        /// default constructor.
        /// </summary>
        private Common.XlBranchLockOption lockMask;

        /// <summary>
        /// These three flags are never read from a row, since the row constructor sets them false.
        /// Only the setters or the copy constructor give them other values.
        /// </summary>
        private Boolean configurationExport;
        private Boolean callbackExport;
        private Boolean reportExport;
        #endregion

        #region Properties

        public ContractorGroup ContractorImportGroup
        {
            set { contractorImportGroup = value; }
            get { return contractorImportGroup; }
		}

        public Boolean PriceListExport
        {
            set { priceListExport = value; }
            get { return priceListExport; }
        }

        public ProductGroup PriceListProductGroup
        {
            set { priceListProductGroup = value; }
            get { return priceListProductGroup; }
        }
        
        public Common.ExportType PriceListExportType
        {
            set { priceListExportType = value; }
            get { return priceListExportType; }
        }

        public Boolean GroupExport
        {
            set { groupExport = value; }
            get { return groupExport; }
        }

        public Common.ExportType GroupExportType
        {
            set { groupExportType = value; }
            get { return groupExportType; }
        }

        public Boolean OrderAutoConfirm
        {
            set { orderAutoConfirm = value; }
            get { return orderAutoConfirm; }
        }

        public String ExchangeDirectory
        {
            set { exchangeDirectory = value; }
            get { return exchangeDirectory; }
        }

        public String ExchangePath
        {
            set { exchangePath = value; }
            get { return exchangePath; }
        }

		public String ArchivePath
		{
			set { archivePath = value; }
			get { return archivePath; }
		}

		public ContractorGroup ContractorExportGroup
        {
            set { contractorExportGroup = value; }
            get { return contractorExportGroup; }
        }

        public Boolean ContractorExport
        {
            set { contractorExport = value; }
            get { return contractorExport; }
        }

        public Common.ExportType ContractorExportType
        {
            set { contractorExportType = value; }
            get { return contractorExportType; }
        }

		public Boolean ContractorPaymentExport
		{
			set { contractorPaymentExport = value; }
			get { return contractorPaymentExport; }
		}

		public Boolean PriceListBuyPriceExport
		{
			set { priceListBuyPriceExport = value; }
			get { return priceListBuyPriceExport; }
		}

        public Boolean SaleExport
        {
            set { saleExport = value; }
            get { return saleExport; }
        }

        public Common.ExportType SaleExportType
        {
            set { saleExportType = value; }
            get { return saleExportType; }
        }

        public Common.XlBranchLockOption LockMask
        {
            set { lockMask = value; }
            get { return lockMask; }
        }

        public Boolean MmBuffer
        {
            set { mmBuffer = value; }
            get { return mmBuffer; }
        }

        public PakSeries PakSeries
        {
            set { pakSeries = value; }
            get { return pakSeries; }
        }

        public Boolean AutoSynchroPaymentException
        {
            set { autoSynchroPaymentException = value; }
            get { return autoSynchroPaymentException; }
        }

        public DateTime AutoSynchroPaymentExceptionFrom
        {
            set { autoSynchroPaymentExceptionFrom = value; }
            get { return autoSynchroPaymentExceptionFrom; }
        }

        public DateTime AutoSynchroPaymentExceptionTo
        {
            set { autoSynchroPaymentExceptionTo = value; }
            get { return autoSynchroPaymentExceptionTo; }
        }

        public Boolean ConfigurationExport
        {
            set { configurationExport = value; }
            get { return configurationExport; }
        }

        public Boolean CallbackExport
        {
            set { callbackExport = value; }
            get { return callbackExport; }
        }

        public Boolean ReportExport
        {
            set { reportExport = value; }
            get { return reportExport; }
        }

        /// <summary>
        /// Builds the directory, then \dla_, then the centre name, after removing all trailing
        /// backslashes from the directory. For directory C:\ex\ and centre name A it gives
        /// C:\ex\dla_A. A null directory or a null Centre makes this throw.
        /// </summary>
        public String DefaultInputFileName
        {
            get { return (new StringBuilder()).AppendFormat("{0}\\dla_{1}", this.exchangeDirectory.TrimEnd('\\'), this.Centre.Name).ToString(); }
        }

        /// <summary>
        /// Same shape as DefaultInputFileName, with od_ in place of dla_; the XLBranch constructors
        /// use this one for ExchangePath. With an empty directory the result starts with a bare
        /// backslash, as in \od_A.
        /// </summary>
        public String DefaultOutputFileName
        {
            get { return (new StringBuilder()).AppendFormat("{0}\\od_{1}", this.exchangeDirectory.TrimEnd('\\'), this.Centre.Name).ToString(); }
        }

        /// <summary>
        /// Adds each setting times its own power of two. The bits are: 0 configuration, 1
        /// contractor export, 2 its type, 3 price list, 4 its type, 5 sale, 6 its type, 7 group, 8
        /// its type, 9 callback, 10 report. Booleans convert to 0 or 1, and an ExportType whose
        /// underlying value is above 1 spills into higher bits. Example: with only contractor
        /// export on, its type value 1 and price list on, the mask is 2 + 4 + 8 = 14. Settings
        /// outside these eleven, such as ContractorPaymentExport, do not affect the mask.
        /// </summary>
        public Int32 ExportOptionMask
        {
            get { return Convert.ToInt16(configurationExport) + 2 * Convert.ToInt16(contractorExport) + 4 * Convert.ToInt16(contractorExportType) +
                8 * Convert.ToInt16(priceListExport) + 16 * Convert.ToInt16(priceListExportType) + 32 * Convert.ToInt16(saleExport) + 64 * Convert.ToInt16(saleExportType) +
                128 * Convert.ToInt16(groupExport) + 256 * Convert.ToInt16(groupExportType) + 512 * Convert.ToInt16(callbackExport) + 1024 * Convert.ToInt16(reportExport); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Price list, contractor, contractor payment, buy price and sale exports start on. Group,
        /// configuration, callback and report exports start off.
        /// </summary>
        public XLBranch() : base(Common.BranchType.XL)
        {
            contractorImportGroup = new ContractorGroup();
			priceListExport = true;
            priceListProductGroup = new ProductGroup();
            priceListExportType = Common.ExportType.Differential;
            groupExport = false;
            groupExportType = Common.ExportType.Differential;
            orderAutoConfirm = false;
            exchangeDirectory = "";
            // exchangeDirectory must be assigned first, since DefaultOutputFileName trims it and a
            // null value would throw. With the empty directory the path becomes \od_ plus the
            // centre name plus .xlo.
            exchangePath = DefaultOutputFileName + ".xlo";
            archivePath = "";
            contractorExportGroup = new ContractorGroup();
            contractorExport = true;
            contractorExportType = Common.ExportType.Differential;
			contractorPaymentExport = true;
			priceListBuyPriceExport = true;
			saleExport = true;
            saleExportType = Common.ExportType.Differential;

            lockMask = default(Common.XlBranchLockOption);

            mmBuffer = false;
            pakSeries = new PakSeries();

            autoSynchroPaymentException = false;
            // Both bounds of the payment exception range start at the same fixed date, with the
            // exception itself switched off.
            autoSynchroPaymentExceptionFrom = new DateTime(1990, 1, 1, 0, 0, 0);
            autoSynchroPaymentExceptionTo = new DateTime(1990, 1, 1, 0, 0, 0);

            configurationExport = false;
            callbackExport = false;
            reportExport = false;
        }

        /// <summary>
        /// With a null source the base copy runs first, then the body returns and every field here
        /// stays null, false or zero.
        /// </summary>
        public XLBranch(XLBranch branch) : base(branch)
        {
            if (branch == null)
                return;
            // The groups and the pack series are new objects built by their copy constructors, so
            // the copy does not share them with the source.
            this.contractorImportGroup = new ContractorGroup(branch.ContractorImportGroup);
			this.priceListExport = branch.PriceListExport;
            this.priceListProductGroup = new ProductGroup(branch.PriceListProductGroup);
            this.priceListExportType = branch.PriceListExportType;
            this.groupExport = branch.GroupExport;
            this.groupExportType = branch.GroupExportType;
            this.orderAutoConfirm = branch.OrderAutoConfirm;
            this.exchangeDirectory = branch.ExchangeDirectory;
            // The path is copied as stored, not re-derived, so it keeps any value set on the
            // source.
            this.exchangePath = branch.ExchangePath;
            this.archivePath = branch.ArchivePath;
            this.contractorExportGroup = new ContractorGroup(branch.ContractorExportGroup);
            this.contractorExport = branch.ContractorExport;
            this.contractorExportType = branch.ContractorExportType;
			this.contractorPaymentExport = branch.ContractorPaymentExport;
			this.priceListBuyPriceExport = branch.PriceListBuyPriceExport;
			this.saleExport = branch.SaleExport;
            this.saleExportType = branch.SaleExportType;
            this.lockMask = branch.LockMask;
            this.mmBuffer = branch.MmBuffer;
            this.pakSeries = new PakSeries(branch.PakSeries);
            this.autoSynchroPaymentException = branch.AutoSynchroPaymentException;
            this.autoSynchroPaymentExceptionFrom = branch.AutoSynchroPaymentExceptionFrom;
            this.autoSynchroPaymentExceptionTo = branch.AutoSynchroPaymentExceptionTo;
            this.ConfigurationExport = branch.ConfigurationExport;
            this.CallbackExport = branch.CallbackExport;
            this.ReportExport = branch.ReportExport;
        }

        public XLBranch(DataRow branchDataRow) : base(branchDataRow)
        {
            if (branchDataRow == null)
                return;
            // Loads the group through ContractorGroupDA from the stored type and number columns.
            // Building a collection from a table repeats this and the other lookups for every row.
            this.contractorImportGroup = Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess.ContractorGroupDA.SelectContractorGroup(Convert.ToInt16(branchDataRow["PcK_KnGITyp"]), Convert.ToInt32(branchDataRow["PcK_KnGINumer"]));
			this.priceListExport = Convert.ToBoolean(branchDataRow["PcK_ExpCennik"]);
            this.priceListProductGroup = Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess.ProductGroupDA.SelectProductGroup(Convert.ToInt16(branchDataRow["PcK_TwGTyp"]), Convert.ToInt32(branchDataRow["PcK_TwGNumer"]));
            this.priceListExportType = (Common.ExportType)Convert.ToInt16(branchDataRow["PcK_ExpCennikTyp"]);
            this.groupExport = Convert.ToBoolean(branchDataRow["PcK_ExpGrup"]);
            this.groupExportType = (Common.ExportType)Convert.ToInt16(branchDataRow["PcK_ExpGrupTyp"]);
            this.orderAutoConfirm = Convert.ToBoolean(branchDataRow["PcK_ZamPotwierdzaj"]);
            // The exchange directory comes from the PcK_PicoSMTP column, and ExchangePath is then
            // derived from it rather than read from the row.
            this.exchangeDirectory = Convert.ToString(branchDataRow["PcK_PicoSMTP"]);
            this.exchangePath = DefaultOutputFileName + ".xlo";
            this.archivePath = Convert.ToString(branchDataRow["PcK_KatalogArchiwum"]);
            this.contractorExportGroup = Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess.ContractorGroupDA.SelectContractorGroup(Convert.ToInt16(branchDataRow["PcK_KnGETyp"]), Convert.ToInt32(branchDataRow["PcK_KnGENumer"]));
            this.contractorExport = Convert.ToBoolean(branchDataRow["PcK_ExpKnt"]);
            this.contractorExportType = (Common.ExportType)Convert.ToInt16(branchDataRow["PcK_ExpKntTyp"]);
			this.contractorPaymentExport = Convert.ToBoolean(branchDataRow["PcK_ExpKntPlatnosci"]);
			this.priceListBuyPriceExport = Convert.ToBoolean(branchDataRow["PcK_CenaZakupu"]);
			this.saleExport = Convert.ToBoolean(branchDataRow["PcK_ExpPrm"]);
            this.saleExportType = (Common.ExportType)Convert.ToInt16(branchDataRow["PcK_ExpPrmTyp"]);
            // Read as Int32, unlike the Int16 enum columns above, and cast without checking that
            // the bits match defined XlBranchLockOption members.
            this.lockMask = (Common.XlBranchLockOption)Convert.ToInt32(branchDataRow["PcK_Blokady"]);
            this.mmBuffer = Convert.ToBoolean(branchDataRow["PcK_MMInfo"]);
            // The pack series is looked up by the text in PcK_SeriaRAK.
            this.pakSeries = Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess.PakSeriesDA.SelectPakSeries(Convert.ToString(branchDataRow["PcK_SeriaRAK"]));
            this.autoSynchroPaymentException = Convert.ToBoolean(branchDataRow["PcK_ASTermin"]);
            // DBNull in either date column makes Convert.ToDateTime throw.
            this.autoSynchroPaymentExceptionFrom = Convert.ToDateTime(branchDataRow["PcK_ASTerminOd"]);
            this.autoSynchroPaymentExceptionTo = Convert.ToDateTime(branchDataRow["PcK_ASTerminDo"]);
            this.configurationExport = false;
            this.callbackExport = false;
            this.reportExport = false;
        }

        #endregion
    }

    public class XLBranchCollection : List<XLBranch>
    {
        public XLBranchCollection()
        {

        }

        /// <summary>
        /// Adds one XLBranch per row in table order, and each row triggers the lookups of the row
        /// constructor. The table must not be null.
        /// </summary>
        public XLBranchCollection(DataTable branchDataTable)
        {
            foreach (DataRow branchDataRow in branchDataTable.Rows)
                this.Add(new XLBranch(branchDataRow));
        }
    }

    /// <summary>
    /// Keeps only an exchange directory, an exchange path and an archive path on top of Branch.
    /// Each constructor sets Import to true unless its source or row is null.
    /// </summary>
    public class XLClientBranch : Branch
    {
        #region Statement fields

        private String exchangeDirectory;
        private String exchangePath;
        private String archivePath;

        #endregion

        #region Properties

        public String ExchangeDirectory
        {
            set { exchangeDirectory = value; }
            get { return exchangeDirectory; }
        }

        public String ExchangePath
        {
            set { exchangePath = value; }
            get { return exchangePath; }
        }

        public String ArchivePath
        {
            set { archivePath = value; }
            get { return archivePath; }
        }

        /// <summary>
        /// Same formula as in XLBranch. Here the constructors use the dla_ name for ExchangePath,
        /// the reverse of XLBranch, which uses od_.
        /// </summary>
        public String DefaultInputFileName
        {
            get { return (new StringBuilder()).AppendFormat("{0}\\dla_{1}", this.exchangeDirectory.TrimEnd('\\'), this.Centre.Name).ToString(); }
        }

        public String DefaultOutputFileName
        {
            get { return (new StringBuilder()).AppendFormat("{0}\\od_{1}", this.exchangeDirectory.TrimEnd('\\'), this.Centre.Name).ToString(); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// default(Common.BranchType) passes the enum's zero value to Branch, not BranchType.XL.
        /// </summary>
        public XLClientBranch() : base(default(Common.BranchType))
        {
            exchangeDirectory = "";
            // As in XLBranch, the directory must be set before the path is derived from it.
            exchangePath = DefaultInputFileName + ".xlo";
            archivePath = "";
            this.Import = true;
        }

        public XLClientBranch(XLClientBranch branch) : base(branch)
        {
            if (branch == null)
                return;
            this.exchangeDirectory = branch.ExchangeDirectory;
            this.exchangePath = branch.ExchangePath;
            this.archivePath = branch.ArchivePath;
            // Import is forced true after the base copy, whatever value the base constructor left.
            this.Import = true;
        }

        public XLClientBranch(DataRow branchDataRow) : base(branchDataRow)
        {
            if (branchDataRow == null)
                return;
            this.exchangeDirectory = Convert.ToString(branchDataRow["PcK_PicoSMTP"]);
            // Uses the same directory and archive columns as XLBranch, but the derived path uses
            // the dla_ name.
            this.exchangePath = DefaultInputFileName + ".xlo";
            this.archivePath = Convert.ToString(branchDataRow["PcK_KatalogArchiwum"]);
            this.Import = true;
        }

        #endregion
    }

    public class XLClientBranchCollection : List<XLClientBranch>
    {
        public XLClientBranchCollection()
        {

        }

        /// <summary>
        /// Adds one XLClientBranch per row in table order; an empty table gives an empty list.
        /// </summary>
        public XLClientBranchCollection(DataTable branchDataTable)
        {
            foreach (DataRow branchDataRow in branchDataTable.Rows)
                this.Add(new XLClientBranch(branchDataRow));
        }
    }
}
