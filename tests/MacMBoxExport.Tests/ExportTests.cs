using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Aspose.Email;
using Xunit;

namespace MacMBoxExport.Tests
{
    // The export run: ThreadRunFunc for PST and the file formats, naming, the PST options,
    // stop, a failing message, the progress table and the report.
    public class ExportTests
    {
        /// <summary>
        /// Instance members only, so Call and the field writes cannot reach static members.
        /// </summary>
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// One MBOX entry: a "From " separator line, then a multipart/mixed message whose boundary
        /// is B, holding a text body and one attachment.
        /// </summary>
        internal const string Attached = "From bob@e.com Mon Jan  1 10:00:09 2024\nFrom: Bob <bob@e.com>\nTo: someone@example.com\n" +
            "Subject: With file\nDate: Mon, 1 Jan 2024 10:00:09 +0000\nMIME-Version: 1.0\nContent-Type: multipart/mixed; boundary=\"B\"\n\n" +
            "--B\nContent-Type: text/plain\n\nBody of With file\n--B\nContent-Type: text/plain; name=\"notes.txt\"\n" +
            "Content-Disposition: attachment; filename=\"notes.txt\"\n\nattached text\n--B--\n\n";

        // <dir>/in/Inbox.mbox: two "Same" messages of one day, then one with an attachment; <dir>/in/Sent.mbox: one.
        internal static string[] Inputs(out string dir)
        {
            // Each test gets its own random folder, so runs never see each other's output.
            dir = Path.Combine(Path.GetTempPath(), "mbx-export-" + Path.GetRandomFileName());
            // Inbox ends with three messages once Attached is appended.
            string inbox = MboxReadTests.WriteMbox(Path.Combine(dir, "in"), "Inbox.mbox", ("alice@e.com", "Same", null), ("carol@e.com", "Same", null));
            File.AppendAllText(inbox, Attached);
            return new[] { inbox, MboxReadTests.WriteMbox(Path.Combine(dir, "in"), "Sent.mbox", ("me@e.com", "Sent one", null)) };
        }

        /// <summary>
        /// Volatile so the stopper thread in StopEndsTheRunAfterTheCurrentMessage sees the
        /// controller written on the test thread.
        /// </summary>
        internal static volatile ViewController running;

        // The state Export on Tab31 leaves for the thread (destination <dir>/out unless the fields say
        // otherwise, root "in"), then the real ThreadRunFunc; returns what the host printed.
        internal static string Export(int type, string dir, string[] inputs, out ViewController vc, params (string, object)[] fields)
        {
            // An empty command script only builds the window, giving a fresh controller whose
            // fields are set below.
            AppHarness.Run("", out vc);
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            // The defaults come first and the caller's fields are applied after them. A caller
            // entry of the same name, such as strDestFilePath, therefore wins.
            foreach (var (name, value) in new (string, object)[] { ("iExportType", type), ("strDestFilePath", Path.Combine(dir, "out")), ("strDestFilePathTab3", dir) }.Concat(fields))
                typeof(ViewController).GetField(name, Private).SetValue(vc, value);
            // inputListFin is static and outlives a test, so the previous test's inputs are
            // cleared first.
            ConstantsDll.inputListFin.Clear();
            ConstantsDll.inputListFin.AddRange(inputs);
            // The root and flag lists run parallel to the inputs, with one entry per input.
            AppHarness.Get<List<string>>(vc, "inputListFinRoot").AddRange(inputs.Select(p => "in"));
            AppHarness.Get<List<int>>(vc, "inputListFinGTakeFlag").AddRange(inputs.Select(p => 0));
            // Each input's share of the progress bar, for example 50 for two inputs.
            ConstantsDll.ProgressValue = 100.0 / inputs.Length;
            TextWriter old = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            // Set before ThreadRunFunc starts, so another thread can stop this run.
            running = vc;
            // Runs on the test thread and returns only when the export has ended.
            try { Call(vc, "ThreadRunFunc"); }
            finally { Console.SetOut(old); }
            return output.ToString();
        }

        internal static void Call(ViewController vc, string method, params object[] args) => typeof(ViewController).GetMethod(method, Private).Invoke(vc, args);

