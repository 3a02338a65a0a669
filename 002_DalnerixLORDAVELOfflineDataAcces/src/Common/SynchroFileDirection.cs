/*
 * Marks whether a synchronisation file goes to the branch (0) or comes from it (1), stored as
 * short.
 */
using System.ComponentModel;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    public enum SynchroFileDirection : short
    {
        [Description("Plik dla oddziału")]
        BranchInput = 0,
        [Description("Plik od oddziału")]
        BranchOutput = 1
    }
}
