/*
 * Runs the manager program end to end: Main without a licence, and the context that starts a timed
 * synchronisation and shows it in its event tree. The UI is driven by pumping Windows Forms
 * messages, and Stand.CloseMessageBoxes clears any boxes that appear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.Manager;
using Dalnerix.LORDAVEL.Offline.Utils;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class OfflineManagerTests
    {
        [Fact]
        public void Start_EndsWithTheRefusedLicence()
        {
            List<string> boxes = new List<string>();
            // A Forms Timer ticks on this thread only while messages are pumped, which Main's
            // modal boxes do. Each tick closes the open boxes and records what the call returns.
            Timer closer = new Timer { Interval = 200 };
            closer.Tick += delegate { boxes.AddRange(Stand.CloseMessageBoxes()); };
            closer.Start();

            int exitCode = Program.Main();

            closer.Stop();
            Assert.Equal(1, exitCode);
            // Main must end with exit code 1 after exactly one box.
            Assert.Equal(new[] { "Administrator oddziałów" }, boxes);
        }

        [Fact]
        public void MainObject_RunsTheBranchSynchronisation_AndShowsItsBeginAndEndNodes()
        {
            Login login = new Login { LoginSQLAPP = TestDb.User, HasloSQLAPP = TestDb.Password };
            // XLLogin returning 0 is taken as a successful login.
            Assert.Equal(0, login.XLLogin());
            // The extra columns and values are appended to Stand.Branch's INSERT: pck_as 1,
            // pck_askomp set to this machine's name and pck_stan 1.
            int id = Stand.Branch(BranchType.Optima, ", pck_as, pck_askomp, pck_stan", ", 1, '" + Environment.MachineName + "', 1");
            // Only this branch synchronises on this computer (the test projects run one after another).
            TestDb.Scalar("UPDATE cdn.picokonfig SET pck_as = 0 WHERE pck_picoid <> @p0", id);
            DateTime now = Program.SynchroTime(DateTime.Now.ToString("HH:mm"));

            // The window runs from one minute before the rounded current time to two minutes after
            // it, so the run starts right away.
            OfflineManagerContext context = new OfflineManagerContext(login, now.AddMinutes(-1), now.AddMinutes(2), TimeSpan.FromHours(1));
            List<string> seen = new List<string>();
            Stopwatch watch = Stopwatch.StartNew();
            // The loop stops after 60 seconds or once a seen text no longer holds the InProgress
            // description.
            while (watch.Elapsed < TimeSpan.FromSeconds(60) && !seen.Any(t => !t.Contains(SynchroStatus.InProgress.GetDescription())))
            {
                Application.DoEvents();
                // Nodes for this branch are matched by name or tag. Each is recorded as its text
                // plus its first child's text, and Except keeps repeats out.
                seen.AddRange(context.EventTreeView.Nodes.Cast<TreeNode>().Where(n => n.Name == id.ToString() || Equals(n.Tag, id))
                    .Select(n => n.Text + n.Nodes.Cast<TreeNode>().Select(c => c.Text).FirstOrDefault()).Except(seen));
                Stand.CloseMessageBoxes();
            }
            context.ExitThread();

            Assert.True(seen.Count >= 2, string.Join(" / ", seen));
            // The first node seen is the run's start, showing the branch number and InProgress.
            // The last node seen no longer shows InProgress.
            Assert.Contains(" nr " + id + " - " + SynchroStatus.InProgress.GetDescription(), seen[0]);
            Assert.DoesNotContain(SynchroStatus.InProgress.GetDescription(), seen.Last());
        }
    }
}
