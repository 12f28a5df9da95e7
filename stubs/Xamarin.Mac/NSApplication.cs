// Stands in for Xamarin.Mac's AppKit NSApplication (the AppKit host stand-in): loads Main.storyboard from the
// program's folder, runs the main loop on the main thread and, between posted actions, the user's commands
// read from standard input (click, type, pick, choose, answer, show, rows, wait, quit). Output is plain lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Foundation;

namespace AppKit
{
	public class NSApplication : NSObject
	{
		const int WaitLimitSeconds = 600;
		static readonly object gate = new object ();
		static readonly Queue<Action> posted = new Queue<Action> ();
		static readonly Queue<string> lines = new Queue<string> ();
		static readonly Queue<string[]> chosen = new Queue<string[]> ();
		static readonly Queue<int> answers = new Queue<int> ();
		static readonly List<NSViewController> shown = new List<NSViewController> ();
		static Thread mainThread;
		static bool active, inputEnded, ended;
		static Storyboard board;
		static NSViewController mainController;
		static Action<int> pendingSheet;
		static NSAlert form;

		public static NSApplication SharedApplication { get; } = new NSApplication ();
		public NSApplicationDelegate Delegate { get; set; }
		public NSWindow MainWindow { get; private set; }

		/// <summary>
		/// Init does nothing here; in Xamarin.Mac it has to run before any other AppKit call.
		/// </summary>
		public static void Init () { }

		/// <summary>Loads Main.storyboard, shows the initial controller and runs the main loop until `quit`
		/// (with the delegate's consent) or the end of input.</summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void Main (string[] args)
		{
			var caller = Assembly.GetCallingAssembly ();
			mainThread = Thread.CurrentThread;
			lock (gate) {
				posted.Clear (); lines.Clear (); chosen.Clear (); answers.Clear (); shown.Clear ();
				inputEnded = ended = false;
				active = true;
				pendingSheet = null;
			}
			try {
				Load (caller);
				Loop ();
			} finally {
				lock (gate)
					active = false;
			}
		}

		static void Load (Assembly caller)
		{
			board = new Storyboard (Path.Combine (AppContext.BaseDirectory, "Main.storyboard"), caller);
			var app = SharedApplication;
			app.Delegate = board.CreateAppDelegate ();
			var scene = board.Initial (out string windowTitle);
			mainController = board.Instantiate (scene);
			app.MainWindow = Show (mainController, windowTitle, true);
			app.Delegate?.DidFinishLaunching (new NSNotification ());

			var input = Console.In;
			new Thread (() => {
				string line;
				while ((line = input.ReadLine ()) != null)
					lock (gate) { lines.Enqueue (line); Monitor.PulseAll (gate); }
				lock (gate) { inputEnded = true; Monitor.PulseAll (gate); }
			}) { IsBackground = true, Name = "stdin" }.Start ();
		}

		static void Loop ()
		{
			while (!ended) {
				if (RunOne (true, 100))
					continue;
				lock (gate)
					if (inputEnded && lines.Count == 0 && posted.Count == 0)
						break;
			}
			// Actions posted until now still run here; later ones run at once on their own thread.
			while (true) {
				Action a;
				lock (gate) {
					if (posted.Count == 0) {
						active = false;
						break;
					}
					a = posted.Dequeue ();
				}
				Run (a);
			}
		}

		/// <summary>Asks the delegate; Now ends the main loop and the program, Cancel keeps it running.</summary>
		public void Terminate (NSObject sender)
		{
			var reply = Delegate?.ApplicationShouldTerminate (this) ?? NSApplicationTerminateReply.Now;
			// Later is treated like Cancel here. AppKit waits for
			// ReplyToApplicationShouldTerminate and then ends the process, whereas this stub only
			// ends the loop and returns.
			if (reply != NSApplicationTerminateReply.Now)
				return;
			Delegate?.WillTerminate (new NSNotification ());
			Print ("TERMINATE");
			lock (gate) { ended = true; Monitor.PulseAll (gate); }
		}

