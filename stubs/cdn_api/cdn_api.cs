// Stand-in for the ERP's API assembly (cdn_api): only the types and functions the code calls.
// Sessions, customers, addresses, consents and orders are rows in the stand-in database
// (stubs/db/20_cdnapi.sql); the synchronisation event list is the file the native stand-ins
// (stubs/native) write. The licence check always refuses.
// Settings (environment): ERP_DB_HOST (127.0.0.1), ERP_DB_PORT (5432), ERP_DB_NAME (erp),
// ERP_DB_USER (erp), ERP_DB_PASSWORD (erp), ERP_OPERATOR (ADMIN: who an interactive login is),
// ERP_EVENTS_FILE (<temp folder>/erp_events.txt).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Npgsql;

namespace cdn_api
{
    public enum XLKnTPEnum { XLKntPodmiot = 32 }
    public enum XLAdresTrybEnum { XLNowyAdres = 2 }
    public enum XLTwrTypEnum { XLUslugaTowarowa = 16 }
    public enum XLZamkniecieDokumentuZamTryb { XLZamkniecieDokumentuZamTryb_Zamknij = 2 }

    public class XLLoginInfo_20230
    {
        public int Wersja, UtworzWlasnaSesje, Winieta, TrybWsadowy;
        public string ProgramID, PlikLog, OpeIdent, OpeHaslo, Baza;
    }

    public class XLPolaczenieInfo_20230 { public int Wersja; public string Baza, Serwer, ConnectString; }
    public class XLLicencjaInfo_20230 { public int Wersja, Licencja, Stan; }
    public class XLIloscInfo_20230 { public int Wersja, IloscZdarzen; }
    public class XLZdarzenieInfo_20230 { public int Wersja, Poziom, Status, TSWpisu; public string sOpis; }
    public class XLKomunikatInfo_20230 { public int Wersja, Funkcja, Blad; public string OpisBledu; }

    public class XLKontrahentSQLInfo_20230
    {
        public int Wersja, GIDNumer, Typ, GrpTyp, GrpFirma, GrpNumer, ESklep, Dewizowe, Status, ExpoKraj;
        public string Akronim, Nazwa1, Nazwa2, Nazwa3, Miasto, KodP, Ulica, Adres, Wojewodztwo, NipE, NipPrefiks,
            Kraj, Regon, EMail, Telefon1, Symbol, Pesel, OpisBledu;
    }

    public class XLModyfikacjaKntSQLInfo_20230 { public int Wersja, GIDTyp, GIDFirma, GIDNumer; public string NazwaPola, Wartosc; }

    public class XLAdresInfo_20230
    {
        public int Wersja, Tryb, GIDTyp, GIDFirma, GIDNumer, GIDLp, KntTyp, KntFirma, KntNumer, KntLp, Wysylkowy;
        public string Nazwa1, Nazwa2, Nazwa3, Miasto, KodP, Ulica, Wojewodztwo, Kraj, NipE, NipPrefiks, Regon, Pesel,
            Telefon1, EMail;
    }

    public class XLZamkniecieAdresuInfo_20230 { public int Wersja, Tryb; }

    public class XLZgodaInfo_20230
    {
        public int Wersja, Id, ObiTyp, ObiNumer, ObiLp, RodzajZgody, DataUdzielenia, Tryb, ESklepSync;
        public string IP;
    }

    public class XLModyfikujZgodeInfo_20230 { public int Wersja, Id; public string DataWycofania; }

    public class XLDokumentZamNagInfo_20230
    {
        public int Wersja, Tryb, Typ, GIDTyp, GIDNumer, GIDLp, KntTyp, KntFirma, KntNumer, KntLp,
            AdrTyp, AdrFirma, AdrNumer, AdrLp, AdwTyp, AdwFirma, AdwNumer, AdwLp, OddDokId, DataWystawienia,
            FormaPl, TerminPlatnosci, TypKursu, KursL, KursM, ExpoNorm, FrsID, RealWCalosci, RezerwujZasoby, WspolnaWaluta;
        public string DokumentObcy, SposobDst, Cecha, DomyslnyDokRealizacja, Waluta, FlagaNB, Opis, ZrodloPochodzeniaESklep;
    }

    public class XLDokumentZamElemInfo_20230
    {
        public int Wersja, TwrTyp, TwrFirma, TwrNumer, TwrLp, OddElemId, KursL, KursM, PrzeliczL, PrzeliczM, TypJm,
            JmFormat, CChTyp, CChFirma, CChNumer, CChLp, RabatReq, CenaSpr;
        public string Nazwa, Ilosc, Wartosc, Opis, Waluta, JmZ, Cecha, Rabat, CenaKatalogowa, CenaOferowana;
    }

