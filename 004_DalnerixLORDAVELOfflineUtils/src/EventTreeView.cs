/*
 * TreeView that lists synchronization runs as top-level nodes with status icons. A begin node is
 * inserted at the top while a run is in progress. Later, its end node replaces it in place, found
 * through the pico ID held in Tag. The end node is built either from a stored log's XML or from
 * summary fields. Both insert paths marshal to the UI thread with Invoke, so worker threads can
 * call them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using System.Xml;

namespace Dalnerix.LORDAVEL.Offline.Utils
{
    public class EventTreeView : TreeView
    {
        private delegate void AddEventListNodeCallback(TreeNode node);

        public EventTreeView()
        {

            //Construct ImageList
            var ltVStatus = new ImageList();
            // The image order is the status mapping: index = (int)status + 1. Index 5,
            // Log_Waiting, marks in-progress nodes, and StatusIcon follows the same order.
            ltVStatus.Images.Add(Properties.Resources.Log_None);
            ltVStatus.Images.Add(Properties.Resources.Log_Success);
            ltVStatus.Images.Add(Properties.Resources.Log_Warning);
            ltVStatus.Images.Add(Properties.Resources.Log_Error);
            ltVStatus.Images.Add(Properties.Resources.Log_CriticalError);
            ltVStatus.Images.Add(Properties.Resources.Log_Waiting);

            //Set Root Nodes
            ImageList = ltVStatus;
            // Nodes that do not set their own index show the last image, Log_Waiting.
            ImageIndex = SelectedImageIndex = ltVStatus.Images.Count - 1;
        }

        private void AddEventListBeginNode(TreeNode node)
        {
            // When called off the UI thread, the method re-enters itself through Invoke, which
            // blocks until the UI thread has run it.
            if (InvokeRequired)
            {
                AddEventListNodeCallback d = AddEventListBeginNode;
                Invoke(d, node);
            }
            else
            {
                Nodes.Insert(0, node);
            }
        }

        private void AddEventListEndNode(TreeNode node)
        {
            if (InvokeRequired)
            {
                AddEventListNodeCallback d = AddEventListEndNode;
                Invoke(d, node);
            }
            else
            {
                // Replaces the top-level node whose Tag equals the new node's Tag, keeping its
                // position. With no match, j stays 0 and the node goes to the top. Every top-level
                // Tag must be a boxed int, or the cast throws.
                int j = 0;
                foreach (TreeNode i in Nodes)
                {
                    if ((int)i.Tag == (int)node.Tag)
                    {
                        j = i.Index;
                        Nodes.Remove(i);
                        break;
                    }
                }
                Nodes.Insert(j, node);
            }
        }

        public void AddEventBeginNode(EventNode node)
        {
            var tn = new TreeNode(node.SynchroMode.GetDescription() + " synchronizacja oddziału " + node.BranchType.GetDescription() + " nr " +
                                  node.PicoID + " - " + SynchroStatus.InProgress.GetDescription());
            tn.ImageIndex = tn.SelectedImageIndex = 5;
            tn.Tag = node.PicoID;
            tn.Nodes.Add("Czas rozpoczęcia: " + node.StartTime);
            AddEventListBeginNode(tn);
        }

        public void AddEventEndNode(EventNode node)
        {
            // With no stored XML, a summary node is built from the log's status and times. Each
            // time falls back to the EventNode's value when the log holds DateTime.MinValue.
            SynchroLog synchroLog = SynchroLogDA.SelectLastSynchroLog(node.PicoID);
            TreeNode newNode;
            if (synchroLog.Log == null)
            {
                newNode =
                   new TreeNode(node.SynchroMode.GetDescription() + " synchronizacja oddziału " + node.BranchType.GetDescription() + " nr " +
                                        node.PicoID + " - " + synchroLog.Status.GetDescription());
                newNode.ImageIndex = newNode.SelectedImageIndex = (int)synchroLog.Status + 1;
                if (synchroLog.StartTime == DateTime.MinValue)
                {
                    newNode.Nodes.Add("Czas rozpoczęcia: " + node.StartTime);
                }
                else
                {
                    newNode.Nodes.Add("Czas rozpoczęcia: " + synchroLog.StartTime);
                }
                if (synchroLog.EndTime == DateTime.MinValue)
                {
                    newNode.Nodes[0].Text += "; Czas zakończenia: " + node.EndTime;
                }
                else
                {
                    newNode.Nodes[0].Text += "; Czas zakończenia: " + synchroLog.EndTime;
                }
            }
            else
            {
                newNode = TransformNode(synchroLog.Log);
            }
            // The pico ID tag lets AddEventListEndNode find the begin node. Resetting it to -1
            // afterwards keeps a later end node for the same branch from replacing this finished
            // node.
            newNode.Tag = node.PicoID;
            AddEventListEndNode(newNode);
            newNode.Tag = -1;
        }

        public static TreeNode TransformNode(XmlNode newNode)
        {
            var node = new TreeNode();
            // Recursive: a text node keeps its trimmed markup as the label. An element's
            // attributes set the label, the icon and time sub-nodes, and each child XML node
            // becomes a child tree node.
            if (newNode.NodeType == XmlNodeType.Text)
            {
                node.Text = newNode.OuterXml.Trim();
            }
            else
            {
                if (newNode.Attributes["Description"] != null)
                    node.Text = newNode.Attributes["Description"].Value;
                if (newNode.Attributes["Status"] != null)
                {
                   // Status must be numeric, or Convert.ToInt16 throws. For example, "2" gives
                   // image index 3.
                   var status = (SynchroStatus)Convert.ToInt16(newNode.Attributes["Status"].Value);
                    node.ImageIndex = node.SelectedImageIndex  = (int) status + 1;
                }
                
                

                // StartedAt and FinishedAt share one sub-node when both exist. Date gets a
                // sub-node of its own.
                if (newNode.Attributes["StartedAt"] != null)
                {
                    if (newNode.Attributes["FinishedAt"] != null)
                        node.Nodes.Add("Czas rozpoczęcia: " + newNode.Attributes["StartedAt"].Value + "; Czas zakończenia: " + newNode.Attributes["FinishedAt"].Value);
                    else
                        node.Nodes.Add("Czas rozpoczęcia: " + newNode.Attributes["StartedAt"].Value);
                }
                else
                {
                    if (newNode.Attributes["FinishedAt"] != null)
                        node.Nodes.Add("Czas zakończenia: " + newNode.Attributes["FinishedAt"].Value);
                }
                if (newNode.Attributes["Date"] != null)
                {
                    node.Nodes.Add("Czas wystąpienia: " + newNode.Attributes["Date"].Value);
                }
                foreach (XmlNode child in newNode.ChildNodes)
                    node.Nodes.Add(TransformNode(child));
            }
            return node;
        }

        public static Bitmap StatusIcon(SynchroStatus status)
        {
            Bitmap icon = null;
            // Uses the same mapping as the ImageList order. A status outside -1..4 matches no case
            // and returns null.
            switch ((int)status + 1)
            {
                case 0:
                    icon = Properties.Resources.Log_None;
                    break;
                case 1:
                    icon = Properties.Resources.Log_Success;
                    break;
                case 2:
                    icon = Properties.Resources.Log_Warning;
                    break;
                case 3:
                    icon = Properties.Resources.Log_Error;
                    break;
                case 4:
                    icon = Properties.Resources.Log_CriticalError;
                    break;
                case 5:
                    icon = Properties.Resources.Log_Waiting;
                    break;
            }
            return icon;
        }

    }
}
