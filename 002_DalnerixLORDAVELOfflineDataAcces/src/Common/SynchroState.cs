/*
 * Says whether a synchronisation is doing nothing (0), importing (1) or exporting (2), stored as
 * short.
 */
using System.ComponentModel;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    public enum SynchroState : short
    {
        [Description("Brak")]
        None = 0,
        [Description("Import")]
        Import = 1,
        [Description("Eksport")]
        Export = 2
    }
}
