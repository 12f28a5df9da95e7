using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using Xunit;

namespace MacMBoxExport.Tests
{
    // The Exchange (EWS) upload through ThreadRunFunc, against the EWS stand-in of
    // stubs/CloudServices, read back from its store: <CLOUD_SERVICES_DIR>/store/exchange/<mailbox>/<folders>.
    public class ExchangeTests
    {
        /// <summary>
        /// The account type number under which a run takes the Exchange route; it is passed to both
        /// ExportTests.Export and AppHarness.RunAsType.
        /// </summary>
        const int Exchange = 19;
        /// <summary>
        /// Read on first use of the class; if the variable is unset the static initializer throws,
        /// so every test here fails with the start hint.
        /// </summary>
        static readonly string Server = Environment.GetEnvironmentVariable("CLOUD_SERVICES_URL")
            ?? throw new InvalidOperationException("The cloud stand-ins are not started: eval \"$(stubs/CloudServices/start)\" first.");

        static string[] Subjects(params string[] folder)
        {
            string dir = Path.Combine(new[] { Environment.GetEnvironmentVariable("CLOUD_SERVICES_DIR"), "store", "exchange" }.Concat(folder).ToArray());
            // A folder that was never made gives an empty array, so Assert.Empty can check that a
            // run made nothing; the ordinal sort fixes the order of equal subjects such as "Same",
            // "Same".
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.eml").Select(f => MimeMessage.Load(f).Subject).OrderBy(s => s, StringComparer.Ordinal).ToArray() : new string[0];
        }

        /// <summary>
        /// Single throws when the subject is missing or appears twice, and a missing folder throws
        /// too, unlike Subjects.
        /// </summary>
        static MimeMessage Message(string subject, params string[] folder) =>
            Directory.GetFiles(Path.Combine(new[] { Environment.GetEnvironmentVariable("CLOUD_SERVICES_DIR"), "store", "exchange" }.Concat(folder).ToArray()), "*.eml")
                .Select(f => MimeMessage.Load(f)).Single(m => m.Subject == subject);

        // The settings the Exchange form leaves (ValidateExchangeServerSettings), then the run into a
        // destination folder named as dir.
        static string Export(string user, string password, string dir, string[] inputs, out ViewController vc, params (string, object)[] fields)
        {
            // Cleared first so settings from an earlier test, such as a domain, do not leak into
            // this run.
            ExchangeSettings.Clear();
            (ExchangeSettings.Url, ExchangeSettings.User, ExchangeSettings.Password) = (Server + "/EWS/Exchange.asmx", user, password);
            // "EXAMPLE\alice" gives Domain "EXAMPLE" and User "alice"; an address without a
            // backslash stays whole as User.
            if (user.Contains('\\'))
                (ExchangeSettings.Domain, ExchangeSettings.User) = (user.Split('\\')[0], user.Split('\\')[1]);
            // The destination folder field goes first and the caller's fields, such as
            // bDefaultFolder, follow it.
            return ExportTests.Export(Exchange, dir, inputs, out vc, new (string, object)[] { ("strDestFilePath", dir) }.Concat(fields).ToArray());
        }

        // Signed in as EXAMPLE\alice, each MBOX goes to <destination folder name>/<root>/<MBOX name>
        // in her mailbox, with its attachments.
        [Fact]
        public void UploadsEachMboxIntoTheFolderTheCodeMakes()
        {
            // Inputs writes the shared sample MBOXes under dir/in, so their folder name "in" sits
            // between top and the MBOX name in the paths checked below.
            string[] inputs = ExportTests.Inputs(out string dir);
            string output = Export("EXAMPLE\\alice", "alice-pass", dir, inputs, out ViewController vc);
            string top = Path.GetFileName(dir);
            // All three Inbox messages land, including the two with the same subject.
            Assert.Equal(new[] { "Same", "Same", "With file" }, Subjects("alice@example.com", top, "in", "Inbox"));
            Assert.Equal(new[] { "Sent one" }, Subjects("alice@example.com", top, "in", "Sent"));
            Assert.Equal("notes.txt", Message("With file", "alice@example.com", top, "in", "Inbox").Attachments.Single().ContentDisposition.FileName);
            // Per-MBOX counts in input order: 3 for Inbox, 1 for Sent.
            Assert.Equal(new[] { 3, 1 }, AppHarness.Get<List<int>>(vc, "TotExportedCountList"));
            Assert.Contains("| Export Completed |", output);
        }

