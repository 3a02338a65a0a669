#region Reference

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;
using System.Runtime.InteropServices;

#endregion

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects
{
    /// <summary>
    /// Odział Mobile Sales
    /// </summary>
    public class MobileSalesBranch : BranchERPs
    {
        #region Private Members

        /// <summary>Grupa importowanych kontrahentów</summary>
        private ContractorGroup contractorImportGroup;
        /// <summary>Flaga określająca, czy eksportowany cennik</summary>
        private bool priceListExport;
        /// <summary>Grupa towarów eksportowanych do PocketPC za pomocą cennika</summary>
        private ProductGroup priceListProductGroup;
        /// <summary>Typ eksportu cennika</summary>
        private ExportType priceListExportType;

        /// <summary>Flaga określająca, czy eksportowana grupa towarow</summary>
        private bool groupExport;
        /// <summary>Typ eksportu grup towarów</summary>
        private ExportType groupExportType;
        /// <summary>Flaga automatycznego potwierdzania zamówień</summary>
        private bool orderAutoConfirm;
        /// <summary>Ścieżka do folderu Dalnerix ERP Mobile Handel</summary>
        private string exchangeDirectory;
        /// <summary>Ścieżka do pliku z danymi eksportu</summary>
        private string exchangePath;
        /// <summary>Ścieżka do folderu z archiwalnymi plikami</summary>
        private string archivePath;

        /// <summary>Grupa eksportowanych kontrahentów</summary>
        private ContractorGroup contractorExportGroup;
        /// <summary>Flaga określająca, czy eksportować informacje o kontrahentach</summary>
        private bool contractorExport;
        /// <summary>Typ eksportu kontrahentów</summary>
        private ExportType contractorExportType;
        /// <summary>Flaga określająca, czy eksportować informacje o płatnościach od kontrahentów</summary>
        private bool contractorPaymentExport;
        /// <summary>Flaga określająca, czy eksportować cennik (ceny zakupu)</summary>
        private bool priceListBuyPriceExport;
        /// <summary>Flaga określająca, czy eksportować informacje o sprzedaży PRM</summary>
        private bool saleExport;
        /// <summary>Typ eksportu sprzedaży</summary>
        private ExportType saleExportType;
        /// <summary>Flaga określająca, czy wysyłać ilość towarów z MM jako informacja dodatkowa</summary>
        private bool mmBuffer;
        /// <summary>Seria Raportów Administracyjnych</summary>
        private PakSeries pakSeries;
        /// <summary>Flaga automatycznej synchronizacji płatności</summary>
        private bool autoSynchroPaymentException;
        /// <summary>Od daty</summary>
        private DateTime autoSynchroPaymentExceptionFrom;
        /// <summary>Do daty</summary>
        private DateTime autoSynchroPaymentExceptionTo;

        /// <summary>
        /// Flaga określająca, czy będzie eksportowana konfiguracja OP Jeden
        /// </summary>
        private bool configurationExport;
        /// <summary>
        /// Flaga określająca, czy będzie eksportowany callback OP Jeden
        /// </summary>
        private bool callbackExport;
        /// <summary>
        /// Flaga określająca, czy będzie eksportowany raport z MM OP Jeden
        /// </summary>
        private bool reportExport;

        #endregion // Private Members

        #region Public Properties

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
        /// Grupa towarów eksportowanych do PocketPC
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
        /// Flaga określająca, czy eksportować grupę towarów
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
        /// Ścieżka do folderu Dalnerix ERP Mobile Handel
        /// </summary>
        public string ExchangeDirectory
        {
            get { return exchangeDirectory; }
            set { exchangeDirectory = value; }
        }

        /// <summary>
        /// Ścieżka do pliku, do którego będą zapisane wyeksportowane dane
        /// </summary>
        public string ExchangePath
        {
            get { return exchangePath; }
            set { exchangePath = value; }
        }

        /// <summary>
        /// Ścieżka do folderu z archiwalnymi plikami
        /// </summary>
        public string ArchivePath
        {
            get { return archivePath; }
            set { archivePath = value; }
        }

        /// <summary>
        /// Grupa eksportowanych kontrahentów
        /// </summary>
        public ContractorGroup ContractorExportGroup
        {
            get { return contractorExportGroup; }
            set { contractorExportGroup = value; }
        }

        /// <summary>
        /// Flaga określająca, czy eksportować informacje o kontrahentach
        /// </summary>
        public bool ContractorExport
        {
            get { return contractorExport; }
            set { contractorExport = value; }
        }

        /// <summary>
        /// Typ eksportu kontrahentów. Pełny lub Różnicowy.
        /// </summary>
        public ExportType ContractorExportType
        {
            get { return contractorExportType; }
            set { contractorExportType = value; }
        }

        /// <summary>
        /// Flaga określająca, czy eksportować informacje o płatnościach od kontrahentów
        /// </summary>
        public bool ContractorPaymentExport
        {
            get { return contractorPaymentExport; }
            set { contractorPaymentExport = value; }
        }

        /// <summary>
        /// Flaga określająca, czy eksportować cennik (ceny zakupu)
        /// </summary>
        public bool PriceListBuyPriceExport
        {
            get { return priceListBuyPriceExport; }
            set { priceListBuyPriceExport = value; }
        }

        /// <summary>
        /// Flaga określająca, czy eksportować informacje o sprzedaży PRM
        /// </summary>
        public bool SaleExport
        {
            get { return saleExport; }
            set { saleExport = value; }
        }

        /// <summary>
        /// Typ eksportu sprzedaży. Pełny lub Różnicowy.
        /// </summary>
        public ExportType SaleExportType
        {
            get { return saleExportType; }
            set { saleExportType = value; }
        }

        /// <summary>
        /// Flaga określająca, czy wysyłać ilość towarów z MM jako informacja dodatkowa
        /// </summary>
        public bool MmBuffer
        {
            get { return mmBuffer; }
            set { mmBuffer = value; }
        }

        /// <summary>
        /// Seria Raportów Administracyjnych
        /// </summary>
        public PakSeries PakSeries
        {
            get { return pakSeries; }
            set { pakSeries = value; }
        }

        /// <summary>
        /// Flaga automatycznej synchronizacji płatności
        /// </summary>
        public bool AutoSynchroPaymentException
        {
            get { return autoSynchroPaymentException; }
            set { autoSynchroPaymentException = value; }
        }
        /// <summary>
        ///  Od daty
        /// </summary>
        public DateTime AutoSynchroPaymentExceptionFrom
        {
            get { return autoSynchroPaymentExceptionFrom; }
            set { autoSynchroPaymentExceptionFrom = value; }
        }
        /// <summary>
        /// Do daty
        /// </summary>
        public DateTime AutoSynchroPaymentExceptionTo
        {
            get { return autoSynchroPaymentExceptionTo; }
            set {autoSynchroPaymentExceptionTo = value; }
        }

        /// <summary>
        /// Flaga określająca, czy będzie eksportowana konfiguracja OP Jeden.
        /// </summary>
        public bool ConfigurationExport
        {
            get { return configurationExport; }
            set { configurationExport = value; }
        }
        /// <summary>
        /// Flaga określająca, czy będzie eksportowany callback OP Jeden.
        /// </summary>
        public bool CallbackExport
        {
            get { return callbackExport; }
            set { callbackExport = value; }
        }
        /// <summary>
        /// Flaga określająca, czy będzie eksportowany raport z MM OP Jeden.
        /// </summary>
        public bool ReportExport
        {
            get { return reportExport; }
            set { reportExport = value; }
        }

        /// <summary>
        /// Pomocnicza jest wykorzystywana zmienna przechowująca domyślną nazwę
        /// pliku wejściowego.
        /// </summary>
        public string DefaultInputFileName
        {
            get
            {
                // Uses the directory with trailing backslashes removed, then "dla_" and the centre
                // name. Centre must be non-null when this is read. With an empty directory, the
                // result starts with a backslash, for example "\dla_X".
                return new StringBuilder()
                    .AppendFormat("{0}\\dla_{1}", exchangeDirectory.TrimEnd('\\'), Centre.Name).ToString();
            }
        }

        /// <summary>
        /// Pomocnicza, przechowująca domyślną nazwę pliku wyjściowego.
        /// </summary>
        public string DefaultOutputFileName
        {
            get
            {
                // Same rule as the input name but with "od_". An empty directory gives "\od_X".
                return new StringBuilder()
                    .AppendFormat("{0}\\od_{1}", exchangeDirectory.TrimEnd('\\'), Centre.Name).ToString();
            }
        }

        /// <summary>
        /// Maska opcji eksportu danych (dla GUI)
        /// </summary>
        public int ExportOptionMask
        {
            get
            {
                // Bit layout for the GUI: 1 = configuration, 2 = contractors, 4 = contractor
                // export type, 8 = price list, 16 = price list type, 32 = sales, 64 = sales type,
                // 128 = groups, 256 = group type. The callback and report flags are not in the
                // mask. Example: contractors on with type 1 and everything else off gives 2 + 4 =
                // 6.
                return Convert.ToInt16(configurationExport)
                    + (2 * Convert.ToInt16(contractorExport)) + (4 * Convert.ToInt16(contractorExportType))
                    + (8 * Convert.ToInt16(priceListExport)) + (16 * Convert.ToInt16(priceListExportType))
                    + (32 * Convert.ToInt16(saleExport)) + (64 * Convert.ToInt16(saleExportType))
                    + (128 * Convert.ToInt16(groupExport)) + (256 * Convert.ToInt16(groupExportType));
            }
            set
            {
                // Each bit is isolated and divided down to 0 or 1, so bits above 256 are ignored.
                // Setting 6 and reading back returns 6 as long as ExportType 1 is a defined value.
                configurationExport = Convert.ToBoolean(value & 1);
                contractorExport = Convert.ToBoolean((value & 2) / 2);
                contractorExportType = (ExportType)((value & 4) / 4);
                priceListExport = Convert.ToBoolean((value & 8) / 8);
                priceListExportType = (ExportType)((value & 16) / 16);
                saleExport = Convert.ToBoolean((value & 32) / 32);
                saleExportType = (ExportType)((value & 64) / 64);
                groupExport = Convert.ToBoolean((value & 128) / 128);
                groupExportType = (ExportType)((value & 256) / 256);
            }
        }


        /// <summary>
        /// Native function from CDNCMN32. The library must be loadable when this is first called,
        /// or the call throws. A result of 1 switches the exchange folder to the per-user
        /// application data path.
        /// </summary>
        [DllImport("CDNCMN32")]
        private static extern byte CzyXLWChmurze();

        #endregion

        #region Contructors

        /// <summary>
        /// Konstruktor
        /// </summary>
        public MobileSalesBranch()
            : base(BranchType.MobileSales)
        {
            contractorImportGroup = new ContractorGroup();
            priceListExport = true;
            priceListProductGroup = new ProductGroup();
            priceListExportType = ExportType.Differential;
            groupExport = false;
            groupExportType = ExportType.Differential;

            orderAutoConfirm = false;

            exchangeDirectory = "";
            // Must come after exchangeDirectory is set, because the default output name is built
            // from it. With the empty directory this yields "\od_<centre>.xlo".
            exchangePath = DefaultOutputFileName + ".xlo";
            archivePath = "";

            contractorExportGroup = new ContractorGroup();
            contractorExport = true;
            contractorExportType = ExportType.Differential;
            contractorPaymentExport = true;
            priceListBuyPriceExport = true;
            saleExport = true;
            saleExportType = ExportType.Differential;
            mmBuffer = false;
            pakSeries = new PakSeries();

            autoSynchroPaymentException = false;
            // Both payment exception dates start at the same fixed day, so the range is empty
            // until real dates are loaded.
            autoSynchroPaymentExceptionFrom = new DateTime(1990, 01, 01, 00, 00, 00);
            autoSynchroPaymentExceptionTo = new DateTime(1990, 01, 01, 00, 00, 00);

            configurationExport = false;
            callbackExport = false;
            reportExport = false;
        }

        /// <summary>
        /// Konstruktor ładujący dane
        /// </summary>
        /// <param name="branchDataRow">Wiersz z tablicy przechowującej dane oddziaru mobilna sprzedaż</param>
        public MobileSalesBranch(DataRow branchDataRow) : base(branchDataRow)
        {
            // For a null row, the fields keep their type defaults (false and null), not the
            // defaults set by the parameterless constructor.
            if (branchDataRow == null)
                return;
            
            contractorImportGroup = ContractorGroupDA
                .SelectContractorGroup(Convert.ToInt16(branchDataRow["PcK_KnGITyp"]),
                    Convert.ToInt32(branchDataRow["PcK_KnGINumer"]));
            priceListExport = Convert.ToBoolean(branchDataRow["PcK_ExpCennik"]);
            priceListProductGroup = ProductGroupDA
                .SelectProductGroup(Convert.ToInt16(branchDataRow["PcK_TwGTyp"]), 
                    Convert.ToInt32(branchDataRow["PcK_TwGNumer"]));
            priceListExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpCennikTyp"]);
            groupExport = Convert.ToBoolean(branchDataRow["PcK_ExpGrup"]);
            groupExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpGrupTyp"]);

            orderAutoConfirm = Convert.ToBoolean(branchDataRow["PcK_ZamPotwierdzaj"]);

            // In the cloud case the exchange folder comes from the APPDATA environment variable,
            // and the PcK_PicoSMTP column is ignored.
            if (CzyXLWChmurze() == 1)
                exchangeDirectory = System.IO.Path.Combine(Environment.GetEnvironmentVariable("APPDATA"), "Dalnerix ERP XL");
            else
                exchangeDirectory = Convert.ToString(branchDataRow["PcK_PicoSMTP"]);

            // Recomputed after exchangeDirectory is known, since the output name depends on it.
            exchangePath = DefaultOutputFileName + ".xlo";
            archivePath = Convert.ToString(branchDataRow["PcK_KatalogArchiwum"]);

            contractorExportGroup = ContractorGroupDA
                .SelectContractorGroup(Convert.ToInt16(branchDataRow["PcK_KnGETyp"]),
                    Convert.ToInt32(branchDataRow["PcK_KnGENumer"]));
            contractorExport = Convert.ToBoolean(branchDataRow["PcK_ExpKnt"]);
            contractorExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpKntTyp"]);
            contractorPaymentExport = Convert.ToBoolean(branchDataRow["PcK_ExpKntPlatnosci"]);
            priceListBuyPriceExport = Convert.ToBoolean(branchDataRow["PcK_CenaZakupu"]);
            saleExport = Convert.ToBoolean(branchDataRow["PcK_ExpPrm"]);
            saleExportType = (ExportType)Convert.ToInt16(branchDataRow["PcK_ExpPrmTyp"]);
            mmBuffer = Convert.ToBoolean(branchDataRow["PcK_MMInfo"]);
            // The series is looked up by its string code taken from the row.
            pakSeries = PakSeriesDA.SelectPakSeries(Convert.ToString(branchDataRow["PcK_SeriaRAK"]));

            autoSynchroPaymentException = Convert.ToBoolean(branchDataRow["PcK_ASTermin"]);
            // A DBNull in either date column makes Convert.ToDateTime throw, and the constructor
            // does not catch it.
            autoSynchroPaymentExceptionFrom = Convert.ToDateTime(branchDataRow["PcK_ASTerminOd"]);
            autoSynchroPaymentExceptionTo = Convert.ToDateTime(branchDataRow["PcK_ASTerminDo"]);

            // These three flags are not stored in the row and always start as false after loading.
            // They can only be turned on afterwards, through the mask or the properties.
            configurationExport = false;
            callbackExport = false;
            reportExport = false;
        }

        #endregion // Contructors
    }

    /// <summary>
    /// Kolekcja oddziałów mobilnych
    /// </summary>
    public class MobileSalesBranchCollection : System.Collections.Generic.List<MobileSalesBranch>
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public MobileSalesBranchCollection()
        {
        }

        /// <summary>
        /// Konstruktor pobierający dane o oddziałach z bd
        /// </summary>
        /// <param name="branchDataTable">Tabela z danymi oddziałów</param>
        public MobileSalesBranchCollection(DataTable branchDataTable)
        {
            // Creates one branch per row in table order. A null table throws, and a failing row
            // stops the loop with the earlier rows already added.
            foreach (DataRow branchRow in branchDataTable.Rows)
                Add(new MobileSalesBranch(branchRow));
        }
    }
}
