/*
 * Saves converted MBOX messages to an Exchange server, drives the live Saving-window counters,
 * writes the per-run conversion report to the log, and pauses saving while the internet is down.
 * ValidateExchangeServerSettings copies the form into ExchangeSettings. SignInExchangeServer then
 * connects and, in admin mode, builds a file-to-mailbox map from a dialog. For each file,
 * SelectExchangeMailboxForFile and EnsureExchangeServerFolder pick the mailbox and folder, and
 * AppendToExchangeServer uploads each message with retries. Client is re-read from
 * ExchangeSrv.Client after every call that can reconnect. BeginSavingLogReport and
 * CompleteSavingLogReport bracket a run and share _savingStartedAt, _savingMessagesFailed and
 * _savingReportOpen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Aspose.Email;
using Aspose.Email.Mapi;
using CoreGraphics;
using Foundation;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        #region Microsoft Exchange Server

        /// <summary>
        /// Checks the Exchange form and copies it into ExchangeSettings only when every check
        /// passes; on any failure it shows an alert and returns false with the settings untouched.
        /// On success it also resets the per-run mailbox map and the quota-alert flag, so each
        /// validated run starts without state from an earlier one.
        /// </summary>
        bool ValidateExchangeServerSettings()
        {
            if (Tab3Box4EditEmail.StringValue.Trim().Length == 0)
            {
                ShowTab31Alert("Details Missing", "You have not entered the Exchange username.");
                return false;
            }

            // The password is checked and stored untrimmed, so leading or trailing spaces count as
            // part of it, unlike the username.
            if (Tab3Box4EditPassword.StringValue.Length == 0)
            {
                ShowTab31Alert("Details Missing", "You have not entered the Exchange password.");
                return false;
            }

            // The URL is normalized before validation, so the validated value is the one saved and
            // written back into the host field.
            string url = ExchangeSettings.NormalizeUrl(Tab3Box4EditHost.StringValue);
            string validationError = ExchangeSettings.ValidateUrl(url);

            if (validationError != null)
            {
                ShowTab31Alert("Details Missing", validationError);
                return false;
            }

            ExchangeSettings.Url = url;
            ExchangeSettings.AuthMode = ExchangeAuthMode.Basic;
            ExchangeSettings.User = Tab3Box4EditEmail.StringValue.Trim();
            ExchangeSettings.Password = Tab3Box4EditPassword.StringValue;
            ExchangeSettings.Domain = ExDomainEdit.StringValue.Trim();
            ExchangeSettings.IgnoreCertificateErrors = (ExDomainCheckCert.State == NSCellStateValue.On);
            ExchangeSettings.IsAdminMode = (ExDomainCheckAdmin.State == NSCellStateValue.On);
            // Clearing the target mailbox means no mailbox chosen in an earlier admin-mode run is
            // still selected when the next sign-in happens.
            ExchangeSettings.TargetMailbox = null;
            Tab3Box4EditHost.StringValue = url;
            IMAPEmail = ExchangeSettings.User;
            _exchangeMailboxByFile = null;
            // Reset here so the "Mailbox full" alert in AppendToExchangeServer can be shown once
            // in each new run.
            _exchangeQuotaAlertShown = false;
            return true;
        }

        /// <summary>
        /// Connects to the Exchange server. In admin mode it then asks for the destination mailbox
        /// of each MBOX file. Runs on a background thread. Returns false when the user cancels the
        /// mapping or the sign-in fails.
        /// </summary>
        bool SignInExchangeServer()
        {
            // Cleared first so a failed sign-in or a cancelled mapping dialog leaves no map from
            // an earlier attempt for SelectExchangeMailboxForFile to use.
            _exchangeMailboxByFile = null;

            if (!ExchangeSrv.SignIn())
            {
                // ShowExchangeServerAlert posts the alert to the main thread without waiting, so
                // this background thread returns false at once.
                ShowExchangeServerAlert("Authentication failed", ExchangeSrv.LastSignInError ?? "Could not connect to the Exchange server.");
                return false;
            }

            // Client mirrors ExchangeSrv.Client; the same refresh follows every Exchange call in
            // this file that may replace the connection.
            Client = ExchangeSrv.Client;

            if (!ExchangeSettings.IsAdminMode)
            {
                return true;
            }

            string discoveryNote = null;
            List<ExchangeAdminMailbox> mailboxes;

            // A failed mailbox discovery does not end sign-in: the dialog gets an empty list and
            // an explanatory note, and the user types each address by hand.
            if (!ExchangeSrv.TryGetAdminMailboxes(out mailboxes))
            {
                discoveryNote = (ExchangeSrv.LastSignInError ?? "The mailbox list could not be retrieved.") +
                                "\n\nType the destination mailbox address for each file.";
                mailboxes = new List<ExchangeAdminMailbox>();
            }

            Dictionary<string, string> map = null;

            // InvokeOnMainThread waits for the block to finish, so map is already assigned when it
            // is checked below; the dialog builds AppKit views and must run on the main thread.
            InvokeOnMainThread(() => map = ShowExchangeMailboxMappingDialog(mailboxes, discoveryNote));

            // Null means the user pressed Cancel, which aborts the run rather than saving
            // everything to the signed-in account.
            if (map == null)
            {
                return false;
            }

            _exchangeMailboxByFile = map;
            return true;
        }

        /// <summary>
        /// Switches the Exchange connection to the mailbox assigned to the MBOX file currently
        /// being converted. Returns false when that mailbox cannot be opened; the file is then
        /// skipped rather than being saved to the wrong account.
        /// </summary>
        bool SelectExchangeMailboxForFile(string file)
        {
            // Outside admin mode, or when no map exists, the current connection is kept and the
            // file is always allowed to proceed.
            if (!ExchangeSettings.IsAdminMode || _exchangeMailboxByFile == null)
            {
                return true;
            }

            string mailbox;
            // A file missing from the map leaves mailbox null, and a row left empty maps to an
            // empty string; both are passed on unchanged and logged as the signed-in user.
            _exchangeMailboxByFile.TryGetValue(file, out mailbox);

            string display = string.IsNullOrWhiteSpace(mailbox) ? ExchangeSettings.User : mailbox;

            try
            {
                ExchangeSrv.SelectTargetMailbox(mailbox);
                Client = ExchangeSrv.Client;
                LogDll.WriteLog("Destination Mailbox : " + display);
                return true;
            }
            catch (Exception ex)
            {
                // The full exception goes to the error log, while the plain log gets a one-line
                // reason next to the mailbox name.
                LogDll.WriteErrorLog(" " + String.Format(ConstantsDll.One, ex) + " in VC.EXS.SMF01");
                LogDll.WriteLog("Destination Mailbox : " + display + " - could not be opened: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the Exchange folder that an MBOX file's messages are saved into, using the
        /// Default Folder mapping when that option is selected.
        /// </summary>
        string EnsureExchangeServerFolder(string path)
        {
            try
            {
                // With Default Folder selected the folder comes from
                // MboxFolderMapping.EnsureExchangeDefaultFolder; otherwise the path is created on
                // the server as given.
                if (bDefaultFolder)
                {
                    return MboxFolderMapping.EnsureExchangeDefaultFolder(path);
                }

                return ExchangeSrv.EnsureFolderPath(path);
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + String.Format(ConstantsDll.One, ex) + " in VC.EXS.EF01 (" + path + ")");
                // A null result is caught by AppendToExchangeServer, which logs it and fails each
                // message of that folder.
                return null;
            }
            finally
            {
                // Runs after either branch and after an exception, so Client always matches
                // ExchangeSrv.Client when this method returns.
                Client = ExchangeSrv.Client;
            }
        }

        /// <summary>
        /// Uploads one message to an Exchange folder with the mail conversion SDK.
        /// Network failures are retried and details are written to the log.
        /// </summary>
        bool AppendToExchangeServer(string folderUri, MailMessage mailMessage)
        {
            // An empty folder URI means EnsureExchangeServerFolder failed, so the message is
            // counted as failed without contacting the server.
            if (string.IsNullOrEmpty(folderUri))
            {
                LogDll.WriteErrorLog(" The destination Exchange folder could not be created in VC.EXS.AP00");
                return false;
            }

            MapiMessage mapiMessage = null;

            try
            {
                mapiMessage = MapiMessage.FromMailMessage(mailMessage, MapiConversionOptions.UnicodeFormat);

                // Preserve the received date on the saved copy.
                try
                {
                    DateTime messageDate = mailMessage.Date;
                    // 1601 is the earliest year a Windows FILETIME can hold, which MAPI times use;
                    // earlier dates such as DateTime.MinValue are left unset rather than stored.
                    if (messageDate.Year >= 1601)
                    {
                        mapiMessage.DeliveryTime = messageDate;
                        mapiMessage.ClientSubmitTime = messageDate;
                    }
                }
                catch
                {
                    // A missing date is not a reason to skip the message.
                }

                Exception lastError;

                // AppendItem returns null on failure and reports the cause through lastError,
                // which the checks below classify.
                string saved = ExchangeSrv.AppendItem(folderUri, mapiMessage, out lastError);

                // Up to three retries, so at most four attempts in all, and only while the item is
                // unsaved and the run is not stopped. Besides the two error checks, a failed live
                // probe also counts, so an unrecognized error during an outage is still retried.
                // Example: a SocketException on the first attempt, then the retry succeeds, ends
                // the loop with retries at 0.
                for (int retries = 0;
                     saved == null && retries < 3 && !StopFlag &&
                     (ExchangeSrv.IsNetworkFailure(lastError) || IsNetworkException(lastError) || !IsInternetAvailable());
                     retries++)
                {
                    // A false result from RetryAfterNetworkLoss ends the retries and leaves the
                    // message failed.
                    if (!RetryAfterNetworkLoss(lastError))
                    {
                        break;
                    }

                    // Reconnect before retrying, in case the server session was lost with the network.
                    try
                    {
                        // The result of SignIn is not checked; the next AppendItem shows whether
                        // the reconnect worked.
                        ExchangeSrv.SignIn();
                        Client = ExchangeSrv.Client;
                    }
                    catch (Exception ex)
                    {
                        LogDll.WriteErrorLog(" " + String.Format(ConstantsDll.One, ex) + " in VC.EXS.AP03");
                    }

                    saved = ExchangeSrv.AppendItem(folderUri, mapiMessage, out lastError);
                }

                // Tried only after the network retries, and only when there are attachments to
                // drop, so a size rejection of a message without attachments stays a failure.
                // Clearing mutates mapiMessage, which is disposed in finally.
                if (saved == null && ExchangeSrv.IsSizeFailure(lastError) && mapiMessage.Attachments.Count > 0)
                {
                    // Drop the attachments and save without them.
                    LogDll.WriteErrorLog(" Exchange rejected \"" + mapiMessage.Subject +
                                         "\" for size; retrying without attachments. " +
                                         (lastError == null ? string.Empty : lastError.Message));

                    mapiMessage.Attachments.Clear();
                    saved = ExchangeSrv.AppendItem(folderUri, mapiMessage, out lastError);

                    if (saved != null)
                    {
                        LogDll.WriteLog("Saved without attachments (too large for the server): " + mapiMessage.Subject);
                    }
                }

                // Setting StopFlag also ends the retry loop above for any message still in
                // progress, and the flag reset in ValidateExchangeServerSettings limits the alert
                // to one per run.
                if (saved == null && ExchangeSrv.IsQuotaFailure(lastError))
                {
                    // A full mailbox fails every remaining message; stop the run and alert only once.
                    StopFlag = true;

                    if (!_exchangeQuotaAlertShown)
                    {
                        _exchangeQuotaAlertShown = true;
                        ShowExchangeServerAlert("Mailbox full",
                            "The destination Exchange mailbox is full or over its quota. Saving has been stopped.");
                    }
                }

                // AppendItem can fail without an exception; in that case nothing is written to the
                // error log here.
                if (saved == null && lastError != null)
                {
                    LogDll.WriteErrorLog(" " + String.Format(ConstantsDll.One, lastError) + " in VC.EXS.AP01");
                }

                return saved != null;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + String.Format(ConstantsDll.One, ex) + " in VC.EXS.AP02");
                return false;
            }
            finally
            {
                // The MAPI copy is disposed on every path, including the attachment-free retry and
                // exceptions.
                if (mapiMessage != null)
                {
                    mapiMessage.Dispose();
                }

                Client = ExchangeSrv.Client;
            }
        }

        /// <summary>
        /// A failure in ExchangeSrv.Reset is only logged; the mailbox map and Client are cleared
        /// either way, so no later call reuses the old session through them.
        /// </summary>
        void ResetExchangeServer()
        {
            try
            {
                ExchangeSrv.Reset();
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + String.Format(ConstantsDll.One, ex) + " in VC.EXS.RS01");
            }

            _exchangeMailboxByFile = null;
            Client = null;
        }

        /// <summary>
        /// Uses BeginInvokeOnMainThread so callers on the worker thread do not block while the
        /// modal alert is open; a null text is shown as empty.
        /// </summary>
        void ShowExchangeServerAlert(string title, string text)
        {
            BeginInvokeOnMainThread(() =>
            {
                NSAlert alert = new NSAlert();
                alert.AlertStyle = NSAlertStyle.Warning;
                alert.Icon = NSImage.ImageNamed(NSImageName.Caution);
                alert.MessageText = title;
                alert.InformativeText = text ?? string.Empty;
                alert.RunModal();
            });
        }

        /// <summary>
        /// Shows one row per distinct MBOX file with a combo box of the destination mailboxes.
        /// Returns file -> destination mailbox; an empty mailbox means the signed-in account.
        /// Returns null when the user cancels.
        /// </summary>
        Dictionary<string, string> ShowExchangeMailboxMappingDialog(List<ExchangeAdminMailbox> mailboxes, string note)
        {
            // Distinct gives one row per path, and the map uses those full paths with ordinal
            // comparison, so SelectExchangeMailboxForFile must look files up by the same exact
            // string.
            List<string> files = ConstantsDll.inputListFin.Distinct().ToList();

            float rowHeight = 30f;
            // Example: 3 files give a content height of 90 and a view height of 90, with no
            // scroller; 15 files give 450 and 300, with a scroller. With no files the height stays
            // at 30, so the container is never zero high.
            float contentHeight = Math.Max(rowHeight, files.Count * rowHeight);
            float viewHeight = Math.Min(contentHeight, 300f);

            NSView container = new NSView(new CGRect(0, 0, 540, contentHeight));
            List<NSComboBox> combos = new List<NSComboBox>();

            string[] mailboxChoices = mailboxes.Select(m => m.DisplayText).ToArray();

            for (int i = 0; i < files.Count; i++)
            {
                // Cocoa y grows upwards, so row 0 is placed at the top: with 3 files, row 0 is at
                // y 64, row 1 at 34 and row 2 at 4.
                float rowY = contentHeight - ((i + 1) * rowHeight) + 4;

                NSTextField label = new NSTextField(new CGRect(0, rowY, 220, 22));
                label.StringValue = MboxFolderMapping.MboxFolderName(files[i]);
                label.ToolTip = files[i];
                label.Editable = false;
                label.Bordered = false;
                label.DrawsBackground = false;
                label.Selectable = false;
                label.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
                container.AddSubview(label);

                NSComboBox combo = new NSComboBox(new CGRect(228, rowY - 2, 308, 26));
                // The placeholder shows what an empty row means: the signed-in user's own mailbox.
                combo.PlaceholderString = "Own mailbox (" + ExchangeSettings.User + ")";
                combo.Completes = true;
                // Items are added straight to the combo box instead of coming from a data source;
                // Completes lets typed text auto-complete against them.
                combo.UsesDataSource = false;

                foreach (string choice in mailboxChoices)
                {
                    combo.Add(new NSString(choice));
                }

                container.AddSubview(combo);
                combos.Add(combo);
            }

            // The scroll view is 20 points wider than the 540-point container, which leaves room
            // for the vertical scroller.
            NSScrollView scrollView = new NSScrollView(new CGRect(0, 0, 560, viewHeight));
            scrollView.HasVerticalScroller = (contentHeight > viewHeight);
            scrollView.BorderType = NSBorderType.NoBorder;
            scrollView.DrawsBackground = false;
            scrollView.DocumentView = container;

            // Rows are listed in the same order as files, top row first.
            container.ScrollPoint(new CGPoint(0, contentHeight));

            string informativeText =
                "Choose the Exchange mailbox that each MBOX file is saved into. " +
                "Leave a row empty to use your own mailbox.";

            if (!string.IsNullOrEmpty(note))
            {
                informativeText += "\n\n" + note;
            }

            // The dialog repeats until every row is valid or the user cancels; the same scrollView
            // and combo boxes are reused, so entries survive a failed check.
            while (true)
            {
                NSAlert alert = new NSAlert();
                alert.AlertStyle = NSAlertStyle.Informational;
                alert.MessageText = "Map MBOX files to Exchange mailboxes";
                alert.InformativeText = informativeText;
                alert.AccessoryView = scrollView;
                alert.AddButton("Continue");
                alert.AddButton("Cancel");

                nint response = alert.RunModal();

                // Any response other than the first button, Continue, returns null.
                if (response != (int)NSAlertButtonReturn.First)
                {
                    return null;
                }

                Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.Ordinal);
                string invalid = null;

                for (int i = 0; i < files.Count; i++)
                {
                    string mailbox = ResolveMailboxChoice(combos[i].StringValue, mailboxes);

                    if (mailbox.Length > 0 && mailbox.IndexOf('@') <= 0)
                    {
                        invalid = Path.GetFileName(files[i]) + ": \"" + mailbox + "\"";
                        break;
                    }

                    map[files[i]] = mailbox;
                }

                if (invalid == null)
                {
                    return map;
                }

                NSAlert invalidAlert = new NSAlert();
                invalidAlert.AlertStyle = NSAlertStyle.Warning;
                invalidAlert.Icon = NSImage.ImageNamed(NSImageName.Caution);
                invalidAlert.MessageText = "Invalid mailbox address";
                invalidAlert.InformativeText = "Enter a full email address (user@domain.com). " + invalid;
                invalidAlert.RunModal();
            }
        }

        /// <summary>
        /// Maps what is in the combo box, which is either one of the discovered mailboxes
        /// ("Alice <alice@domain.com>") or something typed by hand, to the SMTP address.
        /// </summary>
        static string ResolveMailboxChoice(string value, List<ExchangeAdminMailbox> mailboxes)
        {
            // Null and whitespace-only input both give an empty string, which the callers treat as
            // the signed-in mailbox.
            string text = (value ?? string.Empty).Trim();

            if (text.Length == 0)
            {
                return string.Empty;
            }

            // A value matching either the display text or the SMTP address of a discovered
            // mailbox, ignoring case, resolves to that mailbox's SMTP address; the first match
            // wins.
            ExchangeAdminMailbox selected = mailboxes.FirstOrDefault(m =>
                string.Equals(m.DisplayText, text, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(m.PrimarySmtpAddress, text, StringComparison.OrdinalIgnoreCase));

            if (selected != null)
            {
                return selected.PrimarySmtpAddress.Trim();
            }

            // The pasted display text "Alice <alice@domain.com>": keep only the address part.
            int open = text.LastIndexOf('<');
            int close = text.LastIndexOf('>');

            if (open >= 0 && close > open)
            {
                return text.Substring(open + 1, close - open - 1).Trim();
            }

            return text;
        }

        #endregion

        /// <summary>
        /// Starts the live "Saving Time" counter shown on the Saving screen. Ticks while
        /// conversion/upload runs and stops once the run is aborted or completed.
        /// </summary>
        private void StartSavingTimeDisplay()
        {
            // Disposes any earlier timer without writing a final time, so a restart never leaves
            // two timers updating the label.
            StopSavingTimeDisplay(false);

            BeginInvokeOnMainThread(() =>
            {
                SavingTime.Hidden = false;
                SavingTime.StringValue = "Saving Time: 00:00:00";
            });

            // The timer fires on a thread-pool thread, first after one second and then every
            // second, so the label update is posted to the main thread. Each tick recomputes the
            // elapsed time from _savingStartedAt, so a late tick never makes the count drift.
            _savingTimeTimer = new Timer(_ =>
            {
                try
                {
                    BeginInvokeOnMainThread(() =>
                    {
                        SavingTime.StringValue = "Saving Time: " + LogDll.FormatElapsed(DateTime.Now - _savingStartedAt);
                    });
                }
                catch
                {
                    // Window may already be gone.
                }
            }, null, 1000, 1000);
        }

        /// <summary>
        /// Stops the Saving Time counter and, when the run ended, leaves the final elapsed
        /// time on screen.
        /// </summary>
        private void StopSavingTimeDisplay(bool showFinalTime = true)
        {
            // The field is swapped to null before disposing, so a second call finds no timer and
            // does not dispose it twice.
            var t = _savingTimeTimer;
            _savingTimeTimer = null;

            if (t != null)
            {
                t.Dispose();
            }

            // A default _savingStartedAt means no run has been started, so no final time is shown.
            if (showFinalTime && _savingStartedAt != default(DateTime))
            {
                BeginInvokeOnMainThread(() =>
                {
                    SavingTime.Hidden = false;
                    SavingTime.StringValue = "Saving Time: " + LogDll.FormatElapsed(DateTime.Now - _savingStartedAt);
                });
            }
        }

        /// <summary>
        /// Refreshes the live Saving window failure counter. The count is displayed even
        /// when it is zero.
        /// </summary>
        private void UpdateFailedMessagesDisplay()
        {
            // Volatile.Read pairs with the Interlocked increments made on the worker thread;
            // negative values are shown as 0.
            int failed = Math.Max(0, Volatile.Read(ref _savingMessagesFailed));
            FailedMsg.Hidden = false;
            FailedMsg.StringValue = "Failed Messages: " + failed;

            // Red marks failures; the colour goes back to the theme colour when the count is reset
            // to zero for a new run.
            if (failed > 0)
            {
                FailedMsg.TextColor = NSColor.SystemRed;
            }
            else
            {
                FailedMsg.TextColor = iBKMode == 1 ? NSColor.Black : NSColor.White;
            }
        }

        /// <summary>
        /// Counts a message that could not be saved, writes it to the log and refreshes the
        /// live Saving window counter.
        /// </summary>
        /// <param name="savedFolder">
        /// Path of the product sub-folder the message's sibling items were written to. Empty when the failure occurred
        /// before the message name was known.
        /// </param>
        private void NoteMessageSaveFailure(MailMessage message, string folder, string savedFolder = "")
        {
            try
            {
                // Counted before anything else, so the failure is still counted if gathering the
                // details below throws.
                Interlocked.Increment(ref _savingMessagesFailed);

                string subject = string.Empty;
                string received = string.Empty;
                string sender = string.Empty;

                // Each message property is read in its own try block, so a getter that throws only
                // blanks that one field in the log entry.
                try { subject = message?.Subject ?? string.Empty; } catch { }
                try
                {
                    if (message != null)
                    {
                        received = message.Date.ToString("dd MMM yyyy HH:mm:ss");
                    }
                }
                catch
                {
                }

                try { sender = message?.From?.ToString() ?? string.Empty; } catch { }

                string source = string.Empty;

                try
                {
                    // The source MBOX path stays empty when the current file index is outside
                    // inputListFin.
                    if (ConstantsDll.iFileCount >= 0 && ConstantsDll.iFileCount < ConstantsDll.inputListFin.Count)
                    {
                        source = ConstantsDll.inputListFin[ConstantsDll.iFileCount];
                    }
                }
                catch
                {
                }

                LogDll.WriteMessageSaveFailure(source, folder, subject, received, sender, savedFolder);

                // Called from worker threads, so the counter refresh is posted to the main thread.
                BeginInvokeOnMainThread(UpdateFailedMessagesDisplay);
            }
            catch
            {
                // Failure reporting should never disturb a long-running conversion.
            }
        }

        /// <summary>
        /// Records how many messages a folder holds and how many were converted/uploaded, so a
        /// short folder total points at a folder that needs a retry. Messages an Advance Setting
        /// deliberately filtered out are shown as "Skipped by Filter", not as a loss to retry.
        /// </summary>
        private void WriteFolderDetailLog(string folder, int total, int converted, int failed)
        {
            string line = "Folder: " + folder +
                          " | Total Message Count: " + total +
                          " | Converted Message Count: " + converted +
                          " | Failed Message Count: " + Math.Max(0, failed);

            // Example: total 100, converted 90 and failed 4 give 6 skipped. The skipped count is
            // added only when filtering is on and the difference is positive, so losses in
            // unfiltered runs show up only as a short converted count.
            int skippedByFilter = total - converted - Math.Max(0, failed);

            if (mboxFilter.FilterEnabled && total > 0 && skippedByFilter > 0)
            {
                line += " | Skipped by Filter: " + skippedByFilter;
            }

            LogDll.WriteLog(line);
        }

        #region Failure reporting and diagnostics

        /// <summary>
        /// These export-type codes decide whether the run starts the network watch, how the
        /// destination is shown in the report and whether the Default Folders setting applies.
        /// </summary>
        private static bool IsCloudSavingType(int exportType)
        {
            return exportType == 7 || exportType == 8 || exportType == 9 ||
                   exportType == 12 || exportType == 13 || exportType == 16 ||
                   exportType == ExchangeExportType;
        }

        /// <summary>
        /// sysctl prints 1 for hw.optional.arm64 on Apple Silicon; any other output, a missing key
        /// or a failure to run the tool yields "Intel".
        /// </summary>
        private static string GetHardwareDescription()
        {
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo("/usr/sbin/sysctl", "-n hw.optional.arm64");
                processStartInfo.RedirectStandardOutput = true;
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;

                using (Process process = Process.Start(processStartInfo))
                {
                    string result = process.StandardOutput.ReadToEnd().Trim();
                    process.WaitForExit(2000);
                    return result == "1" ? "Apple Silicon" : "Intel";
                }
            }
            catch
            {
                return "Intel";
            }
        }

        /// <summary>
        /// Reads window controls such as CheckPST3 and PopupNameCon, so it runs on the main thread
        /// through BeginSavingLogReport. Each row is a label/value pair, and an exception keeps the
        /// rows gathered so far.
        /// </summary>
        private List<string[]> CaptureConversionSettings(bool cloudSaving)
        {
            List<string[]> rows = new List<string[]>();

            void Row(string label, string value)
            {
                rows.Add(new string[] { label, value });
            }

            try
            {
                bool localPst = iExportType == 0;

                Row("Separate PST per MBox",
                    localPst ? (bSeparatePst ? "Selected" : "Not Selected") : "Not Applicable");
                Row("Split PST",
                    localPst
                        ? (bSplitPst ? "Selected - " + (CheckPST3?.TitleOfSelectedItem ?? string.Empty) : "Not Selected")
                        : "Not Applicable");
                Row("Create Single CSV File",
                    iExportType == 6 ? (bSingleCSV ? "Selected" : "Not Selected") : "Not Applicable");
                Row("Include Images from External Links",
                    iExportType == 10 ? (ConstantsDll.bExImage ? "Selected" : "Not Selected") : "Not Applicable");
                Row("Copy Emails to Default Folders",
                    cloudSaving ? (bDefaultFolder ? "Yes" : "No") : "Not Applicable");

                if (iExportType == 7)
                {
                    Row("Google OAuth Authentication", gmailOAuthActive ? "Yes" : "No");
                }

                bool filters = mboxFilter.FilterEnabled;

                // An option reads "Not Selected" unless both the master Advance Settings switch
                // and the option itself are on; its value is appended only when it is not empty.
                string Filter(bool selected, string value)
                {
                    if (!filters || !selected)
                    {
                        return "Not Selected";
                    }

                    return string.IsNullOrEmpty(value) ? "Selected" : "Selected - " + value;
                }

                Row("Advance Settings for Selective Saving", filters ? "Selected" : "Not Selected");
                // A date type of 2 is reported as the sent date; any other value is reported as
                // the received date.
                Row("Date Filter",
                    (filters && mboxFilter.CheckReceivedDate)
                        ? "Selected - " + (mboxFilter.iDateType == 2 ? "Sent" : "Received") + " date from " +
                          mboxFilter.nsDate1.ToString("dd MMM yyyy") + " to " + mboxFilter.nsDate2.ToString("dd MMM yyyy")
                        : "Not Selected");
                Row("From Filter", Filter(mboxFilter.CheckFrom, mboxFilter.strFromCtrl));
                Row("To Filter", Filter(mboxFilter.CheckTo, mboxFilter.strToCtrl));
                Row("Cc Filter", Filter(mboxFilter.CheckCc, mboxFilter.strCcCtrl));
                Row("Bcc Filter", Filter(mboxFilter.CheckBcc, mboxFilter.strBccCtrl));
                Row("Subject Filter", Filter(mboxFilter.CheckSubject, mboxFilter.strSubCtrl));
                Row("Exclude Folders", Filter(mboxFilter.CheckFolderExclusion, string.Join(", ", mboxFilter.ExcludeFolderList ?? new List<string>())));
                Row("Exclude Empty Folders", Filter(mboxFilter.ReservedOption, null));
                Row("Exclude Email with Attachment(s)", Filter(mboxFilter.ExcludeWithAttachments, null));
                Row("Include Only Email with Attachment(s)", Filter(mboxFilter.ExcludeWithoutAttachments, null));

                // File naming is reported only for local outputs whose naming popup exists and is
                // enabled.
                bool namingApplies = !cloudSaving && PopupNameCon != null && PopupNameCon.Enabled;
                Row("File Naming", namingApplies ? (PopupNameCon.TitleOfSelectedItem ?? string.Empty) : "Not Applicable");
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + String.Format(ConstantsDll.One, ex) + " in VC.CCS.001");
            }

            return rows;
        }

        /// <summary>
        /// Opens a run's report. _savingStartedAt is set before the timer starts and before the
        /// report header is written, so the timer, the report start time and
        /// CompleteSavingLogReport all measure from the same moment. _savingReportOpen lets the
        /// report be completed only once.
        /// </summary>
        private void BeginSavingLogReport()
        {
            try
            {
                LogDll.BeginMessageFailureBatch();
                _savingStartedAt = DateTime.Now;
                _savingReportOpen = true;
                // Reset to zero so one run's failures cannot affect another run.
                Volatile.Write(ref _savingMessagesFailed, 0);
                BeginInvokeOnMainThread(UpdateFailedMessagesDisplay);
                StartSavingTimeDisplay();
                ConstantsDll.NetNotAvl = false;

                // Only cloud and Exchange runs watch the network, since local saving does not
                // depend on it.
                if (IsCloudSavingType(iExportType))
                {
                    StartNetworkWatch();
                }

                bool cloudSaving = IsCloudSavingType(iExportType);
                string product = ConstantsDll.PRODUCTNAMEFORIMAGE1;
                string operatingSystem = "macOS";
                List<string[]> settings = null;

                // InvokeOnMainThread waits, so product, operatingSystem and settings are filled in
                // before they are used below; each read keeps its default if it throws.
                InvokeOnMainThread(() =>
                {
                    try { product = View.Window?.Title ?? product; } catch { }
                    try { operatingSystem = "macOS " + NSProcessInfo.ProcessInfo.OperatingSystemVersionString; } catch { }
                    settings = CaptureConversionSettings(cloudSaving);
                });

                // The destination is the output path for local runs, the user and URL for
                // Exchange, the OAuth account for Gmail OAuth, and the IMAP address for other
                // cloud types.
                string destination = strDestFilePath;

                if (iExportType == ExchangeExportType)
                {
                    destination = ExchangeSettings.User + " (" + ExchangeSettings.Url + ")";
                }
                else if (iExportType == 7 && gmailOAuthActive)
                {
                    destination = string.IsNullOrWhiteSpace(IMAPEmail)
                        ? "Google account (OAuth sign-in)"
                        : IMAPEmail + " (OAuth)";
                }
                else if (cloudSaving)
                {
                    destination = IMAPEmail;
                }

                LogDll.BeginConversionReport(
                    product,
                    operatingSystem,
                    GetHardwareDescription(),
                    Constants.class1Obj.GetExportTypeString(iExportType),
                    destination,
                    _savingStartedAt);

                LogDll.WriteSection("Conversion Settings", '-');

                // settings stays null if the main-thread block failed before assigning it, and an
                // empty list is used instead.
                foreach (string[] row in settings ?? new List<string[]>())
                {
                    LogDll.WriteReportField(row[0], row[1]);
                }

                LogDll.WriteReportDivider();
                LogDll.WriteSection("Folder Details", '-');
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + String.Format(ConstantsDll.One, ex) + " in VC.BSLR.001");
            }
        }

        private void CompleteSavingLogReport(bool aborted)
        {
            try
            {
                // Returns at once unless a report is open, so calling this again after an abort or
                // a completion writes no second summary.
                if (!_savingReportOpen)
                {
                    return;
                }

                _savingReportOpen = false;
                StopSavingTimeDisplay(true);
                StopNetworkWatch();
                BeginInvokeOnMainThread(UpdateFailedMessagesDisplay);

                int failed = Math.Max(0, Volatile.Read(ref _savingMessagesFailed));
                int converted = 0;
                int found = 0;

                // Each total is summed in its own try block, so a failure leaves that total at
                // zero without losing the rest of the summary.
                try { converted = TotExportedCountList.Sum(); } catch { }
                try { found = ConstantsDll.TotMailCountList.Sum(); } catch { }

                LogDll.WriteReportDivider();
                LogDll.WriteSection("Conversion Summary", '-');
                LogDll.WriteReportField("Source Files", ConstantsDll.inputListFin.Count);
                LogDll.WriteReportField("Messages Converted", converted + "/" + found);
                LogDll.WriteReportField("Messages Failed", failed);

                if (mboxFilter.FilterEnabled)
                {
                    // Example: 500 found, 480 converted and 5 failed give 15 skipped; a negative
                    // result is shown as 0.
                    LogDll.WriteReportField("Messages Skipped by Filter", Math.Max(0, found - converted - failed));
                }

                // The failed-items folder is reported only when it belongs to this run, which is
                // checked by matching its run start time to _savingStartedAt.
                if (!string.IsNullOrEmpty(_failedCloudItemsRoot) && _failedCloudRunStarted == _savingStartedAt)
                {
                    LogDll.WriteReportField("Failed Messages Saved To", _failedCloudItemsRoot);
                }

                // Timing and status are written before the failure batch that was started in
                // BeginSavingLogReport is flushed.
                LogDll.WriteTimingAndStatus(aborted);
                LogDll.FlushMessageFailureBatch();
                LogDll.WriteLog("");
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + String.Format(ConstantsDll.One, ex) + " in VC.CSLR.001");
            }
        }

        /// <summary>
        /// The quick OS check returns false only when it reports no network; if that check throws,
        /// the HTTP probes decide. Each probe is a HEAD request with a 4-second timeout, and any
        /// HTTP response, even an error status, counts as reachable, because SendAsync throws only
        /// when no response arrives. With the two default probes, a full outage costs about 8
        /// seconds.
        /// </summary>
        public static bool IsInternetAvailable()
        {
            try
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    return false;
                }
            }
            catch
            {
                // Fall through to a real reachability probe.
            }

            // More than one endpoint, so a block on one of them does not read as "no internet".
            // MBX_PROBE_URLS (addresses separated by spaces) points the probe at other servers.
            string[] probes = Environment.GetEnvironmentVariable("MBX_PROBE_URLS")?.Split(' ', StringSplitOptions.RemoveEmptyEntries) ?? new[]
            {
                "https://www.google.com/generate_204",
                "https://login.microsoftonline.com/common/v2.0/.well-known/openid-configuration",
            };

            foreach (string url in probes)
            {
                try
                {
                    using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(4) })
                    using (var request = new HttpRequestMessage(HttpMethod.Head, url))
                    {
                        client.SendAsync(request).GetAwaiter().GetResult();
                        return true;
                    }
                }
                catch
                {
                    // Try the next probe; only return false once every probe has failed.
                }
            }

            return false;
        }

        /// <summary>
        /// True when the exception means the network or the cloud service could not be reached,
        /// which is the only reason saving is paused for.
        /// </summary>
        private static bool IsNetworkException(Exception e)
        {
            // Walks the InnerException chain and flattens any AggregateException it meets, so a
            // network error wrapped by a task or a library is still found.
            // OperationCanceledException covers HttpClient timeouts, which surface as
            // TaskCanceledException.
            for (Exception ex = e; ex != null; ex = ex.InnerException)
            {
                if (ex is System.Net.Sockets.SocketException ||
                    ex is HttpRequestException ||
                    ex is TimeoutException ||
                    ex is OperationCanceledException ||
                    ex is System.IO.IOException)
                {
                    return true;
                }

                if (ex is AggregateException agg)
                {
                    foreach (Exception inner in agg.Flatten().InnerExceptions)
                    {
                        if (IsNetworkException(inner))
                        {
                            return true;
                        }
                    }
                }
            }

            if (e == null)
            {
                return false;
            }

            // When no exception type matches, the full text, including inner exceptions, is
            // searched case-insensitively for known socket and DNS messages.
            string details = e.ToString();

            string[] networkMessages =
            {
                "No route to host",
                "Network is unreachable",
                "Network is down",
                "Connection reset",
                "Connection refused",
                "Connection timed out",
                "connection was closed",
                "The operation has timed out",
                "Name or service not known",
                "nodename nor servname",
                "Unable to read data from the transport",
                "The socket has been shut down",
                "No such host is known",
                "NameResolutionFailure",
                "Unable to connect to the remote server",
            };

            foreach (string networkMessage in networkMessages)
            {
                if (details.IndexOf(networkMessage, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stops saving until the internet connection is back. The check is repeated every
        /// minute, and the user can also re-check or exit from the dialog.
        /// Returns true once saving may continue, false when the user chose to exit.
        /// </summary>
        public bool WaitForInternet()
        {
            // The lock lets only one worker show the dialog at a time; a worker that waited
            // re-checks StopFlag and the connection once it gets the lock, so it usually returns
            // at once.
            lock (_internetGate)
            {
                if (StopFlag)
                {
                    return false;
                }

                if (IsInternetAvailable())
                {
                    ConstantsDll.NetNotAvl = false;
                    return true;
                }

                ConstantsDll.NetNotAvl = true;

                bool stillDown = false;

                // Repeats until the connection is back or the user exits; after the first pass the
                // dialog shows the "still not available" text.
                for (; ; )
                {
                    bool bContinue = true;

                    try
                    {
                        // The dialog runs synchronously on the main thread; if showing it throws,
                        // bContinue stays true and the loop simply probes again.
                        InvokeOnMainThread(() =>
                        {
                            bContinue = ShowInternetDownDialog(stillDown);
                        });
                    }
                    catch (Exception ex)
                    {
                        LogDll.WriteErrorLog(" " + String.Format(ConstantsDll.One, ex) + " in VC.WFI.001");
                    }

                    // Exit sets StopFlag, so other workers waiting on the lock also return false.
                    if (!bContinue)
                    {
                        StopFlag = true;
                        ConstantsDll.NetNotAvl = false;
                        LogDll.WriteLog("Saving stopped by the user after the internet connection was lost.");
                        return false;
                    }

                    if (IsInternetAvailable())
                    {
                        ConstantsDll.NetNotAvl = false;
                        LogDll.WriteErrorLog(" Internet connection restored, saving resumed in VC.WFI.002");
                        return true;
                    }

                    stillDown = true;
                }
            }
        }

        /// <summary>
        /// Shows the "Internet connection lost" popup and re-checks the connection about once
        /// a minute while it is on screen. The moment the connection is back the dialog is closed
        /// by itself. "Continue" checks again at once and "Exit" stops the run.
        /// Returns true to keep saving, false when the user chose to exit.
        /// </summary>
        public bool ShowInternetDownDialog(bool stillDown)
        {
            // The token is cancelled in finally however the dialog ends, which wakes the checker
            // task so it stops probing.
            var cts = new CancellationTokenSource();

            try
            {
                using (NSAlert alert = new NSAlert())
                {
                    alert.Icon = NSImage.ImageNamed(NSImageName.Caution);
                    alert.AlertStyle = NSAlertStyle.Warning;
                    alert.MessageText = "Internet connection lost";
                    alert.InformativeText = InternetDownText(stillDown, null);

                    alert.AddButton("Continue");
                    alert.AddButton("Exit");

                    bool dialogOpen = true;
                    // The checker closes the alert with this same code, so RunModal returns as if
                    // Continue had been clicked.
                    nint continueCode = (int)NSAlertButtonReturn.First;

                    var token = cts.Token;

                    // Probes once a minute in the background while the modal alert blocks the main
                    // thread.
                    Task.Run(() =>
                    {
                        while (!token.IsCancellationRequested)
                        {
                            // Also wake early when the dialog is settled, so this loop does not
                            // keep probing the network for another minute.
                            if (token.WaitHandle.WaitOne(TimeSpan.FromSeconds(60)))
                            {
                                return;
                            }

                            bool back = IsInternetAvailable();
                            string checkedAt = DateTime.Now.ToString("HH:mm:ss");

                            // dialogOpen is read and written only on the main thread, so a result
                            // posted after the alert has closed is ignored.
                            BeginInvokeOnMainThread(() =>
                            {
                                if (!dialogOpen || token.IsCancellationRequested)
                                {
                                    return;
                                }

                                if (back)
                                {
                                    dialogOpen = false;
                                    NSApplication.SharedApplication.StopModalWithCode(continueCode);
                                    return;
                                }

                                alert.InformativeText = InternetDownText(true, checkedAt);
                                // Layout resizes the alert to fit the longer text with the check
                                // time.
                                alert.Layout();
                            });

                            // Once the connection is back the task stops; WaitForInternet probes
                            // again after the dialog returns.
                            if (back)
                            {
                                return;
                            }
                        }
                    });

                    nint response = alert.RunModal();
                    dialogOpen = false;

                    return response == continueCode;
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + String.Format(ConstantsDll.One, ex) + " in VC.SIDD.001");
                // When the dialog fails, true keeps the run going, and WaitForInternet then probes
                // the connection again.
                return true;
            }
            finally
            {
                cts.Cancel();
            }
        }

        /// <summary>
        /// The first dialog explains the pause; later ones say the connection is still down and add
        /// the time of the last background check when one has run.
        /// </summary>
        private static string InternetDownText(bool stillDown, string lastCheck)
        {
            string text = stillDown
                ? "The internet connection is still not available" +
                  (string.IsNullOrEmpty(lastCheck) ? "" : " (checked at " + lastCheck + ")") + ".\n\n"
                : "Saving is paused because this Mac is not connected to the internet.\n\n";

            return text +
                   "Saving will resume automatically as soon as the connection is back. " +
                   "The connection is checked every minute.\n\n" +
                   "Click Continue to check now, or Exit to stop saving. Everything saved so far is kept.";
        }
        #endregion
    }
}
