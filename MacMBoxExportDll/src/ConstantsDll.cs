using System;
using System.Collections.Generic;
using System.IO;

namespace MacMBoxExport
{
	// Shared constants and run state of the app and the engine. Several numbered names serve more
	// than one caller; where they disagree the comment says which use the value follows.
	public static class ConstantsDll
	{
		// Product names, folders and files (this project's own name)
		public const string PRODUCTROOTDIR = "MacMBoxExport";	// a folder name, joined with "/", "\" or Path.Combine by the callers
		public const string PRODUCTNAMEDIR = "MacMBoxExport";
		public const string PRODUCTNAMELIC = "MacMBoxExport";
		public const string PRODUCTNAMEFORIMAGE1 = "MacMBoxExport";
		public const string PRODUCTNAMEFORIMAGE2 = "Export MBOX mailboxes to files and mail accounts";
		public const string PRODUCTNAMEDEMO = "MacMBoxExport Demo";
		public const string STANDARD_PRODUCTNAME = "MacMBoxExport Standard";
		public const string PRO_PRODUCTNAME = "MacMBoxExport Pro";
		public const string MGR_PRODUCTNAME = "MacMBoxExport Manager";
		public const string PRODUCTCONFIG = "MacMBoxExportConfig";
		public const string PRODUCTEXT = ".cfg";
		public const string CONFIGFILE = PRODUCTCONFIG + PRODUCTEXT;
		public const string BCKEXT = ".bak";
		public const string PATH_SEPARATOR = "/";
		public const string LOGFILE = "/SavingLog.txt";	// the three logs as Log.cs names them
		public const string LOGFILE1 = "ErrorLog.txt";	// appended to "/" + PRODUCTNAMEDIR
		public const string LOGFILE2 = "/FailedLog.txt";
		public const string SavingLogFileName = "SavingLog.txt";	// opened from Desktop/ROOT/NAMEDIR after a run
		public const string HeaderImageExtension = "png";	// header images: resource extension
		public const string HeaderIconResource = "AppIcon";	// header icon resource
		public static readonly string efl = Path.Combine(AppContext.BaseDirectory, "msapp");	// licence helper beside the program

		// Brand names: the finish button colour and the IMAP folder name follow PRODUCTROOTDIR.
		// TenOne is this build's brand. Nine is also a log format (MailExporter.GraphMessage.cs) and
		// Ten the Gmail label header (MailExporter.PstStore.cs), which those values follow.
		public const string Nine = "{0}";
		public const string Ten = "X-Gmail-Labels";
		public const string TenOne = PRODUCTROOTDIR;

		// Web links and About box
		public const string WEBSITEURL = "https://www.example.com/";
		public const string SUPPORTURL = "https://www.example.com/support";
		public const string BUYURL = "https://www.example.com/buy";
		public const string HELPURL = "https://www.example.com/help";
		public const string ABOUTUS_WEBSITE = "Website";
		public const string ABOUTUS_SUPPORT = "Support";
		public const string ABOUTUS_SALES = "Sales";
		public const string ABOUTUS_COPYRIGHT = "Copyright (c) MacMBoxExport";

		// Secrets of the original maker are not in the code: neutral values
		// The Azure tenant, client (MSAL wants a Guid shape) and client secret are settings, read at each use.
		public static string DT => Environment.GetEnvironmentVariable("MBX_TENANT") ?? "00000000-0000-0000-0000-000000000000";
		public static string DC => Environment.GetEnvironmentVariable("MBX_CLIENT_ID") ?? "00000000-0000-0000-0000-000000000000";
		public static string TC => Environment.GetEnvironmentVariable("MBX_CLIENT_SECRET") ?? "";
		public static string GCID => Environment.GetEnvironmentVariable("MBX_GOOGLE_CLIENT_ID") ?? "";	// Google client id, a setting
		public static string GCS => Environment.GetEnvironmentVariable("MBX_GOOGLE_CLIENT_SECRET") ?? "";	// Google client secret, a setting
		public const string ENC_DEC_KEY = "";
		public const string SECURITY_KEY = "";
		public const int HASHCODE1 = 0;
		public const int HASHCODE2 = 0;
		public const int HASHCODE3 = 0;
		public const int newKeyChar = 0;

