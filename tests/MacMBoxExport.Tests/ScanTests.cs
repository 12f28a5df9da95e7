using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace MacMBoxExport.Tests
{
    // Inputs on Tab1, the scan into the tree on Tab2, stopping it and picking mailboxes.
    public class ScanTests
    {
        /// <summary>
        /// A fresh, not yet created folder per call keeps runs apart.
        /// </summary>
        static string NewDir() => Path.Combine(Path.GetTempPath(), "mbx-scan-" + Path.GetRandomFileName());

        // Inbox.mbox (plain), Takeout.mbox (Gmail labels) and Folder: Sent.mbox, empty.mbox (0 bytes),
        // Sub/mbox, Sub/other.txt. Returns the commands that add them and scan.
        static string Scanned(out string dir)
        {
            // empty.mbox (zero bytes) and other.txt must not appear in the tree; Sub/mbox counts
            // because it is named "mbox".
            dir = NewDir();
            MboxReadTests.WriteMbox(dir, "Inbox.mbox", ("a@e.com", "one", null));
            MboxReadTests.WriteMbox(dir, "Takeout.mbox", ("a@e.com", "g1", "X-Gmail-Labels: Important,Work,Inbox"),
                ("b@e.com", "g2", "X-Gmail-Labels: Work/Projects,Personal,Unread"), ("c@e.com", "g3", "X-Gmail-Labels: Inbox"));
            string folder = Path.Combine(dir, "Folder");
            MboxReadTests.WriteMbox(folder, "Sent.mbox", ("a@e.com", "s", null));
            File.WriteAllText(Path.Combine(folder, "empty.mbox"), "");
            MboxReadTests.WriteMbox(Path.Combine(folder, "Sub"), "mbox", ("a@e.com", "s2", null));
            MboxReadTests.WriteMbox(Path.Combine(folder, "Sub"), "other.txt", ("a@e.com", "s3", null));
            // Two files are added first, then the folder, which fixes the order of the top rows.
            return $"choose {dir}/Inbox.mbox|{dir}/Takeout.mbox\nclick Tab1AddFiles\nchoose {folder}\nclick Tab1AddFolder\n" +
                "click NextButton\nwait Tab2WaitMessage2 complete\nrows Tab2Table\n";
        }

        static List<string> L(ViewController vc, string name) => AppHarness.Get<List<string>>(vc, name);

        [Fact]
        public void AddFilesRefusesNamesWithoutMboxAndSkipsListedPaths()
        {
            string dir = NewDir();
            string inbox = MboxReadTests.WriteMbox(dir, "Inbox.mbox", ("a@e.com", "one", null));
            MboxReadTests.WriteMbox(dir, "notes.txt", ("a@e.com", "n", null));
            // Inbox.mbox is chosen twice; the second add is skipped, and notes.txt is refused by
            // name.
            string output = AppHarness.Run($"choose {inbox}|{dir}/notes.txt\nclick Tab1AddFiles\nchoose {inbox}\nclick Tab1AddFiles\nrows Tab1Table\n", out ViewController vc);
            Assert.Contains("ALERT Warning | Invalid File | notes.txt is not a valid mbox file.", output);
            Assert.Equal(new[] { inbox }, L(vc, "inputList"));
            Assert.Contains("Tab1Table: 1 rows\n  0: " + inbox + "\n", output);
        }

        [Fact]
        public void AddFolderKeepsTheFolderOnceWithItsMarker()
        {
            string dir = NewDir();
            Directory.CreateDirectory(dir);
            string output = AppHarness.Run($"choose {dir}\nclick Tab1AddFolder\nchoose {dir}\nclick Tab1AddFolder\nrows Tab1Table\n", out ViewController vc);
            // A folder is stored with a "_D" marker, while the table shows the plain path.
            Assert.Equal(new[] { dir + "_D" }, L(vc, "inputList"));
            Assert.Contains("Tab1Table: 1 rows\n  0: " + dir + "\n", output);
        }

        [Fact]
        public void RemoveTakesThePickedRowsAndRemoveAllTheRest()
        {
            string dir = NewDir();
            string[] f = { "a.mbox", "b.mbox", "c.mbox" };
            foreach (string name in f) MboxReadTests.WriteMbox(dir, name, ("a@e.com", name, null));
            // The first Remove has nothing picked and only alerts.
            string output = AppHarness.Run($"choose {dir}/a.mbox|{dir}/b.mbox|{dir}/c.mbox\nclick Tab1AddFiles\nclick Tab1Remove\n" +
                $"pick Tab1Table {dir}/a.mbox|{dir}/c.mbox\nclick Tab1Remove\nrows Tab1Table\n", out ViewController vc);
            Assert.Contains("| You have not selected any files or folders. |", output);
            Assert.Contains("Tab1Table: 1 rows\n  0: " + dir + "/b.mbox", output);
            Assert.Equal(new[] { dir + "/b.mbox" }, L(vc, "inputList"));
            AppHarness.Run($"choose {dir}/a.mbox|{dir}/c.mbox\nclick Tab1AddFiles\nclick Tab1RemoveAll\n", out vc);
            Assert.Empty(L(vc, "inputList"));
        }

        [Fact]
        public void NextReportsAnEmptyTableAScanWithNothingFoundAndAFailedScan()
        {
            string dir = NewDir();
            MboxReadTests.WriteMbox(dir, "notes.txt", ("a@e.com", "n", null));
            // The folder holds only notes.txt, so the scan finds nothing; Next stays enabled.
            string output = AppHarness.Run($"click NextButton\nchoose {dir}\nclick Tab1AddFolder\nclick NextButton\nwait Tab2WaitMessage2 complete\nshow NextButton\n", out _);
            Assert.Contains("| No Data Found | You have not selected any files or folders. |", output);
            Assert.Contains("| No Data Found | No MBOX files were found in the selected files or folders. |", output);
            Assert.Contains("NextButton: title=Next state=Off hidden=no enabled=yes", output);
            // A path that does not exist makes the scan fail.
            output = AppHarness.Run($"choose {dir}/gone\nclick Tab1AddFolder\nclick NextButton\nwait Tab2WaitMessage2 complete\n", out _);
            Assert.Contains("ALERT Critical | Error | An error occurred while scanning the file(s).", output);
        }

        // Folders are walked (".mbox" or "mbox" names, not empty); Gmail files get one node per label,
        // nested at "/", without the system labels and without repeats.
        [Fact]
        public void ScanBuildsTheTreeWithFoldersFilesAndLabels()
        {
            string output = AppHarness.Run(Scanned(out string dir), out ViewController vc);
            // 11 rows: Important and Unread are dropped, and Work comes once with Projects under
            // it, in first-seen order.
            string tree = new StringBuilder("Tab2Table: 11 rows\n  [x] MBOX Files\n")
                .Append($"    [x] {dir}/Inbox.mbox\n    [x] {dir}/Takeout.mbox\n      [x] Work\n        [x] Projects\n")
                .Append($"      [x] Inbox\n      [x] Personal\n    [x] {dir}/Folder\n      [x] Sent.mbox\n      [x] Sub\n        [x] mbox\n").ToString();
            Assert.Contains(tree, output);
            var top = AppHarness.Get<Node>(vc, "nodeTree").NodeList;
            // GFlag is 1 only for the Gmail file.
            Assert.Equal((0, 1), (top[0].GFlag, top[1].GFlag));
            // A label's SubDir is the file path followed by the label path.
            Assert.Equal(dir + "/Takeout.mbox/Work/Projects", top[1].NodeList[0].NodeList[0].SubDir);
            // Every mailbox the scan read is closed again.
            Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), fd => new FileInfo(fd).LinkTarget?.StartsWith(dir) == true);
        }

        // A folder's subfolders hang under that folder, not under a same-named folder or label
        // found before them; a label that came first as the parent of a nested label is not repeated.
        [Fact]
        public void ScanKeepsSameNamedFoldersAndLabelsApart()
        {
            string dir = NewDir();
            // "Work/Projects" creates Work first, so the later plain "Work" adds no row. The label
            // "Sub" stays apart from the Sub folders.
            MboxReadTests.WriteMbox(dir, "Labels.mbox", ("a@e.com", "l1", "X-Gmail-Labels: Work/Projects,Sub"), ("b@e.com", "l2", "X-Gmail-Labels: Work"));
            MboxReadTests.WriteMbox(Path.Combine(dir, "A", "Sub"), "mbox", ("a@e.com", "a", null));
            MboxReadTests.WriteMbox(Path.Combine(dir, "A", "Sub", "Deep"), "mbox", ("a@e.com", "d", null));
            MboxReadTests.WriteMbox(Path.Combine(dir, "B"), "Gm.mbox", ("a@e.com", "g", "X-Gmail-Labels: Sub"));
            MboxReadTests.WriteMbox(Path.Combine(dir, "B", "Sub"), "mbox", ("a@e.com", "b", null));
            string output = AppHarness.Run($"choose {dir}/Labels.mbox\nclick Tab1AddFiles\nchoose {dir}/A\nclick Tab1AddFolder\nchoose {dir}/B\nclick Tab1AddFolder\n" +
                "click NextButton\nwait Tab2WaitMessage2 complete\nrows Tab2Table\n", out _);
            // 15 rows: B's label Sub sits under Gm.mbox, and B's folder Sub sits under B, not
            // under A.
            Assert.Contains(new StringBuilder("Tab2Table: 15 rows\n  [x] MBOX Files\n")
                .Append($"    [x] {dir}/Labels.mbox\n      [x] Work\n        [x] Projects\n      [x] Sub\n")
                .Append($"    [x] {dir}/A\n      [x] Sub\n        [x] mbox\n        [x] Deep\n          [x] mbox\n")
                .Append($"    [x] {dir}/B\n      [x] Gm.mbox\n        [x] Sub\n      [x] Sub\n        [x] mbox\n").ToString(), output);
        }

        [Fact]
        public void StopEndsTheScanBeforeTheNextInput()
        {
            string dir = NewDir();
            // 20000 messages keep the scan on Big.mbox long enough for Stop to land; labels cycle
            // through L0 to L49.
            var big = new (string, string, string)[20000];
            for (int i = 0; i < big.Length; i++) big[i] = ("a@e.com", "m" + i, "X-Gmail-Labels: L" + i % 50);
            MboxReadTests.WriteMbox(dir, "Big.mbox", big);
            MboxReadTests.WriteMbox(dir, "Late.mbox", ("a@e.com", "late", null));
            string output = AppHarness.Run($"choose {dir}/Big.mbox|{dir}/Late.mbox\nclick Tab1AddFiles\nclick NextButton\n" +
                "wait Tab2WaitMessage Big.mbox\nclick Tab2StopButton\nwait Tab2WaitMessage2 aborted\nrows Tab2Table\nshow Tab2StopButton\n", out _);
            Assert.Contains("| Are you sure, you want to stop ? | [Ok, Cancel] -> 1000", output);
            Assert.Contains("Tab2WaitMessage2: value=File(s) scanning is aborted", output);
            // Only the table printed after the rows command is checked, since earlier output names
            // Late.mbox.
            Assert.DoesNotContain("Late.mbox\n", output.Substring(output.IndexOf("> rows Tab2Table")));
            // After the abort, Stop stays visible but is disabled.
            Assert.Contains("Tab2StopButton: title=Stop state=Off hidden=no enabled=no", output);
        }

        // A row's checkbox sets the node and its children; the parents become mixed, or take the
        // state when all their children share it. Next on Tab2 takes exactly the ticked mailboxes.
        [Fact]
        public void SelectionFillsInputListFinOrAlertsWhenEmpty()
        {
            // Unticking MBOX Files leaves nothing for Next to take; ticking it again selects all,
            // then three rows are unticked.
            string output = AppHarness.Run(Scanned(out string dir) + "click Tab2Table MBOX Files\nclick NextButton\nclick Tab2Table MBOX Files\n" +
                "click Tab2Table Personal\nclick Tab2Table Projects\nclick Tab2Table Sent.mbox\nrows Tab2Table\nclick NextButton\nshow TabView\n", out ViewController vc);
            Assert.Contains("| Data not found | You have not selected any files or folders |", output);
            // Work is unticked because its only child Projects is; Takeout and Folder are mixed.
            Assert.Contains($"  [-] MBOX Files\n    [x] {dir}/Inbox.mbox\n    [-] {dir}/Takeout.mbox\n      [ ] Work\n        [ ] Projects\n" +
                $"      [x] Inbox\n      [ ] Personal\n    [-] {dir}/Folder\n      [ ] Sent.mbox\n      [x] Sub\n", output);
            Assert.Contains("TabView: selected=Saving Options", output);
            // Takeout.mbox appears once even with only one of its labels ticked.
            Assert.Equal(new[] { dir + "/Inbox.mbox", dir + "/Takeout.mbox", dir + "/Folder/Sub/mbox" }, ConstantsDll.inputListFin);
            // A file added directly has its parent folder's name; a mailbox found in a folder has
            // its path from the added folder down.
            Assert.Equal(new[] { Path.GetFileName(dir), Path.GetFileName(dir), "Folder/Sub" }, L(vc, "inputListFinRoot"));
            // 1 marks the Gmail file.
            Assert.Equal(new[] { 0, 1, 0 }, AppHarness.Get<List<int>>(vc, "inputListFinGTakeFlag"));
            // Only labels of Gmail files are listed, as full paths.
            Assert.Equal(new[] { dir + "/Takeout.mbox/Inbox" }, L(vc, "inputListFullDirPath"));
        }
    }
}
