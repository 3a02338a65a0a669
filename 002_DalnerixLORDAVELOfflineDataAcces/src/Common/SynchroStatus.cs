/*
 * Gives the outcome of a synchronisation as a short value: 0 to 3 rise in severity, None -1 marks
 * an unknown status and InProgress 4 marks a run still going.
 */
using System.ComponentModel;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    public enum SynchroStatus : short
    { 
        [Description("Status nieznany")]
        None = -1,
        [Description("Zakończono pomyślnie")]
        Success = 0,
        [Description("Wystąpiły ostrzeżenia")]
        Warning = 1,
        [Description("Wystąpiły błędy")]
        Error = 2,
        [Description("Wystąpiły błędy krytyczne")]
        CriticalError = 3,
        [Description("Trwa synchronizacja")]
        InProgress = 4
    }
}
