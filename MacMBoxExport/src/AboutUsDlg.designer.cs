using Foundation;

namespace MacMBoxExport
{
	partial class AboutUsDlg
	{
		[Outlet]
		AppKit.NSTextField ProdNameLabelText { get; set; }

		[Outlet]
		AppKit.NSButton Sales { get; set; }

		[Outlet]
		AppKit.NSButton Support { get; set; }

		[Outlet]
		AppKit.NSTextField Text1 { get; set; }

		[Outlet]
		AppKit.NSTextField Text2 { get; set; }

		[Outlet]
		AppKit.NSTextField Text3 { get; set; }

		[Outlet]
		AppKit.NSButton Website { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (ProdNameLabelText != null) {
				ProdNameLabelText.Dispose ();
				ProdNameLabelText = null;
			}

			if (Text1 != null) {
				Text1.Dispose ();
				Text1 = null;
			}

			if (Text2 != null) {
				Text2.Dispose ();
				Text2 = null;
			}

			if (Text3 != null) {
				Text3.Dispose ();
				Text3 = null;
			}

			if (Website != null) {
				Website.Dispose ();
				Website = null;
			}

			if (Support != null) {
				Support.Dispose ();
				Support = null;
			}

			if (Sales != null) {
				Sales.Dispose ();
				Sales = null;
			}
		}
	}
}
