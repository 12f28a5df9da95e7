/*
 * Drives a checkbox tree in an NSOutlineView of Node objects. GetView builds each row from a
 * checkbox, an icon and the node's name. Clicking a checkbox flips the node's State and copies it
 * down to all descendants. It then walks up through the ancestors, recomputing each one, and
 * reloads the outline so every checkbox is redrawn from node State. State 1 means unchecked, 2
 * checked and 3 mixed; the two private mappers translate these codes to and from NSCellStateValue.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace MacMBoxExport
{
    public class Tab2TableDelegate : NSOutlineViewDelegate
    {
        public Tab2TableDelegate()
        {
        }

        public Tab2TableDelegate(Tab2TableDataSource datasource)
        {
          
        }


        /// <summary>
        /// Called with the clicked node's parent and the new state. Each ancestor takes that state
        /// when all of its leaf children share it, and 3 (mixed) otherwise. Example: a parent has
        /// children in states 2 and 1, and the clicked child has just become 2. The parent finds
        /// the 1 and becomes 3; its own parent then sees a child at 3 and also becomes 3.
        /// </summary>
        public void UpdateParentStates(Node node, int state)
        {
            try
            {
                if (node == null)
                {
                    return;
                }


                if (node != null)
                {
                    if (CheckChildCheckBoxState(node, state) == 0)
                    {
                        node.State = state;
                    }
                    else
                    {
                        node.State = 3;
                    }

                    // The recursion ends once Parent is null, which triggers the early return
                    // above.
                    UpdateParentStates(node.Parent, state);
                }
            }
            catch (Exception ex)
            {
                string strExp = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strExp + " in T2TD.ShowAllParent");
            }

        }


        /// <summary>
        /// Returns 1 as soon as any child in leaf differs from state, and 0 otherwise. A node with
        /// no children, or an exception, also gives 0, so the caller then simply copies state onto
        /// the node.
        /// </summary>
        public int CheckChildCheckBoxState(Node node, int state)
        {
            try
            {
                int iRet = 0;

                if (node.HasChildren == true)
                {
                    foreach (Node x in node.leaf)
                    {
                        if (state != x.State)
                        {
                            iRet = 1;
                            break;
                        }
                    }
                }

                return iRet;
            }
            catch (Exception ex)
            {
                string strExp = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strExp + " in T2TD.CheckChildCheckBoxState");
                return 0;
            }
        }

        /// <summary>
        /// Walks leaf depth-first and gives every descendant the same state; the node passed in is
        /// left unchanged because the click handler has already set it.
        /// </summary>
        public void SetDescendantStates(Node node, int state)
        {
            try
            {
                if (node.HasChildren == true)
                {
                    foreach (Node x in node.leaf)
                    {
                        x.State = state;

                        SetDescendantStates(x, state);
                    }
                }
            }
            catch (Exception ex)
            {
                string strExp = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strExp + " in T2TD.ShowAllNodes");
            }
        }

        /// <summary>
        /// Builds a new cell view on every call, with no reuse: the checkbox at x 5, the icon at x
        /// 22 and a borderless read-only text field from x 42, each 16 points high.
        /// </summary>
        public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            Node NodeObj;
            try
            {
                NodeObj = (Node)item;

                var vItem = new NSTableCellView();

                // define the control to be returned (if it's a table, then it will just be a text field)
                vItem.TextField = new NSTextField(new CGRect(42, 0, 800, 16));
                vItem.AddSubview(vItem.TextField);

                // aesthetics on how it works as a control
                vItem.TextField.BackgroundColor = NSColor.Clear;
                vItem.TextField.Bordered = false;
                vItem.TextField.Editable = false;
                vItem.TextField.Selectable = false;
                vItem.TextField.StringValue = NodeObj.Name; // whatever value was held in our object ...
                vItem.TextField.ToolTip = NodeObj.Name;

                var cb = new NSButton(new CGRect(5,0, 16, 16));
                vItem.AddSubview(cb);
                cb.SetButtonType(NSButtonType.Switch);
                cb.AllowsMixedState = true;
                // AllowsMixedState lets a node at State 3 display as mixed; the box starts from
                // the node's current State.
                cb.State = GetNodeObjState(NodeObj);
                try
                {
                    // Toggles between 1 and 2; any other value, including mixed 3, becomes 1, so
                    // clicking a mixed box unchecks it. The handler captures NodeObj, so it
                    // changes the model node for this row rather than reading the button.
                    cb.Activated += (sender, e) =>
                    {
                        if (NodeObj.State == 1)
                        {
                            NodeObj.State = 2;
                        }
                        else if (NodeObj.State == 2)
                        {
                            NodeObj.State = 1;
                        }
                        else
                        {
                            NodeObj.State = 1;
                        }

                        // Pushes the new state to all descendants and up through the parents
                        // (mixed where their children differ), then reloads so every visible
                        // checkbox is rebuilt from node states.
                        SetDescendantStates(NodeObj, NodeObj.State);
                        UpdateParentStates(NodeObj.Parent, NodeObj.State);

                        outlineView.ReloadData();
                    };
                }
                catch (Exception ex)
                {
                    string strExp = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strExp + " in T2TD.GetView1");
                }

                vItem.ImageView = new NSImageView(new CGRect(22, 0, 16, 16));
                vItem.AddSubview(vItem.ImageView);
                // Folder.png is the default; in the "MBOX Files" column, a node with itemFlag 2
                // gets File.png instead. Other columns leave the image view empty.
                var strImageName = "Folder.png";

                if (tableColumn.Title == "MBOX Files")
                {
                    if (NodeObj.itemFlag == 2)
                    {
                        strImageName = "File.png";
                    }
                    vItem.ImageView.Image = NSImage.ImageNamed(strImageName);
                    vItem.TextField.StringValue = NodeObj.Name;
                }

                return vItem;
            }
            catch (Exception ex)
            {
                string strExp = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strExp + " in T2TD.GetView2");
                // On failure the error is logged and an empty NSOutlineView is returned as the
                // row's view.
                return new NSOutlineView();
            }
        }

        /// <summary>
        /// Maps a checkbox state to node codes: On gives 2, Off 1, Mixed 3 and anything else 1.
        /// This is the inverse of GetNodeObjState.
        /// </summary>
        private int GetCheckboxState(NSButton checkbox)
        {
            try
            {
                switch (checkbox.State)
                {
                    case NSCellStateValue.On: return 2;
                    case NSCellStateValue.Off: return 1;
                    case NSCellStateValue.Mixed: return 3;
                    default:
                        return 1;
                }
            }
            catch (Exception ex)
            {
                string strExp = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strExp + " in T2TD.GetCheckboxState");
                return 1;
            }
        }

        /// <summary>
        /// Node codes other than 1, 2 and 3 are shown as Off.
        /// </summary>
        private NSCellStateValue GetNodeObjState(Node NodeObj)
        {
            try
            {
                switch (NodeObj.State)
                {
                    case 2:
                        return NSCellStateValue.On;
                    case 1:
                        return NSCellStateValue.Off;
                    case 3:
                        return NSCellStateValue.Mixed;
                    default:
                        return NSCellStateValue.Off;
                }
            }
            catch (Exception ex)
            {
                string strExp = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strExp + " in T2TD.GetNodeObjState");
                return NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Appends one line to DirInfo.txt directly on the Desktop, outside the Log class folder;
        /// returns false on any exception.
        /// </summary>
        public Boolean WriteLog(string strMessage)
        {
            try
            {


                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string logFilePath = folderPath+"/DirInfo.txt";
                System.IO.Stream logStream = new System.IO.FileStream(logFilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                var sw = new System.IO.StreamWriter(logStream);
                sw.WriteLine(strMessage);
                sw.Close();
                logStream.Close();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

    }
}
