/*
 * Declares the handler signature for synchronization events, with sender and SynchroEventArgs.
 */
using System;

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    public delegate void SynchroEventHandler(Object sender, SynchroEventArgs e);

}
