/*
 * Maps storage rows into Storage objects and lists of them. StorageCollection passes each row of a
 * table, in order, to the DataRow constructor, which reads an integer id and three text columns.
 * The default and copy constructors give an empty or a duplicated instance.
 */
namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects {
    using System;
    using System.Collections.Generic;
    using System.Data;

    public class Storage
    {
        #region Statement fields

        private Int32 storageID;
        private String code;
        private String name;
        private String description;
        #endregion

        #region Properties

        public Int32 StorageID
        {
            set { storageID = value; }
            get { return storageID; }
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

        public String Description
        {
            set { description = value; }
            get { return description; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// All text fields start empty rather than null. A Storage built from a null source or null
        /// row instead keeps null strings and a zero id.
        /// </summary>
        public Storage()
        {
            storageID = 0;
            code = "";
            name = "";
            description = "";
        }

        public Storage(Storage storage)
        {
            if (storage == null)
                return;
            this.storageID = storage.StorageID;
            this.code = storage.Code;
            this.name = storage.Name;
            this.description = storage.Description;
        }

        public Storage(DataRow storageDataRow)
        {
            if (storageDataRow == null)
                return;
            // The id comes from the Mag_GIDNumer column. DBNull there throws, while DBNull in the
            // text columns becomes an empty string.
            this.storageID = Convert.ToInt32(storageDataRow["Mag_GIDNumer"]);
            this.code = Convert.ToString(storageDataRow["Mag_Kod"]);
            this.name = Convert.ToString(storageDataRow["Mag_Nazwa"]);
            this.description = Convert.ToString(storageDataRow["Mag_Opis"]);
        }

        #endregion
    }

    public class StorageCollection : List<Storage>
    {
        public StorageCollection()
		{

        }

        /// <summary>
        /// Requires a non-null table; zero rows produce an empty collection.
        /// </summary>
        public StorageCollection(DataTable storageDataTable)
		{
            foreach (DataRow storageDataRow in storageDataTable.Rows)
                this.Add(new Storage(storageDataRow));
        }
    }
}
