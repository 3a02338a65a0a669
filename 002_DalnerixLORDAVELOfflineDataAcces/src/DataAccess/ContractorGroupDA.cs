/*
 * Loads contractor groups from CALREBEX.KntGrupy, limited to KnG_GIDTyp -32, and maps them to a
 * ContractorGroup or a ContractorGroupCollection. Besides real groups, the code handles a
 * placeholder entry with the acronym "<Tego akwizytora>". SelectContractorGroup builds it in
 * memory for any type other than -32 and 0. The storage overload of SelectAllContractorGroups adds
 * it as a row read from CALREBEX.Magazyny. Results with no rows come back as default objects or
 * empty collections, never null.
 */
using System;
using System.Data;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess
{
	using Common;
	using DataObjects;

	/// <summary>
	/// Class provides access to the database for Contractor Group class.
	/// </summary>
	public static class ContractorGroupDA
	{
		/// <summary>
		/// Select contractor group.
		/// </summary>
		/// <param name="gidTyp">Indicates the object type.</param>
		/// <param name="gidNumer">Indicates the object numer.</param>
		/// <returns></returns>
		public static ContractorGroup SelectContractorGroup(Int16 gidTyp, Int32 gidNumer)
		{
            // specjalny przypadek, gdy wybrano "<Pracownika akwizytora>"
            if (gidTyp != -32 && gidTyp != 0)
                return new ContractorGroup() 
                    { GidTyp = gidTyp, GidNumer = gidNumer, Acronym = "<Tego akwizytora>" };

			// The query also fixes KnG_GIDTyp = -32, so only that type can find a row. A gidTyp of
			// 0 passes the check above but always ends in an empty ContractorGroup.
			string sql = String.Format("SELECT KnG_GIDTyp, KnG_GIDNumer, KnG_Akronim FROM CALREBEX.KntGrupy WHERE KnG_GIDTyp = {0} AND KnG_GIDNumer = {1} AND KnG_GIDTyp = -32",
				DB.ParamName("@KnG_GIDTyp"), DB.ParamName("@KnG_GIDNumer"));

			using (DBText dt = new DBText(sql))
			{
				dt.Parameters.Add(DB.UtworzParametr("@KnG_GIDTyp", DbType.Int16, 2, gidTyp, "", 
					dt.Cmd, DataRowVersion.Current));
				dt.Parameters.Add(DB.UtworzParametr("@KnG_GIDNumer", DbType.Int32, 4, gidNumer, "",
					dt.Cmd, DataRowVersion.Current));

				DataSet ds = dt.GetDS();

				// Only the first matching row is mapped.
				if (ds.Tables[0].Rows.Count > 0)
					return new ContractorGroup(ds.Tables[0].Rows[0]);
				else
					return new ContractorGroup();
			}
		}

		/// <summary>
		/// Select all contractor grpups.
		/// </summary>
		/// <returns>Collection of contractor grpups.</returns>
		public static ContractorGroupCollection SelectAllContractorGroups()
		{
			// This list has no placeholder row, unlike the storage overload.
			string sql = "SELECT KnG_GIDTyp, KnG_GIDNumer, KnG_Akronim FROM CALREBEX.KntGrupy WHERE KnG_GIDTyp = -32";

			using (DBText dt = new DBText(sql))
			{
				DataSet ds = dt.GetDS();

				if (ds.Tables[0].Rows.Count > 0)
					return new ContractorGroupCollection(ds.Tables[0]);
				else
					return new ContractorGroupCollection();
			}
		}

        /// <summary>
        /// storageID picks the Magazyny row that supplies the placeholder entry. If no storage
        /// matches, only the -32 groups are returned.
        /// </summary>
        public static ContractorGroupCollection SelectAllContractorGroups(int storageID)
        {
            // UNION takes its column names from the first SELECT and removes duplicate rows. The
            // appended row, built from MAG_PrcTyp, MAG_PrcNumer and the placeholder acronym, is
            // therefore read by position through the same three KnG_ columns.
            string sql = String.Format("SELECT KnG_GIDTyp, KnG_GIDNumer, KnG_Akronim FROM CALREBEX.KntGrupy WHERE KnG_GIDTyp = -32 UNION SELECT MAG_PrcTyp as KnG_GIDNumer, MAG_PrcNumer as KnG_GIDNumer, '<Tego akwizytora>' as KnG_Akronim FROM CALREBEX.Magazyny WHERE MAG_GIDNumer = {0}",
                DB.ParamName("@MAG_GIDNumer"));

            using (DBText dt = new DBText(sql))
            {
                dt.Parameters.Add(DB.UtworzParametr("@MAG_GIDNumer", DbType.Int32, 4, storageID, "",
                    dt.Cmd, DataRowVersion.Current));

                DataSet ds = dt.GetDS();

                if (ds.Tables[0].Rows.Count > 0)
                    return new ContractorGroupCollection(ds.Tables[0]);
                else
                    return new ContractorGroupCollection();
            }
        }
    }
}
