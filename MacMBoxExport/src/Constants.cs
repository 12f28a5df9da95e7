/*
 * Holds a static MailExporter shared across the app, which licence fetching reads.
 */
namespace MacMBoxExport
{
	public class Constants
	{
		public static MailExporter class1Obj;

		public Constants()
		{
		}
	}
}
