using System;
using System.Collections.Generic;
using System.ComponentModel;
using AppKit;

namespace MacMBoxExport
{
	// The main window's start: constructor, view life cycle and window title. The methods at the
	// end are written by the issues of their jobs (shared/JOBS.md).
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
			inputOSTFilesList = new List<string> ();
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

		void GetSelectedItems (Node root) => throw new NotImplementedException ("Select mailboxes");

		bool FindFileInInputList (string path) => throw new NotImplementedException ("Add MBOX files");

		void Tab2ShowBusyCursor () => throw new NotImplementedException ("Scan into a tree");

		void Tab1NextThread (object sender, DoWorkEventArgs e) => throw new NotImplementedException ("Scan into a tree");

		void ThreadRunFunc () => throw new NotImplementedException ("Export run");

		void PSTSplitSizeCalculation () => throw new NotImplementedException ("Export options");

		void ScheduleTab4ColumnResize () => throw new NotImplementedException ("Export run");
	}
}