		/// <summary>RunModal here returns at once, so there is no modal session to stop.</summary>
		public void StopModalWithCode (nint returnCode) { }
		/// <summary>
		/// This does nothing here; in AppKit it brings the application to the front.
		/// </summary>
		public void ActivateIgnoringOtherApps (bool flag) { }

		internal static void Print (string line) => Console.WriteLine (line);

		static void Post (Action action)
		{
			lock (gate) {
				posted.Enqueue (action);
				Monitor.PulseAll (gate);
			}
		}

		internal static void RunOnMain (Action action, bool wait)
		{
			var done = new ManualResetEventSlim ();
			ExceptionDispatchInfo error = null;
			lock (gate) {
				if (!active || Thread.CurrentThread == mainThread) {
					done = null;
				} else {
					posted.Enqueue (!wait ? action : () => {
						try { action (); } catch (Exception ex) { error = ExceptionDispatchInfo.Capture (ex); } finally { done.Set (); }
					});
					Monitor.PulseAll (gate);
				}
			}
			if (done == null)
				action ();
			else if (wait) {
				done.Wait ();
				error?.Throw ();
			}
		}

		static void Run (Action a)
		{
			try {
				a ();
			} catch (Exception ex) {
				Print ("EXCEPTION " + (ex is TargetInvocationException t && t.InnerException != null ? t.InnerException : ex));
			}
		}

		/// <summary>Runs one posted action (or, if allowed, one command), waiting up to waitMs for one.</summary>
		static bool RunOne (bool commands, int waitMs)
		{
			Action a = null;
			string line = null;
			lock (gate) {
				if (posted.Count == 0 && (!commands || lines.Count == 0) && !ended)
					Monitor.Wait (gate, waitMs);
				if (posted.Count > 0)
					a = posted.Dequeue ();
				else if (commands && lines.Count > 0)
					line = lines.Dequeue ();
			}
			if (a == null && line == null)
				return false;
			Run (a ?? (() => Command (line)));
			return true;
		}

		internal static string[] TakeChosenPaths ()
		{
			lock (gate)
				return chosen.Count > 0 ? chosen.Dequeue () : null;
		}

		internal static int? TakeAnswer ()
		{
			lock (gate)
				return answers.Count > 0 ? answers.Dequeue () : (int?)null;
		}

		/// <summary>An alert with an accessory view (a form): printed, then the user's commands run, the form's
		/// fields named by the label before them, until `answer` gives its button (else the first, at the end of
		/// input or off the main loop).</summary>
		internal static nint RunModalForm (NSAlert alert)
		{
			Print (alert.Describe ("ALERT"));
			int? answer;
			form = alert;
			try {
				while ((answer = TakeAnswer ()) == null && Thread.CurrentThread == mainThread && active && !ended) {
					lock (gate)
						if (inputEnded && lines.Count == 0)
							break;
					RunOne (true, 100);
				}
			} finally {
				form = null;
			}
			// With no answer, the first button (1000) is reported, while AppKit keeps the alert up
			// until a button is pressed. Button n gives 1000 + n - 1, so answer 2 gives 1001.
			nint result = 1000 + (answer ?? 1) - 1;
			Print ("ALERT -> " + result);
			return result;
		}

		internal static void BeginSheet (NSAlert alert, Action<nint> onEnded)
		{
			Print (alert.Describe ("SHEET"));
			Action<int> end = n => Post (() => {
				Print ("SHEET -> " + (1000 + n - 1));
				onEnded (1000 + n - 1);
			});
			int? answer = TakeAnswer ();
			if (answer != null)
				end (answer.Value);
			else
				pendingSheet = end;
		}

