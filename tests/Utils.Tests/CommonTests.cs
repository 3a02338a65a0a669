/*
 * Tests Common's helpers: ClarionLogEvents, which turns the event list file named by
 * ERP_EVENTS_FILE into nested XML; the runs that SynchroOptimaBranch and the client and server
 * import calls leave in that list; the log window; and byte and file compression. The static
 * constructor points ERP_EVENTS_FILE at a file private to this test run. Log writes events into
 * that file and parses what ClarionLogEvents returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Dalnerix.LORDAVEL.Offline.Utils;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class CommonTests
    {
        // The ERP's event list (stubs/native writes it, cdn_api serves it), private to this test run.
        static readonly string Events = Path.Combine(Path.GetTempPath(), "utils_tests_events_" + Guid.NewGuid() + ".txt");

        static CommonTests()
        {
            // Runs before the first test of the class, so every call to Common here sees this
            // file.
            Environment.SetEnvironmentVariable("ERP_EVENTS_FILE", Events);
        }

        /// <summary>Events as "poziom,status,opis" (TSWpisu 86400 = 1990-01-02).</summary>
        static XmlElement Log(params string[] events)
        {
            // Each event is split on commas into level, status and description, and written as
            // tab-separated fields with a fixed time of 86400. Parts after the third are dropped,
            // so "Krok, A" would become "Krok".
            File.WriteAllLines(Events, events.Select(e => e.Split(',')).Select(e => e[0] + "\t" + e[1] + "\t86400\t" + e[2]));
            var doc = new XmlDocument();
            doc.LoadXml(Common.ClarionLogEvents());
            return doc.DocumentElement;
        }

        /// <summary>
        /// Throws NullReferenceException on a node that has no Description attribute.
        /// </summary>
        static string Opis(XmlNode n) { return n.Attributes["Description"].Value; }

        [Fact]
        public void ClarionLogEvents_NestsTheEventsByLevel()
        {
            // Levels 0, 1, 2, 1 nest as Run, with children Krok A (holding Szczegół) and Krok B.
            XmlElement run = Log("0,2,Run", "1,2,Krok A", "2,3,Szczegół", "1,4,Krok B");

            Assert.Equal("Run", Opis(run));
            // Every status in these tests comes out two lower: 2 becomes 0, 3 becomes 1, 4 becomes
            // 2, and 1 becomes -1.
            Assert.Equal("0", run.GetAttribute("Status"));
            // Compared through DateTime.ToString, so the format follows the current culture.
            Assert.Equal(new DateTime(1990, 1, 2).ToString(), run.GetAttribute("Date"));
            Assert.Equal(new[] { "Krok A", "Krok B" }, run.ChildNodes.Cast<XmlNode>().Select(Opis));
            Assert.Equal("1", run.FirstChild.FirstChild.Attributes["Status"].Value);
            Assert.Equal("2", run.LastChild.Attributes["Status"].Value);
        }

        [Fact]
        public void ClarionLogEvents_ClosesASingleEvent()
        {
            XmlElement run = Log("0,2,Tylko uruchomienie");

            Assert.Equal("Tylko uruchomienie", Opis(run));
            Assert.False(run.HasChildNodes);
        }

        [Fact]
        public void ClarionLogEvents_AfterAFailedLogin_KeepsOnlyTheLastSession()
        {
            // A level-0 event with status 1 starts over, and the events before it are dropped.
            XmlElement run = Log("0,2,Poprzednia", "1,2,Stary krok", "0,1,Błąd logowania", "1,2,Nowy krok");

            Assert.Equal("Błąd logowania", Opis(run));
            Assert.Equal("-1", run.GetAttribute("Status"));
            Assert.Equal("Nowy krok", Opis(run.FirstChild));
            Assert.Single(run.ChildNodes);
        }

        [Fact]
        public void SynchroOptimaBranch_ThenClarionLogEvents_GivesThatRunsEvents()
        {
            // The test expects options value 5 (1 + 4) to be listed as options 1 and 4.
            Common.SynchroOptimaBranch(7, 5, "");
            var doc = new XmlDocument();
            doc.LoadXml(Common.ClarionLogEvents());

            Assert.Equal("Synchronizacja z Optimą oddziału nr 7", Opis(doc.DocumentElement));
            XmlNode options = doc.DocumentElement.FirstChild;
            Assert.Equal("Opcje synchronizacji: 5", Opis(options));
            Assert.Equal(new[] { "Opcja 1", "Opcja 4" }, options.ChildNodes.Cast<XmlNode>().Select(Opis));
        }

        [Fact]
        public void ClarionImport_ServerAndClient_EachLeaveTheirRun()
        {
            Common.ClarionImportSrv(3);
            // Each import replaces the list. After the client import on the next lines, branch 3's
            // run is gone.
            Assert.Contains("oddziału nr 3 (serwer)", Common.ClarionLogEvents());
            Common.ClarionImportCli(4);
            string log = Common.ClarionLogEvents();
            Assert.Contains("oddziału nr 4 (oddział)", log);
            Assert.DoesNotContain("nr 3", log);
        }

        [Fact]
        public void ShowSynchroLog_ShowsTheEventsInAWindow()
        {
            Log("0,2,Run", "1,2,Krok");
            // The window is left open after the call returns, so the form can be found below.
            Common.ShowSynchroLog(Common.ClarionLogEvents());

            var form = Application.OpenForms.OfType<EventTreeViewForm>().Single();
            var tree = form.Controls.OfType<EventTreeView>().Single();
            // The step appears as the root node's second child.
            Assert.Equal("Krok", tree.Nodes[0].Nodes[1].Text);
            form.Close();
            // Malformed XML throws before any window opens.
            Assert.Throws<XmlException>(() => Common.ShowSynchroLog("<ACTION>"));
        }

        [Fact]
        public void Compress_ThenUncompress_GivesTheDataBack()
        {
            byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("<pozycja>zażółć</pozycja>", 200)));

            byte[] packed = Common.Compress(data);

            // The input repeats, so the packed bytes must be shorter.
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, Common.Uncompress(packed, data.Length));
            // A buffer one byte short fails with its own message. Data that was never packed fails
            // with the generic one.
            Assert.Equal("Buffer is too small", Assert.Throws<Exception>(() => Common.Uncompress(packed, data.Length - 1)).Message);
            Assert.Equal("Unknown error while compressing data", Assert.Throws<Exception>(() => Common.Uncompress(data, data.Length)).Message);
        }

        [Fact]
        public void CompressFile_ThenUnCompressFile_GivesTheFileBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "utils_tests_" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            string xml = Path.Combine(dir, "od_centrala.xml"), xlo = Path.Combine(dir, "od_centrala.xlo"), back = Path.Combine(dir, "back.xml");
            File.WriteAllText(xml, string.Concat(Enumerable.Repeat("<Dane>zażółć gęślą jaźń</Dane>", 100)));

            // Both file calls return a positive count on success.
            Assert.True(Common.CompressFile(xml, xlo) > 0);
            Assert.True(Common.UnCompressFile(xlo, back) > 0);

            Assert.Equal(File.ReadAllBytes(xml), File.ReadAllBytes(back));
            // Unpacking a file that was never packed throws.
            Assert.StartsWith("Nie można rozpakować pliku", Assert.Throws<Exception>(() => Common.UnCompressFile(xml, back)).Message);
            // The folder is only removed when every assertion before it passed.
            Directory.Delete(dir, true);
        }
    }
}
