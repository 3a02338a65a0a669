/*
 * Declares a void callback that takes the synchronization mode as an untyped object.
 */
using System;
namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    public delegate void SynchroDelegate(Object mode);
}
