/*
 * Partial Scrub members that work on multi-valued element text, where values travel as strings
 * joined by "|" or as arrays split from them, and that return their results joined by "|" again.
 * Sort orders the values by an integer, string or date key derived for each value through the
 * sort_by operations, sharing m_sort_by and Sort_By with ScrubOperations. Select keeps the values
 * that compare to a quoted text by one of several operators, optionally negated.
 * IndicesAndRegexOperations splits text into elements, characters, words, sentences or paragraphs
 * and hands the pieces to Result, which picks positions by start, count and period, or applies a
 * regex to each value. CorrectTimezone reparses a start or stop time and shifts it by a zone
 * offset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using FENRIREL.Common;
using System.Web;

namespace BraneRen
{
    partial class Scrub
    {
        /// <summary>
        /// Returns the values of unsorted ordered by a key computed for each value, joined by "|".
        /// how picks the key type ("string", "datetime", otherwise integer) and the direction
        /// ("descending", otherwise ascending). Values whose key cannot be parsed, or whose key
        /// equals an earlier value's key, are logged and dropped, so the result can hold fewer
        /// values than the input; an empty input gives "".
        /// </summary>
        private string Sort(string[] unsorted, SiteIni scrubstrings, string how)
        {
            string returnstring = "";
            string sort_order = "ascending";
            // how is tested by substring, so "int descending" and plain "descending" both give a
            // descending integer sort.
            if (how.Contains("descending")) sort_order = "descending";
            string sort_condition = "int";
            if (how.Contains("string")) sort_condition = "string";
            else if (how.Contains("datetime")) sort_condition = "datetime";

            // first check for sort instructions for a specific target 
            string[] specific = null;
            // When several Sort_By entries name this element as target, the loop keeps the last
            // one; its values are then used to cut the sort key out of each value with
            // GetElements.
            if (scrubstrings.Sort_By != null)
                foreach (var key in scrubstrings.Sort_By)
                    if (key.Value[0].Contains(string.Format("target=\"{0}\"", ElementName)))
                        specific = key.Value;

            // now collect generic sort instructions
            Dictionary<int, string> each = new Dictionary<int, string>();
            int i = 0;
            // Matching operations are renumbered 0, 1, 2, ... in the order Operations yields them,
            // and ScrubOperations later runs them on the key in that order.
            foreach (var key in scrubstrings.Operations)
                if (key.Value.StartsWith("sort_by") &
                    key.Value.Contains(string.Format("target=\"{0}\"", ElementName)))
                {
                    each.Add(i, key.Value);
                    i++;
                }

            switch (sort_condition)
            {
                case "int":
                // Integer keys are the default for any how that names neither string nor datetime.
                default:
                    SortedDictionary<long, string> soIntDict = new SortedDictionary<long, string>();
                    // parse unsorted elements 
                    foreach (string el in unsorted)
                    {
                        // The key text is placed in m_sort_by and, after ScrubOperations has run
                        // the sort operations, read back through Sort_By; for each value these
                        // steps must happen in this order.
                        if (specific != null)
                            m_sort_by = GetElements(el, specific, true);
                        else
                            m_sort_by = el;

                        // scrub dissected elements if needed
                        ScrubOperations(each, "sort", false, false);

                        long iKey;
                        // long.TryParse uses the current culture; a key such as "12a" or an empty
                        // string fails, and that value is skipped rather than sorted to either
                        // end.
                        if (!long.TryParse(Sort_By, out iKey))
                        {
                            Log.LogLine(Log.Lvl.Debug, "Error while sorting " + ElementName + " !", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "cannot convert " + Sort_By + " to integer", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "Try sorting strings instead", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "value skipped!!", true, Log.OutputType.All);
                            continue;
                        }
                        // create new sorted dictionary
                        try
                        {
                            // SortedDictionary.Add throws on a key that is already present, so of
                            // two values with equal keys only the first one in input order
                            // survives.
                            soIntDict.Add(iKey, el);
                        }
                        catch
                        {
                            Log.LogLine(Log.Lvl.Debug, "Error while sorting " + ElementName + " !", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "An element with Key =" + Sort_By + " + already exists.", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "value skipped!!", true, Log.OutputType.All);
                        }
                    }
                    // The flag keeps a "|" from being written before the first value.
                    bool hasSortedInt = false;
                    // return 
                    if (sort_order == "ascending")
                        foreach (var sorted in soIntDict)
                        {
                            // SortedDictionary enumerates in ascending key order; keys 3, 1, 2 on
                            // values a, b, c yield "b|c|a".
                            if (hasSortedInt) returnstring += "|" + sorted.Value;
                            else
                            {
                                hasSortedInt = true;
                                returnstring += sorted.Value;
                            }
                        }
                    else if (sort_order == "descending")
                        foreach (var sorted in soIntDict)
                        {
                            // Prepending each value reverses the ascending enumeration, so the
                            // same keys give "a|c|b".
                            if (hasSortedInt) returnstring = sorted.Value + "|" + returnstring;
                            else
                            {
                                hasSortedInt = true;
                                returnstring += sorted.Value;
                            }
                        }
                    else
                        foreach (var el in unsorted)
                        {
                            if (hasSortedInt) returnstring += "|" + el;
                            else
                            {
                                hasSortedInt = true;
                                returnstring += el;
                            }
                        }
                    break;

                case "string":
                    // Keys are compared with the default string comparer of SortedDictionary,
                    // which is culture sensitive, so the order follows the current culture rather
                    // than raw character codes.
                    SortedDictionary<string, string> soStringDict = new SortedDictionary<string, string>();
                    // parse elements 
                    foreach (string el in unsorted)
                    {
                        if (specific != null)
                            m_sort_by = GetElements(el, specific, true);
                        else
                            m_sort_by = el;

                        // scrub dissected elements if needed
                        ScrubOperations(each, "sort", false, false);

                        // create new sorted dictionary
                        try
                        {
                            // Any failure of Add, including a repeated key, is logged as a
                            // duplicate and the value is dropped.
                            soStringDict.Add(Sort_By, el);
                        }
                        catch
                        {
                            Log.LogLine(Log.Lvl.Debug, "Error while sorting " + ElementName + " !", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "An element with Key =" + Sort_By + " + already exists.", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "value skipped!!", true, Log.OutputType.All);
                        }
                    }
                    bool hasSortedString = false;
                    // return 
                    if (sort_order == "ascending")
                        foreach (var sorted in soStringDict)
                        {
                            if (hasSortedString) returnstring += "|" + sorted.Value;
                            else
                            {
                                hasSortedString = true;
                                returnstring += sorted.Value;
                            }
                        }
                    else if (sort_order == "descending")
                        foreach (var sorted in soStringDict)
                        {
                            if (hasSortedString) returnstring = sorted.Value + "|" + returnstring;
                            else
                            {
                                hasSortedString = true;
                                returnstring += sorted.Value;
                            }
                        }
                    else
                        foreach (var el in unsorted)
                        {
                            if (hasSortedString) returnstring += "|" + el;
                            else
                            {
                                hasSortedString = true;
                                returnstring += el;
                            }
                        }
                    break;

                case "datetime":
                    SortedDictionary<DateTime, string> soDateTimeDict = new SortedDictionary<DateTime, string>();
                    // parse elements 
                    foreach (string el in unsorted)
                    {
                        if (specific != null)
                            m_sort_by = GetElements(el, specific, true);
                        else
                            m_sort_by = el;

                        // scrub dissected elements if needed
                        ScrubOperations(each, "sort", false, false);

                        DateTime iKey;
                        // DateTime.TryParse reads the key with the current culture, so the same
                        // text can parse differently, or not at all, under another culture.
                        if (!DateTime.TryParse(Sort_By, out iKey))
                        {
                            Log.LogLine(Log.Lvl.Debug, "Error while sorting " + ElementName + " !", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "cannot convert " + Sort_By + " to datetime", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "Try sorting strings instead", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "value skipped!!", true, Log.OutputType.All);
                            continue;
                        }
                        // create new sorted dictionary
                        try
                        {
                            soDateTimeDict.Add(iKey, el);
                        }
                        catch
                        {
                            Log.LogLine(Log.Lvl.Debug, "Error while sorting " + ElementName + " !", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "An element with Key =" + Sort_By + " + already exists.", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "value skipped!!", true, Log.OutputType.All);
                        }
                    }
                    bool hasSortedDateTime = false;
                    // return 
                    if (sort_order == "ascending")
                        foreach (var sorted in soDateTimeDict)
                        {
                            if (hasSortedDateTime) returnstring += "|" + sorted.Value;
                            else
                            {
                                hasSortedDateTime = true;
                                returnstring += sorted.Value;
                            }
                        }
                    else
                        foreach (var sorted in soDateTimeDict)
                        {
                            // Prepending gives newest-first order; every direction other than
                            // ascending takes this path for dates.
                            if (hasSortedDateTime) returnstring = sorted.Value + "|" + returnstring;
                            else
                            {
                                hasSortedDateTime = true;
                                returnstring += sorted.Value;
                            }
                        }
                    break;
            }

            return returnstring;
        }


        /// <summary>
        /// Select item from array by comparing it to another string
        /// Comparisons are: lev, "=", "==", "~", "~~", "/=", "/==", "=/", "==/"
        /// </summary>
        /// <param name="from">array with elements from which a part is to be selected</param>
        /// <param name="whathow">a string consisting of what-to-compare-with and the operator to be used</param>
        /// <returns>the selected elements as a string</returns>
        public string Select(string[] from, string whathow)
        {
            string selected = "";
            string[] resultselected = null;
            bool hasItems = false;
            // hasItems stays false for a null array, for an array holding a single empty string,
            // and for arrays whose entries are all null or empty; all of these return "" without
            // parsing whathow.
            if (from != null)
                if (from.Length != 1 || from[0] != "")
                    foreach (string item in from)
                        if (item != "" & item != null)
                        {
                            hasItems = true;
                            break;
                        }
            if (hasItems)
            {
                // Culture for the case-insensitive operators: the site ini culture when
                // ScrubStrings has one, cultinfo when ScrubStrings exists without one, and the
                // current culture when ScrubStrings is null.
                CultureInfo ci = cultinfo; 
                if(ChannelToUpdate.ScrubStrings!=null)
                {
                    if(ChannelToUpdate.ScrubStrings.SiteIniCultureInfo!= null)
                        ci = ChannelToUpdate.ScrubStrings.SiteIniCultureInfo;
                }
                else
                    ci = CultureInfo.CurrentCulture;

                string match = "";
                string comparer = "";
                bool not = false;
                // whathow needs at least two space-separated tokens: the last is the operator, and
                // a "not" just before it negates the test. Everything before " not" or before the
                // operator is the match text, with one enclosing quote removed from each end.
                // Example: "\"Big News\" not ~" gives comparer "~", not true and match Big News.
                string[] partwhathow = whathow.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if(partwhathow.Length > 1 )
                {
                    comparer =  partwhathow[partwhathow.Length-1];
                    not = partwhathow[partwhathow.Length - 2] == "not";
                    if (not)
                        match = whathow.Substring(0, whathow.LastIndexOf(" not")).TrimEnd(' ');
                    else
                        match = whathow.Substring(0, whathow.LastIndexOf(" " + comparer)).TrimEnd(' ');
                    if (match.StartsWith("\""))
                        match = match.Substring(1);
                    if (match.EndsWith("\""))
                        match = match.Substring(0, match.Length - 1);
                }
                // An empty match, a single-token whathow or an operator not listed below leaves
                // resultselected null, and the method returns "".
                if (match != "")
                    switch (comparer)
                    {
                        case "title?":
                            // Both fuzzy operators keep items whose score is strictly greater than
                            // ScrubStrings.TitleMatch; name? uses that same threshold.
                            resultselected = Array.FindAll(from, part => Utils.TitleMatchLev(part, match) > ChannelToUpdate.ScrubStrings.TitleMatch);
                            break;

                        case "name?":
                            resultselected = Array.FindAll(from, part => Utils.NameMatchLev(part, match) > ChannelToUpdate.ScrubStrings.TitleMatch);
                            break;

                        case "=":
                            // The lower-case operators fold both sides with ci, so "=" matches
                            // "NEWS" against "news", while "==" compares the strings ordinally.
                            resultselected = Array.FindAll(from, part => part.ToLower(ci) == match.ToLower(ci));
                            break;

                        case "==":
                            resultselected = Array.FindAll(from, part => part == match);
                            break;

                        case "~":
                            resultselected = Array.FindAll(from, part => part.ToLower(ci).Contains(match.ToLower(ci)));
                            break;

                        case "~~":
                            resultselected = Array.FindAll(from, part => part.Contains(match));
                            break;

                        case "/=":
                            resultselected = Array.FindAll(from, part => part.ToLower(ci).StartsWith(match.ToLower(ci)));
                            break;

                        case "/==":
                            resultselected = Array.FindAll(from, part => part.StartsWith(match));
                            break;

                        case "=/":
                            resultselected = Array.FindAll(from, part => part.ToLower(ci).EndsWith(match.ToLower(ci)));
                            break;

                        case "==/":
                            resultselected = Array.FindAll(from, part => part.EndsWith(match));
                            break;
                    }
                if (resultselected != null)
                {
                    bool hasIndexSelected = false;

                    // Negation keeps each entry of from, in its original order, whose value is not
                    // among the matches; because Array.IndexOf compares values, every copy of a
                    // matched value is excluded.
                    if (not)
                    {
                        // select all entries not selected !!
                        foreach (string part in from)
                            if (Array.IndexOf(resultselected, part) < 0)
                                if (hasIndexSelected) selected += "|" + part;
                                else { hasIndexSelected = true; selected += part; }
                    }
                    else
                    {
                        // Without negation the matches come back in the order Array.FindAll found
                        // them, which is the order of from.
                        foreach (string el in resultselected)
                            if (hasIndexSelected) selected += "|" + el;
                            else
                            {
                                hasIndexSelected = true;
                                selected += el;
                            }
                    }
                }
            }
            return selected;
        }


        /// <summary>
        /// Joins the items of array with delimeter between them, writing each one through string
        /// concatenation (a null item adds nothing) and expanding in place, recursively, any item
        /// that is itself an IList&lt;T&gt;. Example: [1, 2, 3] with "," gives "1,2,3".
        /// </summary>
        public static string ArrayToStringGeneric<T>(IList<T> array, string delimeter)
        {
            string result = "";
            for (var i = 0; i < array.Count; i++)
            {
                if (array[i] is IList<T>)
                {
                    result += ArrayToStringGeneric((IList<T>)array[i], delimeter);
                }
                else
                {
                    result = result + array[i];
                }

                if (i != array.Count - 1)
                {
                    result += delimeter;
                }
            }
            return result;
        }


        /// <summary>
        /// Picks positions of sourceels from operators of the form "starts [count[/period]]" and
        /// returns, joined by "|", the picked items (mode_substring), the unpicked items
        /// (mode_remove), or every item with the picked ones replaced by newstring (mode_replace);
        /// any other mode returns "". The output keeps array order. In replace mode sourceels
        /// itself is overwritten.
        /// </summary>
        private static string Result(string[] sourceels, eMode em, string operators, string newstring)
        {
            string selected = "";
            bool hasIndexSelected = false;
            int index = 0;
            int arraylen = sourceels.Length;
            int[] startindex = null;
            int indexend = 0;
            int diff = 0;
            string[] partoperators = operators.Split(' ');

            // starts is a comma-separated list; an entry that is not an integer counts as 0, so
            // "1,x" means starts 1 and 0.
            startindex = new int[partoperators[0].Split(',').Length];

            for (int s = 0; s < partoperators[0].Split(',').Length; s++)
            {
                if (!int.TryParse(partoperators[0].Split(',')[s], out startindex[s])) startindex[s] = 0;
            }

            // With exactly two parts, the second is the count taken from each start, optionally
            // followed by /period to repeat the pick every period items, with count capped at
            // period; with one part, or more than two, the count is the whole array length,
            // meaning from the start to the end.
            if (partoperators.Length == 2)
            {
                if (partoperators[1].Contains("/"))
                {
                    if (!int.TryParse(partoperators[1].Split('/')[1], out diff)) diff = 0;
                    if (!int.TryParse(partoperators[1].Split('/')[0], out indexend)) indexend = 0;
                    if (indexend > diff) indexend = diff;
                }
                else
                    if (!int.TryParse(partoperators[1], out indexend)) indexend = 0;
            }
            else
                indexend = arraylen;

            int stop = 0;
            int count = 0;

            // For a positive period this loop leaves stop equal to arraylen modulo period.
            // Example: arraylen 10 and period 3 give stop 10, 7, 4, 1, -2 and then 1. Without a
            // period stop is arraylen.
            if (diff != 0)
            {
                do
                {
                    stop = arraylen - count * diff;
                    count++;

                } while (stop >= 0);
                stop = stop + diff;
            }
            else
                stop = arraylen;

            Dictionary<int, int> inrange = new Dictionary<int, int>();
            Dictionary<int, int> selectedindex = new Dictionary<int, int>();
            Dictionary<int, int> deselectedindex = new Dictionary<int, int>();

            int inrangecounter = 0;

            // Without a period the stride becomes the array length, so the frame loop below runs
            // at most twice and its second pass falls outside the array. An empty array keeps diff
            // at 0 and selects nothing.
            if (diff == 0) diff = arraylen;
            if (diff != 0)
                foreach (int st in startindex)
                {
                    // A negative start counts back from stop: with no period and 5 items, -1 gives
                    // index 4, the last item; with a period it counts back from arraylen modulo
                    // period.
                    if (st < 0) index = stop + st;
                    else index = st;

                    // Each frame takes count items from index and then moves index on by the
                    // period. Example: "0 1/3" on 7 items gives stop 1 and picks 0, 3 and 6; "1 2"
                    // on 5 items picks 1 and 2; "2" on 5 items picks 2, 3 and 4.
                    for (int loopframe = 0; loopframe * diff <= arraylen; loopframe++)
                    {
                        // Positions outside 0 to arraylen - 1 are skipped, and overlapping starts
                        // may add the same position twice; inrange is keyed by a counter, so
                        // repeats cause no key clash.
                        if (index <= arraylen)
                            for (int o = 0; o < indexend; o++)
                                if (index + o < arraylen && index >= 0)
                                    inrange.Add(inrangecounter++, index + o);

                        index = index + diff;
                    }
                }

            int selcounter = 0;
            int deselcounter = 0;
            // Sorting every position into picked and unpicked lists in ascending order removes
            // repeats and makes the output order independent of the order of the starts.
            for (int o = 0; o < arraylen; o++)
                if (!inrange.ContainsValue(o))
                    deselectedindex.Add(deselcounter++, o);
                else
                    selectedindex.Add(selcounter++, o);

            if (eMode.mode_substring == em)
            {
                foreach (var key in selectedindex)
                    if (hasIndexSelected) selected += "|" + sourceels[key.Value];
                    else { 
                        hasIndexSelected = true;  
                        selected += sourceels[key.Value];
                    }
            }
            else if (eMode.mode_remove == em)
            {
                foreach (var key in deselectedindex)
                    if (hasIndexSelected) selected += "|" + sourceels[key.Value];
                    else {
                        hasIndexSelected = true;  
                        selected += sourceels[key.Value];
                    }
            }
            else if (eMode.mode_replace == em)
            {
                // cycle through selected part of array
                // change content in returned array
                foreach (var key in selectedindex)
                    sourceels[key.Value] = newstring;

                // In replace mode all items are returned, so "1 1" with newstring X on a, b, c
                // gives "a|X|c".
                foreach (var el in sourceels)
                    if (hasIndexSelected) selected += "|" + el;
                    else { 
                        hasIndexSelected = true;  
                        selected += el;
                    }
            }
            return selected;
        }


        /// <summary>
        /// Translates the type and mode names through LUT_eType and LUT_eMode; an unknown name is
        /// logged as a warning and passed on as type_unkown or mode_unkown.
        /// </summary>
        public string IndicesAndRegexOperations(string element, string condition, string newstring,
                                                    string type, string mode, bool debug)
        {
            eType et = eType.type_unkown;
            eMode em = eMode.mode_unkown;
            if (LUT_eType.ContainsKey(type))
                et = LUT_eType[type];
            else
                Log.LogLine(Log.Lvl.Warning, string.Format("Unknown type: {0}", type), true, Log.OutputType.All);

            if (LUT_eMode.ContainsKey(mode))
                em = LUT_eMode[mode];
            else
                Log.LogLine(Log.Lvl.Warning, string.Format("Unknown mode: {0}", mode), true, Log.OutputType.All);

            return IndicesAndRegexOperations(element, condition, newstring, et, em, debug);
        }


        /// <summary>
        /// Applies an index or regex selection to element. Its "|"-separated values are the first
        /// pieces: type_element works on those values as a whole, while every other type works on
        /// each value separately and joins the results for the values with "|". A null or empty
        /// element, after any override from condition, returns "".
        /// </summary>
        public static string IndicesAndRegexOperations(string element, string condition, string newstring,
                                                       eType et, eMode em, bool logging = false)
        {
            string selected = "";
            bool hasIndexSelected = false;


            // A condition of the form "text>> operators" supplies its own element: the text before
            // the last ">> " replaces element, and every occurrence of that text followed by ">> "
            // is removed to leave the operators. Example: "a|b|c>> 1 1" gives element "a|b|c" and
            // operators "1 1".
            int endelement = condition.LastIndexOf(">> ");
            string operators = condition;
            if (0 <= endelement)
            {
                element = condition.Substring(0, endelement);
                operators = condition.Replace(element +">> ",""); 
            }

            char[] partelement;
            if (!String.IsNullOrEmpty(element))
            {
                string[] sourceels;
                if (element.Contains("|"))
                    sourceels = element.Split('|');
                else
                    sourceels = new string[] { element };

                if (eType.type_element == et)
                    if (hasIndexSelected) selected += "|" + Result(sourceels, em, operators, newstring);
                    else { 
                        hasIndexSelected = true; 
                        selected += Result(sourceels, em, operators, newstring);
                    }
                else
                    for (int s = 0; s < sourceels.Length; s++)
                    {
                        if (eType.type_regex == et)
                        {
                            // remove leading and trailing quote
                            if (operators.StartsWith("\"") & operators.EndsWith("\""))
                                operators = operators.Substring(1, operators.Length - 2);

                            // Singleline lets "." match newlines. The pattern text is used as
                            // given, so regex metacharacters must already be escaped in the
                            // condition.
                            Regex reg = new Regex(operators, RegexOptions.Singleline);
                            // The loops below read sortByIndex[0] to sortByIndex[Count - 1], so
                            // they rely on RegexMatches keying the captures by consecutive numbers
                            // from 0.
                            Dictionary<int, Capture> sortByIndex = RegexMatches(reg.Matches(sourceels[s]),operators,logging);

                            String sor = "";
                            if (eMode.mode_substring == em)
                                for (int n = 0; n < sortByIndex.Count; n++)
                                    if (hasIndexSelected) selected += "|" + sortByIndex[n].Value;
                                    else
                                    {
                                        hasIndexSelected = true;
                                        selected += sortByIndex[n].Value;
                                    }
                            else if (eMode.mode_remove == em)
                            {
                                // Captures are removed from the last to the first so that removing
                                // one does not shift the Index of those still to be removed; this
                                // needs the captures numbered in ascending Index order. The length
                                // is clipped at the end of the string. Example: "abc123def" with
                                // pattern [0-9]+ becomes "abcdef".
                                sor = sourceels[s];
                                //remove the selected Capture from the end of the sor string
                                for (int n = sortByIndex.Count - 1; n >= 0; n--)
                                {
                                    int length = sortByIndex[n].Length;
                                    if ((sor.Length - sortByIndex[n].Index) < length)
                                        length = sor.Length - sortByIndex[n].Index;
                                    sor = sor.Remove(sortByIndex[n].Index, length);
                                }
                                if (hasIndexSelected) selected += "|" + sor;
                                else
                                {
                                    hasIndexSelected = true;
                                    selected += sor;
                                }
                            }
                            else if (eMode.mode_replace == em)
                            {
                                // Same back-to-front walk, inserting newstring where each capture
                                // was; "abc123def" with [0-9]+ and X becomes "abcXdef".
                                sor = sourceels[s];
                                //remove the selected Capture from the end of the sor string
                                for (int n = sortByIndex.Count - 1; n >= 0; n--)
                                {
                                    int length = sortByIndex[n].Length;
                                    if ((sor.Length - sortByIndex[n].Index) < length)
                                        length = sor.Length - sortByIndex[n].Index;
                                    sor = sor.Remove(sortByIndex[n].Index, length);
                                    // insert new string
                                    sor = sor.Insert(sortByIndex[n].Index, newstring);
                                }
                                if (hasIndexSelected) selected += "|" + sor;
                                else
                                {
                                    hasIndexSelected = true;
                                    selected += sor;
                                }
                            }
                        }
                        else if (eType.type_char == et)
                        {
                            // Each character becomes one item for Result, and removing "|" joins
                            // the chosen characters again; "Hello" with "1 3" in substring mode
                            // gives "ell". Any "|" inside newstring is removed as well.
                            string[] partsourceel = new string[sourceels[s].Length];
                            int i = 0;
                            foreach (char c in sourceels[s])
                                partsourceel[i++] = c.ToString();
                            if (hasIndexSelected) selected += "|" + Result(partsourceel, em, operators, newstring).Replace("|", "");
                            else
                            {
                                hasIndexSelected = true;
                                selected += Result(partsourceel, em, operators, newstring).Replace("|", "");
                            }

                        }
                        else if (eType.type_word == et)
                        {
                            partelement = new char[] { ' ' };
                            // Runs of spaces are dropped as separators, so the rebuilt text has
                            // single spaces between words: "The  big red dog" with "1 2" gives
                            // "big red".
                            string[] partsourceel = sourceels[s].Split(partelement, StringSplitOptions.RemoveEmptyEntries);
                            if (hasIndexSelected) selected += "|" + Result(partsourceel, em, operators, newstring).Replace("|", " ");
                            else
                            {
                                hasIndexSelected = true;
                                selected += Result(partsourceel, em, operators, newstring).Replace("|", " ");
                            }

                        }
                        else if (eType.type_sentence == et)
                        {
                            partelement = new char[] { '.', '?', '!' };
                            // first replace ".","?","!" with itself and a unique encoding to prevent removing it via the splitter
                            sourceels[s] = sourceels[s].Replace(".", "##period##.")
                                .Replace("?", "##question##?")
                                .Replace("!", "##exclamation##!").TrimEnd(' ');
                            // After the split each piece ends with its marker, which the chain
                            // below turns back into the mark; TrimEnd drops trailing spaces that
                            // would otherwise form a last piece after the final mark. Example:
                            // "Hi. Go!" splits into "Hi##period##" and " Go##exclamation##", and
                            // "1 1" returns " Go!" with its leading space.
                            string[] partsourceel = sourceels[s].Split(partelement, StringSplitOptions.RemoveEmptyEntries);
                            if (hasIndexSelected) selected += "|" + Result(partsourceel, em, operators, newstring).Replace("##period##", ".").Replace("##question##", "?").Replace("##exclamation##", "!").Replace("|", "");
                            else
                            {
                                hasIndexSelected = true;
                                selected += Result(partsourceel, em, operators, newstring).Replace("##period##", ".").Replace("##question##", "?").Replace("##exclamation##", "!").Replace("|", "");
                            }

                        }
                        else if (eType.type_paragraph == et)
                        {
                            // Bell characters in the text are first hidden as ##bell## so that
                            // only inserted bells split. A "\n\r" or "\r\n" pair becomes a marker
                            // plus one bell, so the pair counts as one break, and a lone "\n" or
                            // "\r" keeps a marker before it. The None option keeps empty pieces,
                            // so blank lines remain countable paragraphs. Example: "A\r\nB" with
                            // "0 1" returns "A\r\n".
                            partelement = new char[] { '\n', '\r', '\a' };
                            sourceels[s] = sourceels[s].Replace("\a", "##bell##")
                                .Replace("\n\r", "##nr##\a")
                                .Replace("\r\n", "##rn##\a")
                                .Replace("\n", "##n##\n")
                                .Replace("\r", "##r##\r");
                            string[] partsourceel = sourceels[s].Split(partelement, StringSplitOptions.None);
                            if (hasIndexSelected) selected += "|" +
                                Result(partsourceel, em, operators, newstring)
                                .Replace("##nr##", "\n\r")
                                .Replace("##rn##", "\r\n")
                                .Replace("##n##", "\n")
                                .Replace("##r##", "\r")
                                .Replace("##bell##", "\a").Replace("|", "");
                            else
                            {
                                hasIndexSelected = true;
                                selected += Result(partsourceel, em, operators, newstring)
                                .Replace("##nr##", "\n\r")
                                .Replace("##rn##", "\r\n")
                                .Replace("##n##", "\n")
                                .Replace("##r##", "\r")
                                .Replace("##bell##", "\a").Replace("|", "");
                            }
                        }

                    }
            }
            return selected;
        }


        /// <summary>
        /// Reparses a start or stop time of this element, shifts it by the offset of timezone at
        /// that moment and by the field timeoffset, and returns it in the same pattern. An empty
        /// string is returned unchanged, as is any text Convert2Time rejects, after an error is
        /// logged.
        /// </summary>
        private string CorrectTimezone(string element, string timezone)
        {
            if (element == "") return element;

            Times t = new Times();
            Scrub sc = new Scrub();
            // get pattern
            string timeformat = null;

            // An element name containing "start" takes StartPattern and one containing "stop"
            // takes StopPattern; a name with both ends up with StopPattern, and a name with
            // neither leaves timeformat null.
            if (ElementName.Contains("start") && m_channeltoupdate.ScrubStrings.StartPattern != null)
            {
                timeformat = m_channeltoupdate.ScrubStrings.StartPattern;
            }

            if (ElementName.Contains("stop") && m_channeltoupdate.ScrubStrings.StopPattern != null)
            {
                timeformat = m_channeltoupdate.ScrubStrings.StopPattern;
            }

            // convert elementstring to string ready to parse to requested timeformat
            string t_date = t.Convert2TimeString(element, sc, timeformat, debug);
            DateTime date;

            try
            {
                date = t.Convert2Time(t_date, null, ElementName, m_channeltoupdate);
            }
            catch
            {
                Log.LogLine(Log.Lvl.Error, "Cannot convert " + element + " to datetime", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Error, "Operation change to timezone " + timezone +  " not executed", true, Log.OutputType.All);
                return element;
            }

            TimeZones.Zone startzone = TimeZones.Database.GetZone(timezone);
            TimeSpan sourcetimezone = startzone.GetOffset(date);

            // The value is moved by minus the zone offset and minus timeoffset. Example: a zone at
            // +01:00 on that date with timeoffset zero turns 20:00 into 19:00; a timeoffset of
            // +02:00 would give 17:00.
            TimeSpan timediff = -timeoffset - sourcetimezone;

            date = date.Add(timediff);
            // A null timeformat makes DateTime.ToString use its general format in the current
            // culture.
            element = date.ToString(timeformat);

            return element;
        }

    }
}
