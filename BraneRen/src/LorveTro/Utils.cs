using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using BraneRen;

namespace FENRIREL.Common
{
    /// <summary>
    /// Copies the sequence into a list when enumeration starts, so the source may be changed
    /// while iterating the copy.
    /// </summary>
    public class Isolator : IEnumerable
    {
        private IEnumerable inner;

        public Isolator(IEnumerable enumerable)
        {
            inner = enumerable;
        }

        public IEnumerator GetEnumerator()
        {
            ArrayList al = new ArrayList();
            foreach (object o in inner)
            {
                al.Add(o);
            }
            return al.GetEnumerator();
        }
    }

    public static partial class Utils
    {
        /// <summary>
        /// Classic edit distance: the minimum count of single-character inserts, deletes and
        /// substitutions, e.g. "kitten" to "sitting" is 3. Case-sensitive; uses an (n+1)x(m+1)
        /// table.
        /// </summary>
        private static class LevenshteinDistance
        {
            /// <summary>
            /// Compute the distance between two strings.
            /// </summary>
            public static Int32 Compute(string s, string t)
            {
                Int32 n = s.Length;
                Int32 m = t.Length;
                Int32[,] d = new Int32[n + 1, m + 1];

                // Step 1
                if (n == 0)
                {
                    return m;
                }

                if (m == 0)
                {
                    return n;
                }

                // Step 2
                for (int i = 0; i <= n; d[i, 0] = i++)
                {
                }

                for (int j = 0; j <= m; d[0, j] = j++)
                {
                }

                // Step 3
                for (int i = 1; i <= n; i++)
                {
                    //Step 4
                    for (int j = 1; j <= m; j++)
                    {
                        // Step 5
                        Int32 cost;
                        if (t[j - 1] == s[i - 1]) { cost = 0; } else { cost = 1; }

                        // Step 6
                        d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + cost);
                    }
                }
                // Step 7
                return d[n, m];
            }
        }

        private static bool m_logging;
        public static bool Logging
        {
            get { return m_logging; }
            set { m_logging = value; }
        }

        private static string logfile;
        private static int m_nbrOfUpdates;
        private static TimeSpan m_timeAllUpdates;
        private static TimeSpan m_timePerUpdate;

        private static DateTime Ticks;

        // Parsing and number culture of the stamps and numbers handled here; ConvertToDouble sets
        // its decimal separator, so it is a private writable copy.
        private static CultureInfo CultureInside = CultureInfo.CreateSpecificCulture("en-GB");

        /// <summary>
        /// Expects an XMLTV stamp whose last five characters are a sign and hhmm offset, e.g.
        /// "20080303211400 +0100"; strings shorter than 14 characters throw in Substring. Seconds
        /// are dropped, so 21:14:59 becomes 21:14. Called with the stamp alone it reads the time as
        /// written, without offset correction.
        /// </summary>
        public static DateTime ConvertToTime(string strXmltvTime, bool NoOffset = true, TimeZones.Zone localzone = null)
        // function converts a string into the corresponding datetime object
        // it takes into ccount any time offset
        {
            // the last 5 positions contain the time offset
            String offs = strXmltvTime.Substring(strXmltvTime.Length - 5, 5);
            //  offs (-)02:00 ==> (-) 02:00 from greenwich = winter time
            //   offs (+)02:00 ==> (+) 02:00 from greenwich = summer time

            // position 12-13 contains the second information, but seconds should not be used for guides
            strXmltvTime = strXmltvTime.Substring(0, 12);
            strXmltvTime = strXmltvTime.Insert(10, ":");
            strXmltvTime = strXmltvTime.Insert(8, "T");
            strXmltvTime = strXmltvTime.Insert(6, "-");
            strXmltvTime = strXmltvTime.Insert(4, "-");
            // "20080303211400 +0100" ==> "2008-03-03T21:14",  now convertible to iso time.
            TimeSpan offset;
            DateTime dt;
            dt = DateTime.Parse(strXmltvTime, CultureInside);
            dt = DateTime.SpecifyKind(dt, DateTimeKind.Local);
            if (!NoOffset)
            {
                string offsDir = offs.Substring(0, 1); // offset direction
                offs = offs.Insert(5, ":00");
                offs = offs.Insert(3, ":");
                offs = offs.Substring(1, 8);
                TimeSpan offsetchannel = TimeSpan.Parse(offs);

                // localzone is dereferenced only when NoOffset is false; callers passing null must
                // set NoOffset, as Log does.
                TimeSpan localoffset = localzone.GetOffset(dt);

                // A "+0100" channel offset seen from a local offset of +02:00 gives 02:00 - 01:00
                // = +1 hour added to the guide time.
                offset = localoffset - offsetchannel;
                // For a negative channel offset the parsed span is still positive, so "-0500"
                // under local +01:00 gives 01:00 + 05:00 = +6 hours.
                if (offsDir == "-")
                {
                    //we need to substract that time offset from our (local) notion of time
                    //i.e. we are synchronised about UTC but not about the local time
                    offset = localoffset + offsetchannel;
                }
            }
            else
            { offset = TimeSpan.FromHours(0); }
            // Re-parses the stamp so the result is Unspecified kind again; the Local kind set
            // earlier only served the localzone.GetOffset lookup.
            dt = DateTime.Parse(strXmltvTime, CultureInside);
            return dt + offset;
        }

