/*
 * Creates PST output stores and fills in their folder trees. It also filters messages by a
 * configured date window and turns a message's headers into a list of target folder names. Results
 * go back through ref parameters: CreateExportStore sets the PersonalStorage, the destination path
 * and a starting FolderInfo, and EnsurePstFolderPath then moves a FolderInfo from that open store
 * deeper. Each method catches its own exceptions, logs them through LogDll with a message constant
 * specific to the failing step, and returns false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Email.Storage.Pst;




namespace MacMBoxExport
{
    public partial class MailExporter
    {
        #region  STEP 4
        /// <summary>
        /// Walks a backslash-separated path below folderInfo, reusing existing subfolders and
        /// creating missing ones, and leaves folderInfo on the deepest folder. Example: "A\B\C"
        /// resolves or creates A, then B inside A, then C inside B. Because folderInfo is replaced
        /// after each segment, a failure part way leaves it on the last folder reached while the
        /// method returns false.
        /// </summary>
        public bool EnsurePstFolderPath(ref Aspose.Email.Storage.Pst.FolderInfo folderInfo, string strRoot)
        {
            try
            {
                int i = 0;
                while (i != -1)
                {
                    // Finds the next separator; -1 means only the last segment is left, which is
                    // handled in the else branch and ends the loop.
                    i = strRoot.IndexOf(("\\").ToCharArray()[0]);
                    if (i != -1)
                    {
                        string tempFolder = strRoot.Substring(0, i);

                        Aspose.Email.Storage.Pst.FolderInfo selectSubFolder = folderInfo.GetSubFolder(tempFolder, true);
                        if (selectSubFolder == null)
                        {
                            folderInfo = folderInfo.AddSubFolder(tempFolder);
                        }
                        else
                        {
                            folderInfo = selectSubFolder;
                        }

                        // Drops the consumed segment and its separator so the next pass works on
                        // the rest of the path; strRoot is a local copy, so the caller's string is
                        // unchanged.
                        strRoot = strRoot.Remove(0, i + 1);
                    }
                    else
                    {
                        Aspose.Email.Storage.Pst.FolderInfo tempFolderInfo = folderInfo.GetSubFolder(strRoot, true);
                        if (tempFolderInfo == null)
                        {
                            folderInfo = folderInfo.AddSubFolder(strRoot);
                            break;
                        }
                        else
                        {
                            folderInfo = tempFolderInfo;
                            break;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Handle the exception
                string strMessage = string.Format(ConstantsDll.One, exp);
                LogDll.WriteErrorLog(ConstantsDll.LogPrefix + strMessage + ConstantsDll.Three);
                return false;
            }

            return true;
        }
        #endregion
            #region  STEP 7 
        /// <summary>
        /// Returns true only when the message's calendar date lies between ConstantsDll.nsDate1 and
        /// ConstantsDll.nsDate2, both ends inclusive. Any exception is logged and the method
        /// returns false.
        /// </summary>
        public bool CheckMessageSave(DateTime dtTimeMailMessage)
        {
            DateTime lDateValue;
            
            if( dtTimeMailMessage.ToString() != "1/1/1981 12:00:00 AM" )
            {
                lDateValue = dtTimeMailMessage;
            }
            else
            {
                lDateValue = dtTimeMailMessage;
            }
            
            try
            {
                // Rebuilding each value from year, month and day drops the time of day, so the
                // comparison is by date only. Example: with nsDate2 at 10:00 on a given day, a
                // message at 23:59 that same day still compares equal and is kept.
                DateTime dt1 = new DateTime(ConstantsDll.nsDate1.Year, ConstantsDll.nsDate1.Month, ConstantsDll.nsDate1.Day);
                DateTime dt3 = new DateTime(lDateValue.Year, lDateValue.Month, lDateValue.Day);
                if (DateTime.Compare(dt3, dt1) >= 0)
                {
                    DateTime dt2 = new DateTime(ConstantsDll.nsDate2.Year, ConstantsDll.nsDate2.Month, ConstantsDll.nsDate2.Day);
                    if (DateTime.Compare(dt3, dt2) <= 0)
                    {
                        return true;
                    }
                }   
            }
            catch (Exception exc)
            {
                string strMessage = string.Format(ConstantsDll.One, exc);
                LogDll.WriteErrorLog(ConstantsDll.LogPrefix + strMessage + ConstantsDll.ErrorLog21);
            }

            return false;
        }
        #endregion



        #region "STEP 9"
        /// <summary>
        /// Creates a Unicode PST file at a path that does not collide with an existing file. It
        /// sets the store display name to strDateTime and returns through folderInfo the folder
        /// that messages should go into. The flag chooses between two naming and folder layouts. On
        /// failure at any step it logs a step-specific error and returns false, and PSObj may
        /// already hold a created store if only the folder step failed.
        /// </summary>
        public bool CreateExportStore(bool bSelectedChcekBox1Val, ref Aspose.Email.Storage.Pst.FolderInfo folderInfo, ref string strDestFile, string strDestFilePath,
            ref Aspose.Email.Storage.Pst.PersonalStorage PSObj, string strDateTime, string strRootFolder, string DirectoryName,
            string tmp, string strPathCreate, string strFileNameWithoutExt)
        {
            if ((!bSelectedChcekBox1Val))
            {
                try
                {
                    int iSameNameCount = 1;
                    strDestFile = strDestFilePath + "/" + iSameNameCount.ToString() + ".pst";

                    // Tries 1.pst, 2.pst and so on in strDestFilePath until a name is free. The
                    // first pass rebuilds 1.pst before the counter moves on.
                    while (File.Exists(strDestFile))//if file exists
                    {
                        strDestFile = strDestFilePath + "/" + iSameNameCount.ToString() + ".pst";
                        iSameNameCount = iSameNameCount + 1;
                    }
                }
                catch (Exception exp)
                {
                    // Handle the exception
                    string strMessage = string.Format(ConstantsDll.One, exp);
                    LogDll.WriteErrorLog(ConstantsDll.LogPrefix + strMessage + ConstantsDll.ErrorLog22);
                    return false;
                }

                try
                {
                    PSObj = Aspose.Email.Storage.Pst.PersonalStorage.Create(strDestFile, FileFormatVersion.Unicode);
                    PSObj.Store.ChangeDisplayName(strDateTime);
                }
                catch (Exception exp)
                {
                    // Handle the exception
                    string strMessage = string.Format(ConstantsDll.One, exp);
                    LogDll.WriteErrorLog(ConstantsDll.LogPrefix + strMessage + ConstantsDll.ErrorLog23);
                    return false;
                }

                //Check folder .
                int i = 0;
                try
                {
                    // Starts from the new store's root and resolves strRootFolder as a
                    // '/'-separated path, using the same create-or-reuse walk as
                    // EnsurePstFolderPath but with '/' instead of '\'.
                    folderInfo = PSObj.RootFolder;

                    while (i != -1)
                    {
                        i = strRootFolder.IndexOf(("/").ToCharArray()[0]);
                        if (i != -1)
                        {
                            string tempFolder = strRootFolder.Substring(0, i);

                            Aspose.Email.Storage.Pst.FolderInfo selectSubFolder = folderInfo.GetSubFolder(tempFolder, true);
                            if (selectSubFolder == null)
                            {
                                folderInfo = folderInfo.AddSubFolder(tempFolder);
                            }
                            else
                            {
                                folderInfo = selectSubFolder;
                            }

                            strRootFolder = strRootFolder.Remove(0, i + 1);
                        }
                        else
                        {
                            Aspose.Email.Storage.Pst.FolderInfo tempFolderInfo = folderInfo.GetSubFolder(strRootFolder, true);
                            if (tempFolderInfo == null)
                            {
                                folderInfo = folderInfo.AddSubFolder(strRootFolder);
                                break;
                            }
                            else
                            {
                                folderInfo = tempFolderInfo;
                                break;
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Handle the exception
                    string strMessage = string.Format(ConstantsDll.One, exp);
                    LogDll.WriteErrorLog(ConstantsDll.LogPrefix + strMessage + ConstantsDll.ErrorLog24);
                    return false;
                }
            }
            
            if ((bSelectedChcekBox1Val))
            {
                try
                {
                    try
                    {
                        // With the flag set, the first candidate is strPathCreate/tmp.pst.
                        strDestFile = strPathCreate + "/" + tmp + ".pst";
                    }
                    catch (Exception exp)
                    {
                        // Handle the exception
                        string strMessage = string.Format(ConstantsDll.One, exp);
                        LogDll.WriteErrorLog(ConstantsDll.LogPrefix + strMessage + ConstantsDll.ErrorLog26);
                        return false;
                    }
                    int iSameName = 1;

                    // If that name is taken, numbered names are tried instead, built from
                    // strDestFilePath, strRootFolder and strFileNameWithoutExt rather than
                    // strPathCreate, starting at 1.pst.
                    while (File.Exists(strDestFile))  //#If Path and File Exists then 
                    {
                        strDestFile = strDestFilePath + "/" + strRootFolder + "/" + strFileNameWithoutExt + "/" + iSameName.ToString() + ".pst";
                        iSameName = iSameName + 1;//Increment the Value by 1
                    }
                }
                catch (Exception exp)
                {
                    // Handle the exception
                    string strMessage = string.Format(ConstantsDll.One, exp);
                    LogDll.WriteErrorLog(ConstantsDll.LogPrefix + strMessage + ConstantsDll.ErrorLog25);
                    return false;
                }

                try
                {
                    PSObj = Aspose.Email.Storage.Pst.PersonalStorage.Create(strDestFile, FileFormatVersion.Unicode);
                    PSObj.Store.ChangeDisplayName(strDateTime);
                    // In this layout the folder path is not walked: a single subfolder named tmp
                    // is added under the root, and it becomes the target folder.
                    folderInfo = PSObj.RootFolder.AddSubFolder(tmp);
                }
                catch (Exception exp)
                {
                    // Handle the exception
                    string strMessage = string.Format(ConstantsDll.One, exp);
                    LogDll.WriteErrorLog(ConstantsDll.LogPrefix + strMessage + ConstantsDll.ErrorLog27);
                    return false;
                }
            }
            return true;
        }
        #endregion


        #region STEP 10
        /// <summary>
        /// Appends folder names for a message to the caller's list and always returns true. If the
        /// message has an X-MAC-Receipt-Filename header, the label paths are taken from the values
        /// of the header named by ConstantsDll.Ten. Otherwise only ConstantsDll.DefaultLabelFolder
        /// is added.
        /// </summary>
        public bool ParseHeaderFolderPaths(Aspose.Email.MailMessage mailMessageObj, string item, ref List<string> ParsedPathFolderNames)
        {
            bool bFound = false;
            Aspose.Email.Mime.HeaderCollection headers = mailMessageObj.Headers;


            // Only checks whether the key exists; a lookup error on one index is ignored and the
            // scan goes on.
            for (int i1 = 0; i1 < headers.Count; i1++)
            {
                try
                {

                    if (headers.GetKey(i1) == "X-MAC-Receipt-Filename")
                    {
                        bFound = true;
                        break;
                    }
                }
                catch { }
            }

            try
            {
                if (bFound == true)
                {
                    string[] subArray = headers.GetValues(ConstantsDll.Ten);
                    // Steps by two, so only values at even positions (0, 2, 4…) are read. An error
                    // in one value skips just that value.
                    for (int i = 0; i < subArray.Length; i = i + 2)
                    {
                        try
                        {
                            string fullPath = subArray[i];
                            // Strips the Gmail label prefix and the Important, Unread, Archived
                            // and Opened marker labels, then trims, before splitting on '/'.
                            fullPath = fullPath.Replace(ConstantsDll.GmailLabelsHeaderPrefix, "");
                            fullPath = fullPath.Replace(ConstantsDll.GmailLabelImportant, "");
                            fullPath = fullPath.Replace(ConstantsDll.GmailLabelUnread, "");
                            fullPath = fullPath.Replace(ConstantsDll.GmailLabelArchived, "");
                            fullPath = fullPath.Replace(ConstantsDll.GmailLabelOpened, "");
                            fullPath = fullPath.Trim();
                            CheckEncodedFolder(ref fullPath);
                            // Splits on '/' and adds one entry per segment, each prefixed with
                            // item and ConstantsDll.LabelPathSeparator. Entries are not cumulative: "A/B/C"
                            // gives item+sep+"A", item+sep+"B", item+sep+"C".
                            while (true)
                            {
                                int index = fullPath.IndexOf(("/").ToCharArray()[0]);

                                if (index == -1)
                                {
                                    break;
                                }

                                string folderName = fullPath.Substring(0, index);

                                fullPath = fullPath.Remove(0, index + 1);

                                ParsedPathFolderNames.Add(item + ConstantsDll.LabelPathSeparator + folderName);
                            }

                            // Whatever remains after the last '/' is added as the final entry; a
                            // value without '/' gives exactly one entry.
                            ParsedPathFolderNames.Add(item + ConstantsDll.LabelPathSeparator + fullPath);
                        }
                        catch { }
                    }
                }
                else
                {
                    bFound = true;
                    ParsedPathFolderNames.Add(ConstantsDll.DefaultLabelFolder);
                }
            }
            catch
            {
                // On an outer failure, entries already added are discarded and the list is reset
                // to hold just the default label folder.
                if (ParsedPathFolderNames != null)
                {
                    ParsedPathFolderNames.Clear();
                }

                bFound = true;
                ParsedPathFolderNames.Add(ConstantsDll.DefaultLabelFolder);
            }


            return true;
        }
        #endregion
    }
}
