using System.Collections.Generic;
using System.IO;
using MacMBoxExport;
using Xunit;

namespace MacMBoxExport.Tests
{
    public class MboxReadTests
    {
        /// <summary>
        /// Each message starts with a "From " line and ends with a blank line. The seconds digit
        /// comes from the message index, so the dates differ by one second each.
        /// </summary>
        internal static string WriteMbox(string folder, string name, params (string from, string subject, string extraHeader)[] messages)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            using var w = new StreamWriter(path);
            // "\n" line ends on every platform, as an mbox reader splits on them.
            w.NewLine = "\n";
            int i = 0;
            foreach (var m in messages)
            {
                w.WriteLine("From " + m.from + " Mon Jan  1 10:00:0" + i + " 2024");
                w.WriteLine("From: " + m.from);
                w.WriteLine("To: someone@example.com");
                w.WriteLine("Subject: " + m.subject);
                w.WriteLine("Date: Mon, 1 Jan 2024 10:00:0" + i++ + " +0000");
                // i has already been incremented here, so IDs start at 1.
                w.WriteLine("Message-ID: <" + i + "." + m.subject.GetHashCode() + "@example.com>");
                if (m.extraHeader != null) w.WriteLine(m.extraHeader);
                w.WriteLine("Content-Type: text/plain; charset=utf-8");
                w.WriteLine();
                w.WriteLine("Body of " + m.subject);
                w.WriteLine();
            }
            return path;
        }

        [Fact]
        public void SevenAndEightReadEveryMessageWithSubjectAndSender()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mbx-read-" + Path.GetRandomFileName());
            string mbox = WriteMbox(dir, "Inbox.mbox", ("alice@example.com", "First note", null), ("bob@example.com", "Second note", null));
            // The reader takes its load options from shared static state, which no app run has set
            // in this test.
            ConstantsDll.mboxLoadOptions = new Aspose.Email.Storage.Mbox.MboxLoadOptions();
            var exporter = new MailExporter();
            Assert.True(exporter.OpenMboxReader(mbox));
            var read = new List<(string, string)>();
            // Each successful read leaves the message in ConstantsDll.mailMessageObj; false ends
            // the file.
            while (exporter.ReadNextMessage())
                read.Add((ConstantsDll.mailMessageObj.Subject, ConstantsDll.mailMessageObj.From.Address));
            // The reader and stream are static and stay open until closed here.
            ConstantsDll.MBoxSRObj.Dispose();
            ConstantsDll.fileStreamObj.Close();
            Assert.Equal(new[] { ("First note", "alice@example.com"), ("Second note", "bob@example.com") }, read);
        }
    }
}
