/*
 * Turns a parameter's text and a numeric type code into a typed GenericParameter, with
 * StringToParameter as the only public entry. Some types are parsed straight from the text. Ids
 * are first mapped through cdn.KgtSlownik with DBText queries, turning each KSlo_Id into its
 * KSlo_WszystkoPlId. Ids are rebuilt from parsed integers before they are written into SQL text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

namespace FenlaVexClient.Parameters
{
    public class ParameterCreator
    {
        /// <summary>
        /// Type 5 looks up one id, 4 reads a range, 3 looks up a list of ids, 2 parses an int and 1
        /// a double. Any other code, including 0 or a negative one, keeps the text.
        /// </summary>
        public static Parameter StringToParameter(int id, string parameterString, int type)
        {
            switch (type)
            {
                case 5:
                    return GetIntegerParameter(id, parameterString, true);
                case 4:
                    return GetRangeParameter(id, parameterString);
                case 3:
                    return GetMultiValueParameter(id, parameterString);
                case 2:
                    return GetIntegerParameter(id, parameterString, false);
                case 1:
                    return GetFloatParameter(id, parameterString);
                default:
                    return GetStringParameter(id, parameterString);
            }
        }

        private static Parameter GetRangeParameter(int id, string parameterString)
        {
            // "10;20" gives from 10 and to 20. Parts after the second are ignored, and fewer than
            // two parts throw IndexOutOfRangeException.
            int[] rangeParam = Array.ConvertAll(parameterString.Split(';'), int.Parse);
            Range range = new Range { from = rangeParam[0], to = rangeParam[1] };
            return new GenericParameter<Range> { id = id, value = range };
        }

        private static Parameter GetMultiValueParameter(int id, string parameterString)
        {
            // Rows come back in the database's order, not the input's. Ids with no row are
            // dropped, and a repeated id such as "3,3" yields one value, since IN matches each row
            // once.
            DBText dbText = new DBText(string.Format("SELECT KSlo_WszystkoPlId idTowaruWszystkoPL FROM cdn.KgtSlownik WHERE KSlo_Id IN ({0})", ToSqlIdList(parameterString)));
            System.Data.DataTable dataTable = new System.Data.DataTable("Table");
            dbText.FillDT(dataTable);
            System.Data.DataRow[] dataRows = dataTable.Select();
            List<int> multiValue = new List<int>();
            foreach (System.Data.DataRow currentRow in dataRows)
            {
                // A NULL KSlo_WszystkoPlId makes Convert.ToInt32 throw InvalidCastException on
                // DBNull.
                multiValue.Add(Convert.ToInt32(currentRow["idTowaruWszystkoPL"]));
            }
            
            return new GenericParameter<List<int>> { id = id, value = multiValue };
        }

        private static Parameter GetIntegerParameter(int id, string parameterString, bool isID)
        {
            if (isID)
            {
                DBText dbText = new DBText(string.Format("SELECT KSlo_WszystkoPlId idTowaruWszystkoPL FROM cdn.KgtSlownik WHERE KSlo_Id = {0}", ToSqlId(parameterString)));
                dbText.ExecS();
                Console.WriteLine();
                
            }
               
            // With isID the text is a KSlo_Id and the stored value is the mapped id; otherwise
            // "42" is stored as 42.
            return new GenericParameter<int> { id = id, value = isID ? getWszystkoID(parameterString) : Convert.ToInt32(parameterString) };
        }

        private static int getWszystkoID(string parameterString)
        {
            DBText kgtText = new DBText(string.Format("SELECT KSlo_WszystkoPlId idTowaruWszystkoPL FROM cdn.KgtSlownik WHERE KSlo_Id = {0}", ToSqlId(parameterString)));
            return Convert.ToInt32(kgtText.ExecS());
        }

        private static string ToSqlId(string parameterString)
        {
            // Parsing and reformatting means only an int's digits reach the query. Non-numeric
            // text throws FormatException before any query runs, and a null string becomes "0".
            return Convert.ToInt32(parameterString, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Blank entries are skipped, so "3, ,7" becomes "3,7"; no id at all gives "NULL", so the
        /// IN list stays valid and matches no row.
        /// </summary>
        private static string ToSqlIdList(string parameterString)
        {
            if (string.IsNullOrEmpty(parameterString))
                return "NULL";

            List<string> ids = new List<string>();
            foreach (string part in parameterString.Split(','))
            {
                string trimmed = part.Trim();
                if (trimmed.Length > 0)
                    ids.Add(Convert.ToInt32(trimmed, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            return ids.Count > 0 ? string.Join(",", ids) : "NULL";
        }

        private static Parameter GetFloatParameter(int id, string parameterString)
        {
            // Invariant culture reads the dot as the decimal mark, so "12.5" gives 12.5. The comma
            // counts as a group separator, so "12,5" gives 125.
            return new GenericParameter<double> { id = id, value = Convert.ToDouble(parameterString, System.Globalization.CultureInfo.InvariantCulture) };
        }

        private static Parameter GetStringParameter(int id, string parameterString)
        {
            return new GenericParameter<string> { id = id, value = parameterString };
        }
    }

    #region wszystko.pl proste typy

    public class Range
    {
        public int from { get; set; }
        public int to { get; set; }
    }

    #endregion
}
