/*
 * Reads series (Ser_GIDNumer, Ser_Nazwa) into a PakSeries or a PakSeriesCollection. All three
 * methods share one join. DokDefinicje rows with Dok_GIDTyp 2034 and Dok_FrsId 1 are linked
 * through DokRelacje rows with DoR_MsTYp 272 to Serie, and only series with Ser_Oddzial 0 are
 * kept. The single-item lookups add one more condition, on the number or on the name. When nothing
 * matches, they fall back to a default PakSeries.
 */
using System;
using System.Data;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess
{
	using Common;
	using DataObjects;

	/// <summary>
	/// Class provides access to the database for PakSeries class.
	/// </summary>
	public static class PakSeriesDA
	{
		/// <summary>
		/// Select series.
		/// </summary>
		/// <param name="id">Identificator.</param>
		/// <returns></returns>
		public static PakSeries SelectPakSeries(Int32 id)
		{
			// A Ser_GIDNumer that exists in Serie but is not linked through these fixed joins and
			// filters yields a default PakSeries.
			string sql = String.Format("SELECT Ser_GIDNumer, Ser_Nazwa FROM CALREBEX.DokDefinicje JOIN CALREBEX.DokRelacje ON Dok_ID = DoR_ID AND DoR_MsTYp = 272 JOIN CALREBEX.Serie ON DoR_MsNumer = Ser_GIDNumer WHERE Dok_GIDTyp = 2034 AND Dok_FrsId = 1 AND Ser_Oddzial = 0 AND Ser_GIDNumer = {0}",
                DB.ParamName("@Ser_GIDNumer"));

			using (DBText dt = new DBText(sql))
			{
				dt.Parameters.Add(DB.UtworzParametr("@Ser_GIDNumer", DbType.Int32, 4, id, "",
					dt.Cmd, DataRowVersion.Current));

				DataSet ds = dt.GetDS();

				// Only the first row is read, so a series reached through more than one DokRelacje
				// row still yields one object.
				if (ds.Tables[0].Rows.Count > 0)
					return new PakSeries(ds.Tables[0].Rows[0]);
				else
					return new PakSeries();
			}
		}

        /// <summary>
        /// Select series.
        /// </summary>
        /// <param name="name">Series name</param>
        /// <returns></returns>
        public static PakSeries SelectPakSeries(string name)
        {
            // Matching is on the exact Ser_Nazwa value, under the same fixed filters as the lookup
            // by number.
            string sql = String.Format("SELECT Ser_GIDNumer, Ser_Nazwa FROM CALREBEX.DokDefinicje JOIN CALREBEX.DokRelacje ON Dok_ID = DoR_ID AND DoR_MsTYp = 272 JOIN CALREBEX.Serie ON DoR_MsNumer = Ser_GIDNumer WHERE Dok_GIDTyp = 2034 AND Dok_FrsId = 1 AND Ser_Oddzial = 0 AND Ser_Nazwa = {0}",
                DB.ParamName("@Ser_Nazwa"));

            using (DBText dt = new DBText(sql))
            {
                dt.Parameters.Add(DB.UtworzParametr("@Ser_Nazwa", DbType.String, 6, name, "",
                    dt.Cmd, DataRowVersion.Current));

                DataSet ds = dt.GetDS();

                if (ds.Tables[0].Rows.Count > 0)
                    return new PakSeries(ds.Tables[0].Rows[0]);
                else
                    return new PakSeries();
            }
        }

		/// <summary>
		/// Select all series.
		/// </summary>
		/// <returns>Collection of Series.</returns>
		public static PakSeriesCollection SelectAllPakSeries()
		{
			// Same joins and filters as the single lookups with no extra condition, so the
			// collection holds every series they accept.
			string sql = "SELECT Ser_GIDNumer, Ser_Nazwa FROM CALREBEX.DokDefinicje JOIN CALREBEX.DokRelacje ON Dok_ID = DoR_ID AND DoR_MsTYp = 272 JOIN CALREBEX.Serie ON DoR_MsNumer = Ser_GIDNumer WHERE Dok_GIDTyp = 2034 AND Dok_FrsId = 1 AND Ser_Oddzial = 0";

			using (DBText dt = new DBText(sql))
			{
				DataSet ds = dt.GetDS();

				if (ds.Tables[0].Rows.Count > 0)
					return new PakSeriesCollection(ds.Tables[0]);
				else
					return new PakSeriesCollection();
			}
		}
	}
}
