/*
 * Appends lines of text to log files on the user's Desktop, inside PRODUCTROOTDIR/PRODUCTNAMEDIR.
 * Each static method opens its file for appending, writes one line, and closes the writer and then
 * the stream. It returns true on success. Any exception, such as a missing folder or a file that
 * cannot be opened, is swallowed and yields false, so logging never throws to the caller.
 */
using System;
using static MacMBoxExport.ConstantsDll;

namespace MacMBoxExport
{
    public class Log
    {
        public Log()
        {

        }

        public static Boolean WriteLog(string strMessage)
        {
            try
            {

              
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string logFilePath = folderPath + "/" + PRODUCTROOTDIR + "/" + PRODUCTNAMEDIR + "" + "/SavingLog.txt";
                // FileMode.Append creates the file when it is absent but not its folders, so the
                // folder must already exist or the call ends in the catch.
                System.IO.Stream logStream = new System.IO.FileStream(logFilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                var sw = new System.IO.StreamWriter(logStream);
                sw.WriteLine(strMessage);
                sw.Close();
                logStream.Close();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static Boolean WriteFailLog(string strMessage)
        {
            try
            {

                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // Same steps as WriteLog, but the line goes into FailedLog.txt.
                string logFilePath = folderPath + "/" + PRODUCTROOTDIR + "/" + PRODUCTNAMEDIR + "" + "/FailedLog.txt";
                System.IO.Stream logStream = new System.IO.FileStream(logFilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                var sw = new System.IO.StreamWriter(logStream);
                sw.WriteLine(strMessage);
                sw.Close();
                logStream.Close();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static Boolean WriteErrorLog(string strMessage)
        {
            try
            {

                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // The file name repeats the product folder name: a PRODUCTNAMEDIR of "Tool" gives
                // .../Tool/ToolErrorLog.txt.
                string logFilePath = folderPath + "/" + PRODUCTROOTDIR + "/" + PRODUCTNAMEDIR + "" + "/"+PRODUCTNAMEDIR+"ErrorLog.txt";
                System.IO.Stream logStream = new System.IO.FileStream(logFilePath,System.IO.FileMode.Append, System.IO.FileAccess.Write);
                var sw = new System.IO.StreamWriter(logStream);
                // Unlike the other two methods, this one prefixes each line with the local time in
                // the current culture's default format.
                sw.WriteLine(DateTime.Now.ToString()+" "+strMessage);
                sw.Close();
                logStream.Close();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
