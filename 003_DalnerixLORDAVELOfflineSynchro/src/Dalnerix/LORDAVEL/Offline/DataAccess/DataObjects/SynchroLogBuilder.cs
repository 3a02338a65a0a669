/*
 * Wraps one synchronization log record for a branch and a mode. Start asks SynchroLogDA to open a
 * record and keeps the returned id. AddGroup, Add, CloseGroup and Stop forward to SynchroLogDA
 * only while that id is positive, so calls made before Start, or after a Start that returned zero
 * or less, write nothing. Log returns the current text of the builder's in-memory buffer.
 */
using System.Text;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects
{
    public class SynchroLogBuilder
    {
        #region Constructors

        public SynchroLogBuilder(int branchId, SynchroMode mode)
        {
            this.branchId = branchId;
            this.mode = mode;
            // A logId of 0 means no record has been opened yet. Every write method checks logId >
            // 0 before it calls SynchroLogDA.
            logId = 0;
            log = new StringBuilder();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Callers may replace the id. ImportXLBranchFileCli stores the id returned by
        /// SaveSynchroLog here, so the later Add and Stop calls go to that record.
        /// </summary>
        public int LogId
        {
            get
            {
                return logId;
            }
            set
            {
                logId = value;
            }
        }

        public string Log
        {
            get
            {
                return log.ToString();
            }
        }

        #endregion  Properties

        #region Fields

        private int branchId;

        private int logId;

        private StringBuilder log;

        private SynchroMode mode;

        #endregion Fields

        #region Methods

        public int Start()
        {
            logId = SynchroLogDA.Start(branchId, mode);
            return logId;
        }       

        public int Start(string description)
        {
            logId = SynchroLogDA.Start(branchId, mode, description);
            return logId;
        }

        public void AddGroup(string description)
        {
            if (logId > 0)
                SynchroLogDA.AddGroup(logId, description);
        }

        public void Add(SynchroLogStatus status, string description)
        {
            if (logId > 0)
                SynchroLogDA.Add(logId, status, description);
        }

        public void CloseGroup()
        {
            if (logId > 0)
                SynchroLogDA.CloseGroup(logId);
        }

        public void Stop()
        {
            if(logId>0)
                SynchroLogDA.Stop(logId);
        }

        #endregion Methods
    }
}
