using System;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    /// <summary>
    /// Combinable flags; each one blocks approval of a branch response when the matching kind of
    /// synchronization did not fully succeed.
    /// </summary>
    [Flags]
    public enum XlBranchLockOption
    {
        SynchroErrorMM = 0x0001, // blokada zatwierdzenia odpowiedzi z oddziału, gdy nie wszystkie synchronizacje MM się zakończyły sukcesem
        SynchroErrorDoc = 0x0002 // blokada zatwierdzenia odpowiedzi z oddziału, gdy nie wszystkie synchronizacje dokumentów się zakończyły sukcesem
    }
}