		/// <summary>The window, then AwakeFromNib (main controller), ViewDidLoad, ViewWillAppear, ViewDidAppear.</summary>
		static NSWindow Show (NSViewController vc, string title, bool awake)
		{
			bool loaded = vc.IsViewLoaded;
			var window = new NSWindow (vc, title ?? vc.Title);
			if (awake)
				vc.AwakeFromNib ();
			if (loaded)
				vc.ViewDidLoad ();
			vc.ViewWillAppear ();
			vc.ViewDidAppear ();
			return window;
		}

		static void PerformSegue (Storyboard.Connection segue, NSObject sender)
		{
			var source = segue.Owner ?? mainController;
			var dest = board.Instantiate (board.Destination (segue.Segue));
			dest.AwakeFromNib ();
			source.PrepareForSegue (new NSStoryboardSegue ((string)segue.Segue.Attribute ("identifier"), source, dest), sender);
			Print ($"SHOW {dest.GetType ().Name} ({(string)segue.Segue.Attribute ("kind")})");
			shown.Add (dest);
			Show (dest, null, false);
		}

		internal static void PerformSegue (string identifier, NSObject sender) =>
			PerformSegue (board.Connections.Values.First (c => (string)c.Segue?.Attribute ("identifier") == identifier), sender);

		internal static void Dismiss (NSViewController vc)
		{
			if (!shown.Contains (vc))
				return;
			// Only ViewWillDisappear runs here; AppKit follows it with ViewDidDisappear.
			vc.ViewWillDisappear ();
			shown.Remove (vc);
			Print ("CLOSE " + vc.GetType ().Name);
		}

		internal static void CloseWindow (NSWindow window)
		{
			if (shown.Contains (window.ContentViewController)) {
				Dismiss (window.ContentViewController);
				return;
			}
			window.Delegate?.WillClose (new NSNotification ());
			if (SharedApplication.MainWindow == window)
				SharedApplication.MainWindow = null;
			Print ("CLOSE window " + window.Title);
		}

		// ---- commands ----

		static IEnumerable<NSViewController> Controllers () => Enumerable.Reverse (shown).Append (mainController);

		static (string first, string rest) Split (string s)
		{
			int i = s.IndexOf (' ');
			return i < 0 ? (s, "") : (s.Substring (0, i), s.Substring (i + 1));
		}

		/// <summary>A field of the form being answered, by its label; an outlet of the shown dialog, then of the
		/// main controller; then a button or menu item with that title; then a storyboard id.</summary>
		static NSObject Find (string name, bool quiet = false)
		{
			if (form != null && Labelled (form.AccessoryView, name) is NSControl field)
				return field;
			foreach (var vc in Controllers ())
				if (Storyboard.Property (vc.GetType (), name)?.GetValue (vc) is NSObject o)
					return o;
			// The front window's close button (NSWindow.StandardWindowButton).
			if (name == nameof (NSWindowButton.CloseButton))
				return Controllers ().First ().View.Window.StandardWindowButton (NSWindowButton.CloseButton);
			foreach (var vc in Controllers ())
				if (Titled (vc.View, name) is NSButton b)
					return b;
			NSObject found = board.MenuItems.FirstOrDefault (m => m.Title == name);
			if (found == null && !quiet)
				Print ("NOT FOUND " + name);
			return found;
		}

		/// <summary>The control just after the label (a text field that cannot be edited) showing the text.</summary>
		static NSControl Labelled (NSView v, string text)
		{
			var subviews = v.Subviews;
			int i = Array.FindIndex (subviews, s => s is NSTextField t && !t.Editable && t.StringValue == text);
			return i >= 0 && i + 1 < subviews.Length ? subviews [i + 1] as NSControl : subviews.Select (s => Labelled (s, text)).FirstOrDefault (x => x != null);
		}

		static NSButton Titled (NSView v, string title) =>
			v is NSButton b && !(v is NSPopUpButton) && b.Title == title ? b : v?.Subviews.Select (s => Titled (s, title)).FirstOrDefault (x => x != null);

