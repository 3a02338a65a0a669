using System;
using System.Data;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess
{
	using Common;
	using DataObjects;

	/// <summary>
	/// Class provides access to the database for service class.
	/// </summary>
	public static class ServiceDA
	{
		/// <summary>
		/// Select service.
		/// </summary>
		/// <param name="gidTyp">Indicates the object type.</param>
		/// <param name="gidNumer">Indicates the object numer.</param>
		/// <returns></returns>
		public static Service SelectService(Int16 gidTyp, Int32 gidNumer)
		{
			// Only cards with Twr_Typ = 4 are found; any other card returns an empty Service.
			string sql = String.Format("SELECT Twr_GidTyp, Twr_GidNumer, Twr_Kod, Twr_Nazwa FROM CALREBEX.TwrKarty WHERE Twr_GidTyp = {0} AND Twr_GidNumer = {1} AND Twr_Typ = 4", DB.ParamName("@Twr_GidTyp"),
				DB.ParamName("@Twr_GidNumer"));

			using (DBText dt = new DBText(sql))
			{
				// The Int16 type is sent as Int32.
				dt.Parameters.Add(DB.UtworzParametr("@Twr_GidTyp", DbType.Int32, 4, gidTyp, "", dt.Cmd,
					DataRowVersion.Current));
				dt.Parameters.Add(DB.UtworzParametr("@Twr_GidNumer", DbType.Int32, 4, gidNumer, "", dt.Cmd,
					DataRowVersion.Current));

				DataSet ds = dt.GetDS();

				if (ds.Tables[0].Rows.Count > 0)
					return new Service(ds.Tables[0].Rows[0]);
				else
					return new Service();
			}
		}

		/// <summary>
		/// Select all services.
		/// </summary>
		/// <returns>Collection of services.</returns>
		public static ServiceCollection SelectAllServices()
		{
			// Twr_Typ = 4 limits the list to service cards.
			string sql = "SELECT Twr_GidTyp, Twr_GidNumer, Twr_Kod, Twr_Nazwa FROM CALREBEX.TwrKarty WHERE Twr_Typ = 4";

			using (DBText dt = new DBText(sql))
			{
				DataSet ds = dt.GetDS();

				// An empty result gives an empty collection, never null.
				if (ds.Tables[0].Rows.Count > 0)
					return new ServiceCollection(ds.Tables[0]);
				else
					return new ServiceCollection();
			}
		}
	}
}
