namespace MacMBoxExport
{
    // One mailbox of the GetUserAdminMailboxes answer (ExchangeSrv.TryGetAdminMailboxes).
    public class ExchangeAdminMailbox
    {
        public string DisplayName { get; set; }
        public string PrimarySmtpAddress { get; set; }
        public string Guid { get; set; }
        public string ReferenceId { get; set; }
        public bool IsExternalMailbox { get; set; }
        public bool IsMembershipGroup { get; set; }

        // The mailbox as the picker lists it: "Alice <alice@domain.com>", or the bare address
        // when it has no display name.
        public string DisplayText
        {
            get { return string.IsNullOrWhiteSpace(DisplayName) ? PrimarySmtpAddress : DisplayName + " <" + PrimarySmtpAddress + ">"; }
        }
    }
}
