using System;
using System.IO;
using System.Linq;
using Aspose.Email;
using Xunit;

namespace MacMBoxExport.Tests
{
    // The filters of Tab31: GetTab31Filters from the window, the inputs they drop
    // before the run and MboxMessageFilter's rules per message.
    public class FilterTests
    {
        /// <summary>
        /// Each call gives a fresh, not yet created folder name under the temp path, so runs never
        /// share output.
        /// </summary>
        static string NewDir() => Path.Combine(Path.GetTempPath(), "mbx-filter-" + Path.GetRandomFileName());

        /// <summary>
        /// Writes a small .eml file and loads it. With attachment, the body is multipart/mixed with
        /// a plain part and a second part marked as an attachment named a.txt.
        /// </summary>
        static MailMessage Message(string headers, bool attachment = false)
        {
            string path = Path.Combine(Path.GetTempPath(), "mbx-filter-" + Path.GetRandomFileName() + ".eml");
            // The headers are joined with "\n", so each header passed in must be on its own line.
            File.WriteAllText(path, headers + "\nMIME-Version: 1.0\n" + (attachment
                ? "Content-Type: multipart/mixed; boundary=\"B\"\n\n--B\nContent-Type: text/plain\n\nbody\n--B\n" +
                  "Content-Type: text/plain; name=\"a.txt\"\nContent-Disposition: attachment; filename=\"a.txt\"\n\nfile\n--B--\n"
                : "Content-Type: text/plain\n\nbody\n"));
            return MailMessage.Load(path);
        }

        /// <summary>
        /// File names without ".eml" in ordinal order, so the comparison does not depend on how the
        /// file system lists them. Expected names are the subject followed by the sent date as
        /// ddMMyyyy, e.g. "Early01012024".
        /// </summary>
        static string[] Saved(string dest) => Directory.GetFiles(dest, "*.eml", SearchOption.AllDirectories).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal).ToArray();

        // "Early": sent 1 Jan, received 5 Jan; "Late": sent 6 Jan with no Received header, so both
        // of its dates are 6 Jan. The range 3 to 10 Jan holds Late's sent date and both received dates.
        [Theory]
        [InlineData("DateTypeR", "Received", "Early01012024|Late06012024")]
        [InlineData("DateTypeS", "Sent", "Late06012024")]
        public void FromTheWindowTheChosenDateTypeIsTheOneFiltered(string radio, string type, string saved)
        {
            string dir = NewDir(), dest = Path.Combine(dir, "dest");
            Directory.CreateDirectory(dest);
            // WriteMbox dates every message 1 Jan 2024; the extra Received header gives Early a
            // received date of 5 Jan.
            string mbox = MboxReadTests.WriteMbox(Path.Combine(dir, "in"), "Inbox.mbox", ("a@e.com", "Early", "Received: from mx by mail; Fri, 5 Jan 2024 09:00:00 +0000"));
            // Late is appended by hand because WriteMbox always dates 1 Jan. Having no Received
            // header makes its received date fall back to 6 Jan.
            File.AppendAllText(mbox, "From b@e.com Sat Jan  6 10:00:00 2024\nFrom: b@e.com\nSubject: Late\nDate: Sat, 6 Jan 2024 10:00:00 +0000\n\nlate\n\n");
            // The scan must report complete before Next moves on. The date pickers give 3 to 10
            // Jan 2024, which the log prints as "03 Jan 2024 to 10 Jan 2024".
            string output = AppHarness.RunAsType(2, $"choose {mbox}\nclick Tab1AddFiles\nclick NextButton\nwait Tab2WaitMessage2 complete\nclick NextButton\n" +
                $"choose {dest}\nclick Tab3Box2DestBrowseButton\nclick NextButton\nclick Tab31Check1\nclick DateRange\nclick {radio}\n" +
                "pick SYear 2024\npick SMonth 1\npick SDate 3\npick EYear 2024\npick EMonth 1\npick EDate 10\nclick NextButton\nwait StopButton Finish\n", out _);
            Assert.Contains("| Export Completed |", output);
            Assert.Equal(saved.Split('|'), Saved(dest));
            Assert.Contains($"Selected - {type} date from 03 Jan 2024 to 10 Jan 2024", File.ReadAllText(Path.Combine(AppHarness.Home, "Desktop", "MacMBoxExport", "MacMBoxExport", "SavingLog.txt")));
        }

