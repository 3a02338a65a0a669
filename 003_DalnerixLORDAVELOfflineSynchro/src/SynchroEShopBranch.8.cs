using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    public partial class SynchroEShopBranch
    {
        /// <summary>
        /// Returns the order as a map from lower-cased column name to value, or null when no row
        /// matches. The lookup is scoped to this branch's PicoID, so the same document ID from
        /// another branch is not returned.
        /// </summary>
        public Dictionary<string, object> GetOrder(int ID)
        {
            using (DBText db = new DBText(@"SELECT * FROM CDN.ZamNag WHERE ZaN_OddDokId=@ZaN_OddDokId AND ZaN_PcKID=@ZaN_PcKID"))
            {
                db.AddParam("@ZaN_OddDokId", SqlDbType.Int).Value = ID;
                db.AddParam("@ZaN_PcKID", SqlDbType.Int).Value = (branch as Branch).PicoID;
                DataTable dt = new DataTable("Order");
                db.FillDT(dt);
                string filter = "1=1";
                // The filter "1=1" selects every row that was loaded.
                DataRow[] rows = dt.Select(filter);
                Dictionary<string, object> dicValues = new Dictionary<string, object>();
                if (rows.Length > 0)
                {
                    // Keys are added per column for each row, so a second matching row would hit
                    // an existing key and make Dictionary.Add throw; the method therefore depends
                    // on at most one row per document and branch.
                    foreach (DataRow rowChild in rows)
                    {
                        foreach (DataColumn dc in dt.Columns)
                        {
                            dicValues.Add(Convert.ToString(dc).ToLower(), rowChild[dc]);
                        }
                    }
                    return dicValues;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Seconds are counted from 2000-01-01 rather than 1970; for example, 86400 gives
        /// 2000-01-02 00:00:00.
        /// </summary>
        public DateTime TimestampToDate(int seconds)
        {
            return new DateTime(2000, 1, 1).AddSeconds(seconds);
        }

        public int ExportXml()
        {
            return ExportXml(branch.ExportOptionMask, branch.ISklepId, branch.Hash);
        }

        /// <summary>
        /// Returns 0 on success and 1 on failure. Errors are written to the log instead of being
        /// thrown, so callers must check the result.
        /// </summary>
        public int ExportXml(int exportOptionMask, int _eShopId, string _eShopHash)
        {
            // The log is started only when it does not yet have an ID, which lets this export join
            // a log that a caller has already opened; only a log started here is stopped here.
            bool logStarted = log.LogId == 0;
            if (logStarted)
            {
                log.Start();
            }
            log.AddGroup("Eksport danych do oddziału CDN e-Sklep o ID=" + (branch as Branch).PicoID);
            try
            {
                eShopClient.ConnectionString(connectionString);
                eShopClient.CreateSendXml(_eShopId, _eShopHash, branch.AutoSynchroServer, (branch as Branch).PicoID, exportOptionMask);
                return 0;
            }
            catch (Exception error)
            {
                log.Add(SynchroLogStatus.Error, "Błąd podczas eksportu danych: " + error.Message);
                return 1;
            }
            finally 
            {
                log.CloseGroup();
                if (logStarted)
                    log.Stop();
            }
        }

        /// <summary>
        /// Asks the cdn_api library for the text of an error code, given the API version, the
        /// function that failed and the code it returned.
        /// </summary>
        private string ErrorDescription(int wersja, FunCode kf, int kod)
        {
            cdn_api.XLKomunikatInfo_20230 xlKom = new cdn_api.XLKomunikatInfo_20230();
            xlKom.Wersja = wersja; xlKom.Funkcja = (int)kf; xlKom.Blad = kod;
            cdn_api.cdn_api.XLOpisBledu(xlKom);
            return xlKom.OpisBledu;
        }

        /// <summary>
        /// The numeric values are passed to the error lookup as the function number, so they must
        /// not be renumbered.
        /// </summary>
        private enum FunCode
        {
            NowyKontrahent = 12,
            NowyDokumentZam = 41,
            DodajPozycjeZam = 42,
            ZamknijDokumentZam = 43,
            NowyAdres = 14
        };

        private class OsobaInfo
        {
            public string Imie;
            public string Nazwisko;
            public string eMail;
            public string Telefon;
            public int KntNumer;
            public int LoginID;
            public int LoginGIDNumer;
            public byte LoginAdmin;

            public OsobaInfo()
            {
                Imie = "";
                Nazwisko = "";
                eMail = "";
                Telefon = "";
                KntNumer = 0;
                LoginID = 0;
                LoginGIDNumer = 0;
                LoginAdmin = 0;
            }
        }

        private class ZgodaTlumaczenia
        {
            public string Nazwa;
            public string Tresc;
            public int JezykID;

            public ZgodaTlumaczenia()
            {
                Nazwa = "";
                Tresc = "";
                JezykID = 0;
            }
        }

        private class ZgodaKanaly
        {
            public Guid ID;

            public ZgodaKanaly()
            {
                ID = new Guid();
            }
        }

        private class ZgodaZalaczniki
        {
            public Guid VerID;
            public String Nazwa;
            public String PdfBase64;
            public String NazwaPliku;
            public bool CzyRodzic;

            public ZgodaZalaczniki()
            {
                VerID = new Guid();
                Nazwa = "";
                PdfBase64 = "";
                NazwaPliku = "";
            }
        }

        private class ZgodaInfo
        {
            public short Kategoria;
            public Guid ID;
            public Guid VerID;
            public DateTime DataOd;
            public Byte Stan;
            public String IP;
            public List<ZgodaTlumaczenia> Tlumaczenia;
            public List<ZgodaKanaly> Kanaly;
            public List<ZgodaZalaczniki> Zalaczniki;

            public ZgodaInfo()
            {
                // A Guid created with new Guid() is Guid.Empty, so the ID fields start out empty
                // rather than unique.
                Kategoria = 000;
                ID = new Guid();
                VerID = new Guid();
                DataOd = new DateTime();
                Stan = 0;
                IP = "";
                Tlumaczenia = new List<ZgodaTlumaczenia>();
                Kanaly = new List<ZgodaKanaly>();
                Zalaczniki = new List<ZgodaZalaczniki>();
            }
        }

        private class KanalInfo
        {
            public short Typ;
            public Guid ID;

            public KanalInfo()
            {
                Typ = 0;
                ID = new Guid();
            }
        }
    }
}
