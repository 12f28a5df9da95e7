using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace MacMBoxExport.Tests
{
    // The Gmail upload with Google sign-in: type 7 with the OAuth box on, signed in through
    // Google.Apis.Auth at the sign-in stand-in (the opener as the browser), read back from the Gmail
    // stand-in's store.
    public class GmailTests
    {
        const string Account = "user@example.com";

        // The opener on PATH and the stand-ins' settings, as for the Graph tests.
        static GmailTests() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(GraphTests).TypeHandle);

        // The messages that run adds to the account's mailbox: subject, label names and raw message.
        static List<(string Subject, string[] Labels, string Raw)> Uploaded(Action run)
        {
            string dir = Path.Combine(Environment.GetEnvironmentVariable("CLOUD_SERVICES_DIR"), "store", "gmail", Account);
            string[] Files() => Directory.Exists(Path.Combine(dir, "messages")) ? Directory.GetFiles(Path.Combine(dir, "messages")) : new string[0];
            string[] before = Files();
            run();
            var names = File.Exists(Path.Combine(dir, "labels.json"))
                ? JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "labels.json"))).AsArray().ToDictionary(l => l["id"].ToString(), l => l["name"].ToString())
                : new Dictionary<string, string>();
            return Files().Except(before).Select(f => JsonNode.Parse(File.ReadAllText(f))).Select(m => {
                string raw = m["raw"].ToString().Replace('-', '+').Replace('_', '/');
                raw = Encoding.UTF8.GetString(Convert.FromBase64String(raw.PadRight(raw.Length + (4 - raw.Length % 4) % 4, '=')));
                return (raw.Split('\n').First(l => l.StartsWith("Subject: ")).Substring(9).Trim(), m["labelIds"].AsArray().Select(id => names.GetValueOrDefault(id.ToString(), id.ToString())).ToArray(), raw);
            }).OrderBy(m => m.Item1, StringComparer.Ordinal).ToList();
        }

        static string Export(string dir, string[] inputs, out ViewController vc, params (string, object)[] fields) =>
            ExportTests.Export(7, dir, inputs, out vc, new (string, object)[] { ("strDestFilePath", dir), ("IMAPEmail", Account), ("gmailOAuthActive", true) }.Concat(fields).ToArray());

        // From the window: Gmail, the OAuth box, an address; each MBOX's messages go under the label
        // <destination>/<root>/<MBOX name>, with their attachments, and the run ends signed out.
        [Fact]
        public void FromTheWindowTheMessagesAreUploadedUnderTheirLabels()
        {
            string[] inputs = ExportTests.Inputs(out _);
            string output = null;
            var uploaded = Uploaded(() => output = AppHarness.RunAsType(7, $"choose {inputs[0]}|{inputs[1]}\nclick Tab1AddFiles\nclick NextButton\nwait Tab2WaitMessage2 complete\n" +
                $"click NextButton\npick PopupExportType Gmail\nclick GmailOAuthCheck\ntype Tab3Box4EditEmail {Account}\nclick NextButton\nclick NextButton\nwait StopButton Finish\nrows Tab4Table\n", out _));
            Assert.Contains("| Export Completed |", output);
            Assert.Contains($"  0: {inputs[0]} | 3 | 3 | Completed\n  1: {inputs[1]} | 1 | 1 | Completed\n", output);
            Assert.Equal(new[] { "Same", "Same", "Sent one", "With file" }, uploaded.Select(m => m.Subject));
            string top = uploaded[0].Labels.Single().Split('/')[0];
            Assert.StartsWith("MacMBoxExport_", top);
            Assert.Equal(new[] { "/in/Inbox", "/in/Inbox", "/in/Sent", "/in/Inbox" }.Select(l => top + l), uploaded.Select(m => m.Labels.Single()));
            Assert.Contains("filename=\"notes.txt\"", uploaded[3].Raw);
            Assert.False(Directory.Exists(Path.Combine(AppHarness.Home, ".config", "MacMBoxExport", "MacMBoxExport", "GoogleOAuth")));
        }

        // A Gmail label file: a message is uploaded once, into its first selected label, and labelled
        // into the second.
        [Fact]
        public void ATakeoutMessageWithTwoSelectedLabelsIsUploadedOnceWithBoth()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mbx-gmail-" + Path.GetRandomFileName()), top = Path.GetFileName(dir);
            string takeout = MboxReadTests.WriteMbox(Path.Combine(dir, "in"), "Takeout.mbox", ("a@e.com", "Personal only", "X-MAC-Receipt-Filename: 1.emlx\nX-Gmail-Labels: Personal"),
                ("b@e.com", "Work and Personal", "X-MAC-Receipt-Filename: 2.emlx\nX-Gmail-Labels: Work/Personal"));
            var uploaded = Uploaded(() => Export(dir, new[] { takeout }, out _, ("inputListFinGTakeFlag", new List<int> { 1 }),
                ("inputListFullDirPath", new List<string> { takeout + "/Personal", takeout + "/Work" })));
            string label = top + "/in/Takeout/";
            Assert.Equal(new[] { ("Personal only", label + "Personal"), ("Work and Personal", label + "Work|" + label + "Personal") },
                uploaded.Select(m => (m.Subject, string.Join("|", m.Labels))));
        }

        // The sign-in stand-in refuses an application it does not know, and an id that is not a Google
        // client id is refused before the browser: the run ends with the alert, nothing uploaded.
        [Theory]
        [InlineData("unknown.apps.googleusercontent.com")]
        [InlineData("stand-in")]
        public void ARefusedSignInEndsTheRunWithItsAlert(string clientId)
        {
            string[] inputs = ExportTests.Inputs(out string dir);
            string saved = Environment.GetEnvironmentVariable("MBX_GOOGLE_CLIENT_ID");
            Environment.SetEnvironmentVariable("MBX_GOOGLE_CLIENT_ID", clientId);
            try
            {
                string output = null;
                ViewController vc = null;
                Assert.Empty(Uploaded(() => output = Export(dir, inputs, out vc)));
                Assert.Contains("| Authentication failed | Google sign-in was cancelled or did not complete. Please try again and allow access in the browser.", output);
                Assert.Empty(AppHarness.Get<List<int>>(vc, "TotExportedCountList"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MBX_GOOGLE_CLIENT_ID", saved);
            }
        }
    }
}