        // A ticked filter with an empty box stops at its alert; then excluded folders and MBOX files
        // without messages are left out of the run, and the report lists both filters.
        [Fact]
        public void ExcludedFoldersAndEmptyMboxFilesAreLeftOutAfterTheMissingDataAlert()
        {
            string dir = NewDir(), dest = Path.Combine(dir, "dest");
            Directory.CreateDirectory(dest);
            string work = MboxReadTests.WriteMbox(Path.Combine(dir, "in"), "Work.mbox", ("a@e.com", "kept", null));
            string old = MboxReadTests.WriteMbox(Path.Combine(dir, "Archive"), "Old.mbox", ("a@e.com", "archived", null));
            string empty = Path.Combine(dir, "in", "Empty.mbox");
            // A single newline holds no message but is not zero bytes, so it reaches the
            // empty-file filter.
            File.WriteAllText(empty, "\n");
            string output = AppHarness.RunAsType(2, $"choose {work}|{empty}|{old}\nclick Tab1AddFiles\nclick NextButton\nwait Tab2WaitMessage2 complete\nclick NextButton\n" +
                $"choose {dest}\nclick Tab3Box2DestBrowseButton\nclick NextButton\nclick Tab31Check1\nclick Tab31Check1ExFolCheck\nclick NextButton\n" +
                "type Tab31Check1ExFolText archive.mbox; Other\nclick Tab31Check1ExEmFolCheck\nclick NextButton\nwait StopButton Finish\nrows Tab4Table\n", out _);
            Assert.Contains("| Data Missing | A filter is selected but its text box is empty.", output);
            // Only Work.mbox is run: one message found and one saved.
            Assert.Contains($"Tab4Table: 1 rows\n  0: {work} | 1 | 1 | Completed\n", output);
            Assert.Equal(new[] { "kept01012024" }, Saved(dest));
            string log = File.ReadAllText(Path.Combine(AppHarness.Home, "Desktop", "MacMBoxExport", "MacMBoxExport", "SavingLog.txt"));
            // The log lists the folder names as typed, joined by ", ".
            Assert.Matches(@"Exclude Folders +: Selected - archive.mbox, Other\n", log);
            Assert.Matches(@"Exclude Empty Folders +: Selected\n", log);
        }

        // Each criterion matches a part of its field, ignoring case (names or addresses for the
        // recipients); the ticked criteria combine with OR; the attachment rules come first and
        // drop a message whatever the others say.
        [Fact]
        public void CriteriaMatchAnyOfThemAndTheAttachmentRulesComeFirst()
        {
            MailMessage m = Message("From: Alice Smith <alice@e.com>\nTo: Bob <bob@e.com>\nCc: carol@e.com\nBcc: Dan <dan@e.com>\nSubject: Quarterly Report\nDate: Mon, 1 Jan 2024 10:00:00 +0000");
            MailMessage withFile = Message("From: x@e.com\nSubject: file\nDate: Mon, 1 Jan 2024 10:00:00 +0000", true);
            // FilterEnabled is set in every case so the ticked criteria are applied at all.
            MboxMessageFilter Filter(Action<MboxMessageFilter> set) { var f = new MboxMessageFilter { FilterEnabled = true }; set(f); return f; }

            Assert.True(Filter(f => { f.CheckFrom = true; f.strFromCtrl = "SMITH"; }).CheckMessageSave(m));
            Assert.True(Filter(f => { f.CheckTo = true; f.strToCtrl = "bob@"; }).CheckMessageSave(m));
            Assert.True(Filter(f => { f.CheckCc = true; f.strCcCtrl = "Carol"; }).CheckMessageSave(m));
            Assert.True(Filter(f => { f.CheckBcc = true; f.strBccCtrl = "dan"; }).CheckMessageSave(m));
            Assert.True(Filter(f => { f.CheckSubject = true; f.strSubCtrl = "report"; }).CheckMessageSave(m));
            // carol is only in Cc, so a To criterion for her fails on its own.
            Assert.False(Filter(f => { f.CheckTo = true; f.strToCtrl = "carol"; }).CheckMessageSave(m));
            // Subject matching "quarterly" is enough even though the To criterion fails.
            Assert.True(Filter(f => { f.CheckTo = true; f.strToCtrl = "carol"; f.CheckSubject = true; f.strSubCtrl = "quarterly"; }).CheckMessageSave(m));
            Assert.False(Filter(f => { f.CheckFrom = true; f.strFromCtrl = "nobody"; f.CheckSubject = true; f.strSubCtrl = "nothing"; }).CheckMessageSave(m));
            // A new filter with nothing set saves nothing.
            Assert.False(new MboxMessageFilter().CheckMessageSave(m));

            Assert.False(Filter(f => f.ExcludeWithAttachments = true).CheckMessageSave(withFile));
            Assert.True(Filter(f => f.ExcludeWithAttachments = true).CheckMessageSave(m));
            Assert.False(Filter(f => f.ExcludeWithoutAttachments = true).CheckMessageSave(m));
            Assert.True(Filter(f => f.ExcludeWithoutAttachments = true).CheckMessageSave(withFile));
            // The From criterion matches, but the attachment rule still drops the message.
            Assert.False(Filter(f => { f.ExcludeWithAttachments = true; f.CheckFrom = true; f.strFromCtrl = "x@"; }).CheckMessageSave(withFile));
        }

        // Folder names match whole path segments, with or without ".mbox", ignoring case.
        [Fact]
        public void FolderExclusionMatchesWholeSegments()
        {
            // Names are split on ";" and "," with surrounding spaces.
            var f = new MboxMessageFilter { FilterEnabled = true, CheckFolderExclusion = true, ExcludeFolderList = MboxMessageFilter.ParseFolderList("Sent.mbox; junk ,") };
            Assert.True(f.IsFolderExcluded("/mail/sent"));
            Assert.True(f.IsFolderExcluded("/mail/JUNK.mbox"));
            // An excluded segment anywhere in the path drops mailboxes below it.
            Assert.True(f.IsFolderExcluded("/mail/Junk/Inbox.mbox"));
            // "Sent Items" is not the whole segment "Sent", so it is kept.
            Assert.False(f.IsFolderExcluded("/mail/Sent Items.mbox"));
            // With FilterEnabled off, the list no longer excludes anything.
            f.FilterEnabled = false;
            Assert.False(f.IsFolderExcluded("/mail/sent"));
        }
    }
}
