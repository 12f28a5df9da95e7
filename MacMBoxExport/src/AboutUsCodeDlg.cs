using System;
using AppKit;
using CoreGraphics;

namespace MacMBoxExport
{
	public class AboutUsCodeDlg : NSViewController
	{
		/// <summary>
		/// Width and Height are the content size in points; LoadView, ViewWillAppear and
		/// PreferredContentSize all use them, so every absolute frame below assumes these values.
		/// </summary>
		const float Width = 431f;
		const float Height = 317f;

		/* set by the presenting view controller */
		public NSViewController Presentor
		{
			get;
			set;
		}

		public AboutUsCodeDlg()
		{
			Title = "About Us";
		}

		public override void LoadView ()
		{
			/* content area of the sheet (client area, in view coords) */
			NSView root = new NSView (new CGRect (0, 0, Width, Height));

			/* header artwork */
			NSImage headerImage = NSImage.ImageNamed ("AboutUsHeader");
			if (headerImage != null)
			{
				// The view is not flipped, so y counts up from the bottom: Height - 39 = 278 puts
				// the 39-point header strip against the top edge.
				root.AddSubview (new NSImageView (new CGRect (0f, Height - 39f, Width, 39f)) {
					Image = headerImage,
					ImageScaling = NSImageScale.AxesIndependently
				});
			}

			/* footer artwork */
			NSImage footerImage = NSImage.ImageNamed ("AboutUsFooter");
			if (footerImage != null)
			{
				// A y of -4 lets the footer strip hang slightly below the bottom edge; its top at
				// 11 points keeps it under the 15-point threshold used for pinning below.
				root.AddSubview (new NSImageView (new CGRect (0f, -4f, Width, 15f)) {
					Image = footerImage,
					ImageScaling = NSImageScale.AxesIndependently
				});
			}

			// The bold system font is used when the named font cannot be loaded.
			NSTextField prodNameLabel = Label (ConstantsDll.PRODUCTNAMEFORIMAGE1, new CGRect (53f, 292f, 321f, 21f),
				NSFont.FromFontName("ArialRoundedMTBold", 15f) ?? NSFont.BoldSystemFontOfSize(15f));
			prodNameLabel.Alignment = NSTextAlignment.Center;
			// This colour is set after Label has applied the theme label colour, so the override
			// wins.
			if (ConstantsDll.iBKModeG == 2) {
				prodNameLabel.TextColor = NSColor.White;
			}
			root.AddSubview (prodNameLabel);

			/* group box */
			NSBox box = new NSBox (new CGRect (17f, 38f, Width - 34f, 232f)) {
				BoxType = NSBoxType.NSBoxPrimary,
				TitlePosition = NSTitlePosition.NoTitle,
				ContentViewMargins = new CGSize (0f, 0f)
			};
			NSView content = (NSView)box.ContentView; /* positions inside the box are relative to its content area */

			// The types "2", "3" and "4" pick their edition names; any other value, including
			// null, keeps the demo name.
			string prodName = ConstantsDll.PRODUCTNAMEDEMO;
			if (ConstantsDll.strProdTypeG == "2") {
				prodName = ConstantsDll.STANDARD_PRODUCTNAME;
			}
			else if (ConstantsDll.strProdTypeG == "3") {
				prodName = ConstantsDll.PRO_PRODUCTNAME;
			}
			else if (ConstantsDll.strProdTypeG == "4") {
				prodName = ConstantsDll.MGR_PRODUCTNAME;
			}

			NSTextField text3 = Label (prodName, new CGRect (9f, 186f, 380f, 25f), NSFont.SystemFontOfSize (13f));
			// A long edition name is cut off at the end rather than wrapped onto another line.
			text3.LineBreakMode = NSLineBreakMode.TruncatingTail;
			content.AddSubview (text3);

			NSTextField linksLabel = Label ("Website :\nSupport :\nSales :", new CGRect (9f, 81f, 71f, 60f), NSFont.SystemFontOfSize (13f));
			linksLabel.LineBreakMode = NSLineBreakMode.ByWordWrapping;
			content.AddSubview (linksLabel);

			content.AddSubview (Link (ConstantsDll.ABOUTUS_WEBSITE, new CGRect (74f, 130f, 260f, 21f), ConstantsDll.WEBSITEURL));
			content.AddSubview (Link (ConstantsDll.ABOUTUS_SUPPORT, new CGRect (74f, 113f, 260f, 21f), ConstantsDll.SUPPORTURL));
			content.AddSubview (Link (ConstantsDll.ABOUTUS_SALES, new CGRect (74f, 96f, 260f, 21f), ConstantsDll.BUYURL));

			content.AddSubview (Label (ConstantsDll.ABOUTUS_COPYRIGHT, new CGRect (9f, 10f, 300f, 32f), NSFont.SystemFontOfSize (13f)));

			root.AddSubview (box);

			/* Ok button (bottom right) */
			NSButton okButton = new NSButton (new CGRect (363f, 11f, 49f, 28f)) {
				Title = "Ok",
				BezelStyle = NSBezelStyle.Rounded,
				KeyEquivalent = "\r"
			};
			// KeyEquivalent "\r" routes Return through this same handler, so a key press and a
			// click both end in Close.
			okButton.Activated += (s, e) => Close();
			root.AddSubview (okButton);
			root.AutoresizesSubviews = true;

			// Subviews whose bottom edge is at or below 15 points, which here means only the
			// footer, keep their distance from the bottom edge; every other subview keeps its
			// distance from the top. For example, the Ok button spans 11 to 39, so it is
			// top-anchored.
			foreach (NSView sub in root.Subviews) {
				bool pinBottom = sub.Frame.Y + sub.Frame.Height <= 15f; /* footer artwork stays on the bottom edge */
				sub.AutoresizingMask = NSViewResizingMask.MaxXMargin | (pinBottom ? NSViewResizingMask.MaxYMargin : NSViewResizingMask.MinYMargin);
			}

			View = root;
			// A presenting controller reads this value to size the sheet or window.
			PreferredContentSize = new CGSize (Width, Height);
		}

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();

