using Foundation;

namespace MacMBoxExport
{
	// [Register ("ViewController")] stands on the class in ViewController.6.cs; most outlets are
	// declared inline in ViewController.5.cs and ViewController.6.cs.
	partial class ViewController
	{
		[Outlet]
		AppKit.NSImageView Tab3Box4ImageLogin { get; set; }

		[Outlet]
		AppKit.NSTextField Tab31Pro4Display { get; set; }
	}
}