		static void Command (string line)
		{
			if (Console.IsInputRedirected)
				Print ("> " + line);
			var (verb, rest) = Split (line.Trim ());
			var (name, text) = Split (rest);
			NSObject o;
			switch (verb) {
			case "":
				break;
			case "click":
				if (Find (name, true) is NSTableView table && text != "")
					ClickRow (table, text);
				else if ((o = Find (rest)) != null)
					Click (o);
				break;
			case "type":
				o = Find (name);
				if (o is NSTextView tv)
					tv.Value = text;
				else if (o is NSControl c)
					c.StringValue = text;
				break;
			case "pick":
				Pick (name, Find (name), text);
				break;
			case "choose":
				lock (gate)
					chosen.Enqueue (rest.Split ('|').Select (p => p.Trim ()).Where (p => p != "").ToArray ());
				break;
			case "answer":
				int n = int.TryParse (rest, out var k) ? k : 1;
				if (pendingSheet != null) {
					var end = pendingSheet;
					pendingSheet = null;
					end (n);
				} else
					lock (gate)
						answers.Enqueue (n);
				break;
			case "show":
				if ((o = Find (name)) != null)
					Print (Describe (name, o));
				break;
			case "rows":
				if (Find (name) is NSTableView rowsOf) {
					var rows = Rows (rowsOf);
					Print ($"{name}: {rows.Count} rows");
					foreach (var r in rows)
						Print (r.Line);
				}
				break;
			case "wait":
				Wait (name, Find (name), text);
				break;
			case "quit":
				SharedApplication.Terminate (SharedApplication);
				break;
			default:
				Print ("UNKNOWN COMMAND " + verb);
				break;
			}
		}

		/// <summary>A checkbox or radio changes its state first; then the control's action is sent, or its
		/// segue performed.</summary>
		static void Click (NSObject o)
		{
			if (o is NSControl c && (!c.Enabled || c.Hidden) || o is NSMenuItem m && !m.Enabled) {
				Print ("NOT CLICKABLE (disabled or hidden)");
				return;
			}
			if (o is NSButton b && !(o is NSPopUpButton)) {
				if (b.ButtonType == NSButtonType.Switch)
					b.State = b.State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
				if (b.ButtonType == NSButtonType.Radio) {
					// Radios with the same superview and the same action form one group, as in Cocoa.
					string ActionOf (NSButton x) => x.HasActivated ? "Activated" : board.Connections.TryGetValue (x, out var c) ? c.Selector : null;
					b.State = NSCellStateValue.On;
					foreach (var other in b.Superview?.Subviews.OfType<NSButton> () ?? Enumerable.Empty<NSButton> ())
						if (other != b && other.ButtonType == NSButtonType.Radio && ActionOf (other) == ActionOf (b))
							other.State = NSCellStateValue.Off;
				}
			}
			Send (o);
		}

		static void Send (NSObject o)
		{
			if (o is NSControl c && c.HasActivated) {
				c.RaiseActivated ();
				return;
			}
			if (!board.Connections.TryGetValue (o, out var conn))
				return;
			if (conn.Segue != null) {
				PerformSegue (conn, o);
				return;
			}
			var targets = conn.Target != null ? new[] { conn.Target } : Controllers ().Cast<NSObject> ().Append (SharedApplication.Delegate);
			foreach (var t in targets.Where (t => t != null)) {
				for (var type = t.GetType (); type != null; type = type.BaseType) {
					var method = type.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault (mi => mi.GetCustomAttribute<ActionAttribute> ()?.Selector == conn.Selector);
					if (method == null)
						continue;
					try {
						method.Invoke (t, method.GetParameters ().Length == 0 ? null : new object[] { o });
					} catch (TargetInvocationException ex) when (ex.InnerException != null) {
						ExceptionDispatchInfo.Capture (ex.InnerException).Throw ();
					}
					return;
				}
			}
			if (conn.Selector == "terminate:")
				SharedApplication.Terminate (o);
			else
				Print ("NO ACTION " + conn.Selector);
		}

