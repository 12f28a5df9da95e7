/*
 * Rewrites the folder path string it is given by reference, turning marker-delimited Base64
 * segments into UTF-8 text and then applying one of two fixed chains of substring replacements.
 * The method first tests for either of two markers. When one is present, it tries the Base64 pass
 * inside its own try block and then, if a further marker is in the text, runs the longer
 * replacement chain. When neither marker is found, a separate chain runs only if a third marker
 * appears; every step writes straight back to strFolderPath, and all exceptions are swallowed, so
 * the caller always gets the last value assigned.
 */
using System;
using System.Text;
using Support;

namespace MacMBoxExport;

public partial class MailExporter
{
    /// <summary>
    /// Returns nothing and signals no failure; the only output is the new value of strFolderPath. A
    /// null argument makes the first IndexOf throw NullReferenceException, which the outer catch
    /// absorbs, so null comes back unchanged. Callers should expect the text to be partly
    /// transformed whenever a step throws midway, because each step has already written its result
    /// back.
    /// </summary>
    public void CheckEncodedFolder(ref string strFolderPath)
    {
        // The outer try covers both replacement chains and the tests that choose between them. An
        // ArgumentException from Replace (thrown when the search string is empty) or an
        // ArgumentOutOfRangeException from an IndexOf start index beyond the string's length ends
        // the method quietly, with whatever value was assigned last.
        try
        {
            // The first branch is taken when either marker is found at or after the start position
            // from the constants table. Both searches use the integer from the table cast to
            // StringComparison as the comparison kind. Because || short-circuits, the second
            // search runs only when the first one finds nothing. If neither matches, control drops
            // to the else-if near the bottom.
            if (strFolderPath.IndexOf(StringTable.GetString(5438), IntConstants.GetInt(2045), (StringComparison)IntConstants.GetInt(2049)) >= IntConstants.GetInt(2053)
                || strFolderPath.IndexOf(StringTable.GetString(5459), IntConstants.GetInt(2057), (StringComparison)IntConstants.GetInt(2061)) >= IntConstants.GetInt(2065))
            {
                // This inner try keeps a failed Base64 pass from skipping the replacement chain
                // below. A FormatException from Convert.FromBase64String, or an
                // ArgumentOutOfRangeException from Substring, is caught here. Execution then
                // continues at the marker check that follows the catch.
                try
                {
                    // The Base64 pass runs only when this start marker is present. The outer test
                    // may have matched on the other marker alone, in which case the string goes
                    // straight on to the replacement chain with no decoding.
                    if (strFolderPath.IndexOf(StringTable.GetString(5470), IntConstants.GetInt(2069), (StringComparison)IntConstants.GetInt(2073)) >= IntConstants.GetInt(2077))
                    {
                        // strFinal collects decoded text. It starts empty so the length test after
                        // the loop can tell whether anything was decoded at all.
                        string strFinal = "";
                        // This initial value is overwritten by the first pass of the loop before
                        // it is ever read.
                        int startIndex = IntConstants.GetInt(2081);
                        // The loop repeats while the start marker can still be found.
                        // IndexOf(string, int) without a StringComparison uses the current
                        // culture, unlike the explicit comparisons in the tests above. Each
                        // iteration cuts strFolderPath down at the end marker it consumed, which
                        // moves the search forward. The loop ends when no start marker remains, or
                        // earlier through the break when an end marker is missing.
                        while (strFolderPath.IndexOf(StringTable.GetString(5470), IntConstants.GetInt(2105)) != IntConstants.GetInt(2109))
                        {
                            // The start marker is searched again in the shortened string, so this
                            // index is relative to the text left after earlier segments were cut
                            // away, not to the path as it was passed in.
                            startIndex = strFolderPath.IndexOf(StringTable.GetString(5470), IntConstants.GetInt(2085));
                            if (startIndex != IntConstants.GetInt(2089))
                            {
                                // The end marker is searched from the start marker's position
                                // onward, so an end marker that occurs before the current start
                                // marker is not considered.
                                int endIndex = strFolderPath.IndexOf(StringTable.GetString(5491), startIndex);
                                // When an opening marker has no closing one, the loop stops.
                                // Segments decoded so far stay in strFinal, and the unmatched
                                // remainder is dropped if strFinal is later assigned to the path.
                                if (endIndex == IntConstants.GetInt(2093))
                                {
                                    break;
                                }
                                // The slice begins a fixed offset past the start marker and ends
                                // just before the end marker. If both offset constants return the
                                // same value k, then startIndex 3, k 2 and endIndex 9 give
                                // Substring(5, 4), which is characters 5 through 8. If endIndex is
                                // smaller than startIndex plus the offset, the length is negative
                                // and Substring throws, which the inner catch absorbs.
                                string strSegment = strFolderPath.Substring(startIndex + IntConstants.GetInt(2097), endIndex - (startIndex + IntConstants.GetInt(2101)));
                                // The slice must be valid Base64, using the standard alphabet with
                                // any padding at the end and a length that is a multiple of four
                                // once whitespace is ignored; otherwise FromBase64String throws
                                // FormatException. For example, the slice "SGk=" yields the two
                                // bytes 0x48 and 0x69.
                                byte[] arrFromBase64 = Convert.FromBase64String(strSegment);
                                // The bytes are read as UTF-8, and invalid sequences become the
                                // Unicode replacement character rather than throwing. Continuing
                                // the example above, the bytes 0x48 and 0x69 become "Hi".
                                strSegment = Encoding.UTF8.GetString(arrFromBase64);
                                // Both arms give the same result as plain concatenation, so
                                // strFinal ends up as the decoded segments joined in the order
                                // they appear, with no separator between them. Text lying outside
                                // the marker pairs, before, between or after them, is never copied
                                // into it.
                                if (strFinal == "")
                                {
                                    strFinal = strSegment;
                                }
                                else
                                {
                                    strFinal += strSegment;
                                }
                                // The remaining text starts at the end marker itself, not after
                                // it, and the next IndexOf scans for a start marker from there.
                                // Because this assigns the ref parameter directly, an exception in
                                // a later iteration leaves strFolderPath at this shortened tail,
                                // and the decoded text collected so far is not applied.
                                strFolderPath = strFolderPath.Substring(endIndex);
                            }
                        }
                        // The decoded text replaces the whole path only when its length exceeds
                        // the threshold from the constants table. Otherwise strFolderPath keeps
                        // the value the loop left behind, which may already be cut down to begin
                        // at the last end marker consumed.
                        if (strFinal.Length > IntConstants.GetInt(2113))
                        {
                            strFolderPath = strFinal;
                        }
                    }
                }
                catch
                {
                }

                // The long chain runs only when this marker is present, whether or not decoding
                // happened just above, so decoded text containing the marker is processed too.
                // This search is culture-sensitive, while each Replace below matches ordinally,
                // character by character. As a result, the gate and the replacements may not treat
                // unusual characters the same way.
                if (strFolderPath.IndexOf(StringTable.GetString(5496), IntConstants.GetInt(2117)) >= IntConstants.GetInt(2121))
                {
                    // Each Replace returns a new string in which every non-overlapping occurrence
                    // of the first argument, scanning left to right, is swapped for the second. An
                    // empty second argument deletes the matches. The steps run strictly in
                    // sequence, so each one sees the output of all the steps before it.
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5499), "");
                    // From here on, each line maps one table entry onto another. Reordering these
                    // lines can change the result whenever a replacement produces text that a
                    // later search string matches, or destroys text that a later search string
                    // needed.
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5512), StringTable.GetString(5525));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5528), StringTable.GetString(5541));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5544), StringTable.GetString(5557));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5560), StringTable.GetString(5573));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5576), StringTable.GetString(5589));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5592), StringTable.GetString(5605));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5608), StringTable.GetString(5621));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5624), StringTable.GetString(5637));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5640), StringTable.GetString(5653));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5656), StringTable.GetString(5669));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5672), StringTable.GetString(5685));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5688), StringTable.GetString(5701));
                    // Like the first step of this chain, this one deletes its matches outright
                    // instead of substituting other text.
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5704), "");
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5717), StringTable.GetString(5730));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5733), StringTable.GetString(5746));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5749), StringTable.GetString(5762));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5765), StringTable.GetString(5778));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5781), StringTable.GetString(5794));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5797), StringTable.GetString(5810));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5813), StringTable.GetString(5826));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5829), StringTable.GetString(5842));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5845), StringTable.GetString(5858));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5861), StringTable.GetString(5874));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5877), StringTable.GetString(5890));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5893), StringTable.GetString(5906));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5909), StringTable.GetString(5922));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5925), StringTable.GetString(5938));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5941), StringTable.GetString(5954));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5957), StringTable.GetString(5970));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5973), StringTable.GetString(5986));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5989), StringTable.GetString(6002));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6005), StringTable.GetString(6018));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6021), StringTable.GetString(6034));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6037), StringTable.GetString(6050));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6053), StringTable.GetString(6066));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6069), StringTable.GetString(6082));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6085), StringTable.GetString(6098));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6101), StringTable.GetString(6114));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6117), StringTable.GetString(6130));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6133), StringTable.GetString(6146));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6149), StringTable.GetString(6162));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6165), StringTable.GetString(6178));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6181), StringTable.GetString(6194));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6197), StringTable.GetString(6210));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6213), StringTable.GetString(6226));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6229), StringTable.GetString(6242));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6245), StringTable.GetString(6258));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6261), StringTable.GetString(6274));
                    // The target entry used here is also the target of a replacement in the second
                    // branch. Many targets in this chain are shared that way, so the two chains
                    // map different search strings onto the same outputs, and editing such a table
                    // entry changes the results of both branches.
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6277), StringTable.GetString(6290));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6293), StringTable.GetString(6306));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6309), StringTable.GetString(6322));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6325), StringTable.GetString(6338));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6341), StringTable.GetString(6354));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6357), StringTable.GetString(6370));
                    // Another deletion within the chain; text removed here can no longer be
                    // matched by any step that comes after it.
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6373), "");
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6386), StringTable.GetString(6399));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6402), StringTable.GetString(6415));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6418), StringTable.GetString(6431));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6434), StringTable.GetString(6447));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6450), StringTable.GetString(6463));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6466), StringTable.GetString(6479));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6482), StringTable.GetString(6495));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6498), StringTable.GetString(6511));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6514), StringTable.GetString(6527));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6530), StringTable.GetString(6543));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6546), StringTable.GetString(6559));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6562), StringTable.GetString(6575));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6578), StringTable.GetString(6591));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6594), StringTable.GetString(6607));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6610), StringTable.GetString(6623));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6626), StringTable.GetString(6639));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6642), StringTable.GetString(6655));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6658), StringTable.GetString(6671));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6674), StringTable.GetString(6687));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6690), StringTable.GetString(6703));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6706), StringTable.GetString(6719));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6722), StringTable.GetString(6735));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6738), StringTable.GetString(6751));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6754), StringTable.GetString(6767));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6770), StringTable.GetString(6783));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6786), StringTable.GetString(6799));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6802), StringTable.GetString(6815));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6818), StringTable.GetString(6831));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6834), StringTable.GetString(6847));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6850), StringTable.GetString(6863));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6866), StringTable.GetString(6879));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6882), StringTable.GetString(6895));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6898), StringTable.GetString(6911));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6914), StringTable.GetString(6927));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6930), StringTable.GetString(6943));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6946), StringTable.GetString(6959));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6962), StringTable.GetString(6975));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6978), StringTable.GetString(6991));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(6994), StringTable.GetString(7007));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7010), StringTable.GetString(7023));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7026), StringTable.GetString(7039));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7042), StringTable.GetString(7055));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7058), StringTable.GetString(7071));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7074), StringTable.GetString(7087));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7090), StringTable.GetString(7103));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7106), StringTable.GetString(7119));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7122), StringTable.GetString(7135));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7138), StringTable.GetString(7151));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7154), StringTable.GetString(7167));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7170), StringTable.GetString(7183));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7186), StringTable.GetString(7199));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7202), StringTable.GetString(7215));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7218), StringTable.GetString(7231));
                    // This target and those of the next two steps are also written by the second
                    // branch, again from different search strings.
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7234), StringTable.GetString(7247));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7250), StringTable.GetString(7263));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7266), StringTable.GetString(7279));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7282), StringTable.GetString(7295));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7298), StringTable.GetString(7311));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7314), StringTable.GetString(7327));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7330), StringTable.GetString(7343));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7346), StringTable.GetString(7359));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7362), StringTable.GetString(7375));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7378), StringTable.GetString(7391));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7394), StringTable.GetString(7407));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7410), StringTable.GetString(7423));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7426), StringTable.GetString(7439));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7442), StringTable.GetString(7455));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7458), StringTable.GetString(7471));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7474), StringTable.GetString(7487));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7490), StringTable.GetString(7503));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7506), StringTable.GetString(7519));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7522), StringTable.GetString(7535));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7538), StringTable.GetString(7551));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7554), StringTable.GetString(7567));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7570), StringTable.GetString(7583));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7586), StringTable.GetString(7599));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7602), StringTable.GetString(7615));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7618), StringTable.GetString(7631));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7634), StringTable.GetString(7647));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7650), StringTable.GetString(7663));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7666), StringTable.GetString(7679));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7682), StringTable.GetString(7695));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7698), StringTable.GetString(7711));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7714), StringTable.GetString(7727));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7730), StringTable.GetString(7743));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7746), StringTable.GetString(7759));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7762), StringTable.GetString(7775));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7778), StringTable.GetString(7791));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7794), StringTable.GetString(7807));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7810), StringTable.GetString(7823));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7826), StringTable.GetString(7839));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7842), StringTable.GetString(7855));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7858), StringTable.GetString(7871));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7874), StringTable.GetString(7887));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7890), StringTable.GetString(7903));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7906), StringTable.GetString(7919));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7922), StringTable.GetString(7935));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7938), StringTable.GetString(7951));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7954), StringTable.GetString(7967));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7970), StringTable.GetString(7983));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(7986), StringTable.GetString(7999));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8002), StringTable.GetString(8015));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8018), StringTable.GetString(8031));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8034), StringTable.GetString(8047));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8050), StringTable.GetString(8063));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8066), StringTable.GetString(8079));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8082), StringTable.GetString(8095));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8098), StringTable.GetString(8111));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8114), StringTable.GetString(8127));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8130), StringTable.GetString(8143));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8146), StringTable.GetString(8159));
                    // The targets of this step and the next one are reused by the second branch as
                    // well, so the shared table entries are not limited to one part of this chain.
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8162), StringTable.GetString(8175));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8178), StringTable.GetString(8191));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8194), StringTable.GetString(8207));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8210), StringTable.GetString(8223));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8226), StringTable.GetString(8239));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8242), StringTable.GetString(8255));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8258), StringTable.GetString(8271));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8274), StringTable.GetString(8287));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8290), StringTable.GetString(8303));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8306), StringTable.GetString(8319));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8322), StringTable.GetString(8335));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8338), StringTable.GetString(8351));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8354), StringTable.GetString(8367));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8370), StringTable.GetString(8383));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8386), StringTable.GetString(8399));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8402), StringTable.GetString(8415));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8418), StringTable.GetString(8431));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8434), StringTable.GetString(8447));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8450), StringTable.GetString(8463));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8466), StringTable.GetString(8479));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8482), StringTable.GetString(8495));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8498), StringTable.GetString(8511));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8514), StringTable.GetString(8527));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8530), StringTable.GetString(8543));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8546), StringTable.GetString(8559));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8562), StringTable.GetString(8575));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8578), StringTable.GetString(8591));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8594), StringTable.GetString(8607));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8610), StringTable.GetString(8623));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8626), StringTable.GetString(8639));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8642), StringTable.GetString(8655));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8658), StringTable.GetString(8671));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8674), StringTable.GetString(8687));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8690), StringTable.GetString(8703));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8706), StringTable.GetString(8719));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8722), StringTable.GetString(8735));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8738), StringTable.GetString(8751));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8754), StringTable.GetString(8767));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8770), StringTable.GetString(8783));
                    // This target and the next one are among the outputs the second branch shares.
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8786), StringTable.GetString(8799));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8802), StringTable.GetString(8815));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8818), StringTable.GetString(8831));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8834), StringTable.GetString(8847));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8850), StringTable.GetString(8863));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8866), StringTable.GetString(8879));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8882), StringTable.GetString(8895));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8898), StringTable.GetString(8911));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8914), StringTable.GetString(8927));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8930), StringTable.GetString(8943));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8946), StringTable.GetString(8959));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8962), StringTable.GetString(8975));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8978), StringTable.GetString(8991));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(8994), StringTable.GetString(9007));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(9010), StringTable.GetString(9023));
                    // The next step's target is written twice by the second branch, including by
                    // its final step.
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(9026), StringTable.GetString(9039));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(9042), StringTable.GetString(9055));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(9058), StringTable.GetString(9071));
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(9074), StringTable.GetString(9093));
                    // These two steps close the chain with deletions. The second one removes the
                    // same table entry that the second branch writes as the output of its opening
                    // step, but only one branch runs per call.
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(9096), "");
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(9115), "");
                    // This step rewrites a table entry that the second branch produces as an
                    // output. Text of that kind reaching the result through the other branch is
                    // therefore not rewritten, because this chain does not run in the same call.
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(3785), StringTable.GetString(2729));
                    // The gating marker is removed last, after every other step. Any earlier
                    // search string that contains the marker's text still finds it in place;
                    // moving this line higher would stop those matches.
                    strFolderPath = strFolderPath.Replace(StringTable.GetString(5496), "");
                }
            }
            else if (strFolderPath.IndexOf(StringTable.GetString(9118), IntConstants.GetInt(2125)) > IntConstants.GetInt(2129))
            {
                // As in the first chain, steps are ordered and each sees the output of the ones
                // before it. This first step writes the table entry that the first chain deletes
                // in its second-last step.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9121), StringTable.GetString(9115));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9132), StringTable.GetString(6290));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9143), StringTable.GetString(6306));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9154), StringTable.GetString(6322));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9165), StringTable.GetString(6338));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9176), StringTable.GetString(6354));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9187), StringTable.GetString(6370));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9198), StringTable.GetString(6399));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9209), StringTable.GetString(6415));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9220), StringTable.GetString(6431));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9231), StringTable.GetString(6447));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9242), StringTable.GetString(6463));
                // Deletions in this chain are interleaved with substitutions. A search string that
                // matches only after a deletion has joined the surrounding text depends on this
                // ordering.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9253), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9264), StringTable.GetString(6527));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9275), StringTable.GetString(6543));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9286), StringTable.GetString(6559));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9297), StringTable.GetString(6575));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9308), StringTable.GetString(6591));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9319), StringTable.GetString(6607));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9330), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9341), StringTable.GetString(6639));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9352), StringTable.GetString(6655));
                // Here the target is an entry that the first chain writes near its start, out of
                // step with the neighbouring targets, which follow the first chain's order.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9363), StringTable.GetString(6162));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9374), StringTable.GetString(6671));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9385), StringTable.GetString(6687));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9396), StringTable.GetString(6703));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9407), StringTable.GetString(6719));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9418), StringTable.GetString(6735));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9429), StringTable.GetString(6751));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9440), StringTable.GetString(6767));
                // This step writes the same target entry as the opening step, so two different
                // search strings converge on one output.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9451), StringTable.GetString(9115));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9462), StringTable.GetString(6799));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9473), StringTable.GetString(6815));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9484), StringTable.GetString(6831));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9495), StringTable.GetString(6847));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9506), StringTable.GetString(6863));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9517), StringTable.GetString(6879));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9528), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9539), StringTable.GetString(6911));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9550), StringTable.GetString(6927));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9561), StringTable.GetString(6943));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9572), StringTable.GetString(6959));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9583), StringTable.GetString(6975));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9594), StringTable.GetString(7023));
                // A run of seven consecutive deletions starts here. Their order among themselves
                // matters only if one search string can appear inside text left behind by
                // another's removal.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9605), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9616), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9627), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9638), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9649), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9660), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9671), "");
                // Again maps onto a target shared with the first chain.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9682), StringTable.GetString(5669));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9693), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9704), "");
                // The target here is an entry used nowhere else in the method.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9715), StringTable.GetString(3788));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9726), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9737), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9748), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9759), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9770), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9781), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9792), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9803), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9814), "");
                // Another output shared with the first chain, whose same target comes from a
                // different search string there.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9825), StringTable.GetString(5922));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9836), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9847), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9858), "");
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9869), StringTable.GetString(9880));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9883), StringTable.GetString(9894));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9897), StringTable.GetString(9908));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9911), StringTable.GetString(9922));
                // Produces the text that the first chain rewrites in its second-last step. Since
                // the first chain does not run after this branch, that text survives into the
                // result.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9925), StringTable.GetString(3785));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9936), StringTable.GetString(9947));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9952), StringTable.GetString(9963));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9966), StringTable.GetString(9977));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9980), StringTable.GetString(4182));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9991), StringTable.GetString(10002));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10005), StringTable.GetString(10016));
                // Produces the text of this branch's own gating marker, so the result may contain
                // that marker; nothing re-tests it within the call.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10019), StringTable.GetString(9118));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10030), StringTable.GetString(10041));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10044), StringTable.GetString(10055));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10058), StringTable.GetString(10069));
                // Produces the text of the first chain's gating marker. The method does not loop
                // back, so the first chain is not applied to this output within the same call.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10072), StringTable.GetString(5496));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10083), StringTable.GetString(10094));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10097), StringTable.GetString(10108));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10111), StringTable.GetString(4168));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10122), StringTable.GetString(10133));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10136), "");
                // The first of two identical steps; the same pair runs again as the final step of
                // the method.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10147), StringTable.GetString(9055));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10158), StringTable.GetString(7247));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10169), StringTable.GetString(6034));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10180), StringTable.GetString(7231));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10191), StringTable.GetString(7263));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10202), StringTable.GetString(7279));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10213), StringTable.GetString(7455));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10224), StringTable.GetString(7471));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10235), StringTable.GetString(6226));
                // Repeats a replacement already done earlier in this chain. Any occurrence created
                // by the steps in between is rewritten by this second pass.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(9418), StringTable.GetString(6735));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10246), StringTable.GetString(8175));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10257), StringTable.GetString(8191));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10268), StringTable.GetString(8447));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10279), StringTable.GetString(8463));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10290), StringTable.GetString(8575));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10301), StringTable.GetString(8591));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10312), StringTable.GetString(8639));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10323), StringTable.GetString(8655));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10334), StringTable.GetString(8799));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10345), StringTable.GetString(8815));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10356), StringTable.GetString(6479));
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10367), StringTable.GetString(9039));
                // The final step repeats an earlier pair. Occurrences produced after its first
                // run, by the substitutions in between, are therefore also rewritten before the
                // method returns.
                strFolderPath = strFolderPath.Replace(StringTable.GetString(10147), StringTable.GetString(9055));
            }
        }
        catch
        {
        }
    }
}
