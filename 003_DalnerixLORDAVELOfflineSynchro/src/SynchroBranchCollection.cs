/*
 * A list of SynchroBranch objects that runs every branch in parallel and relays their Begin and
 * End events. The constructor wraps each Branch and subscribes to its events, and SynchroStarted
 * and SynchroEnded raise them again as the collection's own events. Synchronize gives each branch
 * a new ManualResetEvent and queues its Synchronize on the thread pool with the same mode object.
 * It then blocks until every event is set and closes them, so events from different branches may
 * arrive at the same time on pool threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Data.SqlClient;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    /// <summary>
    /// Collection of SynchroBranch objects.
    /// </summary>
    public class SynchroBranchCollection : List<SynchroBranch>
    {
        #region Events & Handlers

        /// <summary>
        /// Event occurs when Synchro is started.
        /// </summary>
        public event SynchroEventHandler Begin;

        /// <summary>
        /// Event occurs when Synchro us ended.
        /// </summary>
        public event SynchroEventHandler End;

        #endregion Events & Handlers

        #region Event Listeners

        #endregion Event Listeners

        #region Event Invokers

        /// <summary>
        /// Method invokes Begin event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnBegin(SynchroEventArgs e)
        {
            // Checking for null avoids a NullReferenceException when no handler is subscribed. The
            // event is raised on whichever pool thread the branch runs on.
            if (Begin != null)
                Begin(this, e);
        }

        /// <summary>
        /// Method invokes Ended event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnEnd(SynchroEventArgs e)
        {
            if (End != null)
                End(this, e);
        }

        #endregion Event Invokers

        #region Properties

        #endregion Properties

        #region Fields

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor creates SynchroBranchCollection based on BranchCollection.
        /// </summary>
        /// <param name="branchCollection"></param>
        public SynchroBranchCollection(BranchCollection branchCollection)
        {
            // The branches are wrapped in the order of the source collection. Synchronize later
            // pairs each one with the event at the same index.
            foreach (Branch branch in branchCollection)
            {
                SynchroBranch synchroBranch = new SynchroBranch(branch);
                this.Add(synchroBranch);
                synchroBranch.Begin += new SynchroEventHandler(this.SynchroStarted);
                synchroBranch.End += new SynchroEventHandler(this.SynchroEnded);
            }
        }
        #endregion Constructors

        #region Methods

        public void SynchroStarted(Object sender, SynchroEventArgs e)
        {
            this.OnBegin(e);
        }

        public void SynchroEnded(Object sender, SynchroEventArgs e)
        {
            this.OnEnd(e);
        }

        public void Synchronize(Object mode)
        {
            // With no branches there is nothing to queue or wait for.
            if (this.Count == 0)
                return;
            
            // The array is sized from Count when the call starts, one event per branch. Each event
            // starts unsignalled.
            ManualResetEvent[] manualResetEvents = new ManualResetEvent[this.Count];
            for (int i = 0; i < this.Count; i++)
            {   
                manualResetEvents[i] = new ManualResetEvent(false);
                SynchroBranch synchroBranch = this[i];
                // The event must be assigned before the work is queued, because the branch's
                // Synchronize sets it as its last step.
                synchroBranch.SynchroEndEvent = manualResetEvents[i];

                // mode is passed unchanged as an Object, and each branch unboxes it to
                // SynchroMode. When OfflineTimer starts the run, it is SynchroMode.Auto.
                ThreadPool.QueueUserWorkItem(new WaitCallback(synchroBranch.Synchronize), mode);
            }
            // This blocks the calling thread until every branch has called Set, including skipped
            // ones and ones that failed.
            WaitHandle.WaitAll(manualResetEvents);
            // The events are closed only after WaitAll returns, by which time every branch has
            // finished with its event.
            foreach (ManualResetEvent manualResetEvent in manualResetEvents)
                manualResetEvent.Close();
        }

        #endregion Methods
    }
}
