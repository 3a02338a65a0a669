/*
 * Bit flags that choose which data a synchronisation imports; combine them with bitwise OR.
 */
using System;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    [Flags]
    public enum IMall24ExtSynchroMode
    {
        ImportParameters = 0x0001, 
        ImportArticleGroups = 0x0002, 
        ImportAttibutes = 0x0004,
        ImportAttributeValues = 0x0008 
    }
}
