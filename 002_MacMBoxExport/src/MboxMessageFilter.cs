using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using Aspose.Email;

namespace MacMBoxExport
{
    
    public sealed class MboxMessageFilter
    {
        public bool T31C; // filter enabled
        
        public bool T31C1; // check date
        
        public bool T31C2; // check From
        
        public bool T31C3; // check To
        
        public bool T31C4; // check Cc
        
        public bool T31C5; // check Bcc
        
        public bool T31C6; // check Subject
        
        public bool T31C7; // exclude folders
        
        public bool T31C8; // exclude empty folders
        
        public bool T31C9; // exclude messages with attachments
        
        public bool T31C10; // include only messages with attachments
        
        public int iDateType = 0;
        
        public DateTime nsDate1;
        
        public DateTime nsDate2;
        
        public string strFromCtrl = string.Empty;
        
        public string strToCtrl = string.Empty;
        
        public string strCcCtrl = string.Empty;
        
        public string strBccCtrl = string.Empty;
        
        public string strSubCtrl = string.Empty;
        
        public List<string> ExcludeFolderList = new List<string>();
        
        public bool HasMessageFilters => T31C && (T31C1 || T31C2 || T31C3 || T31C4 || T31C5 || T31C6 || T31C9 || T31C10);

        
        public bool CheckMessageSave(MailMessage mailMessage)
        {
            if (!T31C || mailMessage == null)
            {
                return false;
            }

            if (T31C9 || T31C10)
            {
                bool hasAttachment = false;
                try
                {
                    hasAttachment = mailMessage.Attachments != null && mailMessage.Attachments.Count > 0;
                }
                catch
                {
                }

                if (T31C9 && hasAttachment)
                {
                    return false;
                }

                if (T31C10 && !hasAttachment)
                {
                    return false;
                }
            }

            int activeCount = 0;
            int matchCount = 0;

            if (T31C6)
            {
                activeCount++;
                string subject = null;
                try
                {
                    subject = mailMessage.Subject;
                }
                catch
                {
                }

                if (ContainsTextIgnoreCase(subject, strSubCtrl))
                {
                    matchCount++;
                }
            }

            if (T31C2)
            {
                activeCount++;
                string from = null;
                try
                {
                    from = mailMessage.From?.ToString();
                }
                catch
                {
                }

                if (ContainsTextIgnoreCase(from, strFromCtrl))
                {
                    matchCount++;
                }
            }

            if (T31C3)
            {
                activeCount++;
                if (AnyRecipientMatches(GetRecipients(() => mailMessage.To), strToCtrl))
                {
                    matchCount++;
                }
            }

            if (T31C4)
            {
                activeCount++;
                if (AnyRecipientMatches(GetRecipients(() => mailMessage.CC), strCcCtrl))
                {
                    matchCount++;
                }
            }

            if (T31C5)
            {
                activeCount++;
                if (AnyRecipientMatches(GetRecipients(() => mailMessage.Bcc), strBccCtrl))
                {
                    matchCount++;
                }
            }

            if (T31C1)
            {
                activeCount++;

                DateTime messageDate;
                if (iDateType == 1)
                {
                    messageDate = GetSentDate(mailMessage);
                }
                else
                {
                    messageDate = GetReceivedDate(mailMessage);
                }
                DateTime rangeStart = new DateTime(nsDate1.Year, nsDate1.Month, nsDate1.Day, 0, 0, 0);
                DateTime rangeEnd = new DateTime(nsDate2.Year, nsDate2.Month, nsDate2.Day, 23, 59, 59);

                if (messageDate != DateTime.MinValue && messageDate >= rangeStart && messageDate <= rangeEnd)
                {
                    matchCount++;
                }
            }

            if (activeCount == 0)
            {
                return true;
            }

            return matchCount > 0;
        }

        
        public bool IsFolderExcluded(string folderPath)
        {
            if (!T31C || !T31C7 || string.IsNullOrEmpty(folderPath) || ExcludeFolderList == null)
            {
                return false;
            }

            // Split path segments and derive clean folder names
            string[] segments = folderPath.Split(new[] { '\\', '/' }).Select(s => MboxFolderMapping.StripMboxExtension(s)).ToArray();

            foreach (string exclude in ExcludeFolderList)
            {
                string cleanName = MboxFolderMapping.StripMboxExtension(exclude);
                if (cleanName.Length == 0)
                {
                    continue;
                }

                if (segments.Any(segment => string.Equals(segment, cleanName, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
            }

            return false;
        }

        
        public static List<string> ParseFolderList(string text)
        {
            return (text ?? string.Empty)
                .Split(new[] { ',', ';' })
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .ToList();
        }

        
        private static bool ContainsTextIgnoreCase(string source, string value)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(value))
            {
                return false;
            }

            return source.IndexOf(value.Trim(), StringComparison.OrdinalIgnoreCase) != -1;
        }

        
        private static IEnumerable<MailAddress> GetRecipients(Func<MailAddressCollection> getter)
        {
            try
            {
                MailAddressCollection recipients = getter();
                if (recipients != null)
                {
                    return recipients.Cast<MailAddress>().ToList();
                }
            }
            catch
            {
            }

            return Enumerable.Empty<MailAddress>();
        }

        
        private static bool AnyRecipientMatches(IEnumerable<MailAddress> recipients, string value)
        {
            foreach (MailAddress address in recipients)
            {
                if (address == null)
                {
                    continue;
                }

                if (ContainsTextIgnoreCase(address.Address, value) || ContainsTextIgnoreCase(address.DisplayName, value))
                {
                    return true;
                }
            }

            return false;
        }

        
        private static DateTime GetSentDate(MailMessage mailMessage)
        {
            try
            {
                return mailMessage.Date;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        
        public static DateTime GetReceivedDate(MailMessage mailMessage)
        {
            try
            {
                string[] receivedHeaders = mailMessage.Headers?.GetValues("Received");
                if (receivedHeaders != null && receivedHeaders.Length > 0)
                {
                    string first = receivedHeaders[0];
                    int markerIdx = first.LastIndexOf(';');
                    if (markerIdx >= 0)
                    {
                        string datePart = first.Substring(markerIdx + 1).Trim();
                        int parenIdx = datePart.IndexOf('(');
                        if (parenIdx > 0)
                        {
                            datePart = datePart.Substring(0, parenIdx).Trim();
                        }

                        if (DateTimeOffset.TryParse(datePart, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var parsed))
                        {
                            return parsed.DateTime;
                        }
                    }
                }
            }
            catch
            {
            }

            return GetSentDate(mailMessage);
        }
    }
}
