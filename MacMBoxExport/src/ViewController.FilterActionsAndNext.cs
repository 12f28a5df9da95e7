/*
 * Handles the export wizard's button and checkbox actions: the date-range controls, the filter
 * checkboxes, the help buttons, and the Next button that moves the wizard forward one step. The
 * end-date handlers keep the day popup within the length of the chosen month and year. The
 * date-range checkbox enables or greys out all six date popups and both labels together.
 * NextButtonClick looks at the selected tab, checks that step's input, selects the next tab and
 * sets up the Back, Stop and Next buttons for it. Scanning after the first step runs on a
 * BackgroundWorker, and the export itself runs on a separate Thread. Before ThreadRunFunc starts,
 * the steps set shared state: selected-item lists that each step clears and refills with
 * GetSelectedItems, plus controller fields for the IMAP settings, export type, PST options and
 * progress counters.
 */
using System;
using System.IO;
using Foundation;
using AppKit;
using System.Threading;
using System.ComponentModel;

namespace MacMBoxExport
{
    [Register("ViewController")]
    public partial class ViewController : NSViewController
    {
        [Outlet]
        private NSTextField Tab31Check1ToText { get; set; }

        /// <summary>
        /// Makes DateTypeS and DateTypeR act as a pair of radio buttons, driven by the sender's
        /// Tag.
        /// </summary>
        [Action("DateTypeClick:")]
        void DateTypeClick(NSObject sender)
        {
            var button = sender as NSButton;
            // Only a sender that is an NSButton with Tag 2 turns DateTypeS on. Any other tag, or a
            // sender that is not an NSButton, turns DateTypeR on instead, so exactly one of the
            // two is always on after this runs.
            bool startSelected = button is not null && button.Tag == 2;
            DateTypeS.State = startSelected ? NSCellStateValue.On : NSCellStateValue.Off;
            DateTypeR.State = startSelected ? NSCellStateValue.Off : NSCellStateValue.On;
        }

        [Action("GmailOAuthCheckClick:")]
        void GmailOAuthCheckClick(NSObject sender)
        {
            // Stores the checkbox result in gmailOAuthSelected before
            // UpdateGmailAuthenticationControls runs, so the update sees the new choice.
            gmailOAuthSelected = IsGmailOAuthSelected();
            UpdateGmailAuthenticationControls();
        }

        /// <summary>
        /// All seven Tab31 filter checkbox actions share one handler, ApplyTab31State, so any
        /// change to these boxes goes through the same update.
        /// </summary>
        [Action("Tab31Check1Click:")]
        void Tab31Check1Click(NSObject sender)
        {
            ApplyTab31State();
        }

        [Action("Tab31Check1FromCheckClick:")]
        void Tab31Check1FromCheckClick(NSObject sender)
        {
            ApplyTab31State();
        }

        [Action("Tab31Check1ToCheckClick:")]
        void Tab31Check1ToCheckClick(NSObject sender)
        {
            ApplyTab31State();
        }

        [Action("Tab31Check1CcCheckClick:")]
        void Tab31Check1CcCheckClick(NSObject sender)
        {
            ApplyTab31State();
        }

        [Action("Tab31Check1BccCheckClick:")]
        void Tab31Check1BccCheckClick(NSObject sender)
        {
            ApplyTab31State();
        }

        [Action("Tab31Check1SubCheckClick:")]
        void Tab31Check1SubCheckClick(NSObject sender)
        {
            ApplyTab31State();
        }

        [Action("Tab31Check1ExFolCheckClick:")]
        void Tab31Check1ExFolCheckClick(NSObject sender)
        {
            ApplyTab31State();
        }

