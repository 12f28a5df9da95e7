/*
 * Runs the network side of saving mail and the wizard's Back, Browse and Buy buttons. The network
 * helpers decide whether a failed save is retried after the connection returns, refresh IMAP
 * sessions after a failure, and retry Microsoft Graph saves. Cloud messages that still fail are
 * written as .eml files under a per-run Desktop folder before the failure is recorded. A
 * background thread logs internet loss while the saving report is open, and PDF attachments are
 * merged into the PDF or filed beside it. These helpers share StopFlag, ConstantsDll.NetNotAvl,
 * the watch flag and thread fields, and the failed-items root cached per saving run.
 */
using System;
using System.IO;
using Foundation;
using AppKit;
using System.Threading.Tasks;
using Aspose.Email;



namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		// ---------------------------------------------------------------
		// Utility: surface a network exception to trigger retry-after-reconnect.
		// Returns true if the caller should retry the failed operation.
		// When we believe the network dropped: waits for regain, then
		// signals retry.
		// ---------------------------------------------------------------
		private bool RetryAfterNetworkLoss (Exception e)
		{
			// Returns false when the user stopped, and also for an ordinary error while the
			// internet is up. A network exception, or the global NetNotAvl flag, gives true at
			// once if the internet is up. If the internet is down, it waits and returns true only
			// if WaitForInternet succeeds. Example: a socket error while the link is up gives flag
			// true and up true, so the caller retries immediately.
			try {
				if (StopFlag) return false;
				bool flag = IsNetworkException (e) || ConstantsDll.NetNotAvl;
				bool up = IsInternetAvailable ();
				if (up && !flag) return false;
				if (!up) {
					if (!WaitForInternet ()) return false;
				}
				// Clears the shared flag so the next failure is judged on its own exception rather
				// than on this loss.
				ConstantsDll.NetNotAvl = false;
				return true;
			} catch (Exception ex) { LogDll.WriteErrorLog (" " + string.Format (ConstantsDll.One, ex) + " in VC.RANL.001"); return false; }
		}

		// ---------------------------------------------------------------
		// Bounded reconnection after a save failure: give the network a
		// short, capped window to come back. The email is already confirmed
		// not to have been delivered when we reach here (IsInternetAvailable
		// was true and eResend returned an unrelated error), so we return.
		// ---------------------------------------------------------------
		private void ReconnectAfterSaveFailure ()
		{
			// When WaitForInternet fails or the user stopped, it returns without any reconnect;
			// callers get no result either way.
			try {
				if (StopFlag) return;
				if (!IsInternetAvailable ()) { if (!WaitForInternet ()) return; }
				// Actively verify/refresh the connection: a full IMAP reconnect
				// from scratch, also for EWS after an idle long enough for the
				// IIS app pool to drop the Exchange session. IMAPAppendAlert's
				// eResend probe is honoured by all save paths, so this works for
				// IMAP, Gmail, AWS and EWS resends alike.
				// Also when the export target itself is Gmail but the
				// source is EWS (iExportType == 17): Save-with-
				// GmailMessageChangeOptions still talks IMAP, and after a
				// dead idle the saving IMAP session needs the same active
				// verify-and-re-authenticate between emails.
				if (iExportType == 9 || iExportType == 13 || (iExportType == 7 && !gmailOAuthActive) || (iExportType == 17 && ConstantsDll.googleMail == 1))
					Constants.class1Obj.IMAPAppendAlert (ref imapClient, IMAPEmail, IMAPPass, IMAPHost, IMAPPort, ref IMAPAppendAlertReturnFlag);
				else
					System.Threading.Thread.Sleep (2000);
			} catch (Exception ex) {
				LogDll.WriteErrorLog (" " + string.Format (ConstantsDll.One, ex) + " in VC.RASF.001");
			}
		}

		/// <summary>
		/// Makes at most four save attempts, blocking the calling thread on each Graph call. A null
		/// result is retried only when the internet was down and WaitForInternet brought it back.
		/// With the link up, a null is returned at once. Example: attempt 0 returns null offline,
		/// the link returns, attempt 1 runs. After four failures the last result, possibly null, is
		/// returned.
		/// </summary>
		private Microsoft.Graph.Models.Message GraphSaveWithNetworkRetry (MailMessage message, bool draft, string folderId)
		{
			Microsoft.Graph.Models.Message result = null;
			for (int attempt = 0; attempt < 4; attempt++) {
				result = draft
					? Task.Run (() => Constants.class1Obj.CreateMessageMSGraphInDraft (message, true, folderId)).GetAwaiter ().GetResult ()
					: Task.Run (() => Constants.class1Obj.CreateMessageMSGraph (message, true, folderId)).GetAwaiter ().GetResult ();
				if (result != null || StopFlag || IsInternetAvailable () || !WaitForInternet ()) break;
			}
			return result;
		}

		/// <summary>
		/// Turns any string into a single usable path component. Null becomes empty, and a result
		/// that is empty or whitespace becomes "_unfiled". Example: "Re: Q3." becomes "Re_ Q3", and
		/// "..." becomes "_unfiled".
		/// </summary>
		private static string CleanPathSegment (string value)
		{
			string clean = value ?? string.Empty;
			foreach (char ch in Path.GetInvalidFileNameChars ())
				clean = clean.Replace (ch, '_');
			// Colon is replaced separately because the platform's invalid-file-name list on macOS
			// does not contain it. Trailing dots are also stripped from the name.
			clean = clean.Replace (':', '_').Trim ().TrimEnd ('.');
			return string.IsNullOrWhiteSpace (clean) ? "_unfiled" : clean;
		}

		/// <summary>
		/// Writes the message as .eml under Desktop/PRODUCTROOTDIR/PRODUCTNAMEDIR/Failed Cloud
		/// Messages/&lt;run&gt;/&lt;account&gt;/&lt;source folder&gt;. It then always reports the
		/// failure with the folder it used. The folder is empty when the message was null or the
		/// write threw.
		/// </summary>
		private void PreserveFailedCloudMessage (MailMessage message, string logPath)
		{
			string savedFolder = string.Empty;
			try {
				if (message != null) {
					// The root is cached and rebuilt only when _savingStartedAt changes. This
					// gives each saving run its own timestamped folder while the messages of one
					// run share it.
					if (string.IsNullOrEmpty (_failedCloudItemsRoot) || _failedCloudRunStarted != _savingStartedAt) {
						_failedCloudRunStarted = _savingStartedAt;
						// Exchange exports are filed under the Exchange user, every other type
						// under the IMAP account. A blank account name becomes "account".
						string account = iExportType == ExchangeExportType ? ExchangeSettings.User : IMAPEmail;
						_failedCloudItemsRoot = Path.Combine (
							Environment.GetFolderPath (Environment.SpecialFolder.Desktop),
							ConstantsDll.PRODUCTROOTDIR,
							ConstantsDll.PRODUCTNAMEDIR,
							"Failed Cloud Messages",
							CleanPathSegment (ConstantsDll.PRODUCTROOTDIR + "_" + Constants.class1Obj.GetExportTypeString (iExportType) + "_" + _savingStartedAt.ToString ("yyyy-MM-dd HH.mm.ss")),
							CleanPathSegment (string.IsNullOrWhiteSpace (account) ? "account" : account));
					}
					string source = string.Empty;
					try {
						// The source mbox name comes from the file currently being processed. An
						// out-of-range index or a mapping error leaves it empty, which
						// CleanPathSegment turns into "_unfiled".
						if (ConstantsDll.iFileCount >= 0 && ConstantsDll.iFileCount < ConstantsDll.inputListFin.Count)
							source = MboxFolderMapping.MboxFolderName (ConstantsDll.inputListFin[ConstantsDll.iFileCount]);
					} catch { }
					savedFolder = Path.Combine (_failedCloudItemsRoot, CleanPathSegment (source));
					Directory.CreateDirectory (savedFolder);
					string subject = CleanPathSegment (message.Subject);
					// Subjects are capped at 100 characters to keep file names within file-system
					// limits. TrimEnd removes any trailing space the cut left behind.
					if (subject.Length > 100)
						subject = subject.Substring (0, 100).TrimEnd ();
					string filePath = Path.Combine (savedFolder, subject + ".eml");
					// Duplicate subjects are numbered from 2: "Hello.eml", then "Hello (2).eml",
					// then "Hello (3).eml".
					int dup = 2;
					while (File.Exists (filePath))
						filePath = Path.Combine (savedFolder, subject + " (" + (dup++) + ").eml");
					message.Save (filePath, SaveOptions.DefaultEml);
				}
			} catch (Exception ex) {
				LogDll.WriteErrorLog (" Failed to save the failed cloud message on this Mac: " + string.Format (ConstantsDll.One, ex) + " in VC.PFCM.001");
				// Reset so the failure record does not point to a folder that lacks the message
				// file.
				savedFolder = string.Empty;
			}
			// Called outside the try, so the failure is recorded even when preservation itself
			// fails or the message is null.
			NoteMessageSaveFailure (message, string.Empty, savedFolder);
		}

		// ---------------------------------------------------------------
		// Network watch during saving: detect internet loss and log it.
		// ---------------------------------------------------------------
		private void StartNetworkWatch ()
		{
			try {
				// Any previous watch is retired first, so at most one loop passes its identity
				// check at a time.
				StopNetworkWatch ();
				_networkWatchRunning = true;
				_networkWatchThread = new System.Threading.Thread (NetworkWatchLoop);
				// As a background thread it does not keep the process alive at exit.
				_networkWatchThread.IsBackground = true;
				_networkWatchThread.Name = "Saving network watch";
				_networkWatchThread.Start ();
			} catch (Exception ex) {
				LogDll.WriteErrorLog (" " + string.Format (ConstantsDll.One, ex) + " in VC.SNW.001");
			}
		}

		private void StopNetworkWatch ()
		{
			// The thread is not joined. It exits the next time its loop checks the flag and finds
			// it off or another thread started as the watch, which may be after a pending sleep or
			// a WaitForInternet call.
			_networkWatchRunning = false;
			// Clearing the reference makes the old thread's identity check fail, even if a new
			// watch later sets the flag back to true.
			_networkWatchThread = null;
		}

		private void NetworkWatchLoop ()
		{
			// Log a lost internet connection while saving. Two consecutive
			// failed checks are needed before the loss is logged, so brief
			// drops do not flood the log.
			int DEBOUNCE_POLLS = 2;
			// Counts consecutive failed checks and resets on any success. Example: down at about 3
			// s and again at about 6 s logs once, resets the count, then blocks until the link
			// returns.
			int consecutiveSameState = 0;
			// Both the flag and the thread identity must hold, so a thread replaced by a newer
			// StartNetworkWatch exits instead of running alongside it.
			while (_networkWatchRunning && _networkWatchThread == System.Threading.Thread.CurrentThread) {
				try {
					System.Threading.Thread.Sleep (TimeSpan.FromSeconds (3));
					// Stop when the Saving-Mail report itself is closed.
					if (!_savingReportOpen) {
						_networkWatchRunning = false;
						break;
					}
					// Rechecked after the three-second sleep because StopNetworkWatch or a restart
					// may have happened meanwhile. While StopFlag is set, the loop keeps sleeping
					// but skips the checks.
					if (_networkWatchRunning && _networkWatchThread == System.Threading.Thread.CurrentThread && !StopFlag) {
						bool up = IsInternetAvailable ();
						if (up) {
							consecutiveSameState = 0;
						} else {
							consecutiveSameState++;
							if (consecutiveSameState >= DEBOUNCE_POLLS) {
								consecutiveSameState = 0;
								LogDll.WriteErrorLog (" Internet connection lost during saving in VC.NWL.001");
								// Also block here until connectivity returns.
								WaitForInternet ();
							}
						}
					}
				} catch (Exception ex) { LogDll.WriteErrorLog (" " + string.Format (ConstantsDll.One, ex) + " in VC.NWL.002"); }
			}
		}

		// Handles the attachments saved beside a produced PDF: either merges
		// them into the PDF, or moves them into a folder named after the PDF.
		private void HandlePdfAttachments (string pdfFile, string tempFile, string attachmentFolder)
		{
			try {
				// A missing or empty attachment folder leaves the PDF untouched.
				if (string.IsNullOrEmpty (attachmentFolder) || !Directory.Exists (attachmentFolder)) return;
				if (Directory.GetFiles (attachmentFolder).Length == 0) return;
				if (bPdfAttMerge) {
					// In merge mode, files the merger leaves in the folder are passed to
					// AppendAttachment. Every remaining file is then deleted, with errors ignored
					// per file.
					PdfAttachmentMerge.MergeAttachmentsIntoPdf (pdfFile, attachmentFolder);
					// Attachments that could not be merged are handed to
					// the fallback.
					if (Directory.GetFiles (attachmentFolder).Length != 0)
						Constants.class1Obj.AppendAttachment (pdfFile, tempFile, attachmentFolder);
					foreach (string file in Directory.GetFiles (attachmentFolder)) { try { File.Delete (file); } catch { } }
					// The folder is removed only when no files or subfolders remain.
					try { if (Directory.GetFileSystemEntries (attachmentFolder).Length == 0) Directory.Delete (attachmentFolder); } catch { }
				} else {
					// Without merging, files move into a subfolder named after the PDF inside the
					// attachment folder. GetFiles lists only top-level files, so that subfolder is
					// not moved into itself.
					string folder = Path.Combine (attachmentFolder, Path.GetFileNameWithoutExtension (pdfFile));
					Directory.CreateDirectory (folder);
					foreach (string file in Directory.GetFiles (attachmentFolder)) {
						string name = Path.GetFileName (file);
						string moved = Path.Combine (folder, name);
						// Name clashes get a numeric suffix from 1: "a.txt", then "a_1.txt", then
						// "a_2.txt".
						int dup = 1;
						while (File.Exists (moved))
							moved = Path.Combine (folder, Path.GetFileNameWithoutExtension (name) + "_" + (dup++) + Path.GetExtension (name));
						File.Move (file, moved);
					}
				}
			} catch (Exception ex) { LogDll.WriteErrorLog (" " + string.Format (ConstantsDll.One, ex) + " in VC.HPA.001"); }
		}

		/// <summary>
		/// These properties are connected to the interface file by name when the view loads.
		/// Renaming one here without updating that file breaks the connection.
		/// </summary>
		[Outlet]
		AppKit.NSButton ActLic { get; set; }

		[Outlet]
		AppKit.NSButton BackButton { get; set; }

		[Outlet]
		AppKit.NSButton CheckPST1 { get; set; }

		[Outlet]
		AppKit.NSButton CheckPst2 { get; set; }

		[Outlet]
		AppKit.NSPopUpButton CheckPST3 { get; set; }

		[Outlet]
		AppKit.NSComboBox ComboExportType { get; set; }

		[Outlet]
		AppKit.NSComboBox ComboNameCon { get; set; }

		[Outlet]
		AppKit.NSButton DateRange { get; set; }

		[Outlet]
		AppKit.NSTextField DestPathField { get; set; }

		[Outlet]
		AppKit.NSPopUpButton EDate { get; set; }

		[Outlet]
		AppKit.NSTextField EDateLabel { get; set; }

		[Outlet]
		AppKit.NSPopUpButton EMonth { get; set; }

		[Outlet]
		AppKit.NSButton ExImage { get; set; }

		[Outlet]
		AppKit.NSTextField ExImageLabel { get; set; }

		[Outlet]
		AppKit.NSButton PDFAtt { get; set; }

		[Outlet]
		AppKit.NSTextField PDFAttLabel { get; set; }

		[Outlet]
		AppKit.NSPopUpButton EYear { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator FirstProgressBar { get; set; }

		[Outlet]
		AppKit.NSButton GmailOAuthImageButton { get; set; }

		[Outlet]
		AppKit.NSButton ImapHelpButton { get; set; }

		[Outlet]
		AppKit.NSButton NextButton { get; set; }

		[Outlet]
		AppKit.NSPopUpButtonCell PopupCellExportType { get; set; }

		[Outlet]
		AppKit.NSPopUpButton PopupExportType { get; set; }

		[Outlet]
		AppKit.NSPopUpButton PopupNameCon { get; set; }

		[Outlet]
		AppKit.NSTextField ProdNameLabelText1 { get; set; }

		[Outlet]
		AppKit.NSTextField ProdNameLabelText2 { get; set; }

		[Outlet]
		AppKit.NSPopUpButton SDate { get; set; }

		[Outlet]
		AppKit.NSTextField SDLabel { get; set; }

		[Outlet]
		AppKit.NSButton SingleCSV { get; set; }

		[Outlet]
		AppKit.NSPopUpButton SMonth { get; set; }

		[Outlet]
		AppKit.NSButton StopButton { get; set; }

		[Outlet]
		AppKit.NSPopUpButton SYear { get; set; }

		[Outlet]
		AppKit.NSTabViewItem Tab1 { get; set; }

		[Outlet]
		AppKit.NSButton Tab1AddFiles { get; set; }

		[Outlet]
		AppKit.NSButton Tab1AddFolder { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator Tab1BusyCursor { get; set; }

		[Outlet]
		AppKit.NSButton Tab1Remove { get; set; }

		[Outlet]
		AppKit.NSButton Tab1RemoveAll { get; set; }

		[Outlet]
		AppKit.NSTableView Tab1Table { get; set; }

		[Outlet]
		AppKit.NSTableColumn Tab1TableColumn1 { get; set; }

		[Outlet]
		AppKit.NSTabViewItem Tab2 { get; set; }

		[Outlet]
		AppKit.NSButton Tab2StopButton { get; set; }

		[Outlet]
		AppKit.NSOutlineView Tab2Table { get; set; }

		[Outlet]
		AppKit.NSTableColumn Tab2TableColumn1 { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator Tab2WaitCursor { get; set; }

		[Outlet]
		AppKit.NSTextField Tab2WaitMessage { get; set; }

		[Outlet]
		AppKit.NSTextField Tab2WaitMessage2 { get; set; }

		[Outlet]
		AppKit.NSTabViewItem Tab3 { get; set; }

		[Outlet]
		AppKit.NSBox Tab3Box2 { get; set; }

		[Outlet]
		AppKit.NSButton Tab3Box2DestBrowseButton { get; set; }

		[Outlet]
		AppKit.NSTextField Tab3Box2DestEdit { get; set; }

		[Outlet]
		AppKit.NSTextField Tab3Box2DestText { get; set; }

		[Outlet]
		AppKit.NSButton Tab3Box2THelp { get; set; }

		[Outlet]
		AppKit.NSBox Tab3Box3 { get; set; }

		[Outlet]
		AppKit.NSComboBox Tab3Box3C1 { get; set; }

		[Outlet]
		AppKit.NSPopUpButton Tab3Box3C2 { get; set; }

		[Outlet]
		AppKit.NSTextField Tab3Box3Text { get; set; }

		[Outlet]
		AppKit.NSBox Tab3Box4 { get; set; }

		[Outlet]
		AppKit.NSButton Tab3Box4Check { get; set; }

		[Outlet]
		AppKit.NSTextField Tab3Box4EditEmail { get; set; }

		[Outlet]
		AppKit.NSTextField Tab3Box4EditHost { get; set; }

		[Outlet]
		AppKit.NSTextField Tab3Box4EditPass { get; set; }

		/// <summary>
		/// The password entry is a secure field, while Tab3Box4EditPass is a plain text field.
		/// </summary>
		[Outlet]
		AppKit.NSSecureTextField Tab3Box4EditPassword { get; set; }

		[Outlet]
		AppKit.NSTextField Tab3Box4EditPort { get; set; }

		[Outlet]
		AppKit.NSTextField Tab3Box4TeaxPass { get; set; }

		[Outlet]
		AppKit.NSTextField Tab3Box4Text { get; set; }

		[Outlet]
		AppKit.NSTextField Tab3Box4TextEmail { get; set; }

		[Outlet]
		AppKit.NSTextField Tab3Box4TextHost { get; set; }

		[Outlet]
		AppKit.NSTextField Tab3Box4TextPort { get; set; }

		[Outlet]
		AppKit.NSTabViewItem Tab4 { get; set; }

		[Outlet]
		AppKit.NSButton Tab4DefaultFolder { get; set; }

		[Outlet]
		AppKit.NSTextField Tab4FileCount { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator Tab4ProgressBar { get; set; }

		[Outlet]
		AppKit.NSTableView Tab4Table { get; set; }

		[Outlet]
		AppKit.NSTableColumn Tab4TableColumn1 { get; set; }

		[Outlet]
		AppKit.NSTableColumn Tab4TableColumn2 { get; set; }

		[Outlet]
		AppKit.NSTableColumn Tab4TableColumn3 { get; set; }

		[Outlet]
		AppKit.NSTableColumn Tab4TableColumn4 { get; set; }

		[Outlet]
		AppKit.NSTabView TabView { get; set; }

		/// <summary>
		/// Each branch moves one tab back, shows Back and Next, and hides Stop. It returns right
		/// after, so a single click steps back only once.
		/// </summary>
		[Action ("BackButtonClick:")]
		void BackButtonClick (NSObject sender)
		{
			try {
				if (TabView.Selected == Tab2) {
					NSTabViewItem firstTab = TabView.Item (0);
					TabView.Select (firstTab);
					BackButton.Enabled = false;
					BackButton.Hidden = true;
					StopButton.Hidden = true;
					NextButton.Enabled = true;
					NextButton.Hidden = false;
					// Setting Title replaces the attributed title, so in iBKMode 2 the colour and
					// white text below are reapplied after it. The background follows the
					// PRODUCTROOTDIR value.
					NextButton.Title = "Next";
					if (iBKMode == 2) {
						try {
							if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Nine)
								NextButton.Cell.BackgroundColor = NSColor.FromRgb (55, 79, 117);
							if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Ten)
								NextButton.Cell.BackgroundColor = NSColor.FromRgb (24, 91, 215);
							if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.TenOne)
								NextButton.Cell.BackgroundColor = NSColor.FromRgb (88, 156, 241);
							var nextTitle = new NSMutableAttributedString (NextButton.Cell.Title);
							nextTitle.AddAttribute (NSStringAttributeKey.ForegroundColor, NSColor.White, new NSRange (0, NextButton.Cell.Title.Length));
							NextButton.Cell.AttributedTitle = nextTitle;
						} catch (Exception ex) {
							LogDll.WriteErrorLog (" " + string.Format (ConstantsDll.One, ex) + " in VC.BBC.01010120");
						}
					}
					return;
				}
			} catch (Exception ex) {
				string msg = string.Format (ConstantsDll.One, ex);
				LogDll.WriteErrorLog (" " + msg + " in BackButtonClick01 func");
				new NSAlert { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed (NSImageName.Computer), MessageText = msg }.RunModal ();
				return;
			}

			try {
				if (TabView.Selected == Tab3) {
					NSTabViewItem secondTab = TabView.Item (1);
					TabView.Select (secondTab);
					BackButton.Enabled = true;
					BackButton.Hidden = false;
					StopButton.Hidden = true;
					NextButton.Enabled = true;
					NextButton.Hidden = false;
					NextButton.Title = "Next";
					if (iBKMode == 2) {
						try {
							if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Nine)
								NextButton.Cell.BackgroundColor = NSColor.FromRgb (55, 79, 117);
							if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Ten)
								NextButton.Cell.BackgroundColor = NSColor.FromRgb (24, 91, 215);
							if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.TenOne)
								NextButton.Cell.BackgroundColor = NSColor.FromRgb (88, 156, 241);
							var nextTitle = new NSMutableAttributedString (NextButton.Cell.Title);
							nextTitle.AddAttribute (NSStringAttributeKey.ForegroundColor, NSColor.White, new NSRange (0, NextButton.Cell.Title.Length));
							NextButton.Cell.AttributedTitle = nextTitle;
						} catch (Exception ex) {
							LogDll.WriteErrorLog (" " + string.Format (ConstantsDll.One, ex) + " in VC.NBC.0101012010");
						}
					}
					return;
				}
			} catch (Exception ex) {
				string msg = string.Format (ConstantsDll.One, ex);
				LogDll.WriteErrorLog (" " + msg + " in BackButtonClick02 func");
				new NSAlert { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed (NSImageName.Computer), MessageText = msg }.RunModal ();
				return;
			}

			// From Tab31 the wizard returns to item 2, and ApplyNextButtonColor restyles Next.
			if (TabView.Selected == Tab31) {
				NSTabViewItem thirdTab = TabView.Item (2);
				TabView.Select (thirdTab);
				BackButton.Enabled = true;
				BackButton.Hidden = false;
				StopButton.Hidden = true;
				NextButton.Enabled = true;
				NextButton.Hidden = false;
				NextButton.Title = "Next";
				ApplyNextButtonColor ();
				return;
			}

			try {
				if (TabView.Selected == Tab4) {
					// The saving log report is completed before leaving the results tab.
					CompleteSavingLogReport (true);
					// A null sender, a call from code, goes to item 2 with "Next". A real click
					// goes to item 3 and relabels Next as "Export".
					NSTabViewItem targetTab = TabView.Item (sender == null ? 2 : 3);
					TabView.Select (targetTab);
					NextButton.Title = sender == null ? "Next" : "Export";
					BackButton.Enabled = true;
					BackButton.Hidden = false;
					StopButton.Hidden = true;
					StopButton.Title = "Stop";
					NextButton.Enabled = true;
					NextButton.Hidden = false;
					if (iBKMode == 2) {
						try {
							if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Nine)
								NextButton.Cell.BackgroundColor = NSColor.FromRgb (55, 79, 117);
							if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Ten)
								NextButton.Cell.BackgroundColor = NSColor.FromRgb (24, 91, 215);
							if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.TenOne)
								NextButton.Cell.BackgroundColor = NSColor.FromRgb (88, 156, 241);
							var nextTitle = new NSMutableAttributedString (NextButton.Cell.Title);
							nextTitle.AddAttribute (NSStringAttributeKey.ForegroundColor, NSColor.White, new NSRange (0, NextButton.Cell.Title.Length));
							NextButton.Cell.AttributedTitle = nextTitle;
						} catch (Exception ex) {
							LogDll.WriteErrorLog (" " + string.Format (ConstantsDll.One, ex) + " in VC.NBC.01010130");
						}
						try {
							// The Stop button always gets this one background, whatever
							// PRODUCTROOTDIR is.
							StopButton.Cell.BackgroundColor = NSColor.FromRgb (55, 79, 117);
							var stopTitle = new NSMutableAttributedString (StopButton.Cell.Title);
							stopTitle.AddAttribute (NSStringAttributeKey.ForegroundColor, NSColor.White, new NSRange (0, StopButton.Cell.Title.Length));
							StopButton.Cell.AttributedTitle = stopTitle;
						} catch (Exception ex) {
							LogDll.WriteErrorLog (" " + string.Format (ConstantsDll.One, ex) + " in VC.NBC.01010140");
						}
					}
				}
			} catch (Exception ex) {
				string msg = string.Format (ConstantsDll.One, ex);
				LogDll.WriteErrorLog (" " + msg + " in BackButtonClick03 func");
				new NSAlert { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed (NSImageName.Computer), MessageText = msg }.RunModal ();
			}
		}

		[Action ("BrowseButtonClick:")]
		void BrowseButtonClick (NSObject sender)
		{
			try {
				NSOpenPanel panel = NSOpenPanel.OpenPanel;
				// Only a single folder can be chosen. A RunModal result of 1 is the panel's OK
				// response, and cancelling changes nothing.
				panel.CanChooseFiles = false;
				panel.AllowsMultipleSelection = false;
				panel.CanChooseDirectories = true;
				if (panel.RunModal () == 1) {
					string path = panel.Url.Path;
					DestPathField.StringValue = path;
					// The visible field and strDestFilePathTab3 are set together so the shown path
					// and the used path agree.
					strDestFilePathTab3 = path;
				}
			} catch (Exception ex) {
				string msg = string.Format (ConstantsDll.One, ex);
				LogDll.WriteErrorLog (" " + msg + " in BrowseButtonClick func");
				new NSAlert {
					AlertStyle = NSAlertStyle.Warning,
					MessageText = "Error003: Error occured during destination folder selection. " + msg + " Desktop has been set as a destination folder.",
					Icon = NSImage.ImageNamed (NSImageName.Computer)
				}.RunModal ();
				// After an error both fall back to the Desktop, as the alert tells the user.
				DestPathField.StringValue = Environment.GetFolderPath (Environment.SpecialFolder.Desktop);
				strDestFilePathTab3 = Environment.GetFolderPath (Environment.SpecialFolder.Desktop);
			}
		}

		[Action ("BuyButtonClick:")]
		void BuyButtonClick (NSObject sender)
		{
			try {
				// UseShellExecute lets the system open the URL with its default handler. A failure
				// is only logged, with no alert.
				System.Diagnostics.Process.Start (new System.Diagnostics.ProcessStartInfo (ConstantsDll.BUYURL) { UseShellExecute = true });
			} catch (Exception ex) {
				string msg = string.Format ("{0} exception caught", ex);
				Log.WriteErrorLog (" " + msg + " in BuyBottonClick func");
			}
		}

		[Outlet]
		AppKit.NSButton DateTypeR { get; set; }

		[Outlet]
		AppKit.NSButton DateTypeS { get; set; }

		[Outlet]
		AppKit.NSButton ExDomainCheckAdmin { get; set; }

		[Outlet]
		AppKit.NSButton ExDomainCheckCert { get; set; }

		[Outlet]
		AppKit.NSTextField ExDomainEdit { get; set; }

		[Outlet]
		AppKit.NSTextField ExDomainLabel { get; set; }

		[Outlet]
		AppKit.NSButton GmailOAuthCheck { get; set; }

		[Outlet]
		AppKit.NSTextField GmailOAuthHelpText { get; set; }

		[Outlet]
		AppKit.NSTextField ImapHelpText { get; set; }

		/// <summary>
		/// Tab31 is the tab BackButtonClick sends back to item 2. Its Check1 controls pair each
		/// check box with a text field.
		/// </summary>
		[Outlet]
		AppKit.NSTabViewItem Tab31 { get; set; }

		[Outlet]
		AppKit.NSButton Tab31Check1 { get; set; }

		[Outlet]
		AppKit.NSButton Tab31Check1BccCheck { get; set; }

		[Outlet]
		AppKit.NSTextField Tab31Check1BccText { get; set; }

		[Outlet]
		AppKit.NSButton Tab31Check1CcCheck { get; set; }

		[Outlet]
		AppKit.NSTextField Tab31Check1CcText { get; set; }

		[Outlet]
		AppKit.NSButton Tab31Check1ExAttCheck { get; set; }

		[Outlet]
		AppKit.NSButton Tab31Check1ExEmFolCheck { get; set; }

		[Outlet]
		AppKit.NSButton Tab31Check1ExFolCheck { get; set; }

		[Outlet]
		AppKit.NSTextField Tab31Check1ExFolText { get; set; }

		[Outlet]
		AppKit.NSButton Tab31Check1FromCheck { get; set; }

		[Outlet]
		AppKit.NSTextField Tab31Check1FromText { get; set; }

		[Outlet]
		AppKit.NSButton Tab31Check1InAttCheck { get; set; }

		[Outlet]
		AppKit.NSButton Tab31Check1SubCheck { get; set; }

		[Outlet]
		AppKit.NSTextField Tab31Check1SubText { get; set; }

		[Outlet]
		AppKit.NSButton Tab31Check1ToCheck { get; set; }
	}
}
