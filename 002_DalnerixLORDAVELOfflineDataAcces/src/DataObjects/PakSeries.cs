/*
 * Holds one series as an id and a name, set to defaults, copied from another instance, or read
 * from the Ser_GIDNumer and Ser_Nazwa columns. PakSeriesCollection builds one instance per table
 * row, in row order.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects
{
    public class PakSeries
    {
        public PakSeries()
        {
            seriesID = 0;
            name = "";
        }

        public PakSeries(PakSeries pakSeries)
        {
            // A null source leaves the name null, not the empty string the parameterless
            // constructor sets.
            if (pakSeries == null) return;

            seriesID = pakSeries.SeriesID;
            name = pakSeries.Name;
        }

        public PakSeries(DataRow pakSeriesDataRow)
        {
            // A null row leaves the id at 0 and the name null.
            if (pakSeriesDataRow == null) return;

            // Throws on a DBNull id. A DBNull name becomes an empty string through
            // Convert.ToString.
            seriesID = Convert.ToInt32(pakSeriesDataRow["Ser_GIDNumer"]);
            name = Convert.ToString(pakSeriesDataRow["Ser_Nazwa"]);
        }

        #region Fields

        private int seriesID;
        private string name;

        #endregion

        #region Properties

        public int SeriesID
        {
            get { return seriesID; }
            set { seriesID = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        #endregion
    }
    /// <summary>A collection that stores 'PakSeries' objects.</summary>
    [Serializable()]
    public class PakSeriesCollection : System.Collections.Generic.List<PakSeries>
    {
        /// <summary>Initializes a new instance of the 'PakSeriesCollection' class.</summary>
        public PakSeriesCollection() : base()
        {
        }

        /// <summary>Initializes a new instance of the 'PakSeriesCollection' class.</summary>
        /// <param name="pakSeriesDataTable">DataTable to get object's data from.</param>
        public PakSeriesCollection(DataTable pakSeriesDataTable)
            : base()
        {
            // A null table throws, and an empty one gives an empty collection.
            foreach (DataRow pakSeriesDataRow in pakSeriesDataTable.Rows)
            {
                this.Add(new PakSeries(pakSeriesDataRow));
            }
        }

    }
}