        /// <summary>
        /// Keeps the exclude-attachment and include-attachment checkboxes from both being on.
        /// Turning this one on turns the other off, but turning it off leaves the other unchanged,
        /// so both may end up off.
        /// </summary>
        [Action("Tab31Check1ExAttClick:")]
        void Tab31Check1ExAttClick(NSObject sender)
        {
            if (Tab31Check1ExAttCheck.State == NSCellStateValue.On)
            {
                Tab31Check1InAttCheck.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Mirror of Tab31Check1ExAttClick: switching include on clears exclude, and switching it
        /// off changes nothing else.
        /// </summary>
        [Action("Tab31Check1InAttClick:")]
        void Tab31Check1InAttClick(NSObject sender)
        {
            if (Tab31Check1InAttCheck.State == NSCellStateValue.On)
            {
                Tab31Check1ExAttCheck.State = NSCellStateValue.Off;
            }
        }

        [Action("FromHelpClick:")]
        void FromHelpClick(NSObject sender)
        {
            // Each help button passes ShowFilterHelp a field name and a short usage text with an
            // example of a partial match.
            ShowFilterHelp("From", "Enter a full or partial sender name or email address, e.g. john or john@example.com.");
        }

        [Action("ToHelpClick:")]
        void ToHelpClick(NSObject sender)
        {
            // The To, Cc and Bcc texts all describe the same rule: a message matches when any
            // recipient in that field contains the entered text.
            ShowFilterHelp("To", "Enter a full or partial recipient name or email address. A message matches when any To recipient contains it.");
        }

        [Action("CcHelpClick:")]
        void CcHelpClick(NSObject sender)
        {
            ShowFilterHelp("Cc", "Enter a full or partial name or email address. A message matches when any Cc recipient contains it.");
        }

        [Action("BccHelpClick:")]
        void BccHelpClick(NSObject sender)
        {
            ShowFilterHelp("Bcc", "Enter a full or partial name or email address. A message matches when any Bcc recipient contains it.");
        }

        [Outlet]
        private NSTextField SavingTime { get; set; }

        [Outlet]
        private NSTextField FailedMsg { get; set; }

        /// <summary>
        /// Enables or disables both date labels and the six day, month and year popups as a group,
        /// following the DateRange checkbox.
        /// </summary>
        [Action("DateRangeClick:")]
        void DateRangeClick(NSObject sender)
        {
            if (DateRange.State == NSCellStateValue.On)
            {
                SDLabel.Enabled = true;
                EDateLabel.Enabled = true;
                SDate.Enabled = true;
                EDate.Enabled = true;
                SMonth.Enabled = true;
                EMonth.Enabled = true;
                SYear.Enabled = true;
                EYear.Enabled = true;
                // Enabled labels are black when iBKMode is 1 and white for any other value.
                // Disabled labels are light gray whatever the mode.
                if (iBKMode == 1)
                {
                    SDLabel.TextColor = NSColor.Black;
                    EDateLabel.TextColor = NSColor.Black;
                }
                else
                {
                    SDLabel.TextColor = NSColor.White;
                    EDateLabel.TextColor = NSColor.White;
                }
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
        }

        /// <summary>
        /// Clamps the end-day popup after a day is picked, so the day cannot exceed what the
        /// selected end month allows.
        /// </summary>
        [Action("EDateClick:")]
        void EDateClick(NSObject sender)
        {
            // February: the year is tested with ConstantsDll.FODL, ConstantsDll.ONHUDL and 400. A
            // year that passes caps the day by selecting index TWEIDL whenever the day exceeds
            // TWNIDL. Any other year selects index 27 whenever the day exceeds TWEIDL.
            if (EMonth.SelectedItem.Title == ConstantsDll.MonthFebruary)
            {
                // int.Parse reads the year and day straight from the popup titles, so it relies on
                // those titles being plain numbers.
                int iYear = int.Parse(EYear.SelectedItem.Title);
                if (((iYear % ConstantsDll.FODL == 0) && (iYear % ConstantsDll.ONHUDL != 0)) || (iYear % 400 == 0))
                {
                    if (int.Parse(EDate.SelectedItem.Title) > ConstantsDll.TWNIDL)
                    {
                        // SelectItem takes a zero-based item index, not a day value, so the day
                        // selected depends on the order of the popup items.
                        EDate.SelectItem(ConstantsDll.TWEIDL);
                    }
                }
                else
                {
                    if (int.Parse(EDate.SelectedItem.Title) > ConstantsDll.TWEIDL)
                    {
                        EDate.SelectItem(27);
                    }
                }
            }
            // The four month titles checked below share one rule: a day above 30 is replaced by
            // the item at index TWNIDL. Since the month title can match at most one of these
            // checks, at most one reselection happens.
            if (EMonth.SelectedItem.Title == ConstantsDll.MonthSeptember &&
            int.Parse(EDate.SelectedItem.Title) > 30)
            {
                EDate.SelectItem(ConstantsDll.TWNIDL);
            }
            if (EMonth.SelectedItem.Title == ConstantsDll.MonthApril &&
            int.Parse(EDate.SelectedItem.Title) > 30)
            {
                EDate.SelectItem(ConstantsDll.TWNIDL);
            }
            if (EMonth.SelectedItem.Title == ConstantsDll.MonthJune &&
            int.Parse(EDate.SelectedItem.Title) > 30)
            {
                EDate.SelectItem(ConstantsDll.TWNIDL);
            }
            if (EMonth.SelectedItem.Title == ConstantsDll.MonthNovember &&
            int.Parse(EDate.SelectedItem.Title) > 30)
            {
                EDate.SelectItem(ConstantsDll.TWNIDL);
            }
        }

        /// <summary>
        /// Applies the same day clamping as EDateClick, but triggered by a change of the end month,
        /// so picking a shorter month pulls an out-of-range day back into range.
        /// </summary>
        [Action("EMonthClick:")]
        void EMonthClick(NSObject sender)
        {
            if (EMonth.SelectedItem.Title == ConstantsDll.MonthFebruary)
            {
                int iYear = int.Parse(EYear.SelectedItem.Title);
                if (((iYear % ConstantsDll.FODL == 0) && (iYear % ConstantsDll.ONHUDL != 0)) || (iYear % 400 == 0))
                {
                    if (int.Parse(EDate.SelectedItem.Title) > ConstantsDll.TWNIDL)
                    {
                        EDate.SelectItem(ConstantsDll.TWEIDL);
                    }
                }
                else
                {
                    if (int.Parse(EDate.SelectedItem.Title) > ConstantsDll.TWEIDL)
                    {
                        EDate.SelectItem(27);
                    }
                }
            }
            else
            {
                // The 30-day month checks sit in the else branch here. They only run when the
                // month is not February, which gives the same result as the sequential checks in
                // EDateClick.
                if (EMonth.SelectedItem.Title == ConstantsDll.MonthSeptember &&
                int.Parse(EDate.SelectedItem.Title) > 30)
                {
                    EDate.SelectItem(ConstantsDll.TWNIDL);
                }
                if (EMonth.SelectedItem.Title == ConstantsDll.MonthApril &&
                int.Parse(EDate.SelectedItem.Title) > 30)
                {
                    EDate.SelectItem(ConstantsDll.TWNIDL);
                }
                if (EMonth.SelectedItem.Title == ConstantsDll.MonthJune &&
                int.Parse(EDate.SelectedItem.Title) > 30)
                {
                    EDate.SelectItem(ConstantsDll.TWNIDL);
                }
                if (EMonth.SelectedItem.Title == ConstantsDll.MonthNovember &&
                int.Parse(EDate.SelectedItem.Title) > 30)
                {
                    EDate.SelectItem(ConstantsDll.TWNIDL);
                }
            }
        }

        /// <summary>
        /// Re-checks the February limit when the end year changes, because a change of year can
        /// move the February cap between TWNIDL and TWEIDL.
        /// </summary>
        [Action("EYearClick:")]
        void EYearClick(NSObject sender)
        {
            // Exceptions from parsing or selection are caught and logged with a tag, so a bad
            // popup title does not escape the action handler.
            try
            {
                int iYear = int.Parse(EYear.SelectedItem.Title);
                if (((iYear % ConstantsDll.FODL == 0) && (iYear % ConstantsDll.ONHUDL != 0)) ||
                (iYear % 400 == 0))
                {
                    if (EMonth.SelectedItem.Title == ConstantsDll.MonthFebruary &&
                    int.Parse(EDate.SelectedItem.Title) > ConstantsDll.TWNIDL)
                    {
                        // An inner try around this one selection logs its failure with tag EC01,
                        // separately from the outer EC13 tag.
                        try
                        {
                            EDate.SelectItem(ConstantsDll.TWEIDL);
                        }
                        catch (Exception ex)
                        {
                            string msg = string.Format(ConstantsDll.One, ex);
                            LogDll.WriteErrorLog(" " + msg + " in EC01");
                        }
                    }
                }
                else
                {
                    // Only February is handled in this handler; the 30-day months are checked by
                    // EDateClick and EMonthClick.
                    if (EMonth.SelectedItem.Title == ConstantsDll.MonthFebruary &&
                    int.Parse(EDate.SelectedItem.Title) > ConstantsDll.TWEIDL)
                    {
                        EDate.SelectItem(27);
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format(ConstantsDll.One, e);
                LogDll.WriteErrorLog(" " + msg + " in EC13");
            }
        }

        [Action("HelpButtonClick:")]
        void HelpButtonClick(NSObject sender)
        {
            try
            {
                // UseShellExecute = true makes the operating system open the help address with its
                // default handler, instead of trying to start it as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ConstantsDll.HELPURL) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                string msg = String.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + msg + " in HelpButtonClick func");
            }
        }

        /// <summary>
        /// Advances the wizard by one step. The step is chosen by which tab is selected: Tab1,
        /// Tab2, Tab3 or Tab31. Each step validates its input, selects the next tab and sets the
        /// navigation buttons. Every branch for Tab1 and Tab2 ends with return, so one click moves
        /// only one step, and a later block does not act on the tab just selected.
        /// </summary>
        [Action("NextButtonClick:")]
        void NextButtonClick(NSObject sender)
        {
            try
            {
                if (TabView.Selected == Tab1)
                {
                    // Tab2StopFlag is reset before a new scan starts.
                    Tab2StopFlag = 0;
                    // An empty Tab1 list means nothing was chosen, so the wizard stays on the
                    // first tab and shows an informational alert.
                    if (Tab1DataSourceObj.Tab1TableList.Count == 0)
                    {
                        NSAlert alert = new NSAlert
                        {
                            AlertStyle = NSAlertStyle.Informational,
                            MessageText = "No Data Found",
                            Icon = NSImage.ImageNamed(NSImageName.Info),
                            InformativeText = "You have not selected any files or folders."
                        };
                        alert.RunModal();
                        return;
                    }
                    else
                    {
                        // The Next button stays disabled and the wait cursor stays visible while
                        // the scan runs.
                        Tab2StopButton.Enabled = true;
                        NextButton.Enabled = false;
                        Tab2WaitCursor.Hidden = false;
                        Tab2ShowBusyCursor();

                        var currentTabViewItem = TabView.Item(1);
                        TabView.Select(currentTabViewItem);

                        BackButton.Enabled = true;
                        BackButton.Hidden = false;

                        StopButton.Enabled = true;
                        // StopButton is enabled but hidden on this step; Tab2StopButton, enabled
                        // above, is the visible stop control while scanning.
                        StopButton.Hidden = true;

                        NextButton.Enabled = false;

                        NextButton.Hidden = false;
                        NextButton.Title = "Next";

                        Tab2WaitMessage2.StringValue = "File(s) scanning is in progress";
                        Tab2WaitMessage.StringValue = " ";
                        // Tab1NextThread runs the file scan on a BackgroundWorker, so the click
                        // handler returns at once and the modal UI stays responsive. No completion
                        // handler is attached here.
                        BackgroundWorker TabBackgroundWK = new BackgroundWorker();
                        TabBackgroundWK.DoWork += new DoWorkEventHandler(Tab1NextThread);
                        TabBackgroundWK.RunWorkerAsync();
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // If the first step throws, the busy cursor is hidden and Next is re-enabled, so
                // the user can retry. The exception text itself is used as the alert message.
                Tab1HideBusyCursor();
                NextButton.Enabled = true;
                string err = string.Format(ConstantsDll.One, e);
                LogDll.WriteErrorLog(" " + err + " in NBC01 func");
                NSAlert alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Informational,
                    Icon = NSImage.ImageNamed(NSImageName.Info),
                    MessageText = err
                };
                alert.RunModal();
                return;
            }
            try
            {
                if (TabView.Selected == Tab2)
                {
                    // All seven selection lists are cleared before GetSelectedItems refills them
                    // from nodeTree. Without this, entries from an earlier pass through this step
                    // (for example after Back) would be added again.
                    ConstantsDll.inputListFin.Clear();
                    inputListFinFlagInt.Clear();
                    inputListFinFlag.Clear();
                    inputListFinGTakeName.Clear();
                    inputListFinGTakeFlag.Clear();
                    inputListFullDirPath.Clear();
                    inputListFinRoot.Clear();

                    GetSelectedItems(nodeTree);
                    // The check uses ConstantsDll.inputListFin, the list GetSelectedItems fills,
                    // so having items in the tree with none ticked still counts as no selection.
                    if (ConstantsDll.inputListFin.Count <= 0)
                    {
                        NSAlert alert = new NSAlert
                        {
                            AlertStyle = NSAlertStyle.Informational,
                            Icon = NSImage.ImageNamed(NSImageName.Info),
                            MessageText = "Data not found",
                            InformativeText = "You have not selected any files or folders"
                        };
                        alert.RunModal();
                        return;
                    }
                    else
                    {
                        var currentTabViewItem = TabView.Item(2);

                        TabView.Select(currentTabViewItem);

                        BackButton.Enabled = true;
                        BackButton.Hidden = false;

                        StopButton.Hidden = true;
                        NextButton.Enabled = true;
                        NextButton.Hidden = false;
                        NextButton.Title = "Next";
                        // In iBKMode 2 the Next button gets a background colour chosen by
                        // comparing PRODUCTROOTDIR with Nine, Ten and TenOne, plus a white title.
                        // When PRODUCTROOTDIR matches none of them, only the title colour changes.
                        if (iBKMode == 2)
                        {
                            try
                            {
                                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Nine)
                                {
                                    NextButton.Cell.BackgroundColor =
                                   NSColor.FromRgb(55, 79, 117);
                                }
                                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Ten)
                                {
                                    NextButton.Cell.BackgroundColor =
                                   NSColor.FromRgb(24, 91, 215);
                                }
                                if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.TenOne)
                                {
                                    NextButton.Cell.BackgroundColor =
                                   NSColor.FromRgb(88, 156, 241);
                                }
                                NSColor customfontcolor = NSColor.White;
                                // The attributed title is built from the current cell title with
                                // the white colour over its full length. It has to come after
                                // Title is set to "Next", because setting Title afterwards would
                                // replace the attributed title.
                                NSRange range = new NSRange(0, NextButton.Cell.Title.Length);
                                NSMutableAttributedString attr =
                                    new NSMutableAttributedString(NextButton.Cell.Title);
                                attr.AddAttribute(NSStringAttributeKey.ForegroundColor,
                                    customfontcolor, range);
                                NextButton.Cell.AttributedTitle = attr;
                            }
                            catch (Exception e)
                            {
                                // A styling failure is only logged; the step change has already
                                // happened, so the click is not undone.
                                string err = string.Format(ConstantsDll.One, e);
                                LogDll.WriteErrorLog(" " + err + " in VC.NBC.01010120");
                            }
                        }
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                string err = string.Format(ConstantsDll.One, e);
                LogDll.WriteErrorLog(" " + err + " in NBC02 func");
                NSAlert alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Informational,
                    Icon = NSImage.ImageNamed(NSImageName.Info),
                    MessageText = err
                };
                alert.RunModal();
                return;
            }
            try
            {
                if (TabView.Selected == Tab3)
                {
                    // Rebuilds the selection lists again and empties the Tab4 result table. The
                    // table gets its data source and a new Tab4TableDelegate re-attached and
                    // reloaded, so the next step starts with no rows from a previous run.
                    ConstantsDll.inputListFin.Clear();
                    inputListFinFlagInt.Clear();
                    inputListFinFlag.Clear();
                    inputListFinGTakeName.Clear();
                    inputListFinGTakeFlag.Clear();
                    inputListFullDirPath.Clear();
                    inputListFinRoot.Clear();
                    GetSelectedItems(nodeTree);
                    Tab4DataSourceObj.Tab4TableList.Clear();
                    Tab4Table.DataSource = Tab4DataSourceObj;
                    Tab4Table.Delegate = new Tab4TableDelegate(Tab4DataSourceObj);
                    Tab4Table.ReloadData();
                    // Validation depends on the export-type title. The first empty required field
                    // shows a "Details Missing" alert and returns, leaving the wizard on this tab.
                    // Only when no branch returns does control reach the tab change below.
                    if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleImap)
                    {
                        // Plain IMAP needs four fields, checked in this order: user id, password,
                        // host, port. The trimmed values are stored in the IMAP fields read later
                        // by the export.
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            NSAlert alert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                Icon = NSImage.ImageNamed(NSImageName.Info),
                                MessageText = "Details Missing",
                                InformativeText = "You have not entered imap user id"
                            };
                            alert.RunModal();
                            return;
                        }
                        else if (Tab3Box4EditPassword.StringValue.Length == 0)
                        {
                            NSAlert alert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                Icon = NSImage.ImageNamed(NSImageName.Info),
                                MessageText = "Details Missing",
                                InformativeText = "You have not entered imap password"
                            };
                            alert.RunModal();
                            return;
                        }
                        else if (Tab3Box4EditHost.StringValue.Length == 0)
                        {
                            NSAlert alert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                Icon = NSImage.ImageNamed(NSImageName.Info),
                                InformativeText = "You have not entered IMAP host.",
                                MessageText = "Details Missing"
                            };
                            alert.RunModal();
                            return;
                        }
                        else if (Tab3Box4EditPort.StringValue.Length == 0)
                        {
                            NSAlert alert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                Icon = NSImage.ImageNamed(NSImageName.Info),
                                InformativeText = "You have not entered IMAP port.",
                                MessageText = "Details Missing"
                            };
                            alert.RunModal();
                            return;
                        }
                        IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                        IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                        IMAPHost = Tab3Box4EditHost.StringValue.Trim();
                        IMAPPort = Tab3Box4EditPort.StringValue.Trim();
                    }
                    else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleGmail && IsGmailOAuthSelected())
                    {
                        IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                        IMAPPass = string.Empty;
                        IMAPHost = ConstantsDll.GMAIL_HOST;
                        IMAPPort = ConstantsDll.GMAIL_PORT;
                    }
                    else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleGmail)
                    {
                        // Without OAuth, Gmail needs both an address and a password; host and port
                        // are fixed to GMAIL_HOST and GMAIL_PORT.
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            NSAlert alert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                Icon = NSImage.ImageNamed(NSImageName.Info),
                                InformativeText = "You have not entered Gmail address.",
                                MessageText = "Details Missing"
                            };
                            alert.RunModal();
                            return;
                        }
                        else if (Tab3Box4EditPassword.StringValue.Length == 0)
                        {
                            NSAlert alert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                Icon = NSImage.ImageNamed(NSImageName.Info),
                                InformativeText = "You have not entered Gmail password.",
                                MessageText = "Details Missing"
                            };
                            alert.RunModal();
                            return;
                        }
                        IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                        IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                        IMAPHost = ConstantsDll.GMAIL_HOST;
                        IMAPPort = ConstantsDll.GMAIL_PORT;
                    }
                    else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleYahoo)
                    {
                        // Yahoo requires an address and a password, and fixes host and port to the
                        // YAHOO constants.
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            NSAlert alert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                Icon = NSImage.ImageNamed(NSImageName.Info),
                                InformativeText = "You have not entered Yahoo email address.",
                                MessageText = "Details Missing"
                            };
                            alert.RunModal();
                            return;
                        }
                        else if (Tab3Box4EditPassword.StringValue.Length == 0)
                        {
                            NSAlert alert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                Icon = NSImage.ImageNamed(NSImageName.Info),
                                InformativeText = "You have not entered Yahoo email password.",
                                MessageText = "Details Missing"
                            };
                            alert.RunModal();
                            return;
                        }
                        IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                        IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                        IMAPHost = ConstantsDll.YAHOO_HOST;
                        IMAPPort = ConstantsDll.YAHOO_PORT;
                    }
                    else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleOutlookCom)
                    {
                        // For the Outlook.com title only the address is required, and IMAPPass is
                        // not assigned in this branch.
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            NSAlert alert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                Icon = NSImage.ImageNamed(NSImageName.Info),
                                InformativeText = "You have not entered Outlook.com address.",
                                MessageText = "Details Missing"
                            };
                            alert.RunModal();
                            return;
                        }

                        IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                        IMAPHost = ConstantsDll.OUTLOOK_HOST;
                        IMAPPort = ConstantsDll.OUTLOOK_PORT;
                    }
                    else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleHotmail)
                    {
                        // The Hotmail title uses the same OUTLOOK_HOST and OUTLOOK_PORT as
                        // Outlook.com and also requires only the address.
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            NSAlert alert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                Icon = NSImage.ImageNamed(NSImageName.Info),
                                InformativeText = "You have not entered Hotmail.com address.",
                                MessageText = "Details Missing"
                            };
                            alert.RunModal();
                            return;
                        }
                        else
                        {
                            IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                            IMAPHost = ConstantsDll.OUTLOOK_HOST;
                            IMAPPort = ConstantsDll.OUTLOOK_PORT;
                        }
                    }
                    else if (PopupExportType.SelectedItem.Title == ConstantsDll.ExportTitleOffice365)
                    {
                        // Office365 requires the address and copies the trimmed password field
                        // without checking it, using the OUTLOOK host and port.
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            NSAlert alert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                Icon = NSImage.ImageNamed(NSImageName.Info),
                                InformativeText = "You have not entered Office365 address.",
                                MessageText = "Details Missing"
                            };
                            alert.RunModal();
                            return;
                        }
                        else
                        {
                            IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                            IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                            IMAPHost = ConstantsDll.OUTLOOK_HOST;
                            IMAPPort = ConstantsDll.OUTLOOK_PORT;
                        }
                    }
                    else if (PopupExportType.SelectedItem.Title == ExchangeServerTitle)
                    {
                        // Exchange Server settings are validated by
                        // ValidateExchangeServerSettings; a false result keeps the wizard on this
                        // tab.
                        if (!ValidateExchangeServerSettings())
                        {
                            return;
                        }
                    }
                    else if (DestPathField.StringValue.Length == 0)
                    {
                        NSAlert alert = new NSAlert
                        {
                            AlertStyle = NSAlertStyle.Informational,
                            Icon = NSImage.ImageNamed(NSImageName.Info),
                            InformativeText = "You have not selected destination path.",
                            MessageText = "Details Missing"
                        };
                        alert.RunModal();
                        return;
                    }

                    var currentTabViewItem = TabView.Item(3);
                    TabView.Select(currentTabViewItem);

                    BackButton.Enabled = true;
                    BackButton.Hidden = false;

                    StopButton.Hidden = true;
                    NextButton.Enabled = true;
                    NextButton.Hidden = false;
                    // On the step before the export, Next is relabelled "Export", and
                    // ApplyNextButtonColor re-applies its colouring.
                    NextButton.Title = "Export";

                    ApplyNextButtonColor();
                }
                else if (TabView.Selected == Tab31)
                {
                    // GetTab31Filters and PrepareInputsForExport both run, in that order, before
                    // the export starts. Either one returning false leaves the wizard on the
                    // filter tab.
                    if (!GetTab31Filters())
                    {
                        return;
                    }

                    if (!PrepareInputsForExport())
                    {
                        return;
                    }

                    var currentTabViewItem = TabView.Item(4);
                    TabView.Select(currentTabViewItem);
                    // Selects the results tab and schedules its column resize before progress
                    // starts, so rows added by the export appear in a resized table.
                    ScheduleTab4ColumnResize();

                    /* For ProgressBar Window */
                    FirstProgressBar.Hidden = false;
                    FirstProgressBar.StartAnimation(this);

                    // During the export Back stays visible but disabled, and Stop is shown and
                    // enabled, so stopping is the only way to interrupt.
                    BackButton.Enabled = false;
                    BackButton.Hidden = false;

                    StopButton.Hidden = false;
                    StopButton.Enabled = true;

                    // Stop gets the same iBKMode 2 styling as Next: a background chosen by
                    // PRODUCTROOTDIR and a white attributed title. A failure is only logged.
                    if (iBKMode == 2)
                    {
                        try
                        {
                            if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Nine)
                            {
                                StopButton.Cell.BackgroundColor =
                               NSColor.FromRgb(55, 79, 117);
                            }
                            if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.Ten)
                            {
                                StopButton.Cell.BackgroundColor =
                               NSColor.FromRgb(24, 91, 215);
                            }
                            if (ConstantsDll.PRODUCTROOTDIR == ConstantsDll.TenOne)
                            {
                                StopButton.Cell.BackgroundColor =
                               NSColor.FromRgb(88, 156, 241);
                            }
                            NSColor customfontcolor = NSColor.White;
                            NSRange range = new NSRange(0, StopButton.Cell.Title.Length);
                            NSMutableAttributedString attr =
                                new NSMutableAttributedString(StopButton.Cell.Title);
                            attr.AddAttribute(NSStringAttributeKey.ForegroundColor,
                                customfontcolor, range);
                            StopButton.Cell.AttributedTitle = attr;
                        }
                        catch (Exception e)
                        {
                            string err = string.Format(ConstantsDll.One, e);
                            LogDll.WriteErrorLog(" " + err + " in VC.NBC.010101");
                        }
                    }

                    NextButton.Enabled = false;
                    NextButton.Hidden = true;

                    // Progress counters are reset for the new run. ProgressValue is the share of
                    // 100 per selected item: with 4 items in inputListFin it is 25.0. The division
                    // is floating-point, so a count of zero gives infinity rather than throwing.
                    ConstantsDll.iFileCount = 0;
                    Tab4ProgressBar.DoubleValue = 0;
                    Tab4FileCount.DoubleValue = 0;
                    FileProgress = 0;
                    ConstantsDll.IntermediateProgress = 0;
                    ConstantsDll.ProgressValue = 100.0 / ConstantsDll.inputListFin.Count;

                    try
                    {
                        // If reading Tab4DefaultFolder throws, the error is logged and
                        // bDefaultFolder keeps its previous value.
                        bDefaultFolder = Tab4DefaultFolder.State == NSCellStateValue.On;
                    }
                    catch (Exception e)
                    {
                        string err = string.Format(ConstantsDll.One, e);
                        LogDll.WriteErrorLog(" " + err + " in NBC0202 func");
                    }

                    bSingleCSV = SingleCSV.State == NSCellStateValue.On;
                    // iExportType is the numeric type returned by GetSelectedExportType for the
                    // popup title. The flags below depend on it: gmailOAuthActive needs type 7
                    // plus the OAuth choice, and bPdfAttMerge needs type 10 plus an existing,
                    // ticked PDFAtt checkbox.
                    iExportType =
                        Constants.class1Obj.GetSelectedExportType(PopupExportType.SelectedItem.Title);
                    gmailOAuthActive = iExportType == 7 && IsGmailOAuthSelected();
                    bPdfAttMerge = iExportType == 10 && PDFAtt != null && PDFAtt.State == NSCellStateValue.On;
                    // The last Gmail upload markers are cleared so that nothing from a previous
                    // run carries into this one.
                    _gmailLastUploaded = null;
                    _gmailLastUploadedId = null;
                    bSeparatePst = CheckPST1.State == NSCellStateValue.On;
                    bSplitPst = CheckPst2.State == NSCellStateValue.On;
                    SelectedNamingCon = (int)PopupNameCon.IndexOfSelectedItem;
                    iSplitSizeIndex = (int)CheckPST3.IndexOfSelectedItem;
                    // PSTSplitSizeCalculation runs after bSplitPst and iSplitSizeIndex have been
                    // read from the controls.
                    PSTSplitSizeCalculation();

                    // StopFlag is cleared before the export thread starts.
                    StopFlag = false;

                    var now = DateTime.Now;
                    // dt[15] is the sixteenth string from GetDateTimeFormats for the current
                    // culture. The timestamp format in the output folder name therefore follows
                    // the user's culture settings.
                    var dt = now.GetDateTimeFormats();
                    strDestFilePath = $"{strDestFilePathTab3}/{ConstantsDll.PRODUCTROOTDIR}_{dt[15]}";
                    // Thunderbird's MBOX files go straight into its local mail folder, which the
                    // completion alert and Finish then name.
                    if (iExportType == 11 || iExportType == 18)
                        strDestFilePath = strDestFilePathTab3;

                    // A dated output folder is created only for non-cloud export types other than
                    // 11 and 18. CreateDirectory also succeeds when the folder already exists.
                    if (!IsCloudSavingType(iExportType) && iExportType != 11 && iExportType != 18)
                    {
                        //creating folder for output files
                        try
                        {
                            Directory.CreateDirectory(strDestFilePath);
                        }
                        catch (Exception e)
                        {
                            string err = string.Format(ConstantsDll.One, e);
                            // If the folder cannot be created, output goes straight into the
                            // chosen destination path instead, and the error is logged.
                            LogDll.WriteErrorLog(" " + err + " in VC.NBC.010102");
                            strDestFilePath = strDestFilePathTab3;
                        }
                    }

                    try
                    {
                        // Any exception while reading ExImage is swallowed, leaving
                        // ConstantsDll.bExImage at its previous value.
                        ConstantsDll.bExImage = ExImage.State == NSCellStateValue.On;
                    }
                    catch
                    {
                    }

                    HideXButton();

                    // ThreadRunFunc runs the export on a new Thread. A Thread created this way is
                    // a foreground thread by default, so it keeps the process alive until it
                    // finishes.
                    Thread ExportFilesThread = new Thread(ThreadRunFunc);
                    ExportFilesThread.Start();
                }
            }
            catch (Exception e)
            {
                // A failure anywhere in the last two steps hides the first progress bar, logs the
                // error and shows the exception text in an alert.
                HideFirstProgressBar();
                string err = string.Format(ConstantsDll.One, e);
                LogDll.WriteErrorLog(" " + err + " in NextButtonClick03 func");
                NSAlert alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Informational,
                    Icon = NSImage.ImageNamed(NSImageName.Info),
                    MessageText = err
                };
                alert.RunModal();
            }
        }

    }
}
