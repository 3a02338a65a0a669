/*
 * Lists the lifecycle states of a branch as short values, with Closed as -1; each Description
 * holds the Polish label that GetDescription returns.
 */
using System.ComponentModel;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    public enum BranchState : short
    { 
        [Description("Nowy")]
        New = 0,
        [Description("Wyeksportowany")]
        Exported = 1,
        [Description("Zsynchronizowany")]
        Synchronized = 2,
        [Description("Zamkniety")]
        Closed = -1
    }
}
