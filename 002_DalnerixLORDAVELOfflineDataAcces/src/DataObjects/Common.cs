/*
 * Maps database rows to in-memory objects for centres, branches, contractor groups and Altum
 * branches, with list types that build one object per DataTable row. Each entity type has a
 * constructor that fills defaults, one that copies another instance, and one that reads named
 * columns from a DataRow. The copy constructors rebuild nested Centre, ContractorGroup,
 * ProductGroup and PakSeries members through their own copy constructors. The DataRow constructors
 * of Branch, BranchERPs and AltumBranch also call the DataAccess lookup classes to load the
 * related centre, groups and series, so building a collection issues further queries for every
 * row. AltumBranch packs its export switches into one integer through ExportOptionMask and derives
 * its exchange file names from the exchange directory and the centre name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects
{
    #region Centre
    /// <summary>
    /// Holds a centre's id, name and description. Branch keeps one as its Centre, and AltumBranch
    /// puts its Name into the exchange file names.
    /// </summary>
    public class Centre
    {
        #region Fields
        private Int32 centreID;
        private String name;
        private String description;
        #endregion

        #region Atributes
        public Int32 CentreID
        {
            get { return centreID; }
            set { centreID = value; }
        }
        public String Name
        {
            get { return name; }
            set { name = value; }
        }
        public String Description
        {
            get { return description; }
            set { description = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Starts with id 0 and empty strings, so Name is not null for a default-built centre.
        /// AltumBranch's default file names depend on this when no centre has been loaded.
        /// </summary>
        public Centre()
        {
            centreID = 0;
            name = "";
            description = "";
        }

        /// <summary>
        /// Copy constructor used by Branch's copy constructor. On a null source it returns before
        /// assigning anything, leaving 0 and null strings (the type defaults) rather than the empty
        /// strings the parameterless constructor sets. Because of this, Branch(Branch) still gets a
        /// non-null Centre when the source centre is null.
        /// </summary>
        public Centre(Centre centre)
        {
            if (centre == null)
                return;

            centreID = centre.CentreID;
            name = centre.Name;
            description = centre.Description;
        }

        /// <summary>
        /// Reads FRS_Id, FRS_Nazwa and FRS_Opis from the row, and a null row gives the same
        /// type-default object as a null copy source. Convert.ToString turns a DBNull name or
        /// description into an empty string, while a DBNull id makes Convert.ToInt32 throw
        /// InvalidCastException.
        /// </summary>
        public Centre(DataRow centreDataRow)
        {
            if (centreDataRow == null)
                return;

            centreID = Convert.ToInt32(centreDataRow["FRS_Id"]);
            name = Convert.ToString(centreDataRow["FRS_Nazwa"]);
            description = Convert.ToString(centreDataRow["FRS_Opis"]);
        }
        #endregion
    }
    #endregion
    #region CentreCollection
    /// <summary>
    /// List of centres whose DataTable constructor adds one Centre per row, in the table's row
    /// order.
    /// </summary>
    public class CentreCollection : List<Centre>
    {
        #region Constructors

        public CentreCollection()
        {
        }

        /// <summary>
        /// The table must not be null, because its Rows are read directly. An empty table gives an
        /// empty list.
        /// </summary>
        public CentreCollection(DataTable centreDataTable)
        {
            foreach (DataRow dr in centreDataTable.Rows)
                this.Add(new Centre(dr));
        }
        #endregion
    }
    #endregion

    #region Branch
    /// <summary>
    /// Settings shared by all branch kinds: identity, owning centre, state, automatic
    /// synchronisation settings, the last synchronisation timestamps and the import and export
    /// switches. BranchERPs and AltumBranch extend it with export options.
    /// </summary>
    public class Branch
    {
        #region Fields
        private Int32 picoID;
        private String branchName;
        private Centre centre;
        private BranchState state;
        private SynchroState synchroState;
        private BranchType branchType;
        private Boolean autoSynchro;
        private String autoSynchroServer;
        private String autoSynchroComputer;
        private SynchroStatus lastSynchroStatus;
        /// <summary>
        /// Both timestamps use DateTime.MinValue to mean "not set". The constructors store MinValue
        /// for the default, for DBNull and for the fixed timestamp that the DataRow constructor
        /// compares against.
        /// </summary>
        private DateTime synchroTS;
        private DateTime synchroConfirmTS;
        private Boolean import;
        private Boolean export;
        private SynchroMode mode;
        private Int32 logId;
        private Int32 companyId;
        #endregion

        #region Attributes
        public Int32 PicoID
        {
            get { return picoID; }
            set { picoID = value; }
        }
        public String BranchName
        {
            get { return branchName; }
            set { branchName = value; }
        }
        public Centre Centre
        {
            get { return centre; }
            set { centre = value; }
        }
        public BranchState State
        {
            get { return state; }
            set { state = value; }
        }
        public SynchroState SynchroState
        {
            get { return synchroState; }
            set { synchroState = value; }
        }
        public BranchType BranchType
        {
            get { return branchType; }
            set { branchType = value; }
        }
        public Boolean AutoSynchro
        {
            get { return autoSynchro; }
            set { autoSynchro = value; }
        }
        public String AutoSynchroServer
        {
            get { return autoSynchroServer; }
            set { autoSynchroServer = value; }
        }
        public String AutoSynchroComputer
        {
            get { return autoSynchroComputer; }
            set { autoSynchroComputer = value; }
        }
        public SynchroStatus LastSynchroStatus
        {
            get { return lastSynchroStatus; }
            set { lastSynchroStatus = value; }
        }
        public DateTime SynchroTS
        {
            get { return synchroTS; }
            set { synchroTS = value; }
        }
        public DateTime SynchroConfirmTS
        {
            get { return synchroConfirmTS; }
            set { synchroConfirmTS = value; }
        }
        public Boolean Import
        {
            get { return import; }
            set { import = value; }
        }
        public Boolean Export
        {
            get { return export; }
            set { export = value; }
        }
        public Int32 LogId
        {
            get { return logId; }
            set { logId = value; }
        }
        public SynchroMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }
        public Int32 CompanyId
        {
            get { return companyId; }
            set { companyId = value; }
        }
        /// <summary>
        /// True only when automatic synchronisation is on and the configured computer name matches
        /// this machine's name, compared case-insensitively under the current culture. Because
        /// &amp;&amp; short-circuits, the name is read only when autoSynchro is true, and a null
        /// autoSynchroComputer then throws NullReferenceException.
        /// </summary>
        public Boolean Synchronizable
        {
            get { return this.autoSynchro && this.autoSynchroComputer.Equals(Environment.MachineName, StringComparison.CurrentCultureIgnoreCase); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Starts a new branch of the given type in the New state with no synchronisation history.
        /// Export is on and import is off, and the centre is an empty Centre rather than null.
        /// </summary>
        public Branch(BranchType type)
        {
            picoID = 0;
            branchName = "";
            centre = new Centre();
            state = BranchState.New;
            synchroState = SynchroState.None;
            branchType = type;
            autoSynchro = false;
            autoSynchroServer = "";
            autoSynchroComputer = "";
            lastSynchroStatus = SynchroStatus.None;
            synchroTS = DateTime.MinValue;
            synchroConfirmTS = DateTime.MinValue;
            import = false;
            export = true;
            logId = 0;
            companyId = 0;
        }

        /// <summary>
        /// Copy constructor that assigns scalar and string fields directly but rebuilds the centre
        /// through Centre's copy constructor, so editing the copy's Centre leaves the source
        /// untouched. A null source returns early, leaving every field at its type default,
        /// including a null centre.
        /// </summary>
        public Branch(Branch branch)
        {
            if (branch == null)
                return;

            picoID = branch.PicoID;
            branchName = branch.BranchName;
            centre = new Centre(branch.Centre);
            state = branch.State;
            synchroState = branch.SynchroState;
            branchType = branch.BranchType;
            autoSynchro = branch.AutoSynchro;
            autoSynchroServer = branch.AutoSynchroServer;
            autoSynchroComputer = branch.AutoSynchroComputer;
            lastSynchroStatus = branch.LastSynchroStatus;
            synchroTS = branch.SynchroTS;
            synchroConfirmTS = branch.SynchroConfirmTS;
            import = branch.Import;
            export = branch.Export;
            logId = branch.LogId;
            companyId = branch.CompanyId;
        }

        /// <summary>
        /// Builds a branch from a branch-list row. The owning centre is not in the row: it is
        /// fetched by PcK_CentrumID through CentreDA.SelectCentre, so every row costs a further
        /// query. Small-integer columns are cast straight to the enums, so any code, named or not,
        /// becomes an enum value.
        /// </summary>
        public Branch(DataRow branchDataRow)
        {
            if (branchDataRow == null)
                return;

            picoID = Convert.ToInt32(branchDataRow["PcK_PicoID"]);
            branchName = Convert.ToString(branchDataRow["PcK_Nazwa"]);
            centre = DataAccess.CentreDA.SelectCentre(Convert.ToInt32(branchDataRow["PcK_CentrumID"]));
            state = (BranchState)Convert.ToInt16(branchDataRow["PcK_Stan"]);
            synchroState = (SynchroState)Convert.ToInt16(branchDataRow["PcK_EtapSynchronizacji"]);
            branchType = (BranchType)Convert.ToInt16(branchDataRow["PcK_Typ"]);
            autoSynchro = Convert.ToBoolean(branchDataRow["PcK_AS"]);
            autoSynchroServer = Convert.ToString(branchDataRow["PcK_ASSerwer"]);
            autoSynchroComputer = Convert.ToString(branchDataRow["PcK_ASKomp"]);
            lastSynchroStatus = (SynchroStatus)Convert.ToInt16(branchDataRow["PcN_Status"]);
            // DBNull becomes MinValue, and the fixed timestamp in the comparison is mapped to
            // MinValue as well, so callers only need to test for MinValue. A stored value even one
            // minute away from that timestamp is kept as it is.
            DateTime synchroTimeStamp = branchDataRow["PcK_TSSynchr"] != Convert.DBNull ? Convert.ToDateTime(branchDataRow["PcK_TSSynchr"]) : DateTime.MinValue;
            if (synchroTimeStamp.Equals(new DateTime(1990, 1, 1, 0, 0, 0)))
                this.synchroTS = DateTime.MinValue;
            else
                this.synchroTS = synchroTimeStamp;
            // Same normalisation for the confirmation timestamp, read from its own column.
            DateTime synchroConfirmTimeStamp = branchDataRow["PcK_TSSynchrPtw"] != Convert.DBNull ? Convert.ToDateTime(branchDataRow["PcK_TSSynchrPtw"]) : DateTime.MinValue;
            if (synchroConfirmTimeStamp.Equals(new DateTime(1990, 1, 1, 0, 0, 0)))
                this.synchroConfirmTS = DateTime.MinValue;
            else
                this.synchroConfirmTS = synchroConfirmTimeStamp;
            import = (short)state != 0;
            // Import above follows the state code: any non-zero PcK_Stan value turns it on. Export
            // is always on and logId is reset to 0 for branches loaded from the database.
            export = true;
            logId = 0;
            // Read with Convert.ToInt32, so a DBNull company id throws InvalidCastException like
            // the other integer columns.
            companyId = Convert.ToInt32(branchDataRow["GIDFirma"]);
        }
        #endregion
    }
    #endregion
    #region BranchCollection
    /// <summary>
    /// List of branches that can be built from a table or gathered from each of the
    /// product-specific branch collections into one general list.
    /// </summary>
    public class BranchCollection : List<Branch>
    {
        #region Constructors
        public BranchCollection()
        {
        }

        /// <summary>
        /// Builds one Branch per row, and each one triggers the centre lookup in Branch(DataRow).
        /// </summary>
        public BranchCollection(DataTable branchDataTable)
        {
            foreach (DataRow dr in branchDataTable.Rows)
                this.Add(new Branch(dr));
        }

        /// <summary>
        /// Elements are added as they are, not copied, so the new list shares the same branch
        /// objects with the source collection. The constructors below work the same way for the
        /// other collection types.
        /// </summary>
        public BranchCollection(OptimaBranchCollection optimaBranches)
        {
            foreach (Branch b in optimaBranches)
                this.Add(b);
        }

        public BranchCollection(EShopBranchCollection eShopBranches)
        {
            foreach (Branch b in eShopBranches)
                this.Add(b);
        }

        public BranchCollection(XLBranchCollection xlBranches)
        {
            foreach (Branch b in xlBranches)
                this.Add(b);
        }

        public BranchCollection(XLClientBranchCollection xlClientBranches)
        {
            foreach (Branch b in xlClientBranches)
                this.Add(b);
        }

        public BranchCollection(AltumBranchCollection altumBranches)
        {
            foreach (Branch b in altumBranches)
                this.Add(b);
        }
        #endregion
    }
    #endregion

    #region BranchERPs
    /// <summary>
    /// Branch settings shared by the ERP branch types: contractor import and export groups, price
    /// list export for a product group, and the exchange and archive locations.
    /// </summary>
    public class BranchERPs : Branch
    {
        #region Attributes
        public ContractorGroup ContractorImportGroup { get; set; }
        public Boolean PriceListExport { get; set; }
        public ProductGroup PriceListProductGroup { get; set; }
        public ExportType PriceListExportType { get; set; }
        public String ExchangeDirectory { get; set; }
        public String ArchivePath { get; set; }
        public ContractorGroup ContractorExportGroup { get; set; }
        public Boolean ContractorExport { get; set; }
        public ExportType ContractorExportType { get; set; }
        public Boolean ContractorPaymentExport { get; set; }
        #endregion
     
        #region Constructors
        /// <summary>
        /// The defaults turn on contractor, contractor payment and price list export with the
        /// Differential type, and use empty paths. Both contractor groups start as new default
        /// groups (GID type -32, number 0), and the product group starts as a new default
        /// ProductGroup.
        /// </summary>
        public BranchERPs(BranchType ERPType) : base(ERPType)
        {
            this.ExchangeDirectory = "";
            this.ArchivePath = "";
            this.ContractorImportGroup = new ContractorGroup();
            this.ContractorExportGroup = new ContractorGroup();
            this.ContractorExport = true;
            this.ContractorExportType = ExportType.Differential;
            this.ContractorPaymentExport = true;
            this.PriceListExport = true;
            this.PriceListProductGroup = new ProductGroup();
            this.PriceListExportType = ExportType.Differential;
        }

        /// <summary>
        /// The base copy runs first, and a null source returns from both constructors, leaving
        /// these properties null or false. The two contractor groups and the product group are
        /// rebuilt through their copy constructors rather than shared with the source.
        /// </summary>
        public BranchERPs(BranchERPs branch) : base(branch)
        {
            if (branch == null)
                return;

            this.ContractorImportGroup = new ContractorGroup(branch.ContractorImportGroup);
            this.PriceListExport = branch.PriceListExport;
            this.PriceListProductGroup = new ProductGroup(branch.PriceListProductGroup);
            this.PriceListExportType = branch.PriceListExportType;
            this.ExchangeDirectory = branch.ExchangeDirectory;
            this.ArchivePath = branch.ArchivePath;
            this.ContractorExportGroup = new ContractorGroup(branch.ContractorExportGroup);
            this.ContractorExport = branch.ContractorExport;
            this.ContractorExportType = branch.ContractorExportType;
            this.ContractorPaymentExport = branch.ContractorPaymentExport;
        }

        /// <summary>
        /// Runs after the base constructor has read the Branch columns and reads the ERP columns.
        /// The import and export contractor groups and the product group are each fetched by GID
        /// type and number through the DataAccess classes, which adds three lookups per row to the
        /// centre lookup. ExchangeDirectory is taken from the PcK_PicoSMTP column.
        /// </summary>
        public BranchERPs(DataRow branchDataRow): base(branchDataRow)
        {
            if (branchDataRow == null)
                return;

            this.ContractorImportGroup = DataAccess.ContractorGroupDA.SelectContractorGroup(Convert.ToInt16(branchDataRow["PcK_KnGITyp"]), Convert.ToInt32(branchDataRow["PcK_KnGINumer"]));
            this.PriceListExport = Convert.ToBoolean(branchDataRow["PcK_ExpCennik"]);
            this.PriceListProductGroup = DataAccess.ProductGroupDA.SelectProductGroup(Convert.ToInt16(branchDataRow["PcK_TwGTyp"]), Convert.ToInt32(branchDataRow["PcK_TwGNumer"]));
            this.PriceListExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpCennikTyp"]);
            this.ExchangeDirectory = Convert.ToString(branchDataRow["PcK_PicoSMTP"]);
            this.ArchivePath = Convert.ToString(branchDataRow["PcK_KatalogArchiwum"]);
            this.ContractorExportGroup = DataAccess.ContractorGroupDA.SelectContractorGroup(Convert.ToInt16(branchDataRow["PcK_KnGETyp"]), Convert.ToInt32(branchDataRow["PcK_KnGENumer"]));
            this.ContractorExport = Convert.ToBoolean(branchDataRow["PcK_ExpKnt"]);
            this.ContractorExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpKntTyp"]);
            this.ContractorPaymentExport = Convert.ToBoolean(branchDataRow["PcK_ExpKntPlatnosci"]);
        }
        #endregion
    }
    #endregion

    #region ContractorGroup
    /// <summary>
    /// Identifies a contractor group by GID type and number, together with its acronym.
    /// </summary>
    public class ContractorGroup
    {
        #region Fields
        private Int16 gidTyp;
        private Int32 gidNumer;
        private String acronym;
        #endregion

        #region Attributes
        public Int16 GidTyp
        {
            get { return gidTyp; }
            set { gidTyp = value; }
        }
        public Int32 GidNumer
        {
            get { return gidNumer; }
            set { gidNumer = value; }
        }
        public String Acronym
        {
            get { return acronym; }
            set { acronym = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Default group with GID type -32, number 0 and the fixed acronym. The ERP branch defaults
        /// start their contractor groups with this value.
        /// </summary>
        public ContractorGroup()
        {
            gidTyp = (-32);
            gidNumer = 0;
            acronym = "Grupa Główna";
        }

        /// <summary>
        /// A null source returns before assigning, leaving type 0, number 0 and a null acronym.
        /// </summary>
        public ContractorGroup(ContractorGroup contractorGroup)
        {
            if (contractorGroup == null)
                return;

            gidTyp = contractorGroup.GidTyp;
            gidNumer = contractorGroup.GidNumer;
            acronym = contractorGroup.Acronym;
        }

        /// <summary>
        /// Reads KnG_GIDTyp, KnG_GIDNumer and KnG_Akronim. A null row leaves the same type defaults
        /// as a null copy source.
        /// </summary>
        public ContractorGroup(DataRow contractorGroupDataRow)
        {
            if (contractorGroupDataRow == null)
                return ;

            gidTyp = Convert.ToInt16(contractorGroupDataRow["KnG_GIDTyp"]);
            gidNumer = Convert.ToInt32(contractorGroupDataRow["KnG_GIDNumer"]);
            acronym = Convert.ToString(contractorGroupDataRow["KnG_Akronim"]);
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// List of contractor groups whose DataTable constructor builds one group per row and needs a
    /// non-null table.
    /// </summary>
    public class ContractorGroupCollection : List<ContractorGroup>
    {
        #region Constructors
        public ContractorGroupCollection()
        {
        }

        public ContractorGroupCollection(DataTable contractorGroupDataTable)
        {
            foreach (DataRow dr in contractorGroupDataTable.Rows)
                this.Add(new ContractorGroup(dr));
        }
        #endregion
    }
    #region AltumBranch

    /// <summary>
    /// Altum-specific branch settings. Several of its properties reuse names from BranchERPs
    /// (ContractorImportGroup, PriceListExport, ExchangeDirectory and others) but are backed by
    /// this class's own fields, so they hide the base properties. Code that holds the object as
    /// BranchERPs reads the base values, which the base constructors fill separately.
    /// </summary>
    public class AltumBranch : BranchERPs
    {
        #region Fields
        private ContractorGroup contractorImportGroup;
        private Boolean priceListExport;
        private ExportType priceListExportType;
        private Boolean priceListExportWithoutStates;
        private ProductGroup priceListProductGroup;
        private Boolean groupExport;
        private ExportType groupExportType;
        private Boolean orderAutoConfirm;
        /// <summary>
        /// Folder for exchange files. It must not be null whenever DefaultInputFileName or
        /// DefaultOutputFileName is read, because both call TrimEnd on it.
        /// </summary>
        private String exchangeDirectory;
        /// <summary>
        /// The default and DataRow constructors derive this from the output file name plus ".xlo",
        /// and the copy constructor copies it unchanged.
        /// </summary>
        private String exchangePath;
        private String archivePath;
        private ContractorGroup contractorExportGroup;
        private Boolean contractorExport;
        private ExportType contractorExportType;
        private Boolean contractorPaymentExport;
        private Boolean priceListBuyPriceExport;
        private Boolean saleExport;
        private ExportType saleExportType;
        private Boolean mmBuffer;
        private PakSeries pakSeries;
        private Boolean autoSynchroPaymentException;
        /// <summary>
        /// Both bounds of the payment exception range default to the same fixed timestamp that
        /// Branch maps to MinValue. Here that timestamp is kept as it is.
        /// </summary>
        private DateTime autoSynchroPaymentExceptionFrom;
        private DateTime autoSynchroPaymentExceptionTo;
        private Boolean configurationExport;
        private Boolean callbackExport;
        private Boolean reportExport;
        #endregion

        #region Attributes
        public ContractorGroup ContractorImportGroup
        {
            get { return contractorImportGroup; }
            set { contractorImportGroup = value; }
        }
        public Boolean PriceListExport
        {
            get { return priceListExport; }
            set { priceListExport = value; }
        }
        public Boolean PriceListExportWithoutStates
        {
            get { return priceListExportWithoutStates; }
            set { priceListExportWithoutStates = value; }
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
        public Boolean GroupExport 
        {
            get { return groupExport; }
            set { groupExport = value; }
        }
        public ExportType GroupExportType
        {
            get { return groupExportType; }
            set { groupExportType = value; }
        }
        public Boolean OrderAutoConfirm 
        {
            get { return orderAutoConfirm; }
            set { orderAutoConfirm = value; }
        }
        public String ExchangeDirectory
        {
            get { return exchangeDirectory; }
            set { exchangeDirectory = value; }
        }
        public String ExchangePath
        {
            get { return exchangePath; }
            set { exchangePath = value; }
        }
        public String ArchivePath
        {
            get { return archivePath; }
            set { archivePath = value; }
        }
        public ContractorGroup ContractorExportGroup
        {
            get { return contractorExportGroup; }
            set { contractorExportGroup = value; }
        }
        public Boolean ContractorExport
        {
            get { return contractorExport; }
            set { contractorExport = value; }
        }
        public ExportType ContractorExportType
        {
            get { return contractorExportType; }
            set { contractorExportType = value; }
        }
        public Boolean ContractorPaymentExport
        {
            get { return contractorPaymentExport; }
            set { contractorPaymentExport = value; }
        }
        public Boolean PriceListBuyPriceExport 
        {
            get { return priceListBuyPriceExport; }
            set { priceListBuyPriceExport = value; }
        }
        public Boolean SaleExport 
        {
            get { return saleExport; }
            set { saleExport = value; }
        }
        public ExportType SaleExportType
        {
            get { return saleExportType; }
            set { saleExportType = value; }
        }
        public Boolean MmBuffer 
        {
            get { return mmBuffer; }
            set { mmBuffer = value; }
        }
        public PakSeries PakSeries
        {
            get { return pakSeries; }
            set { pakSeries = value; }
        }
        public Boolean AutoSynchroPaymentException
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
        public Boolean ConfigurationExport
        {
            get { return configurationExport; }
            set { configurationExport = value; }
        }
        public Boolean CallbackExport
        {
            get { return callbackExport; }
            set { callbackExport = value; }
        }
        public Boolean ReportExport
        {
            get { return reportExport; }
            set { reportExport = value; }
        }

        /// <summary>
        /// Removes every trailing backslash from exchangeDirectory, then appends one backslash,
        /// "dla_" and the centre name. For example, a directory of C:\Exchange\ and a centre named
        /// North give C:\Exchange\dla_North. Centre must not be null.
        /// </summary>
        public String DefaultInputFileName
        {
            get
            {
                StringBuilder res = new StringBuilder();
                res.AppendFormat("{0}\\dla_{1}", this.exchangeDirectory.TrimEnd(new Char[]{'\\'}), this.Centre.Name);
                return res.ToString();
            }
        }
        /// <summary>
        /// Built the same way with the "od_" prefix. The constructors append ".xlo" to this value
        /// to form exchangePath.
        /// </summary>
        public String DefaultOutputFileName
        {
            get
            {
                StringBuilder res = new StringBuilder();
                res.AppendFormat("{0}\\od_{1}", this.exchangeDirectory.TrimEnd(new Char[] { '\\' }), this.Centre.Name);
                return res.ToString();
            }
        }
        /// <summary>
        /// Packs the export switches into one integer: bit 0 configuration, bit 1 contractor
        /// export, bit 2 contractor type, bit 3 price list export, bit 4 price list type, bit 5
        /// sale export, bit 6 sale type, bit 7 group export, bit 8 group type and bit 11 price list
        /// without states. Bits 9 and 10 are not used. Each ExportType is added as its numeric
        /// value, so this layout holds only while those values are 0 or 1.
        /// </summary>
        public Int32 ExportOptionMask
        {
            get
            {
                // Example: contractor and price list export on, every other switch off and every
                // export type 0 gives 2 + 8 = 10.
                return Convert.ToInt16(configurationExport) +
                        2 * Convert.ToInt16(contractorExport) + 4 * Convert.ToInt16(contractorExportType) +
                        8 * Convert.ToInt16(priceListExport) + 16 * Convert.ToInt16(priceListExportType) +
                        32 * Convert.ToInt16(saleExport) + 64 * Convert.ToInt16(saleExportType) +
                        128 * Convert.ToInt16(groupExport) + 256 * Convert.ToInt16(groupExportType) +
                        2048 * Convert.ToInt16(priceListExportWithoutStates);
            }
            // Decodes each bit back with a mask and a division, so 10 gives contractorExport and
            // priceListExport true and the rest false or type 0. Bits 9, 10 and those above 11 are
            // ignored. Switches outside the mask (contractor payment, buy price, callback, report,
            // order confirmation) keep their current values.
            set
            {
                configurationExport = Convert.ToBoolean(value & 1);
                contractorExport = Convert.ToBoolean((value & 2) / 2);
                contractorExportType = (ExportType)((value & 4) / 4);
                priceListExport = Convert.ToBoolean((value & 8) / 8);
                priceListExportType = (ExportType)((value & 16) / 16);
                saleExport = Convert.ToBoolean((value & 32) / 32);
                saleExportType = (ExportType)((value & 64) / 64);
                groupExport = Convert.ToBoolean((value & 128) / 128);
                groupExportType = (ExportType)((value & 256) / 256);
                priceListExportWithoutStates = Convert.ToBoolean((value & 2048) / 2048);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults for a new Altum branch. exchangeDirectory is set before exchangePath because
        /// DefaultOutputFileName trims it. With an empty directory and the base's empty Centre
        /// name, exchangePath becomes \od_.xlo.
        /// </summary>
        public AltumBranch() : base(BranchType.Altum)
        {
            this.contractorImportGroup = new ContractorGroup();
            this.priceListExport = true;
            this.priceListExportWithoutStates = true;
            this.priceListProductGroup = new ProductGroup();
            this.priceListExportType = ExportType.Differential;
            this.groupExport = false;
            this.groupExportType = ExportType.Differential;
            this.orderAutoConfirm = false;
            this.exchangeDirectory = "";
            this.exchangePath = this.DefaultOutputFileName + ".xlo";
            this.archivePath = "";
            this.contractorExportGroup = new ContractorGroup();
            this.contractorExport = true;
            this.contractorExportType = ExportType.Differential;
            this.contractorPaymentExport = true;
            this.priceListBuyPriceExport = true;
            this.saleExport = true;
            this.saleExportType = ExportType.Differential;
            this.mmBuffer = false;
            this.pakSeries = new PakSeries();
            this.autoSynchroPaymentException = false;
            this.autoSynchroPaymentExceptionFrom = new DateTime(1990, 1, 1, 0, 0, 0);
            this.autoSynchroPaymentExceptionTo = new DateTime(1990, 1, 1, 0, 0, 0);
            this.configurationExport = false;
            this.callbackExport = false;
            this.reportExport = false;
        }

        /// <summary>
        /// Copies through the BranchERPs and Branch copy constructors first, then copies this
        /// class's fields. The groups, product group and pak series are rebuilt through their copy
        /// constructors, while exchangePath is copied rather than derived again. A null source
        /// leaves all fields at their type defaults.
        /// </summary>
        public AltumBranch(AltumBranch branch) : base(branch)
        {
            if (branch == null)
                return;

            this.contractorImportGroup = new ContractorGroup(branch.ContractorImportGroup);
            this.priceListExport = branch.PriceListExport;
            this.priceListProductGroup = new ProductGroup(branch.PriceListProductGroup);
            this.priceListExportType = branch.PriceListExportType;
            this.priceListExportWithoutStates = branch.PriceListExportWithoutStates;
            this.groupExport = branch.GroupExport;
            this.groupExportType = branch.GroupExportType;
            this.orderAutoConfirm = branch.OrderAutoConfirm;
            this.exchangeDirectory = branch.ExchangeDirectory;
            this.exchangePath = branch.ExchangePath;
            this.archivePath = branch.ArchivePath;
            this.contractorExportGroup = new ContractorGroup(branch.ContractorExportGroup);
            this.contractorExport = branch.ContractorExport;
            this.contractorExportType = branch.ContractorExportType;
            this.contractorPaymentExport = branch.ContractorPaymentExport;
            this.priceListBuyPriceExport = branch.PriceListBuyPriceExport;
            this.saleExport = branch.SaleExport;
            this.saleExportType = branch.SaleExportType;
            this.mmBuffer = branch.MmBuffer;
            this.pakSeries = new PakSeries(branch.PakSeries);
            this.autoSynchroPaymentException = branch.AutoSynchroPaymentException;
            this.autoSynchroPaymentExceptionFrom = branch.AutoSynchroPaymentExceptionFrom;
            this.autoSynchroPaymentExceptionTo = branch.AutoSynchroPaymentExceptionTo;
            this.ConfigurationExport = branch.ConfigurationExport;
            this.CallbackExport = branch.CallbackExport;
            this.ReportExport = branch.ReportExport;
        }

        /// <summary>
        /// The base constructors read the same contractor group, product group, price list and path
        /// columns into the BranchERPs properties, and this constructor reads them again into its
        /// own fields, so each of those lookups runs twice per row. exchangePath is derived from
        /// PcK_PicoSMTP and the centre that Branch loaded.
        /// </summary>
        public AltumBranch(DataRow branchDataRow) : base(branchDataRow)
        {
            if (branchDataRow == null)
                return;

            this.contractorImportGroup = DataAccess.ContractorGroupDA.SelectContractorGroup(Convert.ToInt16(branchDataRow["PcK_KnGITyp"]), Convert.ToInt32(branchDataRow["PcK_KnGINumer"]));
            this.priceListExport = Convert.ToBoolean(branchDataRow["PcK_ExpCennik"]);
            this.priceListExportWithoutStates = Convert.ToBoolean(branchDataRow["PcK_ExpCennikStanyZerowe"]);
            this.priceListProductGroup = DataAccess.ProductGroupDA.SelectProductGroup(Convert.ToInt16(branchDataRow["PcK_TwGTyp"]), Convert.ToInt32(branchDataRow["PcK_TwGNumer"]));
            this.priceListExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpCennikTyp"]);
            this.groupExport = Convert.ToBoolean(branchDataRow["PcK_ExpGrup"]);
            this.groupExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpGrupTyp"]);
            this.orderAutoConfirm = Convert.ToBoolean(branchDataRow["PcK_ZamPotwierdzaj"]);
            this.exchangeDirectory = Convert.ToString(branchDataRow["PcK_PicoSMTP"]);
            this.exchangePath = this.DefaultOutputFileName + ".xlo";
            this.archivePath = Convert.ToString(branchDataRow["PcK_KatalogArchiwum"]);
            this.contractorExportGroup = DataAccess.ContractorGroupDA.SelectContractorGroup(Convert.ToInt16(branchDataRow["PcK_KnGETyp"]), Convert.ToInt32(branchDataRow["PcK_KnGENumer"]));
            this.contractorExport = Convert.ToBoolean(branchDataRow["PcK_ExpKnt"]);
            this.contractorExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpKntTyp"]);
            this.contractorPaymentExport = Convert.ToBoolean(branchDataRow["PcK_ExpKntPlatnosci"]);
            this.priceListBuyPriceExport = Convert.ToBoolean(branchDataRow["PcK_CenaZakupu"]);
            this.saleExport = Convert.ToBoolean(branchDataRow["PcK_ExpPrm"]);
            this.saleExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpPrmTyp"]);
            this.mmBuffer = Convert.ToBoolean(branchDataRow["PcK_MMInfo"]);
            // The pak series is looked up by the PcK_SeriaRAK string through PakSeriesDA.
            this.pakSeries = DataAccess.PakSeriesDA.SelectPakSeries(Convert.ToString(branchDataRow["PcK_SeriaRAK"]));
            this.autoSynchroPaymentException = Convert.ToBoolean(branchDataRow["PcK_ASTermin"]);
            // Unlike Branch's timestamps, these two are read without a DBNull check, so a null
            // PcK_ASTerminOd or PcK_ASTerminDo throws InvalidCastException.
            this.autoSynchroPaymentExceptionFrom = Convert.ToDateTime(branchDataRow["PcK_ASTerminOd"]);
            this.autoSynchroPaymentExceptionTo = Convert.ToDateTime(branchDataRow["PcK_ASTerminDo"]);
            // Configuration, callback and report export are not read from the row and always start
            // off for loaded branches. The ExportOptionMask setter can turn configuration export
            // on afterwards.
            this.configurationExport = false;
            this.callbackExport = false;
            this.reportExport = false;
        }
        #endregion
    }
    #endregion

    #region AltumBranchCollection

    /// <summary>
    /// List of Altum branches. The DataTable constructor needs a non-null table and builds one
    /// AltumBranch per row, each with its own DataAccess lookups.
    /// </summary>
    public class AltumBranchCollection : List<AltumBranch>
    {
        #region Constructors
        public AltumBranchCollection()
        {
        }

        public AltumBranchCollection(DataTable branchDataTable)
        {
            foreach (DataRow dr in branchDataTable.Rows)
                this.Add(new AltumBranch(dr));
        }
        #endregion
    }
    #endregion
}
