// Stands in for the storyboard loading of Xamarin.Mac/AppKit (part of the AppKit host stand-in): reads the
// Interface Builder XML of Main.storyboard, creates the registered classes and the controls, assigns the
// outlets and wires actions and segues.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	sealed class Storyboard
	{
		internal sealed class Connection
		{
			public string Selector;      // action
			public NSObject Target;      // null: the shown controllers, the app delegate (first responder)
			public XElement Segue;       // segue
			public NSViewController Owner;   // the scene's controller (null: application scene)
		}

		static readonly Dictionary<string, Type> Tags = new Dictionary<string, Type> {
			["view"] = typeof (NSView), ["customView"] = typeof (NSView), ["clipView"] = typeof (NSView),
			["button"] = typeof (NSButton), ["textField"] = typeof (NSTextField), ["secureTextField"] = typeof (NSSecureTextField),
			["popUpButton"] = typeof (NSPopUpButton), ["comboBox"] = typeof (NSComboBox), ["tabView"] = typeof (NSTabView),
			["tableView"] = typeof (NSTableView), ["outlineView"] = typeof (NSOutlineView), ["scrollView"] = typeof (NSScrollView),
			["progressIndicator"] = typeof (NSProgressIndicator), ["imageView"] = typeof (NSImageView), ["box"] = typeof (NSBox),
			["textView"] = typeof (NSTextView),
		};
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		readonly XElement root;
		readonly List<Type> types;
		readonly Dictionary<string, XElement> elements = new Dictionary<string, XElement> ();
		readonly Dictionary<string, NSObject> objects = new Dictionary<string, NSObject> ();
		readonly Dictionary<NSObject, NSControl> cellOwner = new Dictionary<NSObject, NSControl> ();
		internal readonly Dictionary<NSObject, Connection> Connections = new Dictionary<NSObject, Connection> ();
		internal readonly List<NSMenuItem> MenuItems = new List<NSMenuItem> ();

		internal Storyboard (string path, Assembly caller)
		{
			root = XDocument.Load (path).Root;
			foreach (var e in root.Descendants ().Where (e => e.Attribute ("id") != null))
				elements.TryAdd ((string)e.Attribute ("id"), e);
			var host = typeof (NSObject).Assembly;
			types = new[] { caller, Assembly.GetEntryAssembly () }.Concat (AppDomain.CurrentDomain.GetAssemblies ())
				.Where (a => a != null && a != host && a.GetReferencedAssemblies ().Any (n => n.Name == host.GetName ().Name)).Distinct ()
				.SelectMany (a => { try { return a.GetTypes (); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where (t => t != null).ToArray (); } })
				.Where (t => typeof (NSObject).IsAssignableFrom (t)).ToList ();
		}

		/// <summary>The class registered under the name, else the class of that name; null if none.</summary>
		internal Type FindType (string name) => string.IsNullOrEmpty (name) ? null :
			types.FirstOrDefault (t => t.GetCustomAttribute<RegisterAttribute> (false)?.Name == name) ?? types.FirstOrDefault (t => t.Name == name);

		internal NSApplicationDelegate CreateAppDelegate ()
		{
			var type = FindType ("AppDelegate");
			var appDelegate = type == null ? null : (NSApplicationDelegate)Activator.CreateInstance (type, true);
			foreach (var o in root.Descendants ("customObject").Where (o => (string)o.Attribute ("customClass") == "AppDelegate" && appDelegate != null))
				objects[(string)o.Attribute ("id")] = appDelegate;
			foreach (var app in root.Descendants ("application")) {
				foreach (var m in app.Descendants ("menuItem")) {
					var item = MenuItem (m);
					if (!item.Hidden)
						MenuItems.Add (item);
				}
				Wire (app, null);
			}
			return appDelegate;
		}

		/// <summary>The initial controller's element and the title of its window, if the storyboard has one.</summary>
		internal XElement Initial (out string windowTitle)
		{
			elements.TryGetValue ((string)root.Attribute ("initialViewController") ?? "", out var e);
			e ??= root.Descendants ("viewController").First ();
			windowTitle = (string)e.Element ("window")?.Attribute ("title");
			return Content (e);
		}

		/// <summary>A window controller stands for the controller its relationship segue names.</summary>
		XElement Content (XElement e)
		{
			var rel = e.Element ("connections")?.Elements ("segue").FirstOrDefault (s => (string)s.Attribute ("kind") == "relationship");
			return e.Name.LocalName == "windowController" && rel != null ? elements[(string)rel.Attribute ("destination")] : e;
		}

		internal XElement Destination (XElement segue) => Content (elements[(string)segue.Attribute ("destination")]);

		/// <summary>Creates the scene's controller by its customClass through its (IntPtr) constructor, its view
		/// and controls, assigns its outlets and wires the scene's actions and segues.</summary>
		internal NSViewController Instantiate (XElement scene)
		{
			var type = FindType ((string)scene.Attribute ("customClass")) ?? typeof (NSViewController);
			var ctor = type.GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof (IntPtr) }, null);
			// The IntPtr constructor gets zero here; AppKit passes the handle of the native object
			// it has already made.
			var vc = (NSViewController)(ctor != null ? ctor.Invoke (new object[] { IntPtr.Zero }) : Activator.CreateInstance (type, true));
			objects[(string)scene.Attribute ("id")] = vc;
			if (scene.Attribute ("title") != null)
				vc.Title = (string)scene.Attribute ("title");
			var outlets = (scene.Element ("connections")?.Elements ("outlet") ?? Enumerable.Empty<XElement> ())
				.Select (o => (name: (string)o.Attribute ("property"), dest: (string)o.Attribute ("destination"), prop: Property (type, (string)o.Attribute ("property"))))
				.ToList ();
			var outletTypes = new Dictionary<string, Type> ();
			foreach (var o in outlets.Where (o => o.prop != null))
				outletTypes[o.dest] = o.prop.PropertyType;
			var view = scene.Elements ().FirstOrDefault (e => (string)e.Attribute ("key") == "view");
			if (view != null)
				vc.View = Make (view, outletTypes) as NSView;
			foreach (var o in outlets) {
				// A missing outlet only writes a line to standard error here. AppKit fails while
				// loading the storyboard, because the controller is not key-value compliant for
				// that key.
				if (o.prop == null)
					Console.Error.WriteLine ($"storyboard: {type.Name} has no outlet {o.name}");
				else if (objects.TryGetValue (o.dest, out var value) && o.prop.PropertyType.IsInstanceOfType (value))
					o.prop.SetValue (vc, value);
				else
					Console.Error.WriteLine ($"storyboard: outlet {type.Name}.{o.name} has no {o.prop.PropertyType.Name} (id {o.dest})");
			}
			Wire (scene, vc);
			return vc;
		}

		internal static PropertyInfo Property (Type type, string name)
		{
			for (var t = type; t != null; t = t.BaseType)
				if (t.GetProperty (name, All) is PropertyInfo p)
					return p;
			return null;
		}

		void Wire (XElement scene, NSViewController owner)
		{
			foreach (var conn in scene.Descendants ("connections").Where (c => c.Parent != scene)) {
				if (!objects.TryGetValue ((string)conn.Parent.Attribute ("id") ?? "", out var source))
					continue;
				if (cellOwner.TryGetValue (source, out var control))
					source = control;
				foreach (var a in conn.Elements ("action")) {
					objects.TryGetValue ((string)a.Attribute ("target") ?? "", out var target);
					Connections[source] = new Connection { Selector = (string)a.Attribute ("selector"), Target = target, Owner = owner };
				}
				foreach (var s in conn.Elements ("segue").Where (s => (string)s.Attribute ("kind") != "relationship"))
					Connections[source] = new Connection { Segue = s, Owner = owner };
			}
		}

		NSMenuItem MenuItem (XElement m)
		{
			var item = new NSMenuItem ((string)m.Attribute ("title") ?? "") {
				State = State ((string)m.Attribute ("state")),
				Enabled = (string)m.Attribute ("enabled") != "NO",
				Hidden = (string)m.Attribute ("hidden") == "YES" || (string)m.Attribute ("isSeparatorItem") == "YES",
			};
			if (m.Attribute ("id") != null)
				objects[(string)m.Attribute ("id")] = item;
			return item;
		}

		static NSCellStateValue State (string s) => s == "on" ? NSCellStateValue.On : s == "mixed" ? NSCellStateValue.Mixed : NSCellStateValue.Off;

		static double Number (XElement e, string name, double fallback = 0) =>
			double.TryParse ((string)e?.Attribute (name), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : fallback;

		/// <summary>Creates the view of one element (the outlet's type when an outlet names it) with its values
		/// and its subviews; null for elements that are no view.</summary>
		NSObject Make (XElement e, Dictionary<string, Type> outletTypes)
		{
			string id = (string)e.Attribute ("id");
			if (!Tags.TryGetValue (e.Name.LocalName, out var type)) {
				// Elements of other tags that have no subviews make no view here, so outlets to
				// them stay unset. AppKit creates every view in the storyboard.
				if (e.Element ("subviews") == null)
					return null;
				type = typeof (NSView);
			}
			type = FindType ((string)e.Attribute ("customClass")) ?? type;
			// The outlet's property type can replace the element's class here, while AppKit always
			// creates the tag's class or the one named by customClass.
			if (id != null && outletTypes.TryGetValue (id, out var outletType) && typeof (NSView).IsAssignableFrom (outletType) && !outletType.IsAssignableFrom (type))
				type = outletType;
			var v = (NSView)Activator.CreateInstance (type, true);
			if (id != null)
				objects[id] = v;
			var cell = e.Elements ().FirstOrDefault (c => (string)c.Attribute ("key") == "cell");
			string A (string n) => (string)e.Attribute (n) ?? (string)cell?.Attribute (n);
			v.Hidden = A ("hidden") == "YES";
			v.ToolTip = A ("toolTip");
			v.Identifier = (string)e.Attribute ("identifier");
			var r = e.Elements ("rect").FirstOrDefault (x => (string)x.Attribute ("key") == "frame");
			if (r != null)
				v.Frame = new CGRect ((nfloat)Number (r, "x"), (nfloat)Number (r, "y"), (nfloat)Number (r, "width"), (nfloat)Number (r, "height"));
			if (v is NSControl c) {
				c.Enabled = A ("enabled") != "NO";
				c.Tag = (nint)Number (e, "tag", Number (cell, "tag"));
				if (cell?.Attribute ("id") != null && c.CellObject != null) {
					objects[(string)cell.Attribute ("id")] = c.CellObject;
					cellOwner[c.CellObject] = c;
				}
			}
			switch (v) {
			case NSPopUpButton p:
				foreach (var m in (cell ?? e).Descendants ("menuItem")) {
					var item = MenuItem (m);
					p.AddItem (item);
					if (item.State == NSCellStateValue.On)
						p.SelectItem (p.items.Count - 1);
				}
				if (objects.TryGetValue (A ("selectedItem") ?? "", out var selected) && selected is NSMenuItem sel)
					p.SelectItem (p.items.IndexOf (sel));
				break;
			case NSButton b:
				b.Title = A ("title") ?? "";
				b.State = State (A ("state"));
				b.SetButtonType (A ("type") == "check" ? NSButtonType.Switch : A ("type") == "radio" ? NSButtonType.Radio : NSButtonType.MomentaryPushIn);
				b.AllowsMixedState = A ("allowsMixedState") == "YES";
				break;
			case NSTextField field:
				if (field is NSComboBox cb)
					foreach (var s in (cell ?? e).Descendants ("string"))
						cb.Add (new NSString (s.Value));
				field.StringValue = A ("title") ?? "";
				field.PlaceholderString = A ("placeholderString");
				break;
			case NSTabView tv:
				foreach (var t in e.Element ("tabViewItems")?.Elements ("tabViewItem") ?? Enumerable.Empty<XElement> ()) {
					var item = new NSTabViewItem { Label = (string)t.Attribute ("label") ?? "", Identifier = (string)t.Attribute ("identifier") };
					if (t.Attribute ("id") != null)
						objects[(string)t.Attribute ("id")] = item;
					tv.Add (item);
					var itemView = t.Elements ().FirstOrDefault (x => (string)x.Attribute ("key") == "view");
					if (itemView != null)
						item.View = Make (itemView, outletTypes) as NSView;
				}
				if (objects.TryGetValue ((string)e.Attribute ("initialItem") ?? "", out var first) && first is NSTabViewItem firstItem)
					tv.Select (firstItem);
				break;
			case NSTableView table:
				foreach (var col in e.Element ("tableColumns")?.Elements ("tableColumn") ?? Enumerable.Empty<XElement> ()) {
					var header = col.Elements ().FirstOrDefault (h => (string)h.Attribute ("key") == "headerCell");
					var column = new NSTableColumn {
						Identifier = (string)col.Attribute ("identifier"),
						Title = (string)col.Attribute ("title") ?? (string)header?.Attribute ("title") ?? "",
					};
					if (col.Attribute ("id") != null)
						objects[(string)col.Attribute ("id")] = column;
					table.columns.Add (column);
				}
				break;
			case NSProgressIndicator pi:
				pi.MinValue = Number (e, "minValue");
				pi.MaxValue = Number (e, "maxValue", 100);
				pi.DoubleValue = Number (e, "doubleValue");
				break;
			case NSBox box:
				box.Title = (string)e.Attribute ("title") ?? "";
				break;
			case NSImageView image:
				if (A ("image") != null)
					image.Image = NSImage.ImageNamed (A ("image"));
				break;
			}
			foreach (var child in e.Elements ()) {
				string key = (string)child.Attribute ("key");
				if (child.Name.LocalName == "subviews") {
					foreach (var s in child.Elements ())
						if (Make (s, outletTypes) is NSView sub)
							v.AddSubview (sub);
				} else if ((key == "contentView" || key == "documentView") && Make (child, outletTypes) is NSView inner) {
					if (v is NSBox box)
						box.ContentView = inner;
					else if (v is NSScrollView scroll && key == "documentView")
						scroll.DocumentView = inner;
					else
						v.AddSubview (inner);
				}
			}
			return v;
		}
	}
}
