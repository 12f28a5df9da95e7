/*
 * Reads and appends lines of an encrypted configuration file under the common application data
 * folder, and maps export-type names to integer codes and back. Each file method builds the path
 * from that folder, the product root directory, the product name directory and the config file
 * name. The readers open the file read-only and decrypt it one line at a time.
 * ReadLicFromConfigFile picks values by line position and writes shared static fields on
 * ConstantsDll, while the other two readers search for a marker string. Exceptions are caught,
 * logged through WriteErrorLog, and turned into fallback results. IMAPAppendAlert can replace the
 * caller's ImapClient with a new connection.
 */
using System;
using System.IO;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Imap;
using Support;
using static MacMBoxExport.ConstantsDll;
using static MacMBoxExport.LogDll;

namespace MacMBoxExport
{
    public partial class MailExporter
    {
        /// <summary>
        /// Returns the text that follows the marker on the first decrypted line containing it, or
        /// an empty string if no line has it. A missing file or any exception returns the same
        /// fixed table string instead.
        /// </summary>
        public string ReadEntryFromConfigFile()
        {
            string strEntity = StringTable.GetString(3167);
            string EntryString = "";
            String FilePath;

            try
            {
                FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                           string.Concat(StringTable.GetString(2879), ConstantsDll.PRODUCTROOTDIR, StringTable.GetString(2879),
                               ConstantsDll.PRODUCTNAMEDIR) + StringTable.GetString(2879) + ConstantsDll.CONFIGFILE;

                // A missing file is not treated as an error, so nothing is logged. It still
                // returns the same value as the catch block, so callers can't tell the two cases
                // apart by the result.
                if (!File.Exists(FilePath)) return StringTable.GetString(3180);

                using (StreamReader srConfigFile = new StreamReader(new FileStream(
                    FilePath,
                    FileMode.Open, FileAccess.Read)))
                {
                    String bufferLine;

                    while ((bufferLine = srConfigFile.ReadLine()) != null)
                    {
                        // decrypt read line 
                        string DeCryptedStr = Security.Decrypt(bufferLine, ENC_DEC_KEY);

                        // Contains matches the marker anywhere in the line, but Substring strips
                        // only the marker's length from the front. The result is the value only
                        // when the marker starts the line. For example, a 4-character marker
                        // followed by "abc" yields "abc".
                        if (DeCryptedStr.Contains(strEntity))
                        {
                            EntryString = DeCryptedStr.Substring(strEntity.Length);
                            // Stops at the first match, so any later line carrying the marker is
                            // ignored.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                String strExMsg = String.Format(StringTable.GetString(2688), ex);
                WriteErrorLog(StringTable.GetString(2729) + strExMsg + StringTable.GetString(3183));
                // Overwrites any partial result so a failure always returns the fixed fallback
                // string.
                EntryString = StringTable.GetString(3180);
            }

            return EntryString;
        }

        //================================================================================

        public int ReadLicFromConfigFile(ref string type, ref string email, ref string lic)
        {
            // All three outputs are cleared and the shared LT field is reset to NINE23 before
            // anything is read. A missing file or an exception therefore leaves the outputs empty
            // and LT at NINE23. NINE25 is not reset here.
            email = String.Empty;
            lic = String.Empty;
            type = String.Empty;
            ConstantsDll.LT = ConstantsDll.NINE23;

            string strEntity = StringTable.GetString(3167);
            String FilePath;

            try
            {
                FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                           string.Concat(StringTable.GetString(2879), ConstantsDll.PRODUCTROOTDIR, StringTable.GetString(2879),
                               ConstantsDll.PRODUCTNAMEDIR) + StringTable.GetString(2879) + ConstantsDll.CONFIGFILE;

                if (!File.Exists(FilePath)) return IntConstants.GetInt(184);

                using (StreamReader srConfigFile = new StreamReader(new FileStream(
                    FilePath,
                    FileMode.Open, FileAccess.Read)))
                {
                    String bufferLine;

                    // FileReadingIndex starts at a table value and grows by a table step for each
                    // line read. Each output below is taken from the line whose index equals its
                    // own table value, so the order of lines in the file decides which decrypted
                    // line lands in which output.
                    int FileReadingIndex = IntConstants.GetInt(196);

                    while ((bufferLine = srConfigFile.ReadLine()) != null)
                    {
                        // decrypt read line 
                        string DeCryptedStr = Security.Decrypt(bufferLine, ConstantsDll.ENC_DEC_KEY);

                        if (FileReadingIndex == IntConstants.GetInt(200))
                        {
                            // type is set only if the line at that position contains the marker,
                            // and the marker's length is cut from the front.
                            if (DeCryptedStr.Contains(strEntity)) type = DeCryptedStr.Substring(strEntity.Length);
                        }

                        if (FileReadingIndex == IntConstants.GetInt(204)) email = DeCryptedStr;
                        if (FileReadingIndex == IntConstants.GetInt(208)) lic = DeCryptedStr;

                        // Only an exact match with NINE24 sets LT to NINE24. Any other text at
                        // that position gives NINE23.
                        if (FileReadingIndex == IntConstants.GetInt(212))
                            ConstantsDll.LT = DeCryptedStr == ConstantsDll.NINE24
                                ? ConstantsDll.NINE24
                                : ConstantsDll.NINE23;

                        // The decrypted line is stored as-is in a static field shared with the
                        // rest of the program.
                        if (FileReadingIndex == IntConstants.GetInt(216)) ConstantsDll.NINE25 = DeCryptedStr;

                        FileReadingIndex += IntConstants.GetInt(220);
                    }
                }

                // The early return depends only on whether type is longer than a table threshold.
                // Every other outcome, including a caught exception, falls through to the final
                // return.
                if (type.Length > IntConstants.GetInt(224)) return IntConstants.GetInt(228);
            }
            catch (Exception ex)
            {
                String strExMsg = string.Format(StringTable.GetString(2688), ex);
                bool blnRet = WriteErrorLog(StringTable.GetString(2729) + strExMsg + StringTable.GetString(3216));
            }

            return IntConstants.GetInt(232);
        }

        //================================================================================

        public int CheckProductType()
        {
            // Decrypts with SECURITY_KEY, which is the key AddEntryInToConfigFile encrypts with.
            // The method returns separate codes for a missing file, for each of two recognised
            // values after the marker, for no recognised value, and for an exception.
            String FilePath;

            int IsExpiredOrTrial = IntConstants.GetInt(240);
            try
            {
                FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                           string.Concat(StringTable.GetString(2879), ConstantsDll.PRODUCTROOTDIR, StringTable.GetString(2879),
                               ConstantsDll.PRODUCTNAMEDIR) + StringTable.GetString(2879) + ConstantsDll.CONFIGFILE;
                if (!File.Exists(FilePath)) return IntConstants.GetInt(244);

                using (StreamReader srConfigFile = new StreamReader(new FileStream(
                    FilePath,
                    FileMode.Open, FileAccess.Read)))
                {
                    String bufferLine;

                    while ((bufferLine = srConfigFile.ReadLine()) != null)
                    {
                        // decrypt read line 
                        string DeCryptedStr = Security.Decrypt(bufferLine, ConstantsDll.SECURITY_KEY);

                        if (DeCryptedStr.Contains(StringTable.GetString(3167)))
                        {
                            // Cuts a fixed number of leading characters taken from the table, not
                            // the marker's length. The value is correct only if the marker sits at
                            // the start of the line and has that length.
                            string strProdInstalled = DeCryptedStr.Substring(IntConstants.GetInt(256));

                            // Comparison is exact and case-sensitive. A line whose value matches
                            // neither string does not stop the loop, so a later marker line can
                            // still decide the result.
                            if (strProdInstalled == StringTable.GetString(3180))
                            {
                                return IntConstants.GetInt(260);
                            }
                            else if (strProdInstalled == StringTable.GetString(3249))
                            {
                                return IntConstants.GetInt(264);
                            }
                        }
                    }
                }

                // Reached when the file ends without a recognised value.
                return IsExpiredOrTrial;
            }
            catch (Exception ex)
            {
                String strExMsg = String.Format(StringTable.GetString(2688), ex);
                bool blnRet = WriteErrorLog(StringTable.GetString(2729) + strExMsg + StringTable.GetString(3252));
            }

            return IntConstants.GetInt(268);
        }

        //================================================================================

        public void AddEntryInToConfigFile(string strData)
        {
            // FileMode.Append creates the file if it is absent, but the directory must already
            // exist. Otherwise FileStream throws and the catch only logs. Each call adds exactly
            // one line, with the whole of strData encrypted.
            try
            {
                FileStream fsPillar = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                                     string.Concat(StringTable.GetString(2879), ConstantsDll.PRODUCTROOTDIR, StringTable.GetString(2879),
                                                         ConstantsDll.PRODUCTNAMEDIR) + StringTable.GetString(2879) + ConstantsDll.CONFIGFILE,
                    FileMode.Append, FileAccess.Write);

                StreamWriter swPillar = new StreamWriter(fsPillar);

                String strToEnCrypt = Security.Encrypt(strData, ConstantsDll.SECURITY_KEY);

                swPillar.WriteLine(strToEnCrypt);

                // Closing the writer flushes its buffer. Without this call, the encrypted line
                // could stay unwritten.
                swPillar.Close();

                fsPillar.Close();
            }
            catch (Exception ex)
            {
                String strExMsg = String.Format(StringTable.GetString(2688), ex);
                bool blnRet = WriteErrorLog(StringTable.GetString(2729) + strExMsg + StringTable.GetString(3283));
            }
        }

        /// <summary>
        /// A table value is compared with two other table values to pick a branch. One branch
        /// disposes the caller's client and, through the ref parameter, hands back a new ImapClient
        /// for the given host, port and credentials. The other branch only sets the return flag.
        /// </summary>
        public void IMAPAppendAlert(ref ImapClient imapClient,
            String IMAPEmail,
            String IMAPPass,
            String IMAPHost,
            String IMAPPort,
            ref int IMAPAppendAlertReturnFlag)
        {
            try
            {
                int nAppAlertRsltChk = IntConstants.GetInt(284);

                if (nAppAlertRsltChk == IntConstants.GetInt(288))
                {
                    // The old client is disposed before its reference is overwritten, since the
                    // caller cannot reach it afterwards.
                    if (imapClient != null) imapClient.Dispose();

                    int IdPort = IntConstants.GetInt(292);
                    // int.Parse throws on a null or non-numeric port. The outer catch handles that
                    // by logging and setting the flag to its error code.
                    IdPort = int.Parse(IMAPPort);

                    try
                    {
                        imapClient = new ImapClient(IMAPHost, IdPort, IMAPEmail, IMAPPass);

                        imapClient.SecurityOptions = SecurityOptions.Auto;

                        IMAPAppendAlertReturnFlag = IntConstants.GetInt(300);
                    }
                    catch (Exception clientEx)
                    {
                        // A failed connection is only logged here. IMAPAppendAlertReturnFlag keeps
                        // whatever value the caller passed in.
                        String CtStr1 = string.Format(ConstantsDll.One, clientEx);
                        LogDll.WriteErrorLog(StringTable.GetString(2729) + CtStr1 + StringTable.GetString(3318));
                    }
                }

                // This check is a separate if, not an else, so both branches are evaluated against
                // the same value.
                if (nAppAlertRsltChk == IntConstants.GetInt(304))
                {
                    IMAPAppendAlertReturnFlag = IntConstants.GetInt(308);
                }
            }
            catch (Exception ex)
            {
                String Str1 = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(StringTable.GetString(2729) + Str1 + StringTable.GetString(3343));

                // The error flag is set only for failures outside client construction, such as a
                // bad port string.
                IMAPAppendAlertReturnFlag = IntConstants.GetInt(312);
            }
        }

        /// <summary>
        /// Compares the name against table strings in a fixed order and returns the code paired
        /// with the first match. The == comparison is ordinal and case-sensitive. A null name, or
        /// one matching no entry, returns the table default set first.
        /// </summary>
        public int GetSelectedExportType(string str)
        {
            int ExportType = IntConstants.GetInt(316);

            if (str == StringTable.GetString(3368))
                ExportType = IntConstants.GetInt(388);
            else if (str == StringTable.GetString(3375))
                ExportType = IntConstants.GetInt(392);
            else if (str == StringTable.GetString(3389))
                ExportType = IntConstants.GetInt(396);
            else if (str == StringTable.GetString(3424))
                ExportType = IntConstants.GetInt(400);
            else if (str == StringTable.GetString(3433))
                ExportType = IntConstants.GetInt(404);
            else if (str == StringTable.GetString(3396))
                ExportType = IntConstants.GetInt(408);
            else if (str == StringTable.GetString(3382))
                ExportType = IntConstants.GetInt(412);
            else if (str == StringTable.GetString(3451))
                ExportType = IntConstants.GetInt(416);
            else if (str == StringTable.GetString(3473))
                ExportType = IntConstants.GetInt(420);
            else if (str == StringTable.GetString(3462))
                ExportType = IntConstants.GetInt(424);
            else if (str == StringTable.GetString(3403))
                ExportType = IntConstants.GetInt(428);
            else if (str == StringTable.GetString(3503))
                ExportType = IntConstants.GetInt(432);
            else if (str == StringTable.GetString(3526))
                ExportType = IntConstants.GetInt(436);
            else if (str == StringTable.GetString(3442))
                ExportType = IntConstants.GetInt(440);
            else if (str == StringTable.GetString(3410))
                ExportType = IntConstants.GetInt(444);
            else if (str == StringTable.GetString(3417))
                ExportType = IntConstants.GetInt(448);
            else if (str == StringTable.GetString(3488))
                ExportType = IntConstants.GetInt(452);
            else if (str == StringTable.GetString(3545))
                ExportType = IntConstants.GetInt(456);
            else if (str == StringTable.GetString(3576))
                ExportType = IntConstants.GetInt(460);

            return ExportType;
        }

        public string GetExportTypeString(int ExportType)
        {
            // Any code outside 0 to 18 returns this default, the same table string every error log
            // in this file begins with.
            string str = StringTable.GetString(2729);
            switch (ExportType)
            {
                case 0:
                    str = StringTable.GetString(3368);
                    break;

                case 1:
                    str = StringTable.GetString(3375);
                    break;

                case 2:
                    str = StringTable.GetString(3389);
                    break;

                case 3:
                    str = StringTable.GetString(3424);
                    break;

                case 4:
                    str = StringTable.GetString(3433);
                    break;

                case 5:
                    str = StringTable.GetString(3396);
                    break;

                case 6:
                    str = StringTable.GetString(3382);
                    break;

                case 7:
                    str = StringTable.GetString(3451);
                    break;

                case 8:
                    str = StringTable.GetString(3473);
                    break;

                case 9:
                    str = StringTable.GetString(3462);
                    break;

                case 10:
                    str = StringTable.GetString(3403);
                    break;

                case 11:
                    str = StringTable.GetString(3503);
                    break;

                case 12:
                    str = StringTable.GetString(3597);
                    break;

                case 13:
                    str = StringTable.GetString(3442);
                    break;

                case 14:
                    str = StringTable.GetString(3616);
                    break;

                case 15:
                    str = StringTable.GetString(3417);
                    break;

                case 16:
                    str = StringTable.GetString(3488);
                    break;

                case 17:
                    str = StringTable.GetString(3545);
                    break;

                case 18:
                    str = StringTable.GetString(3576);
                    break;
            }
            return str;
        }

    }
}
