/*
 * Holds one price as a short id and a name, set to defaults, copied from another instance, or read
 * from the Naz_GIDLp and Naz_Nazwa columns. PriceCollection builds one instance per table row, in
 * row order.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects
{
    public class Price
    {
        public Price()
        {
            priceID = 0;
            name = "";
        }

        public Price(Price price)
        {
            // A null source leaves the name null rather than empty, and the id at 0.
            if (price == null) return;

            priceID = price.PriceID;
            name = price.Name;
        }

        public Price(DataRow priceDataRow)
        {
            if (priceDataRow == null) return;

            // Narrowed to a short, so a Naz_GIDLp above 32767 throws OverflowException, and DBNull
            // throws InvalidCastException. A DBNull name becomes an empty string.
            priceID = Convert.ToInt16(priceDataRow["Naz_GIDLp"]);
            name = Convert.ToString(priceDataRow["Naz_Nazwa"]);
        }

        #region Fields

        private short priceID;
        private string name;

        #endregion

        #region Properties

        public short PriceID
        {
            get { return priceID; }
            set { priceID = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        #endregion
    }
    /// <summary>A collection that stores 'Price' objects.</summary>
    [Serializable()]
    public class PriceCollection : System.Collections.Generic.List<Price>
    {
        /// <summary>Initializes a new instance of the 'PriceCollection' class.</summary>
        public PriceCollection() : base()
        {
        }

        /// <summary>Initializes a new instance of the 'PriceCollection' class.</summary>
        /// <param name="priceDataTable">DataTable to get object's data from.</param>
        public PriceCollection(DataTable priceDataTable)
            : base()
        {
            // A null table throws, and an empty one gives an empty collection.
            foreach (DataRow priceDataRow in priceDataTable.Rows)
            {
                this.Add(new Price(priceDataRow));
            }
        }

    }
}