		// Licence: config entries, msapp function, messages
		public const string NINE23 = "ONLINE";	// licence type written by the online activations (type 0)
		public const string NINE24 = "OFFLINE";	// ... and by the offline install (type 1)
		public const string MSAPPLICDETAILSFUNC = "4";	// msapp function; 1, 5, 6 and 7 are the other calls
		public const string TenTwo = "Activation failed. Please check the email address and licence key, then try again.";
		public const string TwoFive = "The licence helper reported error 2. Please check the email address and licence key, or contact support.";
		public const string TwoSix = "The licence helper reported error 3. Please check the email address and licence key, or contact support.";
		public const string TwoSeven = "The licence helper reported error 5. Please check the email address and licence key, or contact support.";
		public const string TwoThree = "Thank you. MacMBoxExport is now activated.";
		public const string TwoFour = "Activation successful";
		public const string TENTHREEEIGHT = "The licence key does not match this email address.";
		public const string TENTHREEEIGHTONE = "Activation could not be completed. Please try again or contact support.";
		public const string TENTHREEEIGHTTWO = "The licence helper reported error 2 while creating the request code. Please contact support.";
		public const string TENTHREEEIGHTTHREE = "The licence helper reported error 3 while creating the request code. Please contact support.";
		public const string TENTHREEEIGHTFIVE = "The licence helper reported error 5 while creating the request code. Please contact support.";
		public const string TENTHREESEVEN = "Activation successful";
		public const string TENTHREESIX = "The activation code was installed. MacMBoxExport is now activated.";

		// Product types ("1" demo .. "4" as strProdTypeG). Three is also the suffix of a retried
		// IMAP folder name and a log tail (MailExporter.Imap.cs, MailExporter.PstStore.cs). Six is
		// also the Graph message class (MailExporter.GraphExport.cs), which its value follows.
		public const string Three = "1";
		public const string Four = "2";
		public const string Five = "3";
		public const string Six = "IPM.Note";

		// Export-type menu titles, each with its code
		public const string ExportTitlePdf = "PDF";	// 10
		public const string ExportTitleThunderbird = "Thunderbird";	// 11
		public const string ExportTitleThunderbirdProfile = "Thunderbird Profile";	// 18
		public const string ExportTitleHotmail = "Hotmail";	// 16
		public const string ExportTitleImap = "IMAP";	// 13
		public const string ThreeEight = "";	// Pro-only export titles whose type no code shows
		public const string ThreeNine = "";
		public const string ExportTitleOffice365 = "Office 365";	// 12
		public const string ExportTitleCsv = "CSV";	// 6
		public const string ExportTitleGmail = "Gmail";	// 7
		public const string ExportTitleYahoo = "Yahoo";	// 9
		public const string ExportTitleOutlookCom = "Outlook.com";	// 8
		public const string TAB3_TB_HELP_TEXT = "Thunderbird was not found on this Mac. Install and open Thunderbird once, or choose the destination folder with Browse.";

		// Mail servers; MBX_GMAIL_HOST/PORT and MBX_YAHOO_HOST/PORT point Gmail and Yahoo at another server
		public static readonly string GMAIL_HOST = Environment.GetEnvironmentVariable("MBX_GMAIL_HOST") ?? "imap.gmail.com";
		public static readonly string GMAIL_PORT = Environment.GetEnvironmentVariable("MBX_GMAIL_PORT") ?? "993";
		public const string GMAIL_DOMAIN = "@gmail.com";
		public static readonly string YAHOO_HOST = Environment.GetEnvironmentVariable("MBX_YAHOO_HOST") ?? "imap.mail.yahoo.com";
		public static readonly string YAHOO_PORT = Environment.GetEnvironmentVariable("MBX_YAHOO_PORT") ?? "993";
		public const string YAHOO_DOMAIN = "@yahoo.com";
		public const string OUTLOOK_HOST = "outlook.office365.com";
		public const string OUTLOOK_PORT = "993";
		public const string Zero = "inbox";	// Graph folder the message is created in (MailExporter.GraphExport.cs)
		public const string Secureconnection = "secure connection";	// looked for in an ImapClient error
		public const string Srverroridentification = "server identification";

		// Date pop-ups: month titles are "1".."12"; day values and item indexes
		public const string MonthFebruary = "2";
		public const string MonthApril = "4";
		public const string MonthJune = "6";
		public const string MonthSeptember = "9";
		public const string MonthNovember = "11";
		public const int FODL = 4;
		public const int ONHUDL = 100;
		public const int TWEIDL = 28;
		public const int TWNIDL = 29;

