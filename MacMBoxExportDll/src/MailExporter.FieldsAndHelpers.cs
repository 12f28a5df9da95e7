using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Aspose.Email;
using Aspose.Email.Mapi;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
    public partial class MailExporter
    {
        // Set when the export is stopped: a Graph call failing after that gives null/false instead
        // of an error.
        public bool AbortExport;

        // Written in the Graph export's log lines before the MBOX's label.
        private string DiagPath = " mbox_files/";

        // PR_MESSAGE_CLASS as a Graph single-value extended property id.
        private const string X_MSGCLASS_PROPERTY_ID = "String 0x001A";

        // Graph takes an attachment of up to 3 MB inside the request that creates the message; a
        // larger one can only be uploaded to the created message.
        private const int InlineAttachmentLimit = 3 * 1024 * 1024;

        private readonly OAuth2Login graphLogin = new OAuth2Login();
        private readonly ExportFileInfo exportFileInfo = new ExportFileInfo();

        // The signed-in Graph account, whose mailbox the Graph messages are created in.
        private sealed class OAuth2Login
        {
            public string LoginEmail => ConstantsDll.resultTar?.Account?.Username;
        }

        private sealed class ExportFileInfo
        {
            public readonly FileDetailsInfo FileDetails = new FileDetailsInfo();
        }

        // The message being saved: approximate size of its attachments, status bits (1 = release each
        // attachment once its bytes are read) and its retry count.
        private sealed class FileDetailsInfo
        {
            public long ApprxmtSize;
            public int Status;
            public int RetryCnt;
        }

        /// <summary>
        /// Returns the local mail folder ("Mail/Local Folders") of Thunderbird's default profile, as
        /// profiles.ini under the home folder (~/.thunderbird, or ~/Library/Thunderbird on a Mac)
        /// lists it, with installFlag 0, or "Not Found" with installFlag 1.
        /// </summary>
        public string FindThunderbirdPath(ref int installFlag)
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            foreach (string root in new[] { Path.Combine(home, ".thunderbird"), Path.Combine(home, "Library", "Thunderbird") })
            {
                string ini = Path.Combine(root, "profiles.ini");
                if (!File.Exists(ini))
                    continue;
                var sections = new List<(string Name, Dictionary<string, string> Keys)>();
                foreach (string line in File.ReadAllLines(ini).Select(l => l.Trim()))
                {
                    if (line.StartsWith("[") && line.EndsWith("]"))
                        sections.Add((line.Substring(1, line.Length - 2), new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)));
                    else if (sections.Count > 0 && line.Contains('='))
                        sections[sections.Count - 1].Keys[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
                // The default is the one an [Install...] section names, else the profile marked
                // Default=1, else the first; a relative Path is under root.
                List<Dictionary<string, string>> profiles = sections.Where(s => s.Name.StartsWith("Profile") && s.Keys.ContainsKey("Path")).Select(s => s.Keys).ToList();
                string profile = sections.Where(s => s.Name.StartsWith("Install")).Select(s => s.Keys.GetValueOrDefault("Default")).FirstOrDefault(p => !string.IsNullOrEmpty(p))
                    ?? (profiles.FirstOrDefault(p => p.GetValueOrDefault("Default") == "1") ?? profiles.FirstOrDefault())?["Path"];
                if (profile != null)
                {
                    installFlag = 0;
                    return Path.Combine(root, profile, "Mail", "Local Folders");
                }
            }
            installFlag = 1;
            return "Not Found";
        }

        /// <summary>
        /// ExportMessageAsync with its arguments in another order: a draft skips the extended
        /// properties that mark the message as sent.
        /// </summary>
        private Task<Message> ImportMessageAsync(MailMessage message, bool isDraft, string destinationUserId, bool isRead, string mailboxUser)
        {
            return ExportMessageAsync(destinationUserId, message, mailboxUser, isDraft, isRead);
        }

        private List<FileAttachment> BuildFileAttachments(MailMessage message, string user)
        {
            return CollectFileAttachments(message, user).Where(a => a.ContentBytes.Length <= InlineAttachmentLimit).ToList();
        }

        private List<FileAttachment> BuildUploadOnlyAttachments(MailMessage message, string user)
        {
            return CollectFileAttachments(message, user).Where(a => a.ContentBytes.Length > InlineAttachmentLimit).ToList();
        }

        // The attachments, then the linked resources (inline), as Graph file attachments; a part
        // that cannot be read is logged and left out.
        private List<FileAttachment> CollectFileAttachments(MailMessage message, string user)
        {
            var result = new List<FileAttachment>();
            foreach (Aspose.Email.Attachment attachment in message.Attachments)
            {
                try
                {
                    byte[] bytes = ReadStreamBytes(attachment.ContentStream);
                    if (bytes != null) result.Add(BuildFileAttachment(ResolveFileName(attachment.Name, attachment.ContentDisposition, attachment.ContentType), attachment.ContentId, bytes, attachment.ContentType?.MediaType, false, attachment.ContentDisposition?.ModificationDate ?? DateTime.MinValue));
                }
                catch (Exception e) { LogDll.WriteErrorLog("Info: " + string.Format(ConstantsDll.One, e) + DiagPath + user + ": Failed to read an attachment"); }
            }
            foreach (Aspose.Email.LinkedResource resource in message.LinkedResources)
            {
                try
                {
                    byte[] bytes = ReadStreamBytes(resource.ContentStream);
                    if (bytes != null) result.Add(BuildFileAttachment(ResolveFileName(resource.ContentType?.Name, null, resource.ContentType), resource.ContentId, bytes, resource.ContentType?.MediaType, true, DateTime.MinValue));
                }
                catch (Exception e) { LogDll.WriteErrorLog("Info: " + string.Format(ConstantsDll.One, e) + DiagPath + user + ": Failed to read a linked resource"); }
            }
            return result;
        }

        // The HTML body when the message has one, else its text body.
        private string GetMessageBodyContent(MailMessage mailMessage)
        {
            return mailMessage.IsBodyHtml ? mailMessage.HtmlBody : mailMessage.Body;
        }

        // An attachment shown inside the body (an embedded image) rather than attached to the message.
        private static bool IsInlineAttachment(MapiAttachment attachment)
        {
            return attachment.IsInline;
        }

        // Null for a missing or blank address, which ToRecipients drops as well.
        private static Recipient BuildRecipient(MailAddress address)
        {
            if (address == null || string.IsNullOrWhiteSpace(address.Address))
                return null;
            return new Recipient { EmailAddress = new EmailAddress { Address = address.Address.Trim(), Name = address.DisplayName } };
        }

        private static Importance? MapImportance(MailPriority priority)
        {
            switch (priority)
            {
                case MailPriority.High: return Importance.High;
                case MailPriority.Low: return Importance.Low;
                default: return Importance.Normal;
            }
        }
    }
}
