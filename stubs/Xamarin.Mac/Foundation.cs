// Stands in for Xamarin.Mac's Foundation namespace (part of the AppKit host stand-in):
// plain objects holding their values, only the members this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AppKit;

namespace Foundation
{
	[AttributeUsage (AttributeTargets.Class)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name) { Name = name; }
		public string Name { get; }
	}

	[AttributeUsage (AttributeTargets.Property)]
	public sealed class OutletAttribute : Attribute { }

	[AttributeUsage (AttributeTargets.Method)]
	public sealed class ActionAttribute : Attribute
	{
		public ActionAttribute (string selector) { Selector = selector; }
		public string Selector { get; }
	}

	public class NSObject : IDisposable
	{
		public NSObject () { }
		/// <summary>
		/// The handle is ignored here; in Xamarin.Mac this constructor wraps the native object the
		/// handle points to.
		/// </summary>
		public NSObject (IntPtr handle) { }
		public void Dispose () { }
		public virtual void AwakeFromNib () { }
		/// <summary>Runs the action on the main loop and waits for it (at once on the main thread).</summary>
		public void InvokeOnMainThread (Action action) => NSApplication.RunOnMain (action, true);
		/// <summary>Posts the action to the main loop (at once on the main thread).</summary>
		public void BeginInvokeOnMainThread (Action action) => NSApplication.RunOnMain (action, false);
	}

	public class NSString : NSObject
	{
		readonly string value;
		public NSString () : this ("") { }
		/// <summary>
		/// Null becomes an empty string in this stub, where Xamarin.Mac's NSString throws on null.
		/// </summary>
		public NSString (string value) { this.value = value ?? ""; }
		public static explicit operator NSString (string value) => new NSString (value);
		public override string ToString () => value;
	}

	public class NSNotification : NSObject { }

	public class NSUrl : NSObject
	{
		public NSUrl (string url) { AbsoluteString = url; }
		public string AbsoluteString { get; }
		public string Path => Uri.TryCreate (AbsoluteString, UriKind.Absolute, out var u) ? (u.IsFile ? u.LocalPath : Uri.UnescapeDataString (u.AbsolutePath)) : AbsoluteString;
		public override string ToString () => AbsoluteString;
	}

	public class NSBundle : NSObject
	{
		public static NSBundle MainBundle { get; } = new NSBundle ();
		/// <summary>The program's folder stands for the bundle's resources; null when the file is not there.</summary>
		public string PathForResource (string name, string ofType)
		{
			string path = Path.Combine (AppContext.BaseDirectory, string.IsNullOrEmpty (ofType) ? name : name + "." + ofType);
			return File.Exists (path) ? path : null;
		}
	}

	public class NSAttributedString : NSObject
	{
		public NSAttributedString (string str) { Value = str; }
		public NSAttributedString (string str, NSStringAttributes attributes) : this (str) { Attributes = attributes; }
		public string Value { get; }
		public NSStringAttributes Attributes { get; }
		public override string ToString () => Value;
	}

	public class NSMutableAttributedString : NSAttributedString
	{
		public NSMutableAttributedString (string str) : base (str) { }
		public List<(NSString key, NSObject value, NSRange range)> AddedAttributes { get; } = new List<(NSString, NSObject, NSRange)> ();
		public void AddAttribute (NSString attributeName, NSObject value, NSRange range) => AddedAttributes.Add ((attributeName, value, range));
	}

	public struct NSRange
	{
		public nint Location, Length;
		public NSRange (nint start, nint len) { Location = start; Length = len; }
	}

	public class NSIndexSet : NSObject, IEnumerable<nuint>
	{
		readonly List<nuint> indexes;
		public NSIndexSet (IEnumerable<nuint> indexes) { this.indexes = new List<nuint> (indexes); this.indexes.Sort (); }
		public nuint Count => (nuint)indexes.Count;
		public IEnumerator<nuint> GetEnumerator () => indexes.GetEnumerator ();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	public class NSProcessInfo : NSObject
	{
		public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo ();
		public string OperatingSystemVersionString => Environment.OSVersion.VersionString;
	}
}
