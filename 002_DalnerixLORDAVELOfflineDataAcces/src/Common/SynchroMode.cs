/*
 * Tells automatic (0) synchronisation from manual (1), stored as short values.
 */
using System.ComponentModel;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    public enum SynchroMode : short
    { 
        [Description("Automatyczna")]
        Auto = 0,
        [Description("Ręczna")]
        Manual = 1
    }
}
