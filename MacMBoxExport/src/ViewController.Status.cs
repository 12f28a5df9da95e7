/*
 * Refreshes the controller's on-screen status for a scan and an export: Tab2 labels, the Tab4
 * table and progress bar, busy indicators and the closing alerts. Each Tab4 row is built from
 * ConstantsDll.inputListFin, ConstantsDll.TotMailCountList, TotExportedCountList and
 * ExportedStatusList, read at the same index for the first iFileCountForDispaly entries, so those
 * lists must stay aligned and at least that long. ThreadInitialization clears the lists and
 * counters before a run. UpdateProgressBar sets a per-file base that UpdateIntermediateProgressBar
 * adds to. Every method except the window-button, error-alert and bring-to-front helpers catches
 * its own exceptions and logs them with a tag instead of rethrowing.
 */
using System;
using AppKit;
using Foundation;
using System.Diagnostics;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
//====================================================================================================================
		//Tab2 Pop-Ups
		public void Tab2UIStatusUpdatePostScan()
		{
			try
			{
				// Tab2StopFlag equal to 1 marks a stopped scan; any other value, including 0,
				// reports the scan as complete.
				if (Tab2StopFlag == 1)
				{
					Tab2WaitMessage2.StringValue = "File(s) scanning is aborted";
				}
				else
				{
					Tab2WaitMessage2.StringValue = "File(s) scanning is complete";
				}
				// The stop button is disabled in both cases, since the scan has ended either way.
				Tab2StopButton.Enabled = false;
			}
			catch(Exception ex)
			{
                // Errors are only logged, so a failed label update leaves the previous text on
                // screen and the caller carries on.
                string strRes = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + strRes + " in VC.Tab2UIStatusUpdatePostOLMScan func");
			}
		}

		public void Tab2ScanInProgressStatusUpdate()
		{
			try
			{
				// This only copies the current value of Tab2StatusUpdateStr, so that field must be
				// assigned before each call for new text to appear.
				Tab2WaitMessage.StringValue = Tab2StatusUpdateStr;
			}
			catch (Exception ex)
			{
                string strRes = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + strRes + " in VC.Tab2ScanInProgressStatusUpdate func");
			}
		}
