using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

// The tests share the data layer's static connection strings and the message loop.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    /// <summary>Arranging the stand-ins for the synchronisation tests: branches in the stand-in
    /// database, a private folder and event list, the stand-in services' address and data folder.</summary>
    static class Stand
    {
        public static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "synchro-tests-" + Guid.NewGuid().ToString("N"))).FullName;
        public static readonly string Services = Environment.GetEnvironmentVariable("SERVICES_DATA") ?? "/tmp/branchsynchro-services";
        public static readonly string Server = "127.0.0.1:" + (Environment.GetEnvironmentVariable("SERVICES_HTTP_PORT") ?? "8790");

        static Stand()
        {
            Environment.SetEnvironmentVariable("ERP_EVENTS_FILE", Path.Combine(Dir, "events.txt"));
            Environment.SetEnvironmentVariable("ERP_BINARY_DIR", Path.Combine(Dir, "binary"));
        }

        public static int Int(string sql, params object[] values) { return Convert.ToInt32(TestDb.Scalar(sql, values)); }

        /// <summary>A branch of the type, its own centre and exchange folder; more columns as SQL.</summary>
        public static int Branch(BranchType type, string columns = "", string values = "")
        {
            string centre = type + Guid.NewGuid().ToString("N").Substring(0, 8);
            int frs = Int("INSERT INTO cdn.frmstruktura (frs_nazwa, frs_oddzial) VALUES (@p0, 1) RETURNING frs_id", centre);
            string dir = Directory.CreateDirectory(Path.Combine(Dir, centre)).FullName;
            return Int("INSERT INTO cdn.picokonfig (pck_typ, pck_centrumid, pck_nazwa, pck_picosmtp, pck_katalogarchiwum" + columns +
                ") VALUES (@p0, @p1, @p2, @p3, @p4" + values + ") RETURNING pck_picoid", (short)type, frs, centre, dir, Path.Combine(dir, "arch"));
        }

        public static string Folder(int branch) { return (string)TestDb.Scalar("SELECT pck_picosmtp FROM cdn.picokonfig WHERE pck_picoid = @p0", branch); }
        public static string Centre(int branch) { return (string)TestDb.Scalar("SELECT pck_nazwa FROM cdn.picokonfig WHERE pck_picoid = @p0", branch); }

        /// <summary>The log entries of the branch's runs, one string.</summary>
        public static string Log(int branch)
        {
            return (string)TestDb.Scalar("SELECT string_agg(coalesce(w.pcw_opis, '') , '|') || '|' || coalesce(string_agg(n.pcn_log, '|'), '') FROM cdn.piconaglowki n " +
                "LEFT JOIN cdn.picologwpisy w ON w.pcw_pcnid = n.pcn_id WHERE n.pcn_pckid = @p0", branch) ?? "";
        }

        /// <summary>Closes the message boxes open now (their captions come back).</summary>
        public static List<string> CloseMessageBoxes()
        {
            List<string> captions = new List<string>();
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                captions.Add(f.Text);
                f.Invoke((Action)f.Close);
            }
            return captions;
        }
    }
}
