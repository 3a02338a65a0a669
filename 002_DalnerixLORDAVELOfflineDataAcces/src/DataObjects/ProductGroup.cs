/*
 * Maps product-group rows from a DataTable into ProductGroup objects and lists of them, and also
 * offers default and copy constructors. A ProductGroupCollection walks the table's rows in order
 * and passes each DataRow to the ProductGroup row constructor. That constructor reads four named
 * columns through Convert.
 */
namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects {
    using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;
    using System;
    using System.Collections.Generic;
    using System.Data;

    public class ProductGroup
    {
        #region Statement fields

        private Int16 gidTyp;
        private Int32 gidNumer;
        private String code;
        private String name;

        #endregion

        #region Properties

        public Int16 GidTyp
        {
            set { gidTyp = value; }
            get { return gidTyp; }
        }

        public Int32 GidNumer
        {
            set { gidNumer = value; }
            get { return gidNumer; }
        }

        public String Code
        {
            set { code = value; }
            get { return code; }
        }

        public String Name
        {
            set { name = value; }
            get { return name; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The defaults are a fixed type code, number 0 and the same literal in both Code and Name.
        /// The null-guarded constructors below do not chain here, so after an early return their
        /// fields stay at CLR defaults (0 and null).
        /// </summary>
        public ProductGroup()
        {
            gidTyp = -16;
            gidNumer = 0;
            code = "Grupa Główna";
            name = "Grupa Główna";
        }

        public ProductGroup(ProductGroup productGroup)
        {
            if (productGroup == null)
                return;
            this.gidTyp = productGroup.GidTyp;
            this.gidNumer = productGroup.GidNumer;
            this.code = productGroup.Code;
            this.name = productGroup.Name;
        }

        /// <summary>
        /// Convert.ToString turns a DBNull cell into an empty string, but Convert.ToInt16 and
        /// ToInt32 throw on DBNull. A missing column name throws from the row indexer.
        /// </summary>
        public ProductGroup(DataRow productGroupDataRow)
        {
            if (productGroupDataRow == null)
                return;
            this.gidTyp = Convert.ToInt16(productGroupDataRow["TwG_GidTyp"]);
            this.gidNumer = Convert.ToInt32(productGroupDataRow["TwG_GidNumer"]);
            this.code = Convert.ToString(productGroupDataRow["TwG_Kod"]);
            this.name = Convert.ToString(productGroupDataRow["TwG_Nazwa"]);
        }

        #endregion
    }

    public class ProductGroupCollection : List<ProductGroup>
    {
        public ProductGroupCollection()
        {

        }

        /// <summary>
        /// An empty table gives an empty list; the table itself must not be null.
        /// </summary>
        public ProductGroupCollection(DataTable productGroupDataTable)
        {
            foreach (DataRow productGroupDataRow in productGroupDataTable.Rows)
                this.Add(new ProductGroup(productGroupDataRow));
        }
    }
}
