/*
 * Manages the input list on the first tab and a few confirmation prompts, and releases the view's
 * outlets. Added folder paths are stored in two lists that are kept in step: inputList holds each
 * path with "_D" appended, and Tab1DataSourceObj.Tab1TableList holds a Tab1Table row built from
 * the plain path. Adding, removing and clearing change both lists and then rebind and reload
 * Tab1Table, because removal uses the same row index in both. The stop and exit prompts only set
 * the shared fields Tab2StopFlag and exitFlag. ReleaseDesignerOutlets disposes every outlet and
 * sets it to null, so none of the handlers can run after it.
 */
using System;
using AppKit;
using Foundation;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Opens a panel that lets the user pick one or more directories, but not files, and
		/// appends each new one to both input lists. Any exception is logged and shown in a warning
		/// alert instead of being thrown.
		/// </summary>
		[Action("Tab1AddFolderClick:")]
		private void Tab1AddFolderClick(NSObject sender)
		{
            try
            {
                
                // A new open panel is set up each time the button is clicked, so no choices carry
                // over from a previous pick.
                NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
               
                openPanel.CanChooseFiles = false;
                openPanel.AllowsMultipleSelection = true;
                openPanel.CanChooseDirectories = true;

                // RunModal returns 1 when the user confirms the panel. Cancelling returns another
                // value and leaves both lists and the table as they were.
                if(openPanel.RunModal() == 1)
                {
                    var urls = openPanel.Urls;
                 
                    foreach(var itemUrl in urls)
                    {
                      
                        // actPath keeps the plain path for the table row, while strFile gets the
                        // suffix that goes into inputList. For example, picking "/a/b" stores
                        // "/a/b_D" in inputList and shows "/a/b" in the table.
                        string strFile = itemUrl.Path;
                        string actPath = strFile;
                        strFile = strFile + "_D";
                        // The lookup uses the suffixed string, so a path is added to both lists or
                        // to neither. This keeps the two lists the same length and index-aligned.
                        if(FindFileInInputList(strFile) == false)
                        {
                            inputList.Add(strFile);
                            Tab1DataSourceObj.Tab1TableList.Add(new Tab1Table(actPath));
                            
                        }
                       
                    }
                    // The data source is rebound and a new delegate is built around the same data
                    // source object before reloading, so the table shows the updated rows. This is
                    // the same sequence the remove handlers use.
                    Tab1Table.DataSource = Tab1DataSourceObj;
                    Tab1Table.Delegate = new Tab1TableDelegate(Tab1DataSourceObj);
                    Tab1Table.ReloadData();
                }

            }
            catch (NullReferenceException ex)
            {
                // Each catch formats the exception with ConstantsDll.One and logs it with its own
                // tag (01, 02 or 03), so the log shows which exception type was caught. The
                // specific types come before Exception because C# uses the first catch clause that
                // matches.
                var msg = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + msg + " in Tab1AddFolderClick01 func");
                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = msg,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };

                alert.RunModal();
            }

            catch (ArgumentNullException ex)
            {
                var msg = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + msg + " in Tab1AddFolderClick02 func");
                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = msg,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };

                alert.RunModal();
            }
            catch (Exception ex)
            {
                var msg = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + msg + " in Tab1AddFolderClick03 func");
                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = msg,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };

                alert.RunModal();
            }
        }
		/// <summary>
		/// Empties both input lists and refreshes the table. This works even when the lists are
		/// already empty.
		/// </summary>
		[Action("Tab1RemoveAllClick:")]
		private void Tab1RemoveAllClick(NSObject sender)
		{
            try
            {
                // The table rows are cleared and the table reloaded before inputList is cleared.
                // If an exception happens in between, inputList still holds its entries while the
                // table is empty.
                Tab1DataSourceObj.Tab1TableList.Clear();
                Tab1Table.DataSource = Tab1DataSourceObj;
                Tab1Table.Delegate = new Tab1TableDelegate(Tab1DataSourceObj);
                Tab1Table.ReloadData();
                inputList.Clear();
            }
            catch (Exception ex)
            {
                var msg = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + msg + " in Tab1RemoveAllClick func");
                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = msg,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };

                alert.RunModal();
            }
        }
		/// <summary>
		/// Removes the selected rows from both input lists. Indices are adjusted as items shift, so
		/// each originally selected row is the one removed.
		/// </summary>
		[Action("Tab1RemoveClick:")]
		private void Tab1RemoveClick(NSObject sender)
		{
            try
            {
                var selectedRows = Tab1Table.SelectedRows;
                // With no selection, it warns the user and returns before changing either list.
                if(selectedRows.Count == 0)
                {
                    var alert = new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        MessageText = "You have not selected any files or folders.",
                        Icon = NSImage.ImageNamed(NSImageName.Caution)
                    };

                    alert.RunModal();
                    return;
                }
                var count = 0;
                // An NSIndexSet enumerates its indices in ascending order, and each earlier
                // removal moves later items down by one, which count makes up for. For example,
                // with rows {1, 3} selected: remove index 1, count becomes 1, then remove 3 - 1 =
                // 2, which was originally row 3.
                foreach(var idx in selectedRows)
                {
                    // inputList and the table list are shortened at the same index, so they must
                    // already be aligned. Otherwise the wrong path, or an out-of-range index, is
                    // hit.
                    inputList.RemoveAt((int)idx - count);
                    Tab1DataSourceObj.Tab1TableList.RemoveAt((int)idx - count);
                    count++;

                }
                // The table is rebound and reloaded so that the deselected, shifted rows display
                // correctly.
                Tab1Table.DataSource = Tab1DataSourceObj;
                Tab1Table.Delegate = new Tab1TableDelegate(Tab1DataSourceObj);
                Tab1Table.ReloadData();
            }
            catch(Exception ex)
            {
                var msg = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(" " + msg + " in Tab1RemoveClick func");
                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = msg,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };

                alert.RunModal();
            }
        }
		/// <summary>
		/// Asks the user to confirm a stop. Confirming sets Tab2StopFlag to 1; choosing Cancel
		/// leaves the flag unchanged. Nothing else is stopped here.
		/// </summary>
		[Action("Tab2StopButtonClick:")]
		private void Tab2StopButtonClick(NSObject sender)
		{
            var alert3 = new NSAlert
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = "Are you sure, you want to stop ?",
                Icon = NSImage.ImageNamed(NSImageName.Caution),
                MessageText = ConstantsDll.AlertTitle
            };
            alert3.AddButton("Ok");
            alert3.AddButton("Cancel");

            var ret = alert3.RunModal();

            // "Ok" was added first, so it maps to NSAlertButtonReturn.First.
            if (ret == (int)NSAlertButtonReturn.First)
            {
                Tab2StopFlag = 1;
            }
        }

		/// <summary>
		/// This only acts when the CSV export type is selected. SingleCSV is enabled only while
		/// Tab4DefaultFolder is unchecked. Other export types leave SingleCSV as it is.
		/// </summary>
		[Action("Tab4DefaultFolderClick:")]
		private void Tab4DefaultFolderClick(NSObject sender)
		{
            // Compares the popup's selected title with ConstantsDll.ExportTitleCsv. The choice
            // depends on that title text, not on the item's index.
            var exptype = this.PopupExportType.SelectedItem.Title;
            if(exptype == ConstantsDll.ExportTitleCsv) //CSV
            {
            if(this.Tab4DefaultFolder.State == NSCellStateValue.Off)
            {
                this.SingleCSV.Enabled = true;
            }
            else
            {
                this.SingleCSV.Enabled = false;
            }
            }
        }

		/// <summary>
		///     This is a general purpose exit confirmation function
		///     that asks user for a confirm.
		/// </summary>
		private bool ConfirmExit()
        {
            // "No" is added first, so the first button means staying in the application. Any other
            // response, including the "Exit" button, counts as confirming the exit.
            var alert = new NSAlert
            {
                MessageText = "Exit Application",
                InformativeText = "Are you sure, you want to exit the application?",
                AlertStyle = NSAlertStyle.Warning,
                Icon = NSImage.ImageNamed(NSImageName.Caution)
            };

            alert.AddButton("No");
            alert.AddButton("Exit");

            var retv = alert.RunModal();
            if(retv == (int)NSAlertButtonReturn.First)
            {
                // exitFlag always matches the return value, so callers can read either one.
                exitFlag = false;
                return false;
            }
            else
            {
                exitFlag = true;
                return true;
            }
        }

		/// <summary>
		/// Static readonly, so a single Message instance is created once and shared by every
		/// ViewController.
		/// </summary>
		private static readonly Message ExchangeSavedMarker = new Message();
		/// <summary>
		/// A plain object, one per class, of the usual kind used as a lock target. Any lock taken
		/// on it is shared across all ViewController instances.
		/// </summary>
		private static readonly object _internetGate = new object();

		/// <summary>
		/// Disposes each outlet and sets the field to null. The null checks mean outlets that were
		/// never connected are skipped, and a second call does nothing. After this runs, the action
		/// handlers above would throw NullReferenceException if they were invoked.
		/// </summary>
		private void ReleaseDesignerOutlets ()
		{
			if (ActLic != null) {
				ActLic.Dispose ();
				ActLic = null;
			}

			if (BackButton != null) {
				BackButton.Dispose ();
				BackButton = null;
			}

			if (CheckPST1 != null) {
				CheckPST1.Dispose ();
				CheckPST1 = null;
			}

			if (CheckPst2 != null) {
				CheckPst2.Dispose ();
				CheckPst2 = null;
			}

			if (CheckPST3 != null) {
				CheckPST3.Dispose ();
				CheckPST3 = null;
			}

			if (ComboExportType != null) {
				ComboExportType.Dispose ();
				ComboExportType = null;
			}

			if (ComboNameCon != null) {
				ComboNameCon.Dispose ();
				ComboNameCon = null;
			}

			if (DateRange != null) {
				DateRange.Dispose ();
				DateRange = null;
			}

			if (DestPathField != null) {
				DestPathField.Dispose ();
				DestPathField = null;
			}

			if (EDate != null) {
				EDate.Dispose ();
				EDate = null;
			}

			if (EDateLabel != null) {
				EDateLabel.Dispose ();
				EDateLabel = null;
			}

			if (EMonth != null) {
				EMonth.Dispose ();
				EMonth = null;
			}

			if (EYear != null) {
				EYear.Dispose ();
				EYear = null;
			}

			// Controls are released in one fixed order. No outlet here is read after another one
			// has been disposed, so the order carries no dependency.
			if (FirstProgressBar != null) {
				FirstProgressBar.Dispose ();
				FirstProgressBar = null;
			}

			if (GmailOAuthImageButton != null) {
				GmailOAuthImageButton.Dispose ();
				GmailOAuthImageButton = null;
			}

			if (ImapHelpButton != null) {
				ImapHelpButton.Dispose ();
				ImapHelpButton = null;
			}

			if (NextButton != null) {
				NextButton.Dispose ();
				NextButton = null;
			}

			if (PopupCellExportType != null) {
				PopupCellExportType.Dispose ();
				PopupCellExportType = null;
			}

			if (PopupExportType != null) {
				PopupExportType.Dispose ();
				PopupExportType = null;
			}

			if (PopupNameCon != null) {
				PopupNameCon.Dispose ();
				PopupNameCon = null;
			}

			if (ProdNameLabelText1 != null) {
				ProdNameLabelText1.Dispose ();
				ProdNameLabelText1 = null;
			}

			if (ProdNameLabelText2 != null) {
				ProdNameLabelText2.Dispose ();
				ProdNameLabelText2 = null;
			}

			if (SDate != null) {
				SDate.Dispose ();
				SDate = null;
			}

			if (SDLabel != null) {
				SDLabel.Dispose ();
				SDLabel = null;
			}

			if (SingleCSV != null) {
				SingleCSV.Dispose ();
				SingleCSV = null;
			}

			if (SMonth != null) {
				SMonth.Dispose ();
				SMonth = null;
			}

			if (StopButton != null) {
				StopButton.Dispose ();
				StopButton = null;
			}

			if (SYear != null) {
				SYear.Dispose ();
				SYear = null;
			}

			if (Tab1 != null) {
				Tab1.Dispose ();
				Tab1 = null;
			}

			if (Tab1AddFiles != null) {
				Tab1AddFiles.Dispose ();
				Tab1AddFiles = null;
			}

			if (Tab1AddFolder != null) {
				Tab1AddFolder.Dispose ();
				Tab1AddFolder = null;
			}

			if (Tab1BusyCursor != null) {
				Tab1BusyCursor.Dispose ();
				Tab1BusyCursor = null;
			}

			if (Tab1Remove != null) {
				Tab1Remove.Dispose ();
				Tab1Remove = null;
			}

			if (Tab1RemoveAll != null) {
				Tab1RemoveAll.Dispose ();
				Tab1RemoveAll = null;
			}

			// Tab1Table is the table the Tab1 handlers rebind and reload. Once it is null here,
			// those handlers can no longer reach it.
			if (Tab1Table != null) {
				Tab1Table.Dispose ();
				Tab1Table = null;
			}

			if (Tab1TableColumn1 != null) {
				Tab1TableColumn1.Dispose ();
				Tab1TableColumn1 = null;
			}

			if (Tab2 != null) {
				Tab2.Dispose ();
				Tab2 = null;
			}

			if (Tab2StopButton != null) {
				Tab2StopButton.Dispose ();
				Tab2StopButton = null;
			}

			if (Tab2Table != null) {
				Tab2Table.Dispose ();
				Tab2Table = null;
			}

			if (Tab2TableColumn1 != null) {
				Tab2TableColumn1.Dispose ();
				Tab2TableColumn1 = null;
			}

			if (Tab2WaitCursor != null) {
				Tab2WaitCursor.Dispose ();
				Tab2WaitCursor = null;
			}

			if (Tab2WaitMessage != null) {
				Tab2WaitMessage.Dispose ();
				Tab2WaitMessage = null;
			}

			if (Tab2WaitMessage2 != null) {
				Tab2WaitMessage2.Dispose ();
				Tab2WaitMessage2 = null;
			}

			if (Tab3 != null) {
				Tab3.Dispose ();
				Tab3 = null;
			}

			if (Tab3Box2 != null) {
				Tab3Box2.Dispose ();
				Tab3Box2 = null;
			}

			if (Tab3Box2DestBrowseButton != null) {
				Tab3Box2DestBrowseButton.Dispose ();
				Tab3Box2DestBrowseButton = null;
			}

			if (Tab3Box2DestEdit != null) {
				Tab3Box2DestEdit.Dispose ();
				Tab3Box2DestEdit = null;
			}

			if (Tab3Box2DestText != null) {
				Tab3Box2DestText.Dispose ();
				Tab3Box2DestText = null;
			}

			if (Tab3Box2THelp != null) {
				Tab3Box2THelp.Dispose ();
				Tab3Box2THelp = null;
			}

			if (Tab3Box3 != null) {
				Tab3Box3.Dispose ();
				Tab3Box3 = null;
			}

			if (Tab3Box3C1 != null) {
				Tab3Box3C1.Dispose ();
				Tab3Box3C1 = null;
			}

			if (Tab3Box3C2 != null) {
				Tab3Box3C2.Dispose ();
				Tab3Box3C2 = null;
			}

			if (Tab3Box3Text != null) {
				Tab3Box3Text.Dispose ();
				Tab3Box3Text = null;
			}

			if (Tab3Box4 != null) {
				Tab3Box4.Dispose ();
				Tab3Box4 = null;
			}

			if (Tab3Box4Check != null) {
				Tab3Box4Check.Dispose ();
				Tab3Box4Check = null;
			}

			if (Tab3Box4EditEmail != null) {
				Tab3Box4EditEmail.Dispose ();
				Tab3Box4EditEmail = null;
			}

			if (Tab3Box4EditHost != null) {
				Tab3Box4EditHost.Dispose ();
				Tab3Box4EditHost = null;
			}

			if (Tab3Box4EditPass != null) {
				Tab3Box4EditPass.Dispose ();
				Tab3Box4EditPass = null;
			}

			if (Tab3Box4EditPassword != null) {
				Tab3Box4EditPassword.Dispose ();
				Tab3Box4EditPassword = null;
			}

			if (Tab3Box4EditPort != null) {
				Tab3Box4EditPort.Dispose ();
				Tab3Box4EditPort = null;
			}

			if (Tab3Box4TeaxPass != null) {
				Tab3Box4TeaxPass.Dispose ();
				Tab3Box4TeaxPass = null;
			}

			if (Tab3Box4Text != null) {
				Tab3Box4Text.Dispose ();
				Tab3Box4Text = null;
			}

			if (Tab3Box4TextEmail != null) {
				Tab3Box4TextEmail.Dispose ();
				Tab3Box4TextEmail = null;
			}

			if (Tab3Box4TextHost != null) {
				Tab3Box4TextHost.Dispose ();
				Tab3Box4TextHost = null;
			}

			if (Tab3Box4TextPort != null) {
				Tab3Box4TextPort.Dispose ();
				Tab3Box4TextPort = null;
			}

			if (Tab4 != null) {
				Tab4.Dispose ();
				Tab4 = null;
			}

			if (Tab4DefaultFolder != null) {
				Tab4DefaultFolder.Dispose ();
				Tab4DefaultFolder = null;
			}

			if (Tab4FileCount != null) {
				Tab4FileCount.Dispose ();
				Tab4FileCount = null;
			}

			if (Tab4ProgressBar != null) {
				Tab4ProgressBar.Dispose ();
				Tab4ProgressBar = null;
			}

			if (Tab4Table != null) {
				Tab4Table.Dispose ();
				Tab4Table = null;
			}

			if (Tab4TableColumn1 != null) {
				Tab4TableColumn1.Dispose ();
				Tab4TableColumn1 = null;
			}

			if (Tab4TableColumn2 != null) {
				Tab4TableColumn2.Dispose ();
				Tab4TableColumn2 = null;
			}

			if (Tab4TableColumn3 != null) {
				Tab4TableColumn3.Dispose ();
				Tab4TableColumn3 = null;
			}

			if (Tab4TableColumn4 != null) {
				Tab4TableColumn4.Dispose ();
				Tab4TableColumn4 = null;
			}

			// TabView is disposed after the controls on its tabs. Each field is still checked on
			// its own, so a missing tab does not stop the rest from being released.
			if (TabView != null) {
				TabView.Dispose ();
				TabView = null;
			}

			if (PDFAtt != null) {
				PDFAtt.Dispose ();
				PDFAtt = null;
			}

			if (PDFAttLabel != null) {
				PDFAttLabel.Dispose ();
				PDFAttLabel = null;
			}

			if (ExImage != null) {
				ExImage.Dispose ();
				ExImage = null;
			}

			if (ExImageLabel != null) {
				ExImageLabel.Dispose ();
				ExImageLabel = null;
			}

			if (DateTypeR != null) {
				DateTypeR.Dispose ();
				DateTypeR = null;
			}

			if (DateTypeS != null) {
				DateTypeS.Dispose ();
				DateTypeS = null;
			}

			if (ExDomainCheckAdmin != null) {
				ExDomainCheckAdmin.Dispose ();
				ExDomainCheckAdmin = null;
			}

			if (ExDomainCheckCert != null) {
				ExDomainCheckCert.Dispose ();
				ExDomainCheckCert = null;
			}

			if (ExDomainEdit != null) {
				ExDomainEdit.Dispose ();
				ExDomainEdit = null;
			}

			if (ExDomainLabel != null) {
				ExDomainLabel.Dispose ();
				ExDomainLabel = null;
			}

			if (GmailOAuthCheck != null) {
				GmailOAuthCheck.Dispose ();
				GmailOAuthCheck = null;
			}

			if (GmailOAuthHelpText != null) {
				GmailOAuthHelpText.Dispose ();
				GmailOAuthHelpText = null;
			}

			if (ImapHelpText != null) {
				ImapHelpText.Dispose ();
				ImapHelpText = null;
			}

			if (Tab31 != null) {
				Tab31.Dispose ();
				Tab31 = null;
			}

			if (Tab31Check1 != null) {
				Tab31Check1.Dispose ();
				Tab31Check1 = null;
			}

			if (Tab31Check1BccCheck != null) {
				Tab31Check1BccCheck.Dispose ();
				Tab31Check1BccCheck = null;
			}

			if (Tab31Check1BccText != null) {
				Tab31Check1BccText.Dispose ();
				Tab31Check1BccText = null;
			}

			if (Tab31Check1CcCheck != null) {
				Tab31Check1CcCheck.Dispose ();
				Tab31Check1CcCheck = null;
			}

			if (Tab31Check1CcText != null) {
				Tab31Check1CcText.Dispose ();
				Tab31Check1CcText = null;
			}

			if (Tab31Check1ExAttCheck != null) {
				Tab31Check1ExAttCheck.Dispose ();
				Tab31Check1ExAttCheck = null;
			}

			if (Tab31Check1ExEmFolCheck != null) {
				Tab31Check1ExEmFolCheck.Dispose ();
				Tab31Check1ExEmFolCheck = null;
			}

			if (Tab31Check1ExFolCheck != null) {
				Tab31Check1ExFolCheck.Dispose ();
				Tab31Check1ExFolCheck = null;
			}

			if (Tab31Check1ExFolText != null) {
				Tab31Check1ExFolText.Dispose ();
				Tab31Check1ExFolText = null;
			}

			if (Tab31Check1FromCheck != null) {
				Tab31Check1FromCheck.Dispose ();
				Tab31Check1FromCheck = null;
			}

			if (Tab31Check1FromText != null) {
				Tab31Check1FromText.Dispose ();
				Tab31Check1FromText = null;
			}

			if (Tab31Check1InAttCheck != null) {
				Tab31Check1InAttCheck.Dispose ();
				Tab31Check1InAttCheck = null;
			}

			if (Tab31Check1SubCheck != null) {
				Tab31Check1SubCheck.Dispose ();
				Tab31Check1SubCheck = null;
			}

			if (Tab31Check1SubText != null) {
				Tab31Check1SubText.Dispose ();
				Tab31Check1SubText = null;
			}

			if (Tab31Check1ToCheck != null) {
				Tab31Check1ToCheck.Dispose ();
				Tab31Check1ToCheck = null;
			}

			if (Tab31Check1ToText != null) {
				Tab31Check1ToText.Dispose ();
				Tab31Check1ToText = null;
			}

			if (SavingTime != null) {
				SavingTime.Dispose ();
				SavingTime = null;
			}
			// FailedMsg is the last outlet released; if this method throws partway through, the
			// fields after that point stay set.
			if (FailedMsg != null) {
				FailedMsg.Dispose ();
				FailedMsg = null;
			}
		}
	}
}
