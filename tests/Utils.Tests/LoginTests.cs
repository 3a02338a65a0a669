/*
 * Tests the login path against the test database: a successful XLLogin returns 0, sets the shared
 * DB.ConnectionString for the PostgreSQL ODBC driver and opens a session row that the data layer
 * can read, and XLLogout closes it. A failed login is checked for a nonzero code, an unset session
 * id and an unchanged connection string, while a timer closes its message box. The offline manager
 * licence check is expected to refuse.
 */
using System;
using System.Windows.Forms;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.Utils;
using Xunit;

// The tests share DB.ConnectionString, the event list and the WinForms message loop: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class LoginTests
    {
        [Fact]
        public void XLLogin_SetsPostgresConnectionString_AndTheDataLayerReachesTheDatabase()
        {
            // ADMIN logs in with an empty password, and the SQL application user and password from
            // TestDb end up in the connection string.
            var login = new Login(TestDb.Name, "ADMIN", "") { LoginSQLAPP = TestDb.User, HasloSQLAPP = TestDb.Password };

            Assert.Equal(0, login.XLLogin());

            Assert.Equal("DRIVER={PostgreSQL ODBC Driver(ANSI)};SERVER=" + TestDb.Host + ";Database=" + TestDb.Name + ";UID=" + TestDb.User + ";PWD=" + TestDb.Password + ";", DB.ConnectionString);
            // The parameter name goes through DB.ParamName, unlike the raw @p0 that TestDb.Scalar
            // takes.
            using (var db = new DBText("SELECT ses_opeident FROM cdn.sesje WHERE ses_sesjaid = " + DB.ParamName("@Id")))
            {
                db.Parameters.Add(DB.UtworzParametr("@Id", System.Data.DbType.Int32, 4, login.SessionID, "", db.Cmd));
                Assert.Equal("ADMIN", db.ExecS());
            }
            login.XLLogout();
            // After logout the session row has ses_koniec filled in.
            Assert.NotNull(TestDb.Scalar("SELECT ses_koniec FROM cdn.sesje WHERE ses_sesjaid = @p0", login.SessionID));
        }

        [Fact]
        public void XLLogin_Failure_ReturnsTheCode_AndLeavesTheConnectionString()
        {
            var login = new Login("nie_ma_takiej_bazy", "ADMIN", "");
            string before = DB.ConnectionString;
            int shown = 0;
            // The failure is also shown in a message box; close it as soon as it is up.
            var timer = new Timer { Interval = 100 };
            // WinForms timer ticks are delivered by the message loop, which keeps running while
            // XLLogin waits on its message box.
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    // Each tick counts and closes only the first open form, so shown ends at 1
                    // when exactly one box appears.
                    shown++;
                    f.Close();
                    break;
                }
            };
            timer.Start();

            int result = login.XLLogin();
            timer.Stop();

            Assert.NotEqual(0, result);
            // No session id is assigned when the login fails.
            Assert.Equal(0, login.SessionID);
            Assert.Equal(1, shown);
            // The earlier value stays in place, so a failed login leaves the connection used by
            // the other tests untouched.
            Assert.Equal(before, DB.ConnectionString);
        }

        [Fact]
        public void CheckOfflineManagerLicence_IsRefused()
        {
            Assert.False(Common.CheckOfflineManagerLicence());
        }
    }
}