        // With "Default folders" Inbox goes to the mailbox's inbox, Sent to Sent Items and another
        // name to a folder of its name at the top.
        [Fact]
        public void DefaultFoldersMapTheMboxNamesToTheMailboxFolders()
        {
            // The random folder name is also put into each subject, so this run's messages can be
            // told apart in top-level folders that other tests fill too.
            string dir = Path.Combine(Path.GetTempPath(), "mbx-ews-" + Path.GetRandomFileName()), id = Path.GetFileName(dir);
            // One message per MBOX, with the subject "<MBOX name> <id>", such as "Inbox.mbox
            // mbx-ews-<random>".
            string[] inputs = new[] { "Inbox.mbox", "Sent.mbox", "Projects.mbox" }.Select(n => MboxReadTests.WriteMbox(Path.Combine(dir, "in"), n, ("a@e.com", n + " " + id, null))).ToArray();
            Export("alice@example.com", "alice-pass", dir, inputs, out _, ("bDefaultFolder", true));
            // Contains rather than Equal, because these mailbox folders also hold messages from
            // other runs.
            Assert.Contains("Inbox.mbox " + id, Subjects("alice@example.com", "Inbox"));
            Assert.Contains("Sent.mbox " + id, Subjects("alice@example.com", "Sent Items"));
            Assert.Contains("Projects.mbox " + id, Subjects("alice@example.com", "Projects"));
        }

        [Fact]
        public void AWrongPasswordEndsTheRunWithTheSignInAlert()
        {
            string[] inputs = ExportTests.Inputs(out string dir);
            string output = Export("alice@example.com", "wrong", dir, inputs, out ViewController vc);
            Assert.Contains("| Authentication failed | Sign-in failed: Exchange rejected the Active Directory credentials. |", output);
            Assert.Empty(AppHarness.Get<List<int>>(vc, "TotExportedCountList"));
        }

        // The server takes messages up to 1 MB: one over it for its attachment is saved without it; one
        // still over it without its attachment fails and is kept aside.
        [Fact]
        public void AMessageTooLargeIsSavedWithoutItsAttachmentsOrKeptAside()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mbx-ews-" + Path.GetRandomFileName()), top = Path.GetFileName(dir);
            string inbox = MboxReadTests.WriteMbox(Path.Combine(dir, "in"), "Inbox.mbox", ("a@e.com", "Small", null));
            // 2 << 20 is 2 MiB. The first copy gets a 2 MiB attachment; the second is renamed
            // "Large body" and gets a 2 MiB body, so removing its attachment still leaves it over
            // the limit.
            File.AppendAllText(inbox, ExportTests.Attached.Replace("attached text", new string('a', 2 << 20))
                + ExportTests.Attached.Replace("With file", "Large body").Replace("Body of Large body", new string('b', 2 << 20)));
            Export("alice@example.com", "alice-pass", dir, new[] { inbox }, out ViewController vc);
            // "Large body" is missing here; "With file" was saved after its attachment was
            // dropped.
            Assert.Equal(new[] { "Small", "With file" }, Subjects("alice@example.com", top, "in", "Inbox"));
            Assert.Empty(Message("With file", "alice@example.com", top, "in", "Inbox").Attachments);
            // Only the message still too large counts as failed; the one saved without its
            // attachment does not.
            Assert.Equal("Failed Messages: 1", AppHarness.Get<AppKit.NSTextField>(vc, "FailedMsg").StringValue);
            // Kept messages are stored under the harness home and grouped by mailbox and MBOX
            // folder, as the EndsWith check shows.
            string kept = Path.Combine(AppHarness.Home, "Desktop", "MacMBoxExport", "MacMBoxExport", "Failed Cloud Messages");
            Assert.Single(Directory.GetFiles(kept, "Large body.eml", SearchOption.AllDirectories), f => f.EndsWith(Path.Combine("alice@example.com", "Inbox", "Large body.eml")));
        }

        // A full mailbox stops the run at its first refused message, with one alert.
        [Fact]
        public void AFullMailboxStopsTheRunWithOneAlert()
        {
            string[] inputs = ExportTests.Inputs(out string dir);
            string output = Export("full@example.com", "full-pass", dir, inputs, out ViewController vc);
            // Single over the output lines shows the alert appears once, not once per refused
            // message.
            Assert.Single(output.Split('\n'), l => l.Contains("| Mailbox full | The destination Exchange mailbox is full or over its quota. Saving has been stopped."));
            // A single zero: the first MBOX is counted with nothing saved, and no count follows
            // for the second.
            Assert.Equal(new[] { 0 }, AppHarness.Get<List<int>>(vc, "TotExportedCountList"));
            Assert.Empty(Subjects("full@example.com", Path.GetFileName(dir), "in", "Inbox"));
        }

