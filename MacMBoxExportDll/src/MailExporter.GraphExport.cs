/*
 * Turns one parsed source mail message into a Microsoft Graph message and creates it in a folder
 * of the destination user's mailbox. Body, recipients, send date and sender are each read inside
 * their own try block. When one of those reads fails, it is logged and the message still goes out
 * with that part's default. Attachments are split in two. Those that fit under
 * InlineAttachmentLimit in running total travel with the create call. The rest are uploaded one at
 * a time afterwards, against the id Graph returns.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Aspose.Email;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
    public partial class MailExporter
    {
/// <summary>
/// Returns the created Graph message, or null when the destination id is empty or building or
/// creating the message throws. SkipExtendedProperties controls both the message-class property and
/// the High importance flag.
/// </summary>
public async Task<Message?> ExportMessageAsync(string DestinationUserId, MailMessage SourceMessage, string MailboxUser, bool SkipExtendedProperties, bool IsRead)
{
    //Guard: destination user required
    if (string.IsNullOrEmpty(DestinationUserId))
    {
        // Nothing is sent to Graph when there is no destination user.
        LogDll.WriteErrorLog($"{DiagPath}{MailboxUser}: destination user id was empty");
        return null;
    }

    try
    {
        //Body: HTML when the source is HTML
        string bodyContent = string.Empty;
        // These defaults stand if extraction throws, so the message is created with an empty text
        // body.
        BodyType bodyType = BodyType.Text;
        try
        {
            if (SourceMessage.BodyType == Aspose.Email.Mapi.BodyContentType.Html)
            {
                bodyContent = SourceMessage.HtmlBody;
                bodyType = BodyType.Html;
            }
            else
            {
                bodyContent = SourceMessage.Body;
                bodyType = BodyType.Text;
            }
        }
        catch (Exception e)
        {
            LogDll.WriteErrorLog("Info: " + string.Format(ConstantsDll.One, e) + DiagPath + MailboxUser + ": Failed to extract mail body for Graph message");
        }

        //Recipients: To, Cc, Bcc and Reply-To lists
        List<Recipient> toList = new List<Recipient>();
        List<Recipient> ccList = new List<Recipient>();
        List<Recipient> bccList = new List<Recipient>();
        List<Recipient> replyToList = new List<Recipient>();
        // Each list starts empty, so a failed read leaves an empty recipient list rather than null
        // on the Graph message.
        try { toList = ToRecipients(SourceMessage.To); } catch (Exception e) { LogDll.WriteErrorLog("Info: " + string.Format(ConstantsDll.One, e) + DiagPath + MailboxUser + ": Failed to read To recipients"); }
        try { ccList = ToRecipients(SourceMessage.CC); } catch (Exception e) { LogDll.WriteErrorLog("Info: " + string.Format(ConstantsDll.One, e) + DiagPath + MailboxUser + ": Failed to read CC recipients"); }
        try { bccList = ToRecipients(SourceMessage.Bcc); } catch (Exception e) { LogDll.WriteErrorLog("Info: " + string.Format(ConstantsDll.One, e) + DiagPath + MailboxUser + ": Failed to read BCC recipients"); }
        try { replyToList = ToRecipients(SourceMessage.ReplyToList); } catch (Exception e) { LogDll.WriteErrorLog("Info: " + string.Format(ConstantsDll.One, e) + DiagPath + MailboxUser + ": Failed to read Reply-To list"); }

        //Date: resolve the preserved send date
        string? sentDateValue = null;
        // On failure sentDateValue stays null, and that suppresses both SystemTime properties
        // added below.
        try { sentDateValue = FormatIsoDate(SourceMessage.Date); } catch (Exception e) { LogDll.WriteErrorLog("Info: " + string.Format(ConstantsDll.One, e) + DiagPath + MailboxUser + ": Failed to resolve send date for Graph message"); }

        //Attachments: embed up to the inline size limit, upload the rest afterwards
        List<FileAttachment> attachmentNodes = BuildFileAttachments(SourceMessage, MailboxUser);
        // Upload-only attachments are never considered for embedding; they always go through the
        // post-creation upload path.
        List<FileAttachment> uploadOnlyAttachments = BuildUploadOnlyAttachments(SourceMessage, MailboxUser);
        var embeddedAttachments = new List<Microsoft.Graph.Models.Attachment>();
        var overflowAttachments = new List<FileAttachment>();
        long runningBytes = 0;
        foreach (var one in attachmentNodes)
        {
            // Greedy fill that does not stop at the first miss. For example, with a limit of 10
            // and attachments of 6, 5 and 3 bytes, the 6 is embedded (running 6), the 5 overflows
            // (11 > 10), and the 3 is still embedded (running 9).
            if (runningBytes + one.ContentBytes.Length <= InlineAttachmentLimit)
            {
                embeddedAttachments.Add(one);
                runningBytes += one.ContentBytes.Length;
            }
            else
            {
                overflowAttachments.Add(one);
            }
        }
        // Upload order is the oversized inline candidates in their original order, then the
        // upload-only attachments.
        overflowAttachments.AddRange(uploadOnlyAttachments);

        //From recipient when the source carried one
        string? fromAddress = null;
        string? fromName = null;
        try
        {
            fromAddress = SourceMessage.From?.Address;
            fromName = SourceMessage.From?.DisplayName;
        }
        catch (Exception e)
        {
            LogDll.WriteErrorLog("Info: " + string.Format(ConstantsDll.One, e) + DiagPath + MailboxUser + ": Failed to read From address for Graph message");
        }

        //Extended properties: message class and sent time
        var extendedProperties = new List<SingleValueLegacyExtendedProperty>();
        if (!SkipExtendedProperties)
        {
            extendedProperties.Add(new SingleValueLegacyExtendedProperty
            {
                Id = X_MSGCLASS_PROPERTY_ID,
                Value = ConstantsDll.Six
            });
        }
        // The same resolved date is written to two properties. This happens whenever a date was
        // resolved, independent of SkipExtendedProperties.
        if (sentDateValue != null)
        {
            extendedProperties.Add(new SingleValueLegacyExtendedProperty
            {
                Id = "SystemTime 0x0039",
                Value = sentDateValue
            });
            extendedProperties.Add(new SingleValueLegacyExtendedProperty
            {
                Id = "SystemTime 0x0E06",
                Value = sentDateValue
            });
        }
        // HasAttachments reflects only the inline-candidate attachments, not the upload-only ones.
        // The ?? guards against a null HtmlBody or Body.
        var messageObject = new Message
        {
            Subject = SourceMessage.Subject,
            Body = new ItemBody
            {
                ContentType = bodyType,
                Content = bodyContent ?? string.Empty
            },
            IsRead = IsRead,
            ToRecipients = toList,
            CcRecipients = ccList,
            BccRecipients = bccList,
            ReplyTo = replyToList,
            HasAttachments = attachmentNodes.Count > 0,
            Attachments = embeddedAttachments,
            SingleValueExtendedProperties = extendedProperties
        };

        if (!SkipExtendedProperties)
        {
            messageObject.Importance = Importance.High;
        }

        //Sender and From only when the source carried a From
        if (!string.IsNullOrWhiteSpace(fromAddress))
        {
            // Sender carries only the trimmed address, while From also carries the display name.
            // Both are left unset when the source had no From address.
            messageObject.Sender = new Recipient
            {
                EmailAddress = new EmailAddress { Address = fromAddress!.Trim() }
            };
            messageObject.From = new Recipient
            {
                EmailAddress = new EmailAddress { Address = fromAddress!.Trim(), Name = fromName }
            };
        }

        //Create the message and take the new Graph id
        Message? createdMessage;
        try
        {
            // Creation goes through ExecuteWithRetryAsync; an exception that escapes it means the message is
            // skipped.
            createdMessage = await ExecuteWithRetryAsync(
                () => ConstantsDll.graphClientTar.Users[DestinationUserId].MailFolders[ConstantsDll.Zero].Messages.PostAsync(messageObject)!,
                "Graph createMessage call for: mbox_files/" + MailboxUser);
        }
        catch (Exception e)
        {
            LogDll.WriteErrorLog("Info: " + string.Format(ConstantsDll.One, e) + DiagPath + MailboxUser + ": Failed to create Graph message object");
            return null;
        }

        // Without an id there is nothing to attach to, so overflow attachments are dropped and
        // whatever came back is returned as is.
        if (createdMessage == null || string.IsNullOrEmpty(createdMessage.Id))
        {
            return createdMessage;
        }

        //Upload each remaining attachment to the created message
        foreach (FileAttachment overflow in overflowAttachments)
        {
            // Uploads run one after another, each awaited before the next starts. The created
            // message is returned once they finish, whatever their results.
            await UploadAttachmentAsync(createdMessage.Id!, overflow, MailboxUser);
        }

        return createdMessage;
    }
    catch (Exception e)
    {
        // Catches anything outside the inner guards, such as attachment building or an upload
        // throwing. The method then falls through to return null even if the message was already
        // created.
        LogDll.WriteErrorLog(ConstantsDll.Info + string.Format(ConstantsDll.One, e) + DiagPath + MailboxUser + ": Failed to build Graph message object");
    }
    return null;
}
    }
}
