using System.Windows.Forms;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;

namespace Dalnerix.LORDAVEL.Offline.Utils
{
    /// <summary>
    /// Okno z dziennikiem synchronizacji: the given log shown as a tree (EventTreeView.TransformNode).
    /// </summary>
    public class EventTreeViewForm : Form
    {
        public EventTreeViewForm(SynchroLog synchroLog)
        {
            Text = "Dziennik synchronizacji";
            Width = 640;
            Height = 480;
            var tree = new EventTreeView { Dock = DockStyle.Fill };
            if (synchroLog.Log != null)
                tree.Nodes.Add(EventTreeView.TransformNode(synchroLog.Log));
            tree.ExpandAll();
            Controls.Add(tree);
        }
    }
}
