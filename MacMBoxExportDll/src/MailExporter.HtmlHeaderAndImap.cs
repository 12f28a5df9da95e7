/*
 * Adds a header table to an exported HTML message file and saves the message's non-inline
 * attachments, writes an MHTML copy, opens an IMAP client and builds a destination folder path.
 * AddHtmlHeaderAndSaveAttachments takes the delivery time and attachments from the MapiMessage
 * passed in. It takes the other header fields from ConstantsDll.mailMessageObj, so that shared
 * object must hold the same message before the call. SaveAsMhtml also writes that shared object.
 * ConnectGmailImapClient reports its outcome as a numeric code and hands back the client through a
 * ref parameter.
 */
using System;
using System.IO;
using Aspose.Email.Mapi;
using System.Text;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Imap;

namespace MacMBoxExport
{
    public partial class MailExporter
    {
        /// <summary>
        /// Reads the HTML file at strActualFileName and saves each non-inline attachment under
        /// strPathAttachement. It then overwrites the file with a header table followed by the
        /// original content. bdy receives the full HTML that is written, and strAttachement
        /// receives the attachment names, each followed by a space. Returns false only when the
        /// final write fails; an unreadable input file throws from the first read, which has no try
        /// around it.
        /// </summary>
        public bool AddHtmlHeaderAndSaveAttachments(MapiMessage mapiMessageObj, string strActualFileName, string strPathAttachement, ref string bdy, ref string strAttachement)
        {
            byte[] data;
            // The original bytes are read first because the same file is overwritten at the end
            // with the header plus this content.
            data = File.ReadAllBytes(strActualFileName);
            string strDateTime = string.Empty;

            try
            {
                string strDateTimeTemp = mapiMessageObj.DeliveryTime.ToString();
            }
            catch (Exception Exp)
            {
                string str1 = string.Format(ConstantsDll.One, Exp);
                LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagMessageRead);
                string strNoDate = ConstantsDll.mailMessageObj.Date.ToString();
            }

            string strCC = string.Empty;
            try
            {
                if (ConstantsDll.mailMessageObj.CC.Count > 0)
                {
                    string strCCTemp = ConstantsDll.mailMessageObj.CC.ToString();
                }
            }
            catch (Exception Expe)
            {
                string str1 = string.Format(ConstantsDll.One, Expe);
                LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagMessageRead);
            }

