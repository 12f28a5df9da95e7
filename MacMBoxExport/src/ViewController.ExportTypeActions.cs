/*
 * Handles several actions of the main view controller. Changing the export type reconfigures the
 * destination, option and account controls. Three date actions keep the start day within the
 * chosen month. The stop button either cancels a run or opens the log, the support button opens a
 * URL, and the add-files action fills the input list. The export-type action first resets shared
 * controls to one baseline, then a branch keyed on the popup title reveals its own set, and a
 * final pass fixes the destination path and the PDF extras. The date actions share the SYear,
 * SMonth and SDate popups, and most actions send exceptions to the error log instead of letting
 * them escape.
 */
using System;
using System.Diagnostics;
using System.IO;
using AppKit;
using Foundation;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Rebuilds the export options each time the export type popup changes. Every call starts
        /// from the same baseline, so the result does not depend on the previous choice, except for
        /// PopupNameCon: the baseline never touches it and only some branches set it. Branches
        /// compare the selected title with string constants. A title that matches none of them
        /// falls to the final else, which shows PopupNameCon and Tab3Box3Text.
        /// </summary>
        [Action ("PopupExportTypeClick:")]
		private void PopupExportTypeClick (Foundation.NSObject sender){
			try {
				// Baseline: the file destination box is visible and the account box hidden. The
				// account-based branches below hide the destination box again.
				Tab3Box2.Hidden = false;
				Tab3Box2DestText.Hidden = false;
				Tab3Box2DestEdit.Hidden = false;
				Tab3Box2DestBrowseButton.Hidden = false;
				Tab3Box3C2.Hidden = false;
				Tab3Box3Text.Hidden = true;
				Tab3Box4.Hidden = true;

				// PST checkboxes start disabled and hidden; only the PST branch turns them back
				// on.
				CheckPST1.Enabled = false;
				CheckPst2.Enabled = false;
				CheckPST3.Enabled = false;
				CheckPST1.Hidden = true;
				CheckPst2.Hidden = true;
				CheckPST3.Hidden = true;

				Tab3Box4EditEmail.Hidden = true;
				Tab3Box4EditPassword.Hidden = true;
				Tab3Box4TeaxPass.Hidden = true;
				Tab3Box4TextEmail.Hidden = true;
				Tab3Box4Text.Hidden = true;
                ResetGmailAndExchangeControls();
                ApplyTab31State();
                // The host field gets literal text here; the IMAP branch clears it to empty so its
                // placeholder shows instead.
                Tab3Box4EditHost.StringValue = "Host";
				// Re-enabled on every type change, because SingleCSVClick may have disabled it;
				// the CSV branch below relies on it being enabled at this point.
				Tab4DefaultFolder.Enabled = true;
				SingleCSV.Hidden = true;
				ExImage.Hidden = true;
				ExImageLabel.Hidden = true;
				PDFAtt.Hidden = true;
				PDFAttLabel.Hidden = true;

				// iBKMode 1 picks black label text and any other value picks white. Several
				// account branches below then override the host and port labels to light gray.
				if (iBKMode == 1) {
					Tab3Box4TextPort.TextColor = NSColor.Black;
					Tab3Box4TextHost.TextColor = NSColor.Black;
				} else {
					Tab3Box4TextPort.TextColor = NSColor.White;
					Tab3Box4TextHost.TextColor = NSColor.White;
				}

				if (iBKMode == 1) {
					Tab3Box3Text.TextColor = NSColor.Black;
				} else {
					Tab3Box3Text.TextColor = NSColor.White;
				}

				// Placeholders and the email tooltips are cleared so hints set by the IMAP or
				// Exchange branches on an earlier change do not linger.
				Tab3Box4EditHost.PlaceholderString = "";
				Tab3Box4EditEmail.PlaceholderString = "";
				Tab3Box4EditPassword.PlaceholderString = "enter password";
				Tab3Box4EditEmail.ToolTip = "";
				Tab3Box4TextEmail.ToolTip = "";

				if (PopupExportType.SelectedItem.Title == "PST") {
					CheckPST1.Enabled = true;
					CheckPst2.Enabled = true;
					CheckPST3.Enabled = true;
					CheckPST1.Hidden = false;
					CheckPst2.Hidden = false;
					CheckPST3.Hidden = false;
					Tab3Box3Text.Hidden = true;
					PopupNameCon.Hidden = true;
				} else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleCsv) {
					Tab3Box3Text.Hidden = true;
					PopupNameCon.Hidden = true;
					SDLabel.TextColor = NSColor.LightGray;
					EDateLabel.TextColor = NSColor.LightGray;
					SingleCSV.Hidden = false;

                    // Since the baseline just enabled Tab4DefaultFolder, this outer test always
                    // passes here and only its State decides. On disables SingleCSV and Off
                    // enables it. SingleCSVClick enforces the same exclusion from the other side.
                    if (Tab4DefaultFolder.Enabled) {
                        if (Tab4DefaultFolder.State == NSCellStateValue.On) {
                            SingleCSV.Enabled = false;
                        }
                        else {
                            SingleCSV.Enabled = true;
                        }
                    }
                    else {
                        SingleCSV.Enabled = true;
                    }

				} else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleThunderbird || PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleThunderbirdProfile) {
					Tab3Box3Text.Hidden = true;
					PopupNameCon.Hidden = true;
				} else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleImap) {
					Tab3Box2.Hidden = true;
					Tab3Box2DestText.Hidden = true;
					Tab3Box2DestEdit.Hidden = true;
					Tab3Box2DestBrowseButton.Hidden = true;
					Tab3Box3C2.Hidden = true;
					Tab3Box3Text.Hidden = true;
					Tab3Box4.Hidden = false;
					Tab3Box4Text.Hidden = false;
					Tab3Box4Text.StringValue = "Enter IMAP details";
					Tab3Box4EditEmail.PlaceholderString = "user@example.com";
					Tab3Box4TextHost.ToolTip = "Enter the hostname or IP address of your email provider's IMAP server. For example: imap.gmail.com or mail.example.com";
					Tab3Box4EditHost.ToolTip = "Enter the hostname or IP address of your email provider's IMAP server. For example: imap.gmail.com or mail.example.com";
					Tab3Box4EditHost.PlaceholderString = "imap.doamin.com";
					Tab3Box4EditEmail.Hidden = false;
					Tab3Box4EditPassword.Hidden = false;
					Tab3Box4TeaxPass.Hidden = false;
					Tab3Box4TextEmail.Hidden = false;
					Tab3Box4TextHost.Hidden = false;
					Tab3Box4EditHost.Hidden = false;
					Tab3Box4TextPort.Hidden = false;
					Tab3Box4EditPort.Hidden = false;
					Tab4DefaultFolder.Enabled = true;
					Tab3Box4TextHost.Enabled = true;
					Tab3Box4EditHost.Enabled = true;
					Tab3Box4TextPort.Enabled = true;
					Tab3Box4EditPort.Enabled = true;

					Tab3Box4EditHost.StringValue = "";
				} else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleGmail) {
					Tab3Box2.Hidden = true;
					Tab3Box2DestText.Hidden = true;
					Tab3Box2DestEdit.Hidden = true;
					Tab3Box2DestBrowseButton.Hidden = true;
					Tab3Box3C2.Hidden = true;
					Tab3Box3Text.Hidden = true;
					Tab3Box4.Hidden = false;
					Tab3Box4Text.Hidden = false;
					Tab3Box4Text.StringValue = "Enter Gmail account details";
					Tab3Box4EditEmail.Hidden = false;
					Tab3Box4EditPassword.Hidden = false;
					Tab3Box4TeaxPass.Hidden = false;
					Tab3Box4TextEmail.Hidden = false;
					Tab3Box4EditEmail.PlaceholderString = "user@gmail.com";
					Tab3Box4TextHost.Hidden = true;
					Tab3Box4EditHost.Hidden = true;
					Tab3Box4TextPort.Hidden = true;
					Tab3Box4EditPort.Hidden = true;
					Tab3Box4TextPort.TextColor = NSColor.LightGray;
					Tab3Box4TextHost.TextColor = NSColor.LightGray;
					Tab4DefaultFolder.Enabled = true;
                    ShowGmailOAuthControls();
				} else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleYahoo) {
					Tab3Box2.Hidden = true;
					Tab3Box2DestText.Hidden = true;
					Tab3Box2DestEdit.Hidden = true;
					Tab3Box2DestBrowseButton.Hidden = true;
					Tab3Box3C2.Hidden = true;
					Tab3Box3Text.Hidden = true;
					Tab3Box4.Hidden = false;
					Tab3Box4Text.Hidden = false;
					Tab3Box4Text.StringValue = "Enter Yahoo account details";
					Tab3Box4EditEmail.Hidden = false;
					Tab3Box4EditPassword.Hidden = false;
					Tab3Box4TeaxPass.Hidden = false;
					Tab3Box4TextEmail.Hidden = false;
					Tab3Box4TextHost.Hidden = true;
					Tab3Box4EditHost.Hidden = true;
					Tab3Box4TextPort.Hidden = true;
					Tab3Box4EditPort.Hidden = true;
					Tab4DefaultFolder.Enabled = true;
					Tab3Box4EditEmail.PlaceholderString = "user@yahoo.com";
					Tab3Box4TextPort.TextColor = NSColor.LightGray;
					Tab3Box4TextHost.TextColor = NSColor.LightGray;

				} else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleOutlookCom) {
					Tab3Box2.Hidden = true;
					Tab3Box2DestText.Hidden = true;
					Tab3Box2DestEdit.Hidden = true;
					Tab3Box2DestBrowseButton.Hidden = true;
					Tab3Box3C2.Hidden = true;
					Tab3Box3Text.Hidden = true;
					Tab3Box4.Hidden = false;
					Tab3Box4Text.Hidden = false;
					Tab3Box4Text.StringValue = "Enter Outlook account details";
					Tab3Box4EditEmail.Hidden = false;
					Tab3Box4EditPassword.Hidden = true;
					Tab3Box4TeaxPass.Hidden = true;
					Tab3Box4TextEmail.Hidden = false;
					Tab4DefaultFolder.Enabled = true;
					Tab3Box4EditEmail.PlaceholderString = "user@outlook.com";
					Tab3Box4TextHost.Hidden = true;
					Tab3Box4EditHost.Hidden = true;
					Tab3Box4TextPort.Hidden = true;
					Tab3Box4EditPort.Hidden = true;
					Tab3Box4TextPort.TextColor = NSColor.LightGray;
					Tab3Box4TextHost.TextColor = NSColor.LightGray;
				} else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleHotmail) {
					Tab3Box2.Hidden = true;
					Tab3Box2DestText.Hidden = true;
					Tab3Box2DestEdit.Hidden = true;
					Tab3Box2DestBrowseButton.Hidden = true;
					Tab3Box3C2.Hidden = true;
					Tab3Box3Text.Hidden = true;
					Tab3Box4.Hidden = false;
					Tab3Box4Text.Hidden = false;
					Tab3Box4Text.StringValue = "Enter Hotmail account details";
					Tab3Box4EditEmail.Hidden = false;
					Tab3Box4EditPassword.Hidden = true;
					Tab3Box4TeaxPass.Hidden = true;
					Tab3Box4TextEmail.Hidden = false;
					Tab4DefaultFolder.Enabled = true;
					Tab3Box4EditEmail.PlaceholderString = "user@hotmail.com";
					Tab3Box4TextHost.Hidden = true;
					Tab3Box4EditHost.Hidden = true;
					Tab3Box4TextPort.Hidden = true;
					Tab3Box4EditPort.Hidden = true;
					Tab3Box4TextPort.TextColor = NSColor.LightGray;
					Tab3Box4TextHost.TextColor = NSColor.LightGray;
				} else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleOffice365) {
					Tab3Box2.Hidden = true;
					Tab3Box2DestText.Hidden = true;
					Tab3Box2DestEdit.Hidden = true;
					Tab3Box2DestBrowseButton.Hidden = true;
					Tab3Box3C2.Hidden = true;
					Tab3Box3Text.Hidden = true;
					Tab3Box4.Hidden = false;
					Tab3Box4Text.Hidden = false;
					Tab3Box4Text.StringValue = "Enter Office 365 account details";
					Tab3Box4EditEmail.Hidden = false;
					Tab3Box4EditPassword.Hidden = true;
					Tab3Box4TeaxPass.Hidden = true;
					Tab3Box4TextEmail.Hidden = false;
					Tab4DefaultFolder.Enabled = true;
					Tab3Box4EditEmail.PlaceholderString = "user@domain.com";
					Tab3Box4TextHost.Hidden = true;
					Tab3Box4EditHost.Hidden = true;
					Tab3Box4TextPort.Hidden = true;
					Tab3Box4EditPort.Hidden = true;
					Tab3Box4TextPort.TextColor = NSColor.LightGray;
					Tab3Box4TextHost.TextColor = NSColor.LightGray;
				} else if (PopupExportType.SelectedItem.Title == ExchangeServerTitle) {
					Tab3Box2.Hidden = true;
					Tab3Box2DestText.Hidden = true;
					Tab3Box2DestEdit.Hidden = true;
					Tab3Box2DestBrowseButton.Hidden = true;
					Tab3Box3C2.Hidden = true;
					Tab3Box3Text.Hidden = true;
					Tab3Box4.Hidden = false;
					Tab3Box4Text.Hidden = false;
					Tab3Box4Text.StringValue = "Enter Exchange Server details";
					Tab3Box4EditEmail.PlaceholderString = "user or user@domain.com or DOMAIN\\user";
					Tab3Box4EditEmail.ToolTip = "Enter your Exchange username. Examples: john, john@company.com, or COMPANY\\john.";
                    Tab3Box4TextEmail.ToolTip = "Enter your Exchange username. Examples: john, john@company.com, or COMPANY\\john.";
                    ExDomainEdit.PlaceholderString = "Optional";
                    ExDomainEdit.ToolTip = "Optional. Enter the Windows/Active Directory domain if required. Leave blank when using an email address or if no domain is required.";
                    ExDomainLabel.ToolTip = "Optional. Enter the Windows/Active Directory domain if required. Leave blank when using an email address or if no domain is required.";
                    ExDomainCheckAdmin.ToolTip = "Enable to map each selected MBOX file to a different Exchange user mailbox. The administrator account must have Application Impersonation permission.";
					Tab3Box4TextHost.ToolTip = "Enter the Exchange EWS, OWA, ECP, or server URL. Example: https://mail.company.com/EWS/Exchange.asmx";
					Tab3Box4EditHost.ToolTip = "Enter the Exchange EWS, OWA, ECP, or server URL. Example: https://mail.company.com/EWS/Exchange.asmx";
					Tab3Box4EditEmail.Hidden = false;
					Tab3Box4EditPassword.Hidden = false;
					Tab3Box4TeaxPass.Hidden = false;
					Tab3Box4TextEmail.Hidden = false;
					Tab4DefaultFolder.Enabled = true;
                    ShowExchangeControls();
				} else {
					PopupNameCon.Hidden = false;
					Tab3Box3Text.Hidden = false;
				}

				// Destination: the two Thunderbird types look up an install path. Every other type
				// defaults to the desktop, including the account types whose destination field was
				// hidden above.
				if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleThunderbird || PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleThunderbirdProfile) {

					// FindThunderbirdPath returns either the path or the literal "Not Found", and
					// may update TBInstallFlag through the ref argument.
					string thunderbirdPath = Constants.class1Obj.FindThunderbirdPath(ref TBInstallFlag);

					if (thunderbirdPath != "Not Found") {
						strDestFilePathTab3 = thunderbirdPath;
						DestPathField.StringValue = thunderbirdPath;
						Tab3Box2THelp.Hidden = true;
					} else {
						// On "Not Found" the flag is forced to 1, the path is cleared and the help
						// hint is shown. A modal warning then blocks until the user dismisses it.
						TBInstallFlag = 1;
						DestPathField.StringValue = "";
						Tab3Box2THelp.Hidden = false;
						NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.StopProgressTemplate), MessageText = ConstantsDll.TAB3_TB_HELP_TEXT };
						alert.RunModal();
					}
				} else {
					Tab3Box2THelp.Hidden = true;
					strDestFilePathTab3 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
					DestPathField.StringValue = strDestFilePathTab3;
				}

				// PDF extras are handled after the branch chain, so they add to whatever that
				// chain set up rather than replacing it.
				if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitlePdf) {
					ExImage.Hidden = false;
					ExImageLabel.Hidden = false;
					PDFAtt.Hidden = false;
					PDFAttLabel.Hidden = false;
				}
			} catch (Exception ex) {
				// Any failure is logged with a location tag and the action ends quietly, leaving
				// the controls as far as the code got.
				string strExMessage = string.Format(ConstantsDll.One, ex);
				LogDll.WriteErrorLog(" " + strExMessage + " in VC.PUETC.001 ");
			}
		}

        /// <summary>
        /// Clamps the start day after a day is picked. SDate and SYear titles are parsed as
        /// integers with no try block here, so a non-numeric title throws out of the action. The
        /// February test passes for any year divisible by 400, such as 2000, whatever the two
        /// ConstantsDll divisors are; such years are checked against TWNIDL, and other years
        /// against TWEIDL.
        /// </summary>
        [Action ("SDateClick:")]
		private void SDateClick (Foundation.NSObject sender){
			if (SMonth.SelectedItem.Title == ConstantsDll.MonthFebruary) {
				int iYear = int.Parse(SYear.SelectedItem.Title);
				if (((iYear % ConstantsDll.FODL == 0) && !(iYear % ConstantsDll.ONHUDL == 0)) || (iYear % 400 == 0)) {
					// The comparison uses the day shown in the item title, while SelectItem takes
					// an item index, so the limit and the value passed to SelectItem are different
					// kinds of value.
					if (int.Parse(SDate.SelectedItem.Title) > ConstantsDll.TWNIDL)
						SDate.SelectItem(ConstantsDll.TWEIDL);
				} else {
					if (int.Parse(SDate.SelectedItem.Title) > ConstantsDll.TWEIDL)
						SDate.SelectItem(27);
				}
			}
			// Thirty-day months: a day above 30 is replaced by selecting index TWNIDL. The month
			// checks are exclusive, so at most one of them acts.
			if (SMonth.SelectedItem.Title == ConstantsDll.MonthSeptember) {
				if (int.Parse(SDate.SelectedItem.Title) > 30) {
					SDate.SelectItem(ConstantsDll.TWNIDL);
				}
			}
			if (SMonth.SelectedItem.Title == ConstantsDll.MonthApril) {
				if (int.Parse(SDate.SelectedItem.Title) > 30) {
					SDate.SelectItem(ConstantsDll.TWNIDL);
				}
			}
			if (SMonth.SelectedItem.Title == ConstantsDll.MonthJune) {
				if (int.Parse(SDate.SelectedItem.Title) > 30) {
					SDate.SelectItem(ConstantsDll.TWNIDL);
				}
			}
			if (SMonth.SelectedItem.Title == ConstantsDll.MonthNovember) {
				if (int.Parse(SDate.SelectedItem.Title) > 30) {
					SDate.SelectItem(ConstantsDll.TWNIDL);
				}
			}
		}

        /// <summary>
        /// Acts only for CSV exports. Checking SingleCSV disables Tab4DefaultFolder and unchecking
        /// re-enables it; for any other type the click changes nothing here.
        /// </summary>
        [Action ("SingleCSVClick:")]
		private void SingleCSVClick (Foundation.NSObject sender){
			if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleCsv) {
				if (SingleCSV.State == NSCellStateValue.Off) {
					Tab4DefaultFolder.Enabled = true;
					return;
				} else {
					Tab4DefaultFolder.Enabled = false;
				}
			}

		}

        /// <summary>
        /// Applies the same clamping as SDateClick when the month changes. February returns early
        /// whether or not it clamped, so the thirty-day checks are skipped for it. Parsing is
        /// unguarded here as well.
        /// </summary>
        [Action ("SMonthClick:")]
		private void SMonthClick (Foundation.NSObject sender){
			if (SMonth.SelectedItem.Title == ConstantsDll.MonthFebruary) {
				int iYear = int.Parse(SYear.SelectedItem.Title);
				if (((iYear % ConstantsDll.FODL == 0) && !(iYear % ConstantsDll.ONHUDL == 0)) || (iYear % 400 == 0)) {
					if (int.Parse(SDate.SelectedItem.Title) > ConstantsDll.TWNIDL) {
						SDate.SelectItem(ConstantsDll.TWEIDL);
						return;
					}
				} else {
					if (int.Parse(SDate.SelectedItem.Title) > ConstantsDll.TWEIDL) {
						SDate.SelectItem(27);
						return;
					}
				}
				return;
			}
			if (SMonth.SelectedItem.Title == ConstantsDll.MonthSeptember) {
				if (int.Parse(SDate.SelectedItem.Title) > 30) {
					SDate.SelectItem(ConstantsDll.TWNIDL);
				}
			}
			if (SMonth.SelectedItem.Title == ConstantsDll.MonthApril) {
				if (int.Parse(SDate.SelectedItem.Title) > 30) {
					SDate.SelectItem(ConstantsDll.TWNIDL);
				}
			}
			if (SMonth.SelectedItem.Title == ConstantsDll.MonthJune) {
				if (int.Parse(SDate.SelectedItem.Title) > 30) {
					SDate.SelectItem(ConstantsDll.TWNIDL);
				}
			}
			if (SMonth.SelectedItem.Title == ConstantsDll.MonthNovember) {
				if (int.Parse(SDate.SelectedItem.Title) > 30) {
					SDate.SelectItem(ConstantsDll.TWNIDL);
				}
			}
		}

        /// <summary>
        /// The button title decides the role. During a run it reads Stop and asks for confirmation;
        /// afterwards it carries FinishButtonTitle and opens the saved log. Any other title does
        /// nothing.
        /// </summary>
        [Action ("StopButtonClick:")]
		private void StopButtonClick (Foundation.NSObject sender){
			try {
				if (StopButton.Title == "Stop") {
					NSAlert alertCA = new NSAlert() {
						AlertStyle = NSAlertStyle.Informational,
						InformativeText = "Are you sure, you want to stop ?",
						Icon = NSImage.ImageNamed(NSImageName.StopProgressTemplate),
						MessageText = ConstantsDll.AlertTitle
					};
					alertCA.AddButton("Ok");
					alertCA.AddButton("Cancel");
					// Ok was added first, so First means the user confirmed. Only then is StopFlag
					// set; this method stops nothing else directly.
					if (alertCA.RunModal() == (int)NSAlertButtonReturn.First) {
						StopFlag = true;
					}
				} else if (StopButton.Title == ConstantsDll.FinishButtonTitle) {
					string strpath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

					// Builds the log path as
					// Desktop/PRODUCTROOTDIR/PRODUCTNAMEDIR/SavingLogFileName. UseShellExecute
					// lets the system open the file with its default application.
					strpath = strpath + "/" + ConstantsDll.PRODUCTROOTDIR + "/" + ConstantsDll.PRODUCTNAMEDIR + "/" + ConstantsDll.SavingLogFileName;
					Process.Start(new ProcessStartInfo(strpath) { UseShellExecute = true });
				}
			} catch (Exception ex) {
				string strExMessage = string.Format(ConstantsDll.One, ex);
				LogDll.WriteErrorLog(" " + strExMessage + " in StopButtonClick func");
			}
		}

        /// <summary>
        /// Opens SUPPORTURL through the shell. Failures go to Log rather than to the LogDll used
        /// elsewhere in this file.
        /// </summary>
        [Action ("SuportBottonClick:")]
		private void SuportBottonClick (Foundation.NSObject sender){
			try {
				Process.Start(new ProcessStartInfo(ConstantsDll.SUPPORTURL) { UseShellExecute = true });
			} catch (Exception ex) {
				string strMessage = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strMessage + " in SuportBottonClick func");
			}
		}

        /// <summary>
        /// Re-checks the day when the year changes, since the year decides which February limit
        /// applies. Unlike the other two date actions, parse errors here are caught and logged.
        /// </summary>
        [Action ("SYearClick:")]
		private void SYearClick (Foundation.NSObject sender){
			try {
				int iYear = int.Parse(SYear.SelectedItem.Title);
				if (((iYear % ConstantsDll.FODL == 0) && !(iYear % ConstantsDll.ONHUDL == 0)) || (iYear % 400 == 0)) {
					if (SMonth.SelectedItem.Title == ConstantsDll.MonthFebruary) {
						if (int.Parse(SDate.SelectedItem.Title) > ConstantsDll.TWNIDL) {
							try {
								// This inner catch swallows a failed selection, so that failure
								// never reaches the outer log.
								SDate.SelectItem(ConstantsDll.TWEIDL);
							} catch { }
						}
					} else {
						// For months other than February the current index is simply selected
						// again; a year change does no thirty-day clamping.
						SDate.SelectItem(SDate.IndexOfSelectedItem);
					}
				} else {
					if (SMonth.SelectedItem.Title == ConstantsDll.MonthFebruary) {
						if (int.Parse(SDate.SelectedItem.Title) > ConstantsDll.TWEIDL)
							SDate.SelectItem(27);
					} else {
						SDate.SelectItem(SDate.IndexOfSelectedItem);
					}
				}
			} catch (Exception ex) {
				string strMessage = string.Format(ConstantsDll.One, ex);
				LogDll.WriteErrorLog(" " + strMessage + " in SYC01");
			}
		}

        /// <summary>
        /// Lets the user pick several files in one panel and appends each accepted one to both
        /// inputList and the table's Tab1TableList. The two lists are grown together, one entry
        /// each per file.
        /// </summary>
        [Action ("Tab1AddFilesClick:")]
		private void Tab1AddFilesClick (Foundation.NSObject sender){
			try {
				NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
				openPanel.CanChooseFiles = true;
				openPanel.AllowsMultipleSelection = true;
				openPanel.CanChooseDirectories = false;

				// 1 is the OK response. Cancelling leaves both lists and the table untouched.
				if (openPanel.RunModal() == 1) {

					foreach (Foundation.NSUrl url in openPanel.Urls) {
						string fn = url.Path;
						FileInfo info = new FileInfo(fn);
						string fileName = info.Name;
						// Acceptance is by name only: the file name must contain mbox anywhere,
						// ignoring case. So Inbox.mbox and MBOX-archive pass, while Inbox.eml gets
						// a warning. Each rejected file shows its own modal alert, and the loop
						// continues with the next file.
						if (fileName.IndexOf("mbox", StringComparison.CurrentCultureIgnoreCase) == -1) {
							NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.StopProgressTemplate), MessageText = "Invalid File", InformativeText = fileName + " is not a valid mbox file." };
							alert.RunModal();
						} else {
							// FindFileInInputList keeps the same full path from being added twice,
							// so picking a file again adds no duplicate row.
							if (FindFileInInputList(fn) == false) {
								inputList.Add(fn);
								Tab1DataSourceObj.Tab1TableList.Add(new Tab1Table(fn));
							}
						}
					}
					// The data source and a new delegate are assigned after every confirmed pick,
					// then the table is reloaded so the new rows appear.
					this.Tab1Table.DataSource = Tab1DataSourceObj;
					this.Tab1Table.Delegate = new Tab1TableDelegate(Tab1DataSourceObj);
					this.Tab1Table.ReloadData();
				}
			} catch (NullReferenceException nex) {
				string strMessage = string.Format(ConstantsDll.One, nex);
				LogDll.WriteErrorLog(" " + strMessage + " in Tab1AddFilesClick01 func");
				NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.StopProgressTemplate), MessageText = strMessage };
				alert.RunModal();
			} catch (ArgumentNullException Aex) {
				string strMessage = string.Format(ConstantsDll.One, Aex);
				LogDll.WriteErrorLog(" " + strMessage + " in Tab1AddFilesClick02 func");
				NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.StopProgressTemplate), MessageText = strMessage };
				alert.RunModal();
			} catch (Exception ex) {
				string strMessage = string.Format(ConstantsDll.One, ex);
				LogDll.WriteErrorLog(" " + strMessage + " in Tab1AddFilesClick03 func");
				NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.StopProgressTemplate), MessageText = strMessage };
				alert.RunModal();
			}
		}
    }
}
