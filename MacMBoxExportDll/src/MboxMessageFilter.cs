/*
 * Decides whether a parsed mail message passes the user's filter settings, and whether a folder
 * path is excluded. CheckMessageSave treats the attachment flags as hard rejections first. It then
 * counts each enabled criterion (subject, sender, To/Cc/Bcc, date range) and accepts the message
 * when any one of them matches, so the criteria combine with OR. Property and header reads are
 * wrapped so that a throwing read counts as no match instead of failing. IsFolderExcluded compares
 * path segments against ExcludeFolderList, which ParseFolderList can build from separated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using Aspose.Email;

namespace MacMBoxExport
{
    
    public sealed class MboxMessageFilter
    {
        /// <summary>
        /// Master switch: when false, CheckMessageSave returns false for every message and
        /// IsFolderExcluded returns false for every path.
        /// </summary>
        public bool FilterEnabled;
        
        public bool CheckReceivedDate;
        
        public bool CheckFrom;
        
        public bool CheckTo;
        
        public bool CheckCc;
        
        public bool CheckBcc;
        
        public bool CheckSubject;
        
        public bool CheckFolderExclusion;
        
        public bool ReservedOption;
        
        public bool ExcludeWithAttachments;
        
        public bool ExcludeWithoutAttachments;
        
        /// <summary>
        /// A value of 2 filters on the message Date header; any other value uses the first Received
        /// header, falling back to Date.
        /// </summary>
        public int iDateType = 0;
        
        /// <summary>
        /// Only the day parts of nsDate1 and nsDate2 are used; CheckMessageSave sets the times
        /// itself.
        /// </summary>
        public DateTime nsDate1;
        
        public DateTime nsDate2;
        
        public string strFromCtrl = string.Empty;
        
        public string strToCtrl = string.Empty;
        
        public string strCcCtrl = string.Empty;
        
        public string strBccCtrl = string.Empty;
        
        public string strSubCtrl = string.Empty;
        
        public List<string> ExcludeFolderList = new List<string>();
        
        /// <summary>
        /// CheckFolderExclusion is not counted here, because folders are filtered through
        /// IsFolderExcluded rather than per message.
        /// </summary>
        public bool HasMessageFilters => FilterEnabled && (CheckReceivedDate || CheckFrom || CheckTo || CheckCc || CheckBcc || CheckSubject || ExcludeWithAttachments || ExcludeWithoutAttachments);

        
        public bool CheckMessageSave(MailMessage mailMessage)
        {
            // A disabled filter or a null message yields false, meaning not saved, rather than
            // passing everything.
            if (!FilterEnabled || mailMessage == null)
            {
                return false;
            }

            // These vetoes run before any criterion is counted. If both flags are set, every
            // message is rejected, since one of the two conditions always holds.
            if (ExcludeWithAttachments || ExcludeWithoutAttachments)
            {
                bool hasAttachment = false;
                // If reading Attachments throws, the message is treated as having no attachments.
                try
                {
                    hasAttachment = mailMessage.Attachments != null && mailMessage.Attachments.Count > 0;
                }
                catch
                {
                }

                if (ExcludeWithAttachments && hasAttachment)
                {
                    return false;
                }

                if (ExcludeWithoutAttachments && !hasAttachment)
                {
                    return false;
                }
            }

            // activeCount counts the enabled criteria and matchCount the satisfied ones; only
            // matchCount > 0 matters once any criterion is enabled.
            int activeCount = 0;
            int matchCount = 0;

            if (CheckSubject)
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

                // A blank search string never matches, so an enabled criterion with empty text
                // adds to activeCount without ever adding to matchCount.
                if (ContainsTextIgnoreCase(subject, strSubCtrl))
                {
                    matchCount++;
                }
            }

            if (CheckFrom)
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

            if (CheckTo)
            {
                activeCount++;
                // The lambda defers the property read into GetRecipients' try block, so an
                // exception while reading it becomes an empty recipient list.
                if (AnyRecipientMatches(GetRecipients(() => mailMessage.To), strToCtrl))
                {
                    matchCount++;
                }
            }

            if (CheckCc)
            {
                activeCount++;
                if (AnyRecipientMatches(GetRecipients(() => mailMessage.CC), strCcCtrl))
                {
                    matchCount++;
                }
            }

            if (CheckBcc)
            {
                activeCount++;
                if (AnyRecipientMatches(GetRecipients(() => mailMessage.Bcc), strBccCtrl))
                {
                    matchCount++;
                }
            }

            if (CheckReceivedDate)
            {
                activeCount++;

                DateTime messageDate;
                if (iDateType == 2)
                {
                    messageDate = GetSentDate(mailMessage);
                }
                else
                {
                    messageDate = GetReceivedDate(mailMessage);
                }
                // The bounds cover whole days inclusively. For example, nsDate1 at 14:00 and
                // nsDate2 two days later at 08:00 give a range from 00:00:00 on the first day to
                // 23:59:59 on the last. If nsDate1 falls after nsDate2, nothing matches.
                DateTime rangeStart = new DateTime(nsDate1.Year, nsDate1.Month, nsDate1.Day, 0, 0, 0);
                DateTime rangeEnd = new DateTime(nsDate2.Year, nsDate2.Month, nsDate2.Day, 23, 59, 59);

                // DateTime.MinValue marks an unreadable date and never counts as a match.
                if (messageDate != DateTime.MinValue && messageDate >= rangeStart && messageDate <= rangeEnd)
                {
                    matchCount++;
                }
            }

            // With only the attachment flags enabled, surviving the attachment check is enough to
            // save the message.
            if (activeCount == 0)
            {
                return true;
            }

            return matchCount > 0;
        }

        
        public bool IsFolderExcluded(string folderPath)
        {
            if (!FilterEnabled || !CheckFolderExclusion || string.IsNullOrEmpty(folderPath) || ExcludeFolderList == null)
            {
                return false;
            }

            // Split path segments and derive clean folder names
            string[] segments = folderPath.Split(new[] { '\\', '/' }).Select(s => MboxFolderMapping.StripMboxExtension(s)).ToArray();

            // Matching is on whole segments, ignoring case, so an entry "Work" matches a path
            // "A/work/B" but not "A/Workshop".
            foreach (string exclude in ExcludeFolderList)
            {
                string cleanName = MboxFolderMapping.StripMboxExtension(exclude);
                // Entries that reduce to nothing are skipped, so they cannot match the empty
                // segments produced by leading or doubled separators.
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

        
        /// <summary>
        /// For example, " Inbox; Sent,,Drafts " gives Inbox, Sent and Drafts; null gives an empty
        /// list.
        /// </summary>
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

            // Only the search value is trimmed, so surrounding spaces typed in a control do not
            // block a match.
            return source.IndexOf(value.Trim(), StringComparison.OrdinalIgnoreCase) != -1;
        }

        
        private static IEnumerable<MailAddress> GetRecipients(Func<MailAddressCollection> getter)
        {
            try
            {
                MailAddressCollection recipients = getter();
                if (recipients != null)
                {
                    // ToList enumerates inside the try block, so errors raised during enumeration
                    // are also swallowed.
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

                // A recipient matches on either its address or its display name.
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
                // Any exception here yields DateTime.MinValue, which the range check treats as
                // having no date.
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
                // Only the first Received header is read. The date is the text after its last
                // semicolon, with any trailing parenthesised comment removed before parsing.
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

                        // AdjustToUniversal makes parsed.DateTime the UTC clock time of the
                        // header's timestamp.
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

            // Reached when the header is missing, has no semicolon, fails to parse, or the read
            // throws.
            return GetSentDate(mailMessage);
        }
    }
}
