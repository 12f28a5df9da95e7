using System;
using System.Collections.Generic;
using System.Threading;
using AppKit;
using Aspose.Email;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients.Imap;

namespace MacMBoxExport
{
	// The state of the main window that the other ViewController files share.
	public partial class ViewController : NSViewController
	{
		// Exchange has no code among GetExportTypeString's named 0..18; it takes the next one.
		const int ExchangeExportType = 19;
		const string ExchangeServerTitle = "Exchange Server";

		int iExportType;
		int iBKMode;
		bool StopFlag;
		int Tab2StopFlag;
		string Tab2StatusUpdateStr;
		Node nodeTree;
		List<string> inputList;
		List<string> inputMboxFilesList;
		List<string> inputListFullDirPath;
		List<int> inputListFinGTakeFlag;
		List<string> inputListFinRoot;
		List<string> inputListFinFlag;
		List<int> inputListFinFlagInt;
		List<string> inputListFinGTakeName;
		List<string> defaultFolderDuplicateCheck;
		bool bFlagG;
		Tab1TableDataSource Tab1DataSourceObj;
		Tab4TableDataSource Tab4DataSourceObj;
		int iFileCountForDispaly;
		int iProgressFlag;
		double FileProgress;
		List<int> TotExportedCountList;
		List<string> ExportedStatusList;
		int IMAPAppendAlertReturnFlag;
		bool SkipFile;
		string strExpString;
		string IMAPDestPath;
		string strDestFilePath;
		string strDestFilePathTab3;
		string strProductType;
		string IMAPEmail;
		string IMAPPass;
		string IMAPHost;
		string IMAPPort;
		ImapClient imapClient;
		IEWSClient Client;
		string ServerType;
		NSImage imgFailed;
		bool bDateFlag;
		MboxMessageFilter mboxFilter;
		bool gmailOAuthActive;
		bool gmailOAuthSelected;
		MailMessage _gmailLastUploaded;
		string _gmailLastUploadedId;
		bool bDefaultFolder;
		Dictionary<string, string> _exchangeMailboxByFile;
		bool _exchangeQuotaAlertShown;
		Timer _savingTimeTimer;
		DateTime _savingStartedAt;
		int _savingMessagesFailed;
		bool _savingReportOpen;
		string _failedCloudItemsRoot;
		DateTime _failedCloudRunStarted;
		bool bSeparatePst;
		bool bSplitPst;
		bool bSingleCSV;
		bool bPdfAttMerge;
		volatile bool _networkWatchRunning;
		Thread _networkWatchThread;
		bool exitFlag;
		int SelectedNamingCon;
		int iSplitSizeIndex;
		int TBInstallFlag;
	}
}
