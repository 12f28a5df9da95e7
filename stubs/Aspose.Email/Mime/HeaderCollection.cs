// Stand-in for Aspose.Email.Mime.HeaderCollection: the headers of a MimeKit message by name
// (keys case-insensitive, all values of a repeated header kept in order). Values are as they
// stand in the message, unfolded but not RFC 2047-decoded (the callers decode labels themselves).
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Email.Mime
{
	public class HeaderCollection : NameValueCollection
	{
		internal HeaderCollection(MimeKit.HeaderList headers)
		{
			foreach (MimeKit.Header header in headers)
				Add(header.Field, Regex.Replace(Encoding.UTF8.GetString(header.RawValue), @"\r?\n(?=[ \t])", "").Trim());
		}
	}
}
