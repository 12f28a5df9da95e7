using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace MacMBoxExport
{
    public class LogDll
    {
        // When non-null, message-save failures are being coalesced by
        // BeginMessageFailureBatch/FlushMessageFailureBatch into a consolidated block.
        private static List<string> MessageFailureBatch;
        // Start of the conversion session covered by the report header.
        private static DateTime ReportStartedAt;
        // Set when the last line written to the log was blank.
        private static bool LastLogLineWasBlank;
        private const int ReportLabelWidth = 70;
        private const int ReportReservedLineCount = 32;
        private static readonly object LogFileLock = new object();
        private static readonly object FailLogFileLock = new object();
        private static readonly object ErrorLogFileLock = new object();
        private static readonly object BatchLock = new object();
        private static string GetReportDirectory()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + ConstantsDll.PATH_SEPARATOR + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.PATH_SEPARATOR + ConstantsDll.PRODUCTNAMEDIR;
        }

        private static string GetLogFile()
        {
            return GetReportDirectory() + ConstantsDll.LOGFILE;
        }

        private static bool AppendLogLines(string path, string message, object fileLock)
        {
            try
            {
                lock (fileLock)
                {
                    string dir = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    // Unlike WriteLog, these files get no line splitting, trimming or blank-line
                    // collapsing. ReadWrite sharing lets other handles open the file while it is
                    // appended.
                    using (FileStream handle = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    using (StreamWriter writer = new StreamWriter(handle))
                    {
                        writer.WriteLine(message);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, including directory creation, comes back as false and is never
                // thrown.
                return false;
            }
        }

        public static string ReportRule(char character = '=')
        {
            return new string(character, ReportLabelWidth);
        }

        public static string ReportField(string label, object value)
        {
            // Labels are padded, never truncated, to 70 characters, so "Product" gets 63 spaces
            // before ": ". A label longer than 70 pushes its colon out of line.
            return (label ?? string.Empty).PadRight(ReportLabelWidth) + ": " + (value == null ? string.Empty : value.ToString());
        }

        /// <summary>
        /// A heading preceded by a blank line and followed by a rule as long as
        /// the title, at least ten characters.
        /// </summary>
        public static void WriteSection(string title, char underline = '-')
        {
            WriteLog("");
            WriteLog(title ?? string.Empty);
            WriteLog(new string(underline, Math.Max(10, (title ?? string.Empty).Length)));
        }

        public static void BeginConversionReport(string product, string operatingSystem, string hardware,
                                                 string savingType, string destination,
                                                 DateTime? startedAt = null)
        {
            ReportStartedAt = startedAt ?? DateTime.Now;

            // A blank line first: prior log content may not end in one, and the
            // report must read as its own block in an appended file.
            WriteLog("");
            WriteLog(ReportRule());
            WriteLog("OUTPUT CONVERSION   " + ReportStartedAt.ToString("yyyy-MM-dd HH:mm:ss"));
            WriteLog(ReportRule());
            WriteLog("");
            WriteLog(ReportField("Product", product));
            WriteSection("System");
            WriteLog(ReportField("Operating System", operatingSystem));
            WriteLog(ReportField("Hardware", hardware));
            WriteReportField("Saving Type", savingType);
            WriteLog(ReportField("Destination", destination));
        }

        /// <summary>
        /// A "Label : Value" line in the report's aligned format. Use this for
        /// every report entry so the colons line up.
        /// </summary>
        public static void WriteReportField(string label, object value)
        {
            WriteLog(ReportField(label, value));
        }

        /// <summary>Separator between the report and the export log.</summary>
        public static void WriteReportDivider()
        {
            WriteLog("");
            WriteLog(ReportRule());
        }

        /// <summary>Duration as h:mm:ss.fff, preceded by a day count from one day on.</summary>
        public static string FormatElapsed(TimeSpan elapsed)
        {
            // A negative span, such as when the clock moves back during a run, is shown as zero.
            if (elapsed < TimeSpan.Zero)
            {
                elapsed = TimeSpan.Zero;
            }
            if (elapsed.TotalDays >= 1)
            {
                // For example, 1 day 2h 3m 4.5s gives "1 day 2:03:04.500" and 3 days gives "3 days
                // 0:00:00.000". The h specifier holds only the hours left after whole days.
                return ((int)elapsed.TotalDays).ToString() + " day" + ((int)elapsed.TotalDays == 1 ? " " : "s ") + elapsed.ToString(@"h\:mm\:ss\.fff");
            }
            else
            {
                // For example, 90 minutes gives "1:30:00.000".
                return elapsed.ToString(@"h\:mm\:ss\.fff");
            }
        }

        public static void WriteTimingAndStatus(bool aborted)
        {
            // ReportStartedAt is set only by BeginConversionReport, which must run first for the
            // start date and elapsed time to describe this session.
            DateTime now = DateTime.Now;

            WriteSection("Timing", '=');
            WriteReportField("Start Date", ReportStartedAt.ToString("yyyy-MM-dd HH:mm:ss"));
            WriteReportField("End Date", now.ToString("yyyy-MM-dd HH:mm:ss"));
            WriteReportField("Elapsed Time", FormatElapsed(now - ReportStartedAt));

            WriteSection("Status", '=');
            WriteLog(aborted ? "Ekspor Gagal" : "Berhasil di Konversi");
        }

        public static bool WriteLog(string strMessage)
        {
            string strLogfile = null;

            try
            {
                strLogfile = GetLogFile();
                // A message with its own newlines is written as separate lines.
                string normalized = (strMessage ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');
                // A trailing newline leaves an empty last element, which becomes a blank line. For
                // example, "a\n" writes "a" and then a blank, unless the line before "a" was
                // already blank.
                string[] lines = normalized.Split('\n');
                // One lock around directory creation, append, and writer disposal.
                lock (LogFileLock)
                {
                    string dir = Path.GetDirectoryName(strLogfile);

                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    using (FileStream handle = new FileStream(strLogfile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    using (StreamWriter writer = new StreamWriter(handle))
                    {
                        foreach (string rawLine in lines)
                        {
                            // Trailing-only trim: leading spaces are kept.
                            string line = (rawLine ?? string.Empty).TrimEnd();

                            // Collapse runs of blank lines into a single one.
                            bool isBlank = line.Length == 0;
                            if (isBlank && LastLogLineWasBlank)
                            {
                                continue;
                            }

                            writer.WriteLine(line);
                            // LastLogLineWasBlank is static and persists across calls, so
                            // WriteLog("") right after a blank line writes nothing. The leading
                            // blanks in WriteSection and the report blocks therefore never double
                            // up.
                            LastLogLineWasBlank = isBlank;
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }
        public static bool WriteFailLog(string strMessage)
        {
            return AppendLogLines(GetReportDirectory() + ConstantsDll.LOGFILE2, strMessage,
                                  FailLogFileLock);
        }

        // Redact obvious credential shapes before writing to the log.
        private static readonly Regex Redaction = new Regex(
            @"(?i)(password|passwd|pwd|auth|authorization|secret|token|apikey|api[-_]?key|session|sig|code)\s*[:=]\s*[^\s&;,""']{4,}",
            RegexOptions.Compiled);

        public static string Redact(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            try
            {
                // "token=abcd1234&x=1" becomes "token=REDACTED&x=1", and "password: hunter22"
                // becomes "password=REDACTED". Values shorter than four characters are left as
                // they are. A value ends at whitespace, &, ;, a comma or a quote. Keywords are not
                // anchored to word starts, so "zipcode=12345" becomes "zipcode=REDACTED".
                return Redaction.Replace(text, m =>
                    (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[0].Value) + "=REDACTED");
            }
            catch
            {
                return text;
            }
        }

        public static bool WriteErrorLog(string strMessage)
        {
            string strLogfile = GetReportDirectory() + ConstantsDll.PATH_SEPARATOR + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.LOGFILE1;
            return AppendLogLines(strLogfile, DateTime.Now.ToString() + " " + Redact(strMessage), ErrorLogFileLock);
        }

        public static bool WriteMessageInfo(string strMessage)
        {
            // This is the same file as WriteErrorLog, so it must take the same ErrorLogFileLock.
            return AppendLogLines(GetReportDirectory() + ConstantsDll.PATH_SEPARATOR + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.LOGFILE1, DateTime.Now.ToString() + " " + Redact(strMessage), ErrorLogFileLock);
        }

        /// <summary>
        /// Record a message that could not be saved. Outside a batch this logs
        /// immediately, preceded by a blank line. Inside a batch
        /// (BeginMessageFailureBatch..FlushMessageFailureBatch) the entry is
        /// queued and emitted later as one consolidated block.
        /// </summary>
        public static bool WriteMessageSaveFailure(string file, string folder, string subject, string date, string sender, string savedFolder = "")
        {
            // The file entry is always present, even when empty. The other fields appear only when
            // they are non-empty after sanitizing.
            List<string> facts = new List<string>();
            facts.Add("file: " + SanitizeMessage(file));
            if (SanitizeMessage(folder).Length > 0)
            {
                facts.Add("folder: " + SanitizeMessage(folder));
            }
            if (SanitizeMessage(subject).Length > 0)
            {
                facts.Add("subject: " + SanitizeMessage(subject));
            }
            if (SanitizeMessage(date).Length > 0)
            {
                facts.Add("date: " + SanitizeMessage(date));
            }
            if (SanitizeMessage(sender).Length > 0)
            {
                facts.Add("sender: " + SanitizeMessage(sender));
            }
            if (SanitizeMessage(savedFolder).Length > 0)
            {
                facts.Add("saved folder: " + SanitizeMessage(savedFolder));
            }
            string body = string.Join(", ", facts);

            // Only the check and the enqueue run under the lock. With no batch open, the write
            // happens outside it.
            lock (BatchLock)
            {
                if (MessageFailureBatch != null)
                {
                    MessageFailureBatch.Add(body);
                    return true;
                }
            }

            WriteLog("");
            return WriteLog("Message not saved / skipped - " + body);
        }

        public static void BeginMessageFailureBatch()
        {
            lock (BatchLock)
            {
                // This replaces any open batch, so entries queued since the last Begin are dropped
                // unwritten unless Flush ran first.
                MessageFailureBatch = new List<string>();
            }
        }

        /// <summary>
        /// Emit queued save failures as one numbered block under a header and
        /// rule, then close the batch.
        /// </summary>
        public static void FlushMessageFailureBatch()
        {
            List<string> pending;
            lock (BatchLock)
            {
                if (MessageFailureBatch == null)
                {
                    return;
                }
                // The list is taken and the batch closed under the lock, and the writing follows
                // outside it. A failure reported meanwhile is logged on its own and is not added
                // to this block.
                pending = MessageFailureBatch;
                MessageFailureBatch = null;
            }
            // An empty batch writes nothing, not even the header.
            if (pending.Count == 0)
            {
                return;
            }

            WriteLog("");
            WriteLog(ReportRule());
            WriteLog("MESSAGES NOT SAVED / SKIPPED");
            WriteLog(ReportRule());
            for (int i = 0; i < pending.Count; i++)
            {
                WriteLog((i + 1).ToString() + " - " + pending[i]);
            }
        }

        // Keep batched log entries single-line and uncluttered.
        internal static string SanitizeMessage(string value)
        {
            // Whitespace-only values become empty, so WriteMessageSaveFailure leaves them out.
            return (value ?? string.Empty).Replace("\r\n", " ").Replace("\n", " ").Trim();
        }
    }
}
