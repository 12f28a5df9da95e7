/*
 * Registers the Aspose licences, computes MD5 hex digests, derives a hashed key from an email
 * address, and writes an encrypted licence configuration file in the common application data
 * folder. ActivateLic picks where that file goes. If none exists, it writes a fresh one. Otherwise
 * it writes to a free numbered name, moves the current file to a backup name, and renames the new
 * file into place. CreateConfigFile must run first because it creates or truncates the file with
 * an encrypted header line. Each AddEntryInToConfigFile call then appends one encrypted line, so
 * the call order fixes the line order. Most failures are logged and returned as codes rather than
 * thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

using System.Security.Cryptography;
using Support;

namespace MacMBoxExport
{
    public partial class MailExporter
    {
        const long MaxBufferBytes = 3145728;
        const int MaxChunkBytes = 3276800;

        private static readonly string[] ResourceStrings = new string[]
        {
            StringTable.GetString(14067),
            StringTable.GetString(14108),
            StringTable.GetString(14179),
            StringTable.GetString(14220),
            StringTable.GetString(14263),
            StringTable.GetString(14358),
            StringTable.GetString(14411),
            StringTable.GetString(14428),
            StringTable.GetString(14473),
            StringTable.GetString(14514),
            StringTable.GetString(14559),
            StringTable.GetString(14612),
            StringTable.GetString(14661),
            StringTable.GetString(14692),
            StringTable.GetString(14733),
            StringTable.GetString(14770),
            StringTable.GetString(14801),
            StringTable.GetString(14838),
            StringTable.GetString(14877),
            StringTable.GetString(14906),
            StringTable.GetString(14937),
            StringTable.GetString(14976),
            StringTable.GetString(15043),
            StringTable.GetString(15066),
            StringTable.GetString(15097),
            StringTable.GetString(15184)
        };

        /// <summary>
        /// These are the same seven lookups as positions 5 to 11 of ResourceStrings, in the same
        /// order.
        /// </summary>
        private static readonly string[] ShortResourceStrings = new string[]
        {
            StringTable.GetString(14358),
            StringTable.GetString(14411),
            StringTable.GetString(14428),
            StringTable.GetString(14473),
            StringTable.GetString(14514),
            StringTable.GetString(14559),
            StringTable.GetString(14612)
        };

        /// <summary>
        /// Keys are compared ordinally ignoring case, so "Key" and "KEY" address one entry.
        /// </summary>
        private static readonly Dictionary<string, string> CaseInsensitiveCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private static readonly object SyncLock = new object();
    
        #region Encoded EmailValidity Register License
    
        //Register License for all products
        public void ReadEncodedLic()
        {
            // Each licence is set in its own try block with an empty catch. A failure with the
            // Email licence does not stop the Words licence, and neither failure is logged or
            // reported to the caller.
            try 
            {
                byte[] encodedDataAsBytes = System.Convert.FromBase64String("<ASPOSE_LICENSE_BASE64>");
                string returnValue =System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(returnValue));
                new Aspose.Email.License().SetLicense(stream);
            }
            catch
            {
            }
            try
            {
                byte[] encodedDataAsBytes = System.Convert.FromBase64String("<ASPOSE_LICENSE_BASE64>");
                string returnValue = System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(returnValue));
                new Aspose.Words.License().SetLicense(stream);
            }
            catch
            {
            }

        }

        #endregion
        #region MD5 Functions For Encoding Email Address and hash codes

        /// <summary>
        /// Returns 32 lowercase hex characters, two for each of the 16 digest bytes, or an empty
        /// string if hashing throws.
        /// </summary>
        public string GetMD5Hash(byte[] byteInput)
        {
            try
            {
                //Byte To Byte Hash
                MD5 md5Hash = new MD5CryptoServiceProvider();
                byte[] bytemd5 = md5Hash.ComputeHash(byteInput);
                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < bytemd5.Length; i++)
                {
                    // "x2" pads every byte to two digits, so 0x0A becomes "0a" and the total
                    // length stays fixed at 32.
                    sBuilder.Append(bytemd5[i].ToString("x2"));
                }
                return sBuilder.ToString();

            }
            catch (Exception ex)
            {
                string strErr = string.Format("msg = {0}", ex);
                LogDll.WriteErrorLog("[Class1] " + strErr + ", SendMails() function failed.");
                return "";
            }

        }

        /// <summary>
        /// A null input throws inside GetBytes, which is caught here, so the method returns an
        /// empty string.
        /// </summary>
        public string GetMD5Hash(String strInput)
        {
            try
            {
                //String To Byte Conversion
                byte[] strInputByte = Encoding.ASCII.GetBytes(strInput);

                MD5 md5Hash = new MD5CryptoServiceProvider();
                byte[] bytemd5 = md5Hash.ComputeHash(strInputByte);
                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < bytemd5.Length; i++)
                {
                    sBuilder.Append(bytemd5[i].ToString("x2"));
                }
                return sBuilder.ToString();

            }
            catch (Exception ex)
            {
                string strErr = string.Format("msg = {0}", ex);
                LogDll.WriteErrorLog("[Class1] " + strErr + ", GetMD5Hash() function failed.");
                return "";
            }

        }

        /// <summary>
        /// The result is always either a 32-character uppercase hex digest or an empty string. A
        /// null address throws at Length and ends in the catch.
        /// </summary>
        public string GetEncryptedEmail(string strEmailAdd, int iHashCode)
        {
            try
            {
                // The cast keeps only the low 16 bits, so 65601 (0x10041) and 65 both give 'A'.
                char ch = (char)iHashCode;
                int iEmailNameLen = strEmailAdd.Length;
                char[] strArray = new char[iEmailNameLen];
                for (int i = 0; i < iEmailNameLen; i++)
                {
                    // Each character is XORed with the key character and then shifted by
                    // ConstantsDll.newKeyChar. For example, 'a' (97) XOR 'A' (65) gives 32 before
                    // the shift. The char cast below wraps the sum to 16 bits in the default
                    // unchecked context.
                    int ecryptedchar = (int)(strEmailAdd[i]) ^ ch;
                    ecryptedchar = ecryptedchar + ConstantsDll.newKeyChar;
                    strArray[i] = (char)ecryptedchar;
                }
                byte[] bytearr;
                bytearr = (System.Text.Encoding.UTF8.GetBytes(strArray));
                string strResult = GetMD5Hash(bytearr).ToUpper();
                // An empty result can only come from a failure inside GetMD5Hash.
                if (strResult.Length <= 0)
                {
                    return "";
                }

                return strResult;
            }

            catch (Exception ex)
            {
                string strErr = string.Format("msg = {0}", ex);
                LogDll.WriteErrorLog("[Class1] " + strErr + ", GetEncryptedEmail() function failed.");
                return "";
            }


        }

        #endregion

        /// <summary>
        /// Returns false only when deleting the old backup or the current file fails. A failed
        /// write to the config file still returns true, and an exception from the first File.Move
        /// leaves the method.
        /// </summary>
        public bool ActivateLic(int iLicType, string em, string li, int type = 0)
        {
            //Read Lic Activation File from Set Location
            String strLicFolderPath = "", strLicFileName = "", strFile = "";
            // StringTable 2879 joins the parts of the path. The same folder is rebuilt in
            // CreateConfigFile and AddEntryInToConfigFile, so all three methods must agree on it.
            strLicFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + StringTable.GetString(2879) + ConstantsDll.PRODUCTROOTDIR + StringTable.GetString(2879) + ConstantsDll.PRODUCTNAMEDIR;
            strLicFileName = ConstantsDll.CONFIGFILE;
            strFile = strLicFolderPath + StringTable.GetString(2879) + strLicFileName;
            if (File.Exists(strFile) == false)
            {
                if (CreateNewConfigFileWithLicKey(strLicFileName, iLicType, em, li, type) == 0)
                {
                    return true;
                }
            }
            else
            {
                // Candidate names are PRODUCTCONFIG followed by 2, 4, 6 and so on, plus
                // PRODUCTEXT. The first name that does not exist is used. The loop always runs at
                // least once, because strFile exists, so legacyFileName is never empty below.
                int k = 2;
                string filename = strFile;
                string legacyFileName = "";
                while (File.Exists(filename))
                {
                    legacyFileName = ConstantsDll.PRODUCTCONFIG + k.ToString() + ConstantsDll.PRODUCTEXT;
                    filename = strLicFolderPath + StringTable.GetString(2879) + legacyFileName;
                    k = k + 2;

                }
                if (CreateNewConfigFileWithLicKey(legacyFileName, iLicType, em, li, type) == 0)
                {
                    try
                    {
                        // Any earlier backup is removed first, because File.Move throws when the
                        // destination already exists.
                        if (File.Exists(strFile + ConstantsDll.BCKEXT))
                        {
                            File.Delete(strFile + ConstantsDll.BCKEXT);
                        }
                    }
                    catch (Exception ex)
                    {
                        string strErr = string.Format("old backup file delete failed  msg = {0}", ex);
                        LogDll.WriteErrorLog("[Class1] " + strErr + ".");
                        return false;
                    }

                    // The current file becomes the backup. If it is really gone, the numbered file
                    // takes its name. Otherwise the file is deleted and rewritten directly, and
                    // the numbered file stays on disk.
                    File.Move(strFile, strFile + ConstantsDll.BCKEXT);
                    if (!File.Exists(strFile))
                    {
                        File.Move(strLicFolderPath + StringTable.GetString(2879) + legacyFileName, strFile);
                    }
                    else
                    {
                        try
                        {
                            File.Delete(strFile);
                        }
                        catch (Exception ex)
                        {
                            string strErr = string.Format("msg = {0}", ex);
                            LogDll.WriteErrorLog("[Class1] " + strErr + ", file delete failed.");
                            return false;
                        }

                        if (CreateNewConfigFileWithLicKey(ConstantsDll.CONFIGFILE, iLicType, em, li, type) == 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 0 on success and 1 when the header or the licence type line cannot be written.
        /// Returns 2 when something throws. The written lines are the header, the type, em, li, and
        /// for every type except 2, two more lines.
        /// </summary>
        public int CreateNewConfigFileWithLicKey(string strFile, int iLicType, string em, string li, int type = 0)
        {
            try
            {
                if (CreateConfigFile(strFile) == 1)
                {
                    return 1;
                }
                string strLicKeyType = "";
                // Types 0, 2 and any unlisted value give the PRO key, while 1 and 3 give BASIC.
                if (iLicType == 0)
                {

                    strLicKeyType = "EMAILEXTRACTORPRO";
                }
                else if (iLicType == 1)
                {
                    strLicKeyType = "EMAILEXTRACTORBASIC";

                }
                else if (iLicType == 2)
                {
                    strLicKeyType = "EMAILEXTRACTORPRO";
                }
                else if (iLicType == 3)
                {
                    strLicKeyType = "EMAILEXTRACTORBASIC";

                }
                else
                {
                    strLicKeyType = "EMAILEXTRACTORPRO";
                }
                if (AddEntryInToConfigFile(strFile, strLicKeyType) == 1)
                {
                    return 1;
                }
                // The results of these appends are not checked, so a failure from here on still
                // returns 0.
                AddEntryInToConfigFile(strFile, em);
                AddEntryInToConfigFile(strFile, li);
                if (iLicType != 2)
                {
                    // A type of 1 selects NINE24, and every other value selects NINE23.
                    AddEntryInToConfigFile(strFile, type == 1 ? ConstantsDll.NINE24 : ConstantsDll.NINE23);

                    // A null NINE25 is written as an encrypted empty string, so the line count
                    // stays the same.
                    AddEntryInToConfigFile(strFile, ConstantsDll.NINE25 ?? string.Empty);
                }
                return 0;
            }
            catch (Exception ex)
            {
                string strErr = string.Format("msg = {0}", ex);
                LogDll.WriteErrorLog("[Class1] " + strErr + ", CreateNewConfigFileWithLicKey() function failed.");
                return 2;
            }

        }

        /// <summary>
        /// strFileName is a bare file name placed inside the product folder. The folder is created
        /// if it is missing.
        /// </summary>
        public int CreateConfigFile(string strFileName)
        {
            try
            {
                string strConfigFilePath = "";
                strConfigFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + StringTable.GetString(2879) + ConstantsDll.PRODUCTROOTDIR + StringTable.GetString(2879) + ConstantsDll.PRODUCTNAMEDIR;
                if (!Directory.Exists(strConfigFilePath))
                {
                    DirectoryInfo di = Directory.CreateDirectory(strConfigFilePath);

                }
                // FileMode.Create truncates an existing file, so after this call the file holds
                // only the header line.
                FileStream fs = new FileStream(strConfigFilePath + StringTable.GetString(2879) + strFileName, FileMode.Create, FileAccess.Write);
                StreamWriter m_streamWriter = new StreamWriter(fs);
                string data = Security.Encrypt(ConstantsDll.PRODUCTNAMEDIR + "CONFIG", ConstantsDll.ENC_DEC_KEY);
                m_streamWriter.WriteLine(data);
                m_streamWriter.Close();
                fs.Close();
            }

            catch (Exception ex)
            {
                string strErr = string.Format("msg = {0}", ex);
                LogDll.WriteErrorLog("[Class1] " + strErr + ", CreateConfigFile() function failed.");
                return 1;
            }

            return 0;

        }

        /// <summary>
        /// FileMode.Append creates the file if it is absent but does not create the folder. If the
        /// folder is missing, the resulting exception is caught and the method returns 1.
        /// </summary>
        public int AddEntryInToConfigFile(string strFileName, string strData)
        {
            try
            {
                string strConfigFilePath = "";
                strConfigFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + StringTable.GetString(2879) + ConstantsDll.PRODUCTROOTDIR + StringTable.GetString(2879) + ConstantsDll.PRODUCTNAMEDIR;
                FileStream fs = new FileStream(strConfigFilePath + StringTable.GetString(2879) + strFileName, FileMode.Append, FileAccess.Write);
                StreamWriter m_streamWriter = new StreamWriter(fs);
                // Every line is encrypted with the same ENC_DEC_KEY as the header, so a reader can
                // decrypt the file line by line.
                string data = Security.Encrypt(strData, ConstantsDll.ENC_DEC_KEY);
                m_streamWriter.WriteLine(data);
                m_streamWriter.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                string strErr = string.Format("msg = {0}", ex);
                LogDll.WriteErrorLog("[Class1] " + strErr + ", AddEntryInToConfigFile() function failed.");
                return 1;

            }

            return 0;
        }
    }
}