        /// <summary>
        /// Ordinal order keeps the expected arrays independent of culture. '(' sorts before '.', so
        /// "1(1).pst" comes before "1.pst".
        /// </summary>
        static string[] Names(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();

        // The last run's part of the saving report.
        internal static string Report()
        {
            // The log is appended on every run. LastIndexOf keeps only the latest section.
            string log = File.ReadAllText(Path.Combine(AppHarness.Home, "Desktop", "MacMBoxExport", "MacMBoxExport", "SavingLog.txt"));
            return log.Substring(log.LastIndexOf("OUTPUT CONVERSION"));
        }

        // "<pst path>: <folder>/ x <messages>" for every .pst under dir.
        static string[] Psts(string dir) => Directory.GetFiles(dir, "*.pst", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal)
            .SelectMany(p => { using var zip = ZipFile.OpenRead(p); return zip.Entries.Where(e => e.Name.EndsWith(".eml")).GroupBy(e => e.FullName.Substring(0, e.FullName.Length - e.Name.Length))
                .Select(g => Path.GetRelativePath(dir, p) + ": " + g.Key + " x" + g.Count()).ToArray(); }).ToArray();

        [Fact]
        public void FromTheWindowAPstIsWrittenWithTheProgressTableAndTheReport()
        {
            string[] inputs = Inputs(out string dir);
            string dest = Path.Combine(dir, "dest");
            Directory.CreateDirectory(dest);
            // The window flow: add both MBOX files, wait for the scan, pick dest, export, then go
            // back one tab.
            string output = AppHarness.Run($"choose {inputs[0]}|{inputs[1]}\nclick Tab1AddFiles\nclick NextButton\nwait Tab2WaitMessage2 complete\nclick NextButton\n" +
                $"choose {dest}\nclick Tab3Box2DestBrowseButton\nclick NextButton\nclick NextButton\nwait StopButton Finish\nrows Tab4Table\nshow FailedMsg\nclick BackButton\nshow TabView\n", out ViewController vc);
            Assert.Contains("| Export Completed | Export completed. Items are saved in: " + dest + "/MacMBoxExport_", output);
            // The columns are file, total, converted and status. Inbox holds three messages and
            // Sent one.
            Assert.Contains($"Tab4Table: 2 rows\n  0: {inputs[0]} | 3 | 3 | Completed\n  1: {inputs[1]} | 1 | 1 | Completed\n", output);
            Assert.Equal(2, AppHarness.Get<AppKit.NSTextField>(vc, "Tab4FileCount").DoubleValue);
            Assert.Contains("FailedMsg: value=Failed Messages: 0", output);
            Assert.Contains("TabView: selected=Filters", output);
            string pst = Directory.GetFiles(dest, "*.pst", SearchOption.AllDirectories).Single();
            Assert.Equal("1.pst", Path.GetFileName(pst));
            // The root folder "in" is kept inside the single PST's folder tree.
            Assert.Equal(new[] { "1.pst: in/Inbox/ x3", "1.pst: in/Sent/ x1" }, Psts(Path.GetDirectoryName(pst)));
            using (var zip = ZipFile.OpenRead(pst))
                Assert.Contains(zip.Entries, e => new StreamReader(e.Open()).ReadToEnd().Contains("filename=\"notes.txt\""));
            string report = Report();
            Assert.Contains("Folder: " + inputs[0] + " | Total Message Count: 3 | Converted Message Count: 3 | Failed Message Count: 0", report);
            Assert.Contains("Folder: " + inputs[1] + " | Total Message Count: 1 | Converted Message Count: 1 | Failed Message Count: 0", report);
            // " +" allows for the report's padding before the colon.
            Assert.Matches(@"Messages Converted +: 4/4", report);
        }

        // Codes 1-5 in the savers' order; the second "Same" gets a numbered name (without an
        // extension where ResolveUniqueFileName has no case for it).
        [Theory]
        [InlineData(1, ".msg", ".msg")]
        [InlineData(2, ".eml", ".eml")]
        [InlineData(3, ".emlx", "")]
        [InlineData(4, ".html", ".html")]
        [InlineData(5, ".mhtml", "")]
        public void EachFileFormatWritesOneFilePerMessageUnderRootAndMboxName(int type, string ext, string duplicateExt)
        {
            string[] inputs = Inputs(out string dir);
            Export(type, dir, inputs.Take(1).ToArray(), out ViewController vc);
            string folder = Path.Combine(dir, "out", "in", "Inbox");
            // Names are subject plus the ddMMyyyy date of 1 Jan 2024. The second "Same" gets the
            // suffix 1.
            Assert.Equal(new[] { "Same01012024" + ext, "Same010120241" + duplicateExt, "With file01012024" + ext }, Names(folder));
            string withFile = Path.Combine(folder, "With file01012024" + ext);
            // Only MSG (1) and EML (2) are loaded back as messages. The other formats are checked
            // as text.
            if (type <= 2)
            {
                MailMessage message = MailMessage.Load(withFile);
                Assert.Equal(("With file", "bob@e.com"), (message.Subject, message.From.Address));
                Assert.Equal("attached text", new StreamReader(message.Attachments.Single().ContentStream).ReadToEnd().Trim());
            }
            else
                Assert.Contains("Body of With file", File.ReadAllText(withFile));
            if (type == 3)
                Assert.Matches(@"^\d+\n(.|\n)*Subject: With file(.|\n)*attached text(.|\n)*</plist>", File.ReadAllText(withFile));
            if (type == 4)
            {
                Assert.Contains("<b>notes.txt </b>", File.ReadAllText(withFile));
                // HTML attachments go into a folder named after the page, without its extension.
                Assert.Equal("attached text", File.ReadAllText(Path.Combine(folder, "With file01012024", "notes.txt")).Trim());
            }
            // One entry per input MBOX, holding its count of saved messages.
            Assert.Equal(new[] { 3 }, AppHarness.Get<List<int>>(vc, "TotExportedCountList"));
        }

        // HTML (4): a tab in the subject becomes '_' in the file name; two attachments of one name
        // are both kept beside the page.
        [Fact]
        public void ControlCharactersLeaveTheNameAndAttachmentsOfOneNameAreAllKept()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mbx-export-" + Path.GetRandomFileName());
            string inbox = MboxReadTests.WriteMbox(Path.Combine(dir, "in"), "Inbox.mbox", ("ann@e.com", "Tab\there", null));
            File.AppendAllText(inbox, Attached.Replace("--B--", "--B\nContent-Type: text/plain; name=\"notes.txt\"\n" +
                "Content-Disposition: attachment; filename=\"notes.txt\"\n\nsecond text\n--B--"));
            Export(4, dir, new[] { inbox }, out _);
            string folder = Path.Combine(dir, "out", "in", "Inbox");
            Assert.Equal(new[] { "Tab_here01012024.html", "With file01012024.html" }, Names(folder));
            string attachments = Path.Combine(folder, "With file01012024");
            // The second attachment of the same name gets "(1)" and keeps its own content.
            Assert.Equal(new[] { "notes(1).txt: second text", "notes.txt: attached text" },
                Names(attachments).Select(n => n + ": " + File.ReadAllText(Path.Combine(attachments, n)).Trim()));
        }

