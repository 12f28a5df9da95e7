/*
 * Merges a message's PDF with its attachments and writes the result back under the message PDF's
 * own name. The message pages come first. Each file found anywhere under the attachment folder
 * that matches a handled extension is then converted to PDF with Syncfusion or Aspose and
 * appended. MergeAttachmentsIntoPdf checks its inputs and registers the Syncfusion license once
 * per process before calling MergeConvertedAttachments. Each attachment is converted to a sibling
 * file named with ".pdf" appended, read into memory, merged, and then both files are deleted. A
 * failure on one attachment is logged and the loop moves on to the next file.
 */
using System;
using System.IO;
using Support;

namespace MacMBoxExport
{
    public static class PdfAttachmentMerge
    {
        /// <summary>
        /// Shared by all calls. It is set after the first registration attempt whether or not that
        /// attempt threw, so a failed registration is logged once and never retried.
        /// </summary>
        private static bool _licenseRegistered;

        /// <summary>
        /// Returns silently, with nothing logged, when the attachment path is null or empty, when
        /// the folder does not exist, or when the message PDF is missing. Otherwise it makes sure
        /// the license step has run before any Syncfusion type is used.
        /// </summary>
        public static void MergeAttachmentsIntoPdf(string strActualPDFName, string strAttPath)
        {
            if (string.IsNullOrEmpty(strAttPath))
                return;
            if (!Directory.Exists(strAttPath))
                return;
            if (!File.Exists(strActualPDFName))
                return;

            if (!_licenseRegistered)
            {
                try
                {
                    // Registration errors are logged and swallowed, so the merge still goes ahead
                    // after a failed registration.
                    Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
                }
                catch (Exception ex)
                {
                    LogDll.WriteErrorLog("Error \t:" + String.Format(ConstantsDll.One, ex) + "\t Pdf");
                }
                _licenseRegistered = true;
            }

            PdfAttachmentMerge.MergeConvertedAttachments(strActualPDFName, strAttPath);
        }

