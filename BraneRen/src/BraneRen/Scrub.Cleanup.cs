using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using BraneRen;
using FENRIREL.Common;

namespace BraneRen
{
    /// <summary>
    /// Scrub does regex replace and string modification operations.
    /// </summary>
    partial class Scrub
    {
        /// <summary>
        /// function that does regex replace please check manual!
        /// </summary>
        /// <param name="element">(string) tags separated by |</param>
        /// <param name="style">(string) style: upper, lower etc.</param>
        /// <param name="vals">(string) values to select location of string!</param>
        public string Cleanup(string element, string style = "none", string[] vals = null)
        {
            // An empty element is returned as it came; a null element goes on to Split and throws
            // there.
            if (element != "")
            {
                string[] elements = element.Split('|');

                for (int i = 0; i < elements.Length; i++)
                {
                    string fragment = elements[i];
                    // Lowercased on every pass, so "None" or "UPPER" are accepted; a value
                    // rewritten while handling an earlier fragment stays rewritten here.
                    style = style.ToLower();

                    #region no_style_cleanup
                    if (style == "none")
                    {
                        string type = "";
                        if (vals != null)
                        {
                            // Type B needs either one value with a "/=" prefix or "=/" suffix, or
                            // two values with the prefix on the first and the suffix on the
                            // second; e.g. {"/=Re: ", " (1)=/"} strips both ends.
                            if (vals.Length == 1)
                                if (vals[0].StartsWith("/=") || vals[0].EndsWith("=/"))
                                    type = "B";
                            if (vals.Length == 2 && vals[0].StartsWith("/=") && vals[1].EndsWith("=/"))
                                type = "B";

                            // Any other two-value list becomes type A, even one where only one
                            // value carries a marker; every other length (zero, one unmarked
                            // value, three or more) becomes C.
                            if (type != "B")
                                if (vals.Length == 2)
                                    type = "A";
                                else
                                    type = "C";

                            switch (type)
                            {
                                case "A":  // remove everything from the 1st string up to and including the 2nd string
                                    // Loops while the start marker exists and its first occurrence
                                    // comes before the first end marker; a missing end marker
                                    // gives -1 and stops the loop. E.g. "a<b>c<i>d" with {"<",
                                    // ">"} removes "<b>", then "<i>", leaving "acd".
                                    while (fragment.IndexOf(vals[0]) != -1 && fragment.IndexOf(vals[0]) < fragment.IndexOf(vals[1]))
                                    {
                                        int startpos = fragment.IndexOf(vals[0]);
                                        int length = fragment.IndexOf(vals[1]) + vals[1].Length - startpos;
                                        // Replace removes every occurrence of the matched span,
                                        // not just the one at startpos.
                                        fragment = fragment.Replace(fragment.Substring(startpos, length), "");
                                    }
                                    break;
                                case "B":  // /= and =/ mark first and last items to be removed!
                                    // Each prefix or suffix is stripped at most once, and only
                                    // when the fragment really starts or ends with it.
                                    foreach (string item in vals)
                                    {
                                        if (item.StartsWith("/="))
                                        {
                                            string start = item.Substring(2);
                                            if (fragment.StartsWith(start))
                                                fragment = fragment.Substring(start.Length);
                                        }
                                        if (item.EndsWith("=/"))
                                        {
                                            string stop = item.Substring(0, item.Length - 2);
                                            if (fragment.EndsWith(stop))
                                                fragment = fragment.Substring(0, fragment.Length - stop.Length);
                                        }
                                    }
                                    break;
                                case "C":
                                    // The fragment is left as it was; only a debug message listing
                                    // the values is written.
                                    if (debug)
                                    {
                                        FENRIREL.Common.Log.Enable = true;
                                        string tagmsg = "\"" + String.Join("\"\"", vals) + "\"";
                                        FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Irregular cleanup(tags=" + tagmsg + ") --  ignored!!", true, FENRIREL.Common.Log.OutputType.All);
                                    }
                                    break;
                            }
                            
                        }
                        else
                        {
                            // Newlines and tabs become spaces and carriage returns vanish, so
                            // "a\r\nb" turns into "a b".
                            if (fragment.Contains("\n")) fragment = fragment.Replace("\n", " ");
                            if (fragment.Contains("\t")) fragment = fragment.Replace("\t", " ");
                            if (fragment.Contains("\r")) fragment = fragment.Replace("\r", "");
                            if (fragment != "")
                            {
                                // Only one character is removed, so "Stop!!" becomes "Stop!";
                                // Char.IsPunctuation covers marks such as '.', ',', '!' and '?'.
                                char lastchar = fragment.ToCharArray()[fragment.ToCharArray().Length - 1];
                                if (lastchar != ')' && Char.IsPunctuation(lastchar)) fragment = fragment.Remove(fragment.Length - 1); // remove end punctuation except ')'
                            }
                            // Each piece after a '<' is cut at its first '>' and prefixed with '<'
                            // to form a candidate tag; tags shorter than 15 characters are removed
                            // everywhere. E.g. "<b>bold</b>" yields "<b>" and "</b>", leaving
                            // "bold", while a tag of 15 or more characters stays.
                            string[] bracketsplit = fragment.Split('<');
                            if (bracketsplit.Length > 1)
                            {
                                foreach (string keep in bracketsplit)
                                {
                                    string tagstring = "";
                                    int endpos = keep.IndexOf(">");
                                    if (endpos == -1) endpos = keep.IndexOf("<");
                                    if (endpos != -1)
                                    {
                                        tagstring = "<" + keep.Substring(0, endpos + 1);
                                        if (tagstring.Length < 15) fragment = fragment.Replace(tagstring, "");
                                    }
                                }
                            }

                        }
                        // final cleanups and harmonisation
                        fragment = fragment.Trim();
                        // A single Replace only halves a run of spaces, hence the loop: four
                        // spaces become two, then one.
                        if (fragment.Contains("  ")) do { fragment = fragment.Replace("  ", " "); }
                                                     while (fragment.Contains("  "));
                        if (fragment.Contains("\\u") && !style.Contains("uni"))
                        {
                            fragment = fragment.Replace(char.ConvertFromUtf32(133), "...");
                            fragment = fragment.Replace(@"\u0085", "...");
                            string substr = "";
                            // Builds a new string character by character; a backslash counts as a
                            // possible escape only when at least five characters follow it.
                            char[] chars = fragment.ToCharArray();
                            for (int pos = 0; pos < fragment.Length; pos++)
                            {
                                char c = chars[pos];
                                if (c == '\\' && pos < fragment.Length - 5)
                                {
                                    int code = 0;
                                    string chck = fragment.Substring(pos, 6);
                                    if (chck.Substring(1, 1).ToLower(cultinfo) == "u" && int.TryParse(chck.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out code))
                                    {
                                        char unichar = (char)code;
                                        substr += unichar.ToString();
                                        pos += 5;
                                    }
                                    else
                                        substr += c.ToString();

                                }
                                else
                                    substr += c.ToString();
                            }
                            fragment = substr;
                            // After decoding, literal backslash-n and backslash-t text become
                            // spaces and backslash-r text is removed, matching the handling of
                            // real control characters above.
                            fragment = fragment.Replace(@"\n", " ").Replace(@"\t", " ").Replace(@"\r", "");
                        }
                        // Any four-letter entity such as "&nbsp;" or "&quot;" makes the rest of
                        // the flow run an HTML decode instead of leaving the style as "none".
                        if (Regex.Match(fragment, @"&\w{4};").Success) style = "htmldecodespecialchar";
                    }
                    #endregion

                    string[] seperations = new string[] { "" };
                    string styleext = "";
                    // Only the text before and after the first comma is used: "base64decode,dec"
                    // gives style "base64decode" and styleext "dec". Because style is reassigned,
                    // later fragments see the bare style and an empty styleext.
                    if (style.Contains(","))
                    {
                        styleext = style.Split(',')[1].ToLower();
                        style = style.Split(',')[0];
                    }

                    // Unknown styles, "none" included, fall to default and keep the fragment as
                    // the cleanup pass left it.
                    switch (style)
                    {
                        case "sentence":
                            fragment = fragment.Trim();
                            {
                                char[] fragcharacter = fragment.ToCharArray();
                                // Order matters: ". " is tried before "." so that a period
                                // followed by a space capitalizes the character after the space,
                                // not the space itself.
                                string[] splitting = { ". ", ".", ":", ";", "! ", "? ", "( ", "(", ") ", "[ ", "[", "] ", "{ ", "{", "{ ", "\"" };
                                string holder = "##";
                                bool isLower = false;
                                bool isUpper = false;
                                int k = 0;
                                // Scans until both a lowercase and an uppercase letter have been
                                // seen or the text ends; an empty fragment ends the scan at once.
                                while (!isLower || !isUpper)
                                {
                                    if (k == fragcharacter.Length) break;
                                    if (!isLower) isLower = char.IsLower(fragcharacter[k]);
                                    if (!isUpper) isUpper = char.IsUpper(fragcharacter[k]);
                                    k++;
                                }
                                // This break leaves the switch, so mixed-case text comes back only
                                // trimmed.
                                if ((isLower && isUpper) == true) break; // fragment contains upper/lower mix

                                // Text with no lowercase letters, such as all capitals, is lowered
                                // first, and fragcharacter is refreshed to match.
                                if (!isLower) fragment = fragment.ToLower(cultinfo);
                                fragcharacter = fragment.ToCharArray();
                                foreach (string splitter in splitting)
                                {
                                    int split = 0;
                                    do
                                    {
                                        // Each hit is overwritten with '#' marks of the same
                                        // length, so the next IndexOf finds the following hit and
                                        // indices into fragcharacter never shift. The character
                                        // after the hit is uppercased in fragcharacter, which
                                        // still holds the unmarked text. E.g. "hello. world" marks
                                        // ". " at 5 and uppercases index 7 to 'W'.
                                        split = fragment.IndexOf(splitter);
                                        if (split != -1)
                                        {
                                            fragment = fragment.Remove(split, splitter.Length);
                                            fragment = fragment.Insert(split, holder.Substring(0, splitter.Length));
                                            if (split + splitter.Length < fragment.Length)
                                            {
                                                char splitchar = fragment.Substring(split + splitter.Length, 1).ToUpper(cultinfo).ToCharArray()[0];
                                                fragcharacter[split + splitter.Length] = splitchar;
                                            }
                                        }
                                    } while (split != -1);
                                }
                                // The marked string is dropped and the result is rebuilt from
                                // fragcharacter with its first character uppercased, so "HELLO.
                                // WORLD" ends as "Hello. World"; an empty fragment stops here
                                // unchanged.
                                fragment = "";
                                if (fragcharacter.Length == 0) break;
                                fragcharacter[0] = ((fragcharacter[0]).ToString().ToUpper(cultinfo)).ToCharArray()[0];
                                foreach (char fc in fragcharacter)
                                    fragment += fc.ToString();
                            }
                            break;

                        case "name":
                            string[] abbrevs = { "ir", "dr", "ds" }; // abbreviations with "." at end are automatically handled! , put in lowercase for search!
                            string[] lastfirst = { "o'", "mc" };
                            string[] last = { "jr", "sr" };
                            seperations = new string[] { " ", "-", "_" };
                            // Splitting on space, hyphen and underscore with empty entries removed
                            // gives every part a first character; parts are rejoined with single
                            // spaces, so "anne-marie" becomes "Anne Marie".
                            string[] nameparts = fragment.Split(seperations, StringSplitOptions.RemoveEmptyEntries);
                            fragment = "";
                            for (int x = 0; x < nameparts.Length; x++)
                            {
                                bool match = false;
                                string search = nameparts[x].ToLower(cultinfo);
                                if (!match)
                                    foreach (string af in lastfirst)
                                    {
                                        // A part starting with "o'" or "mc" and then a word
                                        // character gets its first letter and the letter after the
                                        // prefix uppercased: the match "mcd" in "mcdonald" becomes
                                        // "McD", giving "McDonald".
                                        Match m = Regex.Match(search, @"^(" + af + @"\w)");
                                        if (m.Success)
                                        {
                                            string upperInc = m.Groups[1].Value;
                                            upperInc = upperInc.Substring(0, 1).ToUpper(cultinfo) + upperInc.Substring(1, upperInc.Length - 2) + upperInc.Substring(upperInc.Length - 1, 1).ToUpper(cultinfo);
                                            search = search.Remove(m.Groups[1].Index, m.Groups[1].Length).Insert(m.Groups[1].Index, upperInc); // change to fe. O'Sullivan
                                            fragment = (fragment + " " + search).Trim(); // add as last(xx)
                                            match = true;
                                            break;
                                        }
                                    }
                                // Otherwise only the first character is uppercased; the rest stays
                                // lowercase from the ToLower above.
                                if (!match)
                                    fragment = (fragment + " " + search.Substring(0, 1).ToUpper(cultinfo) + search.Substring(1)).Trim(); // add as last(xx)
                            }
                            foreach (string af in last)
                            {
                                // Matches jr or sr as a whole word, together with any preceding
                                // comma and spaces and any trailing dots or spaces, and rewrites
                                // it as ", Jr. " or ", Sr. ". Matches are replaced from last to
                                // first so earlier indices stay valid: "John Smith Jr" becomes
                                // "John Smith, Jr. ", and nothing trims the trailing space later.
                                MatchCollection ms = Regex.Matches(fragment, @"(\s*\,?\s*\b" + af + @"\b[\. ]*)", RegexOptions.IgnoreCase);
                                for (int m = ms.Count - 1; m >= 0; --m)
                                {
                                    System.Text.RegularExpressions.Group grp = ms[m].Groups[1];
                                    string upperInc = ", " + af.Substring(0, 1).ToUpper(cultinfo) + af.Substring(1) + ". ";
                                    fragment = fragment.Remove(grp.Index, grp.Value.Length).Insert(grp.Index, upperInc); // change to fe. Jr. or Sr.
                                }
                            }
                            foreach (string af in abbrevs)
                            {
                                // Titles are rewritten the same way, with a leading space instead
                                // of a comma: "Dr John" matches "Dr " and becomes " Dr. John".
                                MatchCollection ms = Regex.Matches(fragment, @"(\s*\b" + af + @"\b\s*\.?\s*)", RegexOptions.IgnoreCase);
                                for (int m = ms.Count - 1; m >= 0; --m)
                                {
                                    System.Text.RegularExpressions.Group grp = ms[m].Groups[1];
                                    string upperInc = " " + af.Substring(0, 1).ToUpper(cultinfo) + af.Substring(1) + ". ";
                                    fragment = fragment.Remove(grp.Index, grp.Value.Length).Insert(grp.Index, upperInc); // change to fe. Dr.
                                }
                            }
                            break;

                        case "lower":
                            fragment = fragment.ToLower(cultinfo);
                            break;

                        case "upper":
                            fragment = fragment.ToUpper(cultinfo);
                            break;

                        case "urlencode":
                            // HttpUtility.UrlEncode writes spaces as '+', and UrlDecode below
                            // turns '+' back into a space.
                            fragment = HttpUtility.UrlEncode(fragment);
                            break;

                        case "urldecode":
                            fragment = HttpUtility.UrlDecode(fragment);
                            break;

                        case "htmlencodespecialchar":
                            fragment = System.Net.WebUtility.HtmlEncode(fragment);
                            break;

                        case "htmldecodespecialchar":
                            fragment = System.Net.WebUtility.HtmlDecode(fragment);
                            break;

                        case "uniencode":
                            fragment = FENRIREL.Common.Utils.Unidecode(fragment, System.Globalization.CultureInfo.CurrentCulture);
                            string store = "";
                            char[] characters = fragment.ToCharArray();
                            for (int j = 0; j < fragment.Length; j++)
                            {
                                int b = characters[j];
                                string uCode = String.Format("{0:X}", b);
                                switch (uCode.Length)
                                {
                                    case 3:
                                        uCode = "0" + uCode;
                                        break;
                                    case 2:
                                        uCode = "00" + uCode;
                                        break;
                                    case 1:
                                        uCode = "000" + uCode;
                                        break;
                                    default:
                                        break;
                                }
                                store = store + @"\u" + uCode;
                            }
                            fragment = store;
                            break;

                        case "unidecode":
                            fragment = FENRIREL.Common.Utils.Unidecode(fragment, System.Globalization.CultureInfo.CurrentCulture);
                            break;

                        case "jsondecode":
                            // After Unidecode, common JSON escapes are resolved. An escaped
                            // backslash is held as a token while quote, slash and the letter
                            // escapes \b, \f, \n, \r and \t are decoded, then becomes a backslash.
                            string jsonstore = fragment;
                            jsonstore = FENRIREL.Common.Utils.Unidecode(fragment, System.Globalization.CultureInfo.CurrentCulture);
                            // E.g. the text C:\\new becomes C:\new with a literal n, because the
                            // token shields the backslash pair from the "\n" replacement.
                            jsonstore = jsonstore.Replace("\\\\", "!?esc!?").Replace("\\\"", "\"").Replace("\\/", "/").Replace("\\b", "\b").Replace("\\f", "\f").Replace("\\n", "\n")
                                           .Replace("\\r", "\r").Replace("\\t", "\t").Replace("!?esc!?", "\\");
                            fragment = jsonstore;
                            break;

                        case "sha256encode":
                            System.Security.Cryptography.SHA256CryptoServiceProvider shaM = new System.Security.Cryptography.SHA256CryptoServiceProvider();
                            // The text is hashed as UTF-8, and each of the 32 hash bytes is
                            // written as two uppercase hex digits, giving a 64-character string.
                            byte[] shabyt = System.Text.Encoding.UTF8.GetBytes(fragment);
                            byte[] hash = shaM.ComputeHash(shabyt);
                            System.Text.StringBuilder shaMsb = new System.Text.StringBuilder();
                            foreach (byte b in hash)
                            {
                                shaMsb.AppendFormat("{0:X2}", b);
                            }
                            fragment = shaMsb.ToString();
                            break;

                        case "md5encode":
                            MD5CryptoServiceProvider md5M = new System.Security.Cryptography.MD5CryptoServiceProvider();
                            byte[] md5Byt = System.Text.Encoding.UTF8.GetBytes(fragment);
                            md5Byt = md5M.ComputeHash(md5Byt);
                            // BitConverter writes dash-separated uppercase hex pairs; removing the
                            // dashes leaves 32 hex characters, uppercase like the SHA-256 output.
                            fragment = BitConverter.ToString(md5Byt).Replace("-", "");
                            break;

                        case "roman2arabicnumeral":
                            // Tokens are split on space, comma and period without dropping empty
                            // ones, so in "IV." the numeral "IV" becomes a token of its own.
                            var splits = fragment.Split(new[] { ' ', ',', '.' }).ToList();
                            int position = 0;
                            for (int index = 0; index < splits.Count; index++)
                            {
                                // When the helper returns text for a token, its first character is
                                // taken as a mark between numeral letters and the token is split
                                // on the returned characters. A matching closing bracket is
                                // trimmed from the second piece, and the pieces replace the token
                                // in the list.
                                string parOpen = IndicesAndRegexOperations(splits[index], @"(?:I|V|X|L|C|D|M)(\W)(?:I|V|X|L|C|D|M)", "", eType.type_regex, eMode.mode_substring, false);
                                if (parOpen != "")
                                {
                                    char p1 = parOpen.ToCharArray()[0];
                                    string[] pars = splits[index].Split(parOpen.ToCharArray());
                                    char p2 = IndicesAndRegexOperations(pars[1], @"(?:I|V|X|L|C|D|M)(\W)\z", "", eType.type_regex, eMode.mode_substring, false).ToCharArray()[0];
                                    if ((p1 == '(' && p2 == ')') || (p1 == '[' && p2 == ']') || (p1 == '{' && p2 == '}'))
                                        pars[1] = pars[1].TrimEnd(p2);
                                    var parmatch = pars.ToList();
                                    splits.RemoveAt(index);
                                    splits.InsertRange(index, parmatch);
                                    // The extra increment skips the inserted piece that follows
                                    // the first one.
                                    index++;
                                }
                            }
                            for (int index = 0; index < splits.Count; index++)
                            {
                                string splitroman = splits[index];
                                // A token counts as a numeral when the helper's output for the
                                // Roman numeral pattern, with '|' removed, equals the whole token.
                                // An empty token also fits the pattern, but it converts to 0 and
                                // is left alone below.
                                if (IndicesAndRegexOperations(splitroman, @"^(M{0,4})(CM|CD|D?C{0,3})(XC|XL|L?X{0,3})(IX|IV|V?I{0,3})$", "", eType.type_regex, eMode.mode_substring, false).Replace("|", "") == splitroman) // RomanNumDetector
                                {
                                    // position is the first occurrence of the token text anywhere
                                    // in the current fragment.
                                    position = fragment.IndexOf(splitroman);
                                    char[] romanchars = splitroman.ToUpper().ToCharArray();
                                    Dictionary<char, short> conversion = new Dictionary<char, short>();
                                    conversion.Add('M', 1000);
                                    conversion.Add('D', 500);
                                    conversion.Add('C', 100);
                                    conversion.Add('L', 50);
                                    conversion.Add('X', 10);
                                    conversion.Add('V', 5);
                                    conversion.Add('I', 1);
                                    int result = 0;
                                    // A letter's value is subtracted when the next letter is worth
                                    // more and added otherwise: "XIV" gives 10 - 1 + 5 = 14.
                                    for (int ri = 0; ri < romanchars.Length; ri++)
                                    {
                                        if (!conversion.ContainsKey(romanchars[ri])) result = 0;
                                        if (ri == romanchars.Length - 1)
                                            result += conversion[romanchars[ri]];
                                        else if (conversion[romanchars[ri + 1]] > conversion[romanchars[ri]])
                                            result -= conversion[romanchars[ri]];
                                        else
                                            result += conversion[romanchars[ri]];
                                    }
                                    // The token text at position is swapped for the decimal value,
                                    // so "Chapter XIV" becomes "Chapter 14".
                                    if (result != 0) fragment = fragment.Substring(0, position) + result.ToString() + fragment.Substring(position + splitroman.Length);
                                }
                            }
                            break;

                        case "base64encode":
                            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(fragment);
                            fragment = System.Convert.ToBase64String(bytes);
                            break;

                        case "base64decode":
                            // Convert.FromBase64String throws FormatException when the text is not
                            // valid base64.
                            byte[] base64deocde = System.Convert.FromBase64String(fragment);
                            string holdResult = "";
                            if (styleext.Contains("dec"))  // look at base64decode,dec instead of default!
                            {
                                // With the "dec" extension, each decoded byte is written in
                                // decimal and joined with '|': "QQI=" decodes to bytes 65 and 2,
                                // giving "65|2".
                                foreach (byte b in base64deocde)
                                    holdResult = holdResult + "|" + System.Convert.ToInt32(b).ToString();
                                fragment = holdResult.Trim('|');
                            }
                            else
                            {
                                fragment = System.Text.Encoding.UTF8.GetString(base64deocde);
                                // Decoded '|' characters are replaced by a token so they add no
                                // extra separators when the results are joined on '|'; the flag is
                                // set alongside.
                                fragment = fragment.Replace("|", "!??!");
                                m_MultiEscapeFullyFixed = true;
                            }
                            break;

                        case "regex":
                            // Escapes the raw split element, so any earlier change to fragment is
                            // ignored. Regex.Escape leaves ']' and '}' unescaped, so those, along
                            // with double quotes, are escaped here.
                            fragment = Regex.Escape(elements[i]);
                            fragment = fragment.Replace("\"", "\\\"").Replace("}", "\\}").Replace("]", "\\]");
                            break;

                        default:
                            break;
                    }

                    // The first result replaces element and each later one is appended after '|',
                    // so every input fragment maps to one output slot in the same order.
                    if (i == 0)
                        element = fragment;
                    else
                        element = element + "|" + fragment;

                }  // for fragments within search string

            }

            return element;
        }
    }
}
