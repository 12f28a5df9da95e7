// Stand-in for Aspose.Email's License class. This replacement needs no licence:
// SetLicense reads nothing and checks nothing.
using System.IO;

namespace Aspose.Email
{
	public class License
	{
		public void SetLicense(Stream stream) { }
	}
}