        [Theory]
        [InlineData(3, "01012024Bob _bob@e.com_With file.eml|01012024alice@e.comSame.eml|01012024carol@e.comSame.eml")]
        [InlineData(5, "202401011000.eml|2024010110001.eml|2024010110002.eml")]
        [InlineData(10, "1.eml|2.eml|3.eml")]
        public void NamingPatternsNameTheFilesAndKeepThemUnique(int pattern, string names)
        {
            string[] inputs = Inputs(out string dir);
            Export(2, dir, inputs.Take(1).ToArray(), out _, ("SelectedNamingCon", pattern));
            Assert.Equal(names.Split('|'), Names(Path.Combine(dir, "out", "in", "Inbox")));
        }

        [Theory]
        [InlineData(true, false, "in/Inbox/Inbox.pst: Inbox/ x3|in/Sent/Sent.pst: Sent/ x1")]
        [InlineData(false, true, "1(1).pst: in/Inbox/ x1|1(2).pst: in/Inbox/ x1|1(3).pst: in/Sent/ x1|1.pst: in/Inbox/ x1")]
        [InlineData(true, true, "in/Inbox/Inbox(1).pst: Inbox/ x1|in/Inbox/Inbox(2).pst: Inbox/ x1|in/Inbox/Inbox.pst: Inbox/ x1|in/Sent/Sent.pst: Sent/ x1")]
        public void SeparateAndSplitPst(bool separate, bool split, string psts)
        {
            string[] inputs = Inputs(out string dir);
            // Split at the first byte, so every message after a store's first starts the next one.
            Export(0, dir, inputs, out ViewController vc, ("bSeparatePst", separate), ("bSplitPst", split), ("lSplitSize", 1L));
            Assert.Equal(psts.Split('|'), Psts(Path.Combine(dir, "out")));
            // Split-size choices: 500L << 20 is 524,288,000 bytes, 1L << 30 is 1,073,741,824, and
            // 20L << 30 is 21,474,836,480.
            foreach (var (choice, bytes) in new[] { (0, 500L << 20), (1, 1L << 30), (5, 20L << 30) })
            {
                typeof(ViewController).GetField("iSplitSizeIndex", Private).SetValue(vc, choice);
                Call(vc, "PSTSplitSizeCalculation");
                Assert.Equal(bytes, AppHarness.Get<long>(vc, "lSplitSize"));
            }
        }

