/*
 * Holds the settings of an e-shop branch. A branch is built with defaults, as a copy of another
 * branch, or from one configuration row whose reference columns are resolved into group, service,
 * picture attribute and price objects through the DataAccess classes. The DataRow constructor also
 * keeps the whole row in Config, and ExportOptionMask reads Config by column name to pack the
 * automatic export switches into one integer. The delivery and payment mapping is a separate
 * table. FILL_TABLEIMALL_XL_MAPPING must load it before either GET_TABLEISHOP_XL_MAPPING lookup is
 * called, because both query it directly.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects
{
    public class EShopBranch : Branch
    {
        /// <summary>
        /// Every reference setting starts as an empty object rather than null. Config, Hash and the
        /// mapping table are not set here and stay null, and ISklepId stays 0. Reading
        /// ExportOptionMask therefore throws NullReferenceException until Config is assigned.
        /// </summary>
        public EShopBranch() : base(BranchType.EShop)
        {
            contractorImportGroup = new ContractorGroup();
            priceListExport = true;
            priceListProductGroup = new ProductGroup();
            priceListExportType = ExportType.Differential;
            groupExport = false;
            groupExportType = ExportType.Differential;
            orderAutoConfirm = false;
            deliveryCostService = new Service();
            priceListPictureAttribute = new PictureAttribute();
            priceListCurrentPrice = new Price();
            priceListPreviousPrice = new Price();
            certFingerprint = "";
            storageStateExport = false;
        }

        /// <summary>
        /// The contractor and product groups are copied into new objects, but the service, picture
        /// attribute, both prices, Config and the mapping table are shared with the source branch,
        /// so changing one of those through the copy also changes the source.
        /// </summary>
        public EShopBranch(EShopBranch branch) : base(branch)
        {
            // For a null source the body stops here. Every field of this class keeps its CLR
            // default (null references, false and zero), not the empty objects the parameterless
            // constructor creates.
            if (branch == null) return;

            contractorImportGroup = new ContractorGroup(branch.ContractorImportGroup);
            priceListExport = branch.PriceListExport;
            priceListProductGroup = new ProductGroup(branch.PriceListProductGroup);
            priceListExportType = branch.PriceListExportType;
            groupExport = branch.GroupExport;
            groupExportType = branch.GroupExportType;
            orderAutoConfirm = branch.OrderAutoConfirm;
            deliveryCostService = branch.DeliveryCostService;
            priceListPictureAttribute = branch.PriceListPictureAttribute;
            priceListCurrentPrice = branch.PriceListCurrentPrice;
            priceListPreviousPrice = branch.PriceListPreviousPrice;
            certFingerprint = branch.CertFingerprint;
            storageStateExport = branch.StorageStateExport;
            _hash = branch.Hash;
            _isklepid = branch.ISklepId;
            config = branch.Config;
            _tableiShop_XL_mapping = branch.TABLEISHOP_XL_MAPPING;
        }

        public EShopBranch(DataRow branchDataRow) : base(branchDataRow)
        {
            // For a null row the body stops here and this class's fields keep their CLR defaults,
            // as in the copy constructor.
            if (branchDataRow == null) return;

            // Each reference setting is stored as a type column and a number column, or a single
            // number, and is turned into a full object by the matching DataAccess lookup. Each
            // Convert call throws on DBNull, and the Int16 ones also throw on values outside the
            // short range.
            contractorImportGroup = DataAccess.ContractorGroupDA.SelectContractorGroup(Convert.ToInt16(branchDataRow["PcK_KnGITyp"]), Convert.ToInt32(branchDataRow["PcK_KnGINumer"]));
            // For a numeric column, Convert.ToBoolean gives true for any non-zero value.
            priceListExport = Convert.ToBoolean(branchDataRow["PcK_ExpCennik"]);
            priceListProductGroup = DataAccess.ProductGroupDA.SelectProductGroup(Convert.ToInt16(branchDataRow["PcK_TwGTyp"]), Convert.ToInt32(branchDataRow["PcK_TwGNumer"]));
            // The cast accepts any short, so a stored number with no named ExportType member is
            // kept rather than rejected.
            priceListExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpCennikTyp"]);
            groupExport = Convert.ToBoolean(branchDataRow["PcK_ExpGrup"]);
            groupExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpGrupTyp"]);
            orderAutoConfirm = Convert.ToBoolean(branchDataRow["PcK_ZamPotwierdzaj"]);
            deliveryCostService = DataAccess.ServiceDA.SelectService(Convert.ToInt16(branchDataRow["PcK_ExpTwGTyp"]), Convert.ToInt32(branchDataRow["PcK_ExpTwGNumer"]));
            priceListPictureAttribute = DataAccess.PictureAttributeDA.SelectPictureAttribute(Convert.ToInt32(branchDataRow["PcK_KnGENumer"]));
            priceListCurrentPrice = DataAccess.PriceDA.SelectSourcePrice(Convert.ToInt16(branchDataRow["PcK_NrCeny"]));
            priceListPreviousPrice = DataAccess.PriceDA.SelectPreviousPrice(Convert.ToInt16(branchDataRow["PcK_NrCenyDomyslnej"]));
            certFingerprint = Convert.ToString(branchDataRow["PcK_Certyfikat"]);
            storageStateExport = Convert.ToBoolean(branchDataRow["PcK_ExpCennikStanyZerowe"]);
			// ToString turns a DBNull hash into an empty string, while the Convert.ToInt32 on the
			// next assignment throws on DBNull.
			_hash=branchDataRow["PcK_iSklepHash"].ToString();

            _isklepid = Convert.ToInt32(branchDataRow["PcK_iSklepId"]);

            // Copies every column of the row into Config, keyed by the column name as the table
            // reports it, with DBNull values kept as they are. ToDictionary uses the default
            // case-sensitive string comparison. ExportOptionMask therefore needs the exact key
            // spelling, which it chooses by DB.IsPSQL.
            config = branchDataRow.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => branchDataRow[c]);
        }

        #region Fields

        private ContractorGroup contractorImportGroup;
        private bool priceListExport;
        private ProductGroup priceListProductGroup;
        private ExportType priceListExportType;
        private bool groupExport;
        private ExportType groupExportType;
        private bool orderAutoConfirm;
        private Service deliveryCostService;
        private PictureAttribute priceListPictureAttribute;
        private Price priceListCurrentPrice;
        private Price priceListPreviousPrice;
        private string certFingerprint;
        private bool storageStateExport;
        private string _hash;
        private int _isklepid;
        /// <summary>
        /// Delivery and payment mapping with the columns Typ, iShopID, XLID and Nazwa; it stays
        /// null until it is filled or copied.
        /// </summary>
        private System.Data.DataTable _tableiShop_XL_mapping;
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

        public Service DeliveryCostService
        {
            get { return deliveryCostService; }
            set { deliveryCostService = value; }
        }

        public PictureAttribute PriceListPictureAttribute
        {
            get { return priceListPictureAttribute; }
            set { priceListPictureAttribute = value; }
        }

        public Price PriceListCurrentPrice
        {
            get { return priceListCurrentPrice; }
            set { priceListCurrentPrice = value; }
        }

        public Price PriceListPreviousPrice
        {
            get { return priceListPreviousPrice; }
            set { priceListPreviousPrice = value; }
        }

        public string CertFingerprint
        {
            get { return certFingerprint; }
            set { certFingerprint = value; }
        }

        public bool StorageStateExport
        {
            get { return storageStateExport; }
            set { storageStateExport = value; }
        }

        private Dictionary<string, object> config;
        public Dictionary<string, object> Config { get { return config; } set { config = value; } }

        /// <summary>
        /// Adds eight switches with the weights 1, 2, 4, 8, 16, 128, 512 and 1024, so 32, 64 and
        /// 256 are never produced. The bits stay separate only while each column holds 0 or 1.
        /// Example: price list, group and contractor switches at 1 and the rest at 0 give 1 + 4 +
        /// 512 = 517.
        /// </summary>
        public int ExportOptionMask
        {
            get
            {
                // When DB.IsPSQL is true, the same columns are looked up by lower-case names. A
                // key missing from Config throws KeyNotFoundException, and a DBNull value makes
                // Convert.ToInt32 throw.
                if (!DB.IsPSQL)
                {
                    return Convert.ToInt32(config["PcK_AutoExpCennik"])
                          + 2 * Convert.ToInt32(config["PcK_AutoExpCennikTyp"])
                          + 4 * Convert.ToInt32(config["PcK_AutoExpGrup"])
                          + 8 * Convert.ToInt32(config["PcK_AutoExpGrupTyp"])
                          + 16 * Convert.ToInt32(config["PcK_AutoExpZalaczniki"])
                          + 128 * Convert.ToInt32(config["PcK_AutoExpCennikStanyZerowe"])
                          + 512 * Convert.ToInt32(config["PcK_AutoExpKnt"])
                          + 1024 * Convert.ToInt32(config["PcK_AutoExpKntTyp"]);
                }
                else
                    return Convert.ToInt32(config["pck_autoexpcennik"])
                    		  + 2 * Convert.ToInt32(config["pck_autoexpcenniktyp"])
                          + 4 * Convert.ToInt32(config["pck_autoexpgrup"])
                          + 8 * Convert.ToInt32(config["pck_autoexpgruptyp"])
                          + 16 * Convert.ToInt32(config["pck_autoexpzalaczniki"])
                          + 128 * Convert.ToInt32(config["pck_autoexpcennikstanyzerowe"])
                          + 512 * Convert.ToInt32(config["pck_autoexpknt"])
                          + 1024 * Convert.ToInt32(config["pck_autoexpknttyp"]);
            }
        }

        public string Hash
        {
            get { return _hash; }
            set { _hash = value; }
        }

        public int ISklepId
        {
            get { return _isklepid; }
            set { _isklepid = value; }
        }
        public DataTable TABLEISHOP_XL_MAPPING
        {
            get { return _tableiShop_XL_mapping; }
            set { _tableiShop_XL_mapping = value; }
        }

        /// <summary>
        /// Loads the cdn.PicoRelacje rows whose PcR_ID equals picoID and whose PcR_OBI2Typ is
        /// non-zero. Nazwa is the first 20 characters of the matching cdn.Konfig value when Typ is
        /// 736. Otherwise it is the cdn.Nazwy name of type 976 whose Naz_GIDLp equals XLID, or else
        /// an empty string. picoID is an Int32, so only digits and a sign reach the query text.
        /// </summary>
        public void FILL_TABLEIMALL_XL_MAPPING(Int32 picoID)
        {
            // The new table is assigned before the query runs. When the fill finds no rows or
            // fails, the property holds this empty four-column table and any earlier mapping is
            // gone.
            TABLEISHOP_XL_MAPPING = new System.Data.DataTable("IMALL_XL");
            TABLEISHOP_XL_MAPPING.Columns.Add("Typ", typeof(Int16));
            TABLEISHOP_XL_MAPPING.Columns.Add("iShopID", typeof(Int32));
            TABLEISHOP_XL_MAPPING.Columns.Add("XLID", typeof(Int32));
            TABLEISHOP_XL_MAPPING.Columns.Add("Nazwa", typeof(String));
            Dalnerix.LORDAVEL.Offline.DataAccess.Common.DBText commandText = new Dalnerix.LORDAVEL.Offline.DataAccess.Common.DBText("select PcR_OBI2Typ as Typ, PcR_OBINumer as iShopID, PcR_OBI2Numer as XLID, coalesce(left(Kon_Wartosc,20), Naz_nazwa,'') as Nazwa from cdn.PicoRelacje left outer join cdn.Konfig on Kon_Numer = 736 and PcR_OBI2Typ = 736 and PcR_OBI2Numer = Kon_Lp left outer join cdn.Nazwy on Naz_GIDTyp = 976 and PcR_OBI2Numer = Naz_GIDLp where PcR_OBI2Typ<>0 and PcR_ID = " + picoID);
            // An empty mapping is treated as unconfigured delivery and payment settings and stops
            // the caller with an exception. The command is disposed either way.
            try
            {
                if (commandText.FillDT(TABLEISHOP_XL_MAPPING) == 0)
                {
                    throw new System.Exception(String.Format("Na definicji oddziału, zakładka parametry, brak ustalonych sposobów dostaw/form płatności."));
                }
            }
            finally
            {
                commandText.Dispose();
            }
        }

        /// <summary>
        /// Returns the Nazwa text (column index 3) of the first row with Typ 976 and the given
        /// iShopID. For example, imallID 5 filters on "Typ = 976 AND iShopID = 5". A null table
        /// throws NullReferenceException, and no matching row throws IndexOutOfRangeException.
        /// </summary>
        public string GET_TABLEISHOP_XL_MAPPING_DELIVERY(Int32 imallID)
        {
            return TABLEISHOP_XL_MAPPING.Select("Typ = 976 AND iShopID = " + imallID)[0][3].ToString();
        }

        /// <summary>
        /// Same lookup with Typ 736, but it returns the XLID column (index 2), turned into text and
        /// parsed back to an Int32. It throws in the same cases as the delivery lookup.
        /// </summary>
        public Int32 GET_TABLEISHOP_XL_MAPPING_PAYMENT(Int32 imallID)
        {
            return Int32.Parse(TABLEISHOP_XL_MAPPING.Select("Typ = 736 AND iShopID = " + imallID)[0][2].ToString());
        }

        #endregion
    }
    /// <summary>A collection that stores 'EShopBranch' objects.</summary>
    [Serializable()]
    public class EShopBranchCollection : System.Collections.Generic.List<EShopBranch>
    {
        /// <summary>Initializes a new instance of the 'EShopBranchCollection' class.</summary>
        public EShopBranchCollection() : base()
        {
        }

        /// <summary>Initializes a new instance of the 'EShopBranchCollection' class.</summary>
        /// <param name="branchDataTable">DataTable to get object's data from.</param>
        public EShopBranchCollection(DataTable branchDataTable)
            : base()
        {
            // A null table throws when Rows is read, and an empty table gives an empty collection.
            // Each row goes through the full DataRow constructor, DataAccess lookups included, in
            // row order.
            foreach (DataRow branchDataRow in branchDataTable.Rows)
            {
                this.Add(new EShopBranch(branchDataRow));
            }
        }

    }
}
