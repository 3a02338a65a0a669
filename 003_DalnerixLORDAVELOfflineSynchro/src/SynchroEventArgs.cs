using System;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    /// <summary>
    /// Carries event data for one synchronization run. Everything except EndTime is fixed at
    /// construction.
    /// </summary>
    public class SynchroEventArgs : EventArgs
    {
        private readonly int picoID;
        private readonly BranchType branchType;
        private readonly SynchroMode synchroMode;
        private readonly DateTime startTime;
        private DateTime endTime;

        public int PicoID
        {
            get { return picoID; }
        }

        public BranchType BranchType
        {
            get { return branchType; }
        }

        public SynchroMode SynchroMode
        {
            get { return synchroMode; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
        }

        /// <summary>
        /// This is the only mutable field, so it can be filled in when the run finishes.
        /// </summary>
        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        public SynchroEventArgs(int picoID, BranchType branchType, SynchroMode synchroMode, DateTime startTime)
        {
            this.picoID = picoID;
            this.branchType = branchType;
            this.synchroMode = synchroMode;
            this.startTime = startTime;
            // DateTime.MinValue means the run has not finished yet.
            this.endTime = DateTime.MinValue;
        }
    }
}