        [Fact]
        public void StopEndsTheRunAfterTheCurrentMessage()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mbx-export-" + Path.GetRandomFileName());
            // 400 messages leave time for the stop to land before Big.mbox is finished.
            string big = MboxReadTests.WriteMbox(Path.Combine(dir, "in"), "Big.mbox", Enumerable.Range(0, 400).Select(i => ("a@e.com", "m" + i, (string)null)).ToArray());
            string late = MboxReadTests.WriteMbox(Path.Combine(dir, "in"), "Late.mbox", ("a@e.com", "late", null));
            // Both are reset so the stopper waits for this run's first saved message, not a
            // previous run's.
            running = null;
            ConstantsDll.iExportedMailCount = 0;
            var stopper = new Thread(() =>
            {
                while (running == null || ConstantsDll.iExportedMailCount == 0) Thread.SpinWait(10);
                // The confirmation alert is answered 1000, the first button "Ok", so the stop goes
                // ahead.
                Call(running, "StopButtonClick", new object[] { null });
            });
            stopper.Start();
            string output = Export(2, dir, new[] { big, late }, out ViewController vc, ("SelectedNamingCon", 10));
            stopper.Join();
            Assert.Contains("| Are you sure, you want to stop ? | [Ok, Cancel] -> 1000", output);
            Assert.Contains("| Export Stopped | Export stopped. Items saved so far are in: ", output);
            int saved = AppHarness.Get<List<int>>(vc, "TotExportedCountList").Single();
            // At least the first message is saved, and not all 400.
            Assert.InRange(saved, 1, 399);
            Assert.Equal(saved, Directory.GetFiles(Path.Combine(dir, "out", "in", "Big")).Length);
            // One status only: Late.mbox is never started after the stop.
            Assert.Equal(new[] { "Stopped" }, AppHarness.Get<List<string>>(vc, "ExportedStatusList"));
            Assert.Contains("Messages Converted", Report());
        }

        // A folder where the second message's file would go: its save fails, the others go on.
        [Fact]
        public void AFailingMessageIsCountedShownAndReported()
        {
            string[] inputs = Inputs(out string dir);
            // A directory at the second message's file name makes that one save fail.
            Directory.CreateDirectory(Path.Combine(dir, "out", "in", "Inbox", "2.eml"));
            Export(2, dir, inputs.Take(1).ToArray(), out ViewController vc, ("SelectedNamingCon", 10));
            Assert.Equal(new[] { "1.eml", "3.eml" }, Names(Path.Combine(dir, "out", "in", "Inbox")));
            Assert.Equal("Failed Messages: 1", AppHarness.Get<AppKit.NSTextField>(vc, "FailedMsg").StringValue);
            string report = Report();
            Assert.Contains("| Total Message Count: 3 | Converted Message Count: 2 | Failed Message Count: 1", report);
            // The failed message is listed by number with its sender and its date, 10:00:01.
            Assert.Contains("1 - file: " + inputs[0] + ", folder: in/Inbox, subject: Same, date: 01 Jan 2024 10:00:01, sender: carol@e.com", report);
        }

        // The page's text operators and the names of the embedded files of a PDF.
        static (string Text, string[] Embedded) ReadPdf(string path)
        {
            var reader = new iTextSharp.text.pdf.PdfReader(path);
            var names = reader.Catalog.GetAsDict(iTextSharp.text.pdf.PdfName.Names)?.GetAsDict(iTextSharp.text.pdf.PdfName.Embeddedfiles)?.GetAsArray(iTextSharp.text.pdf.PdfName.Names);
            string[] embedded = names == null ? new string[0] : names.ArrayList.OfType<iTextSharp.text.pdf.PdfString>().Select(n => n.ToUnicodeString()).ToArray();
            // Latin-1 maps each byte to one character, so "(text)" operators are matched as
            // written.
            return (Encoding.Latin1.GetString(reader.GetPageContent(1)), embedded);
        }

