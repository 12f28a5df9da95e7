/*
 * Turns one MAPI message into one delimited text record and saves its attachments to disk. Each
 * field is added as a column separator, the value, another column separator and a row separator,
 * so fields can be split apart again by their separators. If reading a field throws, only its
 * separators are added. This keeps the fields after it in their usual order. Before building the
 * record, the subject and body are searched for set strings and for recipient addresses, and the
 * outcome picks the marker field. Attachment saving happens while the attachment-name field is
 * built, and the folder-path field is added only when that name list is long enough.
 */
using Aspose.Email.Mapi;
using Aspose.Email;
using Support;
using System;

namespace MacMBoxExport
{
public partial class MailExporter
{
    /// <summary>
    /// Returns the record built so far. Any exception that escapes the inner handlers is logged,
    /// and the partial text collected up to that point is returned rather than thrown. The From
    /// display name and the CC list are read from ConstantsDll.mailMessageObj, not from the
    /// mailMessageObj parameter.
    /// </summary>
    public string GetCSVStringFromEmail(MapiMessage mapiMessageObj, MailMessage mailMessageObj, string strFolderPath)
    {  
        string strLine = string.Empty;


        try
        {
            // Both separators come from looked-up constants, not literals. Every field appended
            // below uses this same pair, so changing one changes the layout of the whole record.
            char strColSep = Convert.ToChar(IntConstants.GetInt(2197));
            char strRowSep = Convert.ToChar(IntConstants.GetInt(2201));

            // These are the starting values of the search index and of the two flags. They survive
            // unchanged whenever the search that would overwrite them throws, for example on a
            // null Subject or body.
            int iSubIndex = IntConstants.GetInt(2205);
            int iIsContainsRecipient = IntConstants.GetInt(2213);
            int iIsContainsTarget = IntConstants.GetInt(2209);

            try
            {
                try
                {
                    // The subject is searched from a start offset given by a constant. If Subject
                    // is null, the call throws and is only logged, and iSubIndex keeps its initial
                    // value, which then decides the branch below.
                    iSubIndex = mapiMessageObj.Subject.IndexOf(StringTable.GetString(10403), IntConstants.GetInt(2217));
                }
                catch (Exception er)
                {
                    string err = String.Format(ConstantsDll.One, er);
                    LogDll.WriteErrorLog(StringTable.GetString(2729) + err + StringTable.GetString(10412));
                }
                // When the subject search gives a result other than the compared constant, the
                // target flag is set and the bodies are not searched. Otherwise the body that
                // matches BodyType is searched instead.
                if (iSubIndex != IntConstants.GetInt(2221))
                {
                    iIsContainsTarget = IntConstants.GetInt(2225);
                }
                else
                {
                    iSubIndex = IntConstants.GetInt(2229);
                    // BodyType is compared as an integer against a constant for the BodyHtml
                    // branch. PlainText searches Body, and every other type falls through to
                    // BodyRtf. Each body is lowercased before the search, so the match ignores
                    // case.
                    if ((int)mapiMessageObj.BodyType == IntConstants.GetInt(2233))
                    {
                        try
                        {
                            iSubIndex = mapiMessageObj.BodyHtml.ToLower().IndexOf(StringTable.GetString(10449));
                            if (iSubIndex != IntConstants.GetInt(2237))
                            {
                                iIsContainsTarget = IntConstants.GetInt(2241);
                            }
                        }
                        catch (Exception er)
                        {
                            string err = String.Format(ConstantsDll.One, er);
                            LogDll.WriteErrorLog(StringTable.GetString(2729) + err + StringTable.GetString(10484));
                        }
                    }
                    else if (mapiMessageObj.BodyType == BodyContentType.PlainText)
                    {
                        try
                        {
                            iSubIndex = mapiMessageObj.Body.ToLower().IndexOf(StringTable.GetString(10449));
                            if (iSubIndex != IntConstants.GetInt(2245))
                            {
                                iIsContainsTarget = IntConstants.GetInt(2249);
                            }
                        }
                        catch (Exception er)
                        {
                            string err = String.Format(ConstantsDll.One, er);
                            LogDll.WriteErrorLog(StringTable.GetString(2729) + err + StringTable.GetString(10521));
                        }
                    }
                    else
                    {
                        try
                        {
                            iSubIndex = mapiMessageObj.BodyRtf.ToLower().IndexOf(StringTable.GetString(10449));
                            if (iSubIndex != IntConstants.GetInt(2253))
                            {
                                iIsContainsTarget = IntConstants.GetInt(2257);
                            }
                        }
                        catch (Exception er)
                        {
                            string err = String.Format(ConstantsDll.One, er);
                            LogDll.WriteErrorLog(StringTable.GetString(2729) + err + StringTable.GetString(10558));
                        }
                    }
                }
            }
            catch (Exception er)
            {
                string err = String.Format(ConstantsDll.One, er);
                LogDll.WriteErrorLog(StringTable.GetString(2729) + err + StringTable.GetString(10595));
            }

            string strTempEmailID;
            // The recipient search runs only while the target flag is still 0, so a message
            // already flagged as a target never gets the recipient flag.
            if (iIsContainsTarget == 0)
            {
                try
                {
                    // This is the same kind of subject search as the target check, with its own
                    // search string and start offset. A throw here also leaves iSubIndex at its
                    // last value.
                    iSubIndex = mapiMessageObj.Subject.IndexOf(StringTable.GetString(10632), IntConstants.GetInt(2261));
                }
                catch (Exception er)
                {
                    string err = String.Format(ConstantsDll.One, er);
                    LogDll.WriteErrorLog(StringTable.GetString(2729) + err + StringTable.GetString(10639));
                }
                if (iSubIndex != IntConstants.GetInt(2265))
                {
                    iIsContainsRecipient = IntConstants.GetInt(2269);
                }
                else
                {
                    Aspose.Email.Mapi.MapiRecipientCollection aryRecipients = mapiMessageObj.Recipients;


                    strTempEmailID = "";
                    // Each recipient's address, with a fixed suffix added, is searched for in the
                    // body. There is no break, so every recipient is tried. Once the flag is set,
                    // a later recipient with no match does not clear it.
                    foreach (MapiRecipient recipientMap in aryRecipients)
                    {
                        strTempEmailID = recipientMap.EmailAddress;
                        strTempEmailID += StringTable.GetString(10676);
                        // The bodies are searched lowercased, so the address is too.
                        strTempEmailID = strTempEmailID.ToLower();
                        // The index is reset before each recipient. Otherwise a result left over
                        // from the previous recipient or from the subject search could set the
                        // flag when the body search throws.
                        iSubIndex = IntConstants.GetInt(2273);
                        if ((int)mapiMessageObj.BodyType == IntConstants.GetInt(2277))
                        {
                            try
                            {
                                iSubIndex = mapiMessageObj.BodyHtml.ToLower().IndexOf(strTempEmailID);
                                if (iSubIndex != IntConstants.GetInt(2281))
                                {
                                    iIsContainsRecipient = IntConstants.GetInt(2285);

                                }
                            }
                            catch (Exception er)
                            {
                                string err = String.Format(ConstantsDll.One, er);
                                LogDll.WriteErrorLog(StringTable.GetString(2729) + err + StringTable.GetString(10691));
                            }
                        }
                        else if (mapiMessageObj.BodyType == BodyContentType.PlainText)
                        {
                            try
                            {
                                iSubIndex = mapiMessageObj.Body.ToLower().IndexOf(strTempEmailID);
                                if (iSubIndex != IntConstants.GetInt(2289))
                                {
                                    iIsContainsRecipient = IntConstants.GetInt(2293);

                                }
                            }
                            catch (Exception er)
                            {
                                string err = String.Format(ConstantsDll.One, er);
                                LogDll.WriteErrorLog(StringTable.GetString(2729) + err + StringTable.GetString(10728));
                            }
                        }
                        else
                        {
                            try
                            {
                                iSubIndex = mapiMessageObj.BodyRtf.ToLower().IndexOf(strTempEmailID);
                                if (iSubIndex != IntConstants.GetInt(2297))
                                {
                                    iIsContainsRecipient = IntConstants.GetInt(2301);

                                }
                            }
                            catch (Exception er)
                            {
                                string err = String.Format(ConstantsDll.One, er);
                                LogDll.WriteErrorLog(StringTable.GetString(2729) + err + StringTable.GetString(10765));
                            }
                        }
                    }
                }

            }

            // Subject is the first field. A null Subject adds an empty string here and does not
            // throw, so the catch only runs on other failures.
            try
            {
                strLine = strLine + strColSep + mapiMessageObj.Subject + strColSep + strRowSep;
            }
            catch
            {

                strLine = strLine + strColSep + strColSep + strRowSep;

            }
            try
            {
                // If SenderEmailAddress is null, Replace throws and the field is written empty.
                // The same two replacements are used again on DisplayTo and DisplayCc.
                string strTempFromAddress = mapiMessageObj.SenderEmailAddress;
                strTempFromAddress = strTempFromAddress.Replace(StringTable.GetString(9977), "");
                strTempFromAddress = strTempFromAddress.Replace(StringTable.GetString(10802), StringTable.GetString(10055));

                strLine = strLine + strColSep + strTempFromAddress + strColSep + strRowSep;
            }
            catch
            {

                strLine = strLine + strColSep + strColSep + strRowSep;

            }
            try
            {
                Aspose.Email.Mapi.MapiRecipientCollection aryRecipientCollection = mapiMessageObj.Recipients;
                string strTempToAddress = "";

                // The counter only tells the first recipient from the rest, so the join string
                // goes between addresses and not before the first one.
                int count = IntConstants.GetInt(2353);
                foreach (MapiRecipient recipientMap in aryRecipientCollection)
                {
                    if (count == 0)
                    {
                        strTempToAddress = recipientMap.EmailAddress;
                    }
                    else
                    {
                        strTempToAddress = strTempToAddress + StringTable.GetString(10805) + recipientMap.EmailAddress;
                    }
                    count = count + IntConstants.GetInt(2357);
                }
                // When the joined To text fails a contains-check against a set string, the
                // message's DisplayTo text is used instead, cleaned the same way as the sender
                // address.
                if (strTempToAddress.IndexOf(StringTable.GetString(10810)) == IntConstants.GetInt(2361))
                {
                    strTempToAddress = mapiMessageObj.DisplayTo;
                    strTempToAddress = strTempToAddress.Replace(StringTable.GetString(9977), "");
                    strTempToAddress = strTempToAddress.Replace(StringTable.GetString(10802), StringTable.GetString(10055));

                }
                strLine = strLine + strColSep + strTempToAddress + strColSep + strRowSep;
            }
            catch
            {

                strLine = strLine + strColSep + strColSep + strRowSep;

            }

            try
            {
                // DateTime.ToString() with no arguments formats with the current culture, so the
                // text in this field depends on the machine's regional settings.
                System.DateTime receivedDate = mapiMessageObj.DeliveryTime;
                strLine = strLine + strColSep + receivedDate.ToString() + strColSep + strRowSep;
            }
            catch
            {

                strLine = strLine + strColSep + strColSep + strRowSep;

            }
            try
            {

                // Only the plain Body is written, whatever BodyType is. A null Body throws and
                // leaves this field empty.
                string strTempBody = mapiMessageObj.Body;
                strTempBody = strTempBody.Replace(StringTable.GetString(9977), "");
                // A body longer than one constant is cut to its first N characters, where N is
                // another constant. Remove(n) keeps the characters before index n.
                if (strTempBody.Length > IntConstants.GetInt(2413))
                {
                    strTempBody = strTempBody.Remove(IntConstants.GetInt(2417));
                }
                strLine = strLine + strColSep + strTempBody + strColSep + strRowSep;
            }
            catch
            {

                strLine = strLine + strColSep + strColSep + strRowSep;

            }
            try
            {
                // The marker starts from a default string. The recipient check comes after the
                // target check, so if both flags matched, the recipient marker would win.
                string strMarker = StringTable.GetString(10813);
                if (iIsContainsTarget == IntConstants.GetInt(2445))
                {
                    strMarker = StringTable.GetString(10830);
                }
                if (iIsContainsRecipient == IntConstants.GetInt(2449))
                {
                    strMarker = StringTable.GetString(10849);
                }
                strLine = strLine + strColSep + strMarker + strColSep + strRowSep;
            }
            catch
            {

                strLine = strLine + strColSep + strColSep + strRowSep;

            }
            try
            {
                string strTempDisplayName = string.Empty;

                // DisplayName is used when it is longer than a constant. Otherwise SenderName is
                // tried against its own threshold, and the value stays empty when neither
                // qualifies.
                if (mapiMessageObj.DisplayName != null)
                {
                    if (mapiMessageObj.DisplayName.Length > IntConstants.GetInt(2477))
                    {
                        strTempDisplayName = mapiMessageObj.DisplayName;
                    }
                    else if (mapiMessageObj.SenderName != null)
                    {
                        if (mapiMessageObj.SenderName.Length > IntConstants.GetInt(2481))
                        {
                            strTempDisplayName = mapiMessageObj.SenderName;
                        }
                    }
                }
                else if (mapiMessageObj.SenderName != null)
                {
                    if (mapiMessageObj.SenderName.Length > IntConstants.GetInt(2485))
                    {
                        strTempDisplayName = mapiMessageObj.SenderName;
                    }
                }
                // When the chosen name is still shorter than a constant, the From display name of
                // ConstantsDll.mailMessageObj is tried. If that throws, the name is kept as it
                // was.
                if (strTempDisplayName.Length < IntConstants.GetInt(2489))
                {
                    try
                    {
                        strTempDisplayName = ConstantsDll.mailMessageObj.From.DisplayName;
                    }
                    catch
                    {
                    }
                }
                strLine = strLine + strColSep + strTempDisplayName + strColSep + strRowSep;
            }
            catch
            {

                strLine = strLine + strColSep + strColSep + strRowSep;

            }
            try
            {
                // The CC addresses come from ConstantsDll.mailMessageObj.CC, not from the MAPI
                // message. They are joined the same way as the To list.
                Aspose.Email.MailAddressCollection aryRecipientCollection = ConstantsDll.mailMessageObj.CC;
                string strTempCCAddress = "";

                int count = IntConstants.GetInt(2517);
                foreach (MailAddress recipientMap in aryRecipientCollection)
                {

                    if (count == 0)
                    {
                        strTempCCAddress = recipientMap.Address;
                    }
                    else
                    {
                        strTempCCAddress = strTempCCAddress + StringTable.GetString(10805) + recipientMap.Address;
                    }
                    count = count + IntConstants.GetInt(2521);
                }
                // If the contains-check fails, DisplayCc from the MAPI message is used instead and
                // cleaned with the same two replacements.
                if (strTempCCAddress.IndexOf(StringTable.GetString(10810)) == IntConstants.GetInt(2525))
                {
                    strTempCCAddress = mapiMessageObj.DisplayCc;
                    strTempCCAddress = strTempCCAddress.Replace(StringTable.GetString(9977), "");
                    strTempCCAddress = strTempCCAddress.Replace(StringTable.GetString(10802), StringTable.GetString(10055));

                }
                strLine = strLine + strColSep + strTempCCAddress + strColSep + strRowSep;
            }
            catch
            {

                strLine = strLine + strColSep + strColSep + strRowSep;

            }
            // strTempEmailID is cleared here and reused as the attachment-name list. Any address
            // left from the recipient search cannot leak into that field.
            strTempEmailID = string.Empty;
            try
            {
                // The enumerator is in a using block, so it is disposed even when an exception
                // leaves the loop early and falls to the catch that writes an empty field.
                using (var iterator = mapiMessageObj.Attachments.GetEnumerator())
                {
                    while (iterator.MoveNext())
                    {
                        MapiAttachment currentAttachment = iterator.Current;
                        // Inline attachments are skipped completely. They are neither listed nor
                        // saved.
                        if (!IsInlineAttachment(currentAttachment))
                        {
                            string strFileName = string.Empty;
                            // The first non-null name wins, checked in this order: LongFileName,
                            // DisplayName, FileName. An attachment with all three null keeps the
                            // empty name and is dropped by the length check below.
                            if (null != currentAttachment.LongFileName)
                            {
                                strFileName = currentAttachment.LongFileName;
                            }
                            else if (null != currentAttachment.DisplayName)
                            {
                                strFileName = currentAttachment.DisplayName;
                            }
                            else if (null != currentAttachment.FileName)
                            {
                                strFileName = currentAttachment.FileName;
                            }
                            if (strFileName.Length > IntConstants.GetInt(2553))
                            {
                                // The raw name, before trimming and character replacement, goes
                                // into the list with a suffix after each entry. So the listed name
                                // can differ from the saved file name.
                                strTempEmailID += strFileName;
                                strTempEmailID += StringTable.GetString(10866);
                                strFileName = strFileName.Trim();

                                // These eleven single-character replacements run in order on the
                                // trimmed name before it is used as a file name. A later pair can
                                // act on a character that an earlier pair produced.
                                strFileName = strFileName.Replace((char)IntConstants.GetInt(2557), (char)IntConstants.GetInt(2561));
                                strFileName = strFileName.Replace((char)IntConstants.GetInt(2565), (char)IntConstants.GetInt(2569));
                                strFileName = strFileName.Replace((char)IntConstants.GetInt(2573), (char)IntConstants.GetInt(2577));
                                strFileName = strFileName.Replace((char)IntConstants.GetInt(2581), (char)IntConstants.GetInt(2585));
                                strFileName = strFileName.Replace((char)IntConstants.GetInt(2589), (char)IntConstants.GetInt(2593));
                                strFileName = strFileName.Replace((char)IntConstants.GetInt(2597), (char)IntConstants.GetInt(2601));
                                strFileName = strFileName.Replace((char)IntConstants.GetInt(2605), (char)IntConstants.GetInt(2609));
                                strFileName = strFileName.Replace((char)IntConstants.GetInt(2613), (char)IntConstants.GetInt(2617));
                                strFileName = strFileName.Replace((char)IntConstants.GetInt(2621), (char)IntConstants.GetInt(2625));
                                strFileName = strFileName.Replace((char)IntConstants.GetInt(2629), (char)IntConstants.GetInt(2633));
                                strFileName = strFileName.Replace((char)IntConstants.GetInt(2637), (char)IntConstants.GetInt(2641));
                                // A failed save is only logged. The loop goes on to the next
                                // attachment, and the failed attachment's name stays in the list.
                                // A name already saved in the folder gets a number, "name(1).ext".
                                try
                                {
                                    string attachFilePath = strFolderPath + StringTable.GetString(2879) + strFileName;
                                    // The probe counts up from 1 until no file exists with that
                                    // name. Two attachments with the same name in one message
                                    // therefore get different numbered names in the same folder.
                                    for (int n = 1; System.IO.File.Exists(attachFilePath); n++)
                                        attachFilePath = strFolderPath + StringTable.GetString(2879) + System.IO.Path.GetFileNameWithoutExtension(strFileName) + "(" + n + ")" + System.IO.Path.GetExtension(strFileName);
                                    currentAttachment.Save(attachFilePath);
                                }
                                catch (Exception er)
                                {
                                    string err = String.Format(ConstantsDll.One, er);
                                    LogDll.WriteErrorLog(StringTable.GetString(2729) + err + StringTable.GetString(10871));
                                }

                            }
                        }
                    }
                }

                // The name list is written as one field, even when it is empty because nothing
                // qualified.
                strLine = strLine + strColSep + strTempEmailID + strColSep + strRowSep;
            }
            catch (Exception er)
            {
                // Only a failure outside the per-attachment save reaches here. The list built so
                // far is dropped and an empty field is written instead.
                strLine = strLine + strColSep + strColSep + strRowSep;
                string err = String.Format(ConstantsDll.One, er);
                LogDll.WriteErrorLog(StringTable.GetString(2729) + err + StringTable.GetString(10912));
            }
            try
            {
                if (strTempEmailID.Length > IntConstants.GetInt(2669))
                {
                    strLine = strLine + strColSep + strFolderPath + strColSep + strRowSep;
                }
            }
            catch (Exception er)
            {
                string err = String.Format(ConstantsDll.One, er);
                LogDll.WriteErrorLog(StringTable.GetString(2729) + err + StringTable.GetString(10953));
            }

        }
        catch (Exception er)
        {
            // A failure here, for example while reading the separator constants, stops all further
            // fields. The text gathered so far is still returned.
            string err = String.Format(ConstantsDll.One, er);
            LogDll.WriteErrorLog(StringTable.GetString(2729) + err + StringTable.GetString(10994));
        }
        // strLine starts empty and only grows, so the result is never null, even when the very
        // first step failed.
        return strLine;
    }

}
}
