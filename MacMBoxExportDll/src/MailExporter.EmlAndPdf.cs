/*
 * Saves mail messages as EML files under a folder tree on the desktop, opens an IMAP client, and
 * turns HTML or Word files into PDFs that can carry embedded attachments and a diagonal text
 * watermark. Both EML savers build the same folder path from ConstantsDll values plus a
 * caller-supplied IMAP path, clean the subject into a file name with ToEmlFileName, and add a
 * counter until the name is free. For PDFs, CreatePDFFromStringFileName derives the target name,
 * HtmltoPdf_itext7 or WordtoPdf writes the file, and AppendAttachment and WaterMarkPdf each
 * rewrite it through a second file that then replaces the original. Most methods report failure
 * through a bool or int result instead of throwing, but WaterMarkPdf lets exceptions propagate.
 */
using Aspose.Email;
using System;
using System.IO;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Imap;
using iText.IO.Font;
using iText.Kernel.Font;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Kernel.Pdf.Extgstate;
using iText.Layout.Properties;


namespace MacMBoxExport
{
    
    public partial class MailExporter
    {
        /// <summary>
        /// Saves the shared ConstantsDll.mailMessageObj, so it must be set before the call.
        /// MessPath is assigned early, so after a failure it may still hold the desktop path or the
        /// folder path. The method returns true only once Save has returned.
        /// </summary>
        public bool SaveEmlToDesktop(string IMAPDestPath, ref string MessPath)
        {
            string strSubject = "";

            string strIMAPFolderName = "";

            int temp = 0;

            bool flag = false;
            try
            {
                MessPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

                strIMAPFolderName = ConstantsDll.PRODUCTROOTDIR;

                // Each of these branches assigns a value equal to PRODUCTROOTDIR, so the folder
                // name ends up as PRODUCTROOTDIR in every case.
                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Nine)
                {
                    strIMAPFolderName = ConstantsDll.Nine;
                }

                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Ten)
                {
                    strIMAPFolderName = ConstantsDll.Ten;
                }
                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.TenOne)
                {
                    strIMAPFolderName = ConstantsDll.PRODUCTROOTDIR;
                }

                MessPath = MessPath + @"\" + strIMAPFolderName + @"\" + ConstantsDll.PRODUCTNAMEDIR + @"\" + IMAPDestPath;

