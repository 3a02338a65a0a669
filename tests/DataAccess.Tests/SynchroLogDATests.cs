/*
 * Drives SynchroLogDA through a synchronisation log's life: it starts a log, writes nested groups
 * and entries, stops it and reads it back as XML. It also saves and overwrites whole logs, stores
 * XML received from a branch, and calls the log methods with an id that has no row. The first
 * three tests create a centre and branch through Ref and delete the branch at the end.
 */
using System;
using System.Linq;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;
using Dalnerix.LORDAVEL.Offline.Tests;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Tests
{
    public class SynchroLogDATests
    {
        public SynchroLogDATests() { TestDb.Use(); }

        [Fact]
        public void LogIsStartedWrittenInLevelsAndReadBack()
        {
            int branch = Ref.Branch((short)BranchType.XL, Ref.Centre("LOG-C", 3));
            // The log stays InProgress until Stop.
            int id = SynchroLogDA.Start(branch, SynchroMode.Manual, "Synchronizacja ręczna");
            Assert.True(id > 0);
            Assert.Equal(SynchroStatus.InProgress, SynchroLogDA.SelectSynchroLog(id).Status);
            // AddGroup opens a nested ACTION and Add writes into the innermost open one. After the
            // two CloseGroup calls, "Koniec" lands at the top level as the log's last child.
            SynchroLogDA.AddGroup(id, "Eksport");
            SynchroLogDA.Add(id, SynchroLogStatus.Info, "Kontrahenci");
            SynchroLogDA.AddGroup(id, "Cenniki");
            // The text holds "<" and "&", and it must read back unchanged from the Description
            // attribute.
            SynchroLogDA.Add(id, SynchroLogStatus.Warning, "Brak ceny <A&B>");
            SynchroLogDA.CloseGroup(id);
            SynchroLogDA.CloseGroup(id);
            SynchroLogDA.Add(id, SynchroLogStatus.Info, "Koniec");
            SynchroLogDA.Stop(id);

            var log = SynchroLogDA.SelectSynchroLog(id);
            Assert.Equal(branch, log.PicoID);
            // The single warning entry makes the whole run end as Warning. Status "1" also shows
            // on the entry and on its outer "Eksport" group.
            Assert.Equal(SynchroStatus.Warning, log.Status);
            Assert.Equal(SynchroMode.Manual, log.Mode);
            Assert.Equal(BranchType.XL, log.BranchType);
            Assert.True(log.EndTime >= log.StartTime);
            Assert.Equal("Synchronizacja ręczna", log.Log.GetAttribute("Description"));
            var warning = log.Log.SelectSingleNode("ACTION[@Description='Eksport']/ACTION[@Description='Cenniki']/ACTION");
            Assert.Equal("Brak ceny <A&B>", warning.Attributes["Description"].Value);
            Assert.Equal("1", warning.Attributes["Status"].Value);
            Assert.Equal("1", log.Log.SelectSingleNode("ACTION[@Description='Eksport']").Attributes["Status"].Value);
            Assert.Equal("Koniec", log.Log.LastChild.Attributes["Description"].Value);
            Assert.Equal(id, SynchroLogDA.SelectLastSynchroLog(branch).LogID);
            BranchDA.DeleteBranch(branch);
        }

        [Fact]
        public void WholeLogIsSavedAndReadBack()
        {
            int branch = Ref.Branch((short)BranchType.Optima, Ref.Centre("LOGZ-C", 1));
            // The root carries Status 2 and 20 children, which makes the text longer than 511
            // characters.
            string xml = "<ACTION Status=\"2\" Description=\"Import\">" + string.Concat(Enumerable.Range(1, 20).Select(i => "<ACTION Status=\"0\" Description=\"Pozycja " + i + " zaimportowana\" />")) + "</ACTION>";
            Assert.True(xml.Length > 511);
            // The last argument 0 creates a new log. Passing the returned id later overwrites that
            // same row and returns the id again.
            int id = SynchroLogDA.SaveSynchroLog(branch, 1, (int)SynchroMode.Auto, xml, 0);
            Assert.True(id > 0);
            var log = SynchroLogDA.SelectSynchroLog(id);
            Assert.Equal(xml, log.Log.OuterXml);
            // The run status is read from the saved root's Status attribute: 2 reads back as
            // Error.
            Assert.Equal(SynchroStatus.Error, log.Status);
            Assert.Equal(SynchroMode.Auto, log.Mode);
            Assert.Equal(id, SynchroLogDA.SaveSynchroLog(branch, 1, (int)SynchroMode.Auto, "tekst", id));
            Assert.Equal("tekst", SynchroLogDA.SelectSynchroLog(id).Log.InnerText);
            Assert.Contains(SynchroLogDA.SelectAllManagerSynchroLogs(), l => l.LogID == id);
            Assert.Equal(BranchType.Optima, BranchDA.SelectBranch(branch).BranchType);
            Assert.Equal(SynchroStatus.Success, BranchDA.SelectBranch(branch).LastSynchroStatus);
            BranchDA.DeleteBranch(branch);
        }

        [Fact]
        public void XmlReceivedFromABranchIsStoredUnderTheRunsLog()
        {
            int branch = Ref.Branch((short)BranchType.Altum, Ref.Centre("IMP-C", 5));
            int id = SynchroLogDA.Start(branch, SynchroMode.Auto);
            // Given the run's log id, the import returns that id and stores the XML text in
            // cdn.picoimportxml under pci_logid.
            Assert.Equal(id, SynchroFileDA.SQLImportXmlSrv(branch, "<DANE><KNT Akronim=\"A\"/></DANE>", id));
            Assert.Equal("<DANE><KNT Akronim=\"A\"/></DANE>", TestDb.Scalar("SELECT pci_xml::text FROM cdn.picoimportxml WHERE pci_logid = @p0", id));
            SynchroLogDA.Stop(id);
            Assert.StartsWith("Przyjęto dane oddziału", SynchroLogDA.SelectSynchroLog(id).Log.FirstChild.Attributes["Description"].Value);
            // Branch -7 has no row, so the call without a log id throws.
            Assert.ThrowsAny<Exception>(() => SynchroFileDA.SQLImportXmlSrv(-7, "<DANE/>"));
            BranchDA.DeleteBranch(branch);
        }

        [Fact]
        public void WritingToAMissingLogFailsAndReadingItGivesAnEmptyLog()
        {
            // The key lies 1000 above the highest existing header id (for example max 42 gives
            // 1042), so no log row has it.
            int missing = Ref.Id("SELECT COALESCE(max(pcn_id), 0) + 1000 FROM cdn.piconaglowki");
            Assert.ThrowsAny<Exception>(() => SynchroLogDA.AddGroup(missing, "x"));
            Assert.ThrowsAny<Exception>(() => SynchroLogDA.Add(missing, SynchroLogStatus.Info, "x"));
            // Reading a missing log gives an empty object with LogID 0 and a null Log rather than
            // throwing.
            Assert.Equal(0, SynchroLogDA.SelectSynchroLog(missing).LogID);
            Assert.Null(SynchroLogDA.SelectSynchroLog(missing).Log);
        }
    }
}
