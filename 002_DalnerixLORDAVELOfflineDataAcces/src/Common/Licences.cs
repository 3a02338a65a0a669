/*
 * Names licence codes as short values; each Description holds the displayed label.
 */
using System.ComponentModel;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    #region Licences

    public enum Licences : short
    { 
        [Description("Administrator oddziałów")]
        OfflineManager = 0x000D
    }
    #endregion
}
