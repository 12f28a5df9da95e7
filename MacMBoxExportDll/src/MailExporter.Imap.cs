/*
 * Exports mail messages to an IMAP server or to .eml files on disk, working in the shared
 * MailExporter class. CreateIMAPFolder walks a delimiter-separated folder path and creates each
 * missing level, ReLoginImap builds a fresh ImapClient, and ReadNextMessage pulls messages one at
 * a time from the reader held in ConstantsDll.MBoxSRObj. The parameterless CheckEmlNotEmpty,
 * AppendMessageToImapFolder and SaveDefaultMessageToDisk all act on ConstantsDll.mailMessageObj,
 * so that field must hold the current message before they are called. Every method catches its own
 * exceptions and logs them through LogDll, reporting the outcome as an int code or a bool.
 */
using Aspose.Email;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Imap;
using System;
using System.IO;
using System.Text;

namespace MacMBoxExport
{
    public partial class MailExporter
    {
        /// <summary>
        /// Returns 0 and sets dir to the path actually created, which may carry the
        /// ConstantsDll.Three suffix. On failure dir is left as passed. The codes are: -1 when an
        /// inner level fails with no store failure, -4 when the retry of an inner level fails, -2
        /// when the last level fails with no store failure, -3 when the retry of the last level
        /// fails, and -5 for any other exception.
        /// </summary>
        public int CreateIMAPFolder(ref string dir, ImapClient imapClient)
        {
            int i = 0;
            string strRev = dir;
            string strPath = "";
            try
            {
                // Each pass consumes one segment of strRev and extends strPath by it. For example,
                // "A/B/C" with delimiter "/" gives strPath "A", then "A/B", then "A/B/C" on the
                // final pass, where IndexOf returns -1.
                while (i != -1)
                {
                    i = strRev.IndexOf(imapClient.Delimiter);
                    if (i != -1)
                    {
                        string strCheck = strRev.Substring(0, i);
                        if (strPath.Length > 0)
                        {
                            strPath = strPath + imapClient.Delimiter + strCheck;
                        }
                        else
                        {
                            strPath = strCheck;
                        }
                        ImapFolderInfo currentFolder = imapClient.CurrentFolder;
                        //checking folder
                        if (!imapClient.ExistFolder(strPath))
                        {
                            try
                            {
                                imapClient.CreateFolder(strPath);
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format(ConstantsDll.One, ex);
                                LogDll.WriteErrorLog("Error While Creating Folder\n" + err + "\n\n");//Logging error to file
                                // A store failure is retried once under the name with
                                // ConstantsDll.Three appended. Because strPath keeps that suffix,
                                // every deeper level is then created under the renamed folder.
                                if (err.ToUpper().Contains("STORE FAILURE"))
                                {
                                    try
                                    {
                                        strPath = strPath + ConstantsDll.Three;
                                        imapClient.CreateFolder(strPath);
                                    }
                                    catch (Exception ex1)
                                    {
                                        string err1 = string.Format(ConstantsDll.One, ex1);
                                        LogDll.WriteErrorLog("Error While Creating Folder\n" + err1 + "\n\n");//Logging error to file
                                        return -4;
                                    }
                                }
                                else
                                {
                                    return -1;
                                }
                            }
                        }
                        // Drops the segment and the character after it, so the next IndexOf starts
                        // at the following segment.
                        strRev = strRev.Remove(0, i + 1);
                    }
                    else
                    {
                        // This is the last segment, or the whole of dir when it has no delimiter
                        // at all.
                        if (strPath.Length > 0)
                        {
                            strPath = strPath + imapClient.Delimiter + strRev;
                        }
                        else
                        {
                            strPath = strRev;
                        }
                        if (!(imapClient.ExistFolder(strPath)))
                        {
                            try
                            {
                                imapClient.CreateFolder(strPath);
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format(ConstantsDll.One, ex);
                                LogDll.WriteErrorLog("Error While Creating Folder\n" + err + "\n\n");//Logging error to file
                                if (err.ToUpper().Contains("STORE FAILURE"))
                                {
                                    try
                                    {
                                        strPath = strPath + ConstantsDll.Three;
                                        imapClient.CreateFolder(strPath);
                                        // Leaves the loop so that dir receives the suffixed name.
                                        break;
                                    }
                                    catch (Exception ex1)
                                    {
                                        string err1 = string.Format(ConstantsDll.One, ex1);
                                        LogDll.WriteErrorLog("Error While Creating Folder\n" + err1 + "\n\n");//Logging error to file
                                        return -3;
                                    }
                                }
                                // Reached only when the error text has no store failure; a failed
                                // retry has already returned -3.
                                return -2;
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                string err = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog("Error @ Creating Folder[Loop]\n" + err + "\n\n");//Logging error to file
                return -5;
            }
            // dir is only overwritten here, after every level exists or was created.
            dir = strPath;
            return 0;
        }
        /// <summary>
        /// Returns 0 when the client was built, -1 when construction failed, and -2 when imapClient
        /// is null. The new client replaces the caller's reference.
        /// </summary>
        public int ReLoginImap(string IMAPEmail, string IMAPPass, string IMAPHost, string IMAPPort, string domain, ref ImapClient imapClient)
        {
            int Port = 0;
            // Parsed outside the try block, so a non-numeric or out-of-range port throws to the
            // caller instead of returning -1.
            Port = int.Parse(IMAPPort);
            try
            {
                if (domain.Length > 0)
                {
                    // The domain is appended only when the login has no "@". It is appended as
                    // given, with no separator added, so the domain text must supply its own "@".
                    if (IMAPEmail.LastIndexOf("@") == -1)
                    {
                        IMAPEmail = IMAPEmail + domain;
                    }
                }
                imapClient = new ImapClient(IMAPHost, Port, IMAPEmail, IMAPPass);
                imapClient.Timeout = 10000000;
                // The security mode is assigned after the constructor has already received the
                // host, port and credentials.
                imapClient.SecurityOptions = SecurityOptions.SSLExplicit;

            }
            catch (Exception ex)
            {
                string err = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog("Error @ ImapClient\n" + err + "\n\n");//Logging error to file
                return -1;
            }
            try
            {
                // Failures reading this property and CurrentConnection are only logged and do not
                // change the return value.
                string strAccessToken = imapClient.AccessToken;
            }
            catch (Exception ex)
            {
                string err = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog("Error @ AccessToken\n" + err + "\n\n");//Logging error to file
            }
            try
            {
                var connection = imapClient.CurrentConnection;
            }
            catch (Exception ex)
            {
                string err = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog("Error @ CurrentConnection\n" + err + "\n\n");//Logging error to file
            }
            if (imapClient == null)
            {
                LogDll.WriteErrorLog("imapClient == null");//Logging error to file
                return -2;
            }
            return 0;
        }
        /// <summary>
        /// Serializes ConstantsDll.mailMessageObj as EML into memory and returns false only when no
        /// bytes were written. If saving throws, the error is logged and true is still returned.
        /// </summary>
        public bool CheckEmlNotEmpty()
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                ConstantsDll.mailMessageObj.Save(ms, SaveOptions.DefaultEml);
                if (ms.Length < 1)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                string err = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog("Error @ twozero\n" + err + "\n\n");//Logging error to file
            }
            return true;
        }
        /// <summary>
        /// Uploads ConstantsDll.mailMessageObj into the IMAP folder named by strPathCreate. It
        /// returns false on any exception, such as a missing folder or a dropped connection.
        /// </summary>
        public bool AppendMessageToImapFolder(ref ImapClient imapClient, string strPathCreate)
        {
            try
            {
                imapClient.AppendMessages(strPathCreate, ConstantsDll.mailMessageObj);
            }
            catch (Exception ex)
            {
                string err = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog("Error @ twoone (this is a method 'AppendMessage')\n" + err + "\n\n");//Logging error to file
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes ConstantsDll.mailMessageObj to
        /// Documents\root\PRODUCTNAMEDIR\IMAPDestPath\subject.eml. The directory is returned
        /// through MessPath, which is assigned early and may hold a partial path if an exception
        /// occurs.
        /// </summary>
        public bool SaveDefaultMessageToDisk(string IMAPDestPath, ref string MessPath)
        {
            try
            {
                MessPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                string strProdName = ConstantsDll.PRODUCTROOTDIR;
                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Nine)
                {
                    strProdName = ConstantsDll.Nine;
                }
                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Ten)
                {
                    strProdName = ConstantsDll.Ten;
                }
                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.TenOne)
                {
                    strProdName = ConstantsDll.PRODUCTROOTDIR;
                }
                MessPath = MessPath + @"\" + strProdName + @"\" + ConstantsDll.PRODUCTNAMEDIR + @"\" + IMAPDestPath;
                // This runs on the whole path, so an IMAP path "A/B" becomes one directory "A-B"
                // rather than nested folders.
                MessPath = MessPath.Replace(@"/", "-");//Replacing / with -
                string strFileName = ConstantsDll.mailMessageObj.Subject;
                strFileName = strFileName.Replace(@"\", "-");
                strFileName = strFileName.Replace(@"/", "-");
                // Replaces every character Windows forbids in file names. An empty subject yields
                // the file name ".eml".
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    strFileName = strFileName.Replace(c, '-');
                }
                if (!Directory.Exists(MessPath))
                {
                    // CreateDirectory also creates any missing parent directories.
                    Directory.CreateDirectory(MessPath);

                }
                string strSavePath = MessPath + "\\" + strFileName + ".eml";
                int i = 1;
                // Avoids overwriting existing files: if "Hi.eml" exists, the code tries
                // "Hi-1.eml", then "Hi-2.eml", until a free name is found.
                while (File.Exists(strSavePath))
                {
                    strSavePath = MessPath + @"\" + strFileName + "-" + i + ".eml";
                    i++;
                }
                ConstantsDll.mailMessageObj.Save(strSavePath, SaveOptions.DefaultEml);
            }
            catch (Exception ex)
            {
                string err = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog("Error @ twotwo (while saving the message into .eml)\n" + err + "\n\n");//Logging error to file
                return false;
            }
            return true;
        }
        /// <summary>
        /// Does the same as SaveDefaultMessageToDisk, but for the message passed in instead of the
        /// shared ConstantsDll.mailMessageObj.
        /// </summary>
        public bool SaveMessageToDisk(string IMAPDestPath, MailMessage objMMessages, ref string MessPath)
        {
            try
            {
                MessPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                string strProdName = ConstantsDll.PRODUCTROOTDIR;
                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Nine)
                {
                    strProdName = ConstantsDll.Nine;
                }
                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Ten)
                {
                    strProdName = ConstantsDll.Ten;
                }
                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.TenOne)
                {
                    strProdName = ConstantsDll.PRODUCTROOTDIR;
                }
                MessPath = MessPath + @"\" + strProdName + @"\" + ConstantsDll.PRODUCTNAMEDIR + @"\" + IMAPDestPath;
                // Slashes from the IMAP folder path become dashes, so the export directory is
                // flat, one level per destination path.
                MessPath = MessPath.Replace(@"/", "-");//Replacing / with -
                string strFileName = objMMessages.Subject;
                strFileName = strFileName.Replace(@"\", "-");
                strFileName = strFileName.Replace(@"/", "-");
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    strFileName = strFileName.Replace(c, '-');
                }
                if (!Directory.Exists(MessPath))
                {
                    Directory.CreateDirectory(MessPath);

                }
                string strSavePath = MessPath + "\\" + strFileName + ".eml";
                int i = 1;
                // The counter restarts at 1 on every call, so each save probes suffixes from "-1"
                // upward.
                while (File.Exists(strSavePath))
                {
                    strSavePath = MessPath + @"\" + strFileName + "-" + i + ".eml";
                    i++;
                }
                objMMessages.Save(strSavePath, SaveOptions.DefaultEml);
            }
            catch (Exception ex)
            {
                string err = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog("Error @ twotwo (while saving the message into .eml)\n" + err + "\n\n");//Logging error to file
                return false;
            }
            return true;
        }
        /// <summary>
        /// Performs the same zero-length EML test on the given message. An exception while saving
        /// is logged and still counts as non-empty.
        /// </summary>
        public bool CheckEmlNotEmpty(MailMessage objMMessages)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                objMMessages.Save(ms, SaveOptions.DefaultEml);
                if (ms.Length < 1)
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                string err = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog("Error @ twotwo (while saving the message into .eml)\n" + err + "\n\n");//Logging error to file
            }
            return true;
        }
        /// <summary>
        /// Advances the shared ConstantsDll.MBoxSRObj reader by one message and returns false if
        /// reading fails. If the reader returns null, setting BodyEncoding throws, which is caught,
        /// so false is returned and the caller can stop its loop.
        /// </summary>
        public bool ReadNextMessage(ref MailMessage objMMessages)
        {
            try
            {
                objMMessages = ConstantsDll.MBoxSRObj.ReadNextMessage();
                // Forces UTF-8 as the body encoding before the message is saved or appended.
                objMMessages.BodyEncoding = Encoding.UTF8;
                return true;
            }
            catch (Exception ex)
            {
                string err = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog("Error @ twofive (reading message from file)\n" + err + "\n\n");//Logging error to file
                return false;
            }
        }
    }
}