        // PDF (10): the HTML page with its header table, body and attachment list converted; with
        // "PDF attachments" the attachment is embedded into the PDF, else it stays in a folder beside it.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PdfPagesHoldTheMessageAndItsAttachmentIsEmbeddedOrLeftBeside(bool merge)
        {
            string[] inputs = Inputs(out string dir);
            Export(10, dir, inputs.Take(1).ToArray(), out ViewController vc, ("bPdfAttMerge", merge));
            string folder = Path.Combine(dir, "out", "in", "Inbox");
            Assert.Equal(new[] { 3 }, AppHarness.Get<List<int>>(vc, "TotExportedCountList"));
            Assert.Equal(new[] { "Same01012024.pdf", "Same010120241.pdf", "With file01012024.pdf" }, Names(folder));
            var (text, embedded) = ReadPdf(Path.Combine(folder, "With file01012024.pdf"));
            Assert.Contains("(With file)", text);
            Assert.Contains("(Body of With file)", text);
            Assert.Contains("(notes.txt", text);
            Assert.Equal(merge ? new[] { "notes.txt" } : new string[0], embedded);
            // The left attachment sits two folder levels deep, both named after the PDF.
            string beside = Path.Combine(folder, "With file01012024", "With file01012024", "notes.txt");
            Assert.Equal(!merge, File.Exists(beside));
            Assert.Equal(!merge, Directory.Exists(Path.Combine(folder, "With file01012024")));
        }

        // PDF (10) with "PDF attachments": a subject too long for the path gives a shortened name in
        // the message's folder; a Word attachment (converted by the fallback) is merged as pages and
        // removed, and no file of the run stays open.
        [Fact]
        public void PdfOfALongSubjectIsShortenedInItsFolderAndAWordAttachmentIsMergedAndReleased()
        {
            // The subject is 235 characters long.
            string dir = Path.Combine(Path.GetTempPath(), "mbx-export-" + Path.GetRandomFileName()), subject = "Long " + new string('x', 230);
            string inbox = MboxReadTests.WriteMbox(Path.Combine(dir, "in"), "Inbox.mbox", ("alice@e.com", subject, null));
            File.AppendAllText(inbox, Attached.Replace("With file", "Word").Replace("notes.txt", "letter.doc").Replace("attached text", "Text of the letter"));
            Export(10, dir, new[] { inbox }, out ViewController vc, ("bPdfAttMerge", true));
            string folder = Path.Combine(dir, "out", "in", "Inbox");
            Assert.Equal(new[] { 2 }, AppHarness.Get<List<int>>(vc, "TotExportedCountList"));
            string[] names = Names(folder);
            Assert.Equal(2, names.Length);
            Assert.StartsWith(subject.Substring(0, 100), names[0]);
            Assert.Equal("Word01012024.pdf", names[1]);
            var reader = new iTextSharp.text.pdf.PdfReader(Path.Combine(folder, names[1]));
            // Page 1 is the message. Page 2 is the converted .doc, so nothing stays embedded.
            Assert.Equal(2, reader.NumberOfPages);
            Assert.Contains("(Text of the letter", Encoding.Latin1.GetString(reader.GetPageContent(2)));
            Assert.Empty(ReadPdf(Path.Combine(folder, names[1])).Embedded);
            Assert.False(Directory.Exists(Path.Combine(folder, "Word01012024")));
            // /proc/self/fd lists this process's open descriptors. None may still point into the
            // test folder.
            Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd").Select(fd => new FileInfo(fd).LinkTarget), target => target != null && target.StartsWith(dir));
        }

