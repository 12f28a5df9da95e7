// Stands in for Xamarin.Mac's AppKit namespace (the AppKit host stand-in): views, controls, windows and
// controllers as plain objects holding their values; nothing is drawn. The host itself (NSApplication,
// the storyboard loader and the command loop) is in NSApplication.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public enum NSImageName { ApplicationIcon, Caution, Computer, Info, StatusAvailable, StopProgressFreestandingTemplate, StopProgressTemplate }
	public enum NSAlertStyle { Warning, Informational, Critical }
	public enum NSAlertButtonReturn { First = 1000, Second = 1001, Third = 1002 }
	public enum NSCellStateValue { Mixed = -1, Off = 0, On = 1 }
	public enum NSButtonType { MomentaryPushIn, Switch, Radio }
	[Flags] public enum NSWindowStyle : ulong { Borderless = 0, Titled = 1, Closable = 2, Miniaturizable = 4, Resizable = 8 }
	public enum NSCellImagePosition { NoImage, ImageLeft }
	public enum NSBorderType { NoBorder, BezelBorder }
	public enum NSImageAlignment { TopLeft }
	public enum NSImageScale { AxesIndependently, ProportionallyUpOrDown }
	public enum NSBezelStyle { Rounded, RegularSquare, Circular }
	public enum NSLineBreakMode { ByWordWrapping, TruncatingTail, TruncatingMiddle }
	public enum NSTextAlignment { Left, Center }
	public enum NSTitlePosition { NoTitle }
	public enum NSBoxType { NSBoxPrimary }
	public enum NSUnderlineStyle { None = 0, Single = 1 }
	public enum NSWindowButton { CloseButton, Zoom }
	[Flags] public enum NSViewResizingMask : ulong { NotSizable = 0, MinXMargin = 1, WidthSizable = 2, MaxXMargin = 4, MinYMargin = 8, HeightSizable = 16, MaxYMargin = 32 }
	public enum NSApplicationTerminateReply { Cancel, Now }

	public class NSView : NSObject
	{
		readonly List<NSView> subviews = new List<NSView> ();
		bool wantsLayer;
		internal NSWindow window;
		public NSView () { }
		public NSView (CGRect frameRect) { Frame = frameRect; }
		public virtual void Layout () { }
		public virtual void SetFrameSize (CGSize newSize) { Frame = new CGRect (Frame.X, Frame.Y, newSize.Width, newSize.Height); }
		CGRect frame;
		/// <summary>A new size goes through SetFrameSize, as in Cocoa.</summary>
		public CGRect Frame {
			get => frame;
			set {
				var old = frame;
				frame = value;
				if (old.Width != value.Width || old.Height != value.Height)
					SetFrameSize (value.Size);
			}
		}
		public CGRect Bounds => new CGRect (0, 0, Frame.Width, Frame.Height);
		public bool Hidden { get; set; }
		public NSView[] Subviews => subviews.ToArray ();
		public NSView Superview { get; private set; }
		public NSWindow Window => window ?? Superview?.Window;
		public NSViewResizingMask AutoresizingMask { get; set; }
		public bool AutoresizesSubviews { get; set; }
		public CALayer Layer { get; set; }
		public bool WantsLayer { get => wantsLayer; set { wantsLayer = value; if (value && Layer == null) Layer = new CALayer (); } }
		public string ToolTip { get; set; }
		public string Identifier { get; set; }
		public bool NeedsDisplay { get; set; }
		public void AddSubview (NSView aView)
		{
			aView.Detach ();
			subviews.Add (aView);
			aView.Superview = this;
		}
		internal void Detach () { Superview?.subviews.Remove (this); Superview = null; }
		public void ScrollPoint (CGPoint aPoint) { }
	}

	public class NSCell : NSObject
	{
		public string Title { get; set; } = "";
		public NSLineBreakMode LineBreakMode { get; set; }
	}

	public class NSButtonCell : NSCell
	{
		public NSAttributedString AttributedTitle { get; set; }
		public NSColor BackgroundColor { get; set; }
	}

	public class NSPopUpButtonCell : NSButtonCell { }
	public class NSTextFieldCell : NSCell { }

	public class NSControl : NSView
	{
		public NSControl () { }
		public NSControl (CGRect frameRect) : base (frameRect) { }
		internal virtual NSCell CellObject => null;
		public bool Enabled { get; set; } = true;
		public virtual string StringValue { get; set; } = "";
		public double DoubleValue { get => double.TryParse (StringValue, out double d) ? d : 0; set => StringValue = value.ToString (); }
		public NSFont Font { get; set; }
		public NSTextAlignment Alignment { get; set; }
		public NSLineBreakMode LineBreakMode { get; set; }
		public nint Tag { get; set; }
		public event EventHandler Activated;
		internal bool HasActivated => Activated != null;
		internal void RaiseActivated () => Activated (this, EventArgs.Empty);
	}

	public class NSButton : NSControl
	{
		readonly NSButtonCell cell;
		public NSButton () : this (new CGRect ()) { }
		public NSButton (CGRect frameRect) : this (frameRect, new NSButtonCell ()) { }
		internal NSButton (CGRect frameRect, NSButtonCell cell) : base (frameRect) { this.cell = cell; }
		internal override NSCell CellObject => cell;
		public NSButtonCell Cell => cell;
		public NSCellStateValue State { get; set; }
		public string Title { get => cell.Title; set => cell.Title = value ?? ""; }
		public NSAttributedString AttributedTitle { get => cell.AttributedTitle; set => cell.AttributedTitle = value; }
		public NSImage Image { get; set; }
		public NSCellImagePosition ImagePosition { get; set; }
		public NSImageScale ImageScaling { get; set; }
		public NSBezelStyle BezelStyle { get; set; }
		public bool Bordered { get; set; } = true;
		public bool Transparent { get; set; }
		public string KeyEquivalent { get; set; } = "";
		public bool AllowsMixedState { get; set; }
		internal NSButtonType ButtonType { get; private set; }
		public void SetButtonType (NSButtonType aType) => ButtonType = aType;
	}

	public class NSMenuItem : NSObject
	{
		public NSMenuItem (string title) { Title = title; }
		public string Title { get; set; }
		public NSCellStateValue State { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Hidden { get; set; }
	}

	public class NSPopUpButton : NSButton
	{
		internal readonly List<NSMenuItem> items = new List<NSMenuItem> ();
		public NSPopUpButton () : base (new CGRect (), new NSPopUpButtonCell ()) { }
		public new NSPopUpButtonCell Cell => (NSPopUpButtonCell)base.Cell;
		public NSMenuItem SelectedItem { get; private set; }
		public string TitleOfSelectedItem => SelectedItem?.Title;
		public nint IndexOfSelectedItem => items.IndexOf (SelectedItem);
		public void SelectItem (nint index) => SelectedItem = index >= 0 && index < items.Count ? items[(int)index] : null;
		internal void AddItem (NSMenuItem item) { items.Add (item); SelectedItem ??= item; }
		public void RemoveItem (string title)
		{
			int i = items.FindIndex (m => m.Title == title);
			if (i < 0)
				return;
			if (SelectedItem == items[i])
				SelectedItem = null;
			items.RemoveAt (i);
			SelectedItem ??= items.FirstOrDefault ();
		}
	}

	public class NSTextField : NSControl
	{
		readonly NSTextFieldCell cell = new NSTextFieldCell ();
		public NSTextField () { }
		public NSTextField (CGRect frameRect) : base (frameRect) { }
		internal override NSCell CellObject => cell;
		public NSTextFieldCell Cell => cell;
		public NSColor TextColor { get; set; }
		public NSColor BackgroundColor { get; set; }
		public string PlaceholderString { get; set; }
		public bool Editable { get; set; } = true;
		public bool Selectable { get; set; } = true;
		public bool Bordered { get; set; } = true;
		public bool DrawsBackground { get; set; } = true;
	}

	public class NSSecureTextField : NSTextField { }

	public class NSComboBox : NSTextField
	{
		internal readonly List<string> items = new List<string> ();
		public NSComboBox () { }
		public NSComboBox (CGRect frameRect) : base (frameRect) { }
		public void Add (NSObject value) => items.Add (value?.ToString ());
		public bool Completes { get; set; }
		public bool UsesDataSource { get; set; }
	}

	public class NSTextView : NSView
	{
		public NSTextView () { }
		public NSTextView (CGRect frameRect) : base (frameRect) { }
		public string Value { get; set; } = "";
		public bool Editable { get; set; } = true;
		public bool Selectable { get; set; } = true;
		public NSFont Font { get; set; }
		public NSColor TextColor { get; set; }
		public bool HorizontallyResizable { get; set; }
	}

	public class NSTableColumn : NSObject
	{
		public string Title { get; set; } = "";
		public string Identifier { get; set; }
	}

	public class NSTableCellView : NSView
	{
		public NSTextField TextField { get; set; }
		public NSImageView ImageView { get; set; }
	}

	public class NSTableViewDataSource : NSObject
	{
		public virtual nint GetRowCount (NSTableView tableView) => 0;
	}

	public class NSTableViewDelegate : NSObject
	{
		public virtual bool ShouldSelectRow (NSTableView tableView, nint row) => true;
		public virtual NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
	}

	public class NSOutlineViewDataSource : NSObject
	{
		public virtual nint GetChildrenCount (NSOutlineView outlineView, NSObject item) => 0;
		public virtual bool ItemExpandable (NSOutlineView outlineView, NSObject item) => false;
		public virtual NSObject GetObjectValue (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;
		public virtual NSObject GetChild (NSOutlineView outlineView, nint childIndex, NSObject item) => null;
	}

	public class NSOutlineViewDelegate : NSObject
	{
		public virtual NSView GetView (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;
	}

	public class NSTableView : NSControl
	{
		internal readonly List<NSTableColumn> columns = new List<NSTableColumn> ();
		internal readonly SortedSet<nuint> selected = new SortedSet<nuint> ();
		public NSTableViewDataSource DataSource { get; set; }
		public NSTableViewDelegate Delegate { get; set; }
		public void ReloadData () { }
		/// <summary>No views are kept for reuse, so the delegate always makes a new one.</summary>
		public NSView MakeView (string identifier, NSObject owner) => null;
		public void ScrollRowToVisible (nint row) { }
		public NSIndexSet SelectedRows => new NSIndexSet (selected);
	}

	public class NSOutlineView : NSTableView
	{
		public new NSOutlineViewDataSource DataSource { get; set; }
		public new NSOutlineViewDelegate Delegate { get; set; }
		public void ExpandItem (NSObject item, bool expandChildren) { }
	}

	public class NSScrollView : NSView
	{
		public NSScrollView () { }
		public NSScrollView (CGRect frameRect) : base (frameRect) { }
		NSView documentView;
		public NSView DocumentView { get => documentView; set { documentView = value; if (value != null) AddSubview (value); } }
		public bool HasVerticalScroller { get; set; }
		public bool HasHorizontalScroller { get; set; }
		public NSBorderType BorderType { get; set; }
		public bool DrawsBackground { get; set; } = true;
	}

	public class NSImageView : NSControl
	{
		public NSImageView () { }
		public NSImageView (CGRect frameRect) : base (frameRect) { }
		public NSImage Image { get; set; }
		public NSImageScale ImageScaling { get; set; }
		public NSImageAlignment ImageAlignment { get; set; }
	}

	public class NSImage : NSObject
	{
		public NSImage (string fileName) { Name = fileName; }
		public string Name { get; }
		/// <summary>Looks the name up in the program's folder (as is, then with .png); null when absent.</summary>
		public static NSImage ImageNamed (string name)
		{
			string path = NSBundle.MainBundle.PathForResource (name, null) ?? NSBundle.MainBundle.PathForResource (name, "png");
			return path == null ? null : new NSImage (path);
		}
		public static NSImage ImageNamed (NSImageName name) => new NSImage (name.ToString ());
	}

	public class NSFont : NSObject
	{
		NSFont (string name, nfloat size) { Name = name; Size = size; }
		public string Name { get; }
		public nfloat Size { get; }
		public static NSFont SystemFontOfSize (nfloat fontSize) => new NSFont ("System", fontSize);
		public static NSFont BoldSystemFontOfSize (nfloat fontSize) => new NSFont ("System Bold", fontSize);
		public static NSFont UserFixedPitchFontOfSize (nfloat fontSize) => new NSFont ("Fixed Pitch", fontSize);
		public static NSFont FromFontName (string fontName, nfloat fontSize) => new NSFont (fontName, fontSize);
	}

	public class NSColor : NSObject
	{
		NSColor (string name) { Name = name; }
		public string Name { get; }
		public CGColor CGColor { get; } = new CGColor ();
		public static NSColor FromRgb (int red, int green, int blue) => new NSColor ($"rgb({red},{green},{blue})");
		public static NSColor Black => new NSColor ("Black");
		public static NSColor White => new NSColor ("White");
		public static NSColor Clear => new NSColor ("Clear");
		public static NSColor Red => new NSColor ("Red");
		public static NSColor LightGray => new NSColor ("LightGray");
		public static NSColor SystemRed => new NSColor ("SystemRed");
		public static NSColor Label => new NSColor ("Label");
		public static NSColor LinkColor => new NSColor ("LinkColor");
		public static NSColor DisabledControlText => new NSColor ("DisabledControlText");
		public override string ToString () => Name;
	}

	public class NSStringAttributes
	{
		public NSFont Font { get; set; }
		public NSColor ForegroundColor { get; set; }
		public int? UnderlineStyle { get; set; }
	}

	public static class NSStringAttributeKey
	{
		public static NSString Font { get; } = new NSString ("NSFont");
		public static NSString ForegroundColor { get; } = new NSString ("NSColor");
	}

	public class NSTabViewItem : NSObject
	{
		NSView view;
		internal NSTabView tabView;
		public string Label { get; set; } = "";
		public string Identifier { get; set; }
		public NSView View { get => view; set { view = value; if (value != null) tabView?.AddSubview (value); } }
	}

	public class NSTabView : NSView
	{
		internal readonly List<NSTabViewItem> items = new List<NSTabViewItem> ();
		public NSTabViewItem Selected { get; private set; }
		public NSTabViewItem Item (nint index) => items[(int)index];
		public void Select (NSTabViewItem tab) => Selected = tab;
		internal void Add (NSTabViewItem item)
		{
			item.tabView = this;
			items.Add (item);
			if (item.View != null)
				AddSubview (item.View);
			Selected ??= item;
		}
	}

	public class NSProgressIndicator : NSView
	{
		public double DoubleValue { get; set; }
		public double MinValue { get; set; }
		public double MaxValue { get; set; } = 100;
		internal bool Animating { get; private set; }
		public void StartAnimation (NSObject sender) => Animating = true;
		public void StopAnimation (NSObject sender) => Animating = false;
	}

	public class NSBox : NSView
	{
		NSView contentView = new NSView ();
		public NSBox () { AddSubview (contentView); }
		public NSBox (CGRect frameRect) : base (frameRect) { AddSubview (contentView); }
		public NSBoxType BoxType { get; set; }
		public NSTitlePosition TitlePosition { get; set; }
		public string Title { get; set; } = "";
		public NSView ContentView { get => contentView; set { contentView.Detach (); contentView = value; AddSubview (value); } }
		public CGSize ContentViewMargins { get; set; }
	}

	public class NSWindowDelegate : NSObject
	{
		public virtual void DidResize (NSNotification notification) { }
		public virtual bool WindowShouldClose (NSObject sender) => true;
		public virtual void WillClose (NSNotification notification) { }
	}

	public class NSWindow : NSObject
	{
		string title = "";
		readonly Dictionary<NSWindowButton, NSButton> buttons = new Dictionary<NSWindowButton, NSButton> ();
		internal NSWindow (NSViewController controller, string title)
		{
			ContentViewController = controller;
			this.title = title ?? "";
			controller.View.window = this;
		}
		public NSViewController ContentViewController { get; }
		public NSWindowDelegate Delegate { get; set; }
		/// <summary>Every change of the title is printed.</summary>
		public string Title { get => title; set { title = value ?? ""; NSApplication.Print ("TITLE " + title); } }
		public CGRect Frame { get; private set; }
		public NSScreen Screen => null;
		public NSWindowStyle StyleMask { get; set; } = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable;
		public CGSize ContentMinSize { get; set; }
		public CGSize ContentMaxSize { get; set; }
		public void SetFrame (CGRect frameRect, bool display, bool animate) => Frame = frameRect;
		public void SetContentSize (CGSize size) => Frame = new CGRect (Frame.X, Frame.Y, size.Width, size.Height);
		public NSButton StandardWindowButton (NSWindowButton b)
		{
			if (!buttons.TryGetValue (b, out var button)) {
				buttons[b] = button = new NSButton ();
				// A click of the close button asks the delegate, then closes the window (performClose:).
				if (b == NSWindowButton.CloseButton)
					button.Activated += (s, e) => { if (Delegate?.WindowShouldClose (this) ?? true) Close (); };
			}
			return button;
		}
		/// <summary>Closes the window at once (a dialog's window closes its dialog); the delegate hears WillClose.</summary>
		public void Close () => NSApplication.CloseWindow (this);
	}

	/// <summary>There is no screen here: MainScreen (and a window's Screen) is null.</summary>
	public class NSScreen : NSObject
	{
		public static NSScreen MainScreen => null;
		public CGRect VisibleFrame { get; }
	}

	public class NSOpenPanel : NSObject
	{
		public static NSOpenPanel OpenPanel => new NSOpenPanel ();
		public bool AllowsMultipleSelection { get; set; }
		public bool CanChooseDirectories { get; set; }
		public bool CanChooseFiles { get; set; } = true;
		public NSUrl[] Urls { get; private set; } = new NSUrl[0];
		public NSUrl Url => Urls.FirstOrDefault ();
		/// <summary>OK (1) with the paths queued by `choose`, else Cancel (0).</summary>
		public nint RunModal ()
		{
			string[] paths = NSApplication.TakeChosenPaths ();
			if (paths == null) {
				NSApplication.Print ("OPENPANEL -> Cancel");
				return 0;
			}
			Urls = paths.Select (p => new NSUrl (new Uri (System.IO.Path.GetFullPath (p)).AbsoluteUri)).ToArray ();
			NSApplication.Print ("OPENPANEL -> " + string.Join (" | ", Urls.Select (u => u.Path)));
			return 1;
		}
	}

	public class NSPasteboard : NSObject
	{
		readonly Dictionary<string, string> strings = new Dictionary<string, string> ();
		public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard ();
		public nint DeclareTypes (string[] newTypes, NSObject newOwner) { strings.Clear (); return 0; }
		public bool SetStringForType (string str, string type) { strings[type] = str; return true; }
	}

	public class NSWorkspace : NSObject
	{
		public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace ();
		/// <summary>Prints what it was asked to open.</summary>
		public bool OpenUrl (NSUrl url) { NSApplication.Print ("OPEN " + url); return true; }
	}

	public class NSAlert : NSObject
	{
		readonly List<string> buttons = new List<string> ();
		public NSAlertStyle AlertStyle { get; set; }
		public NSImage Icon { get; set; }
		public string MessageText { get; set; } = "";
		public string InformativeText { get; set; } = "";
		public NSView AccessoryView { get; set; }
		public NSButton AddButton (string title) { buttons.Add (title); return new NSButton { Title = title }; }
		public void Layout () { }
		internal string Describe (string kind)
		{
			var names = buttons.Count == 0 ? new List<string> { "OK" } : buttons;
			return $"{kind} {AlertStyle} | {MessageText} | {InformativeText} | [{string.Join (", ", names)}]".Replace ("\r", "").Replace ("\n", "\\n");
		}
		/// <summary>Prints the alert and returns the button queued by `answer` (1000 + n - 1), else the first (1000);
		/// an alert with an accessory view takes the user's commands until `answer` (NSApplication.RunModalForm).</summary>
		public nint RunModal ()
		{
			if (AccessoryView != null)
				return NSApplication.RunModalForm (this);
			nint result = 1000 + (NSApplication.TakeAnswer () ?? 1) - 1;
			NSApplication.Print (Describe ("ALERT") + " -> " + result);
			return result;
		}
		/// <summary>Prints the sheet; it calls back with the queued answer, or waits for the next `answer`.</summary>
		public void BeginSheet (NSWindow window, Action<nint> onEnded) => NSApplication.BeginSheet (this, onEnded);
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void DidFinishLaunching (NSNotification notification) { }
		public virtual void WillTerminate (NSNotification notification) { }
		public virtual NSApplicationTerminateReply ApplicationShouldTerminate (NSApplication sender) => NSApplicationTerminateReply.Now;
	}

	public class NSStoryboardSegue : NSObject
	{
		internal NSStoryboardSegue (string identifier, NSObject source, NSObject destination)
		{
			Identifier = identifier;
			SourceController = source;
			DestinationController = destination;
		}
		public string Identifier { get; }
		public NSObject SourceController { get; }
		public NSObject DestinationController { get; }
	}

	public class NSViewController : NSObject
	{
		NSView view;
		public NSViewController () { }
		public NSViewController (IntPtr handle) : base (handle) { }
		public virtual void LoadView () => View = new NSView ();
		public virtual void ViewDidLoad () { }
		public virtual void ViewWillAppear () { }
		public virtual void ViewDidAppear () { }
		public virtual void ViewWillDisappear () { }
		public virtual void PrepareForSegue (NSStoryboardSegue segue, NSObject sender) { }
		/// <summary>Performs the storyboard segue with this identifier, as a click on its control does.</summary>
		public void PerformSegue (string identifier, NSObject sender) => NSApplication.PerformSegue (identifier, sender);
		/// <summary>The first read without a view calls LoadView and then ViewDidLoad, as Cocoa does.</summary>
		public NSView View
		{
			get {
				if (view == null) {
					LoadView ();
					ViewDidLoad ();
				}
				return view;
			}
			set => view = value;
		}
		internal bool IsViewLoaded => view != null;
		public string Title { get; set; }
		public CGSize PreferredContentSize { get; set; }
		/// <summary>Closes the given presented controller (the one shown by a segue).</summary>
		public void DismissViewController (NSViewController viewController) => NSApplication.Dismiss (viewController);
	}
}
