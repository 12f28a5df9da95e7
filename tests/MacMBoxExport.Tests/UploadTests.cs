using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Aspose.Email.Clients.Imap;
using Xunit;

namespace MacMBoxExport.Tests
{
    // Uploads: IMAP, Gmail by IMAP and Yahoo into the dovecot server .ci/imap-server starts
    // (its settings come in the environment), with the internet check probing a server of the tests
    // while they run.
    public class UploadTests : IDisposable
    {
        const string Password = "secret";
        static readonly string Conf = Environment.GetEnvironmentVariable("MBX_TEST_DOVECOT")
            ?? throw new InvalidOperationException("Start the IMAP server first: eval \"$(.ci/imap-server)\"");
        static readonly string ImapPort = Environment.GetEnvironmentVariable("MBX_TEST_IMAP_PORT");
        const string ProbeUrl = "http://127.0.0.1:10080/";
        static HttpListener probe;
        readonly string otherProbes = Environment.GetEnvironmentVariable("MBX_PROBE_URLS");

        static UploadTests() => Probe(true);

        public UploadTests() => Environment.SetEnvironmentVariable("MBX_PROBE_URLS", ProbeUrl);

        public void Dispose() => Environment.SetEnvironmentVariable("MBX_PROBE_URLS", otherProbes);