		static void Pick (string name, NSObject o, string title)
		{
			switch (o) {
			case NSPopUpButton p:
				int i = p.items.FindIndex (m => m.Title == title);
				if (i < 0) {
					Print ($"NO ITEM {title} in {name}");
					return;
				}
				p.SelectItem (i);
				break;
			case NSComboBox cb:
				if (!cb.items.Contains (title)) {
					Print ($"NO ITEM {title} in {name}");
					return;
				}
				cb.StringValue = title;
				break;
			case NSTableView table:
				var wanted = title.Split ('|').Select (t => t.Trim ()).ToList ();
				table.selected.Clear ();
				foreach (var r in Rows (table).Where (r => wanted.Any (r.Matches)))
					if (table is NSOutlineView || table.Delegate == null || table.Delegate.ShouldSelectRow (table, (nint)r.Index))
						table.selected.Add ((nuint)r.Index);
				Print ($"SELECTED {name} [{string.Join (", ", table.selected)}]");
				return;
			default:
				return;
			}
			Send (o);
		}

		static void Wait (string name, NSObject o, string text)
		{
			if (o == null)
				return;
			var limit = DateTime.UtcNow.AddSeconds (WaitLimitSeconds);
			string Now () => Describe (name, o) + (o is NSTableView t ? "\n" + string.Join ("\n", Rows (t).Select (r => r.Line)) : "");
			while (!Now ().Contains (text)) {
				if (DateTime.UtcNow > limit || ended) {
					Print ($"WAIT GAVE UP after {WaitLimitSeconds}s: {name} has no \"{text}\"");
					break;
				}
				RunOne (false, 100);
			}
			Print (Describe (name, o));
		}

		static string YesNo (bool b) => b ? "yes" : "no";

		/// <summary>One line: name: title/value/state/selected (as the control has them) hidden enabled.</summary>
		static string Describe (string name, NSObject o)
		{
			var f = new List<string> ();
			switch (o) {
			case NSPopUpButton p:
				f.Add ("selected=" + p.TitleOfSelectedItem);
				f.Add ("items=[" + string.Join (", ", p.items.Select (m => m.Title)) + "]");
				break;
			case NSButton b:
				f.Add ("title=" + b.Title);
				f.Add ("state=" + b.State);
				break;
			case NSComboBox cb:
				f.Add ("value=" + cb.StringValue);
				f.Add ("items=[" + string.Join (", ", cb.items) + "]");
				break;
			case NSTextField t:
				f.Add ("value=" + t.StringValue);
				break;
			case NSTextView tv:
				f.Add ("value=" + tv.Value);
				break;
			case NSProgressIndicator pi:
				f.Add ("value=" + pi.DoubleValue);
				f.Add ("animating=" + YesNo (pi.Animating));
				break;
			case NSTabView tab:
				f.Add ("selected=" + tab.Selected?.Label);
				f.Add ("items=[" + string.Join (", ", tab.items.Select (i => i.Label)) + "]");
				break;
			case NSTabViewItem item:
				f.Add ("title=" + item.Label);
				f.Add ("selected=" + YesNo (item.tabView?.Selected == item));
				break;
			case NSTableView table:
				f.Add ("rows=" + Rows (table).Count);
				f.Add ("selected=[" + string.Join (", ", table.selected) + "]");
				break;
			case NSBox box:
				f.Add ("title=" + box.Title);
				break;
			case NSImageView image:
				f.Add ("image=" + image.Image?.Name);
				break;
			case NSMenuItem m:
				f.Add ("title=" + m.Title);
				f.Add ("state=" + m.State);
				break;
			case NSTableColumn col:
				f.Add ("title=" + col.Title);
				break;
			}
			if (o is NSView v)
				f.Add ("hidden=" + YesNo (v.Hidden));
			if (o is NSControl c)
				f.Add ("enabled=" + YesNo (c.Enabled));
			if (o is NSMenuItem mi)
				f.Add ("enabled=" + YesNo (mi.Enabled));
			return (name + ": " + string.Join (" ", f)).Replace ("\r", "").Replace ("\n", "\\n");
		}

