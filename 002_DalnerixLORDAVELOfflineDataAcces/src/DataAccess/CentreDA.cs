/*
 * Reads centre rows (FRS_Id, FRS_Nazwa, FRS_Opis) from CALREBEX.FrmStruktura and turns them into a
 * Centre or a CentreCollection. Each method formats its SQL with DB.ParamName and binds the value
 * through DB.UtworzParametr on a DBText, which its using block disposes. It then loads a DataSet
 * with GetDS and maps the first table. No method returns null: when nothing matches, a default
 * Centre or an empty collection comes back.
 */
using System;
using System.Data;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess
{
    using Common;
    using DataObjects;

    /// <summary>
	/// Class provides access to the database for Centre class.
	/// </summary>
	public static class CentreDA
	{
		/// <summary>
		/// Select centre.
		/// </summary>
		/// <param name="id">Identificator.</param>
		/// <returns></returns>
		public static Centre SelectCentre(int id)
		{
			string sql = String.Format("SELECT FRS_Id, FRS_Nazwa, FRS_Opis FROM CALREBEX.FrmStruktura WHERE FRS_Id = {0}", 
				DB.ParamName("@FRS_Id"));

			using (DBText dt = new DBText(sql))
			{
				dt.Parameters.Add(DB.UtworzParametr("@FRS_Id", DbType.Int32, 4, id, "", dt.Cmd, DataRowVersion.Current));

				DataSet ds = dt.GetDS();

				// An unknown id gives new Centre(), so callers must spot a missing centre by its
				// default values, not by null.
				if (ds.Tables[0].Rows.Count > 0)
					return new Centre(ds.Tables[0].Rows[0]);
				else
					return new Centre();
			}
		}

		/// <summary>
		/// Select all centers.
		/// </summary>
		/// <returns>Collection of centers.</returns>
		public static CentreCollection SelectAllCenters(bool offline)
		{
			// The placeholder appears twice but only one parameter is bound. With offline true it
			// becomes 1 and keeps centres whose FRS_Oddzial is above 0; with false it becomes 0
			// and keeps only those whose FRS_Oddzial equals 0.
			string sql = String.Format("SELECT FRS_Id, FRS_Nazwa, FRS_Opis FROM CALREBEX.FrmStruktura WHERE (FRS_Oddzial > 0 AND {0} = 1) OR (FRS_Oddzial = 0 AND {0} = 0)",
				DB.ParamName("@Offline"));

			using (DBText dt = new DBText(sql))
			{
				dt.Parameters.Add(DB.UtworzParametr("@Offline", DbType.Int16, 2, Convert.ToInt16(offline), "",
					dt.Cmd, DataRowVersion.Current));

				DataSet ds = dt.GetDS();

				if (ds.Tables[0].Rows.Count > 0)
					return new CentreCollection(ds.Tables[0]);
				else
					return new CentreCollection();
			}
		}

        /// <summary>
        /// Select all centers.
        /// </summary>
        /// <returns>Collection of centers.</returns>
        public static CentreCollection SelectAllCenters(BranchType branchType)
        {
            // The BranchType is cast to Int16 and matched exactly against FRS_Oddzial.
            string sql = String.Format("SELECT FRS_Id, FRS_Nazwa, FRS_Opis FROM CALREBEX.FrmStruktura WHERE FRS_Oddzial = {0}",
                DB.ParamName("@FRS_Oddzial"));

            using (DBText dt = new DBText(sql))
            {
                dt.Parameters.Add(DB.UtworzParametr("@FRS_Oddzial", DbType.Int16, 2, Convert.ToInt16(branchType), "",
                    dt.Cmd, DataRowVersion.Current));

                DataSet ds = dt.GetDS();

                if (ds.Tables[0].Rows.Count > 0)
                    return new CentreCollection(ds.Tables[0]);
                else
                    return new CentreCollection();
            }
        }

		/// <summary>
		/// Select avaliable centers.
		/// </summary>
		/// <param name="offline">Indicates off-line mode.</param>
		/// <returns>Collection of centers.</returns>
		public static CentreCollection SelectAvaliableCenters(bool offline)
		{
			// The left join and the PcK_PicoID null test keep centres that have no PicoKonfig row,
			// or whose matching row has a null PcK_PicoID.
			string sql = String.Format("SELECT FRS_Id, FRS_Nazwa, FRS_Opis FROM CALREBEX.FrmStruktura LEFT OUTER JOIN CALREBEX.PicoKonfig ON FRS_Id = PcK_CentrumID WHERE FRS_Oddzial = {0} AND PcK_PicoID is null",
				DB.ParamName("@FRS_Oddzial"));

			using (DBText dt = new DBText(sql))
			{
				// The bool is compared directly with FRS_Oddzial: true matches only 1 and false
				// only 0, unlike the greater-than-zero test in SelectAllCenters(bool).
				dt.Parameters.Add(DB.UtworzParametr("@FRS_Oddzial", DbType.Int16, 2, Convert.ToInt16(offline), "",
					dt.Cmd, DataRowVersion.Current));

				DataSet ds = dt.GetDS();

				if (ds.Tables[0].Rows.Count > 0)
					return new CentreCollection(ds.Tables[0]);
				else
					return new CentreCollection();
			}
		}
	}
}
