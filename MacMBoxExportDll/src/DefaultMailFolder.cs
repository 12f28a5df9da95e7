namespace MacMBoxExport
{
    // The mailbox's own folders an MBOX folder can be mapped to (MboxFolderMapping); None = no such folder.
    public enum DefaultMailFolder
    {
        None,
        Inbox,
        SentItems,
        Drafts,
        DeletedItems,
        JunkEmail,
        Archive,
        Outbox
    }
}