    public class XLNumerDokumentuInfo_20230 { public int Wersja, GIDTyp, GIDFirma, GIDNumer, GIDLp; public string NumerDokumentu; }
    public class XLZamkniecieDokumentuZamInfo_20230 { public int Wersja, TrybZamkniecia; }

    public static class cdn_api
    {
        // Error codes of this stand-in (XLOpisBledu describes them).
        const int BrakSesji = -1, ZlyUchwyt = -2, BrakPolaczenia = 1, ZlyOperator = 2, ZlaBaza = 3,
            BrakLicencji = 4, BrakObiektu = 5, AkronimIstnieje = 6, ZlePole = 7, ZlaLiczba = 8, BrakZdarzenia = 9;

        static readonly Dictionary<int, string> Opisy = new Dictionary<int, string>
        {
            { 0, "Operacja zakończona pomyślnie" }, { BrakSesji, "Brak otwartej sesji API" },
            { ZlyUchwyt, "Nieprawidłowy uchwyt obiektu" }, { BrakPolaczenia, "Brak połączenia z bazą danych" },
            { ZlyOperator, "Nieprawidłowy operator lub hasło" }, { ZlaBaza, "Nieznana baza danych" },
            { BrakLicencji, "Brak licencji" }, { BrakObiektu, "Obiekt nie istnieje" },
            { AkronimIstnieje, "Kontrahent o tym akronimie już istnieje" }, { ZlePole, "Nieznane pole" },
            { ZlaLiczba, "Nieprawidłowa wartość liczbowa" }, { BrakZdarzenia, "Brak zdarzenia o tym numerze" },
        };

        static readonly Dictionary<int, string> Funkcje = new Dictionary<int, string>
        {
            { 12, "XLNowyKontrahent" }, { 14, "XLNowyAdres" }, { 41, "XLNowyDokumentZam" },
            { 42, "XLDodajPozycjeZam" }, { 43, "XLZamknijDokumentZam" },
        };

        // Open handles: address handle -> KnA_GIDNumer, order handle -> ZaN_GIDNumer,
        // customers opened for change (GIDNumer -> pending column values).
        static readonly ConcurrentDictionary<int, int> adresy = new ConcurrentDictionary<int, int>(), zamowienia = new ConcurrentDictionary<int, int>();
        static readonly ConcurrentDictionary<int, ConcurrentDictionary<string, string>> kntZmiany = new ConcurrentDictionary<int, ConcurrentDictionary<string, string>>();
        static int ostatniUchwyt;
        static List<string[]> zdarzenia = new List<string[]>();

        static string Ustawienie(string nazwa, string domyslna) { return Environment.GetEnvironmentVariable(nazwa) ?? domyslna; }
        static string Host { get { return Ustawienie("ERP_DB_HOST", "127.0.0.1"); } }
        static string Port { get { return Ustawienie("ERP_DB_PORT", "5432"); } }
        static string Baza { get { return Ustawienie("ERP_DB_NAME", "erp"); } }

        /// <summary>The event list file the native stand-ins write: one event a line, tab-separated
        /// Poziom, Status, TSWpisu (seconds from 1990-01-01), Opis; UTF-8.</summary>
        public static string PlikZdarzen
        {
            get { return Ustawienie("ERP_EVENTS_FILE", Path.Combine(Path.GetTempPath(), "erp_events.txt")); }
        }

        static NpgsqlConnection Polacz()
        {
            var conn = new NpgsqlConnection("Host=" + Host + ";Port=" + Port + ";Database=" + Baza + ";Username=" +
                Ustawienie("ERP_DB_USER", "erp") + ";Password=" + Ustawienie("ERP_DB_PASSWORD", "erp"));
            conn.Open();
            return conn;
        }

        /// <summary>Runs SQL with parameters @p0, @p1 ... and returns the first value (null when no row).</summary>
        static object Sql(string sql, params object[] wartosci)
        {
            using (var conn = Polacz())
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                for (int i = 0; i < wartosci.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, wartosci[i] ?? DBNull.Value);
                object o = cmd.ExecuteScalar();
                return o == DBNull.Value ? null : o;
            }
        }

