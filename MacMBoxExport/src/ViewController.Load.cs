using System;
using System.Collections.Generic;
using System.ComponentModel;
using AppKit;
using CoreGraphics;

namespace MacMBoxExport
{
	// The main window's start: constructor, view life cycle and window title.
	public partial class ViewController : NSViewController
	{
		// Called when created from unmanaged code
		public ViewController (IntPtr handle) : base (handle)
		{
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			Constants.class1Obj = new MailExporter ();
			Tab1DataSourceObj = new Tab1TableDataSource ();
			Tab4DataSourceObj = new Tab4TableDataSource ();
			nodeTree = new Node { Name = "MBOX Files" };
			inputList = new List<string> ();
			inputMboxFilesList = new List<string> ();
			inputListFullDirPath = new List<string> ();
			inputListFinGTakeFlag = new List<int> ();
			inputListFinRoot = new List<string> ();
			inputListFinFlag = new List<string> ();
			inputListFinFlagInt = new List<int> ();
			inputListFinGTakeName = new List<string> ();
			defaultFolderDuplicateCheck = new List<string> ();
			TotExportedCountList = new List<int> ();
			ExportedStatusList = new List<string> ();
			mboxFilter = new MboxMessageFilter ();
			// One setting under two names: 1 is the light appearance (black text); this host has
			// no dark one.
			iBKMode = ConstantsDll.iBKModeG = 1;
			InitTab31Controls ();
			PopupExportTypeClick (this);
			// The header band across the top of the window (a height of 100, as its layout says);
			// its buttons do what their titles name.
			var header = new ResizableHeaderView (new CGRect (0, View.Frame.Height - 100, View.Frame.Width, 100)) {
				AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin
			};
			header.MenuItemClicked += HeaderMenuItemClicked;
			View.AddSubview (header);
		}

		// The header's buttons in ConstantsDll.titles order: Help, Support, Activate, Buy, About Us, Exit.
		void HeaderMenuItemClicked (int index)
		{
			switch (index) {
			case 0: HelpButtonClick (null); break;
			case 1: SuportBottonClick (null); break;
			case 2: PerformSegue ("LicModalSegue", this); break;
			case 3: BuyButtonClick (null); break;
			case 4: PerformSegue ("AbtModalSegue", this); break;
			case 5: NSApplication.SharedApplication.Terminate (this); break;
			}
		}

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();
			// The window exists from here on: its close button asks ConfirmExit, and the edition
			// sets its title.
			View.Window.Delegate = new MyWindowDelegate (ConfirmExit);
			ApplyEdition (this, EventArgs.Empty);
		}

		void SetWindowTitle (string title)
		{
			View.Window.Title = title;
		}

		// Every ticked or part-ticked mailbox file (itemFlag 2) goes to inputListFin with its node's
		// values at the same index; every ticked label node (itemFlag 3) gives its path to
		// inputListFullDirPath.
		void GetSelectedItems (Node root)
		{
			foreach (Node node in root.NodeList) {
				if (node.itemFlag == 2 && node.State != 1) {
					ConstantsDll.inputListFin.Add (node.FullName);
					inputListFinRoot.Add (node.RootName);
					inputListFinFlag.Add (node.StrFlag);
					inputListFinFlagInt.Add (node.itemFlag);
					inputListFinGTakeFlag.Add (node.GFlag);
					inputListFinGTakeName.Add (node.Name);
				}
				if (node.itemFlag == 3 && node.State == 2)
					inputListFullDirPath.Add (node.SubDir);
				GetSelectedItems (node);
			}
		}

		bool FindFileInInputList (string path) => inputList.Contains (path);

		void Tab2ShowBusyCursor ()
		{
			try
			{
				Tab2WaitCursor.Hidden = false;
				Tab2WaitCursor.StartAnimation (this);
			}
			catch (Exception ex)
			{
				string strRes = string.Format (ConstantsDll.One, ex);
				LogDll.WriteErrorLog (" " + strRes + " in Tab2ShowBusyCursor func");
			}
		}

		// The scan (FillDataforTab2) runs here on the BackgroundWorker; the tree view is bound to
		// nodeTree first and updated on the main thread.
		void Tab1NextThread (object sender, DoWorkEventArgs e)
		{
			InvokeOnMainThread (() => {
				var dataSource = new Tab2TableDataSource (nodeTree);
				Tab2Table.DataSource = dataSource;
				Tab2Table.Delegate = new Tab2TableDelegate (dataSource);
			});
			int iRet = FillDataforTab2 ();
			InvokeOnMainThread (() => {
				Tab2UIStatusUpdatePostScan ();
				Tab2WaitCursor.StopAnimation (this);
				Tab2WaitCursor.Hidden = true;
				RefreshTab2 ();
				NextButton.Enabled = true;
				if (iRet == 2 || iRet == 1) {
					NSAlert alert = new NSAlert {
						AlertStyle = iRet == 2 ? NSAlertStyle.Informational : NSAlertStyle.Critical,
						Icon = NSImage.ImageNamed (iRet == 2 ? NSImageName.Info : NSImageName.Caution),
						MessageText = iRet == 2 ? "No Data Found" : "Error",
						InformativeText = iRet == 2 ? "No MBOX files were found in the selected files or folders." : "An error occurred while scanning the file(s)."
					};
					alert.RunModal ();
				}
			});
		}
	}
}
