/*
 * Runs a tray program. It builds a window with an event tree, a tray icon with a menu, and four
 * OfflineSynchronizers, one each for the Optima, XL, XLClient and Altum branch types. Each
 * synchronizer is filled with that type's synchronisable branches, and all four are started
 * together. Begin and end events arrive on worker threads; the handlers add tree nodes and count
 * running synchronisations so the tray icon animates while any runs. End nodes are named by PicoID
 * so that a double click can open that branch's last log. Exiting from the tray menu stops the
 * synchronizers, disposes the icon and window, and logs out of XL.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using Dalnerix.LORDAVEL.Offline.Synchro;
using Dalnerix.LORDAVEL.Offline.Utils;

namespace Dalnerix.LORDAVEL.Offline.Manager
{
    /// <summary>
    /// Główny obiekt programu: synchronizatory oddziałów synchronizowanych na tym komputerze,
    /// ikona w zasobniku i okno z drzewem zdarzeń synchronizacji.
    /// </summary>
    public class OfflineManagerContext : ApplicationContext
    {
        #region Fields

        /// <summary>
        /// This is kept only for the XL logout in ExitThreadCore.
        /// </summary>
        private readonly Login login;
        private readonly OfflineSynchronizerCollection synchronizers = new OfflineSynchronizerCollection();
        private readonly AnimatedNotifyIcon notifyIcon;
        private readonly Form window;
        /// <summary>
        /// Counts synchronisations between their begin and end events. It changes only through
        /// Interlocked because the events arrive on several threads.
        /// </summary>
        private int runningCount;
        // Mono's libgdiplus cannot make a tray icon of a GIF frame (Icon.FromHandle(GetHicon())
        // fails once shown), so there the tray icon stays still while a synchronisation runs.
        private static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;

        #endregion Fields

        #region Properties

        public EventTreeView EventTreeView { get; private set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// timeFrom, timeTo and frequency go unchanged to each of the four synchronizers.
        /// </summary>
        public OfflineManagerContext(Login login, DateTime timeFrom, DateTime timeTo, TimeSpan frequency)
        {
            this.login = login;

            EventTreeView = new EventTreeView { Dock = DockStyle.Fill };
            EventTreeView.NodeMouseDoubleClick += ShowBranchLog;
            window = new Form { Text = "Administrator oddziałów", Width = 640, Height = 480 };
            window.Controls.Add(EventTreeView);
            window.FormClosing += WindowClosing;
            // The events come from timer threads; EventTreeView invokes onto this thread once
            // its handle exists.
            IntPtr handle = EventTreeView.Handle;

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Pokaż okno", null, delegate { ShowWindow(); });
            menu.Items.Add("Zakończ", null, delegate { ExitThread(); });
            // Placeholder art: a blank icon and a blank two-frame animation.
            notifyIcon = new AnimatedNotifyIcon("Administrator oddziałów", new Icon(GetType().Assembly.GetManifestResourceStream("Icon.ico")),
                new Bitmap(GetType().Assembly.GetManifestResourceStream("Animation.gif")), menu);
            notifyIcon.DoubleClick += delegate { ShowWindow(); };
            notifyIcon.Visible = true;

            // Each branch type gets its own collection and synchronizer, even when it has no
            // branches.
            AddSynchronizer(BranchType.Optima, BranchDA.SelectSynchronizableOptimaBranches(), timeFrom, timeTo, frequency);
            AddSynchronizer(BranchType.XL, BranchDA.SelectSynchronizableXLBranches(), timeFrom, timeTo, frequency);
            AddSynchronizer(BranchType.XLClient, BranchDA.SelectSynchronizableXLClientBranches(), timeFrom, timeTo, frequency);
            AddSynchronizer(BranchType.Altum, BranchDA.SelectSynchronizableAltumBranches(), timeFrom, timeTo, frequency);
            // Start runs after AddSynchronizer has attached both handlers to every synchronizer,
            // so no begin or end event goes unhandled.
            synchronizers.Start();

            ShowWindow();
        }

        #endregion Constructors

        #region Methods

        private void AddSynchronizer(BranchType branchType, IEnumerable<Branch> branches, DateTime timeFrom, DateTime timeTo, TimeSpan frequency)
        {
            BranchCollection branchCollection = new BranchCollection();
            branchCollection.AddRange(branches);
            OfflineSynchronizer synchronizer = new OfflineSynchronizer(branchCollection, timeFrom, timeTo, frequency);
            synchronizer.BranchSynchroBegin += BranchSynchroBegin;
            synchronizer.BranchSynchroEnd += BranchSynchroEnd;
            synchronizers.Add(branchType, synchronizer);
        }

        private void BranchSynchroBegin(object sender, SynchroEventArgs e)
        {
            // Only the step from 0 to 1 running starts the animation. BeginInvoke moves the call
            // onto the window's thread without waiting.
            if (Interlocked.Increment(ref runningCount) == 1 && !OnMono)
                window.BeginInvoke((MethodInvoker)notifyIcon.StartAnimation);
            EventTreeView.AddEventBeginNode(new EventNode(e.PicoID, e.BranchType, e.SynchroMode, e.StartTime, e.EndTime));
        }

        private void BranchSynchroEnd(object sender, SynchroEventArgs e)
        {
            // Invoke waits until the node is added and named, so the counter drops only after the
            // tree is up to date.
            window.Invoke((MethodInvoker)delegate
            {
                EventTreeView.AddEventEndNode(new EventNode(e.PicoID, e.BranchType, e.SynchroMode, e.StartTime, e.EndTime));
                // The end node takes the begin node's place, or the top; its name keeps the branch
                // whose last log it opens.
                foreach (TreeNode node in EventTreeView.Nodes)
                    if (node.Tag is int && (int)node.Tag == -1 && node.Name == "")
                        node.Name = e.PicoID.ToString();
            });
            // Only the last running synchronisation, at the step from 1 to 0, stops the animation.
            if (Interlocked.Decrement(ref runningCount) == 0 && !OnMono)
                window.BeginInvoke((MethodInvoker)notifyIcon.StopAnimation);
        }

        private void ShowBranchLog(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeNode root = e.Node;
            // The branch is read from the top-level node, so a double click anywhere in a node's
            // subtree opens the same log.
            while (root.Parent != null)
                root = root.Parent;
            int picoID;
            // A root whose name isn't a number opens nothing.
            if (!int.TryParse(root.Name, out picoID))
                return;
            SynchroLog synchroLog = SynchroLogDA.SelectLastSynchroLog(picoID);
            // A branch with no stored log opens nothing.
            if (synchroLog.Log != null)
                Common.ShowSynchroLog(synchroLog.Log.OuterXml);
        }

        private void ShowWindow()
        {
            window.Show();
            window.Activate();
        }

        private void WindowClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window only hides it; the program ends from the tray menu.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling the close keeps the window object alive, so ShowWindow can show it
                // again later.
                e.Cancel = true;
                window.Hide();
            }
        }

        protected override void ExitThreadCore()
        {
            // The synchronizers are stopped first, so no begin or end event reaches the icon or
            // window after they are disposed. XL logout follows before the base class ends the
            // message loop.
            synchronizers.Stop();
            notifyIcon.Dispose();
            window.Dispose();
            login.XLLogout();
            base.ExitThreadCore();
        }

        #endregion Methods
    }
}
