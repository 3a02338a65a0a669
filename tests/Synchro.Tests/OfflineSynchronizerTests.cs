using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using Dalnerix.LORDAVEL.Offline.Synchro;
using Dalnerix.LORDAVEL.Offline.Utils;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class OfflineSynchronizerTests
    {
        static readonly DateTime DayFrom = new DateTime(2000, 1, 1, 0, 0, 0), DayTo = new DateTime(2000, 1, 1, 23, 59, 59);
        const string Auto = ", pck_as, pck_askomp, pck_asserwer, pck_stan";
        static string AutoHere { get { return ", 1, '" + Environment.MachineName + "', '" + Stand.Server + "', 1"; } }

        /// <summary>Starts a synchronizer over the branch, waits for its run (closing message boxes
        /// meanwhile) and stops it; the captions of the boxes come back, the events in begun/ended.</summary>
        static List<string> RunOnce(Branch branch, List<SynchroEventArgs> begun, List<SynchroEventArgs> ended)
        {
            OfflineSynchronizer synchronizer = new OfflineSynchronizer(new BranchCollection { branch }, DayFrom, DayTo, TimeSpan.FromSeconds(1));
            ManualResetEvent end = new ManualResetEvent(false);
            synchronizer.BranchSynchroBegin += (s, e) => begun.Add(e);
            // Stop during the run: the timer must not arm itself again.
            synchronizer.BranchSynchroEnd += (s, e) => { ended.Add(e); synchronizer.Stop(); end.Set(); };
            List<string> boxes = new List<string>();
            synchronizer.Start();
            for (int i = 0; i < 600 && !end.WaitOne(100); i++)
                boxes.AddRange(Stand.CloseMessageBoxes());
            Thread.Sleep(2500);
            return boxes;
        }

        [Fact]
        public void Start_RunsTheOptimaBranchInsideItsWindow_SavesItsEvents_AndStopEndsIt()
        {
            TestDb.Use();
            int id = Stand.Branch(BranchType.Optima, Auto, AutoHere);
            List<SynchroEventArgs> begun = new List<SynchroEventArgs>(), ended = new List<SynchroEventArgs>();

            RunOnce(BranchDA.SelectOptimaBranch(id), begun, ended);

            Assert.Single(begun);
            Assert.Single(ended);
            Assert.Equal(id, ended[0].PicoID);
            Assert.Equal(SynchroMode.Auto, ended[0].SynchroMode);
            Assert.Contains("Synchronizacja z Optimą oddziału nr " + id, Stand.Log(id));
        }

        [Fact]
        public void Start_OutsideTheWindow_DoesNotRun()
        {
            TestDb.Use();
            DateTime later = new DateTime(2000, 1, 1) + (DateTime.Now.AddHours(3).TimeOfDay);
            OfflineSynchronizer synchronizer = new OfflineSynchronizer(new BranchCollection { BranchDA.SelectOptimaBranch(Stand.Branch(BranchType.Optima, Auto, AutoHere)) },
                later, later.AddMinutes(1), TimeSpan.FromSeconds(1));
            int runs = 0;
            synchronizer.BranchSynchroBegin += (s, e) => runs++;

            synchronizer.Start();
            Thread.Sleep(2000);
            synchronizer.Stop();

            Assert.Equal(0, runs);
        }

        [Fact]
        public void Start_XLClientBranch_ReceivesItsPackageFromTheCentreAndImportsIt()
        {
            TestDb.Use();
            int id = Stand.Branch(BranchType.XLClient, Auto, AutoHere);
            string xml = Path.Combine(Stand.Folder(id), "centrala.xml"), xlo = xml + ".xlo";
            File.WriteAllText(xml, "<ROOT><INFOBLOK Paczka=\"" + id + "\"/><KNT Akronim=\"C" + id + "\"/><TRNI/></ROOT>");
            Common.CompressFile(xml, xlo);
            Directory.CreateDirectory(Path.Combine(Stand.Services, "central"));
            File.Copy(xlo, Path.Combine(Stand.Services, "central", id + ".bin"), true);
            List<SynchroEventArgs> begun = new List<SynchroEventArgs>(), ended = new List<SynchroEventArgs>();

            List<string> boxes = RunOnce(BranchDA.SelectSynchronizableXLClientBranches().Find(b => b.PicoID == id), begun, ended);

            Assert.Single(ended);
            Assert.Equal(BranchType.XLClient, ended[0].BranchType);
            Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM cdn.picoimportxmlcli WHERE pcc_xml::text LIKE @p0 AND pcc_xml::text NOT LIKE '%TRNI%'", "%C" + id + "%"));
            // The ERP's import engine ran for the branch and the run logged no error.
            Assert.Contains("Import danych oddziału nr " + id + " (oddział)", File.ReadAllText(Environment.GetEnvironmentVariable("ERP_EVENTS_FILE")));
            Assert.Equal(0L, TestDb.Scalar("SELECT count(*) FROM cdn.picologwpisy w JOIN cdn.piconaglowki n ON n.pcn_id = w.pcw_pcnid WHERE n.pcn_pckid = @p0 AND w.pcw_status >= 2", id));
            Assert.Contains("Administrator oddziałów", boxes); // the export after it needs SQL Server
        }
    }
}
