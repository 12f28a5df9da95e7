/*
 * A window delegate that forwards resize events and close requests to optional callbacks given at
 * construction.
 */
using Foundation;
using AppKit;
using System;

namespace MacMBoxExport
{
	public class MyWindowDelegate : NSWindowDelegate
	{
		readonly Func<bool> _shouldClose;
		readonly Action _didResize;

		public MyWindowDelegate(Func<bool> shouldClose = null, Action didResize = null)
		{
			_shouldClose = shouldClose;
			_didResize = didResize;
		}

		public override void DidResize(NSNotification notification)
		{
			// Exceptions from the resize callback are discarded so they never escape into the
			// AppKit event.
			try { _didResize?.Invoke(); } catch { }
		}

		public override bool WindowShouldClose (NSObject sender)
		{
			// If provider throws, allow close
			if (_shouldClose != null)
			{
				try { return _shouldClose(); }
				catch (Exception) { return true; }
			}
			return true;
		}

		public override void WillClose (NSNotification notification)
		{
		}
	}
}
