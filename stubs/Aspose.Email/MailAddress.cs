// Stand-in for Aspose.Email's MailAddress and MailAddressCollection: a mailbox read from a
// MimeKit message (display name and address).
using System.Collections.Generic;
using System.Linq;
using MimeKit;

namespace Aspose.Email
{
	public class MailAddress
	{
		internal MailAddress(MailboxAddress box) { Address = box.Address; DisplayName = box.Name ?? string.Empty; }

		public string Address { get; }
		public string DisplayName { get; }

		public override string ToString() => DisplayName.Length == 0 ? Address : DisplayName + " <" + Address + ">";
	}

	public class MailAddressCollection : List<MailAddress>
	{
		internal MailAddressCollection(InternetAddressList list) : base(list.Mailboxes.Select(m => new MailAddress(m))) { }

		public override string ToString() => string.Join(", ", this);
	}
}
