/*
 * Converts an Aspose MailMessage into a Microsoft Graph Message and creates it in a folder of the
 * target mailbox named by graphLogin.LoginEmail, using the shared ConstantsDll.graphClientTar
 * client. CreateMessageMSGraph sends everything, attachments included, in one POST.
 * CreateMessageMSGraphInDraft first posts a message with no attachments or body, then posts each
 * attachment to the new message id, patches the body and extra data onto it, and finally issues a
 * move to the same folder. Static helpers turn recipients, file names, streams and attachments
 * into Graph shapes, and classify and time retries of failed Graph calls. The class also parses a
 * date range from six text fields, and shares exportFileInfo and AbortExport with its other parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using Aspose.Email;

namespace MacMBoxExport
{
    
    
    public partial class MailExporter
    {
        
        /// <summary>
        /// Parses six text fields into a start and an end date. Both refs are first reset to the
        /// current local time, so a parse failure leaves them at "now" or leaves SD already parsed.
        /// Errors are logged and rethrown, so the caller refuses the range.
        /// </summary>
        public void GetTab3Date(ref DateTime SD, ref DateTime ED, string SYearTitle, string SMonthTitle, string SDateTitle, string EYearTitle, string EMonthTitle, string EDateTitle)
        {
            try {
                
                SD = DateTime.FromBinary(DateTime.Now.Ticks);
                ED = DateTime.FromBinary(DateTime.Now.Ticks);
                // Int32.Parse throws on empty or non-numeric text, for example "" or "2O23", and
                // the catch below logs and rethrows it.
                int SY = Int32.Parse(SYearTitle);
                // SM starts at 1, so any month text other than the exact strings "1" to "12"
                // silently becomes January. For example, "01", "Jan" or "13" all give month 1.
                int SM = 1;
                switch (SMonthTitle) {
                    case "1":
                        SM = 1;
                        break;
                    case "2":
                        SM = 2;
                        break;
                    case "3":
                        SM = 3;
                        break;
                    case "4":
                        SM = 4;
                        break;
                    case "5":
                        SM = 5;
                        break;
                    case "6":
                        SM = 6;
                        break;
                    case "7":
                        SM = 7;
                        break;
                    case "8":
                        SM = 8;
                        break;
                    case "9":
                        SM = 9;
                        break;
                    case "10":
                        SM = 10;
                        break;
                    case "11":
                        SM = 11;
                        break;
                    case "12":
                        SM = 12;
                        break;
                }
                int SD1 = Int32.Parse(SDateTitle);
                // Throws, and is logged and rethrown below, when the day is out of range for the
                // month. For example, year 2023, month 2 and day 30.
                SD = new DateTime(SY, SM, SD1);
                // The end date follows the same rules as the start date, including the January
                // fallback for unmatched month text. The order of SD and ED is not compared.
                int EY = Int32.Parse(EYearTitle);
                int EM = 1;
                switch (EMonthTitle) {
                    case "1":
                        EM = 1;
                        break;
                    case "2":
                        EM = 2;
                        break;
                    case "3":
                        EM = 3;
                        break;
                    case "4":
                        EM = 4;
                        break;
                    case "5":
                        EM = 5;
                        break;
                    case "6":
                        EM = 6;
                        break;
                    case "7":
                        EM = 7;
                        break;
                    case "8":
                        EM = 8;
                        break;
                    case "9":
                        EM = 9;
                        break;
                    case "10":
                        EM = 10;
                        break;
                    case "11":
                        EM = 11;
                        break;
                    case "12":
                        EM = 12;
                        break;
                }
                int ED1 = Int32.Parse(EDateTitle);
                ED = new DateTime(EY, EM, ED1);
            }
            catch (Exception ex) {
                // The formatted text, with the "GetTab3Date:" prefix, goes to the error log before
                // the original exception is rethrown unchanged.
                string str = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog("GetTab3Date:" + str + " -- " + "Error \n");
                throw;
            }
        }
        
        /// <summary>
        /// flag selects an HTML or plain-text body. The whole message, with embedded attachment
        /// bytes, goes to folderID in a single POST, and the created message returned by Graph is
        /// passed back. Exceptions propagate unchanged.
        /// </summary>
        public async Task<Message> CreateMessageMSGraph(MailMessage mailMessage, bool flag, string folderID)
        {
            try {
				var subject = mailMessage.Subject;
                Microsoft.Graph.Models.ItemBody body;
                body = new Microsoft.Graph.Models.ItemBody();
                body.ContentType = flag ? Microsoft.Graph.Models.BodyType.Html : Microsoft.Graph.Models.BodyType.Text;
                body.Content = GetMessageBodyContent(mailMessage);
                Microsoft.Graph.Models.Message message = new Microsoft.Graph.Models.Message();
                message.Subject = subject;
                message.ToRecipients = MailExporter.ToRecipients(mailMessage.To);
                message.CcRecipients = MailExporter.ToRecipients(mailMessage.CC);
                message.BccRecipients = MailExporter.ToRecipients(mailMessage.Bcc);
                message.ReplyTo = MailExporter.ToRecipients(mailMessage.ReplyToList);
                message.Importance = MailExporter.MapImportance(mailMessage.Priority);
                // A MinValue date means the parsed mail had no date, so the current UTC time is
                // used. Otherwise only the Kind is relabelled as UTC and the clock value is not
                // converted. For example, 10:00 local stays 10:00, now marked UTC.
                message.SentDateTime = mailMessage.Date == DateTime.MinValue ? DateTime.UtcNow : DateTime.SpecifyKind(mailMessage.Date, DateTimeKind.Utc);
                message.From = MailExporter.BuildRecipient(mailMessage.From);
                List<Microsoft.Graph.Models.Attachment> attachmentList = new List<Microsoft.Graph.Models.Attachment>();
                Dictionary<string, object> extensionData = new Dictionary<string, object>();
                // The hasAttachments flag is written when the message has file attachments or
                // linked resources. Its value is true for file attachments, and for linked
                // resources with an HTML body.
                if (mailMessage.Attachments.Count > 0 || mailMessage.LinkedResources.Count > 0) {
                    // For example, a plain-text message with no file attachments and two linked
                    // resources writes hasAttachments = false.
                    bool hasAttachments = mailMessage.Attachments.Count > 0 || (mailMessage.LinkedResources.Count > 0 && mailMessage.IsBodyHtml);
                    extensionData.Add("hasAttachments", hasAttachments);
                    foreach (Aspose.Email.Attachment mimeAttachment in mailMessage.Attachments) {
                        if (mimeAttachment != null) {
                            string attachmentName = MailExporter.ResolveFileName(mimeAttachment.Name, mimeAttachment.ContentDisposition, mimeAttachment.ContentType);
                            // A null content stream yields null bytes, so that attachment is left
                            // out of the list.
                            byte[] attachmentBytes = MailExporter.ReadStreamBytes(mimeAttachment.ContentStream);
                            if (attachmentBytes != null) {
                                // File attachments are not inline. Their last-modified time comes
                                // from the Content-Disposition modification date when one exists;
                                // otherwise MinValue leaves it unset.
                                attachmentList.Add(MailExporter.BuildFileAttachment(attachmentName, mimeAttachment.ContentId, attachmentBytes, mimeAttachment.ContentType?.MediaType, false, mimeAttachment.ContentDisposition?.ModificationDate ?? DateTime.MinValue));
                            }
                        }
                    }
                    // Linked resources (inline images) are posted as inline attachments.
                    if (mailMessage.LinkedResources.Count > 0) {
                        foreach (Aspose.Email.LinkedResource lr in mailMessage.LinkedResources) {
                            if (lr != null) {
                                string lrName = MailExporter.ResolveFileName(lr.ContentType?.Name, null, lr.ContentType);
                                byte[] lrBytes = MailExporter.ReadStreamBytes(lr.ContentStream);
                                if (lrBytes != null) {
                                    attachmentList.Add(MailExporter.BuildFileAttachment(lrName, lr.ContentId, lrBytes, lr.ContentType?.MediaType, true, DateTime.MinValue));
                                }
                            }
                        }
                    }
                }
                message.Attachments = attachmentList;
                message.Body = body;
                message.AdditionalData = extensionData;
                // The POST targets the mailbox of the logged-in target account, not a user passed
                // in by the caller.
                return await ConstantsDll.graphClientTar.Users[graphLogin.LoginEmail].MailFolders[folderID].Messages.PostAsync(message);
            } catch (Exception) {
				throw;
			}
        }
        
        public async Task<Message> CreateMessageMSGraphInDraft(MailMessage mailMessage, bool flag, string folderID)
        {
			// A null or whitespace-only subject becomes "(no subject)".
			var subject = (mailMessage != null && !string.IsNullOrWhiteSpace(mailMessage.Subject)) ? mailMessage.Subject : "(no subject)";
            try {
                Microsoft.Graph.Models.ItemBody body;
                body = new Microsoft.Graph.Models.ItemBody();
                body.ContentType = flag ? Microsoft.Graph.Models.BodyType.Html : Microsoft.Graph.Models.BodyType.Text;
                body.Content = GetMessageBodyContent(mailMessage);
                Microsoft.Graph.Models.Message mssg = new Microsoft.Graph.Models.Message();
                mssg.Subject = subject;
                mssg.ToRecipients = MailExporter.ToRecipients(mailMessage.To);
                mssg.CcRecipients = MailExporter.ToRecipients(mailMessage.CC);
                mssg.BccRecipients = MailExporter.ToRecipients(mailMessage.Bcc);
                mssg.ReplyTo = MailExporter.ToRecipients(mailMessage.ReplyToList);
                mssg.Importance = MailExporter.MapImportance(mailMessage.Priority);
                mssg.SentDateTime = mailMessage.Date == DateTime.MinValue ? DateTime.UtcNow : DateTime.SpecifyKind(mailMessage.Date, DateTimeKind.Utc);
                mssg.From = MailExporter.BuildRecipient(mailMessage.From);
                List<Microsoft.Graph.Models.Attachment> attachmentList = new List<Microsoft.Graph.Models.Attachment>();
                Dictionary<string, object> extensionData = new Dictionary<string, object>();
				// The approximate size is reset for each message and then grows by 100000 per
				// attachment and linked resource. For example, 2 attachments and 1 linked resource
				// give 300000.
				var hasAttachments = false; var attchmntsCnt = 0;exportFileInfo.FileDetails.ApprxmtSize = 0;
				if (mailMessage.Attachments.Count > 0) { hasAttachments = true; attchmntsCnt = mailMessage.Attachments.Count; }
				if (mailMessage.LinkedResources.Count > 0) { 
					hasAttachments = true; 
					attchmntsCnt += mailMessage.LinkedResources.Count; 
				}
				if (hasAttachments) { 
					extensionData.Add("hasAttachments", hasAttachments); 
					for(var i=1; i <= attchmntsCnt;i++) {
						exportFileInfo.FileDetails.ApprxmtSize += 100000;
					}

				// This folder-scoped request builder is reused for the initial POST, for each
				// attachment POST and for the move.
				var folderRequest = ConstantsDll.graphClientTar.Users[graphLogin.LoginEmail].MailFolders[folderID];
					mssg.Attachments = attachmentList;
					// At this point attachmentList is empty and no body is set, so the message is
					// created bare. Its Id is the handle every later call depends on.
					var createdMessage =  await folderRequest.Messages.PostAsync(mssg);
                    foreach (Aspose.Email.Attachment mimeAttachment in mailMessage.Attachments) {
                        if (mimeAttachment != null) {
                            string attachmentName = MailExporter.ResolveFileName(mimeAttachment.Name, mimeAttachment.ContentDisposition, mimeAttachment.ContentType);
                            byte[] attachmentBytes = MailExporter.ReadStreamBytes(mimeAttachment.ContentStream);
							// When bit 0 of the status is set, the attachment is disposed once its
							// bytes have been copied into the array.
							if ((exportFileInfo.FileDetails.Status&1) == 1 )  mimeAttachment.Dispose();
                            if (attachmentBytes != null) {
								var attchment = MailExporter.BuildFileAttachment(attachmentName, mimeAttachment.ContentId, attachmentBytes, mimeAttachment.ContentType?.MediaType, false, mimeAttachment.ContentDisposition?.ModificationDate ?? DateTime.MinValue);
								// Each attachment is posted separately to the created message,
								// blocking until it completes. The attachment returned by Graph is
								// collected for the later patch.
								var result = folderRequest.Messages[createdMessage.Id].Attachments.PostAsync(attchment).Result;
                                attachmentList.Add(result);
                            }
							else {
								mimeAttachment.Dispose();
								// An attachment without a stream is skipped; the remaining
								// attachments, linked resources, the patch and the move go on.
								continue;
							}
                        }
                    }
                    if (mailMessage.LinkedResources.Count > 0) {
                        foreach (Aspose.Email.LinkedResource lr in mailMessage.LinkedResources) {
							// A linked resource whose content-type name equals a file attachment's
							// name is skipped, so the same file is not posted twice.
							var lrInMssg = false;
                            if (lr != null) {
                                foreach (Aspose.Email.Attachment mimeAttachment in mailMessage.Attachments) {
                                    if (mimeAttachment != null) {
										if (lr.ContentType?.Name == mimeAttachment.Name) { lrInMssg = true; break;} 
									}
								}
								if (lrInMssg) continue;
								// Linked resources carry no Content-Disposition, so their name
								// comes from the content-type name or falls back to
								// "attachment.dat".
								var lrName = MailExporter.ResolveFileName(lr.ContentType?.Name, null, lr.ContentType);
								var lrBytes = MailExporter.ReadStreamBytes(lr.ContentStream);
                                if (lrBytes != null) {
                                	// Linked resources are posted as inline attachments with their
                                	// ContentId and no last-modified time.
                                	var attchment = MailExporter.BuildFileAttachment(lrName, lr.ContentId, lrBytes, lr.ContentType?.MediaType, true, DateTime.MinValue);
                                	var result = folderRequest.Messages[createdMessage.Id].Attachments.PostAsync(attchment).Result;
                                	attachmentList.Add(result);
								}
							}
						}
					}
                // The list now holds the attachments returned by Graph. It is sent in the PATCH
                // together with the body and the hasAttachments data, which the first POST lacked.
                mssg.Attachments = attachmentList;
                mssg.Body = body;
                mssg.AdditionalData = extensionData;

				var messageRequest = ConstantsDll.graphClientTar.Users[graphLogin.LoginEmail].MailFolders[folderID].Messages[createdMessage.Id];
				// The PATCH returns the updated message, and that message, not the move result, is
				// what this method returns.
				var updatedMessage = await messageRequest.PatchAsync(mssg);
            	// The move targets folderID, the folder the message was created in, and is waited
            	// on synchronously before returning.
            	folderRequest.Messages[createdMessage.Id].Move.PostAsync(new Microsoft.Graph.Users.Item.MailFolders.Item.Messages.Item.Move.MovePostRequestBody {DestinationId=folderID}).Wait();
            	return updatedMessage;
			}
            else {
                // With no attachments or linked resources the message is posted once, with its
                // body and without a hasAttachments key, as in CreateMessageMSGraph.
                mssg.Body = body;
                mssg.AdditionalData = extensionData;
                return await ConstantsDll.graphClientTar.Users[graphLogin.LoginEmail].MailFolders[folderID].Messages.PostAsync(mssg);
            }
            } catch (Exception ex) {
                // After an abort, any failure returns null instead of throwing, so callers must
                // handle a null message.
                if (AbortExport == true) return null;
				var exMsg = ex.Message;
				if (ex.InnerException != null) {
					exMsg += "\n InnerException:" + ex.InnerException.Message + "\n StackTrace:" + ex.InnerException.StackTrace;
				}
				// Any other failure is wrapped in MSgraphGlobalException with code 515, the
				// account, and the message extended with the inner exception's message and stack
				// trace.
				throw new MSgraphGlobalException{code = 515, account = graphLogin.LoginEmail, exmsg = exMsg};
			}
        }
        
        /// <summary>
        /// Does a case-insensitive substring search and returns true on the first keyword found. An
        /// empty keyword array gives false, and an empty keyword matches any text.
        /// </summary>
        private static bool ContainsAny(string text, string[] keywords)
        {
            for (int index = 0; index < keywords.Length; index += 1) {
                string keyword = keywords[index];
                if ((text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) != -1)) {
                    return true;
                }
            }
            return false;
        }
        
        private static bool IsTransientError(System.Exception exception, String message)
        {
            // Graph API errors with status 429, 503, 504, 509, 401 or 500 count as transient.
            // Anything else is judged by searching the message text for the ResourceStrings
            // keywords.
            if (exception is ApiException apiException && (apiException.ResponseStatusCode == 429 || apiException.ResponseStatusCode == 503 || apiException.ResponseStatusCode == 504 || apiException.ResponseStatusCode == 509 || apiException.ResponseStatusCode == 401 || apiException.ResponseStatusCode == 500)) {
                return true;
            }
            return ContainsAny(message, ResourceStrings);
        }
        
        /// <summary>
        /// A Retry-After header wins: its first positive integer value in seconds is used, capped
        /// at 60, so "120" gives 60 seconds. Values that do not parse as integers are skipped, and
        /// errors while reading headers are swallowed.
        /// </summary>
        private static TimeSpan GetRetryDelay(System.Exception exception, int attempt)
        {
            try 
            {
                if (exception is ApiException apiException && apiException.ResponseHeaders != null) {
                    if (apiException.ResponseHeaders.TryGetValue("Retry-After", out IEnumerable<string> retryAfterValues)) {
                        foreach (String retryAfterValue in retryAfterValues) {
                            int seconds;
                            if (int.TryParse(retryAfterValue, out seconds) && seconds > 0) {
                                return TimeSpan.FromSeconds(Math.Min(seconds, 60));
                            }
                        }
                    }
                }
            } catch {}
            // Fallback backoff indexed by attempt: attempt 0 waits 2 seconds, attempt 3 waits 16,
            // and attempt 5 or higher waits 60.
            var delays = new int[] {2,4,8,16,32,60};
            return TimeSpan.FromSeconds(delays[Math.Min(attempt, delays.Length - 1)]);
        }
        
		/// <summary>
		/// Returns an empty list, never null, for a null collection. Null entries and blank
		/// addresses are dropped, and addresses are trimmed while display names are kept as given.
		/// </summary>
		private static List<Recipient> ToRecipients(MailAddressCollection addresses)
        {
            List<Recipient> recipients = new List<Recipient>();
            if (addresses == null) {
                return recipients;
            }
            foreach (MailAddress address in addresses) {
                if (address != null) {
                    if (string.IsNullOrWhiteSpace(address.Address)) {
                        continue;
                    }
                    recipients.Add(new Recipient {EmailAddress = new EmailAddress {Address = address.Address.Trim(), Name = address.DisplayName}});
                }
            }
            return recipients;
        }
        
        /// <summary>
        /// Appends "Z" as literal text without converting to UTC, so the caller must pass a UTC
        /// value for the string to be correct.
        /// </summary>
        private static string FormatIsoDate(DateTime date)
        {
            if ((date.Year < 1) || (date.Year > 9999)) {
                return null;
            }
            return date.ToString("yyyy-MM-dd\'T\'HH:mm:ss\'Z\'", CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Takes the first non-empty of the given name, the Content-Disposition file name and the
        /// content-type name, and falls back to "attachment.dat" when all are empty.
        /// </summary>
        private static string ResolveFileName(string name, Aspose.Email.Mime.ContentDisposition contentDisposition, Aspose.Email.Mime.ContentType contentType)
        {
            string fileName = name;
            if ((string.IsNullOrEmpty(fileName) && contentDisposition != null)) {
                fileName = contentDisposition.FileName;
            }
            if ((string.IsNullOrEmpty(fileName) && contentType != null)) {
                fileName = contentType.Name;
            }
            if (string.IsNullOrEmpty(fileName)) {
                fileName = "attachment.dat";
            }
            return fileName;
        }
        
        /// <summary>
        /// A null stream returns null, which callers treat as "skip this attachment". The stream is
        /// not disposed here.
        /// </summary>
        private static byte[] ReadStreamBytes(Stream stream)
        {
            if (stream == null) {
                return null;
            }
            // Seekable streams are rewound, so an earlier read does not cut off the copy.
            // Non-seekable streams are copied from their current position.
            if ((stream.CanSeek == true)) {
                stream.Position = 0;
            }
            using (MemoryStream memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
        
        /// <summary>
        /// Callers pass a non-null byte array, since Size is read from its length. The OdataType
        /// marks the object as a Graph file attachment when it is serialized.
        /// </summary>
        private static FileAttachment BuildFileAttachment(string name, string contentId, byte[] contentBytes, string contentType, bool isInline, DateTime lastModified)
        {
            var fileAttachment = new FileAttachment {OdataType = "#microsoft.graph.fileAttachment"};
			fileAttachment.Name = name;
            fileAttachment.ContentId = contentId;
            fileAttachment.ContentBytes = contentBytes;
            // An empty or missing media type becomes application/octet-stream.
            fileAttachment.ContentType = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
            fileAttachment.IsInline = isInline;
            fileAttachment.Size = contentBytes.Length;
            // A MinValue date (none known) leaves LastModifiedDateTime unset.
            if (lastModified != DateTime.MinValue) {
                fileAttachment.LastModifiedDateTime = DateTime.SpecifyKind(lastModified, DateTimeKind.Utc);
            }
            return fileAttachment;
        }
        
        /// <summary>
        /// Posts one attachment to messageId in mailboxUser's mailbox without going through a
        /// folder. Returns true on success and false on any failure, logging the failure unless the
        /// export has been aborted.
        /// </summary>
        private async Task<bool> PostAttachmentToMailboxAsync(string messageId, FileAttachment graphAttch, string mailboxUser)
        {
            try {
                await ConstantsDll.graphClientTar.Users[mailboxUser]
										.Messages[messageId]
										.Attachments.PostAsync(graphAttch)
										.ConfigureAwait(continueOnCapturedContext: false);
                return true;
            }
            catch (Exception ex) {
                if (AbortExport == true) return false;
				// The attachment object is formatted through ConstantsDll.PayloadFormat and
				// included in the log together with the stack trace and message id.
				string payloadJson = string.Format(ConstantsDll.PayloadFormat, graphAttch);
                LogDll.WriteErrorLog("Export Media message attachment but at attempt count " + ((exportFileInfo.FileDetails.RetryCnt / 3.4).ToString() ?? "") + " and retry sleep:" + ((LogAttachments.retrySleep / 3.4).ToString() ?? "") + "\r\n" + string.Format(ConstantsDll.Nine, ex) + string.Format(ConstantsDll.Ten, new object[] {
                    ex.StackTrace,
                    payloadJson,
                    messageId
                }));
                return false;
            }
        }
    }
}
