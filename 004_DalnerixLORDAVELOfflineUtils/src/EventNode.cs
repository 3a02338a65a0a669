/*
 * Immutable record of one branch synchronization run, holding the pico ID, branch type, mode, and
 * start and end times, all fixed in the constructor and exposed read-only. EventTreeView reads
 * these fields to label tree nodes, and stores the pico ID as the tag that pairs a run's begin
 * node with its end node.
 */
using System;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

namespace Dalnerix.LORDAVEL.Offline.Utils
{
    public class EventNode
    {
        private readonly int picoID;
        private readonly BranchType branchType;
        private readonly SynchroMode synchroMode;
        private readonly DateTime startTime;
        private readonly DateTime endTime;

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

        public DateTime EndTime
        {
            get { return endTime; }
        }

        public EventNode(int picoID, BranchType branchType, SynchroMode synchroMode, DateTime startTime,
                         DateTime endTime)
        {
            this.picoID = picoID;
            this.synchroMode = synchroMode;
            this.branchType = branchType;
            this.startTime = startTime;
            this.endTime = endTime;
        }
    }
}
