#region Reference

using System;
using System.Data;
using System.Data.SqlClient;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;

#endregion

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects
{
    /// <summary>
    /// Odział iMall
    /// </summary>
    public class IMall24Branch : Branch
    {
        #region Private Members

        /// <summary>ID w systemie iMall</summary>
        private int _iMallID;
        /// <summary>Adres serwera iMall</summary>
        private string _hostName;
        /// <summary>Hash hasła serwisowego do iMall</summary>
        private string _hash;

        /// <summary>Tablica mapowania sposobow platnosci i sposobow doastaw z iMall do XL</summary>
        private DataTable _tableiMall_XL_mapping;
        /// <summary>Grupa importowanych kontrahentów</summary>
        private ContractorGroup contractorImportGroup;
        /// <summary>Flaga określająca, czy eksportowany cennik</summary>
        private bool priceListExport;
        /// <summary>Grupa towarów eksportowanych do iMall za pomocą cennika</summary>
        private ProductGroup priceListProductGroup;
        /// <summary>Typ eksportu cennika</summary>
        private ExportType priceListExportType;
        /// <summary>Flaga określająca, czy eksportowana grupa towarów</summary>
        private bool groupExport;
        /// <summary>Typ eksportu grup towarów</summary>
        private ExportType groupExportType;
        /// <summary>Flaga automatycznego potwierdzania zamówień</summary>
        private bool orderAutoConfirm;
        /// <summary>Usługa używana dla kosztu przesyłki</summary>
        private Service deliveryCostService;
        /// <summary>Atrybut zdjęć artykułów używany w cenniku</summary>
        private PictureAttribute priceListPictureAttribute;
        /// <summary>Aktualna cena eksportowana w cenniku</summary>
        private Price priceListCurrentPrice;
        /// <summary>Cena domyślna eksportowana w cenniku. Wykorzystywana, gdy cena z cenniku jest pusta</summary>
        private Price priceListPreviousPrice;
        /// <summary>Sygnatura certyfikatu SHA256</summary>
        private string certFingerprint;
        /// <summary>Flaga określająca, czy eksportować stany magazynowe wszystkich towarów – nawet niedodatnich</summary>
        private bool storageStateExport;

        #endregion

        #region Public Properties

        /// <summary>
        /// Identyfikator w systemie iMall
        /// </summary>
        public int IMallID
        {
            get { return _iMallID; }
        }

        /// <summary>
        /// Adres serwea iMall
        /// </summary>
        public string HostName
        {
            get { return _hostName; }
        }

        /// <summary>
        /// Hash hasła serwisowego do systemu iMall
        /// </summary>
        public string Hash
        {
            get { return _hash; }
        }

        public DataTable TABLEIMALL_XL_MAPPING
        {
            get { return _tableiMall_XL_mapping; }
            set { _tableiMall_XL_mapping = value; }
        }

        /// <summary>
        /// Grupa importowanych kontrahentów
        /// </summary>
        public ContractorGroup ContractorImportGroup
        {
            get { return contractorImportGroup; }
            set { contractorImportGroup = value; }
        }

        /// <summary>
        /// Flaga określająca, czy eksportować cennik
        /// </summary>
        public bool PriceListExport
        {
            get { return priceListExport; }
            set { priceListExport = value; }
        }

        /// <summary>
        /// Grupa towarów eksportowanych do iMall za pomocą cennika
        /// </summary>
        public ProductGroup PriceListProductGroup
        {
            get { return priceListProductGroup; }
            set { priceListProductGroup = value; }
        }

        /// <summary>
        /// Typ eksportu cennika. Różnicowy lub Pełny
        /// </summary>
        public ExportType PriceListExportType
        {
            get { return priceListExportType; }
            set { priceListExportType = value; }
        }

        /// <summary>
        /// Flaga określająca, czy eksportowana grupa towarów
        /// </summary>
        public bool GroupExport
        {
            get { return groupExport; }
            set { groupExport = value; }
        }

        /// <summary>
        /// Typ eksportu grup towarów. Różnicowy lub Pełny.
        /// </summary>
        public ExportType GroupExportType
        {
            get { return groupExportType; }
            set { groupExportType = value; }
        }

        /// <summary>
        /// Flaga określająca, czy zamówienia mają być automatycznie potwierdzone
        /// </summary>
        public bool OrderAutoConfirm
        {
            get { return orderAutoConfirm; }
            set { orderAutoConfirm = value; }
        }

        /// <summary>
        /// Usługa ustalana dla kosztu przesyłki
        /// </summary>
        public Service DeliveryCostService
        {
            get { return deliveryCostService; }
            set { deliveryCostService = value; }
        }

        /// <summary>
        ///Atrybut zdjęć artykułów używany w cenniku
        /// </summary>
        public PictureAttribute PriceListPictureAttribute
        {
            get { return priceListPictureAttribute; }
            set { priceListPictureAttribute = value; }
        }

        /// <summary>
        /// Aktualna cena eksportowana w cenniku
        /// </summary>
        public Price PriceListCurrentPrice
        {
            get { return priceListCurrentPrice; }
            set { priceListCurrentPrice = value; }
        }

        /// <summary>
        /// Cena domyślna eksportowana w cenniku. Wykorzystywana, gdy cena z cenniku jest pusta
        /// </summary>
        public Price PriceListPreviousPrice
        {
            get { return priceListPreviousPrice; }
            set { priceListPreviousPrice = value; }
        }

        /// <summary>
        /// Sygnatura certyfikatu SHA256
        /// </summary>
        public string CertFingerprint
        {
            get { return certFingerprint; }
            set { certFingerprint = value; }
        }

        /// <summary>
        /// Flaga określająca, czy eksportować stany magazynowe wszystkich towarów – nawet niedodatnich
        /// </summary>
        public bool StorageStateExport
        {
            get { return storageStateExport; }
            set { storageStateExport = value; }
        }

        /// <summary>
        /// Maska opcji eksportu danych
        /// </summary>
        public int ExportOptionMask
        {
            get
            {
                // Bit layout: 1 = price list export, 2 = price list export type, 4 = group export,
                // 8 = group export type, 128 = export stock of all goods. The ExportType values
                // are added as their numeric value, so each fits in one bit only while it is 0 or
                // 1. Bits 16, 32 and 64 are never set here. Example: price list on with type 1,
                // groups off, stock on gives 1 + 2 + 128 = 131.
                return Convert.ToInt32(priceListExport) + (2 * Convert.ToInt32(priceListExportType))
                        + (4 * Convert.ToInt32(groupExport)) + (8 * Convert.ToInt32(groupExportType))
                        + (128 * Convert.ToInt32(storageStateExport));
            }
        }

        #endregion

        #region Contructor

        /// <summary>
        /// Konstruktor
        /// </summary>
        public IMall24Branch()
            : base(BranchType.iMall24)
        {
            _iMallID = 0;
            _hostName = string.Empty;
            _hash = string.Empty;
        }

        /// <summary>
        /// Konstruktor kopiujący
        /// </summary>
        /// <param name="branch">Instancja obiektu Oddział iMall</param>
        public IMall24Branch(IMall24Branch branch)
            : base(branch)
        {
            // For a null source, the base constructor has already run and the iMall fields keep
            // their type defaults.
            if (branch == null)
                return;

            // The contractor and product groups are copied into new objects; the service, picture
            // attribute, both prices and the mapping table are shared with the source branch.
            _iMallID = branch._iMallID;
            _hostName = branch._hostName;
            _hash = branch._hash;
            _tableiMall_XL_mapping = branch._tableiMall_XL_mapping;
            contractorImportGroup = new ContractorGroup(branch.contractorImportGroup);
            priceListExport = branch.priceListExport;
            priceListProductGroup = new ProductGroup(branch.priceListProductGroup);
            priceListExportType = branch.priceListExportType;
            groupExport = branch.groupExport;
            groupExportType = branch.groupExportType;
            orderAutoConfirm = branch.orderAutoConfirm;
            deliveryCostService = branch.deliveryCostService;
            priceListPictureAttribute = branch.priceListPictureAttribute;
            priceListCurrentPrice = branch.priceListCurrentPrice;
            priceListPreviousPrice = branch.priceListPreviousPrice;
            certFingerprint = branch.certFingerprint;
            storageStateExport = branch.storageStateExport;
        }

        /// <summary>
        /// Konstruktor załadowujący dane
        /// </summary>
        /// <param name="branchDataRow">Wiersz z tablicy przechowującej dane oddziaru iMall</param>
        public IMall24Branch(DataRow branchDataRow)
            : base(branchDataRow)
        {
            // For a null row, everything stays at its type default, not at the values the
            // parameterless constructor sets.
            if (branchDataRow == null)
                return;

            try
            {
                // A DBNull column makes Convert throw InvalidCastException, not FormatException.
                // That exception passes through the second catch unchanged.
                _iMallID = Convert.ToInt32(branchDataRow["PcK_iMallID"]);
                _hostName = branchDataRow["PcK_iMallSerwer"].ToString();
                _hash = branchDataRow["PcK_iMallHash"].ToString();

                // The group, product group, service, picture attribute and prices are fetched from
                // the database while the row is being loaded, so building a branch issues several
                // queries.
                contractorImportGroup = ContractorGroupDA
                    .SelectContractorGroup(Convert.ToInt16(branchDataRow["PcK_KnGITyp"]),
                        Convert.ToInt32(branchDataRow["PcK_KnGINumer"]));

                priceListExport = Convert.ToBoolean(branchDataRow["PcK_ExpCennik"]);
                priceListProductGroup = ProductGroupDA
                    .SelectProductGroup(Convert.ToInt16(branchDataRow["PcK_TwGTyp"]),
                        Convert.ToInt32(branchDataRow["PcK_TwGNumer"]));
                priceListExportType = (ExportType) Convert.ToInt16(branchDataRow["PcK_ExpCennikTyp"]);

                groupExport = Convert.ToBoolean(branchDataRow["PcK_ExpGrup"]);
                groupExportType = (ExportType) Convert.ToInt16(branchDataRow["PcK_ExpGrupTyp"]);

                orderAutoConfirm = Convert.ToBoolean(branchDataRow["PcK_ZamPotwierdzaj"]);

                deliveryCostService = ServiceDA
                    .SelectService(Convert.ToInt16(branchDataRow["PcK_ExpTwGTyp"]),
                        Convert.ToInt32(branchDataRow["PcK_ExpTwGNumer"]));
                priceListPictureAttribute = PictureAttributeDA
                    .SelectPictureAttribute(Convert.ToInt32(branchDataRow["PcK_KnGENumer"]));

                priceListCurrentPrice = PriceDA
                    .SelectSourcePrice(Convert.ToInt16(branchDataRow["PcK_NrCeny"]));
                priceListPreviousPrice = PriceDA
                    .SelectPreviousPrice(Convert.ToInt16(branchDataRow["PcK_NrCenyDomyslnej"]));

                certFingerprint = Convert.ToString(branchDataRow["PcK_Certyfikat"]);

                storageStateExport = Convert.ToBoolean(branchDataRow["PcK_ExpCennikStanyZerowe"]);
            }
            catch(FormatException exc)
            {
                // A FormatException from any column is rethrown as a plain Exception carrying the
                // branch-load message, with the original as its inner exception. Callers catching
                // FormatException will not see it.
                throw new Exception(string.Format("Błąd podczas pobierania danych oddziału. " +
                    "Parametr ma nieprawidłowy format. " +
                    "Szczegóły wyjątku: {0}", exc.Message), exc);
            }
            catch(Exception)
            {
                // Every other exception propagates unchanged with its original stack.
                throw;
            }
        }

        #endregion

        public void FILL_TABLEIMALL_XL_MAPPING(int picoID)
        {
            // Each call replaces the whole mapping table, so rows from an earlier call never
            // remain. The column order Typ, iMallID, XLID, Nazwa is what the getters below rely on
            // when they read by index.
            TABLEIMALL_XL_MAPPING = new DataTable("IMALL_XL");

            TABLEIMALL_XL_MAPPING.Columns.Add("Typ", typeof(short));
            TABLEIMALL_XL_MAPPING.Columns.Add("iMallID", typeof(int));
            TABLEIMALL_XL_MAPPING.Columns.Add("XLID", typeof(int));
            TABLEIMALL_XL_MAPPING.Columns.Add("Nazwa", typeof(string));

            SqlConnection connection = new SqlConnection(DB.ConnectionString);
            // Keeps only relations with a non-zero second object type. Nazwa comes from the first
            // 20 characters of the Konfig value (Kon_Numer 736, for type 736 rows), then from Nazwy
            // (type 976), then an empty string. A row therefore never gets a null name once it has
            // passed the joins.
            SqlCommand cmd = new SqlCommand("select PcR_OBI2Typ as Typ, SLW_WartoscN2 as iMallID, PcR_OBI2Numer as XLID, coalesce(left(Kon_Wartosc,20), Naz_nazwa,'') as Nazwa from cdn.PicoRelacje join cdn.Slowniki on PcR_OBINumer = SLW_ID"
                + " left outer join cdn.Konfig on Kon_Numer = 736 and PcR_OBI2Typ = 736 and PcR_OBI2Numer = Kon_Lp"
                + " left outer join cdn.Nazwy on Naz_GIDTyp = 976 and PcR_OBI2Numer = Naz_GIDLp"
                + " where PcR_OBI2Typ<>0 and PcR_ID = @picoId", connection);

            SqlParameter parameter3 = cmd.CreateParameter();
            parameter3.ParameterName = "@picoId";
            // The id is sent as text (VarChar) and compared with PcR_ID on the server.
            parameter3.SqlDbType = SqlDbType.VarChar;
            parameter3.Value = picoID.ToString();
            cmd.Parameters.Add(parameter3);

            SqlDataAdapter adapter = new SqlDataAdapter(cmd);

            // SqlDataAdapter.Fill opens and closes the connection itself when it is closed. A
            // branch with no delivery or payment mappings is rejected with an error rather than
            // left with an empty table. The adapter, command and connection are disposed either
            // way.
            try
            {
                if (adapter.Fill(TABLEIMALL_XL_MAPPING) == 0)
                    throw new Exception(string.Format("Na definicji oddziału, zakładka parametry, brak ustalonych sposobów dostaw/form płatności."));
            }
            finally
            {
                adapter.Dispose();
                cmd.Dispose();
                connection.Dispose();
            }
        }

        /// <summary>
        /// Pobiera nazwę sposobu dostawy na podstawie jej id w iMall w buforze.
        /// </summary>
        public string GET_TABLEIMALL_XL_MAPPING_DELIVERY(int imallID)
        {
            // Needs FILL_TABLEIMALL_XL_MAPPING to have run first, otherwise the table is null.
            // With no matching row, indexing [0] throws. With duplicate rows, the first returned
            // by Select wins. Column 3 is Nazwa.
            return TABLEIMALL_XL_MAPPING.Select("Typ = 976 AND iMallID = " + imallID)[0][3].ToString();
        }

        /// <summary>
        /// Pobiera id formy płatności w XL na podstawie jej id w iMall.
        /// </summary>
        public int GET_TABLEIMALL_XL_MAPPING_PAYMENT(int imallID)
        {
            // Same preconditions as the delivery lookup. Column 2 is XLID, and it is read back
            // through its string form.
            return int.Parse(TABLEIMALL_XL_MAPPING.Select("Typ = 736 AND iMallID = " + imallID)[0][2].ToString());
        }
    }

    /// <summary>
    /// Kolekcja oddziałów iMall
    /// </summary>
    public class IMall24BranchCollection : System.Collections.Generic.List<IMall24Branch>
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public IMall24BranchCollection()
        {
        }

        /// <summary>
        /// Konstruktor pobierający dane o oddziałach z bd
        /// </summary>
        /// <param name="branchDataTable">Tabela z danymi oddziałów</param>
        public IMall24BranchCollection(DataTable branchDataTable)
        {
            // Creates one branch per row in table order. A null table throws. Row load errors
            // propagate and leave the collection partly filled.
            foreach (DataRow branchRow in branchDataTable.Rows)
                Add(new IMall24Branch(branchRow));
        }
    }
}
