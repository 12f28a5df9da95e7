/*
 * Builds a file name for one exported message from its cleaned-up subject, its cleaned-up sender
 * and its delivery date and time, laid out by a numeric naming option. Subject and sender come
 * from the MailMessage, and the date parts come from the MapiMessage's DeliveryTime, falling back
 * to the MailMessage's Date if reading them throws. Each step has its own try/catch, so a failure
 * is logged and only that part is lost or replaced, and the rest of the name is still built. No
 * extension or folder is added to the result.
 */
using System;
using Aspose.Email.Mapi;
using Aspose.Email;
using Support;

namespace MacMBoxExport
{
    public partial class MailExporter
    {
        /// <summary>
        /// SelectedNamingCon picks one of eleven layouts, 0 through 10, and any other value returns
        /// an empty string. iFileNo is only used by layout 10.
        /// </summary>
        public string GetSavingName(MapiMessage mapiMessage, MailMessage mailMessages, int iFileNo, int SelectedNamingCon)
        {
            // Every part starts empty, so a part that fails or is blank just drops out of the
            // name. Its separators stay behind it, so they end up next to each other.
            string FileName = string.Empty;
            string strSubject = string.Empty;
            string strFrom = string.Empty;
            string strDay = string.Empty;
            string strMonth = string.Empty;
            string strYear = string.Empty;
            string strHour = string.Empty;
            string strMinute = string.Empty;
            string strSecond = string.Empty;
            try
            {
                // If Subject is null, calling ToString on it throws, and the catch below logs the
                // error and leaves strSubject empty. An empty subject also leaves it empty.
                if (mailMessages.Subject.ToString().Length > 0)
                {
                    strSubject = mailMessages.Subject.ToString();
                    // Characters that Windows forbids in file names are replaced with '_', and so
                    // are '~' and control characters such as '\n', '\r' and tab. There is no
                    // length limit.
                    strSubject = strSubject.Replace('/', '_');
                    strSubject = strSubject.Replace('\\', '_');
                    strSubject = strSubject.Replace(':', '_');
                    strSubject = strSubject.Replace('*', '_');
                    strSubject = strSubject.Replace('?', '_');
                    strSubject = strSubject.Replace('"', '_');
                    strSubject = strSubject.Replace('>', '_');
                    strSubject = strSubject.Replace('<', '_');
                    strSubject = strSubject.Replace('|', '_');
                    strSubject = strSubject.Replace('~', '_');
                    strSubject = strSubject.Replace('\n', '_');
                    strSubject = System.Text.RegularExpressions.Regex.Replace(strSubject, @"\p{Cc}", "_");
                }

            }
            catch (Exception ex)
            {
                // ConstantsDll.One formats the exception text between two StringTable entries. The
                // trailing entry differs per step: 3623 here, 3672 for the sender and 3736 for the
                // date.
                string StrE = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(StringTable.GetString(2729) + StrE + StringTable.GetString(3623));

            }
            try
            {
                
                // Same cleanup as the subject, applied to the sender's string form, so any '<' or
                // '>' in it also becomes '_'. A null From is logged and leaves strFrom empty.
                if (mailMessages.From.ToString().Length > 0)
                {
                    strFrom = mailMessages.From.ToString();
                    strFrom = strFrom.Replace('/', '_');
                    strFrom = strFrom.Replace('\\', '_');
                    strFrom = strFrom.Replace(':', '_');
                    strFrom = strFrom.Replace('*', '_');
                    strFrom = strFrom.Replace('?', '_');
                    strFrom = strFrom.Replace('"', '_');
                    strFrom = strFrom.Replace('>', '_');
                    strFrom = strFrom.Replace('<', '_');
                    strFrom = strFrom.Replace('|', '_');
                    strFrom = strFrom.Replace('~', '_');
                    strFrom = strFrom.Replace('\n', '_');
                    strFrom = System.Text.RegularExpressions.Regex.Replace(strFrom, @"\p{Cc}", "_");
                }
            }
            catch (Exception ex)
            {
                string StrE = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(StringTable.GetString(2729) + StrE + StringTable.GetString(3672));
                
            }

            try
            {
                // Each single-digit value gets a leading zero to make two digits. For example, 5
                // March at 09:07:03 gives "05", "03", "09", "07" and "03".
                strDay = mapiMessage.DeliveryTime.Day.ToString();
                if (strDay.Length == 1)
                {
                    strDay = strDay.Insert(0, "0");
                }

                strMonth = mapiMessage.DeliveryTime.Month.ToString();
                if (strMonth.Length == 1)
                {
                    strMonth = strMonth.Insert(0, "0");
                }

                strYear = mapiMessage.DeliveryTime.Year.ToString();
                // Short years are widened to four characters: 24 becomes "2024" and 999 becomes
                // "2999". A one-digit year such as 7 only becomes "07".
                if (strYear.Length == 2)
                {
                    strYear = strYear.Insert(0, "20");
                }
                else if (strYear.Length == 3)
                {
                    strYear = strYear.Insert(0, "2");
                }
                else if (strYear.Length == 1)
                {
                    strYear = strYear.Insert(0, "0");
                }

                strHour = mapiMessage.DeliveryTime.Hour.ToString();
                if (strHour.Length == 1)
                {
                    strHour = strHour.Insert(0, "0");
                }

                strMinute = mapiMessage.DeliveryTime.Minute.ToString();
                if (strMinute.Length == 1)
                {
                    strMinute = strMinute.Insert(0, "0");
                }

                strSecond = mapiMessage.DeliveryTime.Second.ToString();
                if (strSecond.Length == 1)
                {
                    strSecond = strSecond.Insert(0, "0");
                }
            }
            catch (Exception ex)
            {
                string StrE = string.Format(ConstantsDll.One, ex);
                // The fallback uses the Date parts without zero padding, so day 5 stays "5". It
                // overwrites any parts already set from DeliveryTime. An exception thrown in this
                // catch block is not handled by this method.
                strDay = mailMessages.Date.Day.ToString();
                strMonth = mailMessages.Date.Month.ToString();
                strYear = mailMessages.Date.Year.ToString();
                strHour = mailMessages.Date.Hour.ToString();
                strMinute = mailMessages.Date.Minute.ToString();
                strSecond = mailMessages.Date.Second.ToString();
                

                LogDll.WriteErrorLog(StringTable.GetString(2729) + StrE + StringTable.GetString(3736));
            }

            // StringTable entry 3785 separates fields and 3788 separates the date and time
            // components in every layout. In layouts 4 to 7, entry 2729, which is also the log
            // prefix, sits between the date and the time.
            if (SelectedNamingCon == 0)
            {
                // Layout 0 uses only the subject and the date, day first, with no sender.
                FileName = strSubject + StringTable.GetString(3785) + strDay + StringTable.GetString(3788) + strMonth + StringTable.GetString(3788) + strYear;

            }
            else if (SelectedNamingCon == 1)
            {
                // Layouts 1 and 2 differ only in date order: layout 1 is year-month-day and layout
                // 2 is day-month-year.
                FileName = strFrom + StringTable.GetString(3785) + strSubject + StringTable.GetString(3785) + strYear + StringTable.GetString(3788) + strMonth + StringTable.GetString(3788) + strDay;
                
            }
            else if (SelectedNamingCon == 2)
            {
                FileName = strFrom + StringTable.GetString(3785) + strSubject + StringTable.GetString(3785) + strDay + StringTable.GetString(3788) + strMonth + StringTable.GetString(3788) + strYear;

            }
            else if (SelectedNamingCon == 3)
            {
                // Layout 3 puts the date first, day-month-year, followed by sender and subject.
                FileName = strDay + StringTable.GetString(3788) + strMonth + StringTable.GetString(3788) + strYear + StringTable.GetString(3785) + strFrom + StringTable.GetString(3785) + strSubject;

            }
            else if (SelectedNamingCon == 4)
            {
                // Layout 4 is the only one that combines a full timestamp down to seconds with
                // both sender and subject.
                FileName = strYear + StringTable.GetString(3788) + strMonth + StringTable.GetString(3788) + strDay + StringTable.GetString(2729) + strHour + StringTable.GetString(3788) + strMinute + StringTable.GetString(3788) + strSecond + StringTable.GetString(3785) + strFrom + StringTable.GetString(3785) + strSubject;

            }
            else if (SelectedNamingCon == 5)
            {
                // Layouts 5 and 6 contain only the date and time, so two messages from the same
                // minute (layout 5) or second (layout 6) get the same name.
                FileName = strYear + StringTable.GetString(3788) + strMonth + StringTable.GetString(3788) + strDay + StringTable.GetString(2729) + strHour + StringTable.GetString(3788) + strMinute;
                
            }
            else if (SelectedNamingCon == 6)
            {
                FileName = strYear + StringTable.GetString(3788) + strMonth + StringTable.GetString(3788) + strDay + StringTable.GetString(2729) + strHour + StringTable.GetString(3788) + strMinute + StringTable.GetString(3788) + strSecond;

            }
            else if (SelectedNamingCon == 7)
            {
                // Layout 7 has the sender and a minute-precision timestamp, with no subject.
                FileName = strFrom + StringTable.GetString(3785) + strYear + StringTable.GetString(3788) + strMonth + StringTable.GetString(3788) + strDay + StringTable.GetString(2729) + strHour + StringTable.GetString(3788) + strMinute;

            }
            else if (SelectedNamingCon == 8)
            {
                // Layout 8 is month-day-year and puts the subject before the sender.
                FileName = strMonth + StringTable.GetString(3788) + strDay + StringTable.GetString(3788) + strYear + StringTable.GetString(3785) + strSubject + StringTable.GetString(3785) + strFrom;

            }
            else if (SelectedNamingCon == 9)
            {
                // Layout 9 has the same fields as layout 3 but with the year first.
                FileName = strYear + StringTable.GetString(3788) + strMonth + StringTable.GetString(3788) + strDay + StringTable.GetString(3785) + strFrom + StringTable.GetString(3785) + strSubject;

            }
            else if (SelectedNamingCon == 10)
            {
                // Layout 10 ignores the message content and uses only the number passed in by the
                // caller.
                FileName = iFileNo.ToString();
            }
           
            // Returns an empty string when SelectedNamingCon is outside 0 to 10.
            return FileName;
        }

    }


}
