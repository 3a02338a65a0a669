/*
 * Chooses a differential (0) or full (1) export, stored as short values.
 */
using System.ComponentModel;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    public enum ExportType : short
    { 
        [Description("Różnicowy")]
        Differential = 0,
        [Description("Pełny")]
        Full = 1
    }
}
