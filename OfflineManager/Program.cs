/*
 * Logs in to the ERP with credentials from the application settings, checks the OfflineManager
 * licence, then runs OfflineManagerContext with the synchronisation window and frequency until it
 * exits. A failed login or a missing licence returns exit code 1.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Windows.Forms;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.Utils;

namespace Dalnerix.LORDAVEL.Offline.Manager
{
    /// <summary>
    /// Start programu Administrator oddziałów: logowanie do ERP, sprawdzenie licencji, potem
    /// ikona w zasobniku z synchronizacją automatyczną oddziałów.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main()
        {
            Application.EnableVisualStyles();

            var settings = ConfigurationManager.AppSettings;
            Login login = new Login();
            login.LoginSQLAPP = settings["LoginSQLAPP"];
            login.HasloSQLAPP = settings["HasloSQLAPP"];
            // bool.Parse throws when the setting is absent or is not "true" or "false" (case is
            // ignored).
            login.ZintegrowaneLogowanie = bool.Parse(settings["ZintegrowaneLogowanie"]);

            // Login already shows the error.
            if (login.XLLogin() != 0)
                return 1;

            if (!Common.CheckOfflineManagerLicence())
            {
                MessageBox.Show("Brak licencji na moduł " + Licences.OfflineManager.GetDescription() + ".",
                                "Administrator oddziałów", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The login must be closed here because the context that would otherwise take it
                // over is never started.
                login.XLLogout();
                return 1;
            }

            DateTime timeFrom = SynchroTime(settings["SynchroOd"]);
            DateTime timeTo = SynchroTime(settings["SynchroDo"]);
            // The setting is a whole number of minutes, e.g. "15" gives a 15-minute interval.
            TimeSpan frequency = TimeSpan.FromMinutes(int.Parse(settings["SynchroCzestotliwosc"]));
            Application.Run(new OfflineManagerContext(login, timeFrom, timeTo, frequency));
            return 0;
        }

        /// <summary>OfflineTimer compares times of day on 1 Jan 2000.</summary>
        public static DateTime SynchroTime(string time)
        {
            TimeSpan t = TimeSpan.Parse(time, CultureInfo.InvariantCulture);
            // Only hours and minutes are kept: "07:30:45" gives 2000-01-01 07:30, and "1.06:15"
            // drops its day to give 06:15.
            return new DateTime(2000, 1, 1, t.Hours, t.Minutes, 0);
        }
    }
}