//========================================================================================================================
		//Tab4 Pop-Ups
		public void HideXButton()
		{
			// Greys out the window's close button; ShowXButton, called from both completion
			// handlers below, turns it back on.
			View.Window.StandardWindowButton(NSWindowButton.CloseButton).Enabled = false;
		}

		public void ShowXButton()
		{
			View.Window.StandardWindowButton(NSWindowButton.CloseButton).Enabled = true;
		}

		public void UpdateExportStatus()
		{
			try
			{
				// The list is cleared and refilled on every call, so repeated refreshes rebuild
				// the rows instead of appending duplicates.
				Tab4DataSourceObj.Tab4TableList.Clear();
				for (var i = 0; i < iFileCountForDispaly; i++)
				{
					string strTotalMailCount;
					// The known total is the default text; a total of 0 is handled below.
					strTotalMailCount = ConstantsDll.TotMailCountList[i].ToString();
					if (ConstantsDll.TotMailCountList[i] == 0)
					{
						// Both counts at 0 means nothing has been counted yet, shown as "0"; a 0
						// total with mails already exported means the total is not known yet, so
						// the dots are shown instead.
						if (TotExportedCountList[i] == 0)
						{
							strTotalMailCount = "0";
						}
						else
						{
							// iProgressFlag cycles 0 -> 1 -> 2 -> 0, and it advances once per such
							// row on each refresh. With one unknown-total row, three calls show
							// OneDot, TwoDots, ThreeDots in turn.
							switch (iProgressFlag)
							{
								case 0:
									strTotalMailCount = ConstantsDll.OneDot;
									iProgressFlag = 1;
									break;
								case 1:
									strTotalMailCount = ConstantsDll.TwoDots;
									iProgressFlag = 2;
									break;
								case 2:
									strTotalMailCount = ConstantsDll.ThreeDots;
									iProgressFlag = 0;
									break;
							}
						}
					}
					// The exported count is always shown as a number. For example, a total of 0
					// and an exported count of 12, with iProgressFlag at 1, gives a row showing
					// TwoDots and "12".
					Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(ConstantsDll.inputListFin[i], strTotalMailCount, TotExportedCountList[i].ToString(), ExportedStatusList[i]));
				}
				// The data source and a fresh delegate are set before ReloadData, so the table
				// reads the rebuilt list.
				Tab4Table.DataSource = Tab4DataSourceObj;
				Tab4Table.Delegate = new Tab4TableDelegate(Tab4DataSourceObj);
				Tab4Table.ReloadData();
				// Scrolls to the last row, index iFileCountForDispaly - 1, to keep the newest row
				// in view.
				Tab4Table.ScrollRowToVisible(iFileCountForDispaly - 1);
				Tab4FileCount.DoubleValue = ConstantsDll.iFileCount;
			}
			catch (Exception ex)
			{
				string strRes = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + strRes + " in UpdateExportStatus func");
			}
		}

		public void UpdateExportStatusOnComplete()
		{
			try
			{
				Tab4DataSourceObj.Tab4TableList.Clear();
				for (var i = 0; i < iFileCountForDispaly; i++)
				{
					string strTotalMailCount;
					strTotalMailCount = ConstantsDll.TotMailCountList[i].ToString();
					// Unlike the running update, an unknown total shows a fixed "...",
					// iProgressFlag is not touched and the table is not scrolled.
					if (ConstantsDll.TotMailCountList[i] == 0 && TotExportedCountList[i] != 0)
					{
						strTotalMailCount = "...";
					}
					Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(ConstantsDll.inputListFin[i], strTotalMailCount, TotExportedCountList[i].ToString(), ExportedStatusList[i]));
				}
				Tab4Table.DataSource = Tab4DataSourceObj;
				Tab4Table.Delegate = new Tab4TableDelegate(Tab4DataSourceObj);
				Tab4Table.ReloadData();
				Tab4FileCount.DoubleValue = ConstantsDll.iFileCount;
			}
			catch (Exception ex)
			{
				string strRes = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + strRes + " in UpdateExportStatusOnComplete func");
			}
		}

		public void UpdateProgressBar()
		{
			try
			{
				// FileProgress is a base that grows with the number of displayed files; for
				// example, a ProgressValue of 20 with 2 files gives 40.
				FileProgress = ConstantsDll.ProgressValue * iFileCountForDispaly;
				Tab4ProgressBar.DoubleValue = FileProgress;
			}
			catch (Exception ex)
			{
				string strRes = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + strRes + " in UpdateProgressBar func");
			}
		}

		public void UpdateIntermediateProgressBar()
		{
			try
			{
				// IntermediateProgress accumulates across calls and sits on top of FileProgress.
				// With FileProgress at 40, a step of 5 and two calls starting from 0, the bar
				// shows 50. Nothing here resets it.
				ConstantsDll.IntermediateProgress = ConstantsDll.IntermediateProgress + ConstantsDll.IntermediateProgressValue;
				Tab4ProgressBar.DoubleValue = FileProgress + ConstantsDll.IntermediateProgress;
			}
			catch (Exception ex)
			{
                string strRes = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + strRes + " in UpdateIntermediateProgressBar func");
			}
		}

		public void OnExceptionRaisedInThread()
		{
			// Shows strExpString, which must be set before this call, in a critical modal alert
			// with its default single button; RunModal blocks until the alert is dismissed.
			var alert = new NSAlert()
			{
				AlertStyle = NSAlertStyle.Critical,
				Icon = NSImage.ImageNamed(NSImageName.StopProgressFreestandingTemplate),
				MessageText = strExpString
			};
			alert.RunModal();
		}

		public void OnExportComplete()
		{
			try
			{
				// StopFlag tells the log report whether the export was stopped; the error path
				// below always passes true.
				CompleteSavingLogReport(StopFlag);
				ShowXButton();
				BackButton.Enabled = true;
				StopButton.Title = ConstantsDll.FinishButtonTitle;
				// The stop button turns into the finish button (title FinishButtonTitle). In this mode its
				// cell is recoloured by product and its title is redrawn in white. A failure here
				// is logged on its own so the completion alert still shows.
				if (iBKMode == 2)
				{
					try
					{
						if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Nine)
						{
							StopButton.Cell.BackgroundColor = NSColor.FromRgb(55, 79, 117);
						}
						if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Ten)
						{
							StopButton.Cell.BackgroundColor = NSColor.FromRgb(24, 91, 215);
						}
						if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.TenOne) { StopButton.Cell.BackgroundColor = NSColor.FromRgb(88, 156, 241); }
						var titleColor = NSColor.White;
						var range = new NSRange(0, StopButton.Cell.Title.Length);
						var buttonTitle = new NSMutableAttributedString(StopButton.Cell.Title);
						buttonTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, titleColor, range);
						StopButton.Cell.AttributedTitle = buttonTitle;
					}
					catch (Exception ex)
					{
						string strRes = string.Format(ConstantsDll.One, ex);
                        LogDll.WriteErrorLog(" " + strRes + " in VC.OEC.001");
					}
				}
				// The bar is forced to 100, whatever progress had accumulated.
				Tab4ProgressBar.DoubleValue = 100d;
				string strFinalPath = "";
				// For the listed export types the alert names IMAPDestPath as the destination;
				// every other type names strDestFilePath.
				if (iExportType == 7 || iExportType == 8 || iExportType == 9 || iExportType == 12 || iExportType == 13 || iExportType == 16 || iExportType == ExchangeExportType)
				{
					strFinalPath = IMAPDestPath;
				}
				else
				{
					strFinalPath = strDestFilePath;
				}
				NSAlert alert;
				// A stopped export and a finished one differ only in message, title and icon; both
				// alerts get Ok and Cancel buttons.
				if (StopFlag)
				{
					alert = new NSAlert()
					{
						AlertStyle = NSAlertStyle.Informational,
						InformativeText = ConstantsDll.ExportStoppedMessage + strFinalPath,
						Icon = NSImage.ImageNamed(NSImageName.StopProgressFreestandingTemplate),
						MessageText = ConstantsDll.ExportStoppedTitle,
					};
				}
				else
				{
					alert = new NSAlert()
					{
						
						AlertStyle = NSAlertStyle.Informational,
						InformativeText = ConstantsDll.ExportCompletedMessage + strFinalPath,
						Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
						MessageText = ConstantsDll.ExportCompletedTitle,
					};
				}
				alert.AddButton("Ok");
				alert.AddButton("Cancel");
				// Ok is added first, so it returns NSAlertButtonReturn.First; Cancel skips opening
				// the log report.
				var response = alert.RunModal();
                // For this product type a second alert follows once the first is dismissed, before
                // the first alert's answer is acted on.
                if (strProductType == ConstantsDll.Three)
				{
					var complete1 = new NSAlert()
					{
						
						AlertStyle = NSAlertStyle.Informational,
						InformativeText = ConstantsDll.SixEight,
						Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
						MessageText = ConstantsDll.SevenZero
					};
					complete1.RunModal();
				}
				if (response == (int)NSAlertButtonReturn.First)
				{
                    string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    // The log report path is
                    // Desktop/PRODUCTROOTDIR/PRODUCTNAMEDIR/SavingLogFileName, opened through
                    // shell execute with the system's default handler.
                    folderPath = folderPath + "/" + ConstantsDll.PRODUCTROOTDIR + "/" + ConstantsDll.PRODUCTNAMEDIR + "/" + ConstantsDll.SavingLogFileName;
                    Process.Start(new ProcessStartInfo(folderPath) { UseShellExecute = true });
				}
				// The destination is opened for every non-cloud type, whichever button was
				// pressed.
				if (!IsCloudSavingType(iExportType))
				{
					Process.Start(new ProcessStartInfo(strDestFilePath) { UseShellExecute = true });
				}
			}
			catch (Exception ex)
			{
				string strRes = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + strRes + " in VC.OEC.002");
			}
		}

		public void OnExportCompleteInCaseOfError()
		{
			try
			{
				// Runs the same finishing steps as OnExportComplete, except that the log report is
				// always closed as stopped and the alert always shows the error message and the
				// stop icon.
				CompleteSavingLogReport(true);
				ShowXButton();
				BackButton.Enabled = true;
				StopButton.Title = ConstantsDll.FinishButtonTitle;
				if (iBKMode == 2)
				{
					try
					{
						if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Nine)
						{
							StopButton.Cell.BackgroundColor = NSColor.FromRgb(55, 79, 117);
						}
						if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Ten)
						{
							StopButton.Cell.BackgroundColor = NSColor.FromRgb(24, 91, 215);
						}
						if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.TenOne) { StopButton.Cell.BackgroundColor = NSColor.FromRgb(88, 156, 241); }
						var titleColor = NSColor.White;
						var range = new NSRange(0, StopButton.Cell.Title.Length);
						var buttonTitle = new NSMutableAttributedString(StopButton.Cell.Title);
						buttonTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, titleColor, range);
						StopButton.Cell.AttributedTitle = buttonTitle;
					}
					catch (Exception ex)
					{
						string strRes = string.Format(ConstantsDll.One, ex);
                        LogDll.WriteErrorLog(" " + strRes + " in VC.OECICOE.01010140");
					}
				}
				Tab4ProgressBar.DoubleValue = 100d;

				string strFinalPath = "";
				if (iExportType == 7 || iExportType == 8 || iExportType == 9 || iExportType == 12 || iExportType == 13 || iExportType == 16 || iExportType == ExchangeExportType)
				{
					strFinalPath = IMAPDestPath;
				}
				else
				{
					strFinalPath = strDestFilePath;
				}

                var complete = new NSAlert()
				{
					
					AlertStyle = NSAlertStyle.Informational,
					InformativeText = ConstantsDll.ExportErrorMessage + strFinalPath,
					Icon = NSImage.ImageNamed(NSImageName.StopProgressFreestandingTemplate),
					MessageText = ConstantsDll.AlertTitle,
				};
				complete.AddButton("Ok");
				complete.AddButton("Cancel");
				var response = complete.RunModal();
                if (strProductType == ConstantsDll.Three)
				{
					var complete1 = new NSAlert()
					{
						
						AlertStyle = NSAlertStyle.Informational,
						InformativeText = ConstantsDll.SixEight,
						Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
						MessageText = ConstantsDll.SevenZero
					};
					complete1.RunModal();
				}
				if (response == (int)NSAlertButtonReturn.First)
				{
                    string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    folderPath = folderPath + "/" + ConstantsDll.PRODUCTROOTDIR + "/" + ConstantsDll.PRODUCTNAMEDIR + "/" + ConstantsDll.SavingLogFileName;
                    Process.Start(folderPath);
				}

				if (!IsCloudSavingType(iExportType))
				{
					Process.Start(strDestFilePath);
					// Also passes strDestFilePathTab3 to the open command: a null value becomes an
					// empty string, and each double quote gets a backslash inside the quoted
					// argument.
					Process.Start("open", "\"" + (strDestFilePathTab3 ?? "").Replace("\"", "\\\"") + "\"");
				}

			}
			catch (Exception ex)
			{
				string strRes = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + strRes + " in VC.OECICOE.002");
			}

		}

		public void Tab1ShowBusyCursor()
		{
			try
			{
				// The indicator is made visible before it animates; the hide method stops the
				// animation before hiding it.
				Tab1BusyCursor.Hidden = false;
				Tab1BusyCursor.StartAnimation(this);
			}
			catch (Exception ex)
			{
                string strRes = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + strRes + " in Tab1ShowBusyCursor func");
			}
		}

		public void Tab1HideBusyCursor()
		{
			try
			{
				Tab1BusyCursor.StopAnimation(this);
				Tab1BusyCursor.Hidden = true;
			}
			catch (Exception ex)
			{
                string strRes = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + strRes + " in Tab1HideBusyCursor func");
			}
		}

		public void ShowFirstProgressBar()
		{
			try
			{
				// This follows the same show-then-animate order as the Tab1 indicator.
				FirstProgressBar.Hidden = false;
				FirstProgressBar.StartAnimation(this);
			}
			catch (Exception ex)
			{
                string strRes = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + strRes + " in VC.SPB01");
			}
		}

		public void HideFirstProgressBar()
		{
			try
			{
				FirstProgressBar.StopAnimation(this);
				FirstProgressBar.Hidden = true;
			}
			catch (Exception ex)
			{
                string strRes = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + strRes + " in VC.HPB01");
			}
		}

		public void ThreadInitialization()
		{
			try
			{
				// Zeroes the counters and empties the lists behind the Tab4 table before a new
				// run, so the status refreshes start from no rows; IMAPAppendAlertReturnFlag and
				// SkipFile also return to their starting values.
				ConstantsDll.iFileCount = 0;
				iFileCountForDispaly = 0;
				ConstantsDll.TotMailCountList.Clear();
				TotExportedCountList.Clear();
				ExportedStatusList.Clear();
				ConstantsDll.iTotalMailCount = 0;
				ConstantsDll.iExportedMailCount = 0;
				IMAPAppendAlertReturnFlag = 0;
				SkipFile = false;
			}
			catch (Exception ex)
			{
                string strRes = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + strRes + " in VC.TI01");
			}
		}

		public void BringWindowFront()
		{
			// Passing true activates the app even while another app is frontmost.
			NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
		}
  }
}
