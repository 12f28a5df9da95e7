/*
 * Adds a file attachment to an existing message in the target mailbox through Microsoft Graph.
 * Small attachments go in one POST, while larger ones go through an upload session that streams
 * the bytes in slices and resumes after failed attempts. Every failure is logged and reported as
 * false rather than thrown. A thin wrapper also forwards message creation to ImportMessageAsync.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Aspose.Email;
using Microsoft.Graph;
using Microsoft.Graph.Me.Messages.Item.Attachments.CreateUploadSession;
using Support;
using Message = Microsoft.Graph.Models.Message;

namespace MacMBoxExport
{
    public partial class MailExporter
    {
        /// <summary>
        /// Returns true only when Graph reports the attachment stored, and false on every failure
        /// path. The message messageId must already exist; attachmentName appears only in log and
        /// retry labels.
        /// </summary>
        private async Task<bool> UploadAttachmentAsync(string messageId, Microsoft.Graph.Models.FileAttachment attachment, string attachmentName)
        {
            try
            {
                // Only a byte count strictly below the configured threshold takes the
                // single-request path; a count equal to or above it uses an upload session.
                if (attachment.ContentBytes.Length < IntConstants.GetInt(8608))
                {
                    await ExecuteWithRetryAsync<Microsoft.Graph.Models.Attachment>(() => ConstantsDll.graphClientTar.Me.Messages[messageId].Attachments.PostAsync(attachment), StringTable.GetString(40704) + attachmentName + StringTable.GetString(40711));
                    return true;
                }
                // Size is taken from ContentBytes, the same array the upload stream is built from,
                // so the declared size matches the bytes sent.
                var uploadSessionBody = new CreateUploadSessionPostRequestBody
                {
                    AttachmentItem = new Microsoft.Graph.Models.AttachmentItem
                    {
                        AttachmentType = Microsoft.Graph.Models.AttachmentType.File,
                        Name = attachment.Name,
                        Size = attachment.ContentBytes.Length,
                        ContentType = attachment.ContentType,
                        IsInline = attachment.IsInline,
                        ContentId = attachment.ContentId
                    }
                };
                Microsoft.Graph.Models.UploadSession uploadSession = await ExecuteWithRetryAsync<Microsoft.Graph.Models.UploadSession>(() => ConstantsDll.graphClientTar.Me.Messages[messageId].Attachments.CreateUploadSession.PostAsync(uploadSessionBody), StringTable.GetString(40704) + attachmentName + StringTable.GetString(40720));
                using (var contentStream = new MemoryStream(attachment.ContentBytes))
                {
                    // The task reads contentStream slice by slice, so the using block has to
                    // enclose the whole retry loop to keep the stream open.
                    var uploadTask = new LargeFileUploadTask<Microsoft.Graph.Models.FileAttachment>(uploadSession, contentStream, IntConstants.GetInt(8648), ConstantsDll.graphClientTar.RequestAdapter);
                    UploadResult<Microsoft.Graph.Models.FileAttachment> uploadResult = null;
                    for (int attempt = 0; attempt < IntConstants.GetInt(8764); attempt++)
                    {
                        try
                        {
                            // Only the first attempt starts the upload; later attempts resume the
                            // same session instead of resending from the start.
                            if (attempt == 0) uploadResult = await uploadTask.UploadAsync(null, IntConstants.GetInt(8668));
                            else uploadResult = await uploadTask.ResumeAsync(null, IntConstants.GetInt(8680));
                            // A result that is returned but not successful does not break the
                            // loop, so the next attempt resumes at once without a delay.
                            if (uploadResult != null && uploadResult.UploadSucceeded) break;
                        }
                        catch (Exception ex)
                        {
                            LogDll.WriteErrorLog(StringTable.GetString(2729) + string.Format(ConstantsDll.One, ex) + StringTable.GetString(40729) + attachment.Name + StringTable.GetString(40756) + (attempt + 1).ToString() + StringTable.GetString(40817) + attachmentName + StringTable.GetString(40834));
                            // The wait grows linearly: after attempt index 0 it is the base
                            // seconds times 1, and after index 2 it is the base times 3.
                            await Task.Delay(TimeSpan.FromSeconds(IntConstants.GetInt(8744) * (attempt + 1)));
                        }
                    }
                    // A configured attempt count of zero leaves uploadResult null and lands here
                    // as a failure.
                    if (uploadResult == null || !uploadResult.UploadSucceeded)
                    {
                        LogDll.WriteErrorLog(StringTable.GetString(40843) + attachment.Name + StringTable.GetString(40928) + attachmentName + StringTable.GetString(40943));
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Also catches failures from the single POST and from session creation, and logs
                // the attachment size.
                LogDll.WriteErrorLog(StringTable.GetString(2729) + string.Format(ConstantsDll.One, ex) + StringTable.GetString(40729) + attachment.Name + StringTable.GetString(40952) + attachment.ContentBytes.Length.ToString() + StringTable.GetString(40959) + attachmentName + StringTable.GetString(41008));
                return false;
            }
        }

        private async Task<Message> CreateMessageAsync(MailMessage mailMessage, bool isDraft, string destinationUserId)
        {
            // Passes true for the fourth argument whenever the configured integer is nonzero.
            return await ImportMessageAsync(mailMessage, isDraft, destinationUserId, IntConstants.GetInt(8856) != 0, StringTable.GetString(41017));
        }
    }
}
