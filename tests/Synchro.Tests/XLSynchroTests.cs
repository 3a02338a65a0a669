/*
 * Tests XLSynchro.ImportXml on a packed package for a BranchType.Altum branch, a plain package for
 * a BranchType.MobileSales branch, and a missing file. A positive status means success and -1
 * means the file is missing. Imported and Running read back what the import stored and which log
 * runs it left open.
 */
using System.IO;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.Synchro;
using Dalnerix.LORDAVEL.Offline.Utils;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class XLSynchroTests
    {
        /// <summary>
        /// Holds a TRNI document container next to the other elements, so a split has content for
        /// both parts.
        /// </summary>
        const string Package = "<ROOT><INFOBLOK Wersja=\"1\"/><KNT Akronim=\"K1\"/><TRNI><TRN Numer=\"7\"/></TRNI></ROOT>";

        static string Imported(int branch)
        {
            // string_agg returns null when the branch has no imported rows.
            return (string)TestDb.Scalar("SELECT string_agg(pci_xml::text, '') FROM cdn.picoimportxml WHERE pci_pckid = @p0", branch);
        }

        /// <summary>The branch's log runs not yet stopped (status 4).</summary>
        static long Running(int branch)
        {
            // count(*) arrives as a 64-bit value, so any other type would make this cast throw.
            return (long)TestDb.Scalar("SELECT count(*) FROM cdn.piconaglowki WHERE pcn_pckid = @p0 AND pcn_status = 4", branch);
        }

        [Fact]
        public void ImportXml_AltumXlo_UnpacksSplitsAndImportsTheFirstPart()
        {
            int branch = Stand.Branch(BranchType.Altum);
            string xml = Path.Combine(Stand.Folder(branch), "paczka.xml"), xlo = Path.Combine(Stand.Folder(branch), "paczka.xlo");
            File.WriteAllText(xml, Package);
            Common.CompressFile(xml, xlo);

            int status = new XLSynchro().ImportXml(TestDb.Use(), 0, branch, (int)SynchroMode.Manual, xlo, 0);

            Assert.True(status > 0, "status " + status);
            Assert.Contains("Akronim=\"K1\"", Imported(branch));
            // The documents went to the second part of the split, which this import does not
            // store.
            Assert.DoesNotContain("TRN", Imported(branch));
            // The import leaves no od_<centre name>.xml file in the branch's folder.
            Assert.False(File.Exists(Path.Combine(Stand.Folder(branch), "od_" + Stand.Centre(branch) + ".xml")));
            // The import also stops its log run when it succeeds.
            Assert.Equal(0L, Running(branch));
        }

        [Fact]
        public void ImportXml_MobileSalesXml_ImportsTheFirstPartAndKeepsTheFile()
        {
            int branch = Stand.Branch(BranchType.MobileSales);
            string xml = Path.Combine(Stand.Folder(branch), "paczka.xml");
            File.WriteAllText(xml, Package);

            int status = new XLSynchro().ImportXml(TestDb.Use(), 0, branch, (int)SynchroMode.Auto, xml, 0);

            Assert.True(status > 0, "status " + status);
            Assert.Contains("Akronim=\"K1\"", Imported(branch));
            Assert.DoesNotContain("TRN", Imported(branch));
            // The plain package file stays where it was.
            Assert.True(File.Exists(xml));
        }

        [Fact]
        public void ImportXml_MissingFile_ReturnsMinusOneAndLogsIt()
        {
            int branch = Stand.Branch(BranchType.Altum);
            string missing = Path.Combine(Stand.Folder(branch), "brak.xlo");

            // A missing file returns -1 instead of throwing. The full path appears in the log, and
            // the run is still stopped.
            Assert.Equal(-1, new XLSynchro().ImportXml(TestDb.Use(), 0, branch, (int)SynchroMode.Manual, missing, 0));
            Assert.Contains("Nie znaleziono pliku " + missing, Stand.Log(branch));
            Assert.Equal(0L, Running(branch));
        }
    }
}
