/*
 * Inserts reference rows straight into the test database through TestDb.Scalar. Each helper
 * returns the new row's key from RETURNING, so tests can read the row back through the data-access
 * classes. Columns left out of an INSERT take the table defaults.
 */
using System;
using Dalnerix.LORDAVEL.Offline.Tests;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Tests
{
    /// <summary>Rows the tests pick a branch's configuration from, added straight to the stand-in database.</summary>
    static class Ref
    {
        /// <summary>
        /// Convert.ToInt32 turns the boxed scalar into an int whatever integer width the key column
        /// has.
        /// </summary>
        public static int Id(string sql, params object[] v) { return Convert.ToInt32(TestDb.Scalar(sql, v)); }
        public static int Centre(string name, short oddzial) { return Id("INSERT INTO cdn.frmstruktura (frs_nazwa, frs_oddzial, frs_gidfirma) VALUES (@p0, @p1, 5) RETURNING frs_id", name, oddzial); }
        /// <summary>
        /// Every storage made here gets the same mag_prctyp 944 and mag_prcnumer 77, which the
        /// contractor-group test relies on.
        /// </summary>
        public static int Storage(string kod, short pico) { return Id("INSERT INTO cdn.magazyny (mag_kod, mag_nazwa, mag_pico, mag_prctyp, mag_prcnumer) VALUES (@p0, @p0, @p1, 944, 77) RETURNING mag_gidnumer", kod, pico); }
        /// <summary>
        /// The INSERT names no columns, so the values must follow the table's column order.
        /// </summary>
        public static int KntGroup(int nr, string akronim) { return Id("INSERT INTO cdn.kntgrupy VALUES (-32, @p0, @p1) RETURNING kng_gidnumer", nr, akronim); }
        public static int TwrGroup(int nr, string kod) { return Id("INSERT INTO cdn.twrgrupy VALUES (-16, @p0, @p1, @p1) RETURNING twg_gidnumer", nr, kod); }
        public static short Price(short lp, string nazwa) { return (short)Id("INSERT INTO cdn.nazwy VALUES (64, @p0, @p1) RETURNING naz_gidlp", lp, nazwa); }
        public static int Service(string kod, short typ) { return Id("INSERT INTO cdn.twrkarty (twr_kod, twr_nazwa, twr_typ) VALUES (@p0, @p0, @p1) RETURNING twr_gidnumer", kod, typ); }
        public static int Picture(string nazwa, short typ) { return Id("INSERT INTO cdn.atrybutyklasy (atk_nazwa, atk_typ, atk_esklep) VALUES (@p0, @p1, 1) RETURNING atk_id", nazwa, typ); }
        public static int Series(string nazwa, short oddzial = 0)
        {
            // The series number is needed before the relation row can be written, so the series is
            // inserted first, then a document definition, then the cdn.dokrelacje row joining the
            // two.
            int s = Id("INSERT INTO cdn.serie (ser_nazwa, ser_oddzial) VALUES (@p0, @p1) RETURNING ser_gidnumer", nazwa, oddzial);
            int d = Id("INSERT INTO cdn.dokdefinicje (dok_gidtyp, dok_frsid) VALUES (2034, 1) RETURNING dok_id");
            TestDb.Scalar("INSERT INTO cdn.dokrelacje VALUES (@p0, 272, @p1)", d, s);
            return s;
        }
        /// <summary>A branch written as the ERP writes it, for the kinds BranchDA has no insert for.</summary>
        public static int Branch(short typ, int centre)
        {
            // The database function is called with named arguments, and its scalar result is taken
            // as the new branch's id.
            return Id("SELECT cdn.offlxl_aktualizujoddzial(pck_typ := @p0, pck_centrumid := @p1, pck_picosmtp := 'C:\\Mob\\', pck_seriarak := 'MOB', pck_asterminod := 3240001)", typ, centre);
        }
    }
}