        // The server's, OWA or ECP address becomes the EWS address; https is added; a blank or
        // malformed one is refused with its message.
        [Theory]
        [InlineData("mail.example.com", "https://mail.example.com/EWS/Exchange.asmx", null)]
        [InlineData("https://mail.example.com/owa/", "https://mail.example.com/EWS/Exchange.asmx", null)]
        [InlineData("https://mail.example.com:444/ECP", "https://mail.example.com:444/EWS/Exchange.asmx", null)]
        [InlineData("https://mail.example.com/EWS/Exchange.asmx", "https://mail.example.com/EWS/Exchange.asmx", null)]
        [InlineData(" ", "", "You have not entered the Exchange server address.")]
        [InlineData("https://mail example.com/", "https://mail example.com/", "The Exchange server address is not a valid http or https URL: https://mail example.com/")]
        [InlineData("ftp://mail.example.com/x", "ftp://mail.example.com/x", "The Exchange server address is not a valid http or https URL: ftp://mail.example.com/x")]
        public void AServerAddressBecomesTheEwsAddressOrIsRefused(string typed, string url, string error)
        {
            // Examples: "mail.example.com" gains https and the EWS path, the /owa/ and /ECP paths
            // are replaced, the port 444 is kept, and " " becomes "".
            Assert.Equal(url, ExchangeSettings.NormalizeUrl(typed));
            // The normalized value is validated, so blank input reaches ValidateUrl as "" and gets
            // the not-entered message; null means the address is accepted.
            Assert.Equal(error, ExchangeSettings.ValidateUrl(url));
        }

        // As the administrator from the window: the mapping dialog lists the server's user mailboxes
        // (not its system one); each MBOX goes to the mailbox picked for it; one whose mailbox cannot
        // be opened is skipped and gets no folder.
        [Fact]
        public void FromTheWindowEachMboxGoesToTheMailboxPickedForIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mbx-ews-" + Path.GetRandomFileName()), id = Path.GetFileName(dir);
            string[] inputs = new[] { "Inbox.mbox", "Sent.mbox", "Notes.mbox" }.Select(n => MboxReadTests.WriteMbox(Path.Combine(dir, "in"), n, ("a@e.com", n + " " + id, null))).ToArray();
            // The script adds the MBOXes, waits for the scan, signs in as admin in domain EXAMPLE
            // with the admin box ticked, then picks a mailbox each for Inbox and Sent and types an
            // address for Notes that cannot be opened.
            string output = AppHarness.RunAsType(Exchange, $"choose {string.Join("|", inputs)}\nclick Tab1AddFiles\nclick NextButton\nwait Tab2WaitMessage2 complete\nclick NextButton\n" +
                $"pick PopupExportType Exchange Server\ntype Tab3Box4EditEmail admin\ntype ExDomainEdit EXAMPLE\ntype Tab3Box4EditPassword admin-pass\ntype Tab3Box4EditHost {Server}\n" +
                "click ExDomainCheckAdmin\nclick NextButton\nclick NextButton\nwait StopButton Finish\nshow Inbox\npick Inbox Alice <alice@example.com>\npick Sent Bob <bob@example.com>\n" +
                "type Notes nobody@example.com\nanswer 1\nrows Tab4Table\n", out ViewController vc);
            // Before any pick the Inbox popup has an empty value and lists the user mailboxes.
            Assert.Contains("Inbox: value= items=[Administrator <admin@example.com>, Alice <alice@example.com>, Bob <bob@example.com>, Full Mailbox <full@example.com>]", output);
            // The top folder is read from the controller, since the window run set it and this
            // test did not.
            string top = AppHarness.Get<string>(vc, "IMAPDestPath");
            // The Where keeps only this run's messages, because the folders are shared with other
            // tests.
            Assert.Equal(new[] { "Inbox.mbox " + id }, Subjects("alice@example.com", top, "in", "Inbox").Where(s => s.EndsWith(id)));
            Assert.Equal(new[] { "Sent.mbox " + id }, Subjects("bob@example.com", top, "in", "Sent").Where(s => s.EndsWith(id)));
            // Row 2 is Notes: one message read, none exported, status Skipped.
            Assert.Contains($"  2: {inputs[2]} | 1 | 0 | Skipped", output);
            // No "Notes" directory anywhere under the store shows the skipped MBOX made no folder
            // in any mailbox.
            Assert.Empty(Directory.GetDirectories(Path.Combine(Environment.GetEnvironmentVariable("CLOUD_SERVICES_DIR"), "store", "exchange"), "Notes", SearchOption.AllDirectories));
        }
    }
}
