// Stand-in for Syncfusion's licence registration. This replacement needs no licence:
// RegisterLicense checks nothing and does nothing.
namespace Syncfusion.Licensing
{
	public static class SyncfusionLicenseProvider
	{
		public static void RegisterLicense(string licenseKey) { }
	}
}
