/*
 * Tests OfflineSynchronizer, its timer and SynchroBranch end to end against the test database.
 * Each test makes a branch row with Stand.Branch, runs it, and then checks the begin and end
 * events, the run log tables and the captions of any message boxes the run opened. RunOnce is the
 * shared driver. It starts a synchronizer, polls for the end event while closing open forms so a
 * run blocked on a message box can go on, and then stops it. Tests call TestDb.Use first so the
 * data layer points at the test database. One test swaps DB.ConnectionString and restores it in a
 * finally block, which relies on the assembly-wide ban on parallel tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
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
        /// <summary>
        /// The window runs from 00:00:00 to 23:59:59 on a fixed date. The outside-window test
        /// builds its own bounds on that same date, so these tests treat only the time of day as
        /// significant.
        /// </summary>
        static readonly DateTime DayFrom = new DateTime(2000, 1, 1, 0, 0, 0), DayTo = new DateTime(2000, 1, 1, 23, 59, 59);
        /// <summary>
        /// Extra picokonfig columns appended after Stand.Branch's fixed ones. The text is
        /// concatenated into the INSERT, so it starts with a comma and must list as many columns as
        /// AutoHere gives values (four).
        /// </summary>
        const string Auto = ", pck_as, pck_askomp, pck_asserwer, pck_stan";
        /// <summary>
        /// Values in the same order as Auto. This is a property, so the machine name and server
        /// address are read each time it is used.
        /// </summary>
        static string AutoHere { get { return ", 1, '" + Environment.MachineName + "', '" + Stand.Server + "', 1"; } }

        /// <summary>Starts a synchronizer over the branch, waits for its run (closing message boxes
        /// meanwhile) and stops it; the captions of the boxes come back, the events in begun/ended.</summary>
        static List<string> RunOnce(Branch branch, List<SynchroEventArgs> begun, List<SynchroEventArgs> ended)
        {
            // A single-branch collection with a 1-second interval.
            OfflineSynchronizer synchronizer = new OfflineSynchronizer(new BranchCollection { branch }, DayFrom, DayTo, TimeSpan.FromSeconds(1));
            ManualResetEvent end = new ManualResetEvent(false);
            synchronizer.BranchSynchroBegin += (s, e) => begun.Add(e);
            // Stop during the run: the timer must not arm itself again.
            synchronizer.BranchSynchroEnd += (s, e) => { ended.Add(e); synchronizer.Stop(); end.Set(); };
            List<string> boxes = new List<string>();
            synchronizer.Start();
            // Up to 600 waits of 100 ms, about a minute. Each wait that times out closes the open
            // forms. If the end event never comes, the loop just ends and the caller's assertions
            // fail.
            for (int i = 0; i < 600 && !end.WaitOne(100); i++)
                boxes.AddRange(Stand.CloseMessageBoxes());
            // Gives the run time to finish whatever follows the end event before the caller
            // asserts. Boxes opened during this sleep are not closed or reported.
            Thread.Sleep(2500);
            return boxes;
        }

        [Fact]
        public void Start_RunsTheOptimaBranchInsideItsWindow_SavesItsEvents_AndStopEndsIt()
        {
            TestDb.Use();
            int id = Stand.Branch(BranchType.Optima, Auto, AutoHere);
            List<SynchroEventArgs> begun = new List<SynchroEventArgs>(), ended = new List<SynchroEventArgs>();

            // The returned box captions are not checked here.
            RunOnce(BranchDA.SelectOptimaBranch(id), begun, ended);

            // Exactly one begin and one end event: the Stop in RunOnce's end handler keeps the
            // timer from starting a second run.
            Assert.Single(begun);
            Assert.Single(ended);
            Assert.Equal(id, ended[0].PicoID);
            Assert.Equal(SynchroMode.Auto, ended[0].SynchroMode);
            // Stand.Log joins every log entry description and run log of the branch with '|', so
            // this only needs the run's title somewhere in it.
            Assert.Contains("Synchronizacja z Optimą oddziału nr " + id, Stand.Log(id));
        }

        [Fact]
        public void Start_OutsideTheWindow_DoesNotRun()
        {
            TestDb.Use();
            // Now plus three hours, placed on the window's date. At 10:15 this gives a 13:15–13:16
            // window. At 22:30 TimeOfDay wraps to 01:30, giving 01:30–01:31. Either way the
            // current time is outside the window.
            DateTime later = new DateTime(2000, 1, 1) + (DateTime.Now.AddHours(3).TimeOfDay);
            OfflineSynchronizer synchronizer = new OfflineSynchronizer(new BranchCollection { BranchDA.SelectOptimaBranch(Stand.Branch(BranchType.Optima, Auto, AutoHere)) },
                later, later.AddMinutes(1), TimeSpan.FromSeconds(1));
            int runs = 0;
            synchronizer.BranchSynchroBegin += (s, e) => runs++;

            synchronizer.Start();
            // Two seconds cover two 1-second intervals, so a run inside the window would have
            // begun.
            Thread.Sleep(2000);
            synchronizer.Stop();

            Assert.Equal(0, runs);
        }

        [Fact]
        public void Timer_WhenTheRunThrows_ArmsTheNextRun()
        {
            // The timer is reached by reflection through its full name in the synchronizer's
            // assembly. If that name changes, GetType returns null and the test fails at
            // CreateInstance.
            Type timerType = typeof(OfflineSynchronizer).Assembly.GetType("Dalnerix.LORDAVEL.Offline.Synchro.OfflineTimer");
            int runs = 0;
            // Counted with Interlocked because the timer may call the delegate from other threads.
            // Every call throws.
            SynchroDelegate failing = mode => { Interlocked.Increment(ref runs); throw new InvalidOperationException("run"); };
            // CreateInstance picks the constructor taking (DateTime, DateTime, TimeSpan,
            // SynchroDelegate).
            object timer = Activator.CreateInstance(timerType, DayFrom, DayTo, TimeSpan.FromSeconds(1), failing);

            // Type.EmptyTypes selects the parameterless Start overload.
            timerType.GetMethod("Start", Type.EmptyTypes).Invoke(timer, null);
            Thread.Sleep(4000);
            timerType.GetMethod("Stop", Type.EmptyTypes).Invoke(timer, null);

            // Four seconds at a 1-second interval. Two or more runs show that a throwing run did
            // not stop the timer from arming again. The bound is kept low to allow for timing
            // slack.
            Assert.True(runs >= 2, "runs " + runs);
        }

        [Fact]
        public void Synchronize_WhenTheLogCannotBeSaved_ShowsTheErrorAndEndsTheRun()
        {
            TestDb.Use();
            int id = Stand.Branch(BranchType.XLClient, Auto, AutoHere);
            // Find returns null if the new branch is not among the synchronizable client branches.
            SynchroBranch branch = new SynchroBranch(BranchDA.SelectSynchronizableXLClientBranches().Find(b => b.PicoID == id));
            ManualResetEvent end = new ManualResetEvent(false);
            int ended = 0;
            branch.SynchroEndEvent = end;
            branch.End += (s, e) => ended++;
            List<string> boxes = new List<string>();
            // The database does not answer during the run.
            DB.ConnectionString = DB.ConnectionString.Replace("Database=" + TestDb.Name, "Database=" + TestDb.Name + "_brak");
            // The finally block calls TestDb.Use even when an assertion fails, so later tests get
            // a working connection back.
            try
            {
                // Runs on a pool thread so this thread can close the error box the run shows.
                Task run = Task.Run(() => branch.Synchronize((object)SynchroMode.Manual));
                // Up to 300 polls of 100 ms, about 30 seconds.
                for (int i = 0; i < 300 && !run.IsCompleted; i++, Thread.Sleep(100))
                    boxes.AddRange(Stand.CloseMessageBoxes());
                // RanToCompletion means Synchronize handled the database error itself instead of
                // letting it out of the task.
                Assert.Equal(TaskStatus.RanToCompletion, run.Status);
            }
            finally { TestDb.Use(); }

            // WaitOne(0) checks the event without waiting.
            Assert.True(end.WaitOne(0));
            Assert.Equal(1, ended);
            Assert.Contains("Administrator oddziałów", boxes);
        }

        [Fact]
        public void Start_XLClientBranch_ReceivesItsPackageFromTheCentreAndImportsIt()
        {
            TestDb.Use();
            int id = Stand.Branch(BranchType.XLClient, Auto, AutoHere);
            // The package is written into the branch's exchange folder (pck_picosmtp). The packed
            // copy is named centrala.xml.xlo.
            string xml = Path.Combine(Stand.Folder(id), "centrala.xml"), xlo = xml + ".xlo";
            // One contractor element carrying the branch id, so the import can be found, and an
            // empty TRNI container that must not reach the import table.
            File.WriteAllText(xml, "<ROOT><INFOBLOK Paczka=\"" + id + "\"/><KNT Akronim=\"C" + id + "\"/><TRNI/></ROOT>");
            Common.CompressFile(xml, xlo);
            Directory.CreateDirectory(Path.Combine(Stand.Services, "central"));
            // Copied under the services' data folder as central/<branch id>.bin, overwriting any
            // earlier copy.
            File.Copy(xlo, Path.Combine(Stand.Services, "central", id + ".bin"), true);
            List<SynchroEventArgs> begun = new List<SynchroEventArgs>(), ended = new List<SynchroEventArgs>();

            List<string> boxes = RunOnce(BranchDA.SelectSynchronizableXLClientBranches().Find(b => b.PicoID == id), begun, ended);

            Assert.Single(ended);
            Assert.Equal(BranchType.XLClient, ended[0].BranchType);
            // count(*) comes back as a 64-bit value, hence 1L. The single matching row contains
            // the contractor but no TRNI, so only the first part of the split package was
            // imported.
            Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM cdn.picoimportxmlcli WHERE pcc_xml::text LIKE @p0 AND pcc_xml::text NOT LIKE '%TRNI%'", "%C" + id + "%"));
            // The ERP's import engine ran for the branch; the one error the run logged is the export's
            // after it (it needs SQL Server), also shown in a box.
            Assert.Contains("Import danych oddziału nr " + id + " (oddział)", File.ReadAllText(Environment.GetEnvironmentVariable("ERP_EVENTS_FILE")));
            // The first two characters of every entry with status 2 or more, joined by '|'. The
            // result is "1." only when there is exactly one such entry; two would give something
            // like "1.|..".
            Assert.Equal("1.", TestDb.Scalar("SELECT string_agg(left(w.pcw_opis, 2), '|') FROM cdn.picologwpisy w JOIN cdn.piconaglowki n ON n.pcn_id = w.pcw_pcnid WHERE n.pcn_pckid = @p0 AND w.pcw_status >= 2", id));
            Assert.Contains("Administrator oddziałów", boxes);
        }
    }
}
