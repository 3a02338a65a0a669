/*
 * Exercises the event tree against a live test database and in memory: begin nodes are keyed by
 * run id, and an end node for the same id reads that run's log, written through cdn.log_start,
 * log_dopisz and log_stop, to build its subtree. TransformNode is tested on its own with a
 * hand-written ACTION document, and a separate test checks per-container validator registration.
 * Each database test calls TestDb.Use first and uses run ids derived from Pico.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.Utils;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class EventTreeViewTests
    {
        /// <summary>
        /// Random base between 900000 and 989999, so each run is likely to use run ids not already
        /// in the test database; the tests add small offsets (+1, +2) to keep their rows apart.
        /// </summary>
        static readonly int Pico = 900000 + new Random().Next(90000);

        /// <summary>
        /// Builds a node for the given run id with a fixed branch, mode and times; only the id
        /// differs between the nodes these tests create.
        /// </summary>
        static EventNode Node(int pico)
        {
            return new EventNode(pico, BranchType.XL, SynchroMode.Auto, DateTime.Now, DateTime.Now);
        }

        [Fact]
        public void EndNode_TakesThePlaceOfTheBeginNodeOfTheSameBranch()
        {
            TestDb.Use();
            var tree = new EventTreeView();
            tree.AddEventBeginNode(Node(Pico));
            tree.AddEventBeginNode(Node(Pico + 1));
            // The log is started, written and stopped before the end node is added, because the
            // end node reads the finished run back from the database.
            int log = Convert.ToInt32(TestDb.Scalar("SELECT cdn.log_start(@p0, 0, 'Synchronizacja oddziału')", Pico));
            TestDb.Scalar("SELECT cdn.log_dopisz(@p0, 'Wysłano dane', 1)", log);
            TestDb.Scalar("SELECT cdn.log_stop(@p0)", log);

            tree.AddEventEndNode(Node(Pico));

            Assert.Equal(2, tree.Nodes.Count);
            // The branch that is still running keeps its run id as Tag and image 5.
            Assert.Equal(Pico + 1, tree.Nodes[0].Tag);
            Assert.Equal(5, tree.Nodes[0].ImageIndex);
            TreeNode done = tree.Nodes[1];
            // A finished node carries -1 as its Tag instead of its run id.
            Assert.Equal(-1, done.Tag);
            Assert.Equal("Synchronizacja oddziału", done.Text);
            Assert.Equal((int)SynchroStatus.Warning + 1, done.ImageIndex);
            // Child 0 holds the times line, so the logged entry is child 1.
            Assert.Equal("Wysłano dane", done.Nodes[1].Text);
        }

        [Fact]
        public void EndNode_WithoutLogXml_ShowsTheRunStatusAndTimes()
        {
            TestDb.Use();
            var tree = new EventTreeView();
            int log = Convert.ToInt32(TestDb.Scalar("SELECT cdn.log_start(@p0, 0, '')", Pico + 2));
            TestDb.Scalar("SELECT cdn.log_stop(@p0)", log);

            tree.AddEventEndNode(Node(Pico + 2));

            TreeNode done = tree.Nodes[0];
            // With an empty description the text still ends in " nr <id> - <status description>",
            // for example " nr 900002 - " followed by Success's description when Pico is 900000.
            Assert.EndsWith(" nr " + (Pico + 2) + " - " + SynchroStatus.Success.GetDescription(), done.Text);
            Assert.Equal((int)SynchroStatus.Success + 1, done.ImageIndex);
            Assert.Matches("^Czas rozpoczęcia: .+; Czas zakończenia: .+$", done.Nodes[0].Text);
        }

        [Fact]
        public void TransformNode_TurnsANestedLogIntoNodes()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<ACTION Description='Run' Status='2' StartedAt='s1' FinishedAt='f1'>" +
                        "<ACTION Description='Grupa' Status='1' StartedAt='s2'><ACTION Description='Wpis' Status='0' Date='d3'/></ACTION>tekst</ACTION>");

            TreeNode run = EventTreeView.TransformNode(doc.DocumentElement);

            Assert.Equal("Run", run.Text);
            // Image index is Status + 1: Status 2 gives 3 here, and Status 1 gives 2 below.
            Assert.Equal(3, run.ImageIndex);
            Assert.Equal("Czas rozpoczęcia: s1; Czas zakończenia: f1", run.Nodes[0].Text);
            TreeNode group = run.Nodes[1];
            Assert.Equal("Grupa", group.Text);
            Assert.Equal(2, group.ImageIndex);
            // This ACTION has no FinishedAt attribute, so its times line shows only the start.
            Assert.Equal("Czas rozpoczęcia: s2", group.Nodes[0].Text);
            Assert.Equal("Wpis", group.Nodes[1].Text);
            // An entry with a Date attribute gets a single occurrence-time child instead of start
            // and end times.
            Assert.Equal("Czas wystąpienia: d3", group.Nodes[1].Nodes[0].Text);
            // The text node that follows the nested ACTION becomes a child of its own, placed
            // after the element children.
            Assert.Equal("tekst", run.Nodes[2].Text);
        }

        [Fact]
        public void ValidatorManager_RegistersPerContainer_AndForgetsAnEmptiedOne()
        {
            var form = new Form();
            RequiredFieldValidator a = new RequiredFieldValidator(), b = new RequiredFieldValidator();
            ValidatorManager.Register(a, form);
            ValidatorManager.Register(b, form);
            // Validators come back in the order they were registered for that container.
            Assert.Equal(new[] { a, b }, ValidatorManager.GetValidators(form));

            ValidatorManager.UnRegister(a, form);
            Assert.Equal(new[] { b }, ValidatorManager.GetValidators(form));
            ValidatorManager.UnRegister(b, form);
            // Removing the last validator drops the container's entry, so both the lookup and a
            // further UnRegister throw KeyNotFoundException instead of returning an empty result.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => ValidatorManager.GetValidators(form));
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => ValidatorManager.UnRegister(a, form));
        }
    }
}
