/*
 * Feeds an NSOutlineView from a tree of Node objects. The outline asks for child counts,
 * expandability, child objects and display values. Each answer depends on the item passed in, with
 * null treated as the level above rootNode. Any exception is written to the error log and replaced
 * with a fallback value, so the outline can keep drawing.
 */
using Foundation;
using System;
using AppKit;

namespace MacMBoxExport
{
    /// <summary>
    /// Outline source with a single root, rootNode. A null item means the top level.
    /// </summary>
    public class Tab2TableDataSource : NSOutlineViewDataSource
    {
        /// <summary>
        /// Set only by the Node constructor; the parameterless constructor leaves it null.
        /// </summary>
        protected Node rootNode;

        public Tab2TableDataSource()
        {
            
        }


        public Tab2TableDataSource(Node root)
        {
            rootNode = root;
        }

        public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
        {
            nint ret;

            try
            {
                if (item == null)
                {
                    // The top level always holds exactly one row, the root node.
                    ret = 1;
                }
                else if (item is Node vNodeItem)
                {
                    // A node's child count is the length of its NodeList, which GetChild indexes
                    // into.
                    ret = vNodeItem.NodeList.Count;

                }
                else
                {
                    // Items that are not Node objects report no children.
                    ret = 0;
                }
            }
            catch (Exception ex)
            {
                string strExp = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strExp + " in T2TDS.GetChildrenCount");
                ret = 0;
            }

            return ret;
        }

        public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
        {
            try
            {
                if (item != null)
                {
                    if (item is Node vNodeItem)
                    {
                        return vNodeItem.HasChildren;
                    }
                    return false;
                }
                else
                {
                    // The top-level call asks about rootNode itself, since it is the only
                    // top-level row.
                    return rootNode.HasChildren;
                }
            }
            catch (Exception ex)
            {
                string strExp = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strExp + " in T2TDS.ItemExpandable");
                return false;
            }

        }

        public override NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            NSObject nsoRet;
            try
            {
                if (item == null)
                {
                    nsoRet = (NSString)rootNode.Name;
                }
                else if (item is Node vNodeItem)
                {
                    nsoRet = (NSString)vNodeItem.Name;
                }
                else
                {
                    // Items that are not Node objects display as an empty string.
                    nsoRet = new NSString();
                }
            }
            catch (Exception ex)
            {
                string strExp = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strExp + " in T2TDS.GetObjectValue");
                nsoRet = (NSString)rootNode.Name;
            }
            return nsoRet;
        }

        public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
        {
            NSObject nsoRet;
            try
            {
                if (item == null)
                {
                    // childIndex is ignored at the top level because the root is the only child
                    // there.
                    nsoRet = rootNode;
                }
                else
                {
                    // The item is cast straight to Node; an item of another type, or an index
                    // outside NodeList, throws and ends in the catch, which answers with rootNode.
                    nsoRet = ((Node)item).NodeList[(int)childIndex];

                }
            }
            catch (Exception ex)
            {
                string strExp = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strExp + " in T2TDS.GetChild");
                nsoRet = rootNode;
            }
            return nsoRet;
        }
    }
}
