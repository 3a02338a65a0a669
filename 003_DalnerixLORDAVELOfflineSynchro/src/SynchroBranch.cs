/*
 * Synchronizes one branch, choosing the steps by its BranchType. Synchronize(Object) is the
 * thread-pool entry point. When SynchroState is None, it raises Begin, runs
 * Synchronize(SynchroMode) and raises End with the end time. On every path it then sets the
 * ManualResetEvent given through SynchroEndEvent, so that event must be assigned before the call.
 * Synchronize(SynchroMode) opens a log record, dispatches to the import and export steps for
 * Optima, XL, XLClient or Altum, and stops the record. The steps share that log, catch their own
 * exceptions and write them to it, and remove their temporary files in finally blocks.
 */
using System;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using System.Threading;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;
using Dalnerix.LORDAVEL.Offline.Utils;


namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    /// <summary>
    /// Clss represents branch to synchronize.
    /// </summary>
    public class SynchroBranch : ISynchronizable
    {
        #region Events & Handlers

        /// <summary>
        /// Event occurs when Synchro of branch is started.
        /// </summary>
        public event SynchroEventHandler Begin;

        /// <summary>
        /// Event occurs when Synchro of branch is ended.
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
            // When the run is queued by SynchroBranchCollection, the handlers run on a thread-pool
            // thread, concurrently with other branches.
            if (Begin != null)
                Begin(this, e);
        }

        /// <summary>
        /// Method invokes End event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnEnd(SynchroEventArgs e)
        {
            if (End != null)
                End(this, e);
        }

        #endregion Event Invokers

        #region Properties

        /// <summary>
        /// SynchroEndEvent Setter.
        /// </summary>
        public ManualResetEvent SynchroEndEvent
        {
            // SynchroBranchCollection.Synchronize assigns this before it queues the branch.
            // Synchronize(Object) calls Set on it without a null check.
            set { synchroEndEvent = value; }
        }

        #endregion Properties

        #region Fields

        private Branch branch;

        /// <summary>
        /// Synchronize(SynchroMode) creates a new log for each call, and the steps it calls write
        /// to it. The field is null until the first such call, and ExportAltumFile uses that to
        /// decide whether to open its own record.
        /// </summary>
        private SynchroLogBuilder log;

        private ManualResetEvent synchroEndEvent;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Base constructor.
        /// </summary>
        /// <param name="branch"></param>
        public SynchroBranch(Branch branch)
        {
            this.branch = branch;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Replaces the branch with the one BranchDA.SelectXLClientBranch returns and keeps the
        /// current LogId, so the open log record stays attached. The export check after this call
        /// reads the reloaded branch's Export flag, not the one import may have set.
        /// </summary>
        private void ReloadXLClientBranch()
        {
            int logId = this.branch.LogId;
            this.branch = BranchDA.SelectXLClientBranch();
            this.branch.LogId = logId;
        }

        /// <summary>
        /// Two SynchroBranch objects are equal when their branches have the same PicoID.
        /// OfflineSynchronizer.Remove depends on this: it builds a new SynchroBranch so that
        /// List.Remove can find the stored one.
        /// </summary>
        public override bool Equals(object o)
        {
            SynchroBranch sb = (SynchroBranch)o;
            return branch.PicoID == sb.branch.PicoID;
        }

        /// <summary>
        /// o must be a boxed SynchroMode, or the cast throws. A branch in any other SynchroState is
        /// skipped with no events and no log record, but the end event is still set.
        /// </summary>
        public void Synchronize(Object o)
        {
            if (branch.SynchroState == SynchroState.None)
            {
                // Begin and End receive the same args object. EndTime is filled in only after the
                // run.
                SynchroEventArgs e = new SynchroEventArgs(branch.PicoID, branch.BranchType, (SynchroMode)o, DateTime.Now);
                OnBegin(e);

                try
                {
                    Synchronize((SynchroMode)o);
                }
                catch (Exception ex)
                {
                    // A failure the steps do not catch themselves, e.g. the log could not be
                    // started or saved, is shown as theirs are, and the run still ends.
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Administrator oddziałów", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }

                e.EndTime = DateTime.Now;
                OnEnd(e);
            }

            // The end event is set on every path, including skipped and failed branches.
            // Otherwise WaitAll in SynchroBranchCollection would never return.
            synchroEndEvent.Set();
        }

        public void Synchronize(SynchroMode mode)
        {
            log = new SynchroLogBuilder(branch.PicoID, mode);
            // The new record id goes onto the branch as well, because the import steps and
            // SaveSynchroLog read and update branch.LogId.
            branch.LogId = log.Start();

            switch (branch.BranchType)
            {
                case BranchType.Optima:
                    SynchronizeOptimaBranch(mode);
                    break;
                case BranchType.XL:
                    // Import runs before export. An auto import sets branch.Export to true, so the
                    // export check that follows sends data in the same pass.
                    if (branch.Import)
                        ImportXLBranchFileSrv(mode);
                    if (branch.Export)
                        ExportXLBranchFileSrv(mode);
                    break;
                case BranchType.XLClient:
                    if (branch.Import)
                        ImportXLBranchFileCli(mode);
                    ReloadXLClientBranch();
                    if (branch.Export)
                        ExportXLBranchFileCli(mode);
                    break;
                case BranchType.Altum:
                    if (branch.Export)
                        ExportAltumFile(mode);
                    break;
                default: break;
            }
            log.Stop();
        }

        /// <summary>
        /// Method exports XLOffline SRV branch file.
        /// </summary>
        /// <param name="mode"></param>
        private void ExportXLBranchFileSrv(SynchroMode mode)
        {
            XLBranch xlBranch = (XLBranch)branch;
            // The names come from DefaultInputFileName. A base name X gives X.xlo, the compressed
            // file, and X.xml_temp, the uncompressed source.
            string xloFile = xlBranch.DefaultInputFileName + ".xlo";
            string xmlFile = xlBranch.DefaultInputFileName + ".xml_temp";

            try
            {
                SynchroFile.GenerateXmlSynchroFile(branch, xmlFile);
                Common.CompressFile(xmlFile, xloFile);

                // Only Auto mode stores the compressed bytes through AddSynchroData. In Manual
                // mode the .xlo file stays on disk for the user.
                byte[] synchroData = File.ReadAllBytes(xloFile);
                
                if (mode == SynchroMode.Auto)
                    SynchroFileDA.AddSynchroData(branch.PicoID, SynchroFileDirection.BranchInput, synchroData);
            }
            catch (Exception ex)
            {
                log.Add(SynchroLogStatus.Error, ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Administrator oddziałów", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                // The uncompressed XML is archived and deleted whenever it exists, even if
                // compression or the upload failed.
                if (File.Exists(xmlFile))
                {
                    SynchroFile.ArchiveFile(xmlFile, xlBranch.ArchivePath);
                    File.Delete(xmlFile);
                }
            }
        }
        
        /// <summary>
        /// Method imports XLOffline SRV branch file.
        /// </summary>
        /// <param name="mode"></param>
        private void ImportXLBranchFileSrv(SynchroMode mode)
        {
            // These start as empty strings so the finally block can test them even when a failure
            // happens before they are assigned. File.Exists returns false for an empty path.
            string xmlFile = String.Empty;
            string tmpFile = String.Empty;
            string tmpFile2 = String.Empty;

            try
            {
                xmlFile = SynchroFile.GetXLBranchXmlSynchroFileSrv(branch, mode);
                // An empty path means no file was found. This is logged as Error in Manual mode
                // and as Info in Auto mode, and then nothing is imported.
                if (xmlFile == String.Empty)
                {
                    if (mode == SynchroMode.Manual)
                        log.Add(SynchroLogStatus.Error, "Import danych z odziału o ID=" + branch.PicoID + ": Nie znaleziono pliku od oddziału ");
                    else if (mode == SynchroMode.Auto)
                        log.Add(SynchroLogStatus.Info, "Import danych z odziału o ID=" + branch.PicoID + ": Nie znaleziono nowego pliku od oddziału ");
                    return;
                }

                XLBranch xlBranch = (XLBranch)branch;
                
                tmpFile = xlBranch.DefaultOutputFileName + ".xml_temp1";
                tmpFile2 = xlBranch.DefaultOutputFileName + ".xml_temp2";

                // The file is split in two, and only the first part, tmpFile, is read and imported
                // here.
                SynchroFile.SplitXmlSynchroFile(xmlFile, tmpFile, tmpFile2);

                String xmlData = File.ReadAllText(tmpFile, Encoding.UTF8);
                // ClarionImportSrv runs only when SQLImportXmlSrv returns 0.
                if (SynchroFileDA.SQLImportXmlSrv(xlBranch.PicoID, xmlData) == 0)
                    Common.ClarionImportSrv(xlBranch.PicoID);

                if (mode == SynchroMode.Auto)
                    branch.Export = true;
                return;
            }
            catch(Exception ex)
            {
                log.Add(SynchroLogStatus.Error, ex.Message);
                return;
            }
            finally
            {
                // The record id is copied back to the branch on every exit, including the
                // not-found and error returns. Then the received and split files are removed.
                branch.LogId = log.LogId;
                if (File.Exists(xmlFile))
                    File.Delete(xmlFile);
                if (File.Exists(tmpFile))
                    File.Delete(tmpFile);
                if (File.Exists(tmpFile2))
                    File.Delete(tmpFile2);
            }
        }

        /// <summary>
        /// Method exports XLOffline CLI branch file.
        /// </summary>
        /// <param name="mode"></param>
        private void ExportXLBranchFileCli(SynchroMode mode)
        {
            XLClientBranch xlBranch = (XLClientBranch)branch;
            // Client export writes under DefaultOutputFileName, while server export uses
            // DefaultInputFileName.
            string xloFile = xlBranch.DefaultOutputFileName + ".xlo";
            string xmlFile = xlBranch.DefaultOutputFileName + ".xml_temp";
            
            try
            {
                SynchroFile.GenerateXmlSynchroFile(branch, xmlFile);
                Common.CompressFile(xmlFile, xloFile);

                // In Auto mode, FenlaVexClient sends the .xlo file to the branch's
                // AutoSynchroServer. In Manual mode nothing is sent.
                if (mode == SynchroMode.Auto)
                {
                    byte[] synchroData = File.ReadAllBytes(xloFile);
                    FenlaVexClient.FenlaVexClient client = new FenlaVexClient.FenlaVexClient();
                    client.SendData(xlBranch.PicoID, xloFile, xlBranch.AutoSynchroServer);
                }
            }
            catch (Exception ex)
            {
                log.Add(SynchroLogStatus.Error, ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Administrator oddziałów", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                if (File.Exists(xmlFile))
                {
                    SynchroFile.ArchiveFile(xmlFile, xlBranch.ArchivePath);
                    File.Delete(xmlFile);
                }
            }
        }
        
        /// <summary>
        /// Method imports XLOffline CLI branch file.
        /// </summary>
        /// <param name="mode"></param>
        private void ImportXLBranchFileCli(SynchroMode mode)
        {    
            String xmlFile = String.Empty;
            String tmpFile = String.Empty;
            String tmpFile2 = String.Empty;

            try
            {
                xmlFile = SynchroFile.GetXLBranchXmlSynchroFileCli(branch, mode);
                // Unlike the server import, a missing file is logged as Error in both modes.
                if (xmlFile == String.Empty)
                {
                    log.Add(SynchroLogStatus.Error, "Import danych do odziału o ID=" + branch.PicoID + " -  Nie znaleziono pliku dla oddziału");
                    return;
                }

                XLClientBranch xlBranch = (XLClientBranch)branch;
                tmpFile = xlBranch.DefaultInputFileName + ".xml_temp1";
                tmpFile2 = xlBranch.DefaultInputFileName + ".xml_temp2";

                SynchroFile.SplitXmlSynchroFile(xmlFile, tmpFile, tmpFile2);

                String xmlData = File.ReadAllText(tmpFile, Encoding.UTF8);
                // xmlData is passed by ref, so SQLImportXmlCli may change it. ClarionImportCli
                // runs, and tmpFile2 + "_log_tmp" is removed, only when the call returns 0.
                if (SynchroFileDA.SQLImportXmlCli(ref xmlData) == 0)
                {
                    Common.ClarionImportCli(branch.PicoID);                    
                    if (File.Exists(tmpFile2 + "_log_tmp"))
                        File.Delete(tmpFile2 + "_log_tmp");
                }
                if (mode == SynchroMode.Auto)
                    branch.Export = true;
                return;
            }
            catch (Exception ex)
            {
                log.Add(SynchroLogStatus.Error, ex.Message);
                return;
            }
            finally
            {
                // This runs on every exit. It saves the log text under branch.LogId, and the
                // returned id replaces both log.LogId and branch.LogId, so later Add and Stop
                // calls go to that record.
                log.LogId = SynchroLogDA.SaveSynchroLog(branch.PicoID, (short)1, (int)mode, log.Log, branch.LogId);
                branch.LogId = log.LogId;
                
                if (File.Exists(xmlFile))
                    File.Delete(xmlFile);
                if (File.Exists(tmpFile))
                    File.Delete(tmpFile);
                if (File.Exists(tmpFile2))
                    File.Delete(tmpFile2);
            }
        }

        /// <summary>
        /// An Optima branch is synchronized by a single Common.SynchroOptimaBranch call. The text
        /// from ClarionLogEvents is then saved as a log record, and the returned id goes onto the
        /// branch.
        /// </summary>
        private void SynchronizeOptimaBranch(SynchroMode mode)
        {
            OptimaBranch optimaBranch = (OptimaBranch)branch;
            string testFile = "test.xlo";
            try
            {
                Common.SynchroOptimaBranch(optimaBranch.PicoID, -1, testFile);
                string logResult = Common.ClarionLogEvents();
                branch.LogId = SynchroLogDA.SaveSynchroLog(branch.PicoID, (short)1, (int)mode, logResult, branch.LogId);
            }
            catch (Exception ex)
            {
                log.Add(SynchroLogStatus.Error, ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Administrator oddziałów", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Synchronize(SynchroMode) does not dispatch to this method. It builds a
        /// SynchroEShopBranch that uses DB.ConnectionString and returns ExportXml's result.
        /// </summary>
        internal int ExportEShopFile(SynchroMode mode, int exportOptionMask)
        {
            EShopBranch eShopBranch = (EShopBranch)branch;
            SynchroEShopBranch sBranch = new SynchroEShopBranch(eShopBranch, mode);
            sBranch.ConnectionString = DB.ConnectionString;

            return sBranch.ExportXml(exportOptionMask, eShopBranch.ISklepId, eShopBranch.Hash);
        }

        internal int ExportIMall24File(SynchroMode synchroMode, int exportOptionMask)
        {
            // This passes the current log, which is still null if Synchronize(SynchroMode) has not
            // run on this object.
            SynchroIMall24Branch iBranch = new SynchroIMall24Branch((IMall24Branch)branch, synchroMode, this.log, DB.ConnectionString);
            return iBranch.ExportXML(exportOptionMask);
        }

        internal int ExportAltumFile(SynchroMode mode, int exportOptionMask)
        {
            // retVal is never changed, so the method returns 0 even when the export failed and was
            // logged.
            int retVal = 0;
            AltumBranch altumBranch = (AltumBranch)branch;
            // The mask is stored on the branch, and the one-argument overload reads it back from
            // there.
            altumBranch.ExportOptionMask = exportOptionMask;

            // Called from Synchronize, it writes to the log record started there, which Synchronize
            // stops; called alone, it opens its own record and stops it below.
            bool ownLog = this.log == null;
            if (ownLog)
            {
                this.log = new SynchroLogBuilder(altumBranch.PicoID, mode);
                this.branch.LogId = this.log.Start();
            }

            string xloFile = altumBranch.DefaultInputFileName + ".xlo";

            try
            {
                // The .xlo file is generated directly and archived before the upload, so the
                // archive copy exists even if the upload throws.
                SynchroFile.GenerateXloSynchroFile(altumBranch, xloFile);

                //skopiuj plik xlo do archiwum
                SynchroFile.ArchiveFile(xloFile, altumBranch.ArchivePath);

                if (mode == SynchroMode.Auto)
                {
                    byte[] synchroData = File.ReadAllBytes(xloFile);
                    SynchroFileDA.AddSynchroData(altumBranch.PicoID, SynchroFileDirection.BranchInput, synchroData);
                }
            }
            catch (Exception ex)
            {
                this.log.Add(SynchroLogStatus.Error, ex.Message);
            }
            // Only a record this call opened is stopped here. A record opened by Synchronize is
            // stopped there.
            if (ownLog)
                this.log.Stop();
            return retVal;
        }

        internal int ExportAltumFile(SynchroMode mode)
        {
            AltumBranch altumBranch = (AltumBranch)branch;
            // This reuses the mask already stored on the branch, so it exports with the options
            // set by the last call that passed one.
            int retVal = ExportAltumFile(mode, altumBranch.ExportOptionMask);

            return retVal;
        }        

        #endregion Methods
    }
}
