/*
 * Walks a backslash-separated folder path down a PST folder tree, reusing subfolders that exist
 * and adding missing ones, and opens an mbox file for reading. CreateFolderPath consumes strRoot
 * one segment at a time and leaves folderInfo on the last folder; OpenMboxReader keeps its stream
 * and reader in shared static fields and resets the mail counters.
 */
using System;
using System.IO;
using global::Aspose.Email.Storage.Pst;


namespace MacMBoxExport
{
    public partial class MailExporter
    {

        /// <summary>
        /// Both arguments change for the caller: with "A\B", folderInfo moves into A (found or
        /// added), strRoot becomes "B", then B is found or added and strRoot stays "B".
        /// </summary>
        public bool CreateFolderPath(ref FolderInfo folderInfo, ref String strRoot)
        {
            Int32 separatorIndex;
            try
            {

                //Initializing loop
                while (1 == 1)
                {
                    separatorIndex = strRoot.IndexOf(ConstantsDll.backSlash);
                    if (separatorIndex != -1)
                    {
                        //checking folder info has sub folder based on index
                        FolderInfo subFolder = folderInfo.GetSubFolder(strRoot.Substring(0, separatorIndex), false);

                        //checks sub folder exists or not based on names
                        if (subFolder == null)
                        {
                            folderInfo = folderInfo.AddSubFolder(strRoot.Substring(0, separatorIndex));
                        }
                        else
                        {
                            folderInfo = subFolder;
                        }
                        // Drops the handled segment and its separator so the next pass reads the
                        // remainder.
                        strRoot = strRoot.Remove(0, separatorIndex + 1);

                    }
                    else
                    {
                        FolderInfo subFolder = folderInfo.GetSubFolder(strRoot, false);

                        if (subFolder == null)
                        {
                            folderInfo = folderInfo.AddSubFolder(strRoot);
                            break;
                        }
                        else
                        {
                            folderInfo = subFolder;
                            break;
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // On failure both ref arguments may be left partway down the path.
                string strMessage = String.Format(ConstantsDll.One, e);
                LogDll.WriteErrorLog("Class1.cs^six^\n" + strMessage + "~");
                return false;
            }
        }
        public bool OpenMboxReader(string item)
        {
            // Overwrites any previously stored stream and reader.
            ConstantsDll.fileStreamObj = new FileStream(item, FileMode.Open, FileAccess.Read);
            ConstantsDll.MBoxSRObj = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(ConstantsDll.fileStreamObj, ConstantsDll.mboxLoadOptions);
            ConstantsDll.iExportedMailCount = 0;
            ConstantsDll.iTotalMailCount = 0;
            return true;
        }
    }
}
