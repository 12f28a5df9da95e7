/*
 * Apart from the saving-time refresh, each On… method here is private, takes no arguments and
 * makes exactly one call into a shared ViewController step such as HideFirstProgressBar,
 * UpdateIntermediateProgressBar, UpdateExportStatus, UpdateProgressBar,
 * UpdateExportStatusOnComplete, OnExportComplete or an alert method. Handlers are grouped under an
 * operation name with numeric suffixes. The suffix does not follow the step order: in several
 * groups suffix 3 updates the intermediate bar and suffix 1 the status. Most failure groups pair
 * an alert with HideFirstProgressBar, ShowXButton, EnableTab4BackButton and BackButtonClick(null).
 * The file also holds a label refresh that reads the shared _savingStartedAt field, a
 * null-tolerant checkbox test, and the fields of a nested header view.
 */
using System;
using AppKit;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Progress callbacks for one operation follow a common pattern: hide the first progress
        /// bar, update the intermediate bar, update the export status, then the main bar, and
        /// finally mark completion.
        /// </summary>
        private void OngetTotal()
        {
            // Like the base handler of most progress groups here, the unsuffixed OngetTotal hides
            // the first bar. Suffix 5 of the same group makes the same call, so
            // HideFirstProgressBar can be reached from two callbacks of one operation.
            HideFirstProgressBar();
        }

        /// <summary>
        /// In this group the intermediate-bar step is suffix 3, not suffix 1. Check a handler's
        /// body rather than its number before rewiring it.
        /// </summary>
        private void OngetTotal3()
        {
            UpdateIntermediateProgressBar();
        }

        /// <summary>
        /// Suffixes 4 and 1 have identical bodies, so this group refreshes the status from two
        /// separate callbacks.
        /// </summary>
        private void OngetTotal4()
        {
            UpdateExportStatus();
        }

        private void OngetTotal1()
        {
            UpdateExportStatus();
        }

        /// <summary>
        /// Suffix 2 is the only handler in this group that calls UpdateProgressBar.
        /// </summary>
        private void OngetTotal2()
        {
            UpdateProgressBar();
        }

        /// <summary>
        /// Suffix 5 repeats the base handler's call, which gives the group a second point where the
        /// first bar is hidden.
        /// </summary>
        private void OngetTotal5()
        {
            HideFirstProgressBar();
        }

        /// <summary>
        /// Completion is split across two callbacks. This one writes only the completion status and
        /// does not call OnExportComplete itself.
        /// </summary>
        private void OngetTotal7()
        {
            // Completion runs the status update before OnExportComplete, so the final status text
            // is in place when the completion step runs.
            UpdateExportStatusOnComplete();
        }

        /// <summary>
        /// Suffix 6 holds the group's only call to OnExportComplete, so a change to how this
        /// operation finishes belongs here.
        /// </summary>
        private void OngetTotal6()
        {
            OnExportComplete();
        }

        /// <summary>
        /// Folder export start has four handlers and, unlike OngetTotal, no main-bar or completion
        /// step.
        /// </summary>
        private void OnStartFolderExport()
        {
            HideFirstProgressBar();
        }

        /// <summary>
        /// Here the intermediate-bar step is suffix 1, not suffix 3 as in the neighbouring groups.
        /// </summary>
        private void OnStartFolderExport1()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnStartFolderExport2()
        {
            UpdateExportStatus();
        }

        private void OnStartFolderExport3()
        {
            UpdateExportStatus();
        }

        /// <summary>
        /// The X-button group matches OngetTotal suffix for suffix. The base and 5 hide the bar, 3
        /// updates the intermediate bar, 4 and 1 update the status, 2 updates the main bar, 7
        /// writes the completion status and 6 completes.
        /// </summary>
        private void OnXButtonClicked()
        {
            HideFirstProgressBar();
        }

        private void OnXButtonClicked3()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnXButtonClicked4()
        {
            UpdateExportStatus();
        }

        private void OnXButtonClicked1()
        {
            UpdateExportStatus();
        }

        private void OnXButtonClicked2()
        {
            UpdateProgressBar();
        }

        private void OnXButtonClicked5()
        {
            HideFirstProgressBar();
        }

        /// <summary>
        /// As in OngetTotal, the completion status and OnExportComplete sit on suffixes 7 and 6,
        /// which are two separate handlers.
        /// </summary>
        private void OnXButtonClicked7()
        {
            UpdateExportStatusOnComplete();
        }

        private void OnXButtonClicked6()
        {
            OnExportComplete();
        }

        /// <summary>
        /// Auth export start has the same four-handler shape as folder export start. Suffix 1
        /// updates the intermediate bar and suffixes 2 and 3 update the status.
        /// </summary>
        private void OnStartAuthExport()
        {
            HideFirstProgressBar();
        }

        private void OnStartAuthExport1()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnStartAuthExport2()
        {
            UpdateExportStatus();
        }

        private void OnStartAuthExport3()
        {
            UpdateExportStatus();
        }

        /// <summary>
        /// The auth-token group uses the same eight handlers and suffix mapping as OngetTotal, so
        /// an edit to one of these progress groups has to be repeated by hand in each sibling.
        /// </summary>
        private void OngetAuthTokenAsync()
        {
            HideFirstProgressBar();
        }

        private void OngetAuthTokenAsync3()
        {
            UpdateIntermediateProgressBar();
        }

        private void OngetAuthTokenAsync4()
        {
            UpdateExportStatus();
        }

        private void OngetAuthTokenAsync1()
        {
            UpdateExportStatus();
        }

        private void OngetAuthTokenAsync2()
        {
            UpdateProgressBar();
        }

        private void OngetAuthTokenAsync5()
        {
            HideFirstProgressBar();
        }

        private void OngetAuthTokenAsync7()
        {
            UpdateExportStatusOnComplete();
        }

        private void OngetAuthTokenAsync6()
        {
            OnExportComplete();
        }

        /// <summary>
        /// Login callbacks split by failure kind: a login alert, a timeout alert, and a general
        /// IMAP alert. Each handler only shows its alert; restoring the controls is done by the
        /// separate handlers that follow.
        /// </summary>
        private void OnimapLogin()
        {
            IMAPLoginAlert();
        }

        /// <summary>
        /// IMAPTimeOutAlert is the only call in suffix 9. The login group has no suffix 1, 6 or 7,
        /// so the numbers do not form a sequence.
        /// </summary>
        private void OnimapLogin9()
        {
            IMAPTimeOutAlert();
        }

        private void OnimapLogin8()
        {
            IMAPAlert();
        }

        /// <summary>
        /// Suffix 4 is where this failure path gives up the progress display. The three alert
        /// handlers above call only their alert method.
        /// </summary>
        private void OnimapLogin4()
        {
            HideFirstProgressBar();
        }

        /// <summary>
        /// Error path: after the alert, the progress bar is hidden, the X button shown and the tab
        /// 4 back button enabled before navigating back, so the user is never left on a screen with
        /// no way out.
        /// </summary>
        private void OnimapLogin2()
        {
            ShowXButton();
        }

        /// <summary>
        /// Enabling the Back button and pressing it are separate callbacks. The control can
        /// therefore be re-enabled even when the callback that navigates back is not raised.
        /// </summary>
        private void OnimapLogin3()
        {
            EnableTab4BackButton();
        }

        /// <summary>
        /// Passing null as the sender reuses the Back button handler for programmatic navigation,
        /// so that handler must not dereference its sender.
        /// </summary>
        private void OnimapLogin5()
        {
            BackButtonClick(null);
        }

        /// <summary>
        /// Connecting to the IMAP server has one hide and one intermediate update, and suffixes 1,
        /// 2, 4 and 5 all call UpdateExportStatus. No handler in the group calls UpdateProgressBar
        /// or OnExportComplete.
        /// </summary>
        private void OnconnectImapServer()
        {
            HideFirstProgressBar();
        }

        private void OnconnectImapServer3()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnconnectImapServer4()
        {
            UpdateExportStatus();
        }

        private void OnconnectImapServer1()
        {
            UpdateExportStatus();
        }

        private void OnconnectImapServer2()
        {
            UpdateExportStatus();
        }

        private void OnconnectImapServer5()
        {
            UpdateExportStatus();
        }

        /// <summary>
        /// Fetching all messages uses the full eight-handler progress mapping, with
        /// UpdateExportStatusOnComplete on suffix 7 and OnExportComplete on suffix 6.
        /// </summary>
        private void OnGetAllMessagesFromMailbox()
        {
            HideFirstProgressBar();
        }

        private void OnGetAllMessagesFromMailbox3()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnGetAllMessagesFromMailbox4()
        {
            UpdateExportStatus();
        }

        private void OnGetAllMessagesFromMailbox1()
        {
            UpdateExportStatus();
        }

        private void OnGetAllMessagesFromMailbox2()
        {
            UpdateProgressBar();
        }

        private void OnGetAllMessagesFromMailbox5()
        {
            HideFirstProgressBar();
        }

        private void OnGetAllMessagesFromMailbox7()
        {
            UpdateExportStatusOnComplete();
        }

        private void OnGetAllMessagesFromMailbox6()
        {
            OnExportComplete();
        }

        /// <summary>
        /// A successful login only brings the window to the front; progress is reported by the
        /// other callbacks.
        /// </summary>
        private void OnimapLoginSuccess()
        {
            BringWindowFront();
        }

        /// <summary>
        /// Export failures use the general IMAP alert, then the same recovery sequence as a failed
        /// login.
        /// </summary>
        private void OnimapExportMessages()
        {
            IMAPAlert();
        }

        /// <summary>
        /// The other three recovery steps of this path sit on suffixes 1, 2 and 3. That differs
        /// from the login group, where suffix 2 shows the X button and suffix 5 presses Back.
        /// </summary>
        private void OnimapExportMessages4()
        {
            HideFirstProgressBar();
        }

        private void OnimapExportMessages1()
        {
            ShowXButton();
        }

        private void OnimapExportMessages2()
        {
            EnableTab4BackButton();
        }

        private void OnimapExportMessages3()
        {
            BackButtonClick(null);
        }

        /// <summary>
        /// A second export failure path with the same alert and recovery steps as the one above.
        /// </summary>
        private void OnimapExportMessages6()
        {
            IMAPAlert();
        }

        /// <summary>
        /// Suffixes 6 to 10 keep these method names distinct from the first failure path of the
        /// same operation. The bodies are the same five calls.
        /// </summary>
        private void OnimapExportMessages7()
        {
            HideFirstProgressBar();
        }

        private void OnimapExportMessages8()
        {
            ShowXButton();
        }

        private void OnimapExportMessages9()
        {
            EnableTab4BackButton();
        }

        private void OnimapExportMessages10()
        {
            BackButtonClick(null);
        }

        /// <summary>
        /// Cloud folder creation failure shows the folder-failed alert, then restores navigation
        /// the same way as the IMAP error paths.
        /// </summary>
        private void OncreateFolderInCloud()
        {
            CreateFolderFailedAlert();
        }

        private void OncreateFolderInCloud4()
        {
            HideFirstProgressBar();
        }

        private void OncreateFolderInCloud1()
        {
            ShowXButton();
        }

        private void OncreateFolderInCloud2()
        {
            EnableTab4BackButton();
        }

        private void OncreateFolderInCloud3()
        {
            BackButtonClick(null);
        }

        /// <summary>
        /// Besides its recovery steps, this group has two status-only handlers, suffixes 5 and 7,
        /// which update the status without showing the alert.
        /// </summary>
        private void OncreateFolderInCloud5()
        {
            UpdateExportStatus();
        }

        private void OncreateFolderInCloud7()
        {
            UpdateExportStatus();
        }

        /// <summary>
        /// Folder deletion reports through status updates only and never calls a completion step.
        /// </summary>
        private void OnDeleteServerFolder()
        {
            HideFirstProgressBar();
        }

        private void OnDeleteServerFolder3()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnDeleteServerFolder4()
        {
            UpdateExportStatus();
        }

        private void OnDeleteServerFolder1()
        {
            UpdateExportStatus();
        }

        private void OnDeleteServerFolder2()
        {
            UpdateExportStatus();
        }

        private void OnDeleteServerFolder7()
        {
            UpdateExportStatus();
        }

        private void OnDeleteServerFolder6()
        {
            UpdateExportStatus();
        }

        /// <summary>
        /// This capital-G group has eight handlers and is distinct from OngetImapTotalSize further
        /// down, which has fourteen. C# names are case-sensitive, so both sets can coexist.
        /// </summary>
        private void OnGetImapTotalSize()
        {
            HideFirstProgressBar();
        }

        private void OnGetImapTotalSize3()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnGetImapTotalSize4()
        {
            UpdateExportStatus();
        }

        private void OnGetImapTotalSize1()
        {
            UpdateExportStatus();
        }

        private void OnGetImapTotalSize2()
        {
            UpdateProgressBar();
        }

        private void OnGetImapTotalSize5()
        {
            HideFirstProgressBar();
        }

        private void OnGetImapTotalSize7()
        {
            UpdateExportStatusOnComplete();
        }

        private void OnGetImapTotalSize6()
        {
            OnExportComplete();
        }

        /// <summary>
        /// Folder creation failure without an alert of its own: only the controls are restored and
        /// the view navigates back.
        /// </summary>
        private void OnimapCreateFolderFailed()
        {
            HideFirstProgressBar();
        }

        private void OnimapCreateFolderFailed1()
        {
            ShowXButton();
        }

        private void OnimapCreateFolderFailed2()
        {
            EnableTab4BackButton();
        }

        private void OnimapCreateFolderFailed3()
        {
            BackButtonClick(null);
        }

        /// <summary>
        /// The login-failed group has the same five bodies as the first export failure path. It
        /// uses the general IMAP alert rather than the login or timeout alerts.
        /// </summary>
        private void OnimapLoginFailed()
        {
            IMAPAlert();
        }

        private void OnimapLoginFailed4()
        {
            HideFirstProgressBar();
        }

        private void OnimapLoginFailed1()
        {
            ShowXButton();
        }

        private void OnimapLoginFailed2()
        {
            EnableTab4BackButton();
        }

        private void OnimapLoginFailed3()
        {
            BackButtonClick(null);
        }

        /// <summary>
        /// Gmail folder creation failure shares the folder-failed alert and recovery steps with the
        /// cloud folder path.
        /// </summary>
        private void OnimapCreatGmailFolder()
        {
            CreateFolderFailedAlert();
        }

        /// <summary>
        /// In this group suffix 3 hides the bar and suffix 4 presses Back, the reverse of the
        /// numbering in the cloud-folder group.
        /// </summary>
        private void OnimapCreatGmailFolder3()
        {
            HideFirstProgressBar();
        }

        private void OnimapCreatGmailFolder1()
        {
            ShowXButton();
        }

        private void OnimapCreatGmailFolder2()
        {
            EnableTab4BackButton();
        }

        private void OnimapCreatGmailFolder4()
        {
            BackButtonClick(null);
        }

        /// <summary>
        /// This local-export group opens with a status update rather than a hide. It has two
        /// hide-and-intermediate pairs (suffix 4 with 1, and 7 with 8), one main-bar update on
        /// suffix 15 and the completion pair on 17 and 18.
        /// </summary>
        private void OnimapExportMessagesToLocal()
        {
            UpdateExportStatus();
        }

        private void OnimapExportMessagesToLocal6()
        {
            UpdateExportStatus();
        }

        private void OnimapExportMessagesToLocal4()
        {
            HideFirstProgressBar();
        }

        private void OnimapExportMessagesToLocal1()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnimapExportMessagesToLocal2()
        {
            UpdateExportStatus();
        }

        private void OnimapExportMessagesToLocal3()
        {
            UpdateExportStatus();
        }

        /// <summary>
        /// Suffixes 10, 11 and 12 are more status-only callbacks. UpdateExportStatus is reached
        /// from nine handlers in this group.
        /// </summary>
        private void OnimapExportMessagesToLocal10()
        {
            UpdateExportStatus();
        }

        private void OnimapExportMessagesToLocal11()
        {
            UpdateExportStatus();
        }

        private void OnimapExportMessagesToLocal12()
        {
            UpdateExportStatus();
        }

        private void OnimapExportMessagesToLocal7()
        {
            HideFirstProgressBar();
        }

        private void OnimapExportMessagesToLocal8()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnimapExportMessagesToLocal13()
        {
            UpdateExportStatus();
        }

        private void OnimapExportMessagesToLocal14()
        {
            UpdateExportStatus();
        }

        private void OnimapExportMessagesToLocal15()
        {
            UpdateProgressBar();
        }

        private void OnimapExportMessagesToLocal16()
        {
            HideFirstProgressBar();
        }

        private void OnimapExportMessagesToLocal17()
        {
            UpdateExportStatusOnComplete();
        }

        private void OnimapExportMessagesToLocal18()
        {
            OnExportComplete();
        }

        /// <summary>
        /// This group holds all three alert kinds and the four recovery steps.
        /// OnloginAndGetMessageCount below has the same seven bodies under different suffixes.
        /// </summary>
        private void OnimapLogined()
        {
            IMAPLoginAlert();
        }

        private void OnimapLogined3()
        {
            IMAPTimeOutAlert();
        }

        private void OnimapLogined4()
        {
            IMAPAlert();
        }

        private void OnimapLogined5()
        {
            HideFirstProgressBar();
        }

        private void OnimapLogined7()
        {
            ShowXButton();
        }

        private void OnimapLogined8()
        {
            EnableTab4BackButton();
        }

        private void OnimapLogined9()
        {
            BackButtonClick(null);
        }

        /// <summary>
        /// This lower-case group first has status-only suffixes 1, 2, 4 and 5, like
        /// OnconnectImapServer. Suffixes 10 to 17 then hold a complete progress run, ending with
        /// UpdateExportStatusOnComplete on 16 and OnExportComplete on 17.
        /// </summary>
        private void OngetImapTotalSize()
        {
            HideFirstProgressBar();
        }

        private void OngetImapTotalSize3()
        {
            UpdateIntermediateProgressBar();
        }

        private void OngetImapTotalSize4()
        {
            UpdateExportStatus();
        }

        private void OngetImapTotalSize1()
        {
            UpdateExportStatus();
        }

        private void OngetImapTotalSize2()
        {
            UpdateExportStatus();
        }

        private void OngetImapTotalSize5()
        {
            UpdateExportStatus();
        }

        private void OngetImapTotalSize10()
        {
            HideFirstProgressBar();
        }

        private void OngetImapTotalSize11()
        {
            UpdateIntermediateProgressBar();
        }

        private void OngetImapTotalSize12()
        {
            UpdateExportStatus();
        }

        private void OngetImapTotalSize13()
        {
            UpdateExportStatus();
        }

        private void OngetImapTotalSize14()
        {
            UpdateProgressBar();
        }

        private void OngetImapTotalSize15()
        {
            HideFirstProgressBar();
        }

        private void OngetImapTotalSize16()
        {
            UpdateExportStatusOnComplete();
        }

        private void OngetImapTotalSize17()
        {
            OnExportComplete();
        }

        /// <summary>
        /// Folder message export uses consecutive suffixes 1 to 11. The base with suffix 1 and
        /// suffix 4 with suffix 5 form two hide-and-intermediate pairs, and suffix 8 is the only
        /// main-bar update.
        /// </summary>
        private void OnExportFolderMessages()
        {
            HideFirstProgressBar();
        }

        private void OnExportFolderMessages1()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnExportFolderMessages2()
        {
            UpdateExportStatus();
        }

        private void OnExportFolderMessages3()
        {
            UpdateExportStatus();
        }

        private void OnExportFolderMessages4()
        {
            HideFirstProgressBar();
        }

        private void OnExportFolderMessages5()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnExportFolderMessages6()
        {
            UpdateExportStatus();
        }

        private void OnExportFolderMessages7()
        {
            UpdateExportStatus();
        }

        private void OnExportFolderMessages8()
        {
            UpdateProgressBar();
        }

        private void OnExportFolderMessages9()
        {
            HideFirstProgressBar();
        }

        private void OnExportFolderMessages10()
        {
            UpdateExportStatusOnComplete();
        }

        private void OnExportFolderMessages11()
        {
            OnExportComplete();
        }

        /// <summary>
        /// Mbox errors show the mbox alert; the remaining handlers in this group reuse the ordinary
        /// progress and completion steps.
        /// </summary>
        private void OnmboxError()
        {
            MboxErrorAlert();
        }

        private void OnmboxError2()
        {
            MboxErrorAlert();
        }

        private void OnmboxError3()
        {
            HideFirstProgressBar();
        }

        private void OnmboxError4()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnmboxError5()
        {
            UpdateExportStatus();
        }

        /// <summary>
        /// MboxErrorAlert is called from four handlers in this group: the base and suffixes 1, 2
        /// and 9. One mbox failure can therefore be reported from several callbacks.
        /// </summary>
        private void OnmboxError1()
        {
            MboxErrorAlert();
        }

        private void OnmboxError9()
        {
            MboxErrorAlert();
        }

        private void OnmboxError6()
        {
            UpdateExportStatus();
        }

        private void OnmboxError7()
        {
            HideFirstProgressBar();
        }

        private void OnmboxError8()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnmboxError13()
        {
            UpdateExportStatus();
        }

        private void OnmboxError14()
        {
            UpdateExportStatus();
        }

        private void OnmboxError15()
        {
            UpdateProgressBar();
        }

        /// <summary>
        /// Suffixes 10, 11 and 12 end the mbox group the same way as a successful export. No
        /// handler in the group calls BackButtonClick or ShowXButton.
        /// </summary>
        private void OnmboxError10()
        {
            HideFirstProgressBar();
        }

        private void OnmboxError11()
        {
            UpdateExportStatusOnComplete();
        }

        private void OnmboxError12()
        {
            OnExportComplete();
        }

        private void OnloginAndGetMessageCount()
        {
            IMAPLoginAlert();
        }

        private void OnloginAndGetMessageCount3()
        {
            IMAPTimeOutAlert();
        }

        private void OnloginAndGetMessageCount4()
        {
            IMAPAlert();
        }

        private void OnloginAndGetMessageCount1()
        {
            HideFirstProgressBar();
        }

        private void OnloginAndGetMessageCount2()
        {
            ShowXButton();
        }

        private void OnloginAndGetMessageCount5()
        {
            EnableTab4BackButton();
        }

        private void OnloginAndGetMessageCount7()
        {
            BackButtonClick(null);
        }

        /// <summary>
        /// Deleting an IMAP folder has the same six bodies as OnconnectImapServer: one hide, one
        /// intermediate update and four status updates.
        /// </summary>
        private void OnDeleteImapFolder()
        {
            HideFirstProgressBar();
        }

        private void OnDeleteImapFolder3()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnDeleteImapFolder4()
        {
            UpdateExportStatus();
        }

        private void OnDeleteImapFolder1()
        {
            UpdateExportStatus();
        }

        private void OnDeleteImapFolder2()
        {
            UpdateExportStatus();
        }

        private void OnDeleteImapFolder5()
        {
            UpdateExportStatus();
        }

        /// <summary>
        /// Gmail export uses consecutive suffixes 1 to 7 for the same eight calls as OngetTotal.
        /// </summary>
        private void OnExportGmailMessages()
        {
            HideFirstProgressBar();
        }

        private void OnExportGmailMessages1()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnExportGmailMessages2()
        {
            UpdateExportStatus();
        }

        private void OnExportGmailMessages3()
        {
            UpdateExportStatus();
        }

        private void OnExportGmailMessages4()
        {
            UpdateProgressBar();
        }

        private void OnExportGmailMessages5()
        {
            HideFirstProgressBar();
        }

        private void OnExportGmailMessages6()
        {
            UpdateExportStatusOnComplete();
        }

        private void OnExportGmailMessages7()
        {
            OnExportComplete();
        }

        /// <summary>
        /// Gmail folder creation has two hide-and-intermediate pairs, the base with 3 and 5 with 6.
        /// Its completion pair sits on suffixes 7 and 12.
        /// </summary>
        private void OncreateGmailFolder()
        {
            HideFirstProgressBar();
        }

        private void OncreateGmailFolder3()
        {
            UpdateIntermediateProgressBar();
        }

        private void OncreateGmailFolder4()
        {
            UpdateExportStatus();
        }

        private void OncreateGmailFolder1()
        {
            UpdateExportStatus();
        }

        private void OncreateGmailFolder5()
        {
            HideFirstProgressBar();
        }

        private void OncreateGmailFolder6()
        {
            UpdateIntermediateProgressBar();
        }

        private void OncreateGmailFolder13()
        {
            UpdateExportStatus();
        }

        private void OncreateGmailFolder14()
        {
            UpdateExportStatus();
        }

        private void OncreateGmailFolder15()
        {
            UpdateProgressBar();
        }

        private void OncreateGmailFolder16()
        {
            HideFirstProgressBar();
        }

        private void OncreateGmailFolder7()
        {
            UpdateExportStatusOnComplete();
        }

        private void OncreateGmailFolder12()
        {
            OnExportComplete();
        }

        /// <summary>
        /// Attachment download has four handlers, and none of them updates the main bar or marks
        /// completion.
        /// </summary>
        private void OnDownloadAttachment()
        {
            HideFirstProgressBar();
        }

        private void OnDownloadAttachment3()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnDownloadAttachment4()
        {
            UpdateExportStatus();
        }

        private void OnDownloadAttachment1()
        {
            UpdateExportStatus();
        }

        /// <summary>
        /// Mailbox creation uses the standard eight-handler mapping, with suffix 2 as the only
        /// main-bar update.
        /// </summary>
        private void OnCreateMailbox()
        {
            HideFirstProgressBar();
        }

        private void OnCreateMailbox3()
        {
            UpdateIntermediateProgressBar();
        }

        private void OnCreateMailbox4()
        {
            UpdateExportStatus();
        }

        private void OnCreateMailbox1()
        {
            UpdateExportStatus();
        }

        private void OnCreateMailbox2()
        {
            UpdateProgressBar();
        }

        private void OnCreateMailbox5()
        {
            HideFirstProgressBar();
        }

        private void OnCreateMailbox7()
        {
            UpdateExportStatusOnComplete();
        }

        private void OnCreateMailbox6()
        {
            OnExportComplete();
        }

        /// <summary>
        /// The export finish sequence: hide the first bar, write the completion status, then run
        /// the completion step.
        /// </summary>
        private void OnExportFinished()
        {
            HideFirstProgressBar();
        }

        private void OnExportFinished1()
        {
            UpdateExportStatusOnComplete();
        }

        private void OnExportFinished2()
        {
            OnExportComplete();
        }

        /// <summary>
        /// This method only reads _savingStartedAt and rebuilds the whole label text on each call.
        /// Calling it repeatedly just refreshes the shown span, with no state kept between calls.
        /// </summary>
        private void OnSavingTimeUpdate()
        {
            // Unhide before writing the text so the first tick after saving starts is visible;
            // nothing in this method hides it again.
            SavingTime.Hidden = false;
            // Elapsed time is measured from _savingStartedAt to the current local clock, so
            // _savingStartedAt must be set before the first update or the shown span is
            // meaningless. Formatting of the span is left to LogDll.FormatElapsed.
            SavingTime.StringValue = "Saving Time: " + LogDll.FormatElapsed(DateTime.Now - _savingStartedAt);
        }

        /// <summary>
        /// Reports whether the given button is checked. A null button yields false, because the
        /// null-conditional gives a null bool? that never equals On; Mixed and Off also yield
        /// false.
        /// </summary>
        internal static bool CheckTwoBackPage(NSButton b)
        {
            // Compare with == rather than reading the state as a bool so the null case is handled
            // without a separate check.
            return b?.State == NSCellStateValue.On;
        }

        private sealed partial class ResizableHeaderView : NSView
        {
            /// <summary>
            /// Raised with an int argument when a header menu item is chosen; subscribers must
            /// handle a null event themselves when raising it.
            /// </summary>
            public event Action<int> MenuItemClicked;
            
            /// <summary>
            /// Each of these view references is readonly, so it can be assigned only in a field
            /// initializer or a constructor of ResizableHeaderView, including one in another part
            /// of this partial class. The views they point to stay mutable.
            /// </summary>
            readonly NSView topView;
            readonly NSView menuView;
            /// <summary>
            /// The header holds one image view and two text fields besides the two plain container
            /// views above.
            /// </summary>
            readonly NSImageView iconView;
            readonly NSTextField titleLabel;
            readonly NSTextField subtitleLabel;
            /// <summary>
            /// Menu buttons are held in an array that is fixed once assigned.
            /// </summary>
            readonly NSButton[] menuButtons;
        }
    }
}