        static bool Sesja(int sesja)
        {
            return Sql("SELECT 1 FROM cdn.sesje WHERE ses_sesjaid = @p0 AND ses_koniec IS NULL", sesja) != null;
        }

        static int NowyUchwyt(ConcurrentDictionary<int, int> uchwyty, int gidNumer)
        {
            int uchwyt = Interlocked.Increment(ref ostatniUchwyt);
            uchwyty[uchwyt] = gidNumer;
            return uchwyt;
        }

        static bool Liczba(string s, out decimal d)
        {
            return decimal.TryParse(string.IsNullOrEmpty(s) ? "0" : s, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
        }

        public static int XLLogin(XLLoginInfo_20230 info, ref int sesja)
        {
            try
            {
                string ope = Ustawienie("ERP_OPERATOR", "ADMIN");
                if (info.UtworzWlasnaSesje == 0)
                    return Sesja(sesja) ? 0 : BrakSesji;
                if (info.TrybWsadowy == 1)
                {
                    if (!string.Equals(info.Baza, Baza, StringComparison.OrdinalIgnoreCase))
                        return ZlaBaza;
                    if (Sql("SELECT 1 FROM cdn.opekarty WHERE ope_ident = @p0 AND ope_haslo = @p1", info.OpeIdent, info.OpeHaslo ?? "") == null)
                        return ZlyOperator;
                    ope = info.OpeIdent;
                }
                sesja = Convert.ToInt32(Sql("INSERT INTO cdn.sesje (ses_opeident, ses_programid) VALUES (@p0, @p1) RETURNING ses_sesjaid", ope, info.ProgramID));
                return 0;
            }
            catch (NpgsqlException)
            {
                return BrakPolaczenia;
            }
        }

        public static int XLLogout(int sesja)
        {
            return Sql("UPDATE cdn.sesje SET ses_koniec = now() WHERE ses_sesjaid = @p0 AND ses_koniec IS NULL RETURNING 1", sesja) != null ? 0 : BrakSesji;
        }

        public static int XLPolaczenie(XLPolaczenieInfo_20230 info)
        {
            info.Baza = Baza;
            info.Serwer = Host;
            info.ConnectString = "DRIVER={PostgreSQL ODBC Driver(ANSI)};SERVER=" + Host + ";Port=" + Port + ";Database=" + Baza + ";";
            return 0;
        }

        /// <summary>The licence server's answer: always refused.</summary>
        public static int XLSprawdzLicencje(XLLicencjaInfo_20230 info)
        {
            info.Stan = 0;
            return BrakLicencji;
        }

        /// <summary>Reads the event list the native stand-ins wrote; the events are served by number
        /// from this reading.</summary>
        public static int XLPobierzIloscZdarzen(XLIloscInfo_20230 info)
        {
            zdarzenia = File.Exists(PlikZdarzen)
                ? File.ReadAllLines(PlikZdarzen, Encoding.UTF8).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList()
                : new List<string[]>();
            info.IloscZdarzen = zdarzenia.Count;
            return 0;
        }

        public static int XLPobierzZdarzenie(int numer, XLZdarzenieInfo_20230 info)
        {
            if (numer < 1 || numer > zdarzenia.Count)
                return BrakZdarzenia;
            string[] z = zdarzenia[numer - 1];
            info.Poziom = int.Parse(z[0]);
            info.Status = int.Parse(z[1]);
            info.TSWpisu = int.Parse(z[2]);
            info.sOpis = z.Length > 3 ? z[3] : "";
            return 0;
        }

        public static int XLOpisBledu(XLKomunikatInfo_20230 info)
        {
            string funkcja, opis;
            Funkcje.TryGetValue(info.Funkcja, out funkcja);
            if (!Opisy.TryGetValue(info.Blad, out opis))
                opis = "Nieznany błąd";
            info.OpisBledu = (funkcja ?? "Funkcja " + info.Funkcja) + ": " + opis + " (" + info.Blad + ")";
            return 0;
        }

        public static int XLNowyKontrahentSQL(int sesja, XLKontrahentSQLInfo_20230 info)
        {
            int wynik = NowyKontrahent(sesja, info);
            Opisy.TryGetValue(wynik, out info.OpisBledu);
            return wynik;
        }

        static int NowyKontrahent(int sesja, XLKontrahentSQLInfo_20230 k)
        {
            if (!Sesja(sesja))
                return BrakSesji;
            if (Sql("SELECT 1 FROM cdn.kntkarty WHERE knt_akronim = @p0", k.Akronim) != null)
                return AkronimIstnieje;
            k.GIDNumer = Convert.ToInt32(Sql(
                "INSERT INTO cdn.kntkarty (knt_gidfirma, knt_akronim, knt_typ, knt_grptyp, knt_grpfirma, knt_grpnumer, knt_nazwa1, knt_nazwa2, knt_nazwa3, " +
                "knt_miasto, knt_kodp, knt_ulica, knt_adres, knt_wojewodztwo, knt_kraj, knt_nipe, knt_nip, knt_nipprefiks, knt_regon, knt_pesel, " +
                "knt_telefon1, knt_email, knt_symbol, knt_dewizowe, knt_status, knt_expokraj, knt_esklep) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, " +
                "@p9, @p10, @p11, @p12, @p13, @p14, @p15, @p15, @p16, @p17, @p18, @p19, @p20, @p21, @p22, @p23, @p24, @p25) RETURNING knt_gidnumer",
                k.GrpFirma, k.Akronim, k.Typ, k.GrpTyp, k.GrpFirma, k.GrpNumer, k.Nazwa1, k.Nazwa2, k.Nazwa3,
                k.Miasto, k.KodP, k.Ulica, k.Adres, k.Wojewodztwo, k.Kraj, k.NipE, k.NipPrefiks, k.Regon, k.Pesel,
                k.Telefon1, k.EMail, k.Symbol, k.Dewizowe, k.Status, k.ExpoKraj, k.ESklep));
            return 0;
        }

        public static int XLOtworzKontrahentaSQL(int sesja, XLModyfikacjaKntSQLInfo_20230 info)
        {
            if (!Sesja(sesja))
                return BrakSesji;
            if (Sql("SELECT 1 FROM cdn.kntkarty WHERE knt_gidnumer = @p0", info.GIDNumer) == null)
                return BrakObiektu;
            kntZmiany[info.GIDNumer] = new ConcurrentDictionary<string, string>();
            return 0;
        }

        /// <summary>Records a new value for a field of an opened customer; XLZamknijKontrahentaSQL saves it.</summary>
        public static int XLZmienPoleKntSQL(int sesja, XLModyfikacjaKntSQLInfo_20230 info)
        {
            ConcurrentDictionary<string, string> zmiany;
            if (!Sesja(sesja))
                return BrakSesji;
            if (!kntZmiany.TryGetValue(info.GIDNumer, out zmiany))
                return ZlyUchwyt;
            object kolumna = Sql("SELECT column_name FROM information_schema.columns WHERE table_schema = 'cdn' AND table_name = 'kntkarty' " +
                                 "AND column_name = @p0 AND column_name NOT LIKE 'knt_gid%'", "knt_" + (info.NazwaPola ?? "").ToLowerInvariant());
            if (kolumna == null)
                return ZlePole;
            zmiany[(string)kolumna] = info.Wartosc;
            return 0;
        }

        public static int XLZamknijKontrahentaSQL(int sesja, XLModyfikacjaKntSQLInfo_20230 info)
        {
            ConcurrentDictionary<string, string> zmiany;
            if (!Sesja(sesja))
                return BrakSesji;
            if (!kntZmiany.TryRemove(info.GIDNumer, out zmiany))
                return ZlyUchwyt;
            if (zmiany.Count == 0)
                return 0;
            // Column names were checked against the table by XLZmienPoleKntSQL; values go as parameters.
            var kolumny = zmiany.Keys.ToList();
            var wartosci = new List<object> { info.GIDNumer };
            wartosci.AddRange(kolumny.Select(c => (object)zmiany[c]));
            Sql("UPDATE cdn.kntkarty SET " + string.Join(", ", kolumny.Select((c, i) => c + " = @p" + (i + 1))) + " WHERE knt_gidnumer = @p0",
                wartosci.ToArray());
            return 0;
        }

        /// <summary>Adds the address (type 896) to the customer, fills its GID and hands back the
        /// handle XLZamknijAdres closes.</summary>
        public static int XLNowyAdres(int sesja, ref int uchwyt, XLAdresInfo_20230 a)
        {
            if (!Sesja(sesja))
                return BrakSesji;
            if (Sql("SELECT 1 FROM cdn.kntkarty WHERE knt_gidnumer = @p0", a.KntNumer) == null)
                return BrakObiektu;
            a.GIDTyp = 896;
            a.GIDFirma = a.KntFirma;
            a.GIDLp = 0;
            a.GIDNumer = Convert.ToInt32(Sql(
                "INSERT INTO cdn.kntadresy (kna_gidfirma, kna_knttyp, kna_kntfirma, kna_kntnumer, kna_kntlp, kna_nazwa1, kna_nazwa2, kna_nazwa3, kna_miasto, " +
                "kna_kodp, kna_ulica, kna_wojewodztwo, kna_kraj, kna_nipe, kna_nipprefiks, kna_regon, kna_pesel, kna_telefon1, kna_email, kna_wysylkowy) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19) RETURNING kna_gidnumer",
                a.GIDFirma, a.KntTyp, a.KntFirma, a.KntNumer, a.KntLp, a.Nazwa1, a.Nazwa2, a.Nazwa3, a.Miasto,
                a.KodP, a.Ulica, a.Wojewodztwo, a.Kraj, a.NipE, a.NipPrefiks, a.Regon, a.Pesel, a.Telefon1, a.EMail, a.Wysylkowy));
            uchwyt = NowyUchwyt(adresy, a.GIDNumer);
            return 0;
        }

        /// <summary>Closes the address: Tryb -1 discards it, any other mode keeps it.</summary>
        public static int XLZamknijAdres(int uchwyt, XLZamkniecieAdresuInfo_20230 info)
        {
            int gidNumer;
            if (!adresy.TryRemove(uchwyt, out gidNumer))
                return ZlyUchwyt;
            if (info.Tryb == -1)
                Sql("DELETE FROM cdn.kntadresy WHERE kna_gidnumer = @p0", gidNumer);
            return 0;
        }

        public static int XLNowaZgoda(int sesja, ref int id, XLZgodaInfo_20230 z)
        {
            if (!Sesja(sesja))
                return BrakSesji;
            id = Convert.ToInt32(Sql(
                "INSERT INTO cdn.zgody (zgo_obityp, zgo_obinumer, zgo_obilp, zgo_rodzajzgody, zgo_dataudzielenia, zgo_ip, zgo_tryb, zgo_esklepsync) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7) RETURNING zgo_id",
                z.ObiTyp, z.ObiNumer, z.ObiLp, z.RodzajZgody, z.DataUdzielenia, z.IP, z.Tryb, z.ESklepSync));
            return 0;
        }

        /// <summary>Withdraws the consent: DataWycofania is the day number as text.</summary>
        public static int XLModyfikujZgode(int sesja, XLModyfikujZgodeInfo_20230 z)
        {
            int data;
            if (!Sesja(sesja))
                return BrakSesji;
            if (!int.TryParse(z.DataWycofania, out data))
                return ZlaLiczba;
            return Sql("UPDATE cdn.zgody SET zgo_datawycofania = @p1 WHERE zgo_id = @p0 RETURNING 1", z.Id, data) != null ? 0 : BrakObiektu;
        }

        /// <summary>Opens a new order (ZaN_Stan 0) for the customer, numbered in its year, fills its
        /// GID and hands back the handle the lines and the close use.</summary>
        public static int XLNowyDokumentZam(int sesja, ref int uchwyt, XLDokumentZamNagInfo_20230 z)
        {
            if (!Sesja(sesja))
                return BrakSesji;
            if (Sql("SELECT 1 FROM cdn.kntkarty WHERE knt_gidnumer = @p0", z.KntNumer) == null)
                return BrakObiektu;
            // DataWystawienia counts days from 1800-12-28; 0 means today.
            DateTime data = z.DataWystawienia > 0 ? new DateTime(1800, 12, 28).AddDays(z.DataWystawienia) : DateTime.Today;
            z.GIDTyp = 960;
            z.GIDLp = 0;
            z.GIDNumer = Convert.ToInt32(Sql(
                "INSERT INTO cdn.zamnag (zan_gidfirma, zan_zamtyp, zan_zamrok, zan_zammiesiac, zan_zamnumer, zan_knttyp, zan_kntfirma, zan_kntnumer, zan_kntlp, " +
                "zan_knatyp, zan_knafirma, zan_knanumer, zan_knalp, zan_kndtyp, zan_kndfirma, zan_kndnumer, zan_kndlp, zan_adwtyp, zan_adwfirma, zan_adwnumer, zan_adwlp, " +
                "zan_odddokid, zan_frsid, zan_dokumentobcy, zan_datawystawienia, zan_sposobdst, zan_formapl, zan_terminplatnosci, zan_cecha, zan_waluta, zan_kursl, zan_kursm, " +
                "zan_flaganb, zan_exponorm, zan_opis, zan_zrodlopochodzenia) VALUES (@p0, @p1, @p2, @p3, " +
                "(SELECT COALESCE(MAX(zan_zamnumer), 0) + 1 FROM cdn.zamnag WHERE zan_zamtyp = @p1 AND zan_zamrok = @p2), @p4, @p5, @p6, @p7, " +
                "@p8, @p9, @p10, @p11, @p4, @p5, @p6, @p7, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19, @p20, @p21, @p22, @p23, @p24, @p25, @p26, @p27, @p28, @p29, @p30) " +
                "RETURNING zan_gidnumer",
                z.KntFirma, z.Typ, data.Year, data.Month, z.KntTyp, z.KntFirma, z.KntNumer, z.KntLp,
                z.AdrTyp, z.AdrFirma, z.AdrNumer, z.AdrLp, z.AdwTyp, z.AdwFirma, z.AdwNumer, z.AdwLp,
                z.OddDokId, z.FrsID, z.DokumentObcy, z.DataWystawienia, z.SposobDst, z.FormaPl, z.TerminPlatnosci, z.Cecha, z.Waluta, z.KursL, z.KursM,
                z.FlagaNB, z.ExpoNorm, z.Opis, z.ZrodloPochodzeniaESklep));
            uchwyt = NowyUchwyt(zamowienia, z.GIDNumer);
            return 0;
        }

        public static int XLDodajPozycjeZam(int uchwyt, XLDokumentZamElemInfo_20230 e)
        {
            int gidNumer;
            decimal ilosc, wartosc, rabat, cena;
            if (!zamowienia.TryGetValue(uchwyt, out gidNumer))
                return ZlyUchwyt;
            if (!Liczba(e.Ilosc, out ilosc) || !Liczba(e.Wartosc, out wartosc) || !Liczba(e.Rabat, out rabat) || !Liczba(e.CenaOferowana, out cena))
                return ZlaLiczba;
            Sql("INSERT INTO cdn.zamelem (zae_gidfirma, zae_gidnumer, zae_gidlp, zae_twrtyp, zae_twrfirma, zae_twrnumer, zae_twrlp, zae_oddelemid, zae_nazwa, zae_opis, " +
                "zae_ilosc, zae_wartosc, zae_cenaoferowana, zae_rabat, zae_waluta, zae_jmz, zae_cecha, zae_cchnumer) VALUES (@p0, @p1, " +
                "(SELECT COALESCE(MAX(zae_gidlp), 0) + 1 FROM cdn.zamelem WHERE zae_gidnumer = @p1), @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16)",
                e.TwrFirma, gidNumer, e.TwrTyp, e.TwrFirma, e.TwrNumer, e.TwrLp, e.OddElemId, e.Nazwa, e.Opis,
                ilosc, wartosc, cena, rabat, e.Waluta, e.JmZ, e.Cecha, e.CChNumer);
            return 0;
        }

        /// <summary>Closes the order: mode -1 discards it, 2 confirms it (ZaN_Stan 2), any other mode
        /// saves it unconfirmed (ZaN_Stan 1).</summary>
        public static int XLZamknijDokumentZam(int uchwyt, XLZamkniecieDokumentuZamInfo_20230 info)
        {
            int gidNumer;
            if (!zamowienia.TryRemove(uchwyt, out gidNumer))
                return ZlyUchwyt;
            if (info.TrybZamkniecia == -1)
                Sql("DELETE FROM cdn.zamnag WHERE zan_gidnumer = @p0", gidNumer);
            else
                Sql("UPDATE cdn.zamnag SET zan_stan = @p1 WHERE zan_gidnumer = @p0", gidNumer, info.TrybZamkniecia == 2 ? 2 : 1);
            return 0;
        }

        /// <summary>The order's number as ZS-number/yy[/series]; empty (never null) when there is no such order.</summary>
        public static int XLPobierzNumerDokumentu(XLNumerDokumentuInfo_20230 info)
        {
            info.NumerDokumentu = (string)Sql("SELECT 'ZS-' || zan_zamnumer || '/' || lpad((zan_zamrok % 100)::text, 2, '0') || " +
                "CASE WHEN zan_zamseria = '' THEN '' ELSE '/' || zan_zamseria END FROM cdn.zamnag WHERE zan_gidtyp = @p0 AND zan_gidnumer = @p1",
                info.GIDTyp, info.GIDNumer) ?? "";
            return info.NumerDokumentu.Length > 0 ? 0 : BrakObiektu;
        }
    }
}
