/*
 * Writes, deletes and reads branch configuration records for several branch kinds by turning their
 * members into parameters for two stored procedures, plus one literal DELETE. Each write goes to
 * CDN.OFFLXL_AktualizujOddzial. The InsertBranch overloads send 0 as @PcK_PicoID and the
 * UpdateBranch overloads send branch.PicoID, and where a kind has both, the two calls use the same
 * parameter names. The Optima, XL, Altum and mobile-sales updates take sixteen shared parameters
 * from AktualizujOddzialCommonParams, which binds to the branch at run time and gives the exchange
 * and archive paths exactly one trailing backslash. Each branch read goes to
 * CDN.OFFLXL_PobierzDaneOddzialu with an @ID and, except in SelectBranch, a @Typ; single reads
 * return a default object instead of null when the first table has no rows, and list reads wrap
 * the whole first table in a typed collection. CheckBranchType asks a separate procedure for the
 * kind stored under an ID.
 */
using System;
using System.Data;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess
{
    /// <summary>
    /// Has no fields, so nothing carries over between calls. Each method builds a fresh DBSp or
    /// DBText inside a using block, adds its parameters, runs one call and lets the block dispose
    /// the wrapper on return or on exception. Every UtworzParametr call has the same shape:
    /// parameter name, DbType, a size (4 beside Int32, 2 beside Int16, a length such as 50, 64, 200
    /// or 255 beside String), the value, an empty string, the wrapper's Cmd and
    /// DataRowVersion.Current.
    /// </summary>
    public static class BranchDA
    {
        /// <summary>
        /// Removes the configuration row whose PcK_PicoID equals id with a literal DELETE instead
        /// of a stored procedure. No existence check is made first. For an ID that has no row, the
        /// result is whatever ExecS yields, passed through Convert.ToInt32.
        /// </summary>
        public static int DeleteBranch(int id)
        {
            // string.Format only inserts the placeholder, never the id itself. It inserts the
            // named marker @PcK_PicoID when DB.IsPSQL is true and a bare question mark otherwise.
            // Providers that use the question-mark style bind by position, so in that case the
            // single parameter added below is matched by its place, and any further parameter
            // would have to be added in the order of its marker.
            using (DBText db = new DBText(string.Format(@"DELETE FROM CDN.PicoKonfig WHERE PcK_PicoID = {0}", DB.IsPSQL ? "@PcK_PicoID" : "?")))
            {
                // The parameter is named @PcK_PicoID in both cases and is the only one added, so
                // it is also first for the positional text. id is sent as a 4-byte Int32, so every
                // int value passes through unchanged.
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoID", DbType.Int32, 4, id, "", db.Cmd, DataRowVersion.Current));
                // Convert.ToInt32 turns a null result into 0 and throws InvalidCastException on
                // DBNull.Value, so the caller cannot tell a returned 0 from a returned null.
                return Convert.ToInt32(db.ExecS());
            }
        }

        public static int InsertBranch(OptimaBranch branch)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_AktualizujOddzial", 0))
            {
                // 0 is the ID that every InsertBranch overload sends. The UpdateBranch overloads
                // put the branch's PicoID in this position, and on this side that value is all
                // that tells one call from the other.
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                // Only the Optima overloads send the three storage numbers. MainStorage,
                // ReturnStorage and OrderStorage are dereferenced directly, so each must be
                // non-null or a NullReferenceException is thrown before the procedure runs. The
                // same holds for Centre, the group objects, PriceListSourcePrice and PakSeries
                // further down.
                db.Parameters.Add(DB.UtworzParametr("@PcK_MagNumer", DbType.Int32, 4, branch.MainStorage.StorageID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_MagZwrNumer", DbType.Int32, 4, branch.ReturnStorage.StorageID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_MagZamNumer", DbType.Int32, 4, branch.OrderStorage.StorageID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_CentrumID", DbType.Int32, 4, branch.Centre.CentreID, "", db.Cmd, DataRowVersion.Current));
                // The (short) casts fit each value to its Int16 parameter. In the default
                // unchecked context, a value outside -32768..32767 keeps only its low 16 bits
                // instead of throwing.
                db.Parameters.Add(DB.UtworzParametr("@PcK_Stan", DbType.Int16, 2, (short)branch.State, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_EtapSynchronizacji", DbType.Int16, 2, (short)branch.SynchroState, "", db.Cmd, DataRowVersion.Current));
                // TrimEnd strips every trailing backslash and one is then appended, so the stored
                // exchange directory ends in exactly one. A path ending in two backslashes loses
                // one, a path with none gains one, and an empty string becomes a single backslash.
                // A null ExchangeDirectory throws NullReferenceException here.
                // AktualizujOddzialCommonParams applies the same step, but the XL, XL client and
                // Altum inserts send the path unchanged.
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoSMTP", DbType.String, 200, branch.ExchangeDirectory.TrimEnd('\\') + "\\", "", db.Cmd, DataRowVersion.Current));
                // The archive path is normalised the same way, under a size of 255 instead of the
                // 200 used for the exchange directory.
                db.Parameters.Add(DB.UtworzParametr("@PcK_KatalogArchiwum", DbType.String, 255, branch.ArchivePath.TrimEnd('\\') + "\\", "", db.Cmd, DataRowVersion.Current));
                // Each group reference is sent as its GidTyp and GidNumer, both Int32, and both
                // halves are read from the same object. The import group, the export group and the
                // price-list product group each fill one such pair.
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGITyp", DbType.Int32, 4, branch.ContractorImportGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGINumer", DbType.Int32, 4, branch.ContractorImportGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGETyp", DbType.Int32, 4, branch.ContractorExportGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGENumer", DbType.Int32, 4, branch.ContractorExportGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
                // Convert.ToInt16 is used for the option values instead of a cast. For a bool it
                // yields 1 or 0, and for a number outside the Int16 range it throws
                // OverflowException instead of wrapping as the (short) casts do.
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpKnt", DbType.Int16, 2, Convert.ToInt16(branch.ContractorExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpKntTyp", DbType.Int16, 2, (short)branch.ContractorExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpKntPlatnosci", DbType.Int16, 2, Convert.ToInt16(branch.ContractorPaymentExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennik", DbType.Int16, 2, Convert.ToInt16(branch.PriceListExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_TwGTyp", DbType.Int32, 4, branch.PriceListProductGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_TwGNumer", DbType.Int32, 4, branch.PriceListProductGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennikTyp", DbType.Int16, 2, (short)branch.PriceListExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennikStanyZerowe", DbType.Int16, 2, Convert.ToInt16(branch.PriceListZeroStateExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_CenaZakupu", DbType.Int16, 2, Convert.ToInt16(branch.PriceListBuyPriceExport), "", db.Cmd, DataRowVersion.Current));
                // PriceListAutonomousPriceCount is handed over as it is, with no conversion, under
                // an Int16 parameter of size 2.
                db.Parameters.Add(DB.UtworzParametr("@PcK_IloscCenAutonomicznych", DbType.Int16, 2, branch.PriceListAutonomousPriceCount, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_NrCenyWzorcowej", DbType.Int16, 2, branch.PriceListSourcePrice.PriceID, "", db.Cmd, DataRowVersion.Current));
                // For Optima, @PcK_NrCenyDomyslnej carries the converted
                // PriceListAutonomousPriceAsDefault value. The e-shop overloads fill the same name
                // with PriceListPreviousPrice.PriceID instead.
                db.Parameters.Add(DB.UtworzParametr("@PcK_NrCenyDomyslnej", DbType.Int16, 2, Convert.ToInt16(branch.PriceListAutonomousPriceAsDefault), "", db.Cmd, DataRowVersion.Current));
                // @PcK_ExpPrm and @PcK_ExpPrmTyp are sent only by the Optima, XL, Altum and
                // mobile-sales overloads, each time as a Convert.ToInt16 value followed by a
                // (short) type.
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrm", DbType.Int16, 2, Convert.ToInt16(branch.SaleExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrmTyp", DbType.Int16, 2, (short)branch.SaleExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrup", DbType.Int16, 2, Convert.ToInt16(branch.GroupExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrupTyp", DbType.Int16, 2, (short)branch.GroupExportType, "", db.Cmd, DataRowVersion.Current));
                // LockMask is cast to int for the Int32 @PcK_Blokady. Among these methods, only
                // the Optima and XL inserts and updates send this parameter; the Altum,
                // mobile-sales, e-shop and XL client overloads leave it out.
                db.Parameters.Add(DB.UtworzParametr("@PcK_Blokady", DbType.Int32, 4, (int)branch.LockMask, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ZamPotwierdzaj", DbType.Int16, 2, Convert.ToInt16(branch.OrderAutoConfirm), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_MMInfo", DbType.Int16, 2, Convert.ToInt16(branch.MmBuffer), "", db.Cmd, DataRowVersion.Current));
                // @PcK_LogFlag here and @PcK_IloscDniFAPA two lines below appear only in the two
                // Optima write overloads.
                db.Parameters.Add(DB.UtworzParametr("@PcK_LogFlag", DbType.Int16, 2, Convert.ToInt16(branch.DetailedLogging), "", db.Cmd, DataRowVersion.Current));
                // PakSeries.Name is sent as a string of size 255, so PakSeries itself must be
                // non-null.
                db.Parameters.Add(DB.UtworzParametr("@PcK_SeriaRAK", DbType.String, 255, branch.PakSeries.Name, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_IloscDniFAPA", DbType.Int32, 4, branch.FsFromPaDayCount, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Typ", DbType.Int16, 2, (short)branch.BranchType, "", db.Cmd, DataRowVersion.Current));
                // @PcK_AS, @PcK_ASSerwer (255 characters) and @PcK_ASKomp (64 characters) are sent
                // by every overload that builds a DBSp for writing. Together with the ID, centre,
                // state, SynchroState and type, they are the only parameters that every such
                // overload shares.
                db.Parameters.Add(DB.UtworzParametr("@PcK_AS", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchro), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASSerwer", DbType.String, 255, branch.AutoSynchroServer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASKomp", DbType.String, 64, branch.AutoSynchroComputer, "", db.Cmd, DataRowVersion.Current));
                // The flag is followed by the encoded From and To times. The three appear together
                // in the Optima, XL, Altum and mobile-sales overloads and nowhere else.
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTermin", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchroPaymentException), "", db.Cmd, DataRowVersion.Current));
                // The From time becomes one integer by weighting the hour by 360000 and the minute
                // by 6000; seconds and smaller parts are ignored. For 08:30 that is 360000 * 8 +
                // 6000 * 30 = 2,880,000 + 180,000 = 3,060,000. The largest possible value, for
                // 23:59, is 8,280,000 + 354,000 = 8,634,000, well inside the Int32 range.
                int milliseconds = 360000 * branch.AutoSynchroPaymentExceptionFrom.Hour + 6000 * branch.AutoSynchroPaymentExceptionFrom.Minute;
                // A result of 0, which only 00:00 produces, is sent as 0. Every other result has 1
                // added, so 08:30 goes out as 3,060,001 and a time other than 00:00 is never sent
                // as 0.
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminOd", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));
                // The same variable is reused for the To time with the same formula and the same
                // zero rule. The two values are computed independently, and the code places no
                // ordering rule between From and To.
                milliseconds = 360000 * branch.AutoSynchroPaymentExceptionTo.Hour + 6000 * branch.AutoSynchroPaymentExceptionTo.Minute;
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminDo", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));

                // The ExecS result goes through Convert.ToInt32, with the same null-to-0 behaviour
                // as in DeleteBranch. What the number denotes is decided by the procedure.
                return Convert.ToInt32(db.ExecS());
            }
        }

        /// <summary>
        /// Writes an e-shop branch with a smaller and partly different parameter set from the other
        /// kinds. It sends no storage numbers, paths, lock mask or time window, but it does send a
        /// certificate fingerprint, current and previous price numbers and a delivery-cost service
        /// pair. The names and order match UpdateBranch(EShopBranch), which also lists its
        /// parameters inline.
        /// </summary>
        public static int InsertBranch(EShopBranch branch)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_AktualizujOddzial", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_CentrumID", DbType.Int32, 4, branch.Centre.CentreID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Stan", DbType.Int16, 2, (short)branch.State, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_EtapSynchronizacji", DbType.Int16, 2, (short)branch.SynchroState, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGITyp", DbType.Int32, 4, branch.ContractorImportGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGINumer", DbType.Int32, 4, branch.ContractorImportGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
                // @PcK_KnGENumer, the export-group number in the other overloads, carries
                // PriceListPictureAttribute.AttributeID for e-shop branches, and no @PcK_KnGETyp
                // is sent beside it. The import group still goes as a full GidTyp and GidNumer
                // pair.
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGENumer", DbType.Int32, 4, branch.PriceListPictureAttribute.AttributeID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennik", DbType.Int16, 2, Convert.ToInt16(branch.PriceListExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_TwGTyp", DbType.Int32, 4, branch.PriceListProductGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_TwGNumer", DbType.Int32, 4, branch.PriceListProductGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennikTyp", DbType.Int16, 2, (short)branch.PriceListExportType, "", db.Cmd, DataRowVersion.Current));
                // The current price's PriceID goes to @PcK_NrCeny, a name that no other branch
                // kind sends. The previous price's PriceID goes to @PcK_NrCenyDomyslnej.
                db.Parameters.Add(DB.UtworzParametr("@PcK_NrCeny", DbType.Int32, 4, branch.PriceListCurrentPrice.PriceID, "", db.Cmd, DataRowVersion.Current));
                // This parameter is declared Int32 of size 4 here, while UpdateBranch(EShopBranch)
                // declares it Int16 of size 2.
                db.Parameters.Add(DB.UtworzParametr("@PcK_NrCenyDomyslnej", DbType.Int32, 4, branch.PriceListPreviousPrice.PriceID, "", db.Cmd, DataRowVersion.Current));
                // The delivery-cost service is sent as a GidTyp and GidNumer pair under the
                // @PcK_ExpTwG names, which only the e-shop overloads use.
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpTwGTyp", DbType.Int32, 4, branch.DeliveryCostService.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpTwGNumer", DbType.Int32, 4, branch.DeliveryCostService.GidNumer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrup", DbType.Int16, 2, Convert.ToInt16(branch.GroupExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrupTyp", DbType.Int16, 2, (short)branch.GroupExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ZamPotwierdzaj", DbType.Int16, 2, Convert.ToInt16(branch.OrderAutoConfirm), "", db.Cmd, DataRowVersion.Current));
                // CertFingerprint is sent as a string of size 50, the shortest string size
                // declared in this class.
                db.Parameters.Add(DB.UtworzParametr("@PcK_Certyfikat", DbType.String, 50, branch.CertFingerprint, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Typ", DbType.Int16, 2, (short)branch.BranchType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_AS", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchro), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASSerwer", DbType.String, 255, branch.AutoSynchroServer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASKomp", DbType.String, 64, branch.AutoSynchroComputer, "", db.Cmd, DataRowVersion.Current));
                // StorageStateExport fills @PcK_ExpCennikStanyZerowe, the name that Optima uses
                // for PriceListZeroStateExport. Here it goes through Convert.ToInt32 as an Int32
                // of size 4, while UpdateBranch(EShopBranch) sends it through Convert.ToInt16 as
                // an Int16 of size 2.
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennikStanyZerowe", DbType.Int32, 4, Convert.ToInt32(branch.StorageStateExport), "", db.Cmd, DataRowVersion.Current));
                
                return Convert.ToInt32(db.ExecS());
            }
        }

        /// <summary>
        /// Creates an XL branch with the same parameter names and order as UpdateBranch(XLBranch),
        /// apart from the 0 ID. The difference is in the two paths. This overload sends
        /// ExchangeDirectory and ArchivePath exactly as held, while the update passes them through
        /// AktualizujOddzialCommonParams, so an insert followed by an update of the same object can
        /// store different path strings.
        /// </summary>
        public static int InsertBranch(XLBranch branch)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_AktualizujOddzial", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_CentrumID", DbType.Int32, 4, branch.Centre.CentreID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Stan", DbType.Int16, 2, (short)branch.State, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_EtapSynchronizacji", DbType.Int16, 2, (short)branch.SynchroState, "", db.Cmd, DataRowVersion.Current));
                // The path is sent as held: a trailing backslash is neither added nor removed, and
                // a null value is passed on to UtworzParametr instead of throwing here as it would
                // in the trimming overloads.
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoSMTP", DbType.String, 200, branch.ExchangeDirectory, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KatalogArchiwum", DbType.String, 255, branch.ArchivePath, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGITyp", DbType.Int32, 4, branch.ContractorImportGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGINumer", DbType.Int32, 4, branch.ContractorImportGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGETyp", DbType.Int32, 4, branch.ContractorExportGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGENumer", DbType.Int32, 4, branch.ContractorExportGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpKnt", DbType.Int16, 2, Convert.ToInt16(branch.ContractorExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpKntTyp", DbType.Int16, 2, (short)branch.ContractorExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpKntPlatnosci", DbType.Int16, 2, Convert.ToInt16(branch.ContractorPaymentExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennik", DbType.Int16, 2, Convert.ToInt16(branch.PriceListExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_TwGTyp", DbType.Int32, 4, branch.PriceListProductGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_TwGNumer", DbType.Int32, 4, branch.PriceListProductGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennikTyp", DbType.Int16, 2, (short)branch.PriceListExportType, "", db.Cmd, DataRowVersion.Current));
                // The XL-specific run starts here, after the sixteen shared values. From this line
                // down, the list matches UpdateBranch(XLBranch) line for line.
                db.Parameters.Add(DB.UtworzParametr("@PcK_CenaZakupu", DbType.Int16, 2, Convert.ToInt16(branch.PriceListBuyPriceExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrm", DbType.Int16, 2, Convert.ToInt16(branch.SaleExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrmTyp", DbType.Int16, 2, (short)branch.SaleExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrup", DbType.Int16, 2, Convert.ToInt16(branch.GroupExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrupTyp", DbType.Int16, 2, (short)branch.GroupExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Blokady", DbType.Int32, 4, (int)branch.LockMask, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ZamPotwierdzaj", DbType.Int16, 2, Convert.ToInt16(branch.OrderAutoConfirm), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_MMInfo", DbType.Int16, 2, Convert.ToInt16(branch.MmBuffer), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_SeriaRAK", DbType.String, 255, branch.PakSeries.Name, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Typ", DbType.Int16, 2, (short)branch.BranchType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_AS", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchro), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASSerwer", DbType.String, 255, branch.AutoSynchroServer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASKomp", DbType.String, 64, branch.AutoSynchroComputer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTermin", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchroPaymentException), "", db.Cmd, DataRowVersion.Current));
                // The time is encoded as in the Optima insert: hour times 360000 plus minute times
                // 6000, with 0 kept as 0 and anything else raised by 1. 17:00 gives 6,120,000 and
                // is sent as 6,120,001.
                int milliseconds = 360000 * branch.AutoSynchroPaymentExceptionFrom.Hour + 6000 * branch.AutoSynchroPaymentExceptionFrom.Minute;
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminOd", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));
                milliseconds = 360000 * branch.AutoSynchroPaymentExceptionTo.Hour + 6000 * branch.AutoSynchroPaymentExceptionTo.Minute;
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminDo", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));

                return Convert.ToInt32(db.ExecS());
            }
        }

        /// <summary>
        /// Creates an XL client branch with ten parameters: ID 0, centre, state, SynchroState, the
        /// two paths, the type and the three automatic-synchronisation values. No group, export,
        /// price-list or time-window parameter is sent for this kind. The paths go out as held,
        /// whereas UpdateBranch(XLClientBranch) trims them inline to one trailing backslash.
        /// </summary>
        public static int InsertBranch(XLClientBranch branch)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_AktualizujOddzial", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_CentrumID", DbType.Int32, 4, branch.Centre.CentreID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Stan", DbType.Int16, 2, (short)branch.State, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_EtapSynchronizacji", DbType.Int16, 2, (short)branch.SynchroState, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoSMTP", DbType.String, 200, branch.ExchangeDirectory, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KatalogArchiwum", DbType.String, 255, branch.ArchivePath, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Typ", DbType.Int16, 2, (short)branch.BranchType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_AS", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchro), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASSerwer", DbType.String, 255, branch.AutoSynchroServer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASKomp", DbType.String, 64, branch.AutoSynchroComputer, "", db.Cmd, DataRowVersion.Current));

                return Convert.ToInt32(db.ExecS());
            }
        }

        /// <summary>
        /// Creates an Altum branch with the same parameter set as the XL insert minus the lock
        /// mask. The exchange and archive paths are sent as held, without the
        /// single-trailing-backslash step that UpdateBranch(AltumBranch) applies through
        /// AktualizujOddzialCommonParams.
        /// </summary>
        public static int InsertBranch(AltumBranch branch)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_AktualizujOddzial", 0))
            {
                // Apart from the ID, the list below matches UpdateBranch(AltumBranch) name for
                // name. The sixteen parameters right after the ID are the ones that overload gets
                // from AktualizujOddzialCommonParams.
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_CentrumID", DbType.Int32, 4, branch.Centre.CentreID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Stan", DbType.Int16, 2, (short)branch.State, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_EtapSynchronizacji", DbType.Int16, 2, (short)branch.SynchroState, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoSMTP", DbType.String, 200, branch.ExchangeDirectory, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KatalogArchiwum", DbType.String, 255, branch.ArchivePath, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGITyp", DbType.Int32, 4, branch.ContractorImportGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGINumer", DbType.Int32, 4, branch.ContractorImportGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGETyp", DbType.Int32, 4, branch.ContractorExportGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGENumer", DbType.Int32, 4, branch.ContractorExportGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpKnt", DbType.Int16, 2, Convert.ToInt16(branch.ContractorExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpKntTyp", DbType.Int16, 2, (short)branch.ContractorExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpKntPlatnosci", DbType.Int16, 2, Convert.ToInt16(branch.ContractorPaymentExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennik", DbType.Int16, 2, Convert.ToInt16(branch.PriceListExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_TwGTyp", DbType.Int32, 4, branch.PriceListProductGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_TwGNumer", DbType.Int32, 4, branch.PriceListProductGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennikTyp", DbType.Int16, 2, (short)branch.PriceListExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_CenaZakupu", DbType.Int16, 2, Convert.ToInt16(branch.PriceListBuyPriceExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrm", DbType.Int16, 2, Convert.ToInt16(branch.SaleExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrmTyp", DbType.Int16, 2, (short)branch.SaleExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrup", DbType.Int16, 2, Convert.ToInt16(branch.GroupExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrupTyp", DbType.Int16, 2, (short)branch.GroupExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ZamPotwierdzaj", DbType.Int16, 2, Convert.ToInt16(branch.OrderAutoConfirm), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_MMInfo", DbType.Int16, 2, Convert.ToInt16(branch.MmBuffer), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_SeriaRAK", DbType.String, 255, branch.PakSeries.Name, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Typ", DbType.Int16, 2, (short)branch.BranchType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_AS", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchro), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASSerwer", DbType.String, 255, branch.AutoSynchroServer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASKomp", DbType.String, 64, branch.AutoSynchroComputer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTermin", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchroPaymentException), "", db.Cmd, DataRowVersion.Current));
                // The time window is encoded as in the other inserts. 12:15 gives 360000 * 12 +
                // 6000 * 15 = 4,320,000 + 90,000 = 4,410,000 and is sent as 4,410,001.
                int milliseconds = 360000 * branch.AutoSynchroPaymentExceptionFrom.Hour + 6000 * branch.AutoSynchroPaymentExceptionFrom.Minute;
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminOd", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));
                milliseconds = 360000 * branch.AutoSynchroPaymentExceptionTo.Hour + 6000 * branch.AutoSynchroPaymentExceptionTo.Minute;
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminDo", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));

                return Convert.ToInt32(db.ExecS());
            }
        }

        public static int InsertBranch(IMall24Branch branch)
        {
            return 0;
        }

        /// <summary>
        /// Updates an Optima branch. The ID comes from branch.PicoID, the three storage numbers
        /// follow, and the shared parameters from AktualizujOddzialCommonParams come before the
        /// Optima-only ones. The resulting list has the same names, order and types as
        /// InsertBranch(OptimaBranch), including the single-trailing-backslash paths.
        /// </summary>
        public static int UpdateBranch(OptimaBranch branch)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_AktualizujOddzial", 0))
            {
                // branch.PicoID selects the row to change. Because the rest of the list equals the
                // Optima insert's, a PicoID of 0 would make this call send exactly what
                // InsertBranch(OptimaBranch) sends.
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoID", DbType.Int32, 4, branch.PicoID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_MagNumer", DbType.Int32, 4, branch.MainStorage.StorageID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_MagZwrNumer", DbType.Int32, 4, branch.ReturnStorage.StorageID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_MagZamNumer", DbType.Int32, 4, branch.OrderStorage.StorageID, "", db.Cmd, DataRowVersion.Current));
                // The helper appends its sixteen entries at the current end of db.Parameters.
                // Calling it after the storage numbers keeps the same order as the inline list in
                // the insert.
                AktualizujOddzialCommonParams(branch, db);
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennikStanyZerowe", DbType.Int16, 2, Convert.ToInt16(branch.PriceListZeroStateExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_CenaZakupu", DbType.Int16, 2, Convert.ToInt16(branch.PriceListBuyPriceExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_IloscCenAutonomicznych", DbType.Int16, 2, branch.PriceListAutonomousPriceCount, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_NrCenyWzorcowej", DbType.Int16, 2, branch.PriceListSourcePrice.PriceID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_NrCenyDomyslnej", DbType.Int16, 2, Convert.ToInt16(branch.PriceListAutonomousPriceAsDefault), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrm", DbType.Int16, 2, Convert.ToInt16(branch.SaleExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrmTyp", DbType.Int16, 2, (short)branch.SaleExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrup", DbType.Int16, 2, Convert.ToInt16(branch.GroupExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrupTyp", DbType.Int16, 2, (short)branch.GroupExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Blokady", DbType.Int32, 4, (int)branch.LockMask, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ZamPotwierdzaj", DbType.Int16, 2, Convert.ToInt16(branch.OrderAutoConfirm), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_MMInfo", DbType.Int16, 2, Convert.ToInt16(branch.MmBuffer), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_LogFlag", DbType.Int16, 2, Convert.ToInt16(branch.DetailedLogging), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_SeriaRAK", DbType.String, 255, branch.PakSeries.Name, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_IloscDniFAPA", DbType.Int32, 4, branch.FsFromPaDayCount, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Typ", DbType.Int16, 2, (short)branch.BranchType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_AS", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchro), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASSerwer", DbType.String, 255, branch.AutoSynchroServer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASKomp", DbType.String, 64, branch.AutoSynchroComputer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTermin", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchroPaymentException), "", db.Cmd, DataRowVersion.Current));
                // The time window is encoded as in the inserts. 00:00 stays 0, while 06:45 gives
                // 2,160,000 + 270,000 = 2,430,000 and is sent as 2,430,001.
                int milliseconds = 360000 * branch.AutoSynchroPaymentExceptionFrom.Hour + 6000 * branch.AutoSynchroPaymentExceptionFrom.Minute;
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminOd", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));
                milliseconds = 360000 * branch.AutoSynchroPaymentExceptionTo.Hour + 6000 * branch.AutoSynchroPaymentExceptionTo.Minute;
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminDo", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));

                return Convert.ToInt32(db.ExecS());
            }
        }

        /// <summary>
        /// Updates an e-shop branch with an inline list that mirrors InsertBranch(EShopBranch) name
        /// for name. AktualizujOddzialCommonParams is not called, since it would add the paths and
        /// export parameters that this kind does not send.
        /// </summary>
        public static int UpdateBranch(EShopBranch branch)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_AktualizujOddzial", 0))
            {
                // The ID is branch.PicoID. Every other value is read from the same members that
                // the e-shop insert reads.
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoID", DbType.Int32, 4, branch.PicoID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_CentrumID", DbType.Int32, 4, branch.Centre.CentreID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Stan", DbType.Int16, 2, (short)branch.State, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_EtapSynchronizacji", DbType.Int16, 2, (short)branch.SynchroState, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGITyp", DbType.Int32, 4, branch.ContractorImportGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGINumer", DbType.Int32, 4, branch.ContractorImportGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
                // As in the insert, the picture attribute ID is sent in @PcK_KnGENumer with no
                // matching @PcK_KnGETyp.
                db.Parameters.Add(DB.UtworzParametr("@PcK_KnGENumer", DbType.Int32, 4, branch.PriceListPictureAttribute.AttributeID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennik", DbType.Int16, 2, Convert.ToInt16(branch.PriceListExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_TwGTyp", DbType.Int32, 4, branch.PriceListProductGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_TwGNumer", DbType.Int32, 4, branch.PriceListProductGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennikTyp", DbType.Int16, 2, (short)branch.PriceListExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_NrCeny", DbType.Int32, 4, branch.PriceListCurrentPrice.PriceID, "", db.Cmd, DataRowVersion.Current));
                // This is an Int16 of size 2 here, while InsertBranch(EShopBranch) sends the same
                // PriceListPreviousPrice.PriceID as an Int32 of size 4.
                db.Parameters.Add(DB.UtworzParametr("@PcK_NrCenyDomyslnej", DbType.Int16, 2, branch.PriceListPreviousPrice.PriceID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpTwGTyp", DbType.Int32, 4, branch.DeliveryCostService.GidTyp, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpTwGNumer", DbType.Int32, 4, branch.DeliveryCostService.GidNumer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrup", DbType.Int16, 2, Convert.ToInt16(branch.GroupExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrupTyp", DbType.Int16, 2, (short)branch.GroupExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ZamPotwierdzaj", DbType.Int16, 2, Convert.ToInt16(branch.OrderAutoConfirm), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Certyfikat", DbType.String, 50, branch.CertFingerprint, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Typ", DbType.Int16, 2, (short)branch.BranchType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_AS", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchro), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASSerwer", DbType.String, 255, branch.AutoSynchroServer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASKomp", DbType.String, 64, branch.AutoSynchroComputer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennikStanyZerowe", DbType.Int16, 2, Convert.ToInt16(branch.StorageStateExport), "", db.Cmd, DataRowVersion.Current));

                return Convert.ToInt32(db.ExecS());
            }
        }

        /// <summary>
        /// Updates an XL branch: the ID, the sixteen shared parameters from
        /// AktualizujOddzialCommonParams, and then the XL-specific run, giving the same names as
        /// InsertBranch(XLBranch). Unlike in the insert, the exchange and archive paths leave here
        /// with exactly one trailing backslash.
        /// </summary>
        public static int UpdateBranch(XLBranch branch)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_AktualizujOddzial", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoID", DbType.Int32, 4, branch.PicoID, "", db.Cmd, DataRowVersion.Current));
                // The call is placed right after the ID, which keeps the order identical to the
                // insert's inline list of the same sixteen parameters.
                AktualizujOddzialCommonParams(branch, db);
                db.Parameters.Add(DB.UtworzParametr("@PcK_CenaZakupu", DbType.Int16, 2, Convert.ToInt16(branch.PriceListBuyPriceExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrm", DbType.Int16, 2, Convert.ToInt16(branch.SaleExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrmTyp", DbType.Int16, 2, (short)branch.SaleExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrup", DbType.Int16, 2, Convert.ToInt16(branch.GroupExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrupTyp", DbType.Int16, 2, (short)branch.GroupExportType, "", db.Cmd, DataRowVersion.Current));
                // The lock mask is sent only by the XL and Optima write overloads.
                db.Parameters.Add(DB.UtworzParametr("@PcK_Blokady", DbType.Int32, 4, (int)branch.LockMask, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ZamPotwierdzaj", DbType.Int16, 2, Convert.ToInt16(branch.OrderAutoConfirm), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_MMInfo", DbType.Int16, 2, Convert.ToInt16(branch.MmBuffer), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_SeriaRAK", DbType.String, 255, branch.PakSeries.Name, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Typ", DbType.Int16, 2, (short)branch.BranchType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_AS", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchro), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASSerwer", DbType.String, 255, branch.AutoSynchroServer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASKomp", DbType.String, 64, branch.AutoSynchroComputer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTermin", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchroPaymentException), "", db.Cmd, DataRowVersion.Current));
                // The time is encoded as in the XL insert. 19:30 gives 6,840,000 + 180,000 =
                // 7,020,000 and is sent as 7,020,001.
                int milliseconds = 360000 * branch.AutoSynchroPaymentExceptionFrom.Hour + 6000 * branch.AutoSynchroPaymentExceptionFrom.Minute;
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminOd", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));
                milliseconds = 360000 * branch.AutoSynchroPaymentExceptionTo.Hour + 6000 * branch.AutoSynchroPaymentExceptionTo.Minute;
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminDo", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));

                return Convert.ToInt32(db.ExecS());
            }
        }

        /// <summary>
        /// Updates an XL client branch with the same ten parameter names as
        /// InsertBranch(XLClientBranch). It does not call AktualizujOddzialCommonParams, which
        /// would add the group, export and price-list parameters that this kind does not send, so
        /// the paths are normalised inline below.
        /// </summary>
        public static int UpdateBranch(XLClientBranch branch)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_AktualizujOddzial", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoID", DbType.Int32, 4, branch.PicoID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_CentrumID", DbType.Int32, 4, branch.Centre.CentreID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Stan", DbType.Int16, 2, (short)branch.State, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_EtapSynchronizacji", DbType.Int16, 2, (short)branch.SynchroState, "", db.Cmd, DataRowVersion.Current));
                // The path is trimmed inline to one trailing backslash, unlike in the XL client
                // insert, which sends it as held. A null ExchangeDirectory or ArchivePath throws
                // NullReferenceException here.
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoSMTP", DbType.String, 200, branch.ExchangeDirectory.TrimEnd('\\') + "\\", "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_KatalogArchiwum", DbType.String, 255, branch.ArchivePath.TrimEnd('\\') + "\\", "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Typ", DbType.Int16, 2, (short)branch.BranchType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_AS", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchro), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASSerwer", DbType.String, 255, branch.AutoSynchroServer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASKomp", DbType.String, 64, branch.AutoSynchroComputer, "", db.Cmd, DataRowVersion.Current));

                return Convert.ToInt32(db.ExecS());
            }
        }

        public static int UpdateBranch(AltumBranch branch)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_AktualizujOddzial", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoID", DbType.Int32, 4, branch.PicoID, "", db.Cmd, DataRowVersion.Current));
                // The helper reads the branch's members through dynamic binding. An AltumBranch
                // that lacks any of the sixteen members it reads still compiles but throws when
                // this line runs.
                AktualizujOddzialCommonParams(branch, db);
                db.Parameters.Add(DB.UtworzParametr("@PcK_CenaZakupu", DbType.Int16, 2, Convert.ToInt16(branch.PriceListBuyPriceExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrm", DbType.Int16, 2, Convert.ToInt16(branch.SaleExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrmTyp", DbType.Int16, 2, (short)branch.SaleExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrup", DbType.Int16, 2, Convert.ToInt16(branch.GroupExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrupTyp", DbType.Int16, 2, (short)branch.GroupExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ZamPotwierdzaj", DbType.Int16, 2, Convert.ToInt16(branch.OrderAutoConfirm), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_MMInfo", DbType.Int16, 2, Convert.ToInt16(branch.MmBuffer), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_SeriaRAK", DbType.String, 255, branch.PakSeries.Name, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Typ", DbType.Int16, 2, (short)branch.BranchType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_AS", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchro), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASSerwer", DbType.String, 255, branch.AutoSynchroServer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASKomp", DbType.String, 64, branch.AutoSynchroComputer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTermin", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchroPaymentException), "", db.Cmd, DataRowVersion.Current));
                // The time is encoded as in the inserts. 10:00 gives 3,600,000 and is sent as
                // 3,600,001.
                int milliseconds = 360000 * branch.AutoSynchroPaymentExceptionFrom.Hour + 6000 * branch.AutoSynchroPaymentExceptionFrom.Minute;
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminOd", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));
                milliseconds = 360000 * branch.AutoSynchroPaymentExceptionTo.Hour + 6000 * branch.AutoSynchroPaymentExceptionTo.Minute;
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminDo", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));

                return Convert.ToInt32(db.ExecS());
            }
        }

        /// <summary>
        /// Updates a mobile-sales branch with exactly the same parameter list as
        /// UpdateBranch(AltumBranch): the ID, the sixteen shared parameters, the same thirteen that
        /// follow them there, and the two encoded times.
        /// </summary>
        public static int UpdateBranch(MobileSalesBranch branch)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_AktualizujOddzial", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoID", DbType.Int32, 4, branch.PicoID, "", db.Cmd, DataRowVersion.Current));
                AktualizujOddzialCommonParams(branch, db);
                db.Parameters.Add(DB.UtworzParametr("@PcK_CenaZakupu", DbType.Int16, 2, Convert.ToInt16(branch.PriceListBuyPriceExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrm", DbType.Int16, 2, Convert.ToInt16(branch.SaleExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpPrmTyp", DbType.Int16, 2, (short)branch.SaleExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrup", DbType.Int16, 2, Convert.ToInt16(branch.GroupExport), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ExpGrupTyp", DbType.Int16, 2, (short)branch.GroupExportType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ZamPotwierdzaj", DbType.Int16, 2, Convert.ToInt16(branch.OrderAutoConfirm), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_MMInfo", DbType.Int16, 2, Convert.ToInt16(branch.MmBuffer), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_SeriaRAK", DbType.String, 255, branch.PakSeries.Name, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_Typ", DbType.Int16, 2, (short)branch.BranchType, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_AS", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchro), "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASSerwer", DbType.String, 255, branch.AutoSynchroServer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASKomp", DbType.String, 64, branch.AutoSynchroComputer, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTermin", DbType.Int16, 2, Convert.ToInt16(branch.AutoSynchroPaymentException), "", db.Cmd, DataRowVersion.Current));
                // The same time rule applies. 00:05 gives 6000 * 5 = 30,000 and is sent as 30,001,
                // so even a minutes-only time is kept apart from 0.
                int milliseconds = 360000 * branch.AutoSynchroPaymentExceptionFrom.Hour + 6000 * branch.AutoSynchroPaymentExceptionFrom.Minute;
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminOd", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));
                milliseconds = 360000 * branch.AutoSynchroPaymentExceptionTo.Hour + 6000 * branch.AutoSynchroPaymentExceptionTo.Minute;
                db.Parameters.Add(DB.UtworzParametr("@PcK_ASTerminDo", DbType.Int32, 4, (milliseconds == 0) ? 0 : milliseconds + 1, "", db.Cmd, DataRowVersion.Current));

                return Convert.ToInt32(db.ExecS());
            }
        }

        // dynamic: each branch kind hides the BranchERPs members with its own, and those hold its values.
        private static void AktualizujOddzialCommonParams(dynamic branch, DBSp db)
        {
            // Appends sixteen parameters, from the centre through the price-list export type, at
            // the current end of db.Parameters. Each caller calls it right after the ID, or for
            // Optima after the storage numbers. Every member access and conversion on branch is
            // bound at run time, so a type lacking one of these members, or a null branch,
            // compiles and then throws RuntimeBinderException here.
            db.Parameters.Add(DB.UtworzParametr("@PcK_CentrumID", DbType.Int32, 4, branch.Centre.CentreID, "", db.Cmd, DataRowVersion.Current));
            // (short) on a dynamic value is an explicit conversion resolved at run time. It
            // succeeds for enums and numeric types and throws RuntimeBinderException for a type
            // that has no conversion to short.
            db.Parameters.Add(DB.UtworzParametr("@PcK_Stan", DbType.Int16, 2, (short)branch.State, "", db.Cmd, DataRowVersion.Current));
            db.Parameters.Add(DB.UtworzParametr("@PcK_EtapSynchronizacji", DbType.Int16, 2, (short)branch.SynchroState, "", db.Cmd, DataRowVersion.Current));
            // TrimEnd is resolved at run time on the value that the dynamic member returns. The
            // result ends in exactly one backslash, as in InsertBranch(OptimaBranch). A null
            // ExchangeDirectory makes this runtime call throw RuntimeBinderException instead of
            // NullReferenceException.
            db.Parameters.Add(DB.UtworzParametr("@PcK_PicoSMTP", DbType.String, 200, branch.ExchangeDirectory.TrimEnd('\\') + "\\", "", db.Cmd, DataRowVersion.Current));
            db.Parameters.Add(DB.UtworzParametr("@PcK_KatalogArchiwum", DbType.String, 255, branch.ArchivePath.TrimEnd('\\') + "\\", "", db.Cmd, DataRowVersion.Current));
            db.Parameters.Add(DB.UtworzParametr("@PcK_KnGITyp", DbType.Int32, 4, branch.ContractorImportGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
            db.Parameters.Add(DB.UtworzParametr("@PcK_KnGINumer", DbType.Int32, 4, branch.ContractorImportGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
            db.Parameters.Add(DB.UtworzParametr("@PcK_KnGETyp", DbType.Int32, 4, branch.ContractorExportGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
            db.Parameters.Add(DB.UtworzParametr("@PcK_KnGENumer", DbType.Int32, 4, branch.ContractorExportGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
            // With a dynamic argument, Convert.ToInt16 picks its overload from the value's actual
            // run-time type. A bool still gives 1 or 0, and an out-of-range number still throws
            // OverflowException.
            db.Parameters.Add(DB.UtworzParametr("@PcK_ExpKnt", DbType.Int16, 2, Convert.ToInt16(branch.ContractorExport), "", db.Cmd, DataRowVersion.Current));
            db.Parameters.Add(DB.UtworzParametr("@PcK_ExpKntTyp", DbType.Int16, 2, (short)branch.ContractorExportType, "", db.Cmd, DataRowVersion.Current));
            db.Parameters.Add(DB.UtworzParametr("@PcK_ExpKntPlatnosci", DbType.Int16, 2, Convert.ToInt16(branch.ContractorPaymentExport), "", db.Cmd, DataRowVersion.Current));
            db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennik", DbType.Int16, 2, Convert.ToInt16(branch.PriceListExport), "", db.Cmd, DataRowVersion.Current));
            db.Parameters.Add(DB.UtworzParametr("@PcK_TwGTyp", DbType.Int32, 4, branch.PriceListProductGroup.GidTyp, "", db.Cmd, DataRowVersion.Current));
            db.Parameters.Add(DB.UtworzParametr("@PcK_TwGNumer", DbType.Int32, 4, branch.PriceListProductGroup.GidNumer, "", db.Cmd, DataRowVersion.Current));
            db.Parameters.Add(DB.UtworzParametr("@PcK_ExpCennikTyp", DbType.Int16, 2, (short)branch.PriceListExportType, "", db.Cmd, DataRowVersion.Current));
        }

        public static Branch SelectBranch(int id)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, id, "", db.Cmd, DataRowVersion.Current));

                // GetDS fills a DataSet from the procedure. Only the first table, and below only
                // its first row, is looked at.
                DataSet ds = db.GetDS();
                // Tables[0] is read without first checking Tables.Count, so this method and the
                // typed single reads need the procedure to return at least one table. With no
                // table, the DataTableCollection indexer throws IndexOutOfRangeException instead
                // of reaching the fallback.
                if (ds.Tables[0].Rows.Count > 0)
                    return new Branch(ds.Tables[0].Rows[0]);
                else
                    return new Branch(BranchType.XL);
            }
        }

        /// <summary>
        /// Reads one Optima branch, sending both the ID and BranchType.Optima. An empty
        /// result gives a default-constructed OptimaBranch, never null.
        /// </summary>
        public static OptimaBranch SelectOptimaBranch(int id)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, id, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.Optima, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                // Only Rows[0] is handed to the OptimaBranch constructor; any further rows for the
                // same ID and type are ignored.
                if (ds.Tables[0].Rows.Count > 0)
                    return new OptimaBranch(ds.Tables[0].Rows[0]);
                else
                    return new OptimaBranch();
            }
        }

        public static EShopBranch SelectEShopBranch(int id)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, id, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.EShop, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables[0].Rows.Count > 0)
                    return new EShopBranch(ds.Tables[0].Rows[0]);
                else
                    return new EShopBranch();
            }
        }

        /// <summary>
        /// Reads one XL branch by ID and BranchType.XL. An empty result gives a
        /// default-constructed XLBranch, never null.
        /// </summary>
        public static XLBranch SelectXLBranch(int id)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, id, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.XL, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables[0].Rows.Count > 0)
                    return new XLBranch(ds.Tables[0].Rows[0]);
                else
                    return new XLBranch();
            }
        }

        /// <summary>
        /// Takes no ID. It sends 0 together with BranchType.XLClient, which is the type value every
        /// XL client lookup in this class uses. Only the first row is kept. An empty result gives a
        /// default-constructed XLClientBranch, never null.
        /// </summary>
        public static XLClientBranch SelectXLClientBranch()
        {
            // Sends exactly the same @ID and @Typ values as SelectAllXLClientBranches, so both
            // methods read the same result set. Which row is first depends on the procedure's
            // ordering.
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.XLClient, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables[0].Rows.Count > 0)
                    return new XLClientBranch(ds.Tables[0].Rows[0]);
                else
                    return new XLClientBranch();
            }
        }

        public static AltumBranch SelectAltumBranch(int id)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, id, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.Altum, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables[0].Rows.Count > 0)
                    return new AltumBranch(ds.Tables[0].Rows[0]);
                else
                    return new AltumBranch();
            }
        }

        /// <summary>
        /// Reads one mobile-sales branch by ID and BranchType.MobileSales. An empty result gives a
        /// default-constructed MobileSalesBranch, never null.
        /// </summary>
        public static MobileSalesBranch SelectMobileSalesBranch(int id)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, id, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.MobileSales, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables[0].Rows.Count > 0)
                    return new MobileSalesBranch(ds.Tables[0].Rows[0]);
                else
                    return new MobileSalesBranch();
            }
        }

        /// <summary>
        /// Reads one IMall24 branch by ID and BranchType.iMall24. An empty result gives a
        /// default-constructed IMall24Branch, never null.
        /// </summary>
        public static IMall24Branch SelectIMall24Branch(int id)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, id, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.iMall24, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables[0].Rows.Count > 0)
                    return new IMall24Branch(ds.Tables[0].Rows[0]);
                else
                    return new IMall24Branch();
            }
        }

        /// <summary>
        /// Lists Optima branches by sending ID 0 with BranchType.Optima. The collection constructor
        /// receives the whole first table, so every row becomes an entry. Only a data set with no
        /// table at all falls back to the parameterless constructor; a table with zero rows still
        /// goes through OptimaBranchCollection(DataTable).
        /// </summary>
        public static OptimaBranchCollection SelectAllOptimaBranches()
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                // For a given @Typ, the @ID value is all that separates the three read families: 0
                // in the SelectAll methods, -1 in the SelectSynchronizable ones, and a real ID in
                // the single reads.
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.Optima, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new OptimaBranchCollection(ds.Tables[0]);
                else
                    return new OptimaBranchCollection();
            }
        }

        /// <summary>
        /// Same pattern for e-shop branches: ID 0 with BranchType.EShop, the whole first table
        /// passed to EShopBranchCollection, and an empty collection when the data set has no table.
        /// </summary>
        public static EShopBranchCollection SelectAllEShopBranches()
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.EShop, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new EShopBranchCollection(ds.Tables[0]);
                else
                    return new EShopBranchCollection();
            }
        }

        /// <summary>
        /// Lists XL branches by sending ID 0 with BranchType.XL. A data set with no table
        /// gives an empty collection.
        /// </summary>
        public static XLBranchCollection SelectAllXLBranches()
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.XL, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new XLBranchCollection(ds.Tables[0]);
                else
                    return new XLBranchCollection();
            }
        }

        /// <summary>
        /// Lists XL client branches by sending ID 0 with BranchType.XLClient. A data set with no
        /// table gives an empty collection.
        /// </summary>
        public static XLClientBranchCollection SelectAllXLClientBranches()
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.XLClient, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new XLClientBranchCollection(ds.Tables[0]);
                else
                    return new XLClientBranchCollection();
            }
        }

        /// <summary>
        /// Lists Altum branches with ID 0 and BranchType.Altum. Every row of the first table
        /// reaches AltumBranchCollection, and a data set with no table gives an empty one.
        /// </summary>
        public static AltumBranchCollection SelectAllAltumBranches()
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.Altum, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new AltumBranchCollection(ds.Tables[0]);
                else
                    return new AltumBranchCollection();
            }
        }

        /// <summary>
        /// Lists mobile-sales branches by sending ID 0 with BranchType.MobileSales. A data set with no
        /// table gives an empty collection.
        /// </summary>
        public static MobileSalesBranchCollection SelectAllMobileSalesBranches()
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.MobileSales, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new MobileSalesBranchCollection(ds.Tables[0]);
                else
                    return new MobileSalesBranchCollection();
            }
        }

        /// <summary>
        /// Lists IMall24 branches by sending ID 0 with BranchType.iMall24. A data set with no table
        /// gives an empty collection.
        /// </summary>
        public static IMall24BranchCollection SelectAllIMall24Branch(int id)
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.iMall24, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new IMall24BranchCollection(ds.Tables[0]);
                else
                    return new IMall24BranchCollection();
            }
        }

        public static OptimaBranchCollection SelectSynchronizableOptimaBranches()
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, -1, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.Optima, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new OptimaBranchCollection(ds.Tables[0]);
                else
                    return new OptimaBranchCollection();
            }
        }

        /// <summary>
        /// E-shop counterpart of SelectSynchronizableOptimaBranches: ID -1 with BranchType.EShop,
        /// the whole first table passed to EShopBranchCollection, and an empty collection when no
        /// table comes back.
        /// </summary>
        public static EShopBranchCollection SelectSynchronizableEShopBranches()
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, -1, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.EShop, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new EShopBranchCollection(ds.Tables[0]);
                else
                    return new EShopBranchCollection();
            }
        }

        /// <summary>
        /// This method sends -1 with BranchType.XL. Every returned row is kept, and a data
        /// set with no table gives an empty collection.
        /// </summary>
        public static XLBranchCollection SelectSynchronizableXLBranches()
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, -1, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.XL, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new XLBranchCollection(ds.Tables[0]);
                else
                    return new XLBranchCollection();
            }
        }

        /// <summary>
        /// This method sends -1 with BranchType.XLClient, the type value used for XL client
        /// branches. Every returned row is kept.
        /// </summary>
        public static XLClientBranchCollection SelectSynchronizableXLClientBranches()
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, -1, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.XLClient, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new XLClientBranchCollection(ds.Tables[0]);
                else
                    return new XLClientBranchCollection();
            }
        }

        /// <summary>
        /// Altum counterpart: ID -1 with BranchType.Altum, every row of the first table kept, and
        /// an empty AltumBranchCollection when the data set has no table.
        /// </summary>
        public static AltumBranchCollection SelectSynchronizableAltumBranches()
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, -1, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.Altum, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new AltumBranchCollection(ds.Tables[0]);
                else
                    return new AltumBranchCollection();
            }
        }

        /// <summary>
        /// This method sends -1 with BranchType.MobileSales. Every returned row is kept, and a data
        /// set with no table gives an empty collection.
        /// </summary>
        public static MobileSalesBranchCollection SelectSynchronizableMobileSalesBranches()
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, -1, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.MobileSales, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new MobileSalesBranchCollection(ds.Tables[0]);
                else
                    return new MobileSalesBranchCollection();
            }
        }

        /// <summary>
        /// This method sends -1 with BranchType.iMall24. Every returned row is kept, and a data set
        /// with no table gives an empty collection.
        /// </summary>
        public static IMall24BranchCollection SelectSynchronizableIMall24Branch()
        {
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzDaneOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, -1, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int16, 2, (short)BranchType.iMall24, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();
                if (ds.Tables.Count > 0)
                    return new IMall24BranchCollection(ds.Tables[0]);
                else
                    return new IMall24BranchCollection();
            }
        }

        /// <summary>
        /// Looks up the kind of a branch by its ID. It returns null when GetRow yields no row, or
        /// a row whose first column is database null. Otherwise that column is cast straight to
        /// BranchType.
        /// </summary>
        public static BranchType? CheckBranchType(int branchId)
        {
            // Uses its own procedure and passes the ID under @PcK_PicoID, the name the write
            // methods use, instead of the @ID used by the branch reads.
            using (DBSp db = new DBSp("CDN.OFFLXL_PobierzTypOddzialu", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@PcK_PicoID", DbType.Int32, 4, branchId, "", db.Cmd, DataRowVersion.Current));

                DataRow dr = db.GetRow();
                // The comparison with DBNull.Value is by reference, which works because
                // DBNull.Value is the single DBNull instance. The cast to BranchType is an
                // unboxing conversion, so the boxed column value must have the same underlying
                // integer type as BranchType. A value boxed as a different width, for example a
                // short for an int-based enum, throws InvalidCastException instead of converting.
                if (dr != null && dr[0] != DBNull.Value)
                    return (BranchType)dr[0];
            }

            // This line is reached only when the using block ends without returning, that is when
            // no row, or a row whose first field is database null, came back.
            return null;
        }
    }
}
