/*
 * Builds the second tab's outline tree from the entries of inputList and records each mbox file
 * and label path it accepts in inputMboxFilesList. Entries ending in "_D" are folders that are
 * walked recursively for mbox files, with FindNode and getSubDirInfo reusing existing directory
 * nodes so only missing levels are created; other entries are taken as single mbox files. Each
 * accepted file is read message by message with Aspose.Email's MboxrdStorageReader, and when its
 * first message carries an X-Gmail-Labels header, each distinct label path is hung below the
 * file's node through createTreeForSubDir. Tab2StopFlag is polled throughout to cancel, and tree
 * changes are followed by a RefreshTab2 posted to the main thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using AppKit;
using Aspose.Email.Storage.Mbox;
using Aspose.Email;

namespace MacMBoxExport
{
    public partial class ViewController: NSViewController
	{
        #region All Import to PST support functions

        /// <summary>
        /// Rebuilds the tree from scratch. Returns 0 when at least one mbox file was accepted, 2
        /// when none was, and 1 on a fatal error such as an exception while the directory
        /// enumeration advances or from FileInfo.Length on a single-file entry that no longer
        /// exists. Errors inside one folder file or one message are logged and skipped instead.
        /// </summary>
        public int FillDataforTab2()
        {
            // Running numbers passed to each folder, directory and file node built in this method;
            // they keep counting across all entries of inputList, and each folder or directory
            // node made here takes a fresh nodeNo.
            long nodeNo = 0;
            long nodeNo1 = 0;
            string folder1, search1;
            // Number of the current picked folder's node; each file's chain of new directory nodes
            // starts with nodeNo1 reset to it, so the first new directory under the folder names
            // the folder's number as its second value.
            long store_index = 0;
            // The current picked folder's node, from which a file's directories are built when
            // FindNode finds none of them.
            Node root11 = null;
            // Messages handled so far in the current file; zero means the first message is being
            // looked at, which decides whether the file is label-based.
            int counts = 0;
            try
            {
                // The tree and all the lists below are emptied first, so a repeated scan starts
                // from an empty outline instead of adding to the last one.
                nodeTree.NodeList.Clear();
                nodeTree.State = 2;
                
                inputMboxFilesList.Clear() ;
                inputListFullDirPath.Clear();
                inputListFinRoot.Clear();
                inputListFinFlag.Clear();
                inputListFinFlagInt.Clear();

                // Tracing the first folder: its node gets 102 and 101, after which nodeNo1 becomes
                // 102 and nodeNo 103, so the next directory node gets 103 and 102.
                nodeNo = 102;
                nodeNo1 = 101;
                // Entries ending in "_D" are folders and are handled in the first branch, which
                // ends with continue; every other entry falls through to the single-file handling.
                foreach (var changeStr in inputList)
                {
                    // The stop flag is checked per entry, per file and per message, so a stop
                    // takes effect at the next of these points and what was built so far stays in
                    // the tree.
                    if (Tab2StopFlag == 1)
                    {
                        break;
                    }
                    if (changeStr.EndsWith("_D", StringComparison.Ordinal))
                    {

                        // Drops the two-character marker: "/Users/u/Mail_D" becomes
                        // "/Users/u/Mail".
                        folder1 = changeStr.Remove(changeStr.Length - 2);
                        search1 = "*.*";
                        // The enumeration is lazy and includes every file in all subfolders; an
                        // exception raised while it advances is outside the per-file try below, so
                        // it reaches the outer catch and ends the whole scan with 1.
                        var files = Directory.EnumerateFiles(folder1, search1, SearchOption.AllDirectories);
                        // The folder's own node uses the full folder path as both name and path
                        // and is hung directly under nodeTree.
                        Node root1 = new Node(folder1, folder1, " ", nodeNo, nodeNo1, 1, false, "", 1,"");
                        if (root1 == null)
                        {
                            NSAlert alert = new NSAlert();
                            alert.AlertStyle = NSAlertStyle.Critical;
                            alert.Icon = NSImage.ImageNamed(NSImageName.Caution);
                            alert.MessageText = "Error";
                            alert.InformativeText = "Memory allocation error during dir1 Tree creation.";
                            alert.RunModal();
                            LogDll.WriteErrorLog("FileInfo: " + folder1 + " Memory allocation error in VC.FDFT2.001");
                            return 1;
                        }
                        // Parent link and NodeList membership are set together for every node,
                        // here and below.
                        root1.Parent = nodeTree;
                        root1.State = 2;
                        nodeTree.NodeList.Add(root1);
                        // The folder node took the number nodeNo; nodeNo1 now holds it and nodeNo
                        // moves on, so nodes created next point back to it.
                        nodeNo1 = nodeNo;
                        nodeNo++;
                        store_index = nodeNo1;
                        root11 = root1;
                        foreach (var taskitem in files)
                        {
                            try
                            {
                                // The status text and the redraw are handed to the main thread
                                // without waiting, so the scan keeps going while the label
                                // updates.
                                Tab2StatusUpdateStr = taskitem;
                                BeginInvokeOnMainThread(() =>
                                   {
                                       Tab2ScanInProgressStatusUpdate();
                                   }
                                );

                                if (Tab2StopFlag == 1)
                                {
                                    break;
                                }
                                FileInfo itemFi = new FileInfo(taskitem);
                                // A file qualifies when ".mbox" occurs anywhere in its name, in
                                // any case, or when it is named exactly "mbox". "Inbox.mbox" and
                                // "Inbox.MBOX.bak" pass, while "Mbox" does not, because the exact
                                // check is case-sensitive and that name has no dot before "mbox".
                                int nameFound = itemFi.Name.LastIndexOf(".mbox", StringComparison.CurrentCultureIgnoreCase);
                                int nameFound2 = -1;
                                if (itemFi.Name == "mbox")
                                {
                                    nameFound2 = 0;
                                }
                                // Empty files are skipped as well, so no node is made for them.
                                if ((nameFound == -1 && nameFound2 == -1) || itemFi.Length <= 0)
                                {
                                    continue;
                                }
                                // directFlag is set here and not changed again in this loop, so
                                // the branches below that test it take their else side, and
                                // inputStr1 stays empty.
                                bool directFlag = false;

                                string inputStr1 = "";

                                bFlagG = false;
                                string inputStr = taskitem;
                                string inputStr2 = inputStr.Substring(inputStr.Length - 10);
                                Node root3 = root1;
                                int foundLevel = 0;
                                // FindNode looks, below this folder's own node, for the deepest
                                // existing node that matches the file's relative directory parts.
                                // foundLevel reports how many leading parts already exist, so only
                                // the missing ones are created below.
                                int found = FindNode(ref root3, folder1, inputStr, ref foundLevel);

                                // root2 ends as the parent of the file node: the folder node when
                                // the file sits directly in the folder, otherwise the last
                                // directory node found or created below.
                                Node root2 = root1;

                                // Relative parts of the file's path: for folder "/a/Mail" and file
                                // "/a/Mail/x/y/Inbox.mbox" they are "x", "y" and "Inbox.mbox"; the
                                // last part is the file itself.
                                string[] subStr = getSubDirInfo(folder1, inputStr);
                                if (subStr == null)
                                {
                                    LogDll.WriteErrorLog("VC.FDFT2.002");
                                }
                                // When some leading directories already exist, only the levels
                                // from foundLevel up to the one before the file name are created.
                                // With "x" present and "y" missing, foundLevel is 1 and the loop
                                // makes just "y" under "x".
                                if (found == 1)
                                {
                                    // Each new chain restarts from the folder's number as its
                                    // first back-reference, then points each further node to the
                                    // one created before it.
                                    nodeNo1 = store_index;
                                    root2 = root3;
                                    for (int i = foundLevel; i < subStr.Length - 1; i++)
                                    {
                                        root2 = new Node(subStr[i], subStr[i], " ", nodeNo, nodeNo1, 1, directFlag, "", 1, inputStr1);
                                        if (root2 == null)
                                        {
                                            NSAlert alert = new NSAlert();
                                            alert.AlertStyle = NSAlertStyle.Critical;
                                            alert.Icon = NSImage.ImageNamed(NSImageName.Caution);
                                            alert.MessageText = "Memory allocation error during dir2 Tree creation.";
                                            alert.RunModal();
                                            LogDll.WriteErrorLog("FileInfo1: " + folder1 + "FileInfo2: " + inputStr + " Memory allocation error in VC.FDFT2.003");
                                            return 1;
                                        }
                                        root2.State = 2;
                                        root2.Parent = root3;
                                        root3.NodeList.Add(root2);
                                        nodeNo1 = nodeNo;
                                        nodeNo++;
                                        root3 = root2;
                                    }
                                }
                                else if (subStr != null)
                                {
                                    // No leading directory exists yet: starting from the folder
                                    // node, a node is made for each part until the part equal to
                                    // the file's name is reached, which ends the loop before a
                                    // node is made for it.
                                    nodeNo1 = store_index;
                                    root3 = root11;
                                    foreach (var item in subStr)
                                    {
                                        if (directFlag == true)
                                        {
                                            if (item == inputStr1)
                                            {
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (item == itemFi.Name)
                                            {
                                                break;
                                            }
                                        }
                                        root2 = new Node(item, item, " ", nodeNo, nodeNo1, 1, directFlag, "", 1, inputStr1);
                                        if (root2 == null)
                                        {
                                            NSAlert alert = new NSAlert();
                                            alert.AlertStyle = NSAlertStyle.Critical;
                                            alert.Icon = NSImage.ImageNamed(NSImageName.Caution);
                                            alert.MessageText = "Memory allocation error during dir3 Tree creation.";
                                            alert.RunModal();
                                            LogDll.WriteErrorLog("FileInfo1: " + folder1 + "FileInfo2: " + taskitem + " Memory allocation error in VC.FDFT2.004");
                                            return 1;
                                        }
                                        root2.State = 2;
                                        root2.Parent = root3;
                                        root3.NodeList.Add(root2);
                                        nodeNo1 = nodeNo;
                                        nodeNo++;
                                        root3 = root2;
                                    }
                                }
                                string nameStr = "";
                                string rootDir = "";
                                // rootDir becomes the picked folder's last name, with one trailing
                                // slash dropped first: "/a/Mail/" and "/a/Mail" both give "Mail".
                                // A folder path without any slash leaves rootDir empty.
                                string previousFolder1 = folder1;
                                int nameStart1 = folder1.LastIndexOf("/", StringComparison.Ordinal);
                                if (nameStart1 == (folder1.Length - 1))
                                {
                                    previousFolder1 = folder1.Remove(folder1.Length - 1);
                                    nameStart1 = previousFolder1.LastIndexOf("/", StringComparison.Ordinal);
                                }

                                if (nameStart1 != -1)
                                {
                                    rootDir = previousFolder1.Substring(nameStart1 + 1);
                                }

                                if (directFlag == true)
                                {
                                    nameStart1 = inputStr.LastIndexOf("/", StringComparison.Ordinal);
                                }
                                else
                                {
                                    // Index of the last slash in the file's full path; everything
                                    // before it is the file's directory.
                                    nameStart1 = taskitem.LastIndexOf("/", StringComparison.Ordinal);
                                }

                                if (nameStart1 != -1)
                                {
                                    if (directFlag == true)
                                    {
                                        nameStr = inputStr.Substring(0, nameStart1);
                                    }
                                    else
                                    {
                                        nameStr = taskitem.Substring(0, nameStart1);
                                    }
                                    // nameStr becomes the file's directory path starting from the
                                    // picked folder's name. For example, for "/a/Mail/x/mbox" with
                                    // rootDir "Mail", nameStr is "Mail/x". The name is taken at its
                                    // position in the picked folder's path, which the file's path
                                    // starts with.
                                    int start2 = previousFolder1.Length - rootDir.Length;
                                    nameStr = nameStr.Substring(start2);
                                }

                                // The file node is named by the bare file name and carries the
                                // full path; it is also the node below which this file's labels
                                // are hung.
                                string inputStr3 = itemFi.Name;
                                if (directFlag == true)
                                {
                                    inputStr3 = inputStr1;
                                }
                                Node root = null;
                                root = new Node(inputStr3, taskitem, nameStr, nodeNo, nodeNo1,
                                                    2, directFlag, "", 1, inputStr1);
                                if (root == null)
                                {
                                    NSAlert alert = new NSAlert();
                                    alert.AlertStyle = NSAlertStyle.Critical;
                                    alert.Icon = NSImage.ImageNamed(NSImageName.Caution);
                                    alert.MessageText = "Memory allocation error during dir4 Tree creation.";
                                    alert.RunModal();
                                    LogDll.WriteErrorLog(" Memory allocation error in VC.FDFT2.005");
                                    return 1;
                                }
                                root.State = 2;
                                root.Parent = root2;
                                root2.NodeList.Add(root);
                                // The file path is recorded here; the label handling below can add
                                // it again or add label paths, so the list can hold the same file
                                // more than once.
                                inputMboxFilesList.Add(taskitem);

                                BeginInvokeOnMainThread(() =>
                                    {
                                        RefreshTab2();
                                    }
                                );

                                // Label deduplication is per file: the set is emptied before each
                                // file is read, so the same label in two files appears under both.
                                defaultFolderDuplicateCheck.Clear();
                                using FileStream inStream = new FileStream(taskitem, FileMode.Open, FileAccess.Read);


                                /*Step 1 Just initialize the object*/
                                ConstantsDll.mboxLoadOptions = new MboxLoadOptions();

                                /*Step 2 you can use constructor to create object of Reader class*/
                                MboxrdStorageReader reader = new MboxrdStorageReader(inStream, ConstantsDll.mboxLoadOptions);

                                /*Step 3 Call the ReadNextMessage to create message object*/
                                MailMessage messageObject = reader.ReadNextMessage();
                                counts = 0;
                                // Reading continues until ReadNextMessage returns null, the stop
                                // flag is set or the first message shows the file has no labels.
                                while (messageObject != null)
                                {
                                    if (Tab2StopFlag == 1)
                                    {
                                        break;
                                    }
                                    try
                                    {
                                        bool headerLabelFlag = false;
                                        var headers = messageObject.Headers;
                                        // Looks for the header by exact, case-sensitive key; a
                                        // failure on one key is logged and the search moves to the
                                        // next.
                                        for (int i = 0; i < headers.Count; i++)
                                        {
                                            try
                                            {
                                                if (headers.GetKey(i) == "X-Gmail-Labels")
                                                {
                                                    headerLabelFlag = true;
                                                    break;
                                                }
                                            }
                                            catch (Exception Ex)
                                            {
                                                string errStr = string.Format(ConstantsDll.One, Ex);
                                                LogDll.WriteErrorLog(" " + errStr + " in VC.FDFT2.006");
                                            }
                                        }
                                        if (headerLabelFlag == true)
                                        {
                                            // A message may carry the header more than once, and
                                            // each value is parsed separately.
                                            var obj = headers.GetValues("X-Gmail-Labels");
                                            for (int i = 0; i < obj.Length; i++)
                                            {
                                                try
                                                {
                                                    string line = obj[i];
                                                    // Strips the header name and some fixed labels
                                                    // together with one adjoining comma.
                                                    // "Important,Work/Projects,Unread" becomes
                                                    // "Work/Projects"; "Archived" is only removed when a
                                                    // comma follows it, so a trailing ",Archived" stays
                                                    // as a label.
                                                    line = line.Replace("X-Gmail-Labels:", "");
                                                    line = line.Replace("Important,", "");
                                                    line = line.Replace(",Unread", "");
                                                    line = line.Replace("Archived,", "");
                                                    line = line.Trim();
                                                    Constants.class1Obj.CheckEncodedFolder(ref line);

                                                    // Splits the value at commas: each part before a
                                                    // comma is handled in this loop, and what is left
                                                    // after the last comma is handled after it.
                                                    // "Inbox,Work/Projects" gives "Inbox" here and
                                                    // "Work/Projects" below.
                                                    while (true)
                                                    {
                                                        int index1 = line.IndexOf(',', 0);
                                                        if (index1 == -1)
                                                        {
                                                            break;
                                                        }
                                                        string folderStr = line.Substring(0, index1);
                                                        // The label's bytes in Encoding.Default are read
                                                        // back as UTF-8 before the label is used; the
                                                        // single-file branch skips this step.
                                                        byte[] bytes = Encoding.Default.GetBytes(folderStr);
                                                        folderStr = Encoding.UTF8.GetString(bytes);

                                                        line = line.Remove(0, index1 + 1);
                                                        // A label already seen in this file is skipped,
                                                        // whether it came from this message or an earlier
                                                        // one.
                                                        if (defaultFolderDuplicateCheck.Contains(folderStr) == false)
                                                        {
                                                            string LName = "";
                                                            defaultFolderDuplicateCheck.Add(folderStr);
                                                            // A label with a slash is nested:
                                                            // createTreeForSubDir gets the label's last name and
                                                            // flag 2 and builds the missing parent levels
                                                            // itself. "Work/Projects" is passed as the path
                                                            // taskitem + "/Work/Projects" with LName "Projects".
                                                            int index2 = folderStr.LastIndexOf("/");
                                                            if (index2 != -1)
                                                            {
                                                                LName = folderStr.Substring(index2 + 1);
                                                                string inputStrToFunc1 = taskitem + "/" + folderStr;
                                                                createTreeForSubDir(taskitem, inputStrToFunc1, root, LName, itemFi.Name, nameStr, 2);

                                                            }
                                                            else
                                                            {
                                                                string inputStrToFunc1 = taskitem + "/" + folderStr;
                                                                // A label without a slash goes in with flag 1;
                                                                // createTreeForSubDir adds its node directly under
                                                                // the file node unless one with that name is there,
                                                                // and the block below adds a node here only when
                                                                // that call returns 2.
                                                                if (createTreeForSubDir(taskitem, inputStrToFunc1, root, folderStr, itemFi.Name, nameStr, 1) == 2)
                                                                {
                                                                    string filePath = taskitem + "/" + folderStr;
                                                                    // The label node is hung under the file node with 3
                                                                    // in the position where the file node has 2, and
                                                                    // with the file path plus "/" plus the label as its
                                                                    // path.
                                                                    Node root4 = new Node(folderStr, taskitem, nameStr, nodeNo, nodeNo1,
                                                                  3, directFlag, filePath, 1, inputStr1);
                                                                    if (root == null)
                                                                    {
                                                                        NSAlert alert = new NSAlert();
                                                                        alert.AlertStyle = NSAlertStyle.Critical;
                                                                        alert.Icon = NSImage.ImageNamed(NSImageName.Caution);
                                                                        alert.MessageText = "Memory allocation error during dir4 Tree creation.";
                                                                        alert.RunModal();
                                                                        LogDll.WriteErrorLog(" Memory allocation error in VC.FDFT2.007");
                                                                        return 1;
                                                                    }
                                                                    inputMboxFilesList.Add(taskitem);
                                                                    root4.State = 2;
                                                                    root4.Parent = root;
                                                                    root.NodeList.Add(root4);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // The text after the last comma, or the whole value
                                                    // when it has no comma, is the final label and goes
                                                    // through the same handling.
                                                    if (defaultFolderDuplicateCheck.Contains(line) == false)
                                                    {
                                                        string LName = "";
                                                        defaultFolderDuplicateCheck.Add(line);
                                                        int index2 = line.LastIndexOf("/");
                                                        if (index2 != -1)
                                                        {
                                                            LName = line.Substring(index2 + 1);
                                                            string inputStrToFunc1 = taskitem + "/" + line;
                                                            createTreeForSubDir(taskitem, inputStrToFunc1, root, LName, itemFi.Name, nameStr, 2);

                                                        }
                                                        else
                                                        {
                                                            string inputStrToFunc1 = taskitem + "/" + line;
                                                            if (createTreeForSubDir(taskitem, inputStrToFunc1, root, line, itemFi.Name, nameStr, 1) == 2)
                                                            {
                                                                string filePath = taskitem + "/" + line;
                                                                Node root4 = new Node(line, taskitem, nameStr, nodeNo, nodeNo1,
                                                              3, directFlag, filePath, 1, inputStr1);
                                                                if (root == null)
                                                                {
                                                                    NSAlert alert = new NSAlert();
                                                                    alert.AlertStyle = NSAlertStyle.Critical;
                                                                    alert.Icon = NSImage.ImageNamed(NSImageName.Caution);
                                                                    alert.MessageText = "Memory allocation error during dir4 Tree creation.";
                                                                    alert.RunModal();
                                                                    LogDll.WriteErrorLog(" Memory allocation error in VC.FDFT2.008");
                                                                    return 1;
                                                                }
                                                                inputMboxFilesList.Add(taskitem);
                                                                root4.State = 2;
                                                                root4.Parent = root;
                                                                root.NodeList.Add(root4);
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception Ex)
                                                {
                                                    // A failure on one header value is logged, and the
                                                    // next value of the same message is still parsed.
                                                    string errStr = string.Format(ConstantsDll.One, Ex);
                                                    LogDll.WriteErrorLog(" " + errStr + " in VC.FDFT2.009");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A first message without the label header marks the
                                            // whole file as not label-based, and reading the rest
                                            // of the file stops right away.
                                            if (counts == 0)
                                            {
                                                // The file node is marked through GFlag and break
                                                // leaves the message loop; a later message without
                                                // the header only skips the label parsing, and
                                                // reading goes on.
                                                root.GFlag = 0;
                                                break;
                                            }
                                        }
                                        // A redraw is posted after every message, which keeps the
                                        // outline in step while a large file is read.
                                        BeginInvokeOnMainThread(() =>
                                            {
                                                RefreshTab2();
                                            }
                                        );

                                        // counts only goes up after a message passed the header
                                        // check, so it stays zero until a first message has been
                                        // handled.
                                        counts++;
                                        try
                                        {
                                            // If reading fails, one more read is tried. When that
                                            // one also throws, the exception leaves this message's
                                            // catch below, which ends the reading of this file.
                                            messageObject = reader.ReadNextMessage();
                                        }
                                        catch (Exception Ex)
                                        {
                                            string errStr = string.Format(ConstantsDll.One, Ex);
                                            LogDll.WriteErrorLog(" " + errStr + " in VC.FDFT2.010");
                                            messageObject = reader.ReadNextMessage();
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        string errStr = string.Format(ConstantsDll.One, Ex);
                                        LogDll.WriteErrorLog(" " + errStr + " in VC.FDFT2.011");
                                        // Clearing the message ends the loop for this file; the
                                        // nodes already added for it remain, and the scan goes on
                                        // with the next file.
                                        messageObject = null;
                                    }
                                }
                            }
                            catch (Exception Ex)
                            {
                                // An error anywhere in one file is logged and the next file is
                                // taken; the file's node and any nodes made for it before the
                                // error stay in the tree.
                                string errStr = string.Format(ConstantsDll.One, Ex);
                                LogDll.WriteErrorLog(" " + errStr + " in VC.FDFT2.012");
                            }
                        }
                        // Folder entries end here, so the single-file handling below never sees
                        // them.
                        continue;
                    }
                    // Any other entry is one mbox file picked directly.
                    Tab2StatusUpdateStr = changeStr;
                    BeginInvokeOnMainThread(() =>
                            {
                                Tab2ScanInProgressStatusUpdate();
                            }
                     );

                    FileInfo itemFi1 = new FileInfo(changeStr);

                    // Here any name containing "mbox", in any case and without the dot, is
                    // accepted as long as the file is not empty. A missing file makes
                    // FileInfo.Length throw outside the inner try blocks, which ends the whole
                    // scan through the outer catch.
                    if (itemFi1.Name.LastIndexOf("mbox", StringComparison.CurrentCultureIgnoreCase) != -1 && itemFi1.Length > 0)
                    {
                        // nameStr becomes the name of the file's parent directory:
                        // "/a/Mail/Inbox.mbox" gives "Mail".
                        int nameStart = changeStr.LastIndexOf("/", StringComparison.Ordinal);

                        string nameStr = "";
                        if (nameStart != -1)
                        {
                            nameStr = changeStr.Substring(0, nameStart);
                            nameStart = nameStr.LastIndexOf("/", StringComparison.Ordinal);
                            if (nameStart != -1)
                            {
                                nameStr = nameStr.Substring(nameStart + 1);
                            }
                        }
                        // Unlike files found in a folder, this node is named by the full path and
                        // sits directly under nodeTree; it takes the current running numbers
                        // without moving them on.
                        Node root1 = new Node(changeStr, changeStr, nameStr, nodeNo, nodeNo1,
                                                        2, false, "", 1, "");
                        if (root1 == null)
                        {
                            NSAlert alert = new NSAlert();
                            alert.AlertStyle = NSAlertStyle.Critical;
                            alert.Icon = NSImage.ImageNamed(NSImageName.Caution);
                            alert.MessageText = "Memory allocation error during files Tree creation.";
                            alert.RunModal();
                            LogDll.WriteErrorLog(" Memory allocation error in VC.FDFT2.013");
                            return 1;
                        }
                        root1.State = 2;
                        root1.Parent = nodeTree;
                        nodeTree.NodeList.Add(root1);
                        // The file is recorded before reading, so it counts for the return value
                        // even when no message can be read.
                        inputMboxFilesList.Add(changeStr);
                        BeginInvokeOnMainThread(() =>
                            {
                                RefreshTab2();
                            }
                        );
                        defaultFolderDuplicateCheck.Clear();
                        using FileStream inStream = new FileStream(changeStr, FileMode.Open, FileAccess.Read);


                        /*Step 1 Just initialize the object*/
                        ConstantsDll.mboxLoadOptions = new MboxLoadOptions();

                        /*Step 2 you can use constructor to create object of Reader class*/
                        MboxrdStorageReader reader = new MboxrdStorageReader(inStream, ConstantsDll.mboxLoadOptions);

                        /*Step 3 Call the ReadNextMessage to create message object*/
                        MailMessage messageObject = reader.ReadNextMessage();

                        counts = 0;
                        // Set once any message carries a label header; it decides the GFlag
                        // marking after the loop.
                        int gmailFlag = 0;
                        while (messageObject != null)
                        {
                            if (Tab2StopFlag == 1)
                            {
                                break;
                            }
                            try
                            {
                                bool headerLabelFlag = false;
                                var headers = messageObject.Headers;
                                for (int i = 0; i < headers.Count; i++)
                                {
                                    try
                                    {
                                        if (headers.GetKey(i) == "X-Gmail-Labels")
                                        {
                                            headerLabelFlag = true;
                                            break;
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        string errStr = string.Format(ConstantsDll.One, Ex);
                                        LogDll.WriteErrorLog(" " + errStr + " in VC.FDFT2.006");
                                    }
                                }
                                if (headerLabelFlag == true)
                                {
                                    gmailFlag = 1;
                                    var obj = headers.GetValues("X-Gmail-Labels");
                                    for (int i = 0; i < obj.Length; i++)
                                    {
                                        try
                                        {
                                            string line = obj[i];
                                            line = line.Replace("X-Gmail-Labels:", "");
                                            line = line.Replace("Important,", "");
                                            line = line.Replace(",Unread", "");
                                            line = line.Replace("Archived,", "");
                                            line = line.Trim();
                                            Constants.class1Obj.CheckEncodedFolder(ref line);

                                            while (true)
                                            {
                                                int index1 = line.IndexOf(',', 0);
                                                if (index1 == -1)
                                                {
                                                    break;
                                                }
                                                // Here the label text is used as read, without the
                                                // byte round trip the folder branch applies.
                                                string folderStr = line.Substring(0, index1);
                                                line = line.Remove(0, index1 + 1);
                                                if (defaultFolderDuplicateCheck.Contains(folderStr) == false)
                                                {
                                                    string LName = "";
                                                    defaultFolderDuplicateCheck.Add(folderStr);
                                                    int index2 = folderStr.LastIndexOf("/");
                                                    if (index2 != -1)
                                                    {
                                                        LName = folderStr.Substring(index2 + 1);
                                                        string inputStrToFunc1 = changeStr + "/" + folderStr;
                                                        // Nested label: the missing parent levels and the
                                                        // leaf are built under the file node, as for files
                                                        // found in a folder.
                                                        createTreeForSubDir(changeStr, inputStrToFunc1, root1, LName, itemFi1.Name, nameStr, 2);

                                                    }
                                                    else
                                                    {
                                                        string inputStrToFunc1 = changeStr + "/" + folderStr;
                                                        // Top-level label: added under the file node by
                                                        // createTreeForSubDir, with the block below running
                                                        // only when it returns 2.
                                                        if (createTreeForSubDir(changeStr, inputStrToFunc1, root1, folderStr, itemFi1.Name, nameStr, 1) == 2)
                                                        {
                                                            string filePath = changeStr + "/" + folderStr;
                                                            Node root4 = new Node(folderStr, changeStr, nameStr, nodeNo, nodeNo1,
                                                          3, false, filePath, 1, "");
                                                            if (root4 == null)
                                                            {
                                                                NSAlert alert = new NSAlert();
                                                                alert.AlertStyle = NSAlertStyle.Critical;
                                                                alert.Icon = NSImage.ImageNamed(NSImageName.Caution);
                                                                alert.MessageText = "Memory allocation error during dir4 Tree creation.";
                                                                alert.RunModal();
                                                                LogDll.WriteErrorLog(" Memory allocation error in VC.FDFT2.007");
                                                                return 1;
                                                            }
                                                            inputMboxFilesList.Add(changeStr);
                                                            root4.State = 2;
                                                            root4.Parent = root1;
                                                            root1.NodeList.Add(root4);
                                                        }
                                                    }
                                                }
                                            }
                                            // The rest after the last comma is the final label.
                                            if (defaultFolderDuplicateCheck.Contains(line) == false)
                                            {
                                                string LName = "";
                                                defaultFolderDuplicateCheck.Add(line);
                                                int index2 = line.LastIndexOf("/");
                                                if (index2 != -1)
                                                {
                                                    LName = line.Substring(index2 + 1);
                                                    string inputStrToFunc1 = changeStr + "/" + line;
                                                    createTreeForSubDir(changeStr, inputStrToFunc1, root1, LName, itemFi1.Name, nameStr, 2);

                                                }
                                                else
                                                {
                                                    string inputStrToFunc1 = changeStr + "/" + line;
                                                    if (createTreeForSubDir(changeStr, inputStrToFunc1, root1, line, itemFi1.Name, nameStr, 1) == 2)
                                                    {
                                                        string filePath = changeStr + "/" + line;
                                                        Node root4 = new Node(line, changeStr, nameStr, nodeNo, nodeNo1,
                                                      3, false, filePath, 1, "");
                                                        if (root1 == null)
                                                        {
                                                            NSAlert alert = new NSAlert();
                                                            alert.AlertStyle = NSAlertStyle.Critical;
                                                            alert.Icon = NSImage.ImageNamed(NSImageName.Caution);
                                                            alert.MessageText = "Memory allocation error during dir4 Tree creation.";
                                                            alert.RunModal();
                                                            LogDll.WriteErrorLog(" Memory allocation error in VC.FDFT2.008");
                                                            return 1;
                                                        }
                                                        inputMboxFilesList.Add(changeStr);
                                                        root4.State = 2;
                                                        root4.Parent = root1;
                                                        root1.NodeList.Add(root4);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception Ex)
                                        {
                                            string errStr = string.Format(ConstantsDll.One, Ex);
                                            LogDll.WriteErrorLog(" " + errStr + " in VC.FDFT2.009");
                                        }
                                    }
                                }
                                else
                                {
                                    // A first message without the header ends the reading;
                                    // gmailFlag is still 0, so the file node gets marked after the
                                    // loop.
                                    if (counts == 0)
                                    {
                                        break;
                                    }
                                }

                                BeginInvokeOnMainThread(() =>
                                {
                                    RefreshTab2();
                                }
                                );

                                counts++;
                                try
                                {
                                    // If reading fails, one more read is tried; a second failure
                                    // is caught below and ends this file's loop.
                                    messageObject = reader.ReadNextMessage();
                                }
                                catch (Exception Ex)
                                {
                                    string errStr = string.Format(ConstantsDll.One, Ex);
                                    LogDll.WriteErrorLog(" " + errStr + " in VC.FDFT2.010");
                                    messageObject = reader.ReadNextMessage();
                                }
                            }
                            catch (Exception Ex)
                            {
                                string errStr = string.Format(ConstantsDll.One, Ex);
                                LogDll.WriteErrorLog(" " + errStr + " in VC.FDFT2.011");
                                // Clearing the message ends the loop for this file; the nodes
                                // built so far stay.
                                messageObject = null;
                            }
                        }
                        // GFlag is set to 0 when no message carried labels, including a file whose
                        // first read returns no message at all, which the folder branch leaves
                        // unmarked.
                        if (gmailFlag == 0)
                        {
                            root1.GFlag = 0;
                        }
                    }
                }
                // Zero accepted files returns 2, whether no entry qualified or the stop flag ended
                // the scan first.
                if (inputMboxFilesList.Count == 0)
                {
                    return 2;
                }
            }
            catch (Exception Ex)
            {
                string errStr = string.Format(ConstantsDll.One, Ex);
                LogDll.WriteErrorLog(" " + errStr + " in VC.FDFT2.020");
                // Any exception that escapes the inner handlers ends the scan with 1; nodes
                // already added stay in nodeTree.
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Adds one label path below a mailbox file node. newStr is the file path, item is newStr +
        /// "/" + the label path, tempObj the file node, LName the label's last name, strRootG the
        /// directory text stored on each new node, and flag 1 for a top-level label or 2 for a
        /// nested one. Returns 0 after adding the label, 1 when it is already present or on an
        /// error, and 2 when FindNode leaves no node and flag is 1.
        /// </summary>
        public int createTreeForSubDir(string newStr, string item, Node tempObj, string LName, string FName, string strRootG, int flag)
        {
            try
            {

                Node root = tempObj;
                int foundLevel = 0;
                // FindNode matches the label's parent levels against existing children of the file
                // node. For "Work/Projects" with "Work" present, root becomes that node and
                // foundLevel 1; with "Work" missing, root is left null and found is 0. A top-level
                // label has no parent levels, so root stays the file node.
                int found = FindNode(ref root, newStr, item, ref foundLevel);
                if (root == null && flag == 1)
                {
                    return 2;
                }
                try
                {
                    // nameFound1 below is the label's last name, the text after the last slash of
                    // item.
                    int nameFound = item.LastIndexOf("/");
                    if (nameFound != -1)
                    {
                        string nameFound1 = item.Substring(nameFound + 1);
                        try
                        {
                            // If every parent segment matched and the node found (the mailbox
                            // node for a top-level label) already has a child named as the
                            // label's last segment, the label is present and nothing is added.
                            if (foundLevel == getSubDirInfo(newStr, item).Length - 1 && root.leaf.Any(x => x.Name == nameFound1))
                            {
                                // A label already present returns 1 before anything is built; for
                                // a top-level label the check compares foundLevel 0 with one part,
                                // so it looks at the file node's own children.
                                return 1;
                            }
                        }
                        catch (Exception Ex)
                        {
                            string errStr = string.Format(ConstantsDll.One, Ex);
                            LogDll.WriteErrorLog(" " + errStr + " in VC.CTFSD.001");
                        }
                    }
                }
                catch (Exception Ex)
                {
                    string errStr = string.Format(ConstantsDll.One, Ex);
                    LogDll.WriteErrorLog(" " + errStr + " in VC.CTFSD.002");
                }
                Node root1 = null;
                Node root2 = null;

                // The label's parts relative to the file path, e.g. "Work" and "Projects"; null
                // only when item is not longer than newStr plus a slash, in which case nothing is
                // added.
                string[] subStr = getSubDirInfo(newStr, item);
                if (subStr == null)
                {
                    return 1;
                }
                // Some parent levels exist: the missing ones from foundLevel up to the one before
                // the leaf are created, each under the previous, starting at the deepest match.
                if (found == 1)
                {
                    root2 = root;
                    root1 = root;
                    for (int i = foundLevel; i < subStr.Length - 1; i++)
                    {
                        int nameFound = -1;
                        // filePath is the label path cut just after this segment, which starts
                        // after the path of the node it goes under.
                        nameFound = root2.SubDir.Length + 1;
                        // With the parent's path "/m/a.mbox/A" (11 characters) and part "B", the
                        // length is 11 + 1 + 1, giving "/m/a.mbox/A/B".
                        string filePath = item.Substring(0, nameFound + subStr[i].Length);

                        // Label directory nodes are made with the file path as their path, 11 in
                        // both number positions, 3 in the position where file nodes have 2, and
                        // the cut label path; none of them is added to inputMboxFilesList.
                        root1 = new Node(subStr[i], newStr, strRootG, 11, 11,
                                                    3, false, filePath, 1, "");
                        if (root1 == null)
                        {
                            LogDll.WriteErrorLog("FileInfo1: " + newStr + "FileInfo2: " + item + " Memory allocation error in VC.CTFSD.001");
                            return 1;
                        }
                        root1.State = 2;
                        root1.Parent = root2;
                        root2.NodeList.Add(root1);
                        root2 = root1;
                    }
                }
                else
                {
                    // No parent level exists: root1 starts as root, which is the file node for a
                    // top-level label, and is reassigned as each node is made, so after the loop
                    // it is the parent the leaf goes under. For "Work/Projects" with nothing
                    // present, "Work" is created, and at "Projects" the loop stops.
                    root1 = root;
                    root2 = tempObj;
                    foreach (var item1 in subStr)
                    {
                        // The path of the node this segment goes under.
                        string parentPath = root2 == tempObj ? newStr : root2.SubDir;
                        // The loop stops at the leaf: a part equal to the label's last name whose
                        // full path, built from its parent's path, is the whole item.
                        if (item1 == LName && parentPath + "/" + item1 == item)
                        {
                            break;
                        }
                        int nameFound = -1;
                        nameFound = parentPath.Length + 1;
                        // filePath cuts item just after this part: with newStr "/m/a.mbox" and
                        // part "Work", the length is 9 + 1 + 4, giving "/m/a.mbox/Work".
                        string filePath = item.Substring(0, nameFound + item1.Length);

                        root1 = new Node(item1, newStr, strRootG, 11, 11,
                                                    3, false, filePath, 1, "");
                        if (root1 == null)
                        {
                            LogDll.WriteErrorLog("FileInfo1: " + newStr + "FileInfo2: " + item + " Memory allocation error in VC.CTFSD.002");
                            return 1;
                        }
                        root1.State = 2;
                        root1.Parent = root2;
                        root2.NodeList.Add(root1);
                        root2 = root1;
                    }
                }
                string nameStr = "";
                string previousDir = newStr;
                int lastIndex = newStr.LastIndexOf("/", StringComparison.Ordinal);
                if (lastIndex == (newStr.Length - 1))
                {
                    previousDir = newStr.Remove(newStr.Length - 1);
                    lastIndex = previousDir.LastIndexOf("/", StringComparison.Ordinal);
                }
                if (lastIndex != -1)
                {
                    nameStr = previousDir.Substring(lastIndex + 1);
                }
                lastIndex = item.LastIndexOf("/", StringComparison.Ordinal);
                if (lastIndex != -1)
                {
                    string rootDir = item.Substring(0, lastIndex);
                    lastIndex = rootDir.LastIndexOf(nameStr, StringComparison.Ordinal);
                    rootDir.Substring(lastIndex);
                }

                // The leaf is named by the text after item's last slash, and filePath1 runs from
                // the start of item through the last occurrence of that name, which is all of
                // item: "/m/a.mbox/Work/Projects" stays whole.
                FileInfo itemFi = new FileInfo(item);
                int fileStart = -1;
                fileStart = item.LastIndexOf(itemFi.Name);
                string filePath1 = item.Substring(0, fileStart + itemFi.Name.Length);
                Node root3 = new Node(itemFi.Name, newStr, strRootG, 11, 11,
                                            3, false, filePath1, 1, "");
                if (root3 == null)
                {
                    LogDll.WriteErrorLog(" Memory allocation error in VC.CTFSD.003");
                    return 1;
                }
                // Each label leaf is recorded as file path plus label path, next to the plain file
                // paths in the same list.
                inputMboxFilesList.Add(item);
                root3.State = 2;
                // root1 is the deepest parent found or created, or the file node for a top-level
                // label.
                root3.Parent = root1;
                root1.NodeList.Add(root3);
            }
            catch (Exception Ex)
            {
                // Errors are logged and reported as 1, the same value as a label already present;
                // nodes already created stay attached.
                string errStr = string.Format(ConstantsDll.One, Ex);
                LogDll.WriteErrorLog(" " + errStr + " in VC.CTFSD.003");
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns the parts of file below root, split on "/". file must begin with root followed
        /// by one separator: root "/a/Mail" and file "/a/Mail/x/Inbox.mbox" give "x" and
        /// "Inbox.mbox". Only the length of root is used, not its text; when file is too short to
        /// remove that many characters, the error is logged and null returned.
        /// </summary>
        public string[] getSubDirInfo(string root, string file)
        {
            try
            {
                string str = file.Remove(0, root.Length + 1);
                return (str.Split('/'));
            }
            catch (Exception Ex)
            {
                string errStr = string.Format(ConstantsDll.One, Ex);
                LogDll.WriteErrorLog(" " + errStr + " in VC.getSubDirInfo func");
                return null;
            }
        }

        /// <summary>
        /// Like FindNode, but with FName prepended as the first part and each part looked up with
        /// searchFolder, which searches the whole subtree of the previous match, that match
        /// included, rather than its direct children. For parts "Inbox.mbox", "Work", "Projects"
        /// the first two are searched; the result is 1 with node set to the deepest match when at
        /// least one part matched, otherwise 0 with node null.
        /// </summary>
        public int FindNodeForDefaultFolder(ref Node node, string root, string folder, ref int foundLevel, string FName)
        {
            try
            {
                string str = folder.Remove(0, root.Length + 1);
                str = FName + "/" + str;
                var array = str.Split('/');
                int arrayLength = array.Length;
                int found = 0;
                int j = 0;
                foundLevel = 0;
                Node prevNode = null;
                // The last part is the leaf and is never searched, so a single-part path gives 0
                // and leaves node unchanged.
                for (; j < (arrayLength - 1); ++j)
                {
                    found = 0;
                    node = searchFolder(node, array[j], ref found);
                    if (node == null)
                    {
                        found = 0;
                        break;
                    }
                    prevNode = node;
                    foundLevel = foundLevel + 1;
                }
                if (foundLevel > 0)
                {
                    node = prevNode;
                    return 1;
                }
                return 0;
            }
            catch (Exception Ex)
            {
                string errStr = string.Format(ConstantsDll.One, Ex);
                LogDll.WriteErrorLog(" " + errStr + " in VC.FindNode func");
                return 0;
            }
        }

        /// <summary>
        /// Walks the parts of folder relative to root, except the last one, which is the file or
        /// leaf. Each part is searched among the direct children of the previous match, and the
        /// method returns 1 with node set to the deepest match when at least one part matched. On a
        /// miss, node is left null but foundLevel still counts the earlier matches.
        /// </summary>
        public int FindNode(ref Node node, string root, string folder, ref int foundLevel)
        {
            try
            {
                // Only the length of root is used to cut folder; a root at least as long as folder
                // makes Remove throw, which is logged and gives 0. foundLevel is reset first, so a
                // caller's value never carries over.
                string str = folder.Remove(0, root.Length + 1);
                var array = str.Split('/');
                int arrayLength = array.Length;
                int j = 0;
                foundLevel = 0;
                Node prevNode = null;
                for (; j < (arrayLength - 1); ++j)
                {
                    // Only the direct children are searched, so a same-named node deeper down
                    // (another folder's, or a label's) is not taken as the next level.
                    node = node.leaf.FirstOrDefault(x => x.Name == array[j]);
                    if (node == null)
                    {
                        break;
                    }
                    prevNode = node;
                    foundLevel = foundLevel + 1;
                }
                if (foundLevel > 0)
                {
                    node = prevNode;
                    return 1;
                }
                return 0;
            }
            catch (Exception Ex)
            {
                string errStr = string.Format(ConstantsDll.One, Ex);
                LogDll.WriteErrorLog(" " + errStr + " in VC.FindNode func");
                return 0;
            }
        }

        /// <summary>
        /// Depth-first, in child order, returns the first node named folder, checking the given
        /// node itself before its children, and sets found to 1. found must be 0 on entry: a 1
        /// coming in makes the first child's result, even null, be returned at once. A null node or
        /// no match gives null and leaves found alone.
        /// </summary>
        public Node searchFolder(Node node, string folder, ref int found)
        {
            try
            {
                if (node == null)
                {
                    return null;
                }
                // Names are compared exactly and case-sensitively.
                if (node.Name == folder)
                {
                    found = 1;
                    return node;
                }
                if (node.HasChildren)
                {
                    foreach (var item in node.leaf)
                    {
                        Node node1 = searchFolder(item, folder, ref found);
                        if (found == 1)
                        {
                            return node1;
                        }
                    }
                }
                return null;
            }
            catch (Exception Ex)
            {
                string errStr = string.Format(ConstantsDll.One, Ex);
                LogDll.WriteErrorLog(" " + errStr + " in VC.searchFolder func");
                return null;
            }

        }

        /// <summary>
        /// Reloads the outline and expands three levels: nodeTree, its children and their children;
        /// deeper levels are not expanded here.
        /// </summary>
        public void RefreshTab2()
        {
            try
            {
                Tab2Table.ReloadData();
                // Passing false expands only the item itself, not its descendants, so each level
                // is expanded explicitly below.
                Tab2Table.ExpandItem(nodeTree, false);
                if (nodeTree.HasChildren)
                {
                    foreach (var item in nodeTree.leaf)
                    {
                        Tab2Table.ExpandItem(item, false);
                        if (item.HasChildren)
                        {
                            foreach (var item1 in item.leaf)
                            {
                                Tab2Table.ExpandItem(item1, false);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                string errStr = string.Format(ConstantsDll.One, Ex);
                // The message .NET gives when a collection changes during a foreach is not logged;
                // such a change during this walk is left silent, and a later refresh redraws the
                // tree.
                if (errStr.IndexOf("Collection was modified") == -1)
                {
                    LogDll.WriteErrorLog(" " + errStr + " in VC.RT2.01");
                }
            }
        }

        #endregion 
    }
}