        /// <summary>
        /// Can be called directly, which skips the license step. strActualPDFName must be at least
        /// four characters long. Otherwise Remove throws ArgumentOutOfRangeException before the try
        /// block, and that exception reaches the caller. Every other path ends by returning 8,
        /// whether the merge succeeded or an error was logged.
        /// </summary>
        public static int MergeConvertedAttachments(string strActualPDFName, string strAttPath)
        {
            string strMergedPDFName = strActualPDFName;
            // Drops the last four characters, assumed to be the extension, and appends ".merged.pdf".
            // For example, "msg.pdf" gives "msg.merged.pdf". The merged result is written to this
            // path and then moved back onto strActualPDFName.
            strMergedPDFName = strMergedPDFName.Remove(strMergedPDFName.Length - 4);
            strMergedPDFName = strMergedPDFName + ".merged.pdf";

            // Errors not caught inside a branch end the whole merge with one log entry. This
            // covers reading the message PDF, enumerating the folder and saving the result. If the
            // failure happens before the delete near the end, the original PDF is left untouched.
            try
            {
                // Each Merge call appends the pages of its source in call order. The message PDF
                // is merged first, so its pages lead and the attachments follow in the order the
                // folder enumeration returns them.
                Syncfusion.Pdf.PdfDocument mergedPDFDocument = new Syncfusion.Pdf.PdfDocument();
                // The message PDF and each converted PDF are read into memory: the merge may read its
                // sources until the save, and no file stays open to block the deletes below.
                MemoryStream fileStream = new MemoryStream(File.ReadAllBytes(strActualPDFName));

                Syncfusion.Pdf.PdfDocumentBase.Merge(mergedPDFDocument, fileStream);

                // "*.*" with AllDirectories visits every file in the folder tree. The extension
                // checks form one else-if chain, so the first match decides the converter. For
                // example, "a.docx" is taken by the Word branch just below. Files that match no
                // branch are neither merged nor deleted.
                foreach (string attfilename in Directory.EnumerateFiles(strAttPath, "*.*", SearchOption.AllDirectories))
                {
                    // Word files are tried with Syncfusion DocIO first. Any exception in that try
                    // block leads to a second attempt with Aspose.Words in its catch block.
                    if (attfilename.EndsWith(".docx", System.StringComparison.CurrentCultureIgnoreCase) || attfilename.EndsWith(".doc", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        try
                        {
                            Syncfusion.DocIORenderer.DocIORenderer render = new Syncfusion.DocIORenderer.DocIORenderer();
                            using FileStream inputStream = new FileStream(attfilename, FileMode.Open, FileAccess.ReadWrite);
                            Syncfusion.DocIO.DLS.WordDocument wordDocument = new Syncfusion.DocIO.DLS.WordDocument(inputStream, Syncfusion.DocIO.FormatType.Automatic);

                            //Convert Word document to PDF.
                            Syncfusion.Pdf.PdfDocument pdfDocument = render.ConvertToPDF(wordDocument);

                            // The sibling path is the full attachment name plus ".pdf", so "a.doc"
                            // gives "a.doc.pdf". FileMode.Create overwrites any file already
                            // there.
                            FileStream outputFileStream = new FileStream(attfilename + ".pdf", FileMode.Create, FileAccess.ReadWrite);

                            pdfDocument.Save(outputFileStream);
                            pdfDocument.Close();

                            // The renderer, the document and both streams are released before the
                            // sibling is read back. The saved PDF is then complete on disk and no
                            // handle stays open on either file when they are deleted.
                            render.Dispose();
                            wordDocument.Dispose();
                            inputStream.Close();
                            outputFileStream.Close();

                            MemoryStream convertedpdfFileStream = new MemoryStream(File.ReadAllBytes(attfilename + ".pdf"));
                            Syncfusion.Pdf.PdfDocumentBase.Merge(mergedPDFDocument, convertedpdfFileStream);
                            // The source is deleted only after its pages have been merged. The
                            // sibling delete has its own try, so failing to remove that leftover
                            // file is logged as a PDF error rather than treated as a failed
                            // conversion.
                            File.Delete(attfilename);
                            try
                            {
                                File.Delete(attfilename + ".pdf");
                            }
                            catch (Exception ex)
                            {
                                string err = String.Format(ConstantsDll.One, ex);
                                LogDll.WriteErrorLog("Error \t:" + err + "\t Pdf");
                            }

                        }
                        catch (Exception ex)
                        {
                                // Logs the Syncfusion error first, then lets Aspose.Words write
                                // the PDF straight to the sibling path. If this attempt also
                                // fails, the second log entry records it. In that case the source
                                // file stays in the folder, because it is deleted only after a
                                // successful merge.
                                try
                                {
                                    string err = String.Format(ConstantsDll.One, ex);
                                    LogDll.WriteErrorLog("Error \t:" + err + "\t Converting\t");

                                    //Save the MS Word document to PDF format
                                    Aspose.Words.Loading.LoadOptions loadOptions = new Aspose.Words.Loading.LoadOptions();
                                    using (FileStream sourceStream = new FileStream(attfilename, FileMode.Open, FileAccess.ReadWrite))
                                        new Aspose.Words.Document(sourceStream, loadOptions).Save(attfilename + ".pdf", Aspose.Words.SaveFormat.Pdf);
                                    
                                    MemoryStream convertedpdfFileStream = new MemoryStream(File.ReadAllBytes(attfilename + ".pdf"));
                                    Syncfusion.Pdf.PdfDocumentBase.Merge(mergedPDFDocument, convertedpdfFileStream);

                                    File.Delete(attfilename);
                                    try
                                    {
                                        File.Delete(attfilename + ".pdf");
                                    }
                                    catch (Exception ex1)
                                    {
                                        string err1 = String.Format(ConstantsDll.One, ex1);
                                        LogDll.WriteErrorLog("Error \t:" + err1 + "\t Pdf");
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    string err2 = String.Format(ConstantsDll.One, ex2);
                                    LogDll.WriteErrorLog("Error \t:" + err2 + "\t Converting\t with Aspose");
                                }
                        }
                    }

                    else if (attfilename.EndsWith(".xlsx", System.StringComparison.CurrentCultureIgnoreCase) || attfilename.EndsWith(".xls", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Spreadsheets are converted by the XlsIO renderer from an open stream.
                        // The save, read-back, merge and delete steps match the Word branch. There
                        // is no second converter, so a failure here is logged and the file is left
                        // in place.
                        try
                        {
                            //Instantiate XlsIO renderer
                            Syncfusion.XlsIORenderer.XlsIORenderer xlsRenderer = new Syncfusion.XlsIORenderer.XlsIORenderer();

                            //Open an existing Excel file
                            FileStream excelStream = new FileStream(attfilename, FileMode.Open, FileAccess.ReadWrite);

                            //Convert excel document 
                            Syncfusion.Pdf.PdfDocument pdfDoc = xlsRenderer.ConvertToPDF(excelStream);

                            FileStream outputFileStream = new FileStream(attfilename + ".pdf", FileMode.Create, FileAccess.ReadWrite);
                            //Save as a PDF file
                            pdfDoc.Save(outputFileStream);
                            pdfDoc.Close();

                            // Both streams are closed before the read-back so the sibling PDF is
                            // complete and not locked.
                            excelStream.Close();
                            outputFileStream.Close();

                            MemoryStream convertedpdfFileStream = new MemoryStream(File.ReadAllBytes(attfilename + ".pdf"));
                            Syncfusion.Pdf.PdfDocumentBase.Merge(mergedPDFDocument, convertedpdfFileStream);

                            File.Delete(attfilename);
                            try
                            {
                                File.Delete(attfilename + ".pdf");
                            }
                            catch (Exception ex1)
                            {
                                string err = String.Format(ConstantsDll.One, ex1);
                                LogDll.WriteErrorLog("Error \t:" + err + "\t Pdf");
                            }
                        }
                        catch (Exception ex)
                        {
                            string err = String.Format(ConstantsDll.One, ex);
                            LogDll.WriteErrorLog("Error \t:" + err + "\t Converting\t");
                        }
                    }

                    else if (attfilename.EndsWith(StringTable.GetString(40181), System.StringComparison.CurrentCultureIgnoreCase) || attfilename.EndsWith(StringTable.GetString(40181), System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        try
                        {
                            //Load presentation from disk.
                            Syncfusion.Presentation.IPresentation pptxDoc = Syncfusion.Presentation.Presentation.Open(attfilename);

                            // Convert returns a new PdfDocument, which is saved to the sibling
                            // path and closed before its bytes are merged.
                            Syncfusion.Pdf.PdfDocument doc = Syncfusion.PresentationToPdfConverter.PresentationToPdfConverter.Convert(pptxDoc);

                            FileStream outputFileStream = new FileStream(attfilename + ".pdf", FileMode.Create, FileAccess.ReadWrite);

                            //Save the converted document
                            doc.Save(outputFileStream);
                            doc.Close();

                            outputFileStream.Close();

                            // The saved PDF is read back for the merge; its output stream must be
                            // closed before this.
                            MemoryStream convertedpdfFileStream = new MemoryStream(File.ReadAllBytes(attfilename + ".pdf"));
                            Syncfusion.Pdf.PdfDocumentBase.Merge(mergedPDFDocument, convertedpdfFileStream);

                            // The source presentation is removed only after a successful merge;
                            // the sibling delete is guarded separately as elsewhere.
                            File.Delete(attfilename);
                            try
                            {
                                File.Delete(attfilename + ".pdf");
                            }
                            catch (Exception ex1)
                            {
                                string err = String.Format(ConstantsDll.One, ex1);
                                LogDll.WriteErrorLog("Error \t:" + err + "\t Pdf");
                            }
                        }
                        catch (Exception ex)
                        {
                            string err = String.Format(ConstantsDll.One, ex);
                            LogDll.WriteErrorLog("Error \t:" + err + "\t Converting\t");
                        }
                    }

                    else if (attfilename.EndsWith(".docx", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        try
                        {
                            Aspose.Words.Loading.LoadOptions loadOptions = new Aspose.Words.Loading.LoadOptions();
                            using (FileStream sourceStream = new FileStream(attfilename, FileMode.Open, FileAccess.ReadWrite))
                                new Aspose.Words.Document(sourceStream, loadOptions).Save(attfilename + ".pdf", Aspose.Words.SaveFormat.Pdf);

                            MemoryStream convertedpdfFileStream = new MemoryStream(File.ReadAllBytes(attfilename + ".pdf"));
                            Syncfusion.Pdf.PdfDocumentBase.Merge(mergedPDFDocument, convertedpdfFileStream);

                            File.Delete(attfilename);
                            try
                            {
                                File.Delete(attfilename + ".pdf");
                            }
                            catch (Exception ex)
                            {
                                string err = String.Format(ConstantsDll.One, ex);
                                LogDll.WriteErrorLog("Error \t:" + err + StringTable.GetString(40250));
                            }
                        }
                        catch (Exception ex)
                        {
                            string err = String.Format(ConstantsDll.One, ex);
                            LogDll.WriteErrorLog("Error \t:" + err + StringTable.GetString(40279));
                        }
                    }

                    else if (attfilename.EndsWith(".txt", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        try
                        {
                            byte[] fileBytes = File.ReadAllBytes(attfilename);
                            string input = System.Text.Encoding.UTF8.GetString(fileBytes);
                            // Conversion errors are caught and logged here, and execution
                            // continues to the read-back. If no sibling PDF was written,
                            // ReadAllBytes throws into the outer catch, which logs a second entry
                            // and leaves the text file on disk.
                            try
                            {
                                MemoryStream ms = new MemoryStream(System.Text.ASCIIEncoding.UTF8.GetBytes(input));
                                StreamWriter strWriter = new StreamWriter(ms);
                                strWriter.Write(input);
                                strWriter.Flush();

                                Aspose.Words.Loading.LoadOptions loadOptions = new Aspose.Words.Loading.LoadOptions();
                                // Tells Aspose.Words how to decode the stream's bytes, matching
                                // the UTF-8 encoding used to fill it.
                                loadOptions.Encoding = System.Text.Encoding.UTF8;
                                Aspose.Words.Document docs = new Aspose.Words.Document(ms, loadOptions);

                                docs.Save(attfilename + ".pdf", Aspose.Words.SaveFormat.Pdf);
                            }
                            catch (Exception ex)
                            {
                                string err = String.Format(ConstantsDll.One, ex);
                                LogDll.WriteErrorLog("Error \t:" + err + "\t Converting\t with Aspose");
                            }
                            // Reads whatever PDF now exists at the sibling path and merges it.
                            MemoryStream convertedpdfFileStream = new MemoryStream(File.ReadAllBytes(attfilename + ".pdf"));
                            Syncfusion.Pdf.PdfDocumentBase.Merge(mergedPDFDocument, convertedpdfFileStream);

                            File.Delete(attfilename);
                            try
                            {
                                File.Delete(attfilename + ".pdf");
                            }
                            catch (Exception ex)
                            {
                                string err = String.Format(ConstantsDll.One, ex);
                                LogDll.WriteErrorLog("Error \t:" + err + "\t Pdf");
                            }
                        }
                        catch (Exception ex)
                        {
                            string err = String.Format(ConstantsDll.One, ex);
                            LogDll.WriteErrorLog("Error \t:" + err + "\t Converting\t");
                        }
                    }

                    else if (attfilename.EndsWith(StringTable.GetString(40397), System.StringComparison.CurrentCultureIgnoreCase) || attfilename.EndsWith(StringTable.GetString(40406), System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        try
                        {
                            Aspose.Words.Loading.LoadOptions loadOptions = new Aspose.Words.Loading.LoadOptions();
                            using (FileStream sourceStream = new FileStream(attfilename, FileMode.Open, FileAccess.ReadWrite))
                                new Aspose.Words.Document(sourceStream, loadOptions).Save(attfilename + ".pdf", Aspose.Words.SaveFormat.Pdf);

                            MemoryStream convertedpdfFileStream = new MemoryStream(File.ReadAllBytes(attfilename + ".pdf"));
                            Syncfusion.Pdf.PdfDocumentBase.Merge(mergedPDFDocument, convertedpdfFileStream);

                            File.Delete(attfilename);
                            try
                            {
                                File.Delete(attfilename + ".pdf");
                            }
                            catch (Exception ex)
                            {
                                string err = String.Format(ConstantsDll.One, ex);
                                LogDll.WriteErrorLog("Error \t:" + err + "\t Pdf");
                            }
                        }
                        catch (Exception ex)
                        {
                            string err = String.Format(ConstantsDll.One, ex);
                            LogDll.WriteErrorLog("Error \t:" + err + "\t Converting\t");
                        }
                    }

                    else if (attfilename.EndsWith(".pptx", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The file is renamed on disk before conversion, and all later reads and
                        // deletes use the new name. Replace swaps every ".pptx" in the full path,
                        // including directory names, so "x/deck.pptx" becomes "x/deck.docx".
                        // File.Move throws if that name already exists, and the outer catch logs
                        // it.
                        try
                        {
                            string newpptxname = attfilename.Replace(".pptx", ".docx");

                            File.Move(attfilename, newpptxname);

                            Aspose.Words.Loading.LoadOptions loadOptions = new Aspose.Words.Loading.LoadOptions();
                            using (FileStream sourceStream = new FileStream(newpptxname, FileMode.Open, FileAccess.ReadWrite))
                                new Aspose.Words.Document(sourceStream, loadOptions).Save(newpptxname + ".pdf", Aspose.Words.SaveFormat.Pdf);

                            MemoryStream convertedpdfFileStream = new MemoryStream(File.ReadAllBytes(newpptxname + ".pdf"));
                            Syncfusion.Pdf.PdfDocumentBase.Merge(mergedPDFDocument, convertedpdfFileStream);

                            File.Delete(newpptxname);
                            try
                            {
                                File.Delete(newpptxname + ".pdf");
                            }
                            catch (Exception ex)
                            {
                                string err = String.Format(ConstantsDll.One, ex);
                                LogDll.WriteErrorLog("Error \t:" + err + "\t Pdf");
                            }
                        }
                        catch (Exception ex)
                        {
                            string err = String.Format(ConstantsDll.One, ex);
                            LogDll.WriteErrorLog("Error \t:" + err + "\t Converting\t");
                        }
                    }

                    else if (attfilename.EndsWith(".png", System.StringComparison.CurrentCultureIgnoreCase) || attfilename.EndsWith(".jpg", System.StringComparison.CurrentCultureIgnoreCase)
                        || attfilename.EndsWith(".bmp", System.StringComparison.CurrentCultureIgnoreCase) || attfilename.EndsWith(".jpeg", System.StringComparison.CurrentCultureIgnoreCase)
                        || attfilename.EndsWith(StringTable.GetString(40495), System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        try
                        {
                            // Image conversion errors are logged here only. The read-back that
                            // follows then fails when no sibling PDF exists, so the outer catch
                            // logs again and the image file stays in the folder.
                            try
                            {
                                Aspose.Words.Document document = new Aspose.Words.Document();

                                //Load the Bitmap image into DocumentBuilder.
                                Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(document);
                                builder.InsertImage(attfilename);

                                document.Save(attfilename + ".pdf", Aspose.Words.SaveFormat.Pdf);
                            }
                            catch (Exception ex)
                            {
                                string err = String.Format(ConstantsDll.One, ex);
                                LogDll.WriteErrorLog("Error \t:" + err + "\t Converting Image\t");
                            }

                            MemoryStream convertedpdfFileStream = new MemoryStream(File.ReadAllBytes(attfilename + ".pdf"));
                            Syncfusion.Pdf.PdfDocumentBase.Merge(mergedPDFDocument, convertedpdfFileStream);

                            // Removes the source image only after its PDF pages are in the merged
                            // document.
                            File.Delete(attfilename);
                            try
                            {
                                File.Delete(attfilename + ".pdf");
                            }
                            catch (Exception ex)
                            {
                                string err = String.Format(ConstantsDll.One, ex);
                                LogDll.WriteErrorLog("Error \t:" + err + "\t Pdf");
                            }
                        }
                        catch (Exception ex)
                        {
                            string err = String.Format(ConstantsDll.One, ex);
                            LogDll.WriteErrorLog("Error \t:" + err + "\t Converting\t");
                        }
                    }

                    else if (attfilename.EndsWith(".pdf", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        try
                        {
                            // The bytes are loaded into memory first so the file is not held open
                            // when it is deleted just below.
                            MemoryStream convertedpdfFileStream = new MemoryStream(File.ReadAllBytes(attfilename));
                            Syncfusion.Pdf.PdfDocumentBase.Merge(mergedPDFDocument, convertedpdfFileStream);

                            File.Delete(attfilename);
                        }
                        catch (Exception ex)
                        {
                            string err = String.Format(ConstantsDll.One, ex);
                            LogDll.WriteErrorLog("Error \t:" + err + "\t Converting pdf");
                        }
                    }

                }

                // Clears any leftover from an earlier run at the temporary merged path before the
                // new result is written there.
                if (File.Exists(strMergedPDFName))
                {
                    File.Delete(strMergedPDFName);
                }
                // The merged result goes to the temporary ".merged.pdf" path first. The message
                // PDF is therefore still intact if saving fails partway.
                FileStream outputFileNamePDF = new FileStream(strMergedPDFName, FileMode.Create, FileAccess.ReadWrite);
                mergedPDFDocument.Save(outputFileNamePDF);
                mergedPDFDocument.Close();
                // Closing the output stream after Save flushes the merged file to disk, which
                // File.Move below relies on.
                outputFileNamePDF.Close();

                mergedPDFDocument = null;

                // The two-argument File.Move throws when the destination exists, so the original
                // message PDF must be removed before the merged file takes its name.
                if (File.Exists(strActualPDFName))
                {
                    File.Delete(strActualPDFName);
                }
                // After this move, the temporary path no longer exists. File.Delete does not throw
                // for a missing file, so the next line has no effect on success.
                File.Move(strMergedPDFName, strActualPDFName);
                File.Delete(strMergedPDFName);
            }
            catch (Exception pe)
            {
                // Errors are logged and not rethrown, and the return value is the same as on
                // success. Callers cannot tell from the result whether the merge happened.
                string err = String.Format(ConstantsDll.One, pe);
                LogDll.WriteErrorLog("Error \t:" + err + "\t Pdf");
            }
            return 8;
        }
    }
}
