/*
 * Turns synchronization log rows into SynchroLog objects, including an XML element parsed from a
 * text column, and collects them from a DataTable one per row. Each row yields ids, status and
 * mode enums, start and end times, a computer name, the parsed log and a branch type. Parsing
 * first tries the stored text as it is. If that fails, it retries after
 * SynchroLogDA.CreateParentNode rewrites the text with a named parent node, and leaves the log
 * null if both attempts fail.
 */
namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Xml;

    using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

    public class SynchroLog
    {
        #region Statement fields

        private Int32 logID;
        private Int32 picoID;
        private SynchroStatus status;
        private SynchroMode mode;
        private DateTime startTime;
        private DateTime endTime;
        private String computer;
        private XmlElement log;
        private BranchType branchType;

        #endregion

        #region Properties

        public Int32 LogID
        {
            set { logID = value; }
            get { return logID; }
        }

        public Int32 PicoID
        {
            set { picoID = value; }
            get { return picoID; }
        }

        public SynchroStatus Status
        {
            set { status = value; }
            get { return status; }
        }

        public SynchroMode Mode
        {
            set { mode = value; }
            get { return mode; }
        }

        public DateTime StartTime
        {
            set { startTime = value; }
            get { return startTime; }
        }

        public DateTime EndTime
        {
            set { endTime = value; }
            get { return endTime; }
        }

        public String Computer
        {
            set { computer = value; }
            get { return computer; }
        }

        public XmlElement Log
        {
            set { log = value; }
            get { return log; }
        }

        public BranchType BranchType
        {
            set { branchType = value; }
            get { return branchType; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Log starts null here. It also stays null in the row constructor whenever the text is
        /// DBNull or cannot be parsed, so readers of Log must allow for null.
        /// </summary>
        public SynchroLog()
        {
            logID = 0;
            picoID = 0;
            status = SynchroStatus.None;
            mode = SynchroMode.Manual;
            startTime = DateTime.MinValue;
            endTime = DateTime.MinValue;
            computer = "";
            log = null;
            branchType = BranchType.Optima;
        }

        public SynchroLog(SynchroLog synchroLog)
        {
            if (synchroLog == null)
                return;
            this.logID = synchroLog.LogID;
            this.picoID = synchroLog.PicoID;
            this.status = synchroLog.Status;
            this.mode = synchroLog.Mode;
            this.startTime = synchroLog.StartTime;
            this.endTime = synchroLog.EndTime;
            this.computer = synchroLog.Computer;
            // The XmlElement reference is shared, not cloned, so changes made through either
            // SynchroLog show in both.
            this.log = synchroLog.Log;
            this.branchType = synchroLog.BranchType;
        }

        public SynchroLog(DataRow synchroLogDataRow)
        {
            if (synchroLogDataRow == null)
                return;

            this.logID = Convert.ToInt32(synchroLogDataRow["PcN_ID"]);
            this.picoID = Convert.ToInt32(synchroLogDataRow["PcN_PcKID"]);
            // The casts accept any stored Int16, including values with no named enum member.
            // DBNull in these columns or in the date columns throws.
            this.status = (SynchroStatus)Convert.ToInt16(synchroLogDataRow["PcN_Status"]);
            this.mode = (SynchroMode)Convert.ToInt16(synchroLogDataRow["PcN_Typ"]);
            this.startTime = Convert.ToDateTime(synchroLogDataRow["PcN_DataStart"]);
            this.endTime = Convert.ToDateTime(synchroLogDataRow["PcN_DataKoniec"]);
            this.computer = Convert.ToString(synchroLogDataRow["PcN_Komputer"]);
            if (synchroLogDataRow["PcN_Log"] != DBNull.Value)
            {
                String logInner = Convert.ToString(synchroLogDataRow["PcN_Log"]);
                XmlDocument logDocument = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities referenced by
                // the stored text.
                logDocument.XmlResolver = null;
                try
                {
                    logDocument.LoadXml(logInner);

                    // DocumentElement keeps its owning XmlDocument reachable through
                    // OwnerDocument, so the local document need not be stored.
                    this.log = logDocument.DocumentElement;
                }
                catch
                {
                    // Any exception from the first LoadXml lands here. CreateParentNode then
                    // rewrites the text with the given node name before one more attempt.
                    logInner = Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess.SynchroLogDA.CreateParentNode(logInner, "Synchronizacja danych");
                    try
                    {
                        // If this second parse also fails, the exception is swallowed and log
                        // keeps its null value.
                        logDocument.LoadXml(logInner);

                        this.log = logDocument.DocumentElement;
                    }
                    catch (Exception)
                    { }
                }
            }
            // The branch type comes from a PcK_ column, so the row must carry that column
            // alongside the PcN_ ones, or the indexer throws.
            this.branchType = (BranchType)Convert.ToInt16(synchroLogDataRow["PcK_Typ"]);
        }

        #endregion
    }

    public class SynchroLogCollection : List<SynchroLog>
    {
        public SynchroLogCollection()
        {

        }

        public SynchroLogCollection(DataTable SynchroLogDataTable)
        {
            foreach (DataRow synchroLogDataRow in SynchroLogDataTable.Rows)
                this.Add(new SynchroLog(synchroLogDataRow));
        }
    }
}
