/*
 * Tests the SynchroFile helpers on files in fresh folders under Stand.Dir. It covers both ways of
 * splitting a package into a first file and a documents file, archiving under a time-stamped name,
 * finding a client branch's local package in manual mode, and the client export failing without a
 * reachable server. The constructor runs before each test because xUnit makes a new instance per
 * test, so every test sees en-US formatting.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using Dalnerix.LORDAVEL.Offline.Synchro;
using Dalnerix.LORDAVEL.Offline.Utils;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class SynchroFileTests
    {
        // The archive's name must not depend on the culture: en-US writes dates with slashes.
        public SynchroFileTests() { Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US"); }

        /// <summary>
        /// A random folder name keeps the tests from seeing each other's files.
        /// </summary>
        static string NewDir() { return Directory.CreateDirectory(Path.Combine(Stand.Dir, Path.GetRandomFileName())).FullName; }

        [Fact]
        public void SplitXmlSynchroFile_BothForms_PutDocumentsInTheSecondFileAndTheInfoBlockInBoth()
        {
            string dir = NewDir(), input = Path.Combine(dir, "in.xml"), first = Path.Combine(dir, "1.xml"), second = Path.Combine(dir, "2.xml");
            // A comment and a processing instruction between the elements; a container attribute with & < '.
            File.WriteAllText(input, "<ROOT><INFOBLOK A=\"1\"/><!-- paczka --><KNT K=\"1\"/><?xl 1?><TRNI Typ=\"2 &amp; &lt;3'\"><TRN N=\"1\"/><TRN N=\"2\"/></TRNI><ZANI/></ROOT>");

            // Wait with a 20-second limit turns a split that never ends into a failed assertion.
            // The task itself is not stopped.
            Assert.True(Task.Run(() => SynchroFile.SplitXmlSynchroFileRetail(input, first, second)).Wait(20000), "the retail split does not end");

            // The comment and processing instruction are dropped, and elements are written back
            // with a space before "/>".
            Assert.Equal("<ROOT><INFOBLOK A=\"1\" /><KNT K=\"1\" /></ROOT>", File.ReadAllText(first));
            // The retail split writes TRNI's attribute in single quotes with the apostrophe as
            // &apos;. The other split (at 237) keeps double quotes and a literal apostrophe. Both
            // keep &amp; and &lt;.
            Assert.Equal("<ROOT><INFOBLOK A=\"1\" /><TRNI Typ='2 &amp; &lt;3&apos;'><TRN N=\"1\" /><TRN N=\"2\" /></TRNI><ZANI /></ROOT>", File.ReadAllText(second));

            // Writes to the same two paths, overwriting the retail split's output.
            Assert.True(Task.Run(() => SynchroFile.SplitXmlSynchroFile(input, first, second)).Wait(20000), "the split does not end");

            Assert.Equal("<ROOT><INFOBLOK A=\"1\" /><KNT K=\"1\" /></ROOT>", File.ReadAllText(first));
            Assert.Equal("<ROOT><INFOBLOK A=\"1\" /><TRNI Typ=\"2 &amp; &lt;3'\"><TRN N=\"1\" /><TRN N=\"2\" /></TRNI><ZANI /></ROOT>", File.ReadAllText(second));
        }

        [Fact]
        public void ArchiveFile_CopiesUnderATimeStampedName_OnlyIntoAnExistingFolder()
        {
            string dir = NewDir(), file = Path.Combine(dir, "paczka.xml"), archive = Directory.CreateDirectory(Path.Combine(dir, "arch")).FullName;
            File.WriteAllText(file, "<ROOT/>");

            SynchroFile.ArchiveFile(file, archive);
            // Archiving into a folder that does not exist neither throws nor creates it, as
            // checked below.
            SynchroFile.ArchiveFile(file, Path.Combine(dir, "brak"));

            // The copy keeps its name and extension, with a bracketed time stamp after a space.
            // Only one copy exists because the second call wrote nothing.
            string[] copies = Directory.GetFiles(archive, "paczka [*].xml");
            Assert.Single(copies);
            Assert.Equal("<ROOT/>", File.ReadAllText(copies[0]));
            Assert.False(Directory.Exists(Path.Combine(dir, "brak")));
        }

        [Fact]
        public void GetXLBranchXmlSynchroFileCli_Manual_FindsTheLocalPackage()
        {
            string dir = NewDir(), arch = Directory.CreateDirectory(Path.Combine(dir, "arch")).FullName;
            XLClientBranch branch = new XLClientBranch { ExchangePath = Path.Combine(dir, "dla_A.xlo"), ArchivePath = arch, BranchName = "B" };
            // With nothing beside the exchange path, the result is an empty string.
            Assert.Equal("", SynchroFile.GetXLBranchXmlSynchroFileCli(branch, SynchroMode.Manual));

            File.WriteAllText(Path.Combine(dir, "dla_A.xml"), "<ROOT>A</ROOT>");
            // An existing dla_A.xml beside dla_A.xlo is returned as it is.
            Assert.Equal(Path.Combine(dir, "dla_A.xml"), SynchroFile.GetXLBranchXmlSynchroFileCli(branch, SynchroMode.Manual));

            File.WriteAllText(Path.Combine(dir, "src.xml"), "<ROOT>B</ROOT>");
            // Once the packed file exists it is used even though dla_A.xml is still there. It is
            // unpacked to dla_B.xml, named after BranchName rather than the exchange file, and a
            // time-stamped copy goes to the archive.
            Common.CompressFile(Path.Combine(dir, "src.xml"), Path.Combine(dir, "dla_A.xlo"));
            string found = SynchroFile.GetXLBranchXmlSynchroFileCli(branch, SynchroMode.Manual);
            Assert.Equal(Path.Combine(dir, "dla_B.xml"), found);
            Assert.Equal("<ROOT>B</ROOT>", File.ReadAllText(found));
            Assert.Single(Directory.GetFiles(arch, "dla_B [*].xml"));
        }

        [Fact]
        public void GenerateXmlSynchroFile_XLClient_RunsTheClientExport_WhichNeedsSqlServer()
        {
            TestDb.Use();
            // Port 1 with a 2-second timeout makes the export's connection fail quickly.
            DB.ConnectionStringOLEDB = "Server=127.0.0.1,1;Database=erp;User ID=erp;Password=erp;Connect Timeout=2";
            XLClientBranch branch = new XLClientBranch { PicoID = 1 };

            Exception e = Assert.ThrowsAny<Exception>(() => SynchroFile.GenerateXmlSynchroFile(branch, Path.Combine(NewDir(), "od.xml")));

            // The message numbers its entries: it begins with "1." and has a "2." on a later line.
            Assert.StartsWith("1.", e.Message);
            Assert.Contains("\n2.", e.Message);
        }
    }
}