		sealed class Row
		{
			public int Index;
			public string Line;
			public List<string> Texts = new List<string> ();
			public List<NSView> Views = new List<NSView> ();
			public bool Matches (string text) => Texts.Any (t => t.Trim () == text.Trim ());
		}

		/// <summary>The rows as the data source and delegate give them (an outline indented, all expanded).</summary>
		static List<Row> Rows (NSTableView table)
		{
			var rows = new List<Row> ();
			var columns = table.columns.Count > 0 ? table.columns : new List<NSTableColumn> { new NSTableColumn () };
			void Add (int depth, Func<NSTableColumn, NSView> view, Func<NSTableColumn, string> value)
			{
				var row = new Row { Index = rows.Count };
				var cells = new List<string> ();
				foreach (var col in columns) {
					var v = view (col);
					var marks = new List<string> ();
					var texts = new List<string> ();
					Collect (v, marks, texts);
					if (v == null && value (col) is string s)
						texts.Add (s);
					row.Views.Add (v);
					row.Texts.AddRange (texts);
					cells.Add (string.Join (" ", marks.Concat (texts)));
				}
				row.Line = (table is NSOutlineView ? new string (' ', 2 + 2 * depth) : $"  {row.Index}: ") + string.Join (" | ", cells)
					+ (table.selected.Contains ((nuint)row.Index) ? "  (selected)" : "");
				rows.Add (row);
			}
			if (table is NSOutlineView outline) {
				var ds = outline.DataSource;
				void Walk (NSObject parent, int depth)
				{
					nint n = depth < 64 ? ds.GetChildrenCount (outline, parent) : 0;
					for (nint i = 0; i < n; i++) {
						var item = ds.GetChild (outline, i, parent);
						Add (depth, col => outline.Delegate?.GetView (outline, col, item), col => ds.GetObjectValue (outline, col, item)?.ToString ());
						if (ds.ItemExpandable (outline, item))
							Walk (item, depth + 1);
					}
				}
				if (ds != null)
					Walk (null, 0);
			} else {
				nint n = table.DataSource?.GetRowCount (table) ?? 0;
				for (nint r = 0; r < n; r++)
					Add (0, col => table.Delegate?.GetViewForItem (table, col, r), col => null);
			}
			return rows;
		}

		static void Collect (NSView v, List<string> marks, List<string> texts)
		{
			if (v is NSButton b && (b.ButtonType == NSButtonType.Switch || b.ButtonType == NSButtonType.Radio))
				marks.Add (b.State == NSCellStateValue.On ? "[x]" : b.State == NSCellStateValue.Mixed ? "[-]" : "[ ]");
			else if (v is NSTextField t)
				texts.Add (t.StringValue);
			foreach (var s in v?.Subviews ?? new NSView[0])
				Collect (s, marks, texts);
		}

		/// <summary>Clicks the button in the view of the row showing the text.</summary>
		static void ClickRow (NSTableView table, string text)
		{
			var rows = Rows (table);
			var row = rows.FirstOrDefault (r => r.Matches (text)) ?? rows.FirstOrDefault (r => r.Texts.Any (t => t.Contains (text)));
			NSButton Button (NSView v) => v is NSButton b ? b : v?.Subviews.Select (Button).FirstOrDefault (x => x != null);
			var button = row?.Views.Select (Button).FirstOrDefault (x => x != null);
			if (button == null)
				Print (row == null ? $"NO ROW {text}" : $"NO BUTTON in row {text}");
			else
				Click (button);
		}
	}
}
