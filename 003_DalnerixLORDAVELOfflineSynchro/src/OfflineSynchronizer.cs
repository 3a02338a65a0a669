using System;
using System.Collections.Generic;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    /// <summary>
    /// Class contains BranchCollection and Timer.
    /// </summary>
    public class OfflineSynchronizer
    {
        #region Events & Handlers

        /// <summary>
        /// Event occurs when Synchro is started.
        /// </summary>
        public event SynchroEventHandler BranchSynchroBegin;

        /// <summary>
        /// Event occurs when Synchro is ended.
        /// </summary>
        public event SynchroEventHandler BranchSynchroEnd;

        #endregion Events & Handlers

        #region Event Invokers
        
        /// <summary>
        /// Method invokes BranchSynchroBegin event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnBranchSynchroBegin(SynchroEventArgs e)
        {            
            if (BranchSynchroBegin != null)
                BranchSynchroBegin(this, e);
        }

        /// <summary>
        /// Method invokes BranchSynchroEnd event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnBranchSynchroEnd(SynchroEventArgs e)
        {            
            if (BranchSynchroEnd != null)
                BranchSynchroEnd(this, e);
        }

        #endregion Event Invokers


        #region Properties

        #endregion Properties

        #region Fields

        /// <summary>
        /// Field contains branches to synchronize.
        /// </summary>
        private SynchroBranchCollection synchroBranchCollection;
        
        /// <summary>
        /// Field contains timer.
        /// </summary>
        private OfflineTimer timer;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor creates OfflineSynchronizer object which 
        /// contains SynchroBranchCollection based on BranchCollection 
        /// </summary>
        /// <param name="branchCollection"></param>
        public OfflineSynchronizer(BranchCollection branchCollection, 
            DateTime timeFrom, DateTime timeTo, TimeSpan frequency)
        {
            //only synchroizable branches (without Error state)
            BranchCollection synchroBranches = new BranchCollection();
            // Only Synchronizable is checked here. Unlike Add, the AutoSynchro flag is not
            // checked.
            foreach (Branch branch in branchCollection)
                if (branch.Synchronizable == true) 
                    synchroBranches.Add(branch);

            synchroBranchCollection = new SynchroBranchCollection(synchroBranches);
            synchroBranchCollection.Begin += new SynchroEventHandler(this.BranchSynchroStarted);
            synchroBranchCollection.End += new SynchroEventHandler(this.BranchSynchroEnded);
            // The timer calls the collection's Synchronize. Per-branch events travel from the
            // branch to the collection and then to this object.
            timer = new OfflineTimer(timeFrom, timeTo, frequency, new SynchroDelegate(synchroBranchCollection.Synchronize));
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Branches added here forward their events straight to this synchronizer, not through the
        /// collection's events.
        /// </summary>
        public void Add(Branch branch)
        {
            //tylko branche bez błędów lub nie te dla których wyłączono autosynchro
            //branche z błedami lub z wyłączonym autosatrtem powoduja tylko zapchanie loga dla każdej próby
            if (branch.Synchronizable == true && branch.AutoSynchro == true)
            {                
                //utworzenie obiektu BranchSynchro
                SynchroBranch synchroBranch = new SynchroBranch(branch);
                synchroBranch.Begin += new SynchroEventHandler(this.BranchSynchroStarted);
                synchroBranch.End += new SynchroEventHandler(this.BranchSynchroEnded);
                //dodanie obiektu do kolekcji
                synchroBranchCollection.Add(synchroBranch);
            }
        }
        
        public void AddRange(BranchCollection branchCollection)
        {
            foreach (Branch branch in branchCollection)
                this.Add(branch);
        }

        /// <summary>
        /// Removes the entry by PicoID and adds it again, so a branch that no longer passes the
        /// filter in Add drops out.
        /// </summary>
        public void Update(Branch branch)
        {
            this.Remove(branch);
            this.Add(branch);            
        }

        public void UpdateRange(BranchCollection branchCollection)
        {
            foreach (Branch branch in branchCollection)
                this.Update(branch);
        }

        public void Remove(Branch branch)
        {
            // List.Remove matches through SynchroBranch.Equals, i.e. by PicoID. Only the first
            // match is removed, and nothing happens when none matches.
            synchroBranchCollection.Remove(new SynchroBranch(branch));
        }

        public void RemoveRange(BranchCollection branchCollection)
        {
            foreach (Branch branch in branchCollection)
                Remove(branch);
        }

        /// <summary>
        /// Method calls Timer start method of Offline Timer Class.
        /// </summary>
        public void Start()
        {         
            timer.Start();
        }

        /// <summary>
        /// Method calls Timer stop method of Offline Timer Class.
        /// </summary>
        public void Stop()
        {
            timer.Stop();
        }

        public void BranchSynchroStarted(Object sender, SynchroEventArgs e)
        {
            this.OnBranchSynchroBegin(e);
        }

        public void BranchSynchroEnded(Object sender, SynchroEventArgs e)
        {
            this.OnBranchSynchroEnd(e);
        }
        
        #endregion Methods
    }

    /// <summary>
    /// Holds one synchronizer per branch type. Start and Stop with a type that has no entry throw
    /// KeyNotFoundException.
    /// </summary>
    public class OfflineSynchronizerCollection : Dictionary<BranchType, OfflineSynchronizer>
    {
        public void Start(BranchType branchType)
        {
            this[branchType].Start();
        }

        public void Stop(BranchType branchType)
        {
            this[branchType].Stop();
        }

        public void Start()
        {
            foreach (OfflineSynchronizer os in this.Values)
                os.Start();
        }

        public void Stop()
        {
            foreach (OfflineSynchronizer os in this.Values)
                os.Stop();
        }

        public OfflineSynchronizerCollection()
            : base()
        {

        }
    }
}
