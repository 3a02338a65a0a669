/*
 * Maps service rows into Service objects that hold a type, number, code and name. A
 * ServiceCollection is filled with one object per row, in table order. Reading goes through the
 * DataRow constructor and its four fixed column names, while the other constructors build an empty
 * instance or copy an existing one.
 */
namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects {
    using System;
    using System.Collections.Generic;
    using System.Data;

    public class Service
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
        /// Numbers start at 0 and strings at empty. The copy and row constructors do not chain
        /// here, so a null argument leaves the fields at 0 and null instead.
        /// </summary>
        public Service()
        {
            gidTyp = 0;
            gidNumer = 0;
            code = "";
            name = "";
        }

        public Service(Service service)
        {
            if (service == null)
                return;
            this.gidTyp = service.GidTyp;
            this.gidNumer = service.GidNumer;
            this.code = service.Code;
            this.name = service.Name;
        }

        /// <summary>
        /// Text columns holding DBNull become empty strings through Convert.ToString, while DBNull
        /// in either numeric column makes Convert throw.
        /// </summary>
        public Service(DataRow serviceDataRow)
        {
            if (serviceDataRow == null)
                return;
            this.gidTyp = Convert.ToInt16(serviceDataRow["Twr_GidTyp"]);
            this.gidNumer = Convert.ToInt32(serviceDataRow["Twr_GidNumer"]);
            this.code = Convert.ToString(serviceDataRow["Twr_Kod"]);
            this.name = Convert.ToString(serviceDataRow["Twr_Nazwa"]);
        }

        #endregion
    }

    public class ServiceCollection : List<Service>
    {
        public ServiceCollection()
		{

		}

        public ServiceCollection(DataTable serviceDataTable)
		{
            foreach (DataRow serviceDataRow in serviceDataTable.Rows)
                this.Add(new Service(serviceDataRow));
        }
    }
}
