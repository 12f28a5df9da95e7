// Stand-in for Aspose.Words' License class. This replacement needs no licence: SetLicense reads
// nothing and checks nothing.
using System.IO;

namespace Aspose.Words
{
	public class License
	{
		public void SetLicense(Stream stream) { }
	}
}
