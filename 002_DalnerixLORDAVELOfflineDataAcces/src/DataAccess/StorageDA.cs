/*
 * Reads storage rows from CDN.Magazyny into Storage objects. Each method builds its SQL with a
 * placeholder from DB.ParamName and binds the matching parameter on a DBText. It then fills a
 * DataSet with GetDS and reads its first table, and the DBText is disposed on exit. When no row
 * matches, the result is an empty object, never null.
 */
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using System;
using System.Data;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess
{
    public static class StorageDA
    {
        #region PUBLIC METHODS
        /// <summary>
        /// Reads only the first returned row; an unknown id gives a default-constructed Storage.
        /// </summary>
        public static Storage SelectStorage(int id)
        {
            string cmd = string.Format("SELECT Mag_GIDNumer, Mag_Kod, Mag_Nazwa, Mag_Opis " +
                        "FROM CDN.Magazyny WHERE Mag_GIDNumer ={0}", DB.ParamName("@Mag_GIDNumer"));

            using (DBText db = new DBText(cmd))
            {
                // The parameter name must match the placeholder in the SQL; size 4 is the byte
                // width of Int32.
                db.Parameters.Add(DB.UtworzParametr("@Mag_GIDNumer", DbType.Int32, 4, id, "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();

                if (ds.Tables[0].Rows.Count > 0)
                {
                    return new Storage(ds.Tables[0].Rows[0]);
                }
                else
                {
                    return new Storage();
                }
            }
        }

        public static StorageCollection SelectAllStorages(bool offline)
        {
            string cmd = string.Format("SELECT Mag_GIDNumer, Mag_Kod, Mag_Nazwa, Mag_Opis " +
                        "FROM CDN.Magazyny WHERE Mag_Pico = {0}", DB.ParamName("@Mag_Pico"));

            using (DBText db = new DBText(cmd))
            {
                // Convert.ToInt16 gives 1 for true and 0 for false, so offline=true selects rows
                // where Mag_Pico = 1.
                db.Parameters.Add(DB.UtworzParametr("@Mag_Pico", DbType.Int16, 2, Convert.ToInt16(offline), "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();

                if (ds.Tables[0].Rows.Count > 0)
                {
                    return new StorageCollection(ds.Tables[0]);
                }
                else
                {
                    return new StorageCollection();
                }
            }
        }

        public static StorageCollection SelectAvaliableStorages(bool offline)
        {
            // The left join with the IS NULL test keeps storages that have no PicoKonfig row on
            // PcK_MagNumer; a joined row whose PcK_PicoID is null also passes, once for each such
            // row.
            string cmd = string.Format("SELECT Mag_GIDNumer, Mag_Kod, Mag_Nazwa, Mag_Opis " +
                "FROM CDN.Magazyny LEFT OUTER JOIN CDN.PicoKonfig ON Mag_GIDNumer = PcK_MagNumer " +
                "WHERE Mag_Pico = {0} AND PcK_PicoID is null", DB.ParamName("@Mag_Pico"));

            using (DBText db = new DBText(cmd))
            {
                db.Parameters.Add(DB.UtworzParametr("@Mag_Pico", DbType.Int16, 2, Convert.ToInt16(offline), "", db.Cmd, DataRowVersion.Current));

                DataSet ds = db.GetDS();

                if (ds.Tables[0].Rows.Count > 0)
                {
                    return new StorageCollection(ds.Tables[0]);
                }
                else
                {
                    return new StorageCollection();
                }
            }
        }
        #endregion
    }
}