        // The probed server: up, it answers every request; down, its port refuses connections.
        static void Probe(bool up)
        {
            if (!up)
            {
                probe.Close();
                return;
            }
            HttpListener listener = probe = new HttpListener();
            listener.Prefixes.Add(ProbeUrl);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true) { var context = listener.GetContext(); context.Response.StatusCode = 204; context.Response.Close(); }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        static string Doveadm(params string[] args)
        {
            var start = new ProcessStartInfo("doveadm") { RedirectStandardOutput = true };
            foreach (string arg in new[] { "-c", Conf }.Concat(args))
                start.ArgumentList.Add(arg);
            using Process process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        static string[] Subjects(string account, string mailbox) => Doveadm("fetch", "-u", account, "hdr.subject", "mailbox", mailbox, "all")
            .Split('\n').Where(l => l.StartsWith("hdr.subject: ")).Select(l => l.Substring(13)).OrderBy(s => s, StringComparer.Ordinal).ToArray();

        static string RunName() => "MacMBoxExport_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        // The account as Export on Tab31 sets it for the type (bare name, the form's or the type's
        // host and port), and the run's destination, whose name is the cloud folder.
        static (string, object)[] Account(int type, string password, string destination) => new (string, object)[]
        {
            ("IMAPEmail", "tester"), ("IMAPPass", password), ("strDestFilePath", destination),
            ("IMAPHost", type == 7 ? ConstantsDll.GMAIL_HOST : type == 9 ? ConstantsDll.YAHOO_HOST : "127.0.0.1"),
            ("IMAPPort", type == 7 ? ConstantsDll.GMAIL_PORT : type == 9 ? ConstantsDll.YAHOO_PORT : ImapPort),
        };

        // One MBOX (a Gmail run with fewer than three went on with no client): the type's sign-in
        // (Gmail and Yahoo add their domain), the folder <run>.in.Inbox made with the server's ".",
        // or INBOX with Default folders, each message with its attachment, the run in the alert.
        [Theory]
        [InlineData(13, "tester", false)]
        [InlineData(7, "tester@gmail.com", false)]
        [InlineData(9, "tester@yahoo.com", true)]
        public void EachAccountTypeUploadsTheMboxIntoTheFolderTheCodeMakes(int type, string account, bool defaultFolders)
        {
            string[] inputs = ExportTests.Inputs(out string dir);
            string run = RunName();
            Doveadm("expunge", "-u", account, "mailbox", "INBOX", "all");
            string output = ExportTests.Export(type, dir, inputs.Take(1).ToArray(), out ViewController vc,
                Account(type, Password, Path.Combine(dir, run)).Append(("bDefaultFolder", defaultFolders)).ToArray());
            Assert.Contains("| Export Completed | Export completed. Items are saved in: " + run + " |", output);
            string folder = defaultFolders ? "INBOX" : run + ".in.Inbox";
            Assert.Equal(new[] { "Same", "Same", "With file" }, Subjects(account, folder));
            Assert.Contains("Content-Disposition: attachment; filename=\"notes.txt\"\n\nattached text",
                Doveadm("fetch", "-u", account, "text", "mailbox", folder, "header", "subject", "With file").Replace("\r", ""));
            Assert.Equal(new[] { 3 }, AppHarness.Get<List<int>>(vc, "TotExportedCountList"));
        }

        // Gmail and Yahoo are refused at the sign-in, with the login alert; ReLoginImap only builds the
        // client, so an IMAP run is refused at the folder creation. Each alert gives the Back button back.
        [Theory]
        [InlineData(7, "| Authentication failed | Email or password is wrong. Please enter valid Gmail Address or Password. |")]
        [InlineData(9, "| Authentication failed | Email or password is wrong. Please enter valid Yahoo mail Address or Password. |")]
        [InlineData(13, "| Failed | Create folder failed. Error code: ErrorFolderNotFound |")]
        public void AWrongPasswordGivesTheAlertOfTheStepTheServerRefusesIt(int type, string alert)
        {
            string[] inputs = ExportTests.Inputs(out string dir);
            string output = ExportTests.Export(type, dir, inputs.Take(1).ToArray(), out ViewController vc, Account(type, "wrong", Path.Combine(dir, RunName())));
            Assert.Contains(alert, output);
            Assert.DoesNotContain("Export Completed", output);
            Assert.True(AppHarness.Get<AppKit.NSButton>(vc, "BackButton").Enabled);
            Assert.False(AppHarness.Get<AppKit.NSButton>(vc, "StopButton").Enabled);
        }

        // Each level is made parent first with the server's delimiter, existing levels are kept; a
        // level the server refuses ends the walk with its code (-1 inside the path, -2 the last) and
        // leaves the path as it was.
        [Fact]
        public void CreateIMAPFolderMakesEachLevelWithTheServersDelimiter()
        {
            var exporter = new MailExporter();
            ImapClient client = null;
            Assert.Equal(0, exporter.ReLoginImap("tester", Password, "127.0.0.1", ImapPort, "", ref client));
            string root = RunName(), path = root + ".a.b";
            Assert.Equal(0, exporter.CreateIMAPFolder(ref path, client));
            path = root + ".a.c";
            Assert.Equal(0, exporter.CreateIMAPFolder(ref path, client));
            Assert.Equal(root + ".a.c", path);
            Assert.Equal(new[] { root, root + ".a", root + ".a.b", root + ".a.c" },
                Doveadm("mailbox", "list", "-u", "tester", root + "*").Split('\n', StringSplitOptions.RemoveEmptyEntries).OrderBy(s => s, StringComparer.Ordinal));
            foreach (var (refused, code) in new[] { (root + ".x/y.z", -1), (root + ".a.x/y", -2) })
            {
                path = refused;
                Assert.Equal(code, exporter.CreateIMAPFolder(ref path, client));
                Assert.Equal(refused, path);
            }
            client.Dispose();
        }

        // The server drops the connection (doveadm kick) while the probed server is down: the append
        // fails, ReconnectAfterSaveFailure shows the connection-lost alert until the probe answers
        // again, IMAPAppendAlert signs in anew and the message is appended again; none is lost.
        [Fact]
        public void AFailedAppendIsRetriedWhenTheConnectionIsBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mbx-upload-" + Path.GetRandomFileName()), run = RunName();
            string[] subjects = Enumerable.Range(0, 200).Select(i => "m" + i).OrderBy(s => s, StringComparer.Ordinal).ToArray();
            string mbox = MboxReadTests.WriteMbox(Path.Combine(dir, "in"), "Big.mbox", subjects.Select(s => ("a@e.com", s, (string)null)).ToArray());
            bool finished = false;
            ConstantsDll.iExportedMailCount = 0;
            var dropper = new Thread(() =>
            {
                while (ConstantsDll.iExportedMailCount == 0 && !Volatile.Read(ref finished))
                    Thread.Sleep(1);
                Probe(false);
                while (!ConstantsDll.NetNotAvl && !Volatile.Read(ref finished))
                    Doveadm("kick", "tester");
                Probe(true);
            });
            dropper.Start();
            string output = ExportTests.Export(13, dir, new[] { mbox }, out ViewController vc, Account(13, Password, Path.Combine(dir, run)));
            Volatile.Write(ref finished, true);
            dropper.Join();
            Assert.Contains("| Internet connection lost | Saving is paused because this Mac is not connected to the internet.", output);
            Assert.Contains("Error @ twoone", File.ReadAllText(Path.Combine(AppHarness.Home, "Desktop", "MacMBoxExport", "MacMBoxExport", "MacMBoxExportErrorLog.txt")));
            Assert.Equal(subjects, Subjects("tester", run + ".in.Big").Distinct());
            Assert.Equal(new[] { 200 }, AppHarness.Get<List<int>>(vc, "TotExportedCountList"));
            Assert.Contains("| Export Completed |", output);
        }
    }
}