                // Turns IMAP hierarchy separators into nested folders. For example, an
                // IMAPDestPath of "INBOX/Work" becomes "...\INBOX\Work". CreateDirectory then
                // builds every missing level.
                MessPath = MessPath.Replace("/", @"\");
                if (!Directory.Exists(MessPath))
                {
                    Directory.CreateDirectory(MessPath);
                }

                strSubject = ConstantsDll.mailMessageObj.Subject;

                strSubject = ToEmlFileName(strSubject);

                string filePath = MessPath + @"\" + strSubject + ".eml";

                // The counter is added after the first clash and starts at 0. If "Hi.eml" and
                // "Hi_0.eml" both exist, the loop settles on "Hi_1.eml".
                while (File.Exists(filePath))
                {
                    filePath = MessPath + @"\" + strSubject + "_" + temp + ".eml";
                    temp = temp + 1;
                }
                // Save EML file
                ConstantsDll.mailMessageObj.Save(filePath, SaveOptions.DefaultEml);
                flag = true;

            }
            catch (Exception ex)
            {
                // Something went wrong, Write Log
                string strErrLog = string.Format(ConstantsDll.One, ex);
                // The exception is only logged, so the caller sees false.
                LogDll.WriteErrorLog(strErrLog + "Error While Saving Emails");
            }
            return flag;
        }

        /// <summary>
        /// Works the same way as SaveEmlToDesktop, but saves the message it is given instead of the
        /// shared one.
        /// </summary>
        public bool LiveMigration(string IMAPDestPath, Aspose.Email.MailMessage objMMessages, ref string MessPath)
        {
            string strSubject = "";

            string strIMAPFolderName = "";

            bool flag = false;
            try
            {
                MessPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

                strIMAPFolderName = ConstantsDll.PRODUCTROOTDIR;

                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Nine)
                {
                    strIMAPFolderName = ConstantsDll.Nine;
                }

                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Ten)
                {
                    strIMAPFolderName = ConstantsDll.Ten;
                }
                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.TenOne)
                {
                    strIMAPFolderName = ConstantsDll.PRODUCTROOTDIR;
                }

                MessPath = MessPath + @"\" + strIMAPFolderName + @"\" + ConstantsDll.PRODUCTNAMEDIR + @"\" + IMAPDestPath;

                MessPath = MessPath.Replace("/", @"\");
                if (!Directory.Exists(MessPath))
                {
                    Directory.CreateDirectory(MessPath);
                }

                strSubject = objMMessages.Subject;

                strSubject = ToEmlFileName(strSubject);

                string filePath = MessPath + @"\" + strSubject + ".eml";

                int temp = 0;

                while (File.Exists(filePath))
                {
                    filePath = MessPath + @"\" + strSubject + "_" + temp + ".eml";
                    temp = temp + 1;
                }
                // Save EML file
                objMMessages.Save(filePath, SaveOptions.DefaultEml);

                flag = true;
            }
            catch (Exception ex)
            {
                // Something went wrong, Write Log
                string strErrLog = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(strErrLog + "Error While Saving Live Migration Emails");
            }

            return flag;
        }


        /// <summary>
        /// Replaces every character that Windows rejects in file names with '_'. A null subject
        /// throws here, and the caller's catch turns that into false.
        /// </summary>
        private static string ToEmlFileName(string name)
        {
            name = name.Replace('\\', '_').Replace('/', '_');
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name;
        }

        /// <summary>
        /// Returns 1 on success, -5 for an invalid account, -6 for an empty user name and -1 for
        /// any other failure. If ConstantsDll.inputListFin is empty, nothing is done, imapClient is
        /// left unchanged, and 1 is still returned.
        /// </summary>
        public int ConnectImapClient(string IMAPEmail, string IMAPPass, string IMAPHost, string IMAPPort, ref ImapClient imapClient)
        {
            try
            {
                if (ConstantsDll.inputListFin.Count > 0)
                {
                    int Port = 993;
                    // This parse is outside the inner try, so a port that is not a number reaches
                    // the outer catch and returns -1.
                    Port = int.Parse(IMAPPort);
                    try
                    {
                        // A bare user name with no "@" gets ConstantsDll.YAHOO_DOMAIN appended.
                        if (IMAPEmail.LastIndexOf("@") == -1)
                        {
                            IMAPEmail = IMAPEmail + ConstantsDll.YAHOO_DOMAIN;
                        }
                        imapClient = new ImapClient(IMAPHost, Port, IMAPEmail, IMAPPass);
                        // Sets a 300000 ms (five minute) timeout and implicit SSL, as used on port
                        // 993.
                        imapClient.Timeout = 300000;
                        imapClient.SecurityOptions = SecurityOptions.SSLImplicit;
                    }
                    catch (Exception ex)
                    {
                        // Something went wrong, Write Log
                        string strErrLog = string.Format(ConstantsDll.One, ex);
                        LogDll.WriteErrorLog(strErrLog + "Map Column error");
                        // The error code is chosen by searching the formatted exception text with
                        // a culture-sensitive comparison, so it depends on the exact wording of
                        // the library's message.
                        if (strErrLog.IndexOf("The user account information is invalid", StringComparison.CurrentCulture) != -1)
                        {
                            return -5;
                        }
                        else if (strErrLog.IndexOf("User name is null or empty", StringComparison.CurrentCulture) != -1)
                        {
                            return -6;
                        }
                        else
                        {
                            return -1;
                        }

                    }

                    string accToken = imapClient.AccessToken;

                    Aspose.Email.Clients.IConnection imapcon = imapClient.CurrentConnection;
                    if (imapClient == null)
                    {
                        LogDll.WriteErrorLog("Error in IMAP Migration >> Err Code 039 >> Error while connecting with Source server");
                        return -1;
                    }

                }
            }
            catch
            { return -1; }

            // 1 = SUCCESS
            return 1;
        }

        /// <summary>
        /// Drops the last five characters of the source name, such as ".html", and adds ".pdf", so
        /// "C:\m\a.html" becomes "C:\m\a.pdf". A name shorter than five characters makes Substring
        /// throw, which deletes the source file and returns false.
        /// </summary>
        public bool CreatePDFFromStringFileName(ref string strPDFFileName, string strActualFileName)
        {
            try
            {
                int PathfileLength = strActualFileName.Length;
                strPDFFileName = strActualFileName.Substring(0, (PathfileLength - 5));
                strPDFFileName = strPDFFileName + ".pdf";
                // Only over-long names get the counter check. In the short case an existing PDF
                // with the same name is left for the converter to delete.
                if (strPDFFileName.Length > 254)
                {
                    string tmpPDFFileName = "";
                    // Keeps only the first 250 characters of the source name, so with ".pdf" the
                    // result is 254 characters.
                    tmpPDFFileName = strActualFileName.Remove(250);
                    strPDFFileName = tmpPDFFileName;
                    strPDFFileName = strPDFFileName + ".pdf";
                    int TempCounter = 1;
                    // The counter starts at 1, giving "..._1.pdf", "..._2.pdf" and so on. These
                    // names grow past 254 characters.
                    while (File.Exists(strPDFFileName))
                    {
                        strPDFFileName = tmpPDFFileName + "_" + TempCounter.ToString() + ".pdf";
                        TempCounter = TempCounter + 1;

                    }
                }
            }
            catch (Exception ex)
            {
                // Something went wrong, Write Log

                string strErrLog = string.Format(ConstantsDll.One, ex);

                LogDll.WriteErrorLog(strErrLog + "Pdf File name conversion");

                // After a failure the source file is removed, so the caller must not expect it to
                // still exist.
                if (File.Exists(strActualFileName))
                {
                    File.Delete(strActualFileName);
                }

                return false;

            }

            return true;

        }

        /// <summary>
        /// Deletes any existing PDF first so the converter writes a fresh file. If conversion
        /// fails, false is returned and a partly written PDF may remain.
        /// </summary>
        public bool HtmltoPdf_itext7(string strActualFileName, string strPDFFileName)
        {
            try
            {
                if (File.Exists(strPDFFileName))
                {
                    File.Delete(strPDFFileName);
                }
                //Create PDF from HTML File

                var converterProperties = new iText.Html2pdf.ConverterProperties();
                using FileStream htmlStream = new FileStream(strActualFileName, FileMode.Open, FileAccess.Read);
                using FileStream pdfStream = new FileStream(strPDFFileName, FileMode.Create, FileAccess.Write);
                iText.Html2pdf.HtmlConverter.ConvertToPdf(htmlStream, pdfStream, converterProperties);
              
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The parameter order is the reverse of HtmltoPdf_itext7: the PDF path comes first and the
        /// source document second.
        /// </summary>
        public bool WordtoPdf(string strPDFFileName, string strActualFileName)
        {
            try
            {
                if (File.Exists(strPDFFileName))
                {
                    File.Delete(strPDFFileName);
                }

                Aspose.Words.Document doc = new Aspose.Words.Document(strActualFileName);
                doc.Save(strPDFFileName, Aspose.Words.SaveFormat.Pdf);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Embeds every file found under strTmpFolder and its subfolders as a PDF attachment, named
        /// by its bare file name. The result is written to strTempFile as PDF 2.0 and then moved
        /// over the original. An empty PDF name skips all of this and returns true.
        /// </summary>
        public bool AppendAttachment(string strPDFFileName, string strTempFile, string strTmpFolder)
        {
            try
            {
                if (strPDFFileName.Length > 0)
                {
                    PdfReader reader = new PdfReader(strPDFFileName);
                    PdfWriter writer = new PdfWriter(strTempFile, new WriterProperties().SetPdfVersion(PdfVersion.PDF_2_0));
                    using PdfDocument pdf = new PdfDocument(reader, writer);
                    iText.Layout.Document document = new iText.Layout.Document(pdf);
                    foreach (var file in Directory.EnumerateFiles(strTmpFolder, "*.*", SearchOption.AllDirectories))
                    {
                        FileInfo fi = new FileInfo(file);
                        // Each attachment is read fully into memory before it is embedded.
                        byte[] fs = File.ReadAllBytes(file);
                        iText.Kernel.Pdf.Filespec.PdfFileSpec embeddedFile = iText.Kernel.Pdf.Filespec.PdfFileSpec.CreateEmbeddedFileSpec(pdf, fs, null, fi.Name, null, null, null);
                        pdf.AddFileAttachment(fi.Name, embeddedFile);
                    }
                    // Closing flushes the output and releases both files, which must happen before
                    // the original can be deleted and replaced.
                    pdf.Close();

                    File.Delete(strPDFFileName);
                    File.Move(strTempFile, strPDFFileName);
                    // After the Move, strTempFile no longer exists. File.Delete does not throw for
                    // a missing file.
                    File.Delete(strTempFile);
                }
                
               

            }
            catch
            {
                return false;

            }
            return true;
        }
        /// <summary>
        /// Cuts the last four characters (".pdf") and writes a "_nir.pdf" copy, then swaps that
        /// copy in for the original. There is no catch, so I/O or PDF errors reach the caller.
        /// </summary>
        public void WaterMarkPdf(string strFile)
        {
            string strFileDest = strFile.Remove((strFile.Length - 4));
            strFileDest = strFileDest + "_nir.pdf";

            using PdfDocument pdfDoc = new PdfDocument(new PdfReader(strFile), new PdfWriter(strFileDest));

            PdfCanvas canvas = new PdfCanvas(pdfDoc.GetFirstPage().NewContentStreamBefore(), new PdfResources(), pdfDoc);
            PdfFont font = PdfFontFactory.CreateFont(FontProgramFactory.CreateFont("Helvetica"));
      
            int numberOfPages = pdfDoc.GetNumberOfPages();
            for (int i = 1; i <= numberOfPages; i++)
            {
              // Each page gets its own canvas, so the watermark is drawn on every page and not
              // only the first.
              PdfCanvas over = new PdfCanvas(pdfDoc.GetPage(i));
              PdfCanvas fillColor = over.SetFillColor(iText.Kernel.Colors.ColorConstants.RED);
              iText.Layout.Element.Paragraph paragraph = new iText.Layout.Element.Paragraph(ConstantsDll.WEBSITEURL)
              .SetFont(font).SetFontSize(12);
              // SaveState and RestoreState bracket the red fill and the 0.32 fill opacity, so
              // neither setting carries over to content drawn later on the page.
              PdfCanvas encapsulate = over.SaveState();
              PdfExtGState gainp = new PdfExtGState();
              PdfExtGState fillOpacity = gainp.SetFillOpacity(0.32f);
              PdfCanvas opacity = over.SetExtGState(gainp);
              iText.Layout.Canvas canvas2 = new iText.Layout.Canvas(over, pdfDoc.GetDefaultPageSize());
              // Places the WEBSITEURL text centered on the point (295, 420) in default page-size
              // coordinates, on page i, with the rotation argument set to 45.
              canvas2.ShowTextAligned(paragraph, 295, 420, i, TextAlignment.CENTER, VerticalAlignment.MIDDLE, 45);
              PdfCanvas decapsulate = over.RestoreState();
       
            }
            // The document must be closed before the file swap below, because the reader and
            // writer still hold both files open.
            pdfDoc.Close();
            File.Delete(strFile);
            File.Move(strFileDest, strFile);
            File.Delete(strFileDest);
         }

    }
}
