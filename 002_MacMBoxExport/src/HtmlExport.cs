namespace MacMBoxExport
{
    using System;
    using System.Linq;
    using System.Text;
    using System.IO;
    using System.Net;
    using static Program;
    using Aspose.Email.Parsers;
    using Aspose.Email;
    public static partial class HtmlExport
    {
        private static string EncodeSafe(string s)
        {
            return WebUtility.HtmlEncode(s ?? "");
        }
        static string FormatSize(long bytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB" }; int order = 0;
            double len = bytes;
            while (len >= 1024 && order < sizes.Length - 1) { order++; len /= 1024; }
            return $"{len:0.#} {sizes[order]}";
        }

        static string Replace(string text, string search, string replace)
        {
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

                if (!File.Exists(path)) throw new IOException("File was not written.");
                if (new FileInfo(path).Length == 0) throw new IOException("Zero-length file written.");

                return true;
            }
            catch (Exception ex)
            {
                _ = LogDll.WriteErrorLog("" + string.Format(ConstantsDll.One, ex) + "SaveSelfContainedHtml() failed.");
                try { if (File.Exists(path)) File.Delete(path); } catch { }
                return false;
            }
        }

        internal static string EncodeHtmlString(string s){ return System.Net.WebUtility.HtmlEncode(s ?? string.Empty); }

    }

}
