using System;
using System.Data;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess
{
	using Common;
	using DataObjects;

	/// <summary>
	/// Class provides access to the database for Product Group class.
	/// </summary>
	public static class ProductGroupDA
	{
		/// <summary>
		/// Select product group.
		/// </summary>
		/// <param name="gidTyp">Indicates the object type.</param>
		/// <param name="gidNumer">Indicates the object numer.</param>
		/// <returns></returns>
		public static ProductGroup SelectProductGroup(Int16 gidTyp, Int32 gidNumer)
		{
			// The fixed TwG_GidTyp = -16 returns no row for any other gidTyp.
			string sql = String.Format("SELECT TwG_GidTyp, TwG_GidNumer, TwG_Kod, TwG_Nazwa FROM CALREBEX.TwrGrupy WHERE TwG_GidTyp ={0} AND TwG_GidNumer = {1} AND TwG_GidTyp = -16", 
				DB.ParamName("@TwG_GidTyp"), DB.ParamName("@TwG_GidNumer"));

			using (DBText dt = new DBText(sql))
			{
				// The Int16 type is sent as Int32.
				dt.Parameters.Add(DB.UtworzParametr("@TwG_GidTyp", DbType.Int32, 4, gidTyp, "",
					dt.Cmd, DataRowVersion.Current));
				dt.Parameters.Add(DB.UtworzParametr("@TwG_GidNumer", DbType.Int32, 4, gidNumer, "",
					dt.Cmd, DataRowVersion.Current));

				DataSet ds = dt.GetDS();

				if (ds.Tables[0].Rows.Count > 0)
					return new ProductGroup(ds.Tables[0].Rows[0]);
				else
					return new ProductGroup();
			}
		}

		/// <summary>
		/// Select all product groups.
		/// </summary>
		/// <returns>Collection of product groups.</returns>
		public static ProductGroupCollection SelectAllProductGroups()
		{
			// Only groups of type -16 are listed.
			string sql = "SELECT TwG_GidTyp, TwG_GidNumer, TwG_Kod, TwG_Nazwa FROM CALREBEX.TwrGrupy WHERE TwG_GidTyp = -16";

			using (DBText dt = new DBText(sql))
			{
				DataSet ds = dt.GetDS();

				// An empty result gives an empty collection, never null.
				if (ds.Tables[0].Rows.Count > 0)
					return new ProductGroupCollection(ds.Tables[0]);
				else
					return new ProductGroupCollection();
			}
		}
	}
}