        /// <summary>
        /// Tries each space-separated token in turn until one parses, either as a number or as HH:mm.
        /// For example, "18:30" gives 18.5. If no token parses, the result is 0.
        /// </summary>
        public static double ConvertToDouble(string element)
        {
            double result = 0;

            string[] SplittedEntries = element.Trim().Split(' ');
            bool isexact = false;
            bool isexactt = false;
            bool iscorrect = false;
            double resin;
            DateTime hmRes = DateTime.Now;
            int sE = 0;
            do
            {
                // Quotes are removed and a comma is taken as the decimal mark, so "1,5" and "1.5" both
                // give 1.5.
                string numberstring = SplittedEntries[sE].Replace("\"", "").Replace(",", ".");
                // This changes the shared CultureInside for every later caller as well.
                CultureInside.NumberFormat.NumberDecimalSeparator = ".";
                isexactt = double.TryParse(numberstring, System.Globalization.NumberStyles.Number, CultureInside, out resin);
                if (isexactt)
                {
                    result = resin;
                }
                else
                {
                    isexact = DateTime.TryParseExact(numberstring, "HH:mm", CultureInside, System.Globalization.DateTimeStyles.None, out hmRes);
                    if (isexact)
                    {
                        string[] hourminute = hmRes.ToString("HH:mm", CultureInside).Split(':');
                        double min = double.Parse(hourminute[1]) / 60;
                        result = double.Parse(hourminute[0]) + min;
                    }
                }
                iscorrect = (isexactt) || isexact;
                sE++;
            } while (!iscorrect && sE < SplittedEntries.Length);

            return result;
        }

        /// <summary>
        /// Turns an id into an XML name: characters not allowed in an NCName become '_', and a
        /// leading digit gets a '_' prefix.
        /// </summary>
        public static string XmlName(string xmltv_id)
        {
            char[] channel = xmltv_id.ToCharArray();
            string tmp = "";

            int i = 0;
            foreach (char ch in channel)
            {
                if (!XmlConvert.IsNCNameChar(ch)) { channel[i] = '_'; }
                if (i == 0)
                {
                    if (Char.IsNumber(ch)) { tmp = "_"; }
                }
                tmp += channel[i];
                i++;
            }
            return tmp;
        }

        /// <summary>
        /// Drops every space-separated word containing a bracket or parsing as a number, e.g. "John
        /// Smith (1970)" becomes "John Smith".
        /// </summary>
        public static string RemoveNoNameComponents(string credit)
        {
            string result = credit;
            double d;
            string[] xs = result.Split(new[] { ' ', '\u00A0' });
            foreach (string x in xs)
            {
                if (x.Contains("(") | x.Contains(")") |
                    x.Contains("[") | x.Contains("]") |
                    x.Contains("{") | x.Contains("}") |
                    double.TryParse(x, out d))
                {
                    // Replace removes every occurrence of the word inside the whole string, not
                    // just the word itself.
                    result = result.Replace(x, "");
                }
            }
            return result.Trim();
        }

        /// <summary>
        /// indices name the '|'-separated items to drop; "a|b|c" with {1} gives "a|c".
        /// </summary>
        public static string RemoveElements(string multielement, int[] indices, bool debug)
        {
            if (debug)
            {
                Logging = true;
                Log("       element before the operation:");
                Log(multielement);
            }
            if (multielement != "")
            {
                string[] multi = multielement.Split(new char[] { '|' });
                multielement = "";
                for (int istor = 0; istor < multi.Length; istor++)
                {
                    bool storemulti = false;
                    foreach (int index in indices)
                    {
                        if (index == istor)
                        {
                            storemulti = true;
                        }
                    }
                    if (!storemulti)
                    {
                        multielement += multi[istor] + "|";
                    }
                }
                return multielement.Length > 0 ? multielement.Substring(0, multielement.Length - 1) : multielement; // remove tailing '|' character
            }
            else
            {
                return multielement;
            }
        }

        /// <summary>
        /// Literal '*' and '?' in both strings are swapped for marker sequences so they match only
        /// each other; text inside [ ] in the pattern keeps its wildcard meaning. Matching ignores
        /// case; mode "contains" wraps the pattern in '*'. The modes "full exact" and "contains
        /// exact" match the same way but case-sensitive.
        /// </summary>
        public static bool Match(string str, string wildcard, string mode)
        {
            string[] optional = wildcard.Split(new[] { '[', ']' });
            wildcard = "";
            // Split on '[' and ']' puts bracketed parts at odd indices, so only the even,
            // unbracketed parts are escaped.
            for (int i = 0; i < optional.Length; i += 2)
            {
                optional[i] = optional[i].Replace("*", "#|#|#").Replace("?", "|#|#|");
            }
            foreach (string s in optional)
            {
                wildcard += s;
            }
            str = str.Replace("*", "#|#|#").Replace("?", "|#|#|");

            if (mode.StartsWith("contains"))
            {
                wildcard = "*" + wildcard + "*";
            }
            RegexOptions options = RegexOptions.Singleline;
            if (!mode.EndsWith("exact"))
            {
                options = options | RegexOptions.IgnoreCase;
            }

            // Collapses runs of '*' so the regex does not get repeated ".*" groups.
            do
            {
                wildcard = wildcard.Replace("**", "*");
            } while (wildcard.Contains("**"));

            Regex regex = new Regex("^" + Regex.Escape(wildcard).Replace(@"\*", ".*").Replace(@"\?", ".") + '$',
                options);
            return regex.IsMatch(str);
        }

        public static float NameMatchLev(string X_Name, string I_Name) // a match in percentages string distance units
        {
            // Empty input scores 0 before the equality test, so two empty names also score 0.
            if ((X_Name == "") || (I_Name == "")) { return 0; }
            if (X_Name != I_Name) // not a trivial equal match
            {
                X_Name = RemoveDiacritics(X_Name).Replace("\"", "").ToLower();
                I_Name = RemoveDiacritics(I_Name).Replace("\"", "").ToLower();
                float distance = LevenshteinDistance.Compute(X_Name, I_Name);
                int l = X_Name.Length; if (I_Name.Length > l) { l = I_Name.Length; }
                // Whole-name score: distance 3 over a longest length of 12 gives (1 - 3/12) * 100
                // = 75.
                float wmatch = (1 - ((float)distance / (float)l)) * 100;


                // The last space-separated word is taken as the family name; a single-word name
                // uses the whole string.
                string X_Name_F = X_Name.Substring(X_Name.LastIndexOf(" ") + 1); // get family name part of name;
                string I_Name_F = I_Name.Substring(I_Name.LastIndexOf(" ") + 1); // get family name part of name;
                distance = LevenshteinDistance.Compute(X_Name_F, I_Name_F);
                l = X_Name_F.Length; if (I_Name_F.Length > l) { l = I_Name_F.Length; }
                float famatch = (1 - ((float)distance / (float)l)) * 100;



                // Final score averages the whole-name and family-name scores equally.
                return (wmatch + famatch) / 2;
            }
            else { return 100; }
        }

