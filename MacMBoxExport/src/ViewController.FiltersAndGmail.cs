/*
 * Adds to the main view controller the alerts for login and connection failures, the Tab31
 * message-filter controls, and the Gmail save path. GetTab31Filters must run first because it sets
 * the shared mboxFilter field. PrepareInputsForExport and the message-skipping helpers then read
 * that field. PrepareInputsForExport prunes the parallel input lists together.
 * SkipFilteredMessages moves the shared current message past rejected ones. The Gmail helpers
 * check gmailOAuthActive on each call to choose between imapClient and GmailOAuthHelper uploads.
 * They also remember the last uploaded message, so saving it to a second folder adds a label
 * instead of uploading a second copy.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using AppKit;
using Foundation;
using Aspose.Email;
using Aspose.Email.Storage.Mbox;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		public void CreateFolderFailedAlert()
		{
			NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Critical,InformativeText = "Create folder failed. Error code: ErrorFolderNotFound",	MessageText = "Failed" ,Icon = NSImage.ImageNamed(NSImageName.StatusAvailable)};
			// RunModal blocks until the user dismisses the alert, so the caller continues only
			// after that.
			alert.RunModal();
		}
		/// <summary>
		/// Returns 0 only when ServerType equals ConstantsDll.Zero and a token comes back. A null
		/// token or an exception marks the login image as failed, writes the status text, logs and
		/// returns 1. Any other ServerType returns 1 with no change to the UI.
		/// </summary>
		public async Task<int> LoginExchangeOnline()
		{
			if (ServerType.Equals (ConstantsDll.Zero)) {
				try {
					var ewstoken = await APIHelper.GetExchangeOnlineAccessToken ();

					if (ewstoken != null) {
						return 0;
					} else {
						Tab3Box4ImageLogin.Image = imgFailed;
						Tab3Box4ImageLogin.NeedsDisplay = true;
						Tab31Pro4Display.StringValue = " Login failed.";
						LogDll.WriteLog ("Login failed");
						return 1;
					}
				} catch (System.Exception Ex) {
					Tab3Box4ImageLogin.Image = imgFailed;
					Tab3Box4ImageLogin.NeedsDisplay = true;
					Tab31Pro4Display.StringValue = " Login failed.";
					LogDll.WriteLog ("Login failed: [" + Ex.ToString () + "]");
					return 1;
				}
			} else {
				return 1;
			}
		}
		/// <summary>
		/// Splits on '/' and keeps empty entries, so "/a/b" gives "", "a", "b". Returns null only
		/// when the split throws, for example when dir is null.
		/// </summary>
		public string[] getSubDirInfo(string dir)
		{
			try
			{
				return dir.Split('/',StringSplitOptions.None);
			}
			catch(Exception excep) 
			{
				String strException = string.Format(ConstantsDll.One,excep);
				LogDll.WriteErrorLog(" " + strException + " in VC.GSDI01");
				return null;
			}
		}
		public void MboxErrorAlert() {
			try {
				NSAlert alert = new NSAlert () {AlertStyle = NSAlertStyle.Warning,Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),MessageText = "Error in creating mbox file."};
				alert.RunModal ();
			} catch (Exception excep) {
				String strException = string.Format(ConstantsDll.One,excep);
				LogDll.WriteErrorLog(" " + strException + " in VC.MEA01");			
			}
		}
		/// <summary>
		/// The checks run in order and a later match overwrites x. This is how the sign-in text for
		/// type 7 replaces the plain type-7 text when gmailOAuthActive is set. Export types not
		/// listed keep the generic IMAP wording.
		/// </summary>
		public void IMAPLoginAlert()
		{
			try
			{
				string x = "Email or password is wrong. Please enter valid IMAP Email Address or Password.";
				if (iExportType == 7)
				{
					x = "Email or password is wrong. Please enter valid Gmail Address or Password.";
				}
				if (iExportType == 7 && gmailOAuthActive)
				{
					x = "Google sign-in was cancelled or did not complete. Please try again and allow access in the browser.";
				}
				if(iExportType==8){
					x="Email or password is wrong. Please enter valid Outlook.com Address or Password.";
				}
				if (iExportType == 9)
				{
					x = "Email or password is wrong. Please enter valid Yahoo mail Address or Password.";
				}
				if (iExportType == 12)
				{
					x = "Email or password is wrong. Please enter valid Office 365 Address or Password.";
				}
				NSAlert alert = new NSAlert () { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.StatusAvailable), InformativeText = x,
					MessageText = "Authentication failed" };
				alert.RunModal ();
			}
			catch(Exception excep) 
			{
				String strException = string.Format(ConstantsDll.One,excep);
				LogDll.WriteErrorLog(" " + strException + " in VC.ILA01");
			}
		}

		/// <summary>
		/// Uses the same export-type mapping as IMAPLoginAlert but has no sign-in case. Type 7
		/// always gets the host-address text.
		/// </summary>
		public void IMAPTimeOutAlert()
		{
			try
			{
				string x = "Please enter valid IMAP host address.";
				if (iExportType == 7)
				{
					x = "Please enter valid Gmail host address.";
				}
				if(iExportType==8){
					x="Please enter valid Outlook.com host address.";
				}
				if (iExportType == 9)
				{
					x = "Please enter valid Yahoo mail host address.";
				}
				if (iExportType == 12)
				{
					x = "Please enter valid Office 365 address.";
				}
				NSAlert alert = new NSAlert () { AlertStyle = NSAlertStyle.Warning,
					Icon = NSImage.ImageNamed(NSImageName.StatusAvailable), InformativeText = x,	MessageText = "Authentication failed" };
				alert.RunModal ();
			}
			catch(Exception excep) 
			{
				String strException = string.Format(ConstantsDll.One,excep);
				LogDll.WriteErrorLog(" " + strException + " in VC.ITOA01");
			}
		}

		/// <summary>
		/// Uses the same export-type mapping as the other IMAP alerts. Every case points the user
		/// at the connection or the host address.
		/// </summary>
		public void IMAPAlert()
		{
			try
			{
				string x = "Please check your internet connection or IMAP host address.";
				if (iExportType == 7)
				{
					x = "Please check your internet connection or Gmail host address.";
				}
				if(iExportType==8){
					x="Please check your internet connection or outlook.com host address.";
				}
				if (iExportType == 9)
				{
					x = "Please check your internet connection or Yahoo mail host address.";
				}
				if (iExportType == 12)
				{
					x = "Please check your internet connection or Office 365 host address.";
				}
				NSAlert alert = new NSAlert () { AlertStyle = NSAlertStyle.Warning,
					Icon = NSImage.ImageNamed(NSImageName.StatusAvailable), InformativeText = x,	MessageText = "Authentication failed" };
				alert.RunModal ();
			}
			catch(Exception excep) 
			{
				String strException = string.Format(ConstantsDll.One,excep);
				LogDll.WriteErrorLog(" " + strException + " in VC.IA01");
			}
		}
		public void EnableTab4BackButton()
		{
			BackButton.Enabled = true;
			StopButton.Enabled = false;
		}
		/// <summary>
		/// Each run of the licence segue attaches a new ApplyEdition handler to that dialog
		/// instance's HideActButton event, so the window refreshes when the dialog raises it.
		/// </summary>
		public override void PrepareForSegue (NSStoryboardSegue segue, NSObject sender)
		{
			base.PrepareForSegue (segue, sender);
			switch (segue.Identifier) {
			case "LicModalSegue":
				// Setting the `Presentor` here allows us to call event on the origin
				var licDlg = segue.DestinationController as ActivateLicDlg;
				licDlg.HideActButton += new EventHandler(ApplyEdition);
				licDlg.Presentor = this;
				break;
			case "AbtModalSegue":
				// Setting the `Presentor` here allows us to call event on the origin
				var abtDlg = segue.DestinationController as AboutUsDlg;
				abtDlg.Presentor = this;
				break;
 			}
		}

		// The edition read from the config file sets the title, the activation button and the
		// export choices; run after an activation and when the window first appears.
		private void ApplyEdition(object s, EventArgs e)
		{
			// Hides the activation button first. Every branch below then sets its Enabled and
			// Hidden state again.
			this.ActLic.Hidden=true;
			strProductType = Constants.class1Obj.ReadEntryFromConfigFile ();
			// strProductType picks the branch: Four, Five and Six each set a title and keep the
			// button hidden. Any other value shows the enabled activation button with the demo
			// title.
			if (strProductType == ConstantsDll.Four)
			{
				ActLic.Enabled = false;
				ActLic.Hidden = true;
				SetWindowTitle(ConstantsDll.STANDARD_PRODUCTNAME);
				// RemoveItem matches popup entries by title, so each call drops one export choice
				// from this edition's list.
				PopupExportType.RemoveItem(ConstantsDll.ExportTitlePdf);
				PopupExportType.RemoveItem(ConstantsDll.ExportTitleThunderbird);
				PopupExportType.RemoveItem(ConstantsDll.ExportTitleThunderbirdProfile);
				PopupExportType.RemoveItem(ConstantsDll.ExportTitleOffice365);
				PopupExportType.RemoveItem(ConstantsDll.ExportTitleHotmail);
				PopupExportType.RemoveItem(ConstantsDll.ExportTitleImap);
				PopupExportType.RemoveItem(ConstantsDll.ThreeEight);
				PopupExportType.RemoveItem(ConstantsDll.ThreeNine);
				//Remove ExchangeServerTitle
				PopupExportType.RemoveItem(ExchangeServerTitle);
				//Select first item in Popup box
				PopupExportType.SelectItem(0);

			}
			else if (strProductType == ConstantsDll.Five)
			{
				ActLic.Enabled = false;
				ActLic.Hidden = true;
				SetWindowTitle(ConstantsDll.PRO_PRODUCTNAME);
			}
			else if (strProductType == ConstantsDll.Six)
			{
				ActLic.Enabled = false;
				ActLic.Hidden = true;
				SetWindowTitle(ConstantsDll.MGR_PRODUCTNAME);
			}
			else
			{
				ActLic.Enabled = true;
				ActLic.Hidden = false;
				SetWindowTitle(ConstantsDll.PRODUCTNAMEDEMO);
			}
		}

		/// <summary>
		/// Resets only check states and the folder placeholder. Text already typed into the filter
		/// boxes is kept. ApplyTab31State then disables every dependent control because the master
		/// box is now off.
		/// </summary>
		private void InitTab31Controls()
		{
			try
			{
				Tab31Check1.State = NSCellStateValue.Off;
				DateRange.State = NSCellStateValue.Off;
				Tab31Check1FromCheck.State = NSCellStateValue.Off;
				Tab31Check1ToCheck.State = NSCellStateValue.Off;
				Tab31Check1CcCheck.State = NSCellStateValue.Off;
				Tab31Check1BccCheck.State = NSCellStateValue.Off;
				Tab31Check1SubCheck.State = NSCellStateValue.Off;
				Tab31Check1ExFolCheck.State = NSCellStateValue.Off;
				Tab31Check1ExFolText.PlaceholderString = "Folder names separated by comma, e.g. Spam, Trash";
				Tab31Check1ExEmFolCheck.State = NSCellStateValue.Off;
				Tab31Check1ExAttCheck.State = NSCellStateValue.Off;
				Tab31Check1InAttCheck.State = NSCellStateValue.Off;
				DateTypeR.State = NSCellStateValue.On;
				DateTypeS.State = NSCellStateValue.Off;
				ApplyTab31State();
			}
			catch (Exception Ex)
			{
				LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.One, Ex) + " in VC.T31.INIT");
			}
		}

		/// <summary>
		/// Tab31Check1 gates the whole panel. When it is on, DateRangeClick decides which date
		/// pickers are enabled. When it is off, the pickers are disabled and their labels greyed
		/// here directly.
		/// </summary>
		private void ApplyTab31State()
		{
			bool master = Tab31Check1.State == NSCellStateValue.On;
			DateRange.Enabled = master;
			DateTypeR.Enabled = master;
			// Copies DateTypeR's state, which is the master value set on the line above.
			DateTypeS.Enabled = DateTypeR.Enabled;
			if (master)
			{
				DateRangeClick(this);
			}
			else
			{
				SDLabel.Enabled = false;
				EDateLabel.Enabled = false;
				SDate.Enabled = false;
				EDate.Enabled = false;
				SMonth.Enabled = false;
				EMonth.Enabled = false;
				SYear.Enabled = false;
				EYear.Enabled = false;
				SDLabel.TextColor = NSColor.LightGray;
				EDateLabel.TextColor = NSColor.LightGray;
			}

			// Each text box is editable only when both the master and its own row checkbox are on.
			SetFilterRow(master, Tab31Check1FromCheck, Tab31Check1FromText);
			SetFilterRow(master, Tab31Check1ToCheck, Tab31Check1ToText);
			SetFilterRow(master, Tab31Check1CcCheck, Tab31Check1CcText);
			SetFilterRow(master, Tab31Check1BccCheck, Tab31Check1BccText);
			SetFilterRow(master, Tab31Check1SubCheck, Tab31Check1SubText);
			SetFilterRow(master, Tab31Check1ExFolCheck, Tab31Check1ExFolText);
			Tab31Check1ExEmFolCheck.Enabled = master;
			Tab31Check1ExAttCheck.Enabled = master;
			Tab31Check1InAttCheck.Enabled = master;
		}

		/// <summary>
		/// For example, master on and From off leaves the From text disabled. Master off disables
		/// both the check and the text, whatever the check state is.
		/// </summary>
		private static void SetFilterRow(bool master, NSButton check, NSTextField text)
		{
			check.Enabled = master;
			text.Enabled = master && check.State == NSCellStateValue.On;
		}

		/// <summary>
		/// Every help text gets the same appended sentence on how several selected filters combine.
		/// </summary>
		private void ShowFilterHelp(string title, string text)
		{
			NSAlert alert = new NSAlert();
			alert.AlertStyle = NSAlertStyle.Informational;
			alert.MessageText = title;
			alert.InformativeText = text + "\n\nWhen several filters are selected, a message is saved if it matches any of them.";
			alert.RunModal();
		}

		/// <summary>
		/// Builds a new filter from the controls and stores it in mboxFilter only on success. A
		/// false result leaves the previous mboxFilter in place. With the master off, a disabled
		/// filter with default fields is stored and true is returned.
		/// </summary>
		private bool GetTab31Filters()
		{
			MboxMessageFilter filter = new MboxMessageFilter();
			filter.FilterEnabled = Tab31Check1.State == NSCellStateValue.On;
			// Cleared first so that it ends true only after a date range has been read into the
			// filter.
			bDateFlag = false;

			if (!filter.FilterEnabled)
			{
				mboxFilter = filter;
				return true;
			}

			filter.CheckReceivedDate = DateRange.State == NSCellStateValue.On;
			filter.CheckFrom = Tab31Check1FromCheck.State == NSCellStateValue.On;
			filter.CheckTo = Tab31Check1ToCheck.State == NSCellStateValue.On;
			filter.CheckCc = Tab31Check1CcCheck.State == NSCellStateValue.On;
			filter.CheckBcc = Tab31Check1BccCheck.State == NSCellStateValue.On;
			filter.CheckSubject = Tab31Check1SubCheck.State == NSCellStateValue.On;
			filter.CheckFolderExclusion = Tab31Check1ExFolCheck.State == NSCellStateValue.On;
			filter.ReservedOption = Tab31Check1ExEmFolCheck.State == NSCellStateValue.On;
			filter.ExcludeWithAttachments = Tab31Check1ExAttCheck.State == NSCellStateValue.On;
			filter.ExcludeWithoutAttachments = Tab31Check1InAttCheck.State == NSCellStateValue.On;
			filter.strFromCtrl = Tab31Check1FromText.StringValue.Trim();
			filter.strToCtrl = Tab31Check1ToText.StringValue.Trim();
			filter.strCcCtrl = Tab31Check1CcText.StringValue.Trim();
			filter.strBccCtrl = Tab31Check1BccText.StringValue.Trim();
			filter.strSubCtrl = Tab31Check1SubText.StringValue.Trim();
			filter.ExcludeFolderList = MboxMessageFilter.ParseFolderList(Tab31Check1ExFolText.StringValue);
			// Set to 2 when DateTypeS is on, otherwise 1.
			filter.iDateType = DateTypeS.State == NSCellStateValue.On ? 2 : 1;

			// A checked row whose trimmed text is empty blocks the export. Folder exclusion
			// instead needs ParseFolderList to return at least one name.
			if ((filter.CheckFrom && filter.strFromCtrl.Length == 0) ||
				(filter.CheckTo && filter.strToCtrl.Length == 0) ||
				(filter.CheckCc && filter.strCcCtrl.Length == 0) ||
				(filter.CheckBcc && filter.strBccCtrl.Length == 0) ||
				(filter.CheckSubject && filter.strSubCtrl.Length == 0) ||
				(filter.CheckFolderExclusion && filter.ExcludeFolderList.Count == 0))
			{
				ShowTab31Alert("Data Missing", "A filter is selected but its text box is empty. Enter a value or clear the checkbox.");
				return false;
			}

			if (filter.CheckReceivedDate)
			{
				try
				{
					// GetTab3Date writes the parsed start and end into the shared ConstantsDll
					// fields, which are then copied onto the filter. An exception from parsing, or
					// from a popup with no selected item, ends here with an alert.
					Constants.class1Obj.GetTab3Date(ref ConstantsDll.nsDate1, ref ConstantsDll.nsDate2,
						SYear.SelectedItem.Title, SMonth.SelectedItem.Title, SDate.SelectedItem.Title,
						EYear.SelectedItem.Title, EMonth.SelectedItem.Title, EDate.SelectedItem.Title);
					filter.nsDate1 = ConstantsDll.nsDate1;
					filter.nsDate2 = ConstantsDll.nsDate2;
					bDateFlag = true;
				}
				catch (Exception Ex)
				{
					LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.One, Ex) + " in VC.T31.GD01");
					ShowTab31Alert("Invalid Date", "The selected date range could not be read.");
					return false;
				}

				// Compares only the date parts, so a start and end on the same day pass whatever
				// their times are.
				if (filter.nsDate1.Date > filter.nsDate2.Date)
				{
					ShowTab31Alert("Invalid Date Range", "The start date is after the end date.");
					return false;
				}
			}

			mboxFilter = filter;
			return true;
		}

		/// <summary>
		/// Rebuilds the input lists from nodeTree through GetSelectedItems, then removes MBOX files
		/// rejected by folder exclusion or the empty-file option. Returns false, after an alert,
		/// only when a filter removed every file.
		/// </summary>
		private bool PrepareInputsForExport()
		{
			ConstantsDll.inputListFin.Clear();
			inputListFinFlagInt.Clear();
			inputListFinFlag.Clear();
			inputListFinGTakeName.Clear();
			inputListFinGTakeFlag.Clear();
			inputListFullDirPath.Clear();
			inputListFinRoot.Clear();

			GetSelectedItems(nodeTree);

			// With the filter off, or with neither file-level option on, the selection is used
			// exactly as GetSelectedItems built it.
			if (!mboxFilter.FilterEnabled || (!mboxFilter.CheckFolderExclusion && !mboxFilter.ReservedOption))
			{
				return true;
			}

			// Walks backwards so RemoveAt never shifts an index still to be visited; removing
			// entry 3 of 5 leaves entries 0 to 2 where they were. Each parallel list is trimmed at
			// that index only if it is long enough to have it.
			for (int index = ConstantsDll.inputListFin.Count - 1; index >= 0; index--)
			{
				string mboxFile = ConstantsDll.inputListFin[index];
				// An entry whose inputListFinGTakeFlag is 1 is never dropped by the folder-name
				// filter. The empty-file filter (ReservedOption) still applies to it.
				if ((!(index < inputListFinGTakeFlag.Count && inputListFinGTakeFlag[index] == 1) && mboxFilter.CheckFolderExclusion && IsFolderExcludedByFilter(mboxFile)) ||
					(mboxFilter.ReservedOption && IsMboxFileEmpty(mboxFile)))
				{
					LogDll.WriteLog("Skipped by filter: " + mboxFile);
					ConstantsDll.inputListFin.RemoveAt(index);
					if (index < inputListFinRoot.Count) { inputListFinRoot.RemoveAt(index); }
					if (index < inputListFinFlag.Count) { inputListFinFlag.RemoveAt(index); }
					if (index < inputListFinFlagInt.Count) { inputListFinFlagInt.RemoveAt(index); }
					if (index < inputListFinGTakeFlag.Count) { inputListFinGTakeFlag.RemoveAt(index); }
				}
			}

			// This list is filtered by its own contents rather than by index, using the same name
			// test.
			if (mboxFilter.CheckFolderExclusion)
			{
				inputListFullDirPath.RemoveAll(delegate(string label)
				{
					return IsFolderExcludedByFilter(label);
				});
			}

			// Reached only when a file-level filter is on, so an empty list here means the filters
			// removed everything.
			if (ConstantsDll.inputListFin.Count == 0)
			{
				ShowTab31Alert("Nothing to Save", "All selected MBOX files are excluded by the folder filters.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// A zero-byte file counts as empty without being opened. Otherwise a file is empty when
		/// the reader returns no first message. A missing file goes to the reader, and any
		/// exception there returns false, so the file is kept.
		/// </summary>
		private static bool IsMboxFileEmpty(string path)
		{
			try
			{
				if (File.Exists(path) && new FileInfo(path).Length == 0)
				{
					return true;
				}

				using (MboxrdStorageReader reader = new MboxrdStorageReader(path, new MboxLoadOptions()))
				{
					return reader.ReadNextMessage() == null;
				}
			}
			catch (Exception Ex)
			{
				LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.One, Ex) + " in VC.T31.EMPTY (" + path + ")");
				return false;
			}
		}

		private void ShowTab31Alert(string title, string text)
		{
			NSAlert alert = new NSAlert();
			alert.AlertStyle = NSAlertStyle.Warning;
			alert.Icon = NSImage.ImageNamed(NSImageName.StatusAvailable);
			alert.MessageText = title;
			alert.InformativeText = text;
			alert.RunModal();
		}

		/// <summary>
		/// Returns true only when filtering is on and CheckMessageSave rejects the message. A null
		/// message, a disabled filter or an exception all keep the message.
		/// </summary>
		private bool ShouldSkipMessage(MailMessage message)
		{
			if (message == null || !mboxFilter.FilterEnabled)
			{
				return false;
			}

			try
			{
				return !mboxFilter.CheckMessageSave(message);
			}
			catch (Exception Ex)
			{
				LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.One, Ex) + " in VC.T31.SKIP");
				return false;
			}
		}

		private bool SkipFilteredMessages()
		{
			// Advance past every message the filter rejects. If ReadNextMessage() leaves the same object in
			// place, the slot is cleared so the loop cannot spin forever on one message. The
			// result is true only when an accepted message is current.
			while (ConstantsDll.mailMessageObj != null && ShouldSkipMessage(ConstantsDll.mailMessageObj))
			{
				MailMessage currentMessage = ConstantsDll.mailMessageObj;
				// Constants.class1Obj.ReadNextMessage replaces the shared
				// ConstantsDll.mailMessageObj, which the loop condition then tests again.
				Constants.class1Obj.ReadNextMessage();
				if (ReferenceEquals(currentMessage, ConstantsDll.mailMessageObj))
				{
					ConstantsDll.mailMessageObj = null;
				}
			}

			return ConstantsDll.mailMessageObj != null;
		}

		private bool SkipFilteredMessages(ref MailMessage message)
		{
			// Same skipping rule as the parameterless overload, but it advances through ReadNextMessage(ref MailMessage) on
			// the caller's variable. An unchanged reference means the source produced nothing new,
			// so the message is set to null to end the loop.
			while (message != null && ShouldSkipMessage(message))
			{
				MailMessage currentMessage = message;
				// This overload reads into the caller's variable instead of the shared slot.
				Constants.class1Obj.ReadNextMessage(ref message);
				if (ReferenceEquals(currentMessage, message))
				{
					message = null;
				}
			}

			return message != null;
		}

		/// <summary>
		/// Tests the raw name or path first, then the name MboxFolderMapping derives from it. An
		/// empty mapped name is not tested. Any exception counts as not excluded, so the file or
		/// label is kept.
		/// </summary>
		private bool IsFolderExcludedByFilter(string mboxFileOrLabel)
		{
			try
			{
				if (mboxFilter.IsFolderExcluded(mboxFileOrLabel))
				{
					return true;
				}

				string mappedName = MboxFolderMapping.MboxFolderName(mboxFileOrLabel);
				return mappedName.Length > 0 && mboxFilter.IsFolderExcluded(mappedName);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Applies only when iBKMode is 2. The background colour follows PRODUCTROOTDIR, and if it
		/// matches none of the three values the background stays as it was. The title is redrawn in
		/// white in every case.
		/// </summary>
		private void ApplyNextButtonColor()
		{
			if (iBKMode != 2)
			{
				return;
			}

			try
			{
				if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Nine)
				{
					NextButton.Cell.BackgroundColor = NSColor.FromRgb(55, 79, 117);
				}

				if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Ten)
				{
					NextButton.Cell.BackgroundColor = NSColor.FromRgb(24, 91, 215);
				}

				if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.TenOne)
				{
					NextButton.Cell.BackgroundColor = NSColor.FromRgb(88, 156, 241);
				}

				// The attribute range covers the whole title, from 0 to its length, so every
				// character turns white.
				NSRange range = new NSRange(0, NextButton.Cell.Title.Length);
				NSMutableAttributedString attString = new NSMutableAttributedString(NextButton.Cell.Title);
				attString.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.White, range);
				NextButton.Cell.AttributedTitle = attString;
			}
			catch (Exception Ex)
			{
				LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.One, Ex) + " in VC.ANBC.001");
			}
		}

		/// <summary>
		/// Returns the login box to the plain IMAP layout: sign-in and domain controls hidden,
		/// field labels restored, host and port rows shown.
		/// </summary>
		private void ResetGmailAndExchangeControls()
		{
			GmailOAuthCheck.Hidden = true;
			GmailOAuthImageButton.Hidden = true;
			GmailOAuthHelpText.Hidden = true;
			ImapHelpText.Hidden = true;
			ImapHelpButton.Hidden = true;
			ExDomainLabel.Hidden = true;
			ExDomainEdit.Hidden = true;
			ExDomainCheckCert.Hidden = true;
			ExDomainCheckAdmin.Hidden = true;
			Tab3Box4TextEmail.StringValue = "Email address";
			Tab3Box4TeaxPass.StringValue = "Password";
			Tab3Box4TextHost.StringValue = "IMAP Host";
			Tab3Box4TextHost.Hidden = false;
			Tab3Box4EditHost.Hidden = false;
			Tab3Box4TextPort.Hidden = false;
			Tab3Box4EditPort.Hidden = false;
		}

		private bool IsGmailOAuthSelected()
		{
			// A missing checkbox outlet counts as not selected instead of throwing.
			return GmailOAuthCheck != null && GmailOAuthCheck.State == NSCellStateValue.On;
		}

		private void ShowGmailOAuthControls()
		{
			GmailOAuthCheck.Hidden = false;
			GmailOAuthImageButton.Hidden = false;
			// Restores the checkbox from gmailOAuthSelected before the dependent controls are
			// updated.
			GmailOAuthCheck.State = gmailOAuthSelected ? NSCellStateValue.On : NSCellStateValue.Off;
			UpdateGmailAuthenticationControls();
		}

		/// <summary>
		/// With sign-in selected, the password field, its label and the IMAP help are hidden, and
		/// the email becomes optional. LoginGmailOAuth fills IMAPEmail from the signed-in account.
		/// </summary>
		private void UpdateGmailAuthenticationControls()
		{
			bool useOAuth = IsGmailOAuthSelected();
			GmailOAuthHelpText.Hidden = !useOAuth;
			Tab3Box4EditPassword.Hidden = useOAuth;
			ImapHelpButton.Hidden = useOAuth;
			ImapHelpText.Hidden = useOAuth;
			Tab3Box4TeaxPass.Hidden = useOAuth;
			Tab3Box4TextEmail.StringValue = useOAuth ? "Email address (optional)" : "Email address";
		}

		/// <summary>
		/// Reuses the IMAP fields for Exchange. The email label reads Username and the host box
		/// takes a cleared EWS URL. The port row is hidden and the domain controls are shown. The
		/// host label is black when iBKMode is 1 and white otherwise.
		/// </summary>
		private void ShowExchangeControls()
		{
			Tab3Box4TextEmail.StringValue = "Username";
			Tab3Box4TextHost.StringValue = "EWS URL";
			Tab3Box4TextHost.Hidden = false;
			Tab3Box4EditHost.Hidden = false;
			Tab3Box4TextHost.Enabled = true;
			Tab3Box4EditHost.Enabled = true;
			Tab3Box4EditHost.StringValue = "";
			Tab3Box4EditHost.PlaceholderString = "https://mail.example.com/EWS/Exchange.asmx";
			Tab3Box4TextHost.TextColor = iBKMode == 1 ? NSColor.Black : NSColor.White;
			Tab3Box4TextPort.Hidden = true;
			Tab3Box4EditPort.Hidden = true;
			ExDomainLabel.Hidden = false;
			ExDomainEdit.Hidden = false;
			ExDomainCheckCert.Hidden = false;
			ExDomainCheckAdmin.Hidden = false;
		}

	    /// <summary>
	    /// Builds the token folder as ApplicationData/PRODUCTROOTDIR/PRODUCTNAMEDIR/GoogleOAuth.
	    /// </summary>
	    private static string GetGmailOAuthTokenPath()
		{
			return Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				ConstantsDll.PRODUCTROOTDIR,
				ConstantsDll.PRODUCTNAMEDIR,
				"GoogleOAuth");
		}

		/// <summary>
		/// Blocks the calling thread until LoginAsync finishes. Returns 0 when an account address
		/// comes back. Any exception, including the one thrown for a blank address, is logged and
		/// returns 1.
		/// </summary>
		private int LoginGmailOAuth()
		{
			try
			{
				string account = IMAPEmail ?? string.Empty;
				string storeKey = string.IsNullOrWhiteSpace(account) ? "gmail-user" : account.Trim().ToLowerInvariant();
				string signedInAccount = GmailOAuthHelper.LoginAsync(
						ConstantsDll.GCID,
						ConstantsDll.GCS,
						GetGmailOAuthTokenPath(),
						storeKey,
						System.Threading.CancellationToken.None,
						true)
					.GetAwaiter()
					.GetResult();
				if (string.IsNullOrWhiteSpace(signedInAccount))
				{
					throw new InvalidOperationException("Google OAuth did not return a Gmail address.");
				}

				// The signed-in address replaces whatever was typed, and the password is cleared
				// because sign-in does not use it.
				IMAPEmail = signedInAccount.Trim();
				IMAPPass = string.Empty;
				LogDll.WriteReportField("Signed-in Gmail Account", IMAPEmail);

				return 0;
			}
			catch (Exception Ex)
			{
				LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.One, Ex) + " in VC.LGOA.001");
				return 1;
			}
			finally
			{
				// Runs whether sign-in worked or not. BeginInvokeOnMainThread queues the call, so
				// it also works when this method runs off the main thread.
				BeginInvokeOnMainThread(() => BringWindowFront());
			}
		}

		/// <summary>
		/// Returns the path unchanged unless bDefaultFolder is set. When it is set,
		/// GmailDefaultLabel maps the path, and a result starting with "#label:" is routed by the
		/// upload helpers to the label-ID call.
		/// </summary>
		private string GmailOAuthFolderFor(string folderPath)
		{
			if (!bDefaultFolder)
			{
				return folderPath;
			}

			return MboxFolderMapping.GmailDefaultLabel(folderPath);
		}

		private void GmailOAuthCreateFolder(string folderPath)
		{
			// Blank paths and "#label:" targets are skipped. Only plain folder paths are created,
			// and the call waits for CreateFolderAsync to finish.
			if (string.IsNullOrWhiteSpace(folderPath) || folderPath.StartsWith("#label:", StringComparison.Ordinal))
			{
				return;
			}

			GmailOAuthHelper.CreateFolderAsync(folderPath, System.Threading.CancellationToken.None)
				.GetAwaiter()
				.GetResult();
		}

		private void GmailOAuthAppendMessage(string folderPath, MailMessage mailMessage)
		{
			if (folderPath != null && folderPath.StartsWith("#label:", StringComparison.Ordinal))
			{
				// The text after the prefix is the label. "#label:X" gives "X", and a bare
				// "#label:" passes null.
				string label = folderPath.Substring("#label:".Length);
				GmailOAuthHelper.UploadMessageByLabelIdAsync(mailMessage,
						label.Length == 0 ? null : label, false, true, System.Threading.CancellationToken.None)
					.GetAwaiter()
					.GetResult();
				return;
			}

			GmailOAuthHelper.UploadMessageAsync(mailMessage, folderPath, false, true, System.Threading.CancellationToken.None)
				.GetAwaiter()
				.GetResult();
		}

		/// <summary>
		/// Makes up to three upload attempts. It sleeps 2 s after the first failure and 4 s after
		/// the second, with no wait after the last. Returns false once all three fail, and each
		/// failure is logged with its attempt number.
		/// </summary>
		private bool GmailOAuthSaveMessage(string folderPath, MailMessage mailMessage)
		{
			const int maxAttempts = 3;
			for (int attempt = 1; attempt <= maxAttempts; attempt++)
			{
				try
				{
					GmailOAuthAppendMessage(folderPath, mailMessage);
					return true;
				}
				catch (Exception Ex)
				{
					LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.One, Ex) + " in VC.GOSM.001 (attempt " + attempt + ")");
					if (attempt < maxAttempts)
					{
						System.Threading.Thread.Sleep(2000 * attempt);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Without sign-in, this delegates to CreateIMAPFolder, which may rewrite folderPath
		/// through ref. With sign-in, the mapped path is created and folderPath stays as passed. 0
		/// means success and 1 means failure.
		/// </summary>
		private int GmailCreateFolder(ref string folderPath)
		{
			if (!gmailOAuthActive)
			{
				return Constants.class1Obj.CreateIMAPFolder(ref folderPath, imapClient);
			}

			try
			{
				GmailOAuthCreateFolder(GmailOAuthFolderFor(folderPath));
				return 0;
			}
			catch (Exception Ex)
			{
				LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.One, Ex) + " in VC.GCF.001 (" + folderPath + ")");
				return 1;
			}
		}

		/// <summary>
		/// With sign-in, exceptions from the upload pass straight to the caller. Over IMAP, a false
		/// append result becomes an exception. Callers therefore see failure only as an exception
		/// and otherwise get true.
		/// </summary>
		private bool GmailAppendCurrentMessage(string folderPath)
		{
			if (gmailOAuthActive)
			{
				GmailAppendMessage(folderPath, ConstantsDll.mailMessageObj);
				return true;
			}

			if (!Constants.class1Obj.AppendMessageToImapFolder(ref imapClient, folderPath))
			{
				throw new InvalidOperationException("IMAP append failed for folder " + folderPath);
			}

			return true;
		}

		/// <summary>
		/// Without sign-in, the message is appended through imapClient. With sign-in, each message
		/// object is uploaded once: the same object arriving again with a stored ID only gets the
		/// target folder's label added. If no label ID is found, nothing further happens.
		/// </summary>
		private void GmailAppendMessage(string folderPath, MailMessage message)
		{
			if (!gmailOAuthActive)
			{
				imapClient.AppendMessages(folderPath, message);
				return;
			}

			string gmailFolder = GmailOAuthFolderFor(folderPath);
			if (ReferenceEquals(_gmailLastUploaded, message) && !string.IsNullOrEmpty(_gmailLastUploadedId))
			{
				string targetLabelId = GmailOAuthHelper.GetLabelIdAsync(gmailFolder, "#label:", System.Threading.CancellationToken.None)
					.GetAwaiter().GetResult();
				if (targetLabelId != null)
				{
					GmailOAuthHelper.AddLabelAsync(_gmailLastUploadedId, targetLabelId, System.Threading.CancellationToken.None)
						.GetAwaiter().GetResult();
				}
				return;
			}

			Google.Apis.Gmail.v1.Data.Message inserted;
			if (gmailFolder != null && gmailFolder.StartsWith("#label:", StringComparison.Ordinal))
			{
				string label = gmailFolder.Substring("#label:".Length);
				inserted = GmailOAuthHelper.UploadMessageByLabelIdAsync(message,
						label.Length == 0 ? null : label, false, true, System.Threading.CancellationToken.None)
					.GetAwaiter()
					.GetResult();
			}
			else
			{
				inserted = GmailOAuthHelper.UploadMessageAsync(message, gmailFolder,
						false, true, System.Threading.CancellationToken.None)
					.GetAwaiter()
					.GetResult();
			}

			// Records what was just uploaded. A null insert result stores a null ID, so the next
			// call with the same message uploads it again instead of labelling it.
			_gmailLastUploaded = message;
			_gmailLastUploadedId = inserted != null ? inserted.Id : null;
		}

		/// <summary>
		/// With sign-in, this reports true without any lookup. GmailCreateFolder does its own
		/// creation on that path.
		/// </summary>
		private bool GmailExistFolder(string folderPath)
		{
			if (gmailOAuthActive)
			{
				return true;
			}

			return imapClient.ExistFolder(folderPath);
		}

		private void GmailSelectFolder(string folderPath)
		{
			// Only the IMAP path selects a folder. Sign-in uploads name their target folder on
			// every call.
			if (!gmailOAuthActive)
			{
				imapClient.SelectFolder(folderPath);
			}
		}

		/// <summary>
		/// Shows no dialog of its own. A failed append is handled only by
		/// ReconnectAfterSaveFailure.
		/// </summary>
		private void GmailAppendAlert()
		{
			ReconnectAfterSaveFailure();
		}
	}
}
