using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using AppKit;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;

namespace MacMBoxExport
{
	// The export run started by Export on Tab31 (ThreadRunFunc), the PST split size it uses and
	// the Tab4 column resize scheduled before it.
	public partial class ViewController : NSViewController
	{
		// The size in bytes at which Split PST starts the next PST file.
		long lSplitSize;

		void PSTSplitSizeCalculation ()
		{
			// CheckPST3's items in order: 500 MB, 1 GB, 2 GB, 5 GB, 10 GB, 20 GB.
			long[] sizesMB = { 500, 1024, 2048, 5120, 10240, 20480 };
			lSplitSize = sizesMB [iSplitSizeIndex] * 1024 * 1024;
		}

		void ScheduleTab4ColumnResize ()
		{
			// Posted to the main loop, so the table lays out its columns once Tab4 is shown.
			BeginInvokeOnMainThread (Tab4Table.Layout);
		}

		// The file formats' codes are not written in the code (their titles are hidden values): they
		// take the codes GetExportTypeString leaves without a named type (1-5, 14, 15, 17) in the
		// order the savers stand: 1 MSG SaveAsMsg, 2 EML SaveAsEml, 3 EMLX SaveAsEmlx, 4 HTML
		// SaveAsHtml + AddHtmlHeaderAndSaveAttachments, 5 MHTML SaveAsMhtml; PDF (10) takes index 6.
		// ResolveUniqueFileName has no extension case for EMLX, MHTML and PDF (type 0, its case that
		// reads hidden values), so their numbered duplicate names get none.
		static readonly string[] FileExtensions = { ".pst", ".msg", ".eml", ".emlx", ".html", ".mhtml", ".pdf" };
		static readonly int[] UniqueNameFileTypes = { 9, 3, 5, 0, 6, 0, 0 };

