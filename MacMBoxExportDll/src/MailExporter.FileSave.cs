/*
 * Exports one mail message at a time, holding it in the shared static field
 * ConstantsDll.mailMessageObj. ReadNextMessage fills that field from the MBox reader in
 * ConstantsDll.MBoxSRObj, and AddToPstFolder and the SaveAs methods then write that same object
 * out, so a read must succeed before any of them is called. The two unique-name methods build a
 * file path that does not clash with existing files by appending counters and trimming long paths.
 * They then test the path by creating and deleting a placeholder, and fall back to a name built
 * from the exported-mail count. Save and read failures are reported as false rather than thrown,
 * while both naming methods always return true.
 */
using System;
using Support;

namespace MacMBoxExport
{
    public partial class MailExporter
    {
        /// <summary>
        /// Replaces the shared message with the next one from the reader. If the reader throws, the
        /// field keeps the previous message and false is returned. A null result makes the encoding
        /// line throw, which also returns false.
        /// </summary>
        public bool ReadNextMessage()
        {
            try
            {
                ConstantsDll.mailMessageObj = ConstantsDll.MBoxSRObj.ReadNextMessage();
                // Sets UTF-8 on the loaded message so that every later save or conversion encodes
                // the body text as UTF-8.
                ConstantsDll.mailMessageObj.BodyEncoding = System.Text.Encoding.UTF8;
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only AddMessage is called on folderInfo. Any failure in the MAPI conversion or in
        /// AddMessage returns false.
        /// </summary>
        public bool AddToPstFolder(ref Aspose.Email.Storage.Pst.FolderInfo folderInfo)
        {
            try
            {
                // Converts with Unicode format, so non-ASCII text keeps its characters inside the
                // PST.
                // The MAPI copy is only needed until AddMessage has stored it, and is released
                // when it throws too.
                using Aspose.Email.Mapi.MapiMessage MapiMessageObj = Aspose.Email.Mapi.MapiMessage.FromMailMessage(ConstantsDll.mailMessageObj, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);

                //AddMessage return message unique identifier
                folderInfo.AddMessage(MapiMessageObj);
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works like ResolveUniqueFileName, but the extensions, length limit, separators and counter
        /// steps come from the constant tables. It also always returns true.
        /// </summary>
        public bool PrepareUniqueFileName(ref string strActualFileName, string strPathCreate, string strFileSavingName, string strDestFilePath, string strMBoxFileName, int fileType)
        {
            int k = 1;
            string extension = string.Empty;

            // The extension is picked by separate ifs compared against table values. A fileType
            // that matches none leaves the extension empty.
            if (fileType == IntConstants.GetInt(2717))
            {
                extension = StringTable.GetString(11035);
            }
            if (fileType == IntConstants.GetInt(2721))
            {
                extension = StringTable.GetString(4132);
            }
            if (fileType == IntConstants.GetInt(2725))
            {
                extension = StringTable.GetString(11044);
            }
            if (fileType == IntConstants.GetInt(2729))
            {
                extension = StringTable.GetString(11055);
            }
            if (fileType == IntConstants.GetInt(2733))
            {
                extension = StringTable.GetString(11066);
            }
            if (fileType == IntConstants.GetInt(2737))
            {
                extension = StringTable.GetString(11075);
            }
            try
            {
                // Each candidate is rebuilt from its parts rather than from the clashing name: the
                // directory, a separator, the base name, a second separator, then counter 1, 2, 3
                // and so on until no file exists.
                while (System.IO.File.Exists(strActualFileName))
                {
                    strActualFileName = strPathCreate + StringTable.GetString(2879) + strFileSavingName + StringTable.GetString(3785) + k.ToString() + extension;
                    k = k + 1;
                }
                // A path longer than the table limit is cut with Remove and gets the extension
                // again. The counter then restarts at a table value and grows by a table step
                // instead of by one.
                if (strActualFileName.Length > IntConstants.GetInt(2773))
                {
                    string temp = "";
                    temp = strActualFileName.Remove(IntConstants.GetInt(2777), strActualFileName.Length - IntConstants.GetInt(2781));
                    strActualFileName = temp;
                    strActualFileName = strActualFileName + extension;
                    k = IntConstants.GetInt(2785);
                    while (System.IO.File.Exists(strActualFileName))
                    {
                        strActualFileName = temp + StringTable.GetString(3785) + k.ToString() + extension;
                        k = k + IntConstants.GetInt(2789);
                    }
                }
                // Creating and closing the file shows the path can be written. The placeholder is
                // deleted so the caller gets only a free name. If the file is not there
                // afterwards, the name falls back to the exported count plus a table offset.
                System.IO.File.Create(strActualFileName).Close();
                if (System.IO.File.Exists(strActualFileName))
                {
                    System.IO.File.Delete(strActualFileName);
                }
                else
                {
                    int No = ConstantsDll.iExportedMailCount;
                    No = No + IntConstants.GetInt(2793);
                    strActualFileName = strDestFilePath + StringTable.GetString(2879) + strMBoxFileName + StringTable.GetString(2879) + No.ToString() + extension;
                }
            }
            catch (Exception ex)
            {
                // Errors from the probe, such as an invalid path, end up here. The fallback name
                // is still set and true is still returned, so the caller cannot tell this case
                // apart.
                string exceptionMessage = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog("Message " + 
                    " could not be created and will be skipped from " 
                    + "exportation process. As MBox file format supports " 
                    + "converting" + exceptionMessage + "PST and EML file formats only.");
                int No = ConstantsDll.iExportedMailCount;
                No = No + IntConstants.GetInt(2825);
                strActualFileName = strDestFilePath + StringTable.GetString(2879) + strMBoxFileName + StringTable.GetString(2879) + No.ToString() + extension;
            }
            return true;
        }

        /// <summary>
        /// Numbered candidates are built under temp, not strPathCreate. Separators and limits are
        /// written as literals here.
        /// </summary>
        public bool ResolveUniqueFileName(ref string strActualFileName, string strPathCreate, string strFileSavingName, string strDestFilePath, string strMBoxFileName, string temp, int fileType)
        {
            int k = 1;
            string extension = string.Empty;
            // Known types give 3 → .msg, 9 → .pst, 1 → .mbox, 5 → .eml and 6 → .html, plus one
            // table-driven type. Any other fileType gets no extension.
            if (fileType == 3)
            {
                extension = ".msg";
            }
            if (fileType == IntConstants.GetInt(2869))
            {
                extension = StringTable.GetString(4132);
            }
            if (fileType == 9)
            {
                extension = ".pst";
            }
            if (fileType == 1)
            {
                extension = ".mbox";
            }
            if (fileType == 5)
            {
                extension = ".eml";
            }
            if (fileType == 6)
            {
                extension = ".html";
            }
            try
            {
                // Example: if temp is "out" and the base name is "a" with fileType 5, the
                // candidates are "out/a" + separator + "1.eml", then "…2.eml", until one is free.
                while (System.IO.File.Exists(strActualFileName))
                {
                    strActualFileName = temp + "/" + strFileSavingName + StringTable.GetString(3785) + k.ToString() + extension;
                    k = k + 1;
                }
                // Remove keeps only the first 255 characters, and the extension is added after
                // that. A 300-character path becomes 255 characters plus ".eml", which is 259.
                // Clashes are then tried with counters 2, 4, 6 and so on.
                if (strActualFileName.Length > 255)
                {
                    string temp1 = "";
                    temp1 = strActualFileName.Remove(255, strActualFileName.Length - 255);
                    strActualFileName = temp1;
                    strActualFileName = strActualFileName + extension;
                    k = 2;
                    while (System.IO.File.Exists(strActualFileName))
                    {
                        strActualFileName = temp1 + StringTable.GetString(3785) + k.ToString() + extension;
                        k = k + 2;
                    }
                }
                // Applies the same create-then-delete probe as PrepareUniqueFileName.
                System.IO.File.Create(strActualFileName).Close();
                if (System.IO.File.Exists(strActualFileName))
                {
                    System.IO.File.Delete(strActualFileName);
                }
                else
                {
                    int No = ConstantsDll.iExportedMailCount;
                    No = No + 9;
                    // Example: with 40 mails already exported, the fallback is
                    // destination\mboxname\49 plus the extension, using backslash separators.
                    strActualFileName = strDestFilePath + @"\" + strMBoxFileName + @"\" + No.ToString() + extension;
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog("Message " + " could not be created and will be skipped from " + "exportation process. As MBox file format supports " + "converting " + exceptionMessage + " PST and EML file formats only.");
                int No = ConstantsDll.iExportedMailCount;
                No = No + 1;
                // With 40 exported, the name here is destination/mboxname/41 plus the extension.
                // This uses forward slashes and an offset of 1, unlike the non-exception fallback.
                strActualFileName = strDestFilePath + "/" + strMBoxFileName + "/" + No.ToString() + extension;
            }
            return true;
        }

        public bool SaveAsMsg(string strActualFileName)
        {
            try
            {
                // Writes the shared message in MSG format and returns false on any exception.
                ConstantsDll.mailMessageObj.Save(strActualFileName, Aspose.Email.SaveOptions.DefaultMsg);
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        public bool SaveAsEml(string strActualFileName)
        {
            try
            {
                ConstantsDll.mailMessageObj.Save(strActualFileName, Aspose.Email.SaveOptions.DefaultEml);
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        public bool SaveAsEmlx(string strActualFileName, string strPathCreate, string strFileSavingName)
        {
            string temp = "";
            try
            {
                // EMLX output goes through an intermediate MSG file named after strFileSavingName
                // in strPathCreate. That file is saved, reloaded as a new MailMessage, and then
                // saved as EMLX at strActualFileName.
                temp = strPathCreate + @"\" + strFileSavingName + ".msg";
                ConstantsDll.mailMessageObj.Save(temp, Aspose.Email.SaveOptions.DefaultMsg);               
               
                {
                    Aspose.Email.MailMessage Msg = Aspose.Email.MailMessage.Load(temp);

                    Msg.Save(strActualFileName, Aspose.Email.SaveOptions.CreateSaveOptions(Aspose.Email.MailMessageSaveType.EmlxFormat));
                }

                // The intermediate MSG file is removed on success here and on failure in the
                // catch, so only the EMLX file remains.
                if (System.IO.File.Exists(temp))
                {
                    System.IO.File.Delete(temp);
                }
            }
            catch (Exception ex)
            {
                if (System.IO.File.Exists(temp))
                {
                    System.IO.File.Delete(temp);
                }
                return false;
            }
            return true;
        }

        public bool SaveAsHtml(string strActualFileName)
        {
            try
            {
                // Writes the shared message as HTML with the default options, returning false on
                // any exception.
                ConstantsDll.mailMessageObj.Save(strActualFileName, Aspose.Email.SaveOptions.DefaultHtml);
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
    }
}
