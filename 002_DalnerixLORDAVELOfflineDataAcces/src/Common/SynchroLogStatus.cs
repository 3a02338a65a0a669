/*
 * Gives the severity of a synchronisation log entry as a short value, rising from Info 0 to
 * CriticalError 3, with None -1 for an unknown status.
 */
using System.ComponentModel;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    public enum SynchroLogStatus : short
    {
        [Description("Status nieznany")]
        None = -1,
        [Description("Informacja")]
        Info = 0,
        [Description("Ostrzeżenie")]
        Warning = 1,
        [Description("Błąd")]
        Error = 2,
        [Description("Błąd krytyczny")]
        CriticalError = 3
    }
}
