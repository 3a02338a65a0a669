/*
 * Says whether a synchronisation imports (0) or exports (1), stored as short.
 */
using System.ComponentModel;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    public enum SynchroDirection : short
    {
        [Description("Import")]
        Import = 0,
        [Description("Eksport")]
        Export = 1
    }
}
