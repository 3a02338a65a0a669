using System;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    public static class EnumUtils
    {
        /// <summary>
        /// Returns the Description attribute text, or the member name when the attribute is absent.
        /// </summary>
        public static string GetDescription(this System.Enum value)
        {
            // GetField returns null for a value that is not a defined member, such as a combined
            // flag value; that value gives its ToString text too.
            var attribs = value.GetType().GetField(value.ToString())
                ?.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false) as System.ComponentModel.DescriptionAttribute[];
            return attribs != null && attribs.Length > 0 ? attribs[0].Description : value.ToString();
        }
    }
}
