using System;
using System.Linq;

namespace MacMBoxExport
{
    // Maps MBOX folder names (Inbox, Sent, Drafts, Trash, Junk, Archive ...) to the mailbox's own
    // folders: Graph well-known names, display names, Gmail labels, Exchange folders.
    public static class MboxFolderMapping
    {
        private static readonly char[] Separators = { '/', '\\' };

        // Folder, Graph well-known name, display name, Gmail label id ("" = no label: All Mail; null =
        // no Gmail counterpart), then the MBOX names that mean it.
        private static readonly (DefaultMailFolder Folder, string WellKnown, string Display, string GmailLabel, string[] Names)[] Folders =
        {
            (DefaultMailFolder.Inbox, "inbox", "Inbox", "INBOX", new[] { "Inbox" }),
            (DefaultMailFolder.SentItems, "sentitems", "Sent Items", "SENT", new[] { "Sent", "Sent Items", "Sent Mail", "Sent Messages" }),
            (DefaultMailFolder.Drafts, "drafts", "Drafts", "DRAFT", new[] { "Drafts", "Draft" }),
            (DefaultMailFolder.DeletedItems, "deleteditems", "Deleted Items", "TRASH", new[] { "Deleted Items", "Deleted", "Deleted Messages", "Trash", "Bin" }),
            (DefaultMailFolder.JunkEmail, "junkemail", "Junk Email", "SPAM", new[] { "Junk Email", "Junk", "Junk E-mail", "Spam", "Bulk Mail" }),
            (DefaultMailFolder.Archive, "archive", "Archive", "", new[] { "Archive", "Archives", "All Mail" }),
            (DefaultMailFolder.Outbox, "outbox", "Outbox", null, new[] { "Outbox", "Unsent Messages" }),
        };

        // The folder the path's first segment names, remainder = the segments after it joined by
        // "/"; None with remainder = the whole path when the first segment names none.
        public static DefaultMailFolder MapToDefault(string path, out string remainder)
        {
            string[] segments = (path ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries).Select(StripMboxExtension).Where(s => s.Length > 0).ToArray();
            var entry = segments.Length == 0 ? default : Folders.FirstOrDefault(f => f.Names.Contains(segments[0], StringComparer.OrdinalIgnoreCase));
            if (entry.Folder == DefaultMailFolder.None)
            {
                remainder = string.Join("/", segments);
                return DefaultMailFolder.None;
            }
            remainder = string.Join("/", segments.Skip(1));
            return entry.Folder;
        }

        public static string WellKnownName(DefaultMailFolder folder)
        {
            return Folders.FirstOrDefault(f => f.Folder == folder).WellKnown;
        }

        public static string DisplayName(DefaultMailFolder folder)
        {
            return Folders.FirstOrDefault(f => f.Folder == folder).Display;
        }

        public static string JoinFolderPath(string parent, string child)
        {
            if (string.IsNullOrEmpty(parent)) return child ?? string.Empty;
            if (string.IsNullOrEmpty(child)) return parent;
            return parent.TrimEnd('/') + "/" + child.TrimStart('/');
        }

        // A Graph well-known folder name in the lower case Graph expects; any other folder id as it is.
        public static string WellKnownToLower(string folderId)
        {
            return Folders.Any(f => string.Equals(f.WellKnown, folderId, StringComparison.OrdinalIgnoreCase)) ? folderId.ToLowerInvariant() : folderId;
        }

        // "Inbox.mbox" -> "Inbox" (trimmed; "" for null).
        public static string StripMboxExtension(string name)
        {
            string text = (name ?? string.Empty).Trim();
            return text.EndsWith(".mbox", StringComparison.OrdinalIgnoreCase) ? text.Substring(0, text.Length - 5).Trim() : text;
        }

        // The folder name of an MBOX file or label path: its last segment without ".mbox"; for a
        // file named "mbox" inside a "Name.mbox" folder (Apple Mail), the folder's name.
        public static string MboxFolderName(string path)
        {
            string[] segments = (path ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0) return string.Empty;
            string last = segments[segments.Length - 1];
            if (segments.Length > 1 && string.Equals(last, "mbox", StringComparison.OrdinalIgnoreCase))
                last = segments[segments.Length - 2];
            return StripMboxExtension(last);
        }

        // The Gmail destination of a folder path: "#label:<system label id>" for a default folder
        // itself ("#label:" = no label, All Mail, for Archive), the sub-path below a default folder,
        // or the path unchanged.
        public static string GmailDefaultLabel(string folderPath)
        {
            string remainder;
            DefaultMailFolder folder = MapToDefault(folderPath, out remainder);
            string label = Folders.FirstOrDefault(f => f.Folder == folder).GmailLabel;
            if (folder == DefaultMailFolder.None || label == null)
                return folderPath;
            return remainder.Length == 0 ? "#label:" + label : remainder;
        }

        // The Exchange folder URI of a folder path, below the mailbox's own folder when the path
        // starts with one (or below a folder of that name where Exchange has no well-known one).
        public static string EnsureExchangeDefaultFolder(string path)
        {
            string remainder;
            DefaultMailFolder folder = MapToDefault(path, out remainder);
            if (folder == DefaultMailFolder.None)
                return ExchangeSrv.EnsureFolderPath(path);
            return ExchangeSrv.EnsureWellKnownFolderPath(WellKnownName(folder), remainder)
                ?? ExchangeSrv.EnsureFolderPath(JoinFolderPath(DisplayName(folder), remainder));
        }
    }
}