			/* show as a fixed-size dialog */
			try {
				// The window may not exist yet, hence the null checks; setting equal minimum and
				// maximum sizes stops the user from resizing it.
				View.Window?.SetContentSize (new CGSize (Width, Height));
				if (View.Window != null) {
					View.Window.ContentMinSize = new CGSize (Width, Height);
					View.Window.ContentMaxSize = new CGSize (Width, Height);
				}
				// With the close button hidden, the dialog is ended through the Ok button.
				NSButton closeButton = View.Window?.StandardWindowButton (NSWindowButton.CloseButton);
				if (closeButton != null) {
					closeButton.Hidden = true;
				}
			} catch {	}
		}

		/// <summary>
		/// When Presentor is set, the presenting controller dismisses this one; without it, the
		/// dialog closes its own window, if it has one.
		/// </summary>
		void Close()
		{
			if (Presentor != null) {
				Presentor.DismissViewController (this);
			} else {
				View.Window?.Close();
			}
		}

		/// <summary>
		/// Makes a read-only, unselectable, borderless, transparent text field; a null text is
		/// shown as empty.
		/// </summary>
		static NSTextField Label (string text, CGRect frame, NSFont font)
		{
			NSTextField label = new NSTextField (frame);
			label.StringValue = text ?? string.Empty;
			label.Editable = false;
			label.Selectable = false;
			label.Bordered = false;
			label.DrawsBackground = false;
			label.Font = font;
			label.TextColor = NSColor.Label; /* dynamic color - adapts to the theme */
			return label;
		}

		/// <summary>
		/// Builds a borderless button drawn as an underlined link. The click handler captures url,
		/// and any exception while opening it is logged with the tag AUCD.001 instead of
		/// propagating.
		/// </summary>
		static NSButton Link (string title, CGRect frame, string url)
		{
			NSButton button = new NSButton (frame) { Bordered = false };
			button.Alignment = NSTextAlignment.Left;
			button.AttributedTitle = new Foundation.NSAttributedString (title ?? string.Empty, new AppKit.NSStringAttributes ()
			{
				ForegroundColor = NSColor.LinkColor, /* link colour - it adapts to the theme */
				UnderlineStyle = (int)NSUnderlineStyle.Single,
				Font = NSFont.SystemFontOfSize (13f)
			});
			button.Activated += (s, e) =>
			{
				try {
					NSWorkspace.SharedWorkspace.OpenUrl(new Foundation.NSUrl(url));
				} catch (Exception ex) {
					Log.WriteErrorLog(" " + ex.ToString() + " in AUCD.001");
				}
			};
			return button;
		}
	}
}