            strAttachement = string.Empty;
            try
            {
                // Steps inside the loop catch their own errors. An exception from enumerating the
                // attachments ends the loop and is logged under the attachment-save tag.
                foreach (MapiAttachment mapiAttachment in mapiMessageObj.Attachments)
                {
                    if (!IsInlineAttachment(mapiAttachment))
                    {
                        string fileName1 = string.Empty;
                        // The name is taken from the first non-null of LongFileName, DisplayName
                        // and FileName. If all three are null it stays empty, and the length test
                        // below skips the attachment.
                        if (mapiAttachment.LongFileName != null)
                            fileName1 = mapiAttachment.LongFileName;
                        else if (mapiAttachment.DisplayName != null)
                            fileName1 = mapiAttachment.DisplayName;
                        else if (mapiAttachment.FileName != null)
                            fileName1 = mapiAttachment.FileName;

                        // Names of two characters or fewer, such as "ab", are neither listed in
                        // the header nor saved.
                        if (fileName1.Length > 2)
                        {
                            // The list keeps the name as given, before trimming and replacement,
                            // so the header row shows the original text.
                            strAttachement = strAttachement + fileName1;
                            strAttachement = strAttachement + " ";

                            // After trimming, path separators, characters Windows rejects in file
                            // names, and comma, semicolon and single quote become underscores;
                            // "Q1: report?.pdf" becomes "Q1_ report_.pdf".
                            fileName1 = fileName1.Trim();
                            fileName1 = fileName1.Replace('/', '_');
                            fileName1 = fileName1.Replace('\\', '_');
                            fileName1 = fileName1.Replace(':', '_');
                            fileName1 = fileName1.Replace('*', '_');
                            fileName1 = fileName1.Replace('?', '_');
                            fileName1 = fileName1.Replace('"', '_');
                            fileName1 = fileName1.Replace('<', '_');
                            fileName1 = fileName1.Replace('>', '_');
                            fileName1 = fileName1.Replace('|', '_');
                            fileName1 = fileName1.Replace(',', '_');
                            fileName1 = fileName1.Replace(';', '_');
                            fileName1 = fileName1.Replace('\'', '_');
                            // If "report.pdf" and "report(1).pdf" already exist in the folder, the
                            // loop below settles on "report(2).pdf".
                            string attachedFileName = strPathAttachement + "/" + fileName1;
                            // A name already saved for this message gets a number, "name(1).ext".
                            for (int n = 1; File.Exists(attachedFileName); n++)
                                attachedFileName = strPathAttachement + "/" + Path.GetFileNameWithoutExtension(fileName1) + "(" + n + ")" + Path.GetExtension(fileName1);

                            try
                            {
                                // The folder is created only when a message has an attachment with
                                // a usable name. If creation fails, the error is logged and the
                                // save below is still attempted.
                                if (!Directory.Exists(strPathAttachement))
                                {
                                    Directory.CreateDirectory(strPathAttachement);
                                }
                            }
                            catch (Exception Exp)
                            {
                                string str1 = string.Format(ConstantsDll.One, Exp);
                                LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagAttachmentFolder);
                            }
                            // A failed save is only logged, and the next attachment is saved.
                            try
                            {
                                mapiAttachment.Save(attachedFileName);
                            }
                            catch (Exception Exp)
                            {
                                string str1 = string.Format(ConstantsDll.One, Exp);
                                LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagAttachmentSave);
                            }
                        }
                    }
                }
            }
            catch (Exception Expe)
            {
                string str1 = string.Format(ConstantsDll.One, Expe);
                LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagAttachmentSave);
            }
            string strBodyHTML = string.Empty;
            bdy = string.Empty;
            string bodyStartTag = string.Empty;
            // The header table sits in a pre element inside head, followed by the closing tags and
            // the opening body tag. The original file content is appended after the table.
            bodyStartTag = @"</pre></head><body id=""__bodyTag_0"">";
            bdy = @"<html xmlns:v=""urn:schemas-microsoft-com:vml"" xmlns:o=""urn:schemas-microsoft-com:office:office"" xmlns:w=""urn:schemas-microsoft-com:office:word""
             xmlns:m=""http://schemas.microsoft.com/office/2004/12/omml"" xmlns=""http://www.w3.org/TR/REC-html40""><head>
            <pre id=""__bodyElement_0"" xmlns=""http://www.w3.org/1999/xhtml"">" + bodyStartTag + @"<div id=""__bodyHeaders_0"">
            <table class=""mce_dummy"" border="""" cellspacing=""2"" cellpadding=""0"" width=""900"">";
            try
            {
                // The date row uses the MAPI delivery time when its text is longer than two
                // characters, and otherwise the Date of the shared message object. Each row below
                // has its own try, so a failing field drops only its own row.
                if (mapiMessageObj.DeliveryTime.ToString().Length > 2)
                {
                    bdy = bdy + "<tr id=\"__Header_15\" class=\"Sjri2 sj_sender\">  <td class=\"Sjri2r\">" + mapiMessageObj.DeliveryTime.ToString() + "</td></tr>";
                }
                else if (ConstantsDll.mailMessageObj.Date.ToString().Length > 2)
                {
                    bdy = bdy + "<tr id=\"__Header_15\" class=\"Sjri2 sj_sender\">  <td class=\"Sjri2r\">" + ConstantsDll.mailMessageObj.Date.ToString() + "</td></tr>";
                }
            }
            catch (Exception Exp)
            {
                string str1 = string.Format(ConstantsDll.One, Exp);
                LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagDateRow);
            }
            try
            {
                // The From, To and Subject rows need text longer than two characters; the CC and
                // Bcc rows need at least one address.
                if (ConstantsDll.mailMessageObj.From.ToString().Length > 2)
                {
                    bdy = bdy + "<tr id=\"__Header_24\" class=\"Sjri2 sj_sender\"> <td class=\"Sjri2r\">" + ConstantsDll.mailMessageObj.From.ToString() + "</td></tr>";
                }
            }
            catch (Exception Exp)
            {
                string str1 = string.Format(ConstantsDll.One, Exp);
                LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagFromRow);
            }

            try
            {
                if (ConstantsDll.mailMessageObj.To.ToString().Length > 2)
                {
                    bdy = bdy + "<tr id=\"__Header_25\" class=\"Sjri2 sj_sender\">  <td class=\"Sjri2r\">" + ConstantsDll.mailMessageObj.To.ToString() + "</td></tr>";
                }
            }
            catch (Exception Exp)
            {
                string str1 = string.Format(ConstantsDll.One, Exp);
                LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagToRow);
            }
            try
            {
                if (ConstantsDll.mailMessageObj.CC.Count > 0)
                {
                    bdy = bdy + "<tr id=\"__Header_26\" class=\"Sjri2 sj_sender\">  <td class=\"Sjri2r\">" + ConstantsDll.mailMessageObj.CC.ToString() + "</td></tr>";
                }
            }
            catch (Exception Exp)
            {
                string str1 = string.Format(ConstantsDll.One, Exp);
                LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagCcRow);
            }
            try
            {
                if (ConstantsDll.mailMessageObj.Bcc.Count > 0)
                {
                    bdy = bdy + "<tr id=\"__Header_27\" class=\"Sjri2 sj_sender\"> <td class=\"Sjri2r\">" + ConstantsDll.mailMessageObj.Bcc.ToString() + "</td></tr>";
                }
            }
            catch (Exception Exp)
            {
                string str1 = string.Format(ConstantsDll.One, Exp);
                LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagBccRow);
            }
            try
            {
                if (ConstantsDll.mailMessageObj.Subject.ToString().Length > 2)
                {
                    bdy = bdy + "<tr id=\"__Header_35\" class=\"Sjri2 sj_sender\">  <td class=\"Sjri2r\">" + ConstantsDll.mailMessageObj.Subject.ToString() + "</td></tr>";
                    string strS = ConstantsDll.mailMessageObj.Subject.ToString();
                    strS = strS.Trim();
                    strS = strS.Replace('/', ' ');
                    strS = strS.Replace(':', ' ');
                    strS = strS.Replace('*', ' ');
                    strS = strS.Replace('?', ' ');
                    strS = strS.Replace('"', ' ');
                    strS = strS.Replace('<', ' ');
                    strS = strS.Replace('>', ' ');
                    strS = strS.Replace('|', ' ');
                    strS = strS.Replace(',', ' ');
                    strS = strS.Replace(';', ' ');
                    strS = strS.Replace('\'', ' ');
                }
            }
            catch (Exception Exp)
            {
                string str1 = string.Format(ConstantsDll.One, Exp);
                LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagSubjectRow);
            }
            // Each listed name has at least three characters plus a space, so one saved-or-listed
            // attachment is enough to add this row.
            if (strAttachement.Length > 2)
            {
                bdy = bdy + "<tr id=\"__Header_33\" class=\"_xdtp_header__ _xdtp_rowodd xdHeaderText\">  <td> <b>" + strAttachement.ToString() + "</b></td></tr>";
            }
            bdy = bdy + "</table></div></pre>";

            // The original bytes are decoded as UTF-8 whatever charset the file declares, and the
            // whole result is written back as UTF-8.
            bdy = bdy + Encoding.UTF8.GetString(data);;
            bdy = bdy + "  </body></html>";

            try
            {
                // On failure the error is logged and the method returns false, but bdy still holds
                // the complete content.
                File.WriteAllBytes(strActualFileName, Encoding.UTF8.GetBytes(bdy));
            }
            catch (Exception Expr)
            {
                string str1 = string.Format(ConstantsDll.One, Expr);
                LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagHtmlWrite);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes ConstantsDll.mailMessageObj, not a message passed in, to strActualFileName in the
        /// default MHTML format. Any exception yields false with nothing logged.
        /// </summary>
        public bool SaveAsMhtml(string strActualFileName)
        {
            try
            {
                ConstantsDll.mailMessageObj.Save(strActualFileName, Aspose.Email.SaveOptions.DefaultMhtml);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns 1 on success, and also when ConstantsDll.inputListFin is empty, in which case
        /// nothing is done. Returns 2 when an exception escapes the inner block, such as a port
        /// that int.Parse cannot read. Returns 3 or 4 when the exception text contains
        /// ConstantsDll.Secureconnection or Srverroridentification, checked in that order and
        /// ignoring case. Returns 5 for any other failure to create the client, and 6 when
        /// imapClient is null after creation.
        /// </summary>
        public int ConnectGmailImapClient(string IMAPEmail, string IMAPPass, string IMAPHost, string IMAPPort, ref ImapClient imapClient)
        {
            try
            {
                if (ConstantsDll.inputListFin.Count > 0)
                {
                    int intPort = 0;
                    intPort = int.Parse(IMAPPort);
                    try
                    {
                        // A login without "@" gets ConstantsDll.GMAIL_DOMAIN appended, so "user"
                        // becomes "user" followed by that domain text.
                        if (IMAPEmail.LastIndexOf("@") == -1)
                        {
                            IMAPEmail = IMAPEmail + ConstantsDll.GMAIL_DOMAIN;
                        }
                        imapClient = new ImapClient(IMAPHost, intPort, IMAPEmail, IMAPPass);
                        // The timeout is in milliseconds, so 300000 is five minutes;
                        // SecurityOptions.Auto leaves the choice of security mode to the library.
                        imapClient.Timeout = 300000;
                        imapClient.SecurityOptions = SecurityOptions.Auto;
                    }
                    catch (Exception Exp)
                    {
                        string str1 = string.Format(ConstantsDll.One, Exp);
                        LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagGmailClient);
                        if (str1.IndexOf(ConstantsDll.Secureconnection, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            return 3;
                        }
                        if (str1.IndexOf(ConstantsDll.Srverroridentification, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            return 4;
                        }
                        return 5;
                    }
                    string token = imapClient.AccessToken;
                    IConnection connection = imapClient.CurrentConnection;
                    if (imapClient == null)
                    {
                        LogDll.WriteErrorLog(ConstantsDll.LogGmailClientNotCreated);
                        return 6;
                    }
                }
            }
            catch
            {
                return 2;
            }
            return 1;
        }
        /// <summary>
        /// Sets strPathCreate and returns false only when an exception escapes, leaving
        /// strPathCreate as it was. With bDefaultFolder set, the path is fName with ext removed.
        /// Otherwise it is strDateTime, strRootFolder and fName joined by imapDelimeter:
        /// strDateTime "D", delimiter "/", root "Export" and fName "Inbox" give "D/Export/Inbox".
        /// </summary>
        public bool BuildCloudFolderPath(bool bDefaultFolder, string fName, string ext, ref string strPathCreate, string strRootFolder, string strDateTime, string imapDelimeter)
        {
            try
            {
                if (bDefaultFolder)
                {
                    string fName1 = fName;
                    try
                    {
                        // Replace removes every occurrence, not only a trailing one, so
                        // "a.mbox.mbox" with ext ".mbox" gives "a". A null or empty ext throws
                        // here, and then ".txt" and ".p7ssmime" are stripped instead.
                        fName1 = fName.Replace(ext, "");
                    }
                    catch (Exception Exp)
                    {
                        string str1 = string.Format(ConstantsDll.One, Exp);
                        LogDll.WriteErrorLog(" || " + str1 + " || " + ConstantsDll.LogTagCloudFolderName);
                        try
                        {
                            fName1 = fName.Replace(".txt", "");
                            fName1 = fName1.Replace(".p7ssmime", "");
                        }
                        catch
                        {

                        }
                    }
                    strPathCreate = (fName1);
                }
                else
                {
                    // With an empty root, fName is ignored and the path is strDateTime alone. A
                    // null strRootFolder throws, and the method returns false.
                    if (strRootFolder.Length > 0)
                    {
                        strPathCreate = (strDateTime + imapDelimeter + strRootFolder + imapDelimeter + fName);
                    }
                    else
                    {
                        strPathCreate = (strDateTime);
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
