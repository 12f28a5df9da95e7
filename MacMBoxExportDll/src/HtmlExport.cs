/*
 * Renders an Aspose.Email MailMessage as one HTML page and writes it to disk.
 * SaveSelfContainedHtml asks BuildSelfContainedHtml for the offline page, writes it as UTF-8
 * without a byte-order mark, and reports success as a bool. The builder uses Replace to swap
 * "cid:" references for data URIs made by ReadAll and DataUri, AppendHeaderRow for the header
 * table, and FormatSize for attachment sizes. No state is shared between calls.
 */
namespace MacMBoxExport
{
    using System;
    using System.Text;
    using System.IO;
    using System.Net;
    using Aspose.Email;
    public static partial class HtmlExport
    {
        private static string EncodeSafe(string s)
        {
            // Null becomes empty, so a missing subject or body encodes to "" instead of throwing.
            return WebUtility.HtmlEncode(s ?? "");
        }
        static string FormatSize(long bytes)
        {
            // Divides by 1024 until the value is below 1024 or GB is reached. For example, 1536
            // becomes "1.5 KB", 1024 becomes "1 KB", and 5,000,000,000 becomes "4.7 GB".
            string[] sizes = { "B", "KB", "MB", "GB" }; int order = 0;
            double len = bytes;
            while (len >= 1024 && order < sizes.Length - 1) { order++; len /= 1024; }
            return $"{len:0.#} {sizes[order]}";
        }

        static string Replace(string text, string search, string replace)
        {
            // An empty search is returned unchanged, since IndexOf of "" always matches at pos and
            // the loop would never end. Null text is returned as null.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(search)) return text;
            int pos = 0; var sb = new StringBuilder(text.Length);
            int index;
            while ((index = text.IndexOf(search, pos, StringComparison.Ordinal)) >= 0)
            { sb.Append(text, pos, index - pos); sb.Append(replace); pos = index + search.Length; }
            sb.Append(text, pos, text.Length - pos);
            return sb.ToString();
        }

        public static bool SaveSelfContainedHtml(MailMessage mail, string path)
        {
            try
            {
                File.WriteAllText(path, BuildSelfContainedHtml(mail, offline: true), new UTF8Encoding(false));

                // Checks that the file exists and is non-empty after writing, so those cases also
                // take the failure path.
                if (!File.Exists(path)) throw new IOException("File was not written.");
                if (new FileInfo(path).Length == 0) throw new IOException("Zero-length file written.");

                return true;
            }
            catch (Exception ex)
            {
                _ = LogDll.WriteErrorLog("" + string.Format(ConstantsDll.One, ex) + "SaveSelfContainedHtml() failed.");
                // Removes any partial file so a failed export leaves nothing behind. Errors from
                // the delete are swallowed, so false is still returned.
                try { if (File.Exists(path)) File.Delete(path); } catch { }
                return false;
            }
        }

        internal static string EncodeHtmlString(string s){ return System.Net.WebUtility.HtmlEncode(s ?? string.Empty); }

        /// <summary>
        /// One HTML page of the message: a header table (From, To, Cc, Subject, Date), the body and
        /// the list of attachments with their sizes. Offline, the images the body refers to by
        /// "cid:" and the attachments are written into the page as data: URIs, so it needs no other file.
        /// </summary>
        public static string BuildSelfContainedHtml(MailMessage mail, bool offline)
        {
            // Plain text is encoded and wrapped in pre to keep its line breaks, while an HTML body
            // is inserted as is.
            string body = mail.IsBodyHtml ? mail.HtmlBody : "<pre>" + EncodeSafe(mail.Body) + "</pre>";
            if (offline)
            {
                foreach (LinkedResource resource in mail.LinkedResources)
                {
                    // Resources without a Content-ID cannot be referenced by "cid:" and are
                    // skipped. Matching is ordinal and case-sensitive.
                    if (!string.IsNullOrEmpty(resource.ContentId))
                        body = Replace(body, "cid:" + resource.ContentId, DataUri(resource.ContentType?.MediaType, ReadAll(resource.ContentStream)));
                }
            }
            var sb = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + EncodeSafe(mail.Subject) + "</title></head><body>\n<table>\n");
            AppendHeaderRow(sb, "From", mail.From?.ToString());
            AppendHeaderRow(sb, "To", mail.To.ToString());
            AppendHeaderRow(sb, "Cc", mail.CC.ToString());
            AppendHeaderRow(sb, "Subject", mail.Subject);
            // DateTime.MinValue counts as no date, so the row is left out.
            AppendHeaderRow(sb, "Date", mail.Date == DateTime.MinValue ? "" : mail.Date.ToString("R"));
            sb.Append("</table>\n<hr>\n").Append(body).Append('\n');
            if (mail.Attachments.Count > 0)
            {
                sb.Append("<hr>\n<ul>\n");
                foreach (Attachment attachment in mail.Attachments)
                {
                    // The stream is read even when not offline, because its length gives the
                    // displayed size.
                    byte[] bytes = ReadAll(attachment.ContentStream);
                    string name = EncodeSafe(attachment.Name);
                    sb.Append("<li>").Append(offline ? "<a download=\"" + name + "\" href=\"" + DataUri(attachment.ContentType?.MediaType, bytes) + "\">" + name + "</a>" : name)
                      .Append(" (").Append(FormatSize(bytes.Length)).Append(")</li>\n");
                }
                sb.Append("</ul>\n");
            }
            return sb.Append("</body></html>\n").ToString();
        }

        static void AppendHeaderRow(StringBuilder sb, string label, string value)
        {
            // Null or empty values drop the whole row, so a message without Cc shows no Cc line.
            if (!string.IsNullOrEmpty(value))
                sb.Append("<tr><th align=\"left\">").Append(label).Append(":</th><td>").Append(EncodeSafe(value)).Append("</td></tr>\n");
        }

        static string DataUri(string mediaType, byte[] bytes)
        {
            // Without a media type, application/octet-stream is used. Base64 grows the payload by
            // 4/3, so 3 bytes become 4 characters.
            return "data:" + (string.IsNullOrEmpty(mediaType) ? "application/octet-stream" : mediaType) + ";base64," + Convert.ToBase64String(bytes);
        }

        static byte[] ReadAll(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                // A null stream yields an empty array, shown as "0 B". Copying starts at the
                // stream's current position.
                stream?.CopyTo(copy);
                return copy.ToArray();
            }
        }

    }

}