        // Saving an IMAP message as EML: a second message of the same subject is numbered beside the
        // first, not put in a folder named after the subject.
        [Fact]
        public void ASecondEmlOfTheSameSubjectIsSavedBesideTheFirst()
        {
            string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mbx-export-" + Path.GetRandomFileName())).FullName, saved = "", live = "";
            File.WriteAllText(Path.Combine(work, "m.eml"), "From: a@e.com\nTo: b@e.com\nSubject: Same\n\nBody\n");
            ConstantsDll.mailMessageObj = MailMessage.Load(Path.Combine(work, "m.eml"));
            var exporter = new MailExporter();
            string folder = "mbx-" + Path.GetFileName(work);
            // Each method is called twice. The first call writes Same.eml and the second must
            // write Same_0.eml.
            Assert.True(exporter.SaveEmlToDesktop(folder, ref saved) && exporter.SaveEmlToDesktop(folder, ref saved));
            Assert.True(exporter.LiveMigration(folder + "-live", ConstantsDll.mailMessageObj, ref live) && exporter.LiveMigration(folder + "-live", ConstantsDll.mailMessageObj, ref live));
            foreach (string path in new[] { saved, live })
            {
                Assert.True(File.Exists(path + @"\Same.eml") && File.Exists(path + @"\Same_0.eml"));
                File.Delete(path + @"\Same.eml");
                File.Delete(path + @"\Same_0.eml");
            }
        }

        // CSV (6): a CSV per MBOX beside its folder, or one for the whole run with "Single CSV".
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CsvIsWrittenPerMboxOrOnceForTheRun(bool single)
        {
            string[] inputs = Inputs(out string dir);
            Export(6, dir, inputs, out _, ("bSingleCSV", single));
            string output = Path.Combine(dir, "out");
            string[] files = Directory.GetFiles(output, "*.csv", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(output, f)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            Assert.Equal(single ? new[] { "MacMBoxExport.csv" } : new[] { "in/Inbox/Inbox.csv", "in/Sent/Sent.csv" }, files);
            string all = string.Concat(files.Select(f => File.ReadAllText(Path.Combine(output, f))));
            foreach (string subject in new[] { "Same", "With file", "Sent one" })
                Assert.Contains(subject, all);
            // "Same" appears in exactly two places, so splitting on it gives 3 parts.
            Assert.Equal(3, all.Split("Same").Length);
            // The attachment is saved beside the CSV, under the output folder.
            Assert.Equal("attached text", File.ReadAllText(Directory.GetFiles(output, "*notes.txt", SearchOption.AllDirectories).Single()).Trim());
        }

        // Thunderbird (11) from the window: the destination is the default profile's local mail
        // folder as profiles.ini names it, where the MBOX is written and which the alert names.
        [Fact]
        public void ThunderbirdWritesIntoTheDefaultProfilesLocalFoldersAndTheAlertNamesThem()
        {
            string[] inputs = Inputs(out string dir);
            string root = Path.Combine(AppHarness.Home, ".thunderbird");
            Directory.CreateDirectory(Path.Combine(root, "b2.newer"));
            // Profile1 comes first but only Profile0 has Default=1, so a1.default must be chosen.
            File.WriteAllText(Path.Combine(root, "profiles.ini"), "[Profile1]\nName=newer\nIsRelative=1\nPath=b2.newer\n\n" +
                "[Profile0]\nName=default\nIsRelative=1\nPath=a1.default\nDefault=1\n\n[General]\nStartWithLastProfile=1\n");
            try
            {
                string local = Path.Combine(root, "a1.default", "Mail", "Local Folders");
                // The forced type makes the popup's pick resolve to 11 whatever title the menu
                // shows.
                string output = AppHarness.RunAsType(11, $"choose {inputs[0]}\nclick Tab1AddFiles\nclick NextButton\nwait Tab2WaitMessage2 complete\nclick NextButton\n" +
                    "pick PopupExportType Thunderbird\nshow DestPathField\nclick NextButton\nclick NextButton\nwait StopButton Finish\n", out _);
                // The trailing space marks the end of the field's value.
                Assert.Contains("DestPathField: value=" + local + " ", output);
                Assert.Contains("| Export Completed | Export completed. Items are saved in: " + local + " |", output);
                string mbox = File.ReadAllText(Path.Combine(local, "in", "Inbox", "Inbox.mbox"));
                // With three messages starting at the top of the file, there are two "\nFrom - "
                // separators, giving 3 parts. Without a leading separator, one part is subtracted.
                Assert.Equal(3, mbox.Split("\nFrom - ").Length + (mbox.StartsWith("From - ") ? 0 : -1));
                Assert.Contains("filename=\"notes.txt\"", mbox);
            }
            finally
            {
                // Removed so later runs in the same home find no Thunderbird profile.
                Directory.Delete(root, true);
            }
        }
    }
}
