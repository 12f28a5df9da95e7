// Stand-in for Aspose.Email's SaveOptions, MailMessageSaveType and MailPriority: the output
// format chosen for MailMessage.Save, and the priority read from a message's headers.
namespace Aspose.Email
{
	public enum MailMessageSaveType { EmlFormat, EmlxFormat, MsgFormat, MHtmlFormat, HtmlFormat }

	public enum MailPriority { Normal, Low, High }

	public class SaveOptions
	{
		internal readonly MailMessageSaveType Format;

		private SaveOptions(MailMessageSaveType format) { Format = format; }

		public static SaveOptions DefaultEml => new SaveOptions(MailMessageSaveType.EmlFormat);
		public static SaveOptions DefaultMsg => new SaveOptions(MailMessageSaveType.MsgFormat);
		public static SaveOptions DefaultMhtml => new SaveOptions(MailMessageSaveType.MHtmlFormat);
		public static SaveOptions DefaultHtml => new SaveOptions(MailMessageSaveType.HtmlFormat);

		public static SaveOptions CreateSaveOptions(MailMessageSaveType saveType) => new SaveOptions(saveType);
	}
}
