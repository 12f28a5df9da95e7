using AppKit;
using Foundation;

namespace MacMBoxExport
{
    static class MainClass
    {
        static void Main (string[] args)
        {
            NSApplication.Init ();
            NSApplication.Main (args);
        }
    }

    [Register ("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
	{
		public AppDelegate ()
		{
		}

		public override void DidFinishLaunching (NSNotification notification)
		{
		}

		public override void WillTerminate (NSNotification notification)
		{
		}


		public override NSApplicationTerminateReply ApplicationShouldTerminate (NSApplication sender)
		{
			if (ConstantsDll._quitConfirmed)
				return NSApplicationTerminateReply.Now;
				
			var alert = new NSAlert{
				AlertStyle		= NSAlertStyle.Warning,
				MessageText		= "Exit Application",
				InformativeText	= "Are you sure, you want to exit the application?",
				Icon			= NSImage.ImageNamed(NSImageName.Caution),
			};
			alert.AddButton("No");
			alert.AddButton("Exit");

			// MainWindow is null when no window is main; fall back to a modal dialog.
			var window = NSApplication.SharedApplication.MainWindow;
			if (window != null)
			{
				alert.BeginSheet(window, response => {
					// Buttons map in add order, so Second is "Exit"; "No" or dismissal leaves the
					// app running.
					if (response == (int)NSAlertButtonReturn.Second)
					{
						// Set before Terminate so the re-entrant ApplicationShouldTerminate
						// returns Now instead of showing the alert again.
						ConstantsDll._quitConfirmed = true;
						NSApplication.SharedApplication.Terminate(this);
					}
				});
			}
			else
			{
				if (alert.RunModal() == (int)NSAlertButtonReturn.Second)
					return NSApplicationTerminateReply.Now;
			}
            // With a sheet, termination is cancelled now and re-requested from the sheet callback,
            // where the flag makes it pass.
            return NSApplicationTerminateReply.Cancel;
		}
	}
}
