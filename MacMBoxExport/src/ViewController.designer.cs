using Foundation;

namespace MacMBoxExport
{
	// [Register ("ViewController")] stands on the class in ViewController.FilterActionsAndNext.cs;
	// most outlets are declared inline in ViewController.NetworkAndOutlets.cs and
	// ViewController.FilterActionsAndNext.cs.
	partial class ViewController
	{
		[Outlet]
		AppKit.NSImageView Tab3Box4ImageLogin { get; set; }

		[Outlet]
		AppKit.NSTextField Tab31Pro4Display { get; set; }
	}
}