        /// <summary>
        /// Compares family names position by position from the first character, so an inserted
        /// letter shifts every later character; the score is truncated integer percent of the
        /// longer name.
        /// </summary>
        public static float NameMatch(string X_Name, string I_Name) // in percentages
        {
            float wordmatch = 0;

            if (X_Name != I_Name) // not a trivial equal match
            {
                X_Name = RemoveDiacritics(X_Name.Substring(X_Name.LastIndexOf(" ") + 1).Replace("\"", "")); // get familyname
                I_Name = RemoveDiacritics(I_Name.Substring(I_Name.LastIndexOf(" ") + 1).Replace("\"", "")); // get familyname
                char[] X_NameC = X_Name.ToCharArray();
                char[] I_NameC = I_Name.ToCharArray();
                int match = 0;
                if (X_NameC.Length >= I_NameC.Length)
                {
                    // Loops only over the shorter name, so indexing the longer one never overruns.
                    for (int i = 0; i < I_NameC.Length; i++) { if (X_NameC[i] == I_NameC[i]) { match++; } }
                    wordmatch = (int)(100 * match / X_NameC.Length);
                }
                else
                {
                    for (int i = 0; i < X_NameC.Length; i++) { if (X_NameC[i] == I_NameC[i]) { match++; } }
                    wordmatch = (int)(100 * match / I_NameC.Length);
                }
            }
            else { wordmatch = 100; }
            return wordmatch;
        }

