namespace MacMBoxExport
{
    // Characters, Google API values and messages of GmailOAuthHelper.
    public static class SpearConstants
    {
        public const char BackslashChar = '\\';
        public const char SlashChar = '/';
        public const char DashChar = '-';
        public const string SingleBackslash = "\\";
        public const string DoubleBackslash = "\\\\";
        public const string StringOpenBracket = "<";
        public const string StringCloseBracket = ">";

        // Token keys are cut to this length from this start index.
        public const int PathLengthHash = 64;
        public const int PathLengthStartIndex = 0;
        // Characters kept in a token key besides letters and digits.
        public const string GoogleTokenChars = "@._-";
        public const string DefaultExcelSafeTokenKey = "gmail-user";

        public const string GooglePeoplePrefix = "people/";
        public const string GoogleClientDomain = ".apps.googleusercontent.com";
        public const string GoogleOAuthPromptSelectAccount = "select_account";
        public const string GoogleLabelIdInbox = "INBOX";
        public const string GoogleLabelIdUnread = "UNREAD";
        public const string GoogleMimeTypeEmail = "message/rfc822";

        public const string ErrorExceptionReceived = "Exception received: {0}";
        public const string ErrorOccurredInvoking = "Error occurred while clearing the Gmail token cache: ";
        public const string ErrorInMethodStop = " -- the method stopped.";
        public const string ErrorGmailTokenStorageEmpty = "Token storage path cannot be null or empty.";
        public const string ErrorInvalidGmailClientId = "The Gmail client ID is not valid: it must end with .apps.googleusercontent.com.";
        public const string ErrorGmailNotLoggedIn = "No Gmail account is signed in. Call LoginAsync first.";
        public const string ErrorGmailUploadFailed = "Uploading the message to Gmail failed.";
        public const string ErrorGmailUploadFailedStatus = "Uploading the message to Gmail did not complete. Status: ";
        public const string ErrorGmailUploadNoResponseBody = "Gmail accepted the upload but returned no message.";
        public const string ErrorFolderNameCannotBeNull = "Folder name cannot be null or empty.";
        public const string ErrorFolderNameInvalid = "Folder name is not valid.";
    }
}
