/*
 * Holds one attribute as an id, name and description, set to defaults, copied from another
 * instance, or read from the AtK_Id, AtK_Nazwa and AtK_Opis columns. PictureAttributeCollection
 * builds one instance per table row, keeping row order.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects
{
    public class PictureAttribute
    {
        public PictureAttribute()
        {
            attributeID = 0;
            name = "";
            description = "";
        }

        public PictureAttribute(PictureAttribute pictureAttribute)
        {
            // A null source leaves both strings null instead of the empty strings the
            // parameterless constructor sets, and the id at 0.
            if (pictureAttribute == null) return;

            attributeID = pictureAttribute.AttributeID;
            name = pictureAttribute.Name;
            description = pictureAttribute.Description;
        }

        public PictureAttribute(DataRow pictureAttributeDataRow)
        {
            // A null row leaves the same defaults as a null source: id 0 and null strings.
            if (pictureAttributeDataRow == null) return;

            // A DBNull id throws InvalidCastException. DBNull name or description values become
            // empty strings through Convert.ToString.
            attributeID = Convert.ToInt32(pictureAttributeDataRow["AtK_Id"]);
            name = Convert.ToString(pictureAttributeDataRow["AtK_Nazwa"]);
            description = Convert.ToString(pictureAttributeDataRow["AtK_Opis"]);
        }

        #region Fields

        private int attributeID;
        private string name;
        private string description;

        #endregion

        #region Properties

        public int AttributeID
        {
            get { return attributeID; }
            set { attributeID = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        #endregion
    }
    /// <summary>A collection that stores 'PictureAttribute' objects.</summary>
    [Serializable()]
    public class PictureAttributeCollection : System.Collections.Generic.List<PictureAttribute>
    {
        /// <summary>Initializes a new instance of the 'PictureAttributeCollection' class.</summary>
        public PictureAttributeCollection() : base()
        {
        }

        /// <summary>Initializes a new instance of the 'PictureAttributeCollection' class.</summary>
        /// <param name="pictureAttributeDataTable">DataTable to get object's data from.</param>
        public PictureAttributeCollection(DataTable pictureAttributeDataTable)
            : base()
        {
            // A null table throws when Rows is read, and an empty table gives an empty collection.
            foreach (DataRow pictureAttributeDataRow in pictureAttributeDataTable.Rows)
            {
                this.Add(new PictureAttribute(pictureAttributeDataRow));
            }
        }

    }
}
