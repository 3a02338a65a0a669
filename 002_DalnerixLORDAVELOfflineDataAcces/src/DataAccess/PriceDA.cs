/*
 * Reads price names from CALREBEX.Nazwy rows with Naz_GIDTyp 64 into a Price or a PriceCollection.
 * The previous-price methods add an entry with id 0 and the name "<Brak>". SelectPreviousPrice
 * builds it without a query, and SelectAllPreviousPrices adds it through a UNION. A stored 0
 * therefore resolves to the same entry that the list offers.
 */
using System;
using System.Data;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess
{
	using Common;
	using DataObjects;

	/// <summary>
	/// Class provides access to the database for Price class.
	/// </summary>
	public static class PriceDA
	{
		/// <summary>
		/// Select source price.
		/// </summary>
		/// <param name="priceID">Identificator.</param>
		/// <returns></returns>
		public static Price SelectSourcePrice(Int16 priceID)
		{
			// Names are cut to their first 10 characters and then right-trimmed. For example,
			// "ABCDEFGHIJKL" comes back as "ABCDEFGHIJ", and "ABC" followed by spaces comes back
			// as "ABC".
			string sql = String.Format("SELECT Naz_GIDLp, rtrim(left(Naz_Nazwa,10)) as Naz_Nazwa FROM CALREBEX.Nazwy WHERE Naz_GIDLp = {0} AND Naz_GIDTyp = 64",
				DB.ParamName("@Naz_GIDLp"));

			using (DBText dt = new DBText(sql))
			{
				// The Int16 priceID is widened and bound as a 4-byte Int32 parameter.
				dt.Parameters.Add(DB.UtworzParametr("@Naz_GIDLp", DbType.Int32, 4, priceID, "",
					dt.Cmd, DataRowVersion.Current));

				DataSet ds = dt.GetDS();

				if (ds.Tables[0].Rows.Count > 0)
					return new Price(ds.Tables[0].Rows[0]);
				else
					return new Price();
			}
		}

		/// <summary>
		/// Select previous price.
		/// </summary>
		/// <param name="priceID">Identificator.</param>
		/// <returns></returns>
		public static Price SelectPreviousPrice(Int16 priceID)
		{
			// Id 0 returns the placeholder at once, without a database call.
			if (priceID == 0)
				return new Price() { PriceID = 0, Name = "<Brak>" };

			string sql = String.Format("SELECT Naz_GIDLp, rtrim(left(Naz_Nazwa,10)) as Naz_Nazwa FROM CALREBEX.Nazwy WHERE Naz_GIDLp = {0} AND Naz_GIDTyp = 64",
				DB.ParamName("@Naz_GIDLp"));

			using (DBText dt = new DBText(sql))
			{
				dt.Parameters.Add(DB.UtworzParametr("@Naz_GIDLp", DbType.Int32, 4, priceID, "",
					dt.Cmd, DataRowVersion.Current));

				DataSet ds = dt.GetDS();

				if (ds.Tables[0].Rows.Count > 0)
					return new Price(ds.Tables[0].Rows[0]);
				else
					return new Price();
			}
		}

		/// <summary>
		/// Select all source prices.
		/// </summary>
		/// <returns>Price collection.</returns>
		public static PriceCollection SelectAllSourcePrices()
		{
			string sql = "SELECT Naz_GIDLp, rtrim(left(Naz_Nazwa,10)) as Naz_Nazwa FROM CALREBEX.Nazwy WHERE Naz_GIDTyp = 64";

			using (DBText dt = new DBText(sql))
			{
				DataSet ds = dt.GetDS();

				if (ds.Tables[0].Rows.Count > 0)
					return new PriceCollection(ds.Tables[0]);
				else
					return new PriceCollection();
			}
		}

		/// <summary>
		/// Select all previous prices.
		/// </summary>
		/// <returns>Price collection.</returns>
		public static PriceCollection SelectAllPreviousPrices()
		{
			// The constant row needs no FROM clause and is produced on every call. The list
			// therefore always holds the id 0 entry, even when Nazwy has no type-64 rows.
			string sql = "SELECT Naz_GIDLp, rtrim(left(Naz_Nazwa,10)) as Naz_Nazwa FROM CALREBEX.Nazwy WHERE Naz_GIDTyp = 64 UNION SELECT 0 as Naz_GIDLp, '<Brak>' as Naz_Nazwa";

			using (DBText dt = new DBText(sql))
			{
				DataSet ds = dt.GetDS();

				if (ds.Tables[0].Rows.Count > 0)
					return new PriceCollection(ds.Tables[0]);
				else
					return new PriceCollection();
			}
		}
	}
}
