using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Web;
namespace LorveTro
{
    partial class Scrub
    {
        /// <summary>
        /// Each '|'-separated part is processed on its own with the same style and vals, and the
        /// results are rejoined with '|'; for example "A.|B" with style lower gives "a.|b". vals
        /// are the tag pair or the prefix and suffix markers, and only the none style uses them.
        /// </summary>
        public string Cleanup(string element, string style, string[] vals)
        {
            // An empty element is returned at once, so no part is processed.
            if (element == "")
                return element;
            string[] parts = element.Split('|');
            for (int c = 0; c < parts.Length; c++)
            {
                // ele keeps the untouched part, because the regex style escapes ele rather than
                // the cleaned e.
                string ele = parts[c];
                string e = ele;
                // Lower-casing here makes every style name case-insensitive, so "Upper" selects
                // the upper case below.
                style = style.ToLower();
                // Only the none style runs this general cleanup, and every other style works on
                // the part as received. none matches no case in the switch below, so nothing
                // further happens to it.
                if (style == "none")
                {
                    //general cleanup for unwant
                    if (e.Contains("\n")) e = e.Replace("\n", " ");
                    // Tabs, like newlines, become spaces, while carriage returns are dropped, so
                    // "a\r\nb" ends as "a b".
                    if (e.Contains("\t")) e = e.Replace("\t", " ");
                    if (e.Contains("\r")) e = e.Replace("\r", "");
                    // One trailing punctuation character is dropped unless it is a closing
                    // parenthesis, so "Title." becomes "Title" while "Name (2)" keeps its bracket.
                    // Only one character goes, so "Wait..." becomes "Wait..".
                    if (e != "")
                    {
                        char lastchar = e.ToCharArray()[e.ToCharArray().Length - 1];
                        if (lastchar != ')' && Char.IsPunctuation(lastchar))
                            e = e.Remove(e.Length - 1);
                    }
                    string op = "";
                    // The op code picks a mode. B strips a prefix written "/=text" or a suffix
                    // written "text=/", A removes text between a start tag and an end tag, and C
                    // covers every other shape and changes nothing.
                    if (vals != null)
                    {
                        if (vals.Length == 1 && (vals[0].StartsWith("/=") || vals[0].EndsWith("=/")))
                            op = "B";

                        // Two entries count as B only when the first is a prefix marker and the
                        // second a suffix marker; two entries of any other shape fall through to
                        // A.
                        if (vals.Length == 2 && vals[0].StartsWith("/=") && vals[1].EndsWith("=/"))
                            op = "B";

                        if (op != "B")
                        {
                            // Zero entries, three or more, or one entry with no marker end in C.
                            if (vals.Length == 2)
                                op = "A";
                            else
                                op = "C";
                        }
                        switch (op)
                        {
                            case "A":
                                {
                                    // Each pass finds the first start tag and the first end tag
                                    // and removes the span between them, tags included. Replace
                                    // removes every identical copy of that span. The loop stops
                                    // once the start tag is gone, the end tag is missing, or the
                                    // first end tag comes before the first start tag. Example: "a
                                    // (x) b (y)" with tags "(" and ")" loses "(x)" and then "(y)",
                                    // and the spaces are collapsed later into "a b".
                                    while (e.IndexOf(vals[0]) != -1)
                                    {
                                        if (e.IndexOf(vals[0]) < e.IndexOf(vals[1]))
                                        {
                                            string tmp = e;
                                            int a = e.IndexOf(vals[0]);
                                            // b is the length of the span, not an end index: for
                                            // "a (x) b", a is 2 and ")" sits at 4, so b is 4 + 1 -
                                            // 2 = 3 and the span is "(x)".
                                            int b = e.IndexOf(vals[1]) + vals[1].Length - a;
                                            tmp = e.Replace(e.Substring(a, b), "");
                                            e = tmp;
                                        }
                                        else
                                            break;
                                    }
                                    break;
                                }
                            case "B":
                                {
                                    // Each marker is applied once, in order, and only if the part
                                    // begins or ends with its text. For example "/=Re: " turns
                                    // "Re: Hello" into "Hello", and " (HD)=/" turns "Movie (HD)"
                                    // into "Movie".
                                    foreach (string val in vals)
                                    {
                                        if (val.StartsWith("/="))
                                        {
                                            string rep = val.Substring(2);
                                            if (e.StartsWith(rep))
                                                e = e.Substring(rep.Length);
                                        }
                                        if (val.EndsWith("=/"))
                                        {
                                            string rep = val.Substring(0, val.Length - 2);
                                            if (e.EndsWith(rep))
                                                e = e.Substring(0, e.Length - rep.Length);
                                        }
                                    }
                                }
                                break;
                            case "C":
                                {
                                    // An irregular tag set is only reported, with its entries
                                    // quoted, when debug is on; the part is left as it is.
                                    if (debug)
                                    {
                                        Utils ut = new Utils(config, true);
                                        string tt = "\"" + string.Join("\"\"", vals) + "\"";
                                        ut.Log("Irregular cleanup(tags=" + tt + ") --  ignored!!");
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        //remove leftover HTML pieces that are not required
                        string[] htmlparts = e.Split('<');
                        // Without vals, short tags are stripped. The part is cut at each '<', and
                        // each piece's text up to its first '>' is rebuilt as a tag. That tag is
                        // removed everywhere in the part when it is shorter than 15 characters.
                        // Example: "<b>bold</b>" yields "<b>" and "</b>" and leaves "bold"; a tag
                        // of 15 or more characters, such as one with attributes, stays.
                        if (htmlparts.Length > 1)
                        {
                            foreach (string val in htmlparts)
                            {
                                string tmpval = "";
                                int x = val.IndexOf(">");
                                if (x == -1)
                                    x = val.IndexOf("<");
                                if (x != -1)
                                {
                                    tmpval = "<" + val.Substring(0, x + 1);
                                    if (tmpval.Length < 15)
                                        e = e.Replace(tmpval, "");
                                }
                            }
                        }
                    }
                    // Trimming and then replacing double spaces until none are left turns every
                    // run of spaces into one, which also closes gaps left by removed tags or
                    // spans.
                    e = e.Trim();
                    while (e.Contains("  "))
                    {
                        e = e.Replace("  ", " ");
                    }

                    if (e.Contains("\\u") && !style.Contains("uni"))
                    {
                        e = e.Replace(((char)0x85).ToString(), "...");
                        e = e.Replace("\\u0085", "...");

                        string tmpele = "";
                        char[] chararr = e.ToCharArray();
                        for (int k = 0; k < e.Length; k++)
                        {
                            char ch = chararr[k];
                            if (ch == '\\' && k < e.Length - 5)
                            {
                                int q = 0;
                                string test = e.Substring(k, 6);
                                if (test.Substring(1, 1).ToLower(cultinfo) == "u" && Int32.TryParse(test.Substring(2), System.Globalization.NumberStyles.HexNumber, Program.CultureInside, out q))
                                {
                                    char q1 = (char)q;
                                    tmpele += q1;
                                    k += 5;
                                }
                                else
                                {
                                    tmpele += ch;
                                }
                            }
                            else
                            {
                                tmpele += ch;
                            }
                        }
                        e = tmpele;
                        // After decoding, the two-character texts \n and \t become spaces and \r
                        // is dropped, matching how the real control characters were handled above.
                        e = e.Replace("\\n", " ").Replace("\\t", " ").Replace("\\r", "");
                    }
                }

                // sep and this Utils instance serve the styles below. A part whose style matches
                // no case, none included, passes through unchanged.
                string[] sep = { "" };
                Utils Utils = new Utils();
                switch (style)
                {
                    // Sentence case applies only to text that is not already mixed-case. Mixed
                    // text leaves the switch after the trim, text with no lowercase letter is
                    // lowered first, and the letter after each separator is capitalised.
                    case "sentence":
                        {
                            e = e.Trim();
                            char[] chars = e.ToCharArray();
                            sep = new string[] { ". ", ".", ":", ";", "! ", "? ", "( ", "(", ") ", "[ ", "[", "] ", "{ ", "{", "{ ", "\"" };
                            string ddd = "##";
                            bool lower = false;
                            bool upper = false;
                            // The scan stops as soon as both a lowercase and an uppercase letter
                            // have been seen.
                            for (int i = 0; (lower == false || upper == false) && i < chars.Length; i++)
                            {
                                if (lower == false)
                                    lower = char.IsLower(chars[i]);
                                if (upper == false)
                                    upper = char.IsUpper(chars[i]);
                            }

                            if (lower == true && upper == true)
                                break;
                            else if (lower == false)
                                e = e.ToLower(cultinfo);
                            chars = e.ToCharArray();
                            // Each separator found is overwritten in e with as many '#' marks as
                            // it has characters, so IndexOf moves on to the next occurrence and
                            // the loop ends. The capitalised letter goes into chars, which keeps
                            // the original text, so the marks never reach the output. Example:
                            // "hello. world" finds ". " at 5, uppercases the 'w' at 7, and gives
                            // "Hello. World" once the first letter is raised.
                            foreach (string s in sep)
                            {
                                int pos = 0;
                                do
                                {
                                    pos = e.IndexOf(s);
                                    if (pos != -1)
                                    {
                                        e = e.Remove(pos, s.Length);
                                        e = e.Insert(pos, ddd.Substring(0, s.Length));
                                        if ((pos + s.Length) < e.Length)
                                        {
                                            char q = e.Substring(pos + s.Length, 1).ToUpper(cultinfo).ToCharArray()[0];
                                            chars[(pos + s.Length)] = q;
                                        }
                                    }
                                }
                                while (pos != -1);
                            }
                            // e is rebuilt from chars; an empty part leaves the switch as the
                            // empty string.
                            e = "";
                            if (chars.Length == 0)
                                break;

                            chars[0] = chars[0].ToString().ToUpper(cultinfo).ToCharArray()[0];
                            foreach (char ch in chars)
                            {
                                e += ch;
                            }
                        }
                        break;
                    // Name case splits on spaces, underscores and hyphens and rejoins with single
                    // spaces, so "mary-anne SMITH" gives "Mary Anne Smith".
                    case "name":
                        {
                            e = e.Trim();
                            sep = new string[] { " ", "_", "-" };
                            string[] tmpArr = e.Split(sep, StringSplitOptions.None);
                            e = "";
                            string tmpstr = "";
                            bool done = false;
                            bool done1 = false;
                            for (int j = 0; j < tmpArr.Length; j++)
                            {
                                string tmpWord = tmpArr[j];

                                // A word ending in a dot, such as the initial "j.", is fully
                                // uppercased and skips the other rules.
                                if (tmpWord.EndsWith("."))
                                    tmpWord = tmpWord.ToUpper(cultinfo);
                                else
                                {
                                    tmpWord = tmpWord.ToLower(cultinfo);
                                    string[] exceptionSur = { "o'", "mc", "mac", "ir", "dr", "ds" };
                                    // The first word gets a capital initial and a trailing space.
                                    // The listed prefixes match only as a whole word, so "mc"
                                    // alone becomes "Mc ", while "mcdonald" is capitalised like
                                    // any other word.
                                    if (j == 0)
                                    {
                                        foreach (var item in exceptionSur)
                                        {
                                            if (tmpWord == item)
                                            {
                                                tmpstr = item.Substring(0, 1).ToUpper(cultinfo);
                                                tmpWord = tmpstr + item.Substring(1) + " ";
                                                done = true;
                                                break;
                                            }
                                        }
                                        if (!done)
                                        {
                                            tmpstr = tmpWord.Substring(0, 1).ToUpper(cultinfo);
                                            tmpWord = tmpstr + tmpWord.Substring(1) + " ";
                                        }
                                    }

                                    string[] exceptionPre = { "jr", "sr" };
                                    // The last word gets a capital initial, or, if it is jr or sr,
                                    // is rewritten as ", Jr." or ", Sr.".
                                    if (j == tmpArr.Length - 1)
                                    {
                                        foreach (var item in exceptionPre)
                                        {
                                            if (tmpWord == item)
                                            {
                                                tmpstr = item.Substring(0, 1).ToUpper(cultinfo);
                                                tmpWord = ", " + tmpstr + item.Substring(1) + ".";
                                                done1 = true;
                                                j++;
                                                break;
                                            }
                                        }
                                        if (!done1)
                                        {
                                            tmpstr = tmpWord.Substring(0, 1).ToUpper(cultinfo);
                                            tmpWord = tmpstr + tmpWord.Substring(1) + " ";
                                        }
                                    }

                                    // Middle words shorter than four characters are lowered, so
                                    // "ludwig VAN beethoven" gives "Ludwig van Beethoven". Other
                                    // words after the first get a capital initial.
                                    if (j != 0 && j < tmpArr.Length - 1 && tmpWord.Length < 4)
                                        tmpWord = tmpWord.ToLower(cultinfo);
                                    else if (j != 0)
                                    {
                                        tmpstr = tmpWord.Substring(0, 1).ToUpper(cultinfo);
                                        tmpWord = tmpstr + tmpWord.Substring(1);
                                    }
                                }
                                // Trimming after each append drops the trailing spaces added above
                                // and leaves single spaces between words.
                                e = (e + " " + tmpWord).Trim();
                            }
                        }
                        break;
                    case "lower":
                        e = e.ToLower(cultinfo);
                        break;
                    case "upper":
                        e = e.ToUpper(cultinfo);
                        break;
                    case "urlencode":
                        // HttpUtility form encoding turns spaces into '+' and other reserved
                        // characters into %XX sequences.
                        e = HttpUtility.UrlEncode(e);
                        break;
                    case "urldecode":
                        e = HttpUtility.UrlDecode(e);
                        break;
                    case "htmlencodespecialchar":
                        e = Utils.HTMLEncodeSpecialChars(e);
                        break;
                    case "uniencode":
                        {
                            e = Utils.Unidecode(e);
                            string tmpstr = "";
                            foreach (char ch in e.ToCharArray())
                            {
                                int chi = (int)ch;
                                string tmp = String.Format("{0:X}", chi);
                                switch (tmp.Length.ToString())
                                {
                                    case "1":
                                        tmp = "000" + tmp;
                                        break;
                                    case "2":
                                        tmp = "00" + tmp;
                                        break;
                                    case "3":
                                        tmp = "0" + tmp;
                                        break;
                                }
                                tmpstr += "\\u" + tmp;
                            }
                            e = tmpstr;
                        }
                        break;
                    case "unidecode":
                        e = Utils.Unidecode(e);
                        break;
                    case "jsondecode":
                        {
                            string strjson = e;
                            strjson = Utils.Unidecode(e);
                            // JSON escapes are undone after Unidecode. An escaped backslash is
                            // held as a token until the other escapes are decoded.
                            strjson = strjson.Replace(@"\\", "!?esc!?").Replace(@"\""", @"""").Replace(@"\/", "/").Replace(@"\b", "\b").Replace(@"\f", "\f").Replace(@"\n", "\n").Replace(@"\r", "\r").Replace(@"\t", "\t").Replace("!?esc!?", @"\");
                            e = strjson;
                        }
                        break;
                    case "sha256encode":
                        {
                            // The SHA-256 digest of the part's UTF-8 bytes is written as 64
                            // uppercase hex digits with no separators.
                            SHA256 shaM = new SHA256CryptoServiceProvider();
                            byte[] data = Encoding.UTF8.GetBytes(e);
                            byte[] result = shaM.ComputeHash(data);
                            var sb = new StringBuilder();
                            foreach (byte b in result)
                                sb.AppendFormat("{0:X2}", b);
                            e = sb.ToString();
                        }
                        break;
                    case "md5encode":
                        {
                            // Unlike the SHA-256 case, BitConverter renders the 16-byte MD5 digest
                            // as uppercase hex pairs joined by hyphens, 47 characters in all.
                            MD5 mD5 = new MD5CryptoServiceProvider();
                            byte[] data = Encoding.UTF8.GetBytes(e);
                            byte[] result = mD5.ComputeHash(data);
                            e = BitConverter.ToString(result);
                        }
                        break;
                    case "base64encode":
                        // The part's UTF-8 bytes are Base64-encoded, so "abc" gives "YWJj".
                        byte[] data2 = Encoding.UTF8.GetBytes(e);
                        e = Convert.ToBase64String(data2);
                        break;
                    case "regex":
                        {
                            // The regex style escapes the raw part ele, so none of the none-style
                            // cleanup applies. Regex.Escape leaves '"', '}' and ']' alone, so they
                            // are escaped with a backslash here.
                            e = Regex.Escape(ele);
                            e = e.Replace(@"""", @"\""").Replace("}", @"\}").Replace("]", @"\]");
                        }
                        break;
                }

                // The first part replaces element and each later part is appended after '|', so
                // the number of parts is kept.
                if (c == 0)
                    element = e;
                else
                    element += "|" + e;
            }
            return element;
        }

        /// <summary>
        /// operation[0] holds the command and its options, operation[1] and operation[2] hold the
        /// optional first and second expressions, and condition decides whether the result replaces
        /// element.
        /// </summary>
        public string Edit(string element, string[] operation, string condition)
        {
            Utils Utils = new Utils(config, true);
            string format = "F2";
            string type = "string";
            string style = "none";
            string[] tags = null;
            string separator = ", ";
            bool ddd = false;
            bool vbv = false;
            string line = operation[0];
            // sep lists the option keywords plus ")". Each option value is read by splitting
            // operation[0] on its keyword, taking the text after it, and cutting that at the next
            // keyword or ")". Example: "replace(type=regex)" gives "=regex)" after "type", then
            // "=regex", and finally "regex" once '=' is removed.
            string[] sep = { "type", "separator", "style", "format", "removeduplicates", "tags", "link", ")" };
            // cmd is the text before the first '(', so "cleanup(style=name)" gives "cleanup".
            string cmd = line.Split('(')[0].Trim();
            string expr1 = "", expr2 = "";

            // command substrings analysis -- use sep as splitter

            string[] vals = new string[1];
            if (operation[0].Contains("type")) { vals[0] = sep[0]; type = operation[0].Split(vals, StringSplitOptions.RemoveEmptyEntries)[1]; type = type.Split(sep, StringSplitOptions.RemoveEmptyEntries)[0].Replace("=", "").Trim(); }
            // A given separator sets vbv, so '|' is swapped for it at the very end; its quotes are
            // stripped. Without one the separator is '|'.
            if (operation[0].Contains("separator")) { vbv = true; vals[0] = sep[1]; separator = operation[0].Split(vals, StringSplitOptions.RemoveEmptyEntries)[1]; separator = separator.Split(sep, StringSplitOptions.RemoveEmptyEntries)[0].Replace("=", "").Trim().Replace("\"", ""); } else { separator = "|"; }
            if (operation[0].Contains("style")) { vals[0] = sep[2]; style = operation[0].Split(vals, StringSplitOptions.RemoveEmptyEntries)[1]; style = style.Split(sep, StringSplitOptions.RemoveEmptyEntries)[0].Replace("=", "").Trim(); }
            // format defaults to F2 and is passed only to Calculate. Quotes are removed from it,
            // but it is not trimmed.
            if (operation[0].Contains("format")) { vals[0] = sep[3]; format = operation[0].Split(vals, StringSplitOptions.RemoveEmptyEntries)[1]; format = format.Split(sep, StringSplitOptions.RemoveEmptyEntries)[0].Replace("=", "").Replace("\"", ""); }
            // removeduplicates sets ddd and reuses style for its argument. An optional link="..."
            // list is split on "" or " " into the linkedelements field. style is then cut to its
            // name, title or equal setting, or defaults to "equal, 100". Example:
            // "removeduplicates=equal,80" leaves style "equal,80", and its number is read later as
            // the match value.
            if (operation[0].Contains("removeduplicates")) { ddd = true; vals[0] = sep[4]; style = operation[0].Split(vals, StringSplitOptions.RemoveEmptyEntries)[1]; if (style.EndsWith(")")) style = style.Substring(0, style.Length - 1); vals[0] = sep[6]; string linked = ""; if (style.Contains("link")) { linked = style.Split(vals, StringSplitOptions.RemoveEmptyEntries)[1].Replace("=", ""); if (linked.EndsWith("\"")) linked = linked.Substring(0, linked.Length - 1); if (linked.StartsWith("\"")) linked = linked.Substring(1, linked.Length - 1); style = style.Split(vals, StringSplitOptions.RemoveEmptyEntries)[0]; vals[0] = "\"\""; if (linked.Contains("\" \"")) vals[0] = "\" \""; linkedelements = linked.Split(vals, StringSplitOptions.RemoveEmptyEntries); }
                if (style.Contains("name") || style.Contains("title") || style.Contains("equal")) style = style.Split(sep, StringSplitOptions.RemoveEmptyEntries)[0].Replace("=", "").Trim(); else style = "equal, 100"; }
            // The tags="..." value loses its closing bracket and outer quotes and is split on ""
            // or " " into the vals that Cleanup receives. The first two tags then have their
            // placeholders turned back into pipes, quotes, braces, newlines and tabs. Example:
            // tags="(" ")" yields the tags "(" and ")", so cleanup removes bracketed text.
            if (operation[0].Contains("tags")) { vals[0] = sep[5] + "="; string xstyle = operation[0].Split(vals, StringSplitOptions.RemoveEmptyEntries)[1]; if (xstyle.EndsWith(")")) xstyle = xstyle.Substring(0, xstyle.Length - 1); if (xstyle.EndsWith("\"")) xstyle = xstyle.Substring(0, xstyle.Length - 1); if (xstyle.StartsWith("\"")) xstyle = xstyle.Substring(1, xstyle.Length - 1); vals[0] = "\"\""; if (xstyle.Contains("\" \"")) vals[0] = "\" \""; tags = xstyle.Split(vals, StringSplitOptions.RemoveEmptyEntries); tags[0] = tags[0].Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t"); if (tags.Length == 2) tags[1] = tags[1].Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t"); }


            bool str = false;
            // str is passed to Compose for the first expression only. It is set for calculate, for
            // substring and for any type other than string.
            if (cmd == "calculate" || cmd == "substring" || type != "string")
                str = true;
            else
                str = false;

            // With no expression given, calculate works on the element itself, followed by ">> ".
            if (cmd == "calculate" && operation.Length == 1)
            {
                expr1 = element + ">> ";
            }
            if (operation.Length > 1)
            {
                expr1 = Compose(operation[1], str);
            }
            if (operation.Length == 3)
            {
                expr2 = Compose(operation[2], false);
            }

            // Debug output shows the value before the edit and each expression that Compose
            // changed, with quote and escape placeholders restored for reading.
            if (debug && !Silent)
            {
                Utils.Log("     Element value before operation:");
                if (element != "")
                    Utils.Log(element);
                else
                    Utils.Log("empty element before the operation!");
                if (operation.Length > 1 && expr1 != operation[1])
                {
                    Utils.Log("     String composer result for Expression-1 :");
                    Utils.Log("     Expression-1 expanded   : " + expr1.Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?esc!?", "\\"));
                }
                if (expr2 != "" && expr2 != operation[2])
                {
                    Utils.Log("     String composer result for Expression-2 :");
                    Utils.Log("     Expression-2  expanded  : " + expr2.Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?esc!?", "\\"));
                }
            }
            // expr1 is split on '|' before its placeholders are decoded, so a pipe written as
            // !?vert!? or !??! stays inside one term of tmp1 instead of starting a new term. Order
            // matters: !?line!? becomes a newline first, so "!?esc!?!?line!?" ends as the two
            // characters backslash and n rather than a newline.
            if (expr1 != null && expr2 != null)
            {
                string[] tmp1 = expr1.Split('|');
                expr1 = "";
                for (int p = 0; p < tmp1.Length; p++)
                {
                    tmp1[p] = tmp1[p].Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?ret!?", "\r")
                        .Replace("!?tab!?", "\t").Replace("!?esc!?" + "\n", @"\n").Replace("!?esc!?" + "\r", @"\r").Replace("!?esc!?" + "\t", @"\t").Replace("!?esc!?", @"\");
                    if (p == 0)
                        expr1 = tmp1[p];
                    else
                        expr1 = expr1 + "|" + tmp1[p];
                }
                // expr2 is decoded the same way, and here a doubled !?esc!? also yields a single
                // backslash.
                if (expr2 != "")
                {
                    string[] tmp2 = expr2.Split('|');
                    expr2 = "";
                    for (int p = 0; p < tmp2.Length; p++)
                    {
                        tmp2[p] = tmp2[p].Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?ret!?", "\r")
                            .Replace("!?tab!?", "\t").Replace("!?esc!?" + "\n", @"\n").Replace("!?esc!?" + "\r", @"\r").Replace("!?esc!?" + "\t", @"\t").Replace("!?esc!?" + "!?esc!?", @"\").Replace("!?esc!?", @"\");
                        if (p == 0)
                            expr2 = tmp2[p];
                        else
                            expr2 = expr2 + "|" + tmp2[p];
                    }
                }
                string tmpstr = element;
                string[] tmparr = element.Split('|');
                // result is the same array as tmparr, not a copy, so in addstart and addend each
                // pass over the terms builds on the values written by the pass before.
                string[] result = tmparr;
                // A separator given as the placeholder !??! means a literal pipe.
                if (separator == "!??!") separator = "|";
                int arroffset = 0;
                int sum = 0;
                string output = "";
                switch (cmd)
                {
                    case "remove":
                        // For string type each non-empty term is removed from the whole value.
                        // Terms before the last are removed together with the separator after
                        // them, and the last is removed bare. Example: terms "A|B" with separator
                        // '|' on "A|B|C" remove "A|" and then "B", leaving "|C", and finally "C".
                        if (type == "string")
                        {
                            foreach (string tmp in tmp1)
                            {
                                if (tmp != "")
                                {
                                    if (arroffset < tmp1.Length - 1)
                                        tmpstr = tmpstr.Replace(tmp + separator, "").Replace("||", "|");
                                    else
                                    {
                                        if (tmp != "")
                                            tmpstr = tmpstr.Replace(tmp, "").Replace("||", "|");
                                    }
                                    arroffset = arroffset + 1;
                                }
                            }
                        }
                        else
                            tmpstr = IndicesAndRegexOperations(element, expr1, "", type, "remove");

                        // A leading or trailing pipe left by the removal is cut, and a lone space
                        // counts as empty.
                        if (tmpstr.StartsWith("|")) tmpstr = tmpstr.Substring(1);
                        sum = tmpstr.Length;
                        if (sum > 0)
                            if (tmpstr.LastIndexOf("|") == (sum - 1)) tmpstr = tmpstr.Substring(0, sum - 1);
                        if (tmpstr == " ")
                            tmpstr = "";

                        // Under notnull an empty result is discarded, and element keeps its
                        // previous value.
                        if (condition == "notnull" && tmpstr == "")
                            break;
                        element = tmpstr;
                        break;
                    case "replace":
                        // Each non-empty term is replaced by the whole second expression
                        // everywhere in the value. Other types go to IndicesAndRegexOperations
                        // with both expressions.
                        if (type == "string")
                        {
                            foreach (string tmp in tmp1)
                            {
                                if (tmp != "")
                                {
                                    tmpstr = tmpstr.Replace(tmp, expr2).Replace("||", "|");
                                }
                            }
                        }
                        else
                            tmpstr = IndicesAndRegexOperations(element, expr1, expr2, type, "replace");

                        if (tmpstr.StartsWith("|")) tmpstr = tmpstr.Substring(1);
                        sum = tmpstr.Length;
                        if (sum > 0)
                            if (tmpstr.LastIndexOf("|") == (sum - 1)) tmpstr = tmpstr.Substring(0, sum - 1);
                        if (tmpstr == " ")
                            tmpstr = "";

                        if (condition == "notnull" && tmpstr == "")
                            break;
                        element = tmpstr;
                        break;
                    case "addstart":
                        // Terms are prepended from last to first, and each term except the last
                        // gets the separator after it, so each item ends up with the terms in
                        // their written order. Example: terms "A" and "B" with separator ", " turn
                        // "x" into "Bx" and then "A, Bx". notnull changes only non-empty items,
                        // null only empty ones, and anycase all of them.
                        for (int h = tmp1.Length - 1; h > -1; h--)
                        {
                            string add = tmp1[h];
                            if (h != tmp1.Length - 1)
                                add = add + separator;
                            int i = 0;
                            foreach (var y in tmparr)
                            {
                                if (condition == "notnull" && y != "")
                                    result[i] = add + y;
                                if (condition == "null" && y == "")
                                    result[i] = add;
                                if (condition == "anycase")
                                    result[i] = add + y;

                                i++;
                            }
                        }
                        // The items are joined with a trailing '|', which the tidy-up after the
                        // switch removes.
                        element = "";
                        foreach (string y in result)
                        {
                            element = element + y + "|"; ;
                        }
                        break;
                    case "addend":
                        // For other types the text to append is extracted from the element by
                        // IndicesAndRegexOperations, and its pieces take the place of the terms.
                        if (type != "string")
                        {
                            output = IndicesAndRegexOperations(element, expr1, "", type, "substring");       //returns directly substring - no evaluation
                            tmp1 = output.Split('|');
                        }
                        // Terms are appended in order, and each non-empty term except the last
                        // gets the separator after it: terms "A" and "B" with ", " turn "x" into
                        // "xA, " and then "xA, B".
                        for (int h = 0; h < tmp1.Length; h++)
                        {
                            string add = tmp1[h];
                            if (add != "" && h != tmp1.Length - 1)
                                add = add + separator;
                            int i = 0;
                            foreach (string y in tmparr)
                            {
                                if (condition == "notnull" && y != "")
                                    result[i] = y + add;
                                if (condition == "null" && y == "")
                                    result[i] = add;
                                if (condition == "anycase")
                                    result[i] = y + add;
                                i++;
                            }
                        }
                        element = "";
                        foreach (var y in result)
                        {
                            element = element + y + "|"; ;
                        }

                        break;
                    case "cleanup":
                        if (ddd)       // remove duplicates
                        {
                            // Duplicate removal takes its match value from the number after the
                            // comma in style, falling back to the channel's TitleMatch. It takes
                            // its span from span=... up to the next space or ')', with "all" as
                            // the default.
                            int match = ChannelToUpdate.ScrubStrings.TitleMatch;
                            if (style.Contains(","))
                                Int32.TryParse(style.Split(',')[1], out match);
                            string span = "all";
                            if (operation[0].Contains("span="))
                                span = operation[0].Split(new string[] { "span=" }, StringSplitOptions.RemoveEmptyEntries)[1].Split(new string[] { " ", ")" }, StringSplitOptions.RemoveEmptyEntries)[0];
                            string[] tmm = null;
                            // As used here, the first entry of the returned array is a comma list
                            // of removed indices and the remaining entries are the kept items,
                            // which are joined into output with '|'. When links were given, the
                            // same indices are passed on for the linked elements.
                            tmm = Utils.RemoveDuplicates(element.Split('|'), style.Split(',')[0], match, true, span);
                            string[] x1 = tmm[0].Split(new string[] { "," }, StringSplitOptions.None);
                            if (debug)
                            {
                                if (tmm[0] != "")
                                    Utils.Log("     Duplicates removed on index " + tmm[0]);
                                else
                                    Utils.Log("     No duplicates found");
                            }
                            for (int j = 1; j < tmm.Length; j++)
                                output = output + tmm[j] + "|";

                            if (linkedelements != null && tmm[0] != "")
                                removeduplicatefromlinks(linkedelements, x1);
                            ddd = false;
                        }
                        else
                        {
                            // Without removeduplicates, the cleanup command runs Cleanup with the
                            // parsed style and tags.
                            output = Cleanup(element, style, tags);
                        }

                        // notnull keeps the old value when the output is empty, null and anycase
                        // take the output even if it is empty, and any other condition leaves
                        // element unchanged.
                        if (condition == "notnull" && output != "")
                            element = output;
                        if (condition == "null" || condition == "anycase")
                            element = output;
                        break;
                    case "calculate":
                        // Calculate receives the element, the first expression, format and type,
                        // and its output follows the same condition rule as cleanup.
                        output = Calculate(element, expr1, format, type, debug, Utils);

                        if (condition == "notnull" && output != "")
                            element = output;
                        if (condition == "null" || condition == "anycase")
                            element = output;
                        break;
                    case "substring":
                        output = IndicesAndRegexOperations(element, expr1, "", type, "substring");
                        if (condition == "notnull" && output != "")
                            element = output;
                        if (condition == "null" || condition == "anycase")
                            element = output;
                        break;
                    case "sort":
                        // Sort and Select receive the items as split from the value before the
                        // edit.
                        element = Sort(tmparr, ChannelToUpdate.ScrubStrings, operation[0]);
                        break;
                    case "select":
                        // select uses only the first term of the first expression.
                        element = Select(tmparr, tmp1[0]);
                        break;
                }
            }

            // Placeholders still in the result are turned back into pipes, quotes, braces,
            // newlines and tabs.
            element = element.Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t");
            if (element.Contains("|"))
            {
                // Empty items are squeezed out and outer pipes are trimmed, which also removes the
                // trailing '|' added by addstart and addend.
                element = element.Replace("||", "|").TrimStart('|').TrimEnd('|');
            }

            // With an explicit separator the item pipes are replaced by it, so "a|b" with ", "
            // gives "a, b".
            if (vbv) element = element.Replace("|", separator);
            if (debug && !Silent)
            {
                Utils.Log("     Element value after operation:");
                Utils.Log(element + "\n");
            }

            return element;
        }
    }
}