        public static float TitleMatch(string X_Title, string I_Title) // a match in percentages
        {
            float titlematch = 0;
            I_Title = I_Title.Replace("'", "").Replace(",", "").Replace(";", "").Replace(":", "").Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Replace("{", "").Replace("}", "");
            X_Title = X_Title.Replace("'", "").Replace(",", "").Replace(";", "").Replace(":", "").Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Replace("{", "").Replace("}", "");
            string[] Xs = SplitTitles(X_Title);
            string[] Is = SplitTitles(I_Title);
            bool numerical = false;
            for (int i = 0; i < Xs.Length; i++)
            {
                numerical = false;
                for (int k = 0; k < Is.Length; k++)
                {
                    numerical = false;
                    X_Title = Xs[i];
                    I_Title = Is[k].Trim(); // case sensitivity removed !  // quotes and replace ' by space etc. before
                    I_Title = RemoveDiacritics(I_Title).ToLower();
                    X_Title = RemoveDiacritics(X_Title).ToLower();

                    // remove the dots of abbreviations in order to match
                    char[] Y_Title = X_Title.ToLower().ToCharArray();
                    X_Title = "";
                    for (int g = 0; g < Y_Title.Length; g++)
                    {
                        char po = ' ';
                        char ch = Y_Title[g];
                        if (g != 0) { po = Y_Title[g - 1]; }
                        if (!(Char.IsLetter(po) && ch == '.'))
                        { X_Title += ch; }
                    }
                    char[] P_Title = I_Title.ToLower().ToCharArray();
                    I_Title = "";
                    for (int g = 0; g < P_Title.Length; g++)
                    {
                        char po = ' ';
                        char ch = P_Title[g];
                        if (g != 0) { po = P_Title[g - 1]; }
                        if (!(Char.IsLetter(po) && ch == '.'))
                        { I_Title += ch; }
                    }
                    X_Title = X_Title.Replace("  ", " ").Trim(); // trim whitespace
                    I_Title = I_Title.Replace("  ", " ").Trim(); // trim whitespace

                    //  get the number for a EPISODE counter, to exclude only those
                    //  matches where a number exists and is different !!!
                    // test if the last word is a number ! 
                    string[] i_word = I_Title.Split(' ');
                    string[] x_word = X_Title.Split(' ');
                    Int16 iepi = -1;
                    Int16 xepi = -1;
                    // Non-short-circuit '&' so both TryParse calls run and both iepi and xepi are
                    // set; a failed TryParse leaves 0, which the branches below read as "not a
                    // number".
                    if (Int16.TryParse(i_word[i_word.Length - 1], out iepi) & Int16.TryParse(x_word[x_word.Length - 1], out xepi))
                    {
                        // both are numbers

                        if (xepi < 13 & iepi < 13) // one of the two epesodes probably is a season
                        {
                            if (xepi != iepi)
                            {
                                numerical = true;
                            }
                        }
                    }
                    else // only one of either I_Title or X_Title is a number or none is numerical
                    {
                        // Only I_Title ends in a number 1..12 while X_Title ends in a word; if
                        // that word spells the same number, I_Title's last word is swapped for it
                        // so the titles can compare equal, otherwise the pair is skipped as a
                        // different episode.
                        if (iepi != 0 && iepi < 13 && xepi == 0)
                        {
                            // compare to text-number sequences, e.g. first period, period two, etc.
                            // zero means the last word is not a number
                            // but 12 and lower are probably episodenumbers
                            if (WordIsNumber(x_word[x_word.Length - 1], iepi)) // repair the I-Title
                            {
                                I_Title = "";
                                for (int ij = 0; ij < i_word.Length - 1; ij++)
                                { I_Title += i_word[ij] + " "; }
                                I_Title += x_word[x_word.Length - 1];
                            }
                            else
                            {
                                numerical = true;
                            }
                        }
                        else
                        {
                            if (xepi != 0 && xepi < 13 && iepi == 0)
                            {
                                if (WordIsNumber(i_word[i_word.Length - 1], xepi))
                                {
                                    X_Title = "";
                                    for (int ij = 0; ij < x_word.Length - 1; ij++)
                                    { X_Title += x_word[ij] + " "; }
                                    X_Title += i_word[i_word.Length - 1];
                                }
                                else
                                {
                                    {
                                        numerical = true;
                                    }
                                }
                            }
                        }
                    }



                    if (!numerical)
                    {
                        // An I_Title cut off with "..." or a shorter title sharing the first word
                        // is treated as a prefix: X_Title is clipped to I_Title's length before
                        // comparing.
                        if ((I_Title.EndsWith("...")) || ((i_word.Length < x_word.Length) && (i_word[0].ToLower() == x_word[0].ToLower()))) // match incomplete title
                        { //compensate the lengths, because there is reason to adopt (clip) X_Title to length of I_Title
                            int i_clip = I_Title.Length;
                            if (I_Title.EndsWith("...")) { i_clip = I_Title.Length - 3; I_Title = I_Title.Substring(0, i_clip); } // remove "..."
                            if (X_Title.Length > i_clip) { X_Title = X_Title.Substring(0, i_clip); } // clip !!
                        }
                        if (I_Title == X_Title) { titlematch = 100; }
                        else
                        {
                            float wordmatch = 0;

                            if (i_word.Length >= x_word.Length)
                            {
                                foreach (string i_item in i_word)
                                {
                                    if (i_item.Length > 1) // exclude most of the 1 sign words (is, a,  etc.)
                                    {
                                        foreach (string x_item in x_word)
                                        {
                                            if (x_item == i_item)
                                            {
                                                wordmatch++;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else // x_title has more items
                            {
                                foreach (string x_item in x_word)
                                {
                                    if (x_item.Length > 1) // exclude most of the 1 sign words (is, a,  etc.)
                                    {
                                        foreach (string i_item in i_word) // can result in very high sim values
                                        {
                                            if (i_item == x_item)
                                            {
                                                wordmatch++;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            // Score is twice the shared words over the total word count, e.g. 2
                            // shared of 3 + 3 words gives 200 * 2/6 = 66.7; words of one character
                            // never count.
                            if (200 * (wordmatch / (i_word.Length + x_word.Length)) > titlematch)
                            {
                                titlematch = 200 * (wordmatch / (i_word.Length + x_word.Length));
                            }
                        }
                    }
                }
            }
            return titlematch; // returns the best match of all pairs
        }

        public static float TitleMatchLev(string X_Title, string I_Title) // a match in percentages
        {
            float titlematch = 0;
            float levmatch = 0;
            I_Title = I_Title.Replace("'", "").Replace(",", "").Replace(";", "").Replace(":", "").Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Replace("{", "").Replace("}", "");
            X_Title = X_Title.Replace("'", "").Replace(",", "").Replace(";", "").Replace(":", "").Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Replace("{", "").Replace("}", "");
            string[] Xs = SplitTitles(X_Title);
            string[] Is = SplitTitles(I_Title);
            bool numerical = false;
            for (int i = 0; i < Xs.Length; i++)
            {
                numerical = false;
                for (int k = 0; k < Is.Length; k++)
                {
                    numerical = false;
                    X_Title = Xs[i];
                    I_Title = Is[k].Trim(); // case sensitivity removed !  // quotes and replace ' by space etc. before
                    I_Title = RemoveDiacritics(I_Title).ToLower();
                    X_Title = RemoveDiacritics(X_Title).ToLower();

                    // remove the dots of abbreviations in order to match
                    char[] Y_Title = X_Title.ToLower().ToCharArray();
                    X_Title = "";
                    for (int g = 0; g < Y_Title.Length; g++)
                    {
                        char po = ' ';
                        char ch = Y_Title[g];
                        if (g != 0) { po = Y_Title[g - 1]; }
                        if (!(Char.IsLetter(po) && ch == '.'))
                        { X_Title += ch; }
                    }
                    char[] P_Title = I_Title.ToLower().ToCharArray();
                    I_Title = "";
                    for (int g = 0; g < P_Title.Length; g++)
                    {
                        char po = ' ';
                        char ch = P_Title[g];
                        if (g != 0) { po = P_Title[g - 1]; }
                        if (!(Char.IsLetter(po) && ch == '.'))
                        { I_Title += ch; }
                    }
                    X_Title = X_Title.Replace("  ", " ").Trim(); // trim whitespace
                    I_Title = I_Title.Replace("  ", " ").Trim(); // trim whitespace

                    //  get the number for a EPISODE counter, to exclude only those
                    //  matches where a number exists and is different !!!
                    // test if the last word is a number ! 
                    string[] i_word = I_Title.Split(' ');
                    string[] x_word = X_Title.Split(' ');
                    Int16 iepi = -1;
                    Int16 xepi = -1;
                    // Non-short-circuit '&' so both TryParse calls run and both iepi and xepi are
                    // set; a failed TryParse leaves 0, which the branches below read as "not a
                    // number".
                    if (Int16.TryParse(i_word[i_word.Length - 1], out iepi) & Int16.TryParse(x_word[x_word.Length - 1], out xepi))
                    {
                        // both are numbers

                        if (xepi < 13 & iepi < 13) // one of the two epesodes probably is a season
                        {
                            if (xepi != iepi)
                            {
                                numerical = true;
                            }
                        }
                    }
                    else // only one of either I_Title or X_Title is a number or none is numerical
                    {
                        // Only I_Title ends in a number 1..12 while X_Title ends in a word; if
                        // that word spells the same number, I_Title's last word is swapped for it
                        // so the titles can compare equal, otherwise the pair is skipped as a
                        // different episode.
                        if (iepi != 0 && iepi < 13 && xepi == 0)
                        {
                            // compare to text-number sequences, e.g. first period, period two, etc.
                            // zero means the last word is not a number
                            // but 12 and lower are probably episodenumbers
                            if (WordIsNumber(x_word[x_word.Length - 1], iepi)) // repair the I-Title
                            {
                                I_Title = "";
                                for (int ij = 0; ij < i_word.Length - 1; ij++)
                                { I_Title += i_word[ij] + " "; }
                                I_Title += x_word[x_word.Length - 1];
                            }
                            else
                            {
                                numerical = true;
                            }
                        }
                        else
                        {
                            if (xepi != 0 && xepi < 13 && iepi == 0)
                            {
                                if (WordIsNumber(i_word[i_word.Length - 1], xepi))
                                {
                                    X_Title = "";
                                    for (int ij = 0; ij < x_word.Length - 1; ij++)
                                    { X_Title += x_word[ij] + " "; }
                                    X_Title += i_word[i_word.Length - 1];
                                }
                                else
                                {
                                    {
                                        numerical = true;
                                    }
                                }
                            }
                        }
                    }

                    if (!numerical)
                    {
                        if (I_Title == X_Title) { titlematch = 100; }
                        else
                        {
                            int distance = LevenshteinDistance.Compute(I_Title, X_Title);
                            int l = I_Title.Length;
                            if (X_Title.Length > l) { l = X_Title.Length; }
                            // Score is 100 minus the edit distance as a share of the longer title,
                            // e.g. distance 2 over length 10 gives 80.
                            levmatch = (1 - ((float)distance / (float)l)) * 100;
                        }
                    }
                    // titlematch keeps the best score over all split-title pairs; a pair skipped
                    // as "numerical" still re-applies levmatch from an earlier pair.
                    if (titlematch < levmatch) { titlematch = levmatch; }
                }
            }
            return titlematch; // returns the best match of all pairs
        }

        /// <summary>
        /// A title string may hold several titles separated by '|', as the multi-value elements
        /// do; TitleMatch and TitleMatchLev compare every title of one with every title of the
        /// other. Leading and trailing bars give no empty first or last title.
        /// </summary>
        public static string[] SplitTitles(string titles)
        {
            return titles.Trim(new char[] { '|' }).Split(new char[] { '|' });
        }

        /// <summary>
        /// True when the (lower case) word spells number 1..12 as an English cardinal ("two"), an
        /// ordinal ("second", "2nd") or a Roman numeral ("ii"), so "rocky ii" and "rocky 2" are
        /// taken for the same episode. Any other number gives false.
        /// </summary>
        public static bool WordIsNumber(string word, int number)
        {
            if ((number < 1) || (number > 12)) { return false; }
            string[] cardinals = { "", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve" };
            string[] ordinals = { "", "first", "second", "third", "fourth", "fifth", "sixth", "seventh", "eighth", "ninth", "tenth", "eleventh", "twelfth" };
            string[] romans = { "", "i", "ii", "iii", "iv", "v", "vi", "vii", "viii", "ix", "x", "xi", "xii" };
            string suffix = "th"; // 1st 2nd 3rd, then 4th .. 12th
            if (number == 1) { suffix = "st"; }
            if (number == 2) { suffix = "nd"; }
            if (number == 3) { suffix = "rd"; }
            word = word.ToLower();
            return (word == cardinals[number]) || (word == ordinals[number]) || (word == romans[number]) || (word == number + suffix);
        }

        public static byte[] Decompress(byte[] gzip)
        {
            // Create a GZIP stream with decompression mode.
            // ... Then create a buffer and write into while reading from the GZIP stream.
            using (GZipStream stream = new GZipStream(new MemoryStream(gzip),
                CompressionMode.Decompress))
            {
                const int size = 4096;
                byte[] buffer = new byte[size];
                using (MemoryStream memory = new MemoryStream())
                {
                    int count = 0;
                    do
                    {
                        count = stream.Read(buffer, 0, size);
                        if (count > 0)
                        {
                            memory.Write(buffer, 0, count);
                        }
                    }
                    while (count > 0);
                    return memory.ToArray();
                }
            }
        }

        public static string HTMLEncodeSpecialChars(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c > 127) // special char
                    sb.Append(String.Format("&#{0};", (int)c));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public static string Unidecode(string s, CultureInfo culture)
        {
            if (s.Contains(@"\u"))
            {
                string retStr = "";
                char[] arrChar = s.ToCharArray();
                for (int i = 0; i < s.Length; i++)
                {
                    char c = arrChar[i];
                    if ((c == '\\') && (i < s.Length - 5))
                    {
                        int key = 0;
                        string tmp = s.Substring(i, 6);
                        if (tmp.Substring(1, 1).ToLower(culture) == "u")
                        {
                            if (int.TryParse(tmp.Substring(2), NumberStyles.HexNumber, culture, out key))
                            {
                                char ch = (char)key;
                                retStr += ch;
                                // Together with the loop increment this skips all six characters
                                // of the escape.
                                i += 5; // skip four unicode character points
                            }
                            else { retStr += c; }
                        }
                        else { retStr += c; }
                    }
                    else { retStr += c; }
                }
                s = retStr;
            }
            return s;
        }

        /// <summary>
        /// Blanks later entries that match an earlier one, so the earliest occurrence is kept; span
        /// limits how many following entries each one is compared against, and "all" or an
        /// unparsable span compares against all of them. With keep "keeplast" the earlier entry is
        /// blanked instead, so the last occurrence is kept; any other keep keeps the first.
        /// </summary>
        public static string[] RemoveDuplicates(string[] candidates, string mode, int matchminimum, bool saveindices, string span, string keep)
        {
            // scan the candidate lists for doubles, lower part of the list dominates.
            // equal_mode = "equal" ; equal default
            //            = "name" 
            //            = "title"
            int is2 = candidates.Length - 1; // default full range
            if (span != "all")
                if (!int.TryParse(span, out is2)) { is2 = candidates.Length - 1; }

            // The candidates array is modified in place; callers see blanked entries in their own
            // array.
            string[] newcandlist = candidates;
            string removeindices = "";
            if (candidates.Length > 0)
            {
                string newcand = "";

                int i1 = 0;
                int i2 = 0;
                do
                {
                    string s1 = candidates[i1];
                    // Once i2 has reached the end it stays pinned there for all later candidates.
                    if (i2 < candidates.Length) // then get everything
                    {
                        i2 = i1 + is2 + 1;
                    }
                    else
                    {
                        i2 = candidates.Length;
                    }
                    if (i2 > candidates.Length) { i2 = candidates.Length; }
                    for (int l2 = i1 + 1; l2 < i2; l2++)
                    {
                        // the entry that is blanked when the pair matches
                        int rem = l2;
                        if (keep == "keeplast") { rem = i1; }
                        switch (mode)
                        {
                            case "equal":
                                {
                                    if ((s1 != "") && (candidates[l2] == s1)) // the original is kept
                                    {
                                        // Blanking the entry also stops it from acting as s1
                                        // later, since blank s1 values are skipped.
                                        candidates[rem] = "";
                                        removeindices = removeindices + rem + ",";
                                    }
                                    break;
                                }
                            case "name":
                                {
                                    if ((s1 != "") && (NameMatchLev(candidates[l2], s1) > matchminimum)) // the original is kept
                                    {
                                        candidates[rem] = "";

                                        removeindices = removeindices + rem + ",";
                                    }
                                    break;
                                }
                            case "title":
                                {
                                    if ((s1 != "") && (TitleMatchLev(candidates[l2], s1) > matchminimum)) // the original is kept
                                    {
                                        candidates[rem] = "";

                                        removeindices = removeindices + rem + ",";
                                    }
                                    break;
                                }
                            default:
                                {
                                    if ((s1 != "") && (candidates[l2] == s1)) // the original is kept
                                    {
                                        candidates[rem] = "";

                                        removeindices = removeindices + rem + ",";
                                    }
                                    break;
                                }
                        }
                        // with "keeplast" a blanked original stops comparing with its mates
                        s1 = candidates[i1];
                    } // one candidate has been checked with all its mates
                    i1++;
                }
                while (i1 < candidates.Length); // until all candidates done
                if (removeindices.EndsWith(",")) { removeindices = removeindices.Substring(0, removeindices.Length - 1); }
                //removeindices :  "3,6,7"
                if (saveindices) { newcand = newcand + removeindices + "|"; }
                foreach (string s in candidates)
                {
                    if (s != "") { newcand = newcand + s + "|"; }
                }
                if (newcand != "") { newcand = newcand.Substring(0, newcand.Length - 1); } //remove tailing "|"
                // With no survivors and no saved indices this yields a one-element array holding
                // an empty string.
                newcandlist = newcand.Split('|');
            }
            return newcandlist;
        }

//%F6 ==> ö
//%C3%BB ==> û

public static string UnescapeString (string stIn){
    string stOut = "";
    int iPos = 0;
    int iEnd = 0;
    while (iPos != -1){
        // search for %
            iPos = stIn.IndexOf('%',iEnd);
        if (iPos != -1){ // found
            // copy everything before
            stOut += stIn.Substring(iEnd,iPos-iEnd);
            if (iPos<(stIn.Length-2)){
                // convert %xx to char
                int skey = 0;
                string skeyStr = stIn.Substring(iPos+1,2) ;
                bool convert = true;
                // A space in the two characters would otherwise be accepted by the hex parse.
                if (skeyStr.Contains(" ")) // assure that no spaces have sneaked in
                { convert = false; } 
                    if (convert && int.TryParse(skeyStr, System.Globalization.NumberStyles.HexNumber
                        , CultureInside, out skey))
                {
                    char c = (char)skey;
                    if ((skey>127)&&(skey<256))
                    {
                        // a UTF-8 lead byte takes its continuation escapes along (%C3%BB), any
                        // other byte is a Latin-1 letter (%F6)
                        int bytes = (skey >= 0xF0) ? 4 : (skey >= 0xE0) ? 3 : (skey >= 0xC0) ? 2 : 1;
                        string utf8 = (bytes > 1 && iPos + 3 * bytes <= stIn.Length) ? Uri.UnescapeDataString(stIn.Substring(iPos, 3 * bytes)) : "%";
                        if (utf8.Contains("%")) { utf8 = c.ToString(); bytes = 1; }
                        stOut += utf8;
                        iEnd = iPos + 3 * bytes;
                    }
                    else
                    {
                        stOut += Uri.UnescapeDataString(stIn.Substring(iPos,3));
                        iEnd = iPos + 3;
                    }
                }
                else
                {
                    // An unparsable escape copies only the '%' and resumes after it, so the next
                    // two characters are still scanned.
                    iEnd = iPos+1;
                    stOut += stIn.Substring(iPos,1);
                }
            }
            else
            {
                iEnd = stIn.Length;
                stOut += stIn.Substring(iPos,stIn.Length-iPos);
            }
        }
        else
        {
            // copy everything after the last escape
            stOut += stIn.Substring(iEnd);
        }
    }
    return stOut;
}

/// <summary>
        /// normalize all characters, remove diacritics
        /// </summary>
        /// <param name="stIn"></param>
        /// <returns></returns>
        public static string RemoveDiacritics(string stIn)
        {
            // Decomposing to FormD splits accented letters into base letter plus combining marks,
            // which are then dropped; FormC recomposes what remains.
            string stFormD = stIn.Normalize(NormalizationForm.FormD);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int ich = 0; ich < stFormD.Length; ich++)
            {
                System.Globalization.UnicodeCategory uc = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(stFormD[ich]);
                if (uc != System.Globalization.UnicodeCategory.NonSpacingMark) 
                {
                    sb.Append(stFormD[ich]);
                }
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);



        }

        public static string stripNonValidXMLCharacters(string textIn)
        // removes characters that are illegal in XML
        {
            if (textIn != null)
            {
                StringBuilder textOut = new StringBuilder(); // Used to hold the output.
                if (textIn == null || textIn == string.Empty) return string.Empty; // vacancy test.
                char ch;
                {
                    for (int i = 0; i < textIn.Length; i++)
                    {
                        ch = textIn[i];
                        // Conversion HTMLCharacters to normal
                        if (ch == 0x85) ch = ' ';
                        // Handling the XMLCharacters
                        if (ch == 0x9 /* == '\t' == 9*/          ||
                            ch == 0xA /* == '\n' == 10*/         ||
                            ch == 0xD /* == '\r' == 13*/         ||
                           (ch >= 0x20 && ch <= 0xD7FF )           ||
                           (ch >= 0xE000 && ch <= 0xFFFD ))
                        {
                            textOut.Append(ch);
                        }
                    }
                }
                return textOut.ToString();
            }
            return textIn;
        }




        /// <summary>
        /// list all files that meet a search pattern in a given directory and subdirectories,
        /// using a maximum depth for the latter.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="path"></param>
        /// <param name="searchPattern"></param>
        /// <param name="nMaxDepth"></param>
        public static void GetAllFiles(List<string> list, string path, string searchPattern, int nMaxDepth)
        {
            GetAllFiles(list, path, searchPattern, nMaxDepth, 0); // start recursion
        }

        /// <summary>
        /// Depth 0 lists only path itself; nMaxDepth 1 adds its direct subfolders. Directory errors
        /// are not caught and end the whole search.
        /// </summary>
        public static void GetAllFiles(List<string> list, string path, string searchPattern, int nMaxDepth, int currentDepth)
        {
            //get all the files in this folder
            list.AddRange(Directory.GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly));

            //get all the directories in this folder
            string[] subfolders = Directory.GetDirectories(path);
            if (currentDepth < nMaxDepth)
            {
                foreach (string folder in subfolders)
                {
                    GetAllFiles(list, folder, searchPattern, nMaxDepth, currentDepth + 1);
                }
            }
        }

        /// <summary>
        /// Finds the ini of a site: "site.ini" directly in folder wins. Otherwise the copy with the
        /// highest "* @Revision" in its header, found up to 3 folder levels below folder's
        /// siteini.user folder or, when none is there, below its siteini.pack folder. Files
        /// without a revision line in their header are not taken. Without a hit the result is
        /// folder's "empty.ini", a path that does not end in "site.ini".
        /// </summary>
        public static string LocateIni(string folder, string site)
        {
            string sPath = Path.Combine(folder, "empty.ini");
            if (File.Exists(Path.Combine(folder, site + ".ini")))
            {
                return Path.Combine(folder, site + ".ini");
            }
            foreach (string subfolder in new string[] { Program.SiteIniUserFolderName, Program.SiteIniPackFolderName })
            {
                string inifolder = Path.Combine(folder, subfolder);
                if (!Directory.Exists(inifolder)) { continue; }
                List<string> inis = new List<string>(); // collect all site.ini filenames below inifolder
                try { GetAllFiles(inis, inifolder, site + ".ini", 3); }
                catch (Exception ex)
                {
                    FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Error, ex.Message, true, FENRIREL.Common.Log.OutputType.All);
                    continue;
                }
                // all available site.ini files in all sub-directories - get the file with the highest revision
                Dictionary<int, string> iniR = new Dictionary<int, string>();
                foreach (string iniFile in inis)
                {
                    // retrieve revision number
                    // match only in the header lines of the ini file, up to the first empty line
                    StringReader iniReader = new StringReader(File.ReadAllText(iniFile));
                    string aLine = "";
                    while ((aLine = iniReader.ReadLine()) != "")
                    {
                        if (aLine == null)
                        {
                            break;
                        }
                        if (aLine.StartsWith("* @Revision") || aLine.StartsWith("*@Revision"))
                        {
                            // Example: "* @Revision 7 - something" gives 7. If two files have the
                            // same revision, the first file found is kept.
                            int rev = Int32.Parse(aLine.Split(new char[] { '-' })[0].Replace("* @Revision", "").Replace("*@Revision", "").Trim());
                            if (!iniR.ContainsKey(rev)) { iniR.Add(rev, iniFile); }
                            break;
                        }
                    }
                }
                // get the file with the highest revision number
                if (iniR.Count > 0)
                {
                    int hR = -1;
                    foreach (KeyValuePair<int, string> revF in iniR)
                    {
                        if (revF.Key > hR) { sPath = revF.Value; hR = revF.Key; }
                    }
                    return sPath;
                }
            }
            return sPath;
        }

        /// <summary>
        /// Returns a random string for the user agent. The length is in the range from minlength up
        /// to, but not including, maxlength.
        /// </summary>
        public static string RandomWord(int minlength, int maxlength)
        {
            string strReturnWord = String.Empty;
            Random random = new Random();
            int iWordLength = random.Next(minlength, maxlength);

            // Set your valid Char values in here
            string strValidChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_               ";

            // after space only Uppercase, before space anything is allowed - no consecutive space allowed
            int charsAllowed = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Length;

            for (int i = 0; i < iWordLength; i++)
            {
                // The first pick, and any pick after a space, is limited to the first 26
                // characters, so it is always an uppercase letter. This keeps spaces from
                // following each other or starting the string. The trailing spaces in the valid
                // set raise the chance of a space.
                int iPosition = random.Next(charsAllowed);
                char nextChar = strValidChars.ToCharArray()[iPosition];
                if (nextChar == ' ')
                {
                    charsAllowed = 26;
                }
                else
                {
                    charsAllowed = strValidChars.Length;
                }
                strReturnWord += nextChar.ToString();
            }
            return strReturnWord;
        }

        /// <summary>
        /// Makes an XPath string literal of value: abc gives "abc", and a value holding double
        /// quotes becomes a concat() of double-quoted parts and '"', so a"b gives
        /// concat("a",'"',"b").
        /// </summary>
        public static string XPathEscapeDoubleQuotes(string value)
        {
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            return "concat(\"" + value.Replace("\"", "\",'\"',\"") + "\")";
        }

        internal static void Log(UpdatedChannel chan, Show show, string text)
        {
            if (m_logging)
            {
                bool locked = true;
                Stopwatch stpw = new Stopwatch();
                stpw.Start();
                do
                {
                    try
                    {
                        using (StreamWriter logfilewriter = new StreamWriter(logfile, true, Encoding.GetEncoding("UTF-8", new EncoderReplacementFallback("(?)"), new DecoderReplacementFallback("(error)"))))
                        {
                            if (show != null)
                            {
                                if (text != null) { logfilewriter.Write("   " + text); }
                                if (show.Type == "g") { logfilewriter.WriteLine(" MISSING show added,"); }
                                if (show.Type == "r") { logfilewriter.WriteLine(" show REPLACED (forced update / overlap or timeorder error in EPG"); }
                                if (show.Type == "c") { logfilewriter.WriteLine(" CHANGED show corrected,"); }
                                if (show.Type == "n") { logfilewriter.WriteLine(" NEW show added,"); }
                                // Times are printed without offset correction.
                                logfilewriter.WriteLine("      show with ---- start = " + ConvertToTime(show.Start, true, null) + " stop = " + ConvertToTime(show.Stop, true, null) + " title = " + show.Title);
                                for (int i = 0; i < show.Replaces.Count; i++)
                                {
                                    if (show.Replaces[i] != "")
                                    {
                                        logfilewriter.WriteLine("      " + show.Replaces[i]);
                                    }
                                }
                            }
                            else
                            {
                                if (chan != null)
                                {
                                    logfilewriter.Write(text);
                                    logfilewriter.WriteLine(chan.Name);
                                    if ((chan.Gabs + chan.Changed + chan.Added2Begin + chan.Added2End) == 0)
                                    {
                                        logfilewriter.WriteLine("     no changes, no update necessary !");
                                    }
                                    else
                                    {
                                        logfilewriter.WriteLine("     missing shows added       " + chan.Gabs);
                                        logfilewriter.WriteLine("     changed shows updated     " + chan.Changed);
                                        logfilewriter.WriteLine("     new shows added           " + (chan.Added2Begin + chan.Added2End));
                                    }
                                    logfilewriter.WriteLine("     unchanged shows inspected " + chan.UnChanged);
                                    logfilewriter.WriteLine("     total after update        " + chan.Shows);
                                    // The per-update time is printed only when something changed
                                    // and a time has been recorded.
                                    if (((chan.Added2Begin + chan.Added2End + chan.Changed + chan.Gabs) > 0) && (m_timePerUpdate.TotalSeconds > 0))
                                    {
                                        string secperup = m_timePerUpdate.TotalSeconds.ToString("F2");
                                        logfilewriter.WriteLine("     elapstime / updated show  " + secperup + " seconds\n");
                                    }
                                }
                            }
                            logfilewriter.Flush();
                            logfilewriter.Close();
                            locked = false; // logged !
                        }
                    }
                    catch
                    {
                    }
                }
                while (locked & (stpw.ElapsedMilliseconds < 3000));
                stpw.Stop();
            }
        }

        public static void Log(string text)
        {
            if (m_logging)
            {
                bool locked = true;
                Stopwatch stpw = new Stopwatch();
                stpw.Start();
                do
                {
                    try
                    {
                        // Opens a new writer per attempt, so each retry after a lock conflict
                        // starts fresh.
                        using (StreamWriter tw = new StreamWriter(logfile, true, Encoding.GetEncoding("UTF-8", new EncoderReplacementFallback("(?)"), new DecoderReplacementFallback("(error)"))))
                        {
                            tw.WriteLine(text);
                            tw.Flush();
                            tw.Close();
                            locked = false; // logged !
                        }
                    }
                    catch
                    {
                    }
                }
                while (locked & (stpw.ElapsedMilliseconds < 3000));
                stpw.Stop();
            }
        }

        /// <summary>
        /// Busy-waits on a Stopwatch, keeping a CPU core occupied for the whole duration.
        /// </summary>
        public static void Wait(double seconds)
        {
            if (seconds > 0)
            {
                Stopwatch stpw = new Stopwatch();
                stpw.Start();
                do { } while (stpw.Elapsed <= TimeSpan.FromSeconds(seconds));
                stpw.Stop();
            }
        }

        public static int NbrOfUpdates
        {
            get { return m_nbrOfUpdates; }
            set { m_nbrOfUpdates = value; }
        }
        public static TimeSpan tsTimeAllUpdates
        {
            get { return m_timeAllUpdates; }
        }
        public static TimeSpan tsTimePerUpdate
        {
            get { return m_timePerUpdate; }
        }

        /// <summary>
        /// Expects "Start" and "Stop" in pairs; "Stop" without any earlier "Start" since "Reset"
        /// divides by a zero count and throws.
        /// </summary>
        public static void recordTimePerUpdate(string StartStopReset)
        // starts and stops a counter to measure the time per update spent and count the update operations
        {
            switch (StartStopReset)
            {
                case "Start":
                    m_nbrOfUpdates++;
                    Ticks = DateTime.Now;
                    break;
                case "Stop":
                    m_timeAllUpdates += (DateTime.Now.Subtract(Ticks));
                    // Running average: 10 seconds over 4 updates gives 2.5 seconds per update.
                    m_timePerUpdate = new TimeSpan(m_timeAllUpdates.Ticks / m_nbrOfUpdates);
                    break;
                case "Reset":
                    m_nbrOfUpdates = 0;
                    // m_timePerUpdate is not cleared and keeps its last value until the next
                    // "Stop".
                    m_timeAllUpdates = new TimeSpan(0);
                    break;
            }
        }

    }
}
