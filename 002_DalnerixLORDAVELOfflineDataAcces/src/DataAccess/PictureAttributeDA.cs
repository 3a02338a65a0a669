/*
 * Reads class attributes from CALREBEX.AtrybutyKlasy into a PictureAttribute or a
 * PictureAttributeCollection. When there are no rows, a default object or an empty collection is
 * returned rather than null.
 */
using System;
using System.Data;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess
{
	using Common;
	using DataObjects;

	/// <summary>
	/// Class provides access to the database for PictureAttribute class.
	/// </summary>
	public static class PictureAttributeDA
	{
		/// <summary>
		/// Select picture attribute.
		/// </summary>
		/// <param name="id">Identificator.</param>
		/// <returns></returns>
		public static PictureAttribute SelectPictureAttribute(Int32 id)
		{
			// The lookup by AtK_Id does not check AtK_Typ or AtK_eSklep. It can therefore return
			// an attribute that SelectAllPictureAttributes leaves out.
			string sql = String.Format("SELECT AtK_Id, AtK_Nazwa, AtK_Opis FROM CALREBEX.AtrybutyKlasy WHERE AtK_Id = {0}",
				DB.ParamName("@AtK_Id"));

			using (DBText dt = new DBText(sql))
			{
				dt.Parameters.Add(DB.UtworzParametr("@AtK_Id", DbType.Int32, 4, id, "",
					dt.Cmd, DataRowVersion.Current));

				DataSet ds = dt.GetDS();

				if (ds.Tables[0].Rows.Count > 0)
					return new PictureAttribute(ds.Tables[0].Rows[0]);
				else
					return new PictureAttribute();
			}
		}

        /// <summary>
        /// Select picture attributes.
        /// </summary>
        /// <returns>PictureAttribute collection.</returns>
        public static PictureAttributeCollection SelectAllPictureAttributes()
        {
            // Only attributes with AtK_Typ 8 and AtK_eSklep 1 are listed.
            string sql = "SELECT AtK_Id, AtK_Nazwa, AtK_Opis FROM CALREBEX.AtrybutyKlasy WHERE AtK_Typ = 8 AND AtK_eSklep = 1";

            using (DBText dt = new DBText(sql))
            {
                DataSet ds = dt.GetDS();

                if (ds.Tables[0].Rows.Count > 0)
                    return new PictureAttributeCollection(ds.Tables[0]);
                else
                    return new PictureAttributeCollection();
            }
        }
    }
}