		// Gmail label header cleanup (as FillDataforTab2 does it) and folder parsing
		public const string GmailLabelsHeaderPrefix = "X-Gmail-Labels:";
		public const string GmailLabelImportant = "Important,";
		public const string GmailLabelUnread = ",Unread";
		public const string GmailLabelArchived = "Archived,";
		public const string GmailLabelOpened = "Opened,";
		public const string LabelPathSeparator = "/";
		public const string DefaultLabelFolder = "Inbox";	// folder used when the message has no label header
		public const char backSlash = '\\';

		// Alerts and the progress table
		public const string AlertTitle = "MacMBoxExport";
		public const string OneDot = ".";
		public const string TwoDots = "..";
		public const string ThreeDots = "...";
		public const string FinishButtonTitle = "Finish";
		public const string ExportStoppedMessage = "Export stopped. Items saved so far are in: ";
		public const string ExportCompletedMessage = "Export completed. Items are saved in: ";
		public const string ExportStoppedTitle = "Export Stopped";
		public const string ExportCompletedTitle = "Export Completed";
		public const string SixEight = "You are using the demo version of MacMBoxExport. Activate a licence to use the full product.";
		public const string SevenZero = "Demo Version";
		public const string ExportErrorMessage = "The export ended because of an error. Items saved before it are in: ";
		public const int MENURIGHTALIGNEDCOUNT = 2;
		public static readonly string[] titles = { "Help", "Support", "Activate", "Buy", "About Us", "Exit" };
		public static readonly string[] imageNames = { "help", "support", "activate", "buy", "about", "exit" };

		// Log formats and tags
		public const string One = "{0}";
		public const string PayloadFormat = "{0}";
		public const string LogPrefix = " ";
		public const string Info = "Info: ";
		public const string _incoming = " Incoming: ";
		public const string ErrorLog21 = " in ME.CMS.001";
		public const string ErrorLog22 = " in ME.CES.001";
		public const string ErrorLog23 = " in ME.CES.002";
		public const string ErrorLog24 = " in ME.CES.003";
		public const string ErrorLog25 = " in ME.CES.004";
		public const string ErrorLog26 = " in ME.CES.005";
		public const string ErrorLog27 = " in ME.CES.006";
		public const string LogTagMessageRead = "ME.onesix.001";
		public const string LogTagAttachmentFolder = "ME.onesix.002";
		public const string LogTagAttachmentSave = "ME.onesix.003";
		public const string LogTagDateRow = "ME.onesix.004";
		public const string LogTagFromRow = "ME.onesix.005";
		public const string LogTagToRow = "ME.onesix.006";
		public const string LogTagCcRow = "ME.onesix.007";
		public const string LogTagBccRow = "ME.onesix.008";
		public const string LogTagSubjectRow = "ME.onesix.009";
		public const string LogTagHtmlWrite = "ME.onesix.010";
		public const string LogTagGmailClient = "ME.oneeight.001";
		public const string LogGmailClientNotCreated = " ImapClient was not created in ME.oneeight.002";
		public const string LogTagCloudFolderName = "ME.onenine.001";

		// Run state
		public static string LT;
		public static string NINE25;
		public static string strEmailG;
		public static string strLicG;
		public static string strProdTypeG;
		public static int iBKModeG;
		public static int googleMail;
		public static int iAsyncThreadRet;
		public static int iFileCount;
		public static int iTotalMailCount;
		public static int iExportedMailCount;
		public static double ProgressValue;
		public static double IntermediateProgress;
		public static double IntermediateProgressValue;
		public static bool NetNotAvl;
		public static bool _quitConfirmed;
		public static bool bExImage;
		public static bool bPDFFlag1;
		public static DateTime nsDate1;
		public static DateTime nsDate2;
		public static List<string> inputListFin = new List<string>();
		public static List<int> TotMailCountList = new List<int>();
		public static Aspose.Email.MailMessage mailMessageObj;
		public static Aspose.Email.Storage.Mbox.MboxLoadOptions mboxLoadOptions;
		public static Aspose.Email.Storage.Mbox.MboxrdStorageReader MBoxSRObj;
		public static FileStream fileStreamObj;
		public static Microsoft.Graph.GraphServiceClient graphClientTar;
		public static Microsoft.Identity.Client.AuthenticationResult resultTar;
		public static GraphTokenProviderTar tokenProviderTar;
		public static Aspose.Email.Clients.Graph.IGraphClient clientTar;
	}
}
