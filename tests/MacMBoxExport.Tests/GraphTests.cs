using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace MacMBoxExport.Tests
{
    // The Graph uploads: Office 365, Outlook.com and Hotmail through ThreadRunFunc, signed in
    // through MSAL at the sign-in stand-in (the opener as the browser), read back from the Graph
    // stand-in's store.
    public class GraphTests
    {
        const string Account = "user@example.com";

        // The opener on PATH as the README's start command puts it. The stand-ins' settings (SSL_CERT_FILE
        // among them) must be there when the process starts: .ci/run sets them with the start script.
        static GraphTests()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "MacMBoxExport.sln")))
                root = Path.GetDirectoryName(root);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "opener") + ":" + Environment.GetEnvironmentVariable("PATH"));
            if (Environment.GetEnvironmentVariable("CLOUD_SERVICES_DIR") == null)
                throw new InvalidOperationException("The cloud stand-ins are not started: eval \"$(stubs/CloudServices/start)\" first.");
        }

        // The messages of a mail folder of the account's mailbox, by its folders' display names.
        static JsonObject[] Messages(params string[] folders) =>
            Directory.GetFiles(Path.Combine(new[] { Environment.GetEnvironmentVariable("CLOUD_SERVICES_DIR"), "store", "graph", Account }.Concat(folders).ToArray()), "*.json")
                .Where(f => Path.GetFileName(f) != ".folder.json").Select(f => JsonNode.Parse(File.ReadAllText(f)).AsObject()).ToArray();

        static string[] Subjects(params string[] folders) => Messages(folders).Select(m => m["subject"].ToString()).OrderBy(s => s, StringComparer.Ordinal).ToArray();

        static string Export(int type, string dir, string[] inputs, out ViewController vc, params (string, object)[] fields) =>
            ExportTests.Export(type, dir, inputs, out vc, new (string, object)[] { ("strDestFilePath", dir), ("IMAPEmail", Account) }.Concat(fields).ToArray());

        // A message whose attachment is the given number of bytes.
        static string WithAttachment(string subject, int bytes) =>
            ExportTests.Attached.Replace("With file", subject).Replace("Content-Type: text/plain; name=\"notes.txt\"\n",
                "Content-Type: application/octet-stream; name=\"notes.txt\"\nContent-Transfer-Encoding: base64\n")
                .Replace("attached text\n", Convert.ToBase64String(new byte[bytes], Base64FormattingOptions.InsertLineBreaks).Replace("\r", "") + "\n");

        // Without "Default folders" each MBOX goes to <destination folder name>/<root>/<MBOX name>; the
        // attachment is posted with its message.
        [Theory]
        [InlineData(12)]
        [InlineData(8)]
        [InlineData(16)]
        public void EachAccountTypeUploadsIntoTheFoldersTheCodeMakes(int type)
        {
            string[] inputs = ExportTests.Inputs(out string dir);
            string output = Export(type, dir, inputs, out ViewController vc);
            string top = Path.GetFileName(dir);
            Assert.Equal(new[] { "Same", "Same", "With file" }, Subjects(top, "in", "Inbox"));
            Assert.Equal(new[] { "Sent one" }, Subjects(top, "in", "Sent"));
            JsonNode attachment = Messages(top, "in", "Inbox").Single(m => m["subject"].ToString() == "With file")["attachments"].AsArray().Single();
            Assert.Equal(("notes.txt", "attached text"), (attachment["name"].ToString(), Encoding.UTF8.GetString(Convert.FromBase64String(attachment["contentBytes"].ToString())).Trim()));
            Assert.Equal(new[] { 3, 1 }, AppHarness.Get<System.Collections.Generic.List<int>>(vc, "TotExportedCountList"));
            Assert.Contains("| Export Completed |", output);
        }

        // A Drafts MBOX takes the draft route: the message first, its attachments one by one, the
        // patch and the move.
        [Fact]
        public void ADraftsMessageGetsItsAttachmentsOneByOne()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mbx-graph-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "in"));
            File.WriteAllText(Path.Combine(dir, "in", "Drafts.mbox"), ExportTests.Attached);
            Export(12, dir, new[] { Path.Combine(dir, "in", "Drafts.mbox") }, out ViewController vc);
            Assert.Equal(new[] { 1 }, AppHarness.Get<System.Collections.Generic.List<int>>(vc, "TotExportedCountList"));
            JsonObject draft = Messages(Path.GetFileName(dir), "in", "Drafts").Single();
            Assert.Equal("With file", draft["subject"].ToString());
            Assert.Equal("notes.txt", draft["attachments"].AsArray().Single()["name"].ToString());
        }

        // An HTML message whose only part besides the body is an inline image: the image is posted with
        // it as an inline attachment under its Content-ID.
        [Fact]
        public void AnInlineImageIsPostedWithItsMessage()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mbx-graph-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "in"));
            File.WriteAllText(Path.Combine(dir, "in", "Inbox.mbox"), "From ann@e.com Mon Jan  1 10:00:00 2024\nFrom: ann@e.com\nSubject: Picture\n" +
                "Date: Mon, 1 Jan 2024 10:00:00 +0000\nMIME-Version: 1.0\nContent-Type: multipart/related; boundary=\"R\"\n\n--R\nContent-Type: text/html\n\n" +
                "<img src=\"cid:pic@e.com\">\n--R\nContent-Type: image/png; name=\"pic.png\"\nContent-ID: <pic@e.com>\nContent-Disposition: inline\n\npixels\n--R--\n\n");
            Export(12, dir, new[] { Path.Combine(dir, "in", "Inbox.mbox") }, out _);
            JsonNode image = Messages(Path.GetFileName(dir), "in", "Inbox").Single()["attachments"].AsArray().Single();
            Assert.Equal(("pic.png", "pic@e.com", true, "pixels"), (image["name"].ToString(), image["contentId"].ToString(), (bool)image["isInline"],
                Encoding.UTF8.GetString(Convert.FromBase64String(image["contentBytes"].ToString())).Trim()));
        }

        // With "Default folders" Inbox goes to the well-known inbox, Sent to Sent Items and an MBOX with
        // another name to a folder of its name at the top.
        [Fact]
        public void DefaultFoldersMapTheMboxNamesToTheMailboxFolders()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mbx-graph-" + Path.GetRandomFileName()), id = Path.GetFileName(dir);
            string[] inputs = new[] { "Inbox.mbox", "Sent.mbox", "Projects.mbox" }.Select(n => MboxReadTests.WriteMbox(Path.Combine(dir, "in"), n, ("a@e.com", n + " " + id, null))).ToArray();
            Export(8, dir, inputs, out _, ("bDefaultFolder", true));
            Assert.Contains("Inbox.mbox " + id, Subjects("Inbox"));
            Assert.Contains("Sent.mbox " + id, Subjects("Sent Items"));
            Assert.Contains("Projects.mbox " + id, Subjects("Projects"));
        }

        // The sign-in stand-in refuses an application it does not know: the run ends with the alert.
        [Fact]
        public void ARefusedSignInEndsTheRunWithItsAlert()
        {
            string[] inputs = ExportTests.Inputs(out string dir);
            Environment.SetEnvironmentVariable("MBX_CLIENT_ID", "11111111-1111-1111-1111-111111111111");
            try
            {
                string output = Export(12, dir, inputs, out ViewController vc);
                Assert.Contains("| Authentication failed | Email or password is wrong. Please enter valid Office 365 Address or Password.", output);
                Assert.Null(ConstantsDll.resultTar);
                Assert.Empty(AppHarness.Get<System.Collections.Generic.List<int>>(vc, "TotExportedCountList"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MBX_CLIENT_ID", null);
            }
        }

        // Graph refuses a request over 4 MB: such a message, on either route, is counted as failed and
        // kept aside whole as an .eml in the failed cloud messages folder; the others go on.
        [Fact]
        public void AFailedSaveIsKeptAside()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mbx-graph-" + Path.GetRandomFileName());
            string inbox = MboxReadTests.WriteMbox(Path.Combine(dir, "in"), "Inbox.mbox", ("a@e.com", "Small", null)), drafts = Path.Combine(dir, "in", "Drafts.mbox");
            File.AppendAllText(inbox, WithAttachment("Big", 5 << 20));
            File.WriteAllText(drafts, WithAttachment("Big draft", 5 << 20));
            Export(12, dir, new[] { inbox, drafts }, out ViewController vc);
            Assert.Equal(new[] { "Small" }, Subjects(Path.GetFileName(dir), "in", "Inbox"));
            Assert.Equal("Failed Messages: 2", AppHarness.Get<AppKit.NSTextField>(vc, "FailedMsg").StringValue);
            string kept = Path.Combine(AppHarness.Home, "Desktop", "MacMBoxExport", "MacMBoxExport", "Failed Cloud Messages");
            foreach (var (folder, subject) in new[] { ("Inbox", "Big"), ("Drafts", "Big draft") })
                Assert.Matches("Subject: " + subject + "(.|\n)*filename=\"?notes.txt", File.ReadAllText(Directory.GetFiles(kept, subject + ".eml", SearchOption.AllDirectories)
                    .Single(f => f.EndsWith(Path.Combine(Account, folder, subject + ".eml")))));
        }
    }
}