		void ThreadRunFunc ()
		{
			MailExporter exporter = Constants.class1Obj;
			PersonalStorage PSObj = null;
			FolderInfo folderInfo = null;
			string strDestFile = null, strPstBase = null, item = null, strRoot = null, name = null;
			string strPathCreate = null, strCloudPath = null, strMboxFile = null, delimiter = "/";
			string strDateTime = Path.GetFileName (strDestFilePath);
			bool cloud = IsCloudSavingType (iExportType), aborted = false;
			bool graph = iExportType == 8 || iExportType == 12 || iExportType == 16;
			bool imap = iExportType == 9 || iExportType == 13 || iExportType == 7 && !gmailOAuthActive;
			Dictionary<string, string> cloudFolders = new Dictionary<string, string> ();
			int iMsgNo = 0;

			void RunOnMain (params Action[] steps)
			{
				foreach (Action step in steps)
					InvokeOnMainThread (step);
			}

			// The cloud folder of a path, created once per run; null after the failure alert, which
			// also takes Tab4 back.
			string CloudFolder (string path)
			{
				string folder = path;
				if (cloudFolders.TryGetValue (path, out string known))
					return known;
				bool failed;
				if (iExportType == 7)
					failed = GmailCreateFolder (ref folder) != 0;
				else if (imap)
					failed = exporter.CreateIMAPFolder (ref folder, imapClient) != 0;
				else if (graph)
					failed = string.IsNullOrEmpty (folder = bDefaultFolder ? exporter.CreateDefaultFolderOut (path) : exporter.CreateFolderOut (path));
				else
					failed = (folder = EnsureExchangeServerFolder (path)) == null;
				if (!failed)
					return cloudFolders [path] = folder;
				if (iExportType == 7)
					RunOnMain (OnimapCreatGmailFolder, OnimapCreatGmailFolder3, OnimapCreatGmailFolder1, OnimapCreatGmailFolder2, OnimapCreatGmailFolder4);
				else
					RunOnMain (OncreateFolderInCloud, OncreateFolderInCloud4, OncreateFolderInCloud1, OncreateFolderInCloud2, OncreateFolderInCloud3);
				aborted = StopFlag = true;
				return null;
			}

			// Split PST: the next store, with the current MBOX's folder made again in it.
			void SplitPst ()
			{
				if (bSeparatePst) {
					int n = 0;
					do
						strDestFile = strPathCreate + "/" + name + "(" + ++n + ").pst";
					while (File.Exists (strDestFile));
					exporter.CreatePstFileWithFolder (ref PSObj, strDestFile, strDateTime, ref folderInfo, name);
				} else {
					PSObj.Dispose ();
					exporter.CreatePstFile (strPstBase, ref strDestFile, ref PSObj, strDateTime);
					folderInfo = PSObj.RootFolder;
					string strPstRoot = (strRoot + "/" + name).Replace ('/', ConstantsDll.backSlash);
					exporter.CreateFolderPath (ref folderInfo, ref strPstRoot);
				}
			}

			// Saves the current message into the MBOX's destination, or into its label sub-folder.
			bool SaveMessage (string label)
			{
				MailMessage msg = ConstantsDll.mailMessageObj;
				if (cloud) {
					string path = label.Length == 0 ? strCloudPath : strCloudPath + delimiter + label;
					string folder = CloudFolder (path);
					if (folder == null)
						return false;
					bool saved;
					if (iExportType == 7) {
						try {
							saved = GmailAppendCurrentMessage (folder);
						} catch (Exception e) {
							LogDll.WriteErrorLog (" " + string.Format (ConstantsDll.One, e) + " in VC.TRF.002");
							GmailAppendAlert ();
							saved = gmailOAuthActive ? GmailOAuthSaveMessage (GmailOAuthFolderFor (folder), msg) : exporter.AppendMessageToImapFolder (ref imapClient, folder);
						}
					} else if (imap) {
						saved = exporter.AppendMessageToImapFolder (ref imapClient, folder);
						if (!saved) {
							GmailAppendAlert ();
							saved = exporter.AppendMessageToImapFolder (ref imapClient, folder);
						}
					} else if (graph) {
						// The Graph calls throw what the service refused: a failed save like any other.
						try {
							saved = GraphSaveWithNetworkRetry (msg, MboxFolderMapping.MapToDefault (name, out _) == DefaultMailFolder.Drafts, folder) != null;
						} catch (Exception e) {
							LogDll.WriteErrorLog (" " + string.Format (ConstantsDll.One, e) + " in VC.TRF.005");
							saved = false;
						}
					} else
						saved = AppendToExchangeServer (folder, msg);
					if (!saved)
						PreserveFailedCloudMessage (msg, path);
					return saved;
				}
				string dir = label.Length == 0 ? strPathCreate : strPathCreate + "/" + label;
				if (iExportType == 0) {
					if (bSplitPst && new FileInfo (strDestFile).Length >= lSplitSize)
						SplitPst ();
					FolderInfo labelFolder = folderInfo;
					if (label.Length > 0)
						exporter.EnsurePstFolderPath (ref labelFolder, label.Replace ('/', ConstantsDll.backSlash));
					return exporter.AddToPstFolder (ref labelFolder);
				}
				if (iExportType == 11 || iExportType == 18) {
					// Thunderbird keeps local folders as MBOX files: a "From " line, then the message.
					using (FileStream mbox = new FileStream (strMboxFile, FileMode.Append)) {
						mbox.Write (Encoding.ASCII.GetBytes ("From - " + msg.Date.ToString ("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture) + "\n"));
						msg.Save (mbox, SaveOptions.DefaultEml);
						mbox.Write (Encoding.ASCII.GetBytes ("\n"));
					}
					return true;
				}
				Directory.CreateDirectory (dir);
				using (MapiMessage mapi = MapiMessage.FromMailMessage (msg, MapiConversionOptions.UnicodeFormat)) {
					if (iExportType == 6) {
						File.AppendAllText (bSingleCSV ? strDestFilePath + "/" + ConstantsDll.PRODUCTROOTDIR + ".csv" : dir + "/" + name + ".csv",
							exporter.GetCSVStringFromEmail (mapi, msg, dir));
						return true;
					}
					int type = iExportType == 10 ? 6 : iExportType;
					string strFileSavingName = exporter.GetSavingName (mapi, msg, iMsgNo, SelectedNamingCon);
					string strActualFileName = dir + "/" + strFileSavingName + FileExtensions [type];
					exporter.ResolveUniqueFileName (ref strActualFileName, dir, strFileSavingName, strDestFilePath, strRoot + "/" + name, dir, UniqueNameFileTypes [type]);
					string bdy = "", strAttachement = "", strPathAttachement = Path.ChangeExtension (strActualFileName, null);
					switch (iExportType) {
					case 1:
						return exporter.SaveAsMsg (strActualFileName);
					case 2:
						return exporter.SaveAsEml (strActualFileName);
					case 3:
						return exporter.SaveAsEmlx (strActualFileName, dir, strFileSavingName);
					case 4:
						return exporter.SaveAsHtml (strActualFileName) && exporter.AddHtmlHeaderAndSaveAttachments (mapi, strActualFileName, strPathAttachement, ref bdy, ref strAttachement);
					case 5:
						return exporter.SaveAsMhtml (strActualFileName);
					}
					// PDF: the HTML page named after the PDF, with its header table, converted, then
					// its attachments.
					string strPDFFileName = "", strHtmlFileName = strPathAttachement + FileExtensions [4];
					bool ok = exporter.SaveAsHtml (strHtmlFileName) && exporter.AddHtmlHeaderAndSaveAttachments (mapi, strHtmlFileName, strPathAttachement, ref bdy, ref strAttachement)
						&& exporter.CreatePDFFromStringFileName (ref strPDFFileName, strHtmlFileName) && exporter.HtmltoPdf_itext7 (strHtmlFileName, strPDFFileName);
					File.Delete (strHtmlFileName);
					if (ok)
						HandlePdfAttachments (strPDFFileName, strPDFFileName + ".tmp", strPathAttachement);
					return ok;
				}
			}

			try {
				// A. Start: counters, report, sign-in by family, then the first progress bar hidden.
				ThreadInitialization ();
				BeginSavingLogReport ();
				Action[] restore = { OnimapLogined5, OnimapLogined7, OnimapLogined8, OnimapLogined9 };
				if (gmailOAuthActive) {
					if (LoginGmailOAuth () != 0) {
						RunOnMain (OnimapLogined);
						RunOnMain (restore);
						return;
					}
				} else if (imap) {
					// 1 is signed in. The client connects when its SecurityOptions is set and signs in
					// at CurrentConnection: ConnectGmailImapClient's 2 is a refused sign-in, 3 and 5 a
					// failed connection, 4 a server not identified, 6 no client; ConnectImapClient's -5 an
					// invalid account, -6 no user name, -1 a refused sign-in or connection;
					// ReLoginImap only builds the client (5: it could not connect).
					int ret = iExportType == 7 ? exporter.ConnectGmailImapClient (IMAPEmail, IMAPPass, IMAPHost, IMAPPort, ref imapClient)
						: iExportType == 9 ? exporter.ConnectImapClient (IMAPEmail, IMAPPass, IMAPHost, IMAPPort, ref imapClient)
						: exporter.ReLoginImap (IMAPEmail, IMAPPass, IMAPHost, IMAPPort, "", ref imapClient) == 0 ? 1 : 5;
					if (ret != 1) {
						RunOnMain (ret == 4 ? OnimapLogined3 : ret == 2 || ret < 0 ? OnimapLogined : (Action)OnimapLogined4);
						RunOnMain (restore);
						return;
					}
					// ReLoginImap signs in on first use: a refused login ends at the folder creation.
					try {
						delimiter = imapClient.Delimiter;
					} catch (Exception e) {
						LogDll.WriteErrorLog (" " + string.Format (ConstantsDll.One, e) + " in VC.TRF.004");
					}
				} else if (graph) {
					if (GetGraphAccessToken ().GetAwaiter ().GetResult () != 0) {
						RunOnMain (OnimapLogined);
						RunOnMain (restore);
						return;
					}
					exporter.CreateMSGraphObjTar ();
				} else if (iExportType == ExchangeExportType && !SignInExchangeServer ()) {
					// SignInExchangeServer shows its own alert.
					RunOnMain (OnimapCreateFolderFailed, OnimapCreateFolderFailed1, OnimapCreateFolderFailed2, OnimapCreateFolderFailed3);
					return;
				}
				IMAPDestPath = strDateTime;
				RunOnMain (HideFirstProgressBar);

				// B. Per input item: its row, the reader and count, the destination, the messages.
				for (int i = 0; i < ConstantsDll.inputListFin.Count && !StopFlag; i++) {
					ConstantsDll.iFileCount = i;
					item = ConstantsDll.inputListFin [i];
					ConstantsDll.TotMailCountList.Add (0);
					TotExportedCountList.Add (0);
					ExportedStatusList.Add ("In Progress");
					iFileCountForDispaly++;
					ConstantsDll.IntermediateProgress = 0;
					RunOnMain (UpdateExportStatus);
					exporter.OpenMboxReader (item);
					exporter.GetTotalMailsCount ();
					bool skip = iExportType == ExchangeExportType && !SelectExchangeMailboxForFile (item);
					strRoot = inputListFinRoot [i];
					name = Path.GetFileNameWithoutExtension (item);
					strPathCreate = strDestFilePath + "/" + strRoot + "/" + name;
					if (cloud) {
						exporter.BuildCloudFolderPath (bDefaultFolder, name, Path.GetExtension (item), ref strCloudPath, strRoot, strDateTime, delimiter);
						skip = skip || CloudFolder (strCloudPath) == null;
					} else if (iExportType == 0) {
						// One PST for the run, or one per MBOX with Separate PST (its folder is the
						// MBOX's); in the one PST each MBOX gets the folder <root>\<name>.
						if (PSObj == null || bSeparatePst) {
							if (bSeparatePst) {
								PSObj?.Dispose ();
								Directory.CreateDirectory (strPathCreate);
							}
							if (!exporter.CreateExportStore (bSeparatePst, ref folderInfo, ref strDestFile, strDestFilePath, ref PSObj, strDateTime,
								strRoot, Path.GetDirectoryName (item), name, strPathCreate, name))
								throw new IOException ("The PST file " + strDestFile + " could not be created.");
							strPstBase = Path.ChangeExtension (strDestFile, null);
						}
						if (!bSeparatePst) {
							folderInfo = PSObj.RootFolder;
							exporter.EnsurePstFolderPath (ref folderInfo, (strRoot + "/" + name).Replace ('/', ConstantsDll.backSlash));
						}
					} else if (iExportType == 11 || iExportType == 18) {
						Directory.CreateDirectory (strPathCreate);
						strMboxFile = strPathCreate + "/" + name + ".mbox";
						exporter.ResolveUniqueFileName (ref strMboxFile, strPathCreate, name, strDestFilePath, strRoot + "/" + name, strPathCreate, 1);
					}

					int failedBefore = Volatile.Read (ref _savingMessagesFailed);
					iMsgNo = 0;
					while (!skip && !StopFlag && exporter.ReadNextMessage () && SkipFilteredMessages ()) {
						iMsgNo++;
						// Gmail label files: the message goes into each of its selected labels.
						List<string> labels = new List<string> { "" };
						if (inputListFinGTakeFlag [i] == 1) {
							List<string> parsed = new List<string> ();
							exporter.ParseHeaderFolderPaths (ConstantsDll.mailMessageObj, item, ref parsed);
							string prefix = item + ConstantsDll.LabelPathSeparator;
							labels = parsed.FindAll (p => !p.StartsWith (prefix, StringComparison.Ordinal) || inputListFullDirPath.Contains (p))
								.ConvertAll (p => p.StartsWith (prefix, StringComparison.Ordinal) ? p.Substring (prefix.Length) : p);
							if (labels.Count == 0)
								continue;
						}
						bool ok = true;
						foreach (string label in labels) {
							try {
								ok &= SaveMessage (label);
							} catch (Exception e) {
								LogDll.WriteErrorLog (" " + string.Format (ConstantsDll.One, e) + " in VC.TRF.003");
								ok = false;
							}
						}
						if (aborted)
							break;
						if (ok) {
							ConstantsDll.iExportedMailCount++;
							TotExportedCountList [i]++;
						} else if (!cloud)
							NoteMessageSaveFailure (ConstantsDll.mailMessageObj, strRoot + "/" + name);
						BeginInvokeOnMainThread (UpdateIntermediateProgressBar);
						BeginInvokeOnMainThread (UpdateExportStatus);
					}

					// End of the file: the reader closed, its log line and status, the bars.
					ConstantsDll.MBoxSRObj.Dispose ();
					ConstantsDll.fileStreamObj.Close ();
					if (aborted)
						return;
					WriteFolderDetailLog (item, ConstantsDll.TotMailCountList [i], TotExportedCountList [i], Volatile.Read (ref _savingMessagesFailed) - failedBefore);
					ExportedStatusList [i] = skip ? "Skipped" : StopFlag ? "Stopped" : "Completed";
					ConstantsDll.iFileCount = i + 1;
					RunOnMain (UpdateProgressBar, UpdateExportStatus);
				}

				// C. End: stores and clients closed, Google signed out, then the completion on the main thread.
				PSObj?.Dispose ();
				imapClient?.Dispose ();
				imapClient = null;
				if (gmailOAuthActive)
					GmailOAuthHelper.LogoutAsync ().GetAwaiter ().GetResult ();
				if (iExportType == ExchangeExportType)
					ResetExchangeServer ();
				RunOnMain (OnExportFinished, OnExportFinished1, OnExportFinished2);
			} catch (Exception e) {
				// D. An exception ends the run with its alert; the PST written so far is closed.
				strExpString = string.Format (ConstantsDll.One, e);
				LogDll.WriteErrorLog (" " + strExpString + " in VC.TRF.001");
				try {
					ConstantsDll.fileStreamObj?.Close ();
					PSObj?.Dispose ();
				} catch {
				}
				RunOnMain (OnExceptionRaisedInThread, OnExportCompleteInCaseOfError);
			}
		}
	}
}
