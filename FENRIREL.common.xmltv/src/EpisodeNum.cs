/*
 * Models one XMLTV episode-num element: season, episode and part numbers, each with an optional
 * total, read from and written to the "xmltv_ns" and "onscreen" systems. The six numbers live in
 * int fields that hold int.MinValue while unset and are stored one-based; ResetDefault puts every
 * field back to that sentinel. Parsing runs from the constructors, the Value and System setters,
 * Parse and TryParse into Import, then through Import_value to Import_xmltv_ns or Import_onscreen.
 * The onscreen path builds regexes whose named groups are tags such as 'S1', stores each group
 * through the store helpers and ends with Import_session_sanity_check. Output runs through the
 * private ToString, which either renders the numbers in a requested system or returns the stored
 * text; setting any number property clears that stored text.
 */
namespace FENRIREL.common.xmltv
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;

    /// <summary>
    /// Contains properties relating to <episode-num> elements of programmes in the XMLTV file. Season/episode numbering.
    /// </summary>
    public class EpisodeNum : BaseXmltv_Super
    {
        #region Private members
        /// <summary>
        /// Store season number
        /// </summary>
        private int mSeries;
        /// <summary>
        /// Store number of seasons
        /// </summary>
        private int mSeriesTotal;
        /// <summary>
        /// Store episode number
        /// </summary>
        private int mEpisode;
        /// <summary>
        /// Store total count of episodes
        /// </summary>
        private int mEpisodeTotal;
        /// <summary>
        /// Store episode part number
        /// </summary>
        private int mPart;
        /// <summary>
        /// Store episode part total
        /// </summary>
        private int mPartTotal;
        #endregion

        #region Public property access
        /// <summary>
        /// Get or set season number
        /// </summary>
        public int Series { get { return mSeries; } set { base.Value = null; mSeries = value; } }

        /// <summary>
        /// Get or set number of seasons
        /// </summary>
        public int SeriesTotal { get { return mSeriesTotal; } set { base.Value = null; mSeriesTotal = value; } }

        /// <summary>
        /// Get or set episode number
        /// </summary>
        public int Episode { get { return mEpisode; } set { base.Value = null; mEpisode = value; } }

        /// <summary>
        /// Get or set the count of episodes
        /// </summary>
        public int EpisodeTotal { get { return mEpisodeTotal; } set { base.Value = null; mEpisodeTotal = value; } }

        /// <summary>
        /// Get or set episode part number
        /// </summary>
        public int Part { get { return mPart; } set { base.Value = null; mPart = value; } }

        /// <summary>
        /// Get or set episode part total
        /// </summary>
        public int PartTotal { get { return mPartTotal; } set { base.Value = null; mPartTotal = value; } }
        #endregion

        /// <summary>
        /// Get Ratio of subpart imported 
        /// </summary>
        public float SubPartsRatio
        {
            // Counts the fields that differ from the int.MinValue sentinel and divides by six.
            // Importing the xmltv_ns text "1.2." sets Series 2 and Episode 3 and leaves the other
            // four unset, so the ratio is 2/6, about 0.333.
            get { float subPartsImportedCount = 0; if (int.MinValue!= Series) { subPartsImportedCount++; }; if (int.MinValue != SeriesTotal) { subPartsImportedCount++; }; if (int.MinValue != Episode) { subPartsImportedCount++; }; if (int.MinValue != EpisodeTotal) { subPartsImportedCount++; }; if (int.MinValue != Part) { subPartsImportedCount++; }; if (int.MinValue != PartTotal) { subPartsImportedCount++; }; return (float)(subPartsImportedCount / 6d); } }

        #region Needed properties
        /// <summary>
        /// Get or set the value of associated element
        /// </summary>
        public new string Value
        {
            // Goes through the default branch of the private ToString, so it returns the stored
            // text rather than rendering the numbers. After any number property is set, that text
            // is null, and so is this getter, until text is assigned again.
            get
            {
                string outputSystem;
                string outputValue;

                ToString(null, null, out outputSystem, out outputValue);

                return outputValue;
            }
            set
            {
                base.Value = value;
                // Import stores the text and system again and parses them. If parsing fails, all
                // numbers are reset but the text just assigned stays in base.Value.
                Import(GetAttribute("system"), base.Value);
            }
        }

        /// <summary>
        /// Get or set the value of associated 'system' attribute
        /// </summary>
        public new string System
        {
            get { return GetAttribute("system"); }
            // Changing the system re-parses the stored text, so the same text can yield different
            // numbers, or none, under another system; numbers set since (no text) stay.
            set { SetAttribute("system", value); if (base.Value != null) { Import(GetAttribute("system"), base.Value); } }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new instance from an existing XmlNode object
        /// </summary>
        /// <param name="el">The XmlElement object to serialize</param>
        public EpisodeNum(XmlElement el) : base("episode-num", SupportedAttributes(), el) {ResetDefault(); Import(el); }

        /// <summary>
        /// Create an new instance with specified value and attributes
        /// </summary>
        /// <param name="system">String representation of xmltv system</param>
        /// <param name="value">Value associated with the element</param>
        public EpisodeNum(string value, string system) : base("episode-num", SupportedAttributes(), value, new Dictionary<string, string>() { { "system", system } })
        {
            ResetDefault();

            // The argument order here is (value, system), but Import takes (system, value). Import
            // catches every exception, so a value that fails to parse leaves all numbers unset and
            // the constructor does not throw.
            Import(system, value);
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="value">Value associated with the element</param>
        /// <param name="attrList">List of attributes to attach to the element</param>
        public EpisodeNum(string value = null, Dictionary<string, string> attrList = null) : base("episode-num", SupportedAttributes(), value, attrList) { ResetDefault(); }
        #endregion

        #region Import
        /// <summary>
        /// Import the element from an existing XmlElement object
        /// </summary>
        /// <param name="el">The XmlElement object to import</param>
        public new void Import(XmlElement el)
        {
            // The stored text and the system attribute are read after base.Import, so they reflect
            // the imported element.
            base.Import(el);

            try
            {
                // No pattern is passed, so an onscreen element is parsed with the three default
                // regexes.
                Import_value(GetAttribute("system"), base.Value);
            }
            catch (ArgumentException)
            {
                // Only ArgumentException is handled here: xmltv_ns text that does not match,
                // onscreen text with no match, conflicting repeated numbers or a number above its
                // total. Any other exception type reaches the caller.
                ResetDefault();
            }
        }

        /// <summary>
        /// Import a value expressed in the given system
        /// </summary>
        /// <param name="system">String representation of xmltv system</param>
        /// <param name="value">Value to import</param>
        /// <param name="pattern">Optional input format</param>
        /// <returns>True if the value was imported</returns>
        public bool Import(string system, string value, string pattern = null)
        {
            bool returnCode = false;

            try
            {
                // The numbers must be cleared first. The store helpers accept a value only when
                // the field is unset or already equal, so numbers left from an earlier import
                // would make a new, different value throw.
                ResetDefault();
                base.Value = value;
                // The attribute is written before parsing. Import_xmltv_ns may overwrite it with
                // "onscreen" when it rejects the text, and that change survives the catch below.
                SetAttribute("system", system);
                Import_value(system, value, pattern);

                // True is also returned when the system is neither xmltv_ns nor onscreen.
                // Import_value then parses nothing and every number stays unset.
                returnCode = true;
            }
            catch (Exception)
            {
                // Every exception is absorbed here, including a FormatException from a malformed
                // pattern. The text and system set above are kept, and only the numbers are
                // cleared.
                ResetDefault();
            }

            return returnCode;
        }
        #endregion

        #region Static methods
        /// <summary>
        /// List of supported attributes: ["system"]
        /// </summary>
        /// <returns>List of string with supported attributes</returns>
        public static List<string> SupportedAttributes() { return new List<string>() { "system" }; }

        /// <summary>
        /// Runs only the xmltv_ns parser on a scratch instance. "1/1.." fails because the sanity
        /// check sees season 2 (one-based) above a total of 1, while "0/1.." passes.
        /// </summary>
        public static bool IsValidXmltv_ns(string value) { var episodeNum = new EpisodeNum(); try { episodeNum.Import_value("xmltv_ns", value); return true; } catch (ArgumentException) { } return false; }

        /// <summary>
        /// Failed parsing throws a FormatException.
        /// </summary>
        public static EpisodeNum Parse(string system, string value, string pattern = null) { EpisodeNum episodeNum = new EpisodeNum(); if (!episodeNum.Import(system, value, pattern)) { throw new FormatException(string.Format("Could not parse episode-num \"{0}\"", value)); } return episodeNum; }

        /// <summary>
        /// Delegates with no pattern, so an onscreen value is parsed with the default S/E/P
        /// regexes.
        /// </summary>
        public static bool TryParse(string system, string value, out EpisodeNum result) { return TryParse(system, value, null, out result); }

        /// <summary>
        /// Import catches its own exceptions, so a failed parse returns false with result still
        /// holding a fresh instance whose numbers are all unset. result becomes null only if
        /// constructing the instance throws.
        /// </summary>
        public static bool TryParse(string systems, string value, string pattern, out EpisodeNum result)
        {
            bool returnCode = false;

            try
            {
                result = new EpisodeNum();
                returnCode = result.Import(systems, value, pattern);
            }
            catch (Exception)
            {
                result = null;
            }

            return returnCode;
        }
        #endregion

        /// <summary>
        /// Get the epiosde-num string representation in form of its own system
        /// </summary>
        /// <returns>Episode-num string representation</returns>
        public override string ToString() 
        { 
            // Passes a null system, which selects the default branch and returns the stored text,
            // not the numbers.
            return ToString(null, null);
        }

        /// <summary>
        /// Get the epiosde-num string representation in form of the requested system
        /// </summary>
        /// <returns>Episode-num string representation</returns>
        public string ToString(string system, string pattern = null)
        {
            string outputSystem;
            string outputValue;

            // system picks the rendering ("xmltv_ns", "onscreen" or "debug", case-insensitive).
            // Any other value, including null, returns the stored text. pattern is used only for
            // onscreen.
            ToString(system, pattern, out outputSystem, out outputValue);

            return outputValue;
        }

        /// <summary>
        /// Export the element in XmlElement format
        /// </summary>
        /// <param name="doc">Document in which the element will be exported</param>
        /// <returns>The exported element</returns>
        public XmlElement Export(XmlDocument doc) { return Export(doc, "", null); }

        /// <summary>
        /// Export the element in XmlElement format
        /// </summary>
        /// <param name="iDoc">Document in which the element will be exported</param>
        /// <returns>The exported element</returns>
        public XmlElement Export(XmlDocument iDoc, string system, string pattern = null) 
        {
            // The base export may yield null, in which case no text is written.
            XmlElement newElement = base.Export(iDoc);

            if (null != newElement)
            {
                string outputSystem;
                string outputValue;

                ToString(system, pattern, out outputSystem, out outputValue);
                // A rendering that is empty or whitespace drops the element entirely. Onscreen
                // output with no numbers set is empty, but xmltv_ns output always contains its two
                // dots, so xmltv_ns never drops the element here.
                if (string.IsNullOrWhiteSpace(outputValue)) { newElement = null; } else { newElement.InnerText = outputValue; }
            }

            return newElement; 
        }

        #region Private methods
        /// <summary>
        /// Reset default values
        /// </summary>
        private void ResetDefault()
        {
            // int.MinValue marks a number as unset. The import paths compare against it, and the
            // output and sanity checks skip it through their >0 and >=0 tests.
            mSeries = int.MinValue;
            mSeriesTotal = int.MinValue;
            mEpisode = int.MinValue;
            mEpisodeTotal = int.MinValue;
            mPart = int.MinValue;
            mPartTotal = int.MinValue;
        }
        #endregion

        #region "Import" / "To" private methods
        /// <summary>
        /// Chooses the output form and reports which system it used. A recognised system renders
        /// the stored numbers; anything else hands back the raw text with the element's own system
        /// attribute.
        /// </summary>
        private void ToString(string outputType, string pattern, out string OutputSystem, out string OutputValue)
        {
            // A null type becomes "", which falls through to the default branch. The comparison
            // lower-cases but does not trim, so " xmltv_ns" also lands in the default branch.
            if (null == outputType) { outputType = ""; }

            switch (outputType.ToLowerInvariant())
            {
                case "xmltv_ns":
                    OutputValue = ToString_xmltv_ns();
                    OutputSystem = "xmltv_ns";
                    break;

                case "onscreen":
                    OutputValue = ToString_onscreen(pattern);
                    OutputSystem = "onscreen";
                    break;

                // Joins the two renderings for inspection. Season 3, episode 5 gives "2.4. | S3
                // E5", using the default onscreen format.
                case "debug":
                    OutputValue = ToString_xmltv_ns();
                    OutputValue += " | ";
                    OutputValue += ToString_onscreen();
                    OutputSystem = "debug";
                    break;

                default:
                    OutputValue = base.Value;
                    OutputSystem = GetAttribute("system");
                    break;
            }
        }

        /// <summary>
        /// Splits a format such as "S'S1'/'St1'" into one regex fragment per kind (series, episode,
        /// parts) after checking tag order. Example: that format yields a series fragment of
        /// "s(?'S1'\d*)(/(?'St1'\d*)){0,1}" and empty episode and parts fragments. Ordering
        /// violations throw FormatException.
        /// </summary>
        private bool Import_fill_pattern_details(string format, out string SeriesPatternDetails, out string EpisodePatternDetails, out string PartsPatternDetails)
        {
            SeriesPatternDetails =""; EpisodePatternDetails ="";  PartsPatternDetails = "";

            // A tag is a quote, S, E or P, an optional t marking a total, one or more digits and a
            // closing quote. Examples are 'S1', 'Et0' and 'P1'.
            Regex subPartRegex = new Regex(@"(?<suppart>'[SEP](t){0,1}\d+')");
            MatchCollection splitedFormat = subPartRegex.Matches(format);

            // A format with no tags leaves all three fragments empty.
            if (0 < splitedFormat.Count)
            {
                // Store only one match per type
                Match seriesMatch = null, seriesTMatch = null, episodeMatch = null, episodeTMatch = null, partMatch = null, partTMatch = null;

                // Order all matches
                foreach (Match subMatch in splitedFormat)
                {
                    // The numeric group names are skipped. The named group "suppart" spans the
                    // whole tag and succeeds on every match, so each match is classified exactly
                    // once.
                    foreach (string groupName in subPartRegex.GetGroupNames())
                    {
                        // Capture match making reference
                        if ((!Regex.IsMatch(groupName, "^\\d+$")) && (subMatch.Groups[groupName].Success))
                        {
                            // "'St" is tested before "'S" because every series-total tag also
                            // starts with "'S"; the same holds for E and P. A later tag of the
                            // same kind overwrites an earlier one, so only the last of each kind
                            // is kept.
                            if (subMatch.Value.StartsWith("'St")) { seriesTMatch = subMatch; }
                            else if (subMatch.Value.StartsWith("'S")) { seriesMatch = subMatch; }
                            else if (subMatch.Value.StartsWith("'Et")) { episodeTMatch = subMatch; }
                            else if (subMatch.Value.StartsWith("'E")) { episodeMatch = subMatch; }
                            else if (subMatch.Value.StartsWith("'Pt")) { partTMatch = subMatch; }
                            else if (subMatch.Value.StartsWith("'P")) { partMatch = subMatch; }
                        }
                    }
                }

                // Check match order
                if ((null != seriesTMatch) && (null != seriesMatch))
                {
                    // A total must come after its number. "'St1'/'S1'" is rejected.
                    if (seriesTMatch.Index < seriesMatch.Index)         { throw new FormatException(string.Format("'St' is defined befor 'S'")); }
                    // These checks forbid any other tag between a number and its total. As a
                    // result, the text before the total tag holds only literal characters.
                    if ((null != episodeMatch)  && (episodeMatch.Index  > seriesMatch.Index) && (episodeMatch.Index < seriesTMatch.Index))     { throw new FormatException(string.Format("'E' seen between 'S' and 'St'")); }
                    if ((null != episodeTMatch) && (episodeTMatch.Index > seriesMatch.Index) && (episodeTMatch.Index < seriesTMatch.Index))    { throw new FormatException(string.Format("'Et' seen between 'S' and 'St'")); }
                    if ((null != partMatch)     && (partMatch.Index     > seriesMatch.Index) && (partMatch.Index < seriesTMatch.Index))         { throw new FormatException(string.Format("'P' seen between 'S' and 'St'")); }
                    if ((null != partTMatch)    && (partTMatch.Index    > seriesMatch.Index) && (partTMatch.Index < seriesTMatch.Index))        { throw new FormatException(string.Format("'Pt' seen between 'S' and 'St'")); }
                }

                if ((null != episodeTMatch) && (null != episodeMatch))
                {
                    // The same ordering rules are applied to the episode pair.
                    if (episodeTMatch.Index < episodeMatch.Index)       { throw new FormatException(string.Format("'Et' is defined befor 'E'")); }
                    if ((null != seriesMatch)       && (seriesMatch.Index   > episodeMatch.Index)   && (seriesMatch.Index < episodeTMatch.Index))     { throw new FormatException(string.Format("'S' seen between 'E' and 'Et'")); }
                    if ((null != seriesTMatch)      && (seriesTMatch.Index  > episodeMatch.Index)   && (seriesTMatch.Index < episodeTMatch.Index))    { throw new FormatException(string.Format("'St' seen between 'E' and 'Et'")); }
                    if ((null != partMatch)         && (partMatch.Index     > episodeMatch.Index)   && (partMatch.Index < episodeTMatch.Index))       { throw new FormatException(string.Format("'P' seen between 'E' and 'Et'")); }
                    if ((null != partTMatch)        && (partTMatch.Index    > episodeMatch.Index)   && (partTMatch.Index < episodeTMatch.Index))      { throw new FormatException(string.Format("'Pt' seen between 'E' and 'Et'")); }
                }

                if ((null != partTMatch) && (null != partMatch))
                {
                    // The same ordering rules are applied to the part pair.
                    if (partTMatch.Index < partMatch.Index)         { throw new FormatException(string.Format("'Pt' is defined befor 'P'")); }
                    if ((null != seriesMatch)   && (seriesMatch.Index   > partMatch.Index) && (seriesMatch.Index < partTMatch.Index))       { throw new FormatException(string.Format("'S' seen between 'P' and 'Pt'")); }
                    if ((null != seriesTMatch)  && (seriesTMatch.Index  > partMatch.Index) && (seriesTMatch.Index < partTMatch.Index))      { throw new FormatException(string.Format("'St' seen between 'P' and 'Pt'")); }
                    if ((null != episodeMatch)  && (episodeMatch.Index  > partMatch.Index) && (episodeMatch.Index < partTMatch.Index))      { throw new FormatException(string.Format("'E' seen between 'P' and 'Pt'")); }
                    if ((null != episodeTMatch) && (episodeTMatch.Index > partMatch.Index) && (episodeTMatch.Index < partTMatch.Index))     { throw new FormatException(string.Format("'Et' seen between 'P' and 'Pt'")); }
                }

                // Build sorted list
                List<Match> MatchList = new List<Match>();
                // The list is built in kind order and then sorted by position, so prefixes are cut
                // in the order the tags appear in the format.
                if (null != seriesMatch)    { MatchList.Add(seriesMatch); }
                if (null != seriesTMatch)   { MatchList.Add(seriesTMatch); }
                if (null != episodeMatch)   { MatchList.Add(episodeMatch); }
                if (null != episodeTMatch)  { MatchList.Add(episodeTMatch); }
                if (null != partMatch)      { MatchList.Add(partMatch); }
                if (null != partTMatch)     { MatchList.Add(partTMatch); }

                MatchList.Sort((a, b) => a.Index.CompareTo(b.Index));

                // Start filling pattern detail 
                int lastIdx = 0;
                foreach (Match m in MatchList)
                {
                    // The prefix is the literal text between the end of the previous tag and the
                    // start of this one. The first prefix starts at index 0.
                    string entryMatch = format.Substring(lastIdx, m.Index - lastIdx);
                    entryMatch = entryMatch.ToLowerInvariant();
                    // The prefix is lower-cased and each space becomes \s*, so "S 'S1'" accepts
                    // "s3" and "s   3". Other characters are not escaped in this method.
                    entryMatch = entryMatch.Replace(" ", "\\s*");
                    // The tag text itself becomes the group name, so 'S1' turns into the named
                    // group (?'S1'\d*). Because \d* may match nothing, a group can succeed with
                    // empty text.
                    entryMatch = entryMatch + "(?" + m.Value + "\\d*)";

                    if (m.Value.StartsWith("'St"))
                    {
                        // Total fragments are wrapped as optional, so text lacking a total still
                        // matches the fragment.
                        SeriesPatternDetails += "(" + entryMatch + "){0,1}";
                    }
                    else if (m.Value.StartsWith("'S"))
                    {
                        SeriesPatternDetails += entryMatch;
                    }
                    else if (m.Value.StartsWith("'Et"))
                    {
                        EpisodePatternDetails += "(" + entryMatch + "){0,1}";
                    }
                    else if (m.Value.StartsWith("'E"))
                    {
                        EpisodePatternDetails += entryMatch;
                    }
                    else if (m.Value.StartsWith("'Pt"))
                    {
                        PartsPatternDetails += "(" + entryMatch + "){0,1}";
                    }
                    else if (m.Value.StartsWith("'P"))
                    {
                        PartsPatternDetails += entryMatch;
                    }
                    else
                    {
                        continue;
                    }

                    // Text after the last tag is never appended to any fragment.
                    lastIdx = m.Index + m.Value.Length;
                }
            }

            // Returns true whether or not any tag was found. Failures show up only as the
            // FormatException thrown above.
            return true;
        }

        /// <summary>
        /// Fill pattern details and tell whether the format holds any subpart tag
        /// </summary>
        private bool Import_has_pattern_details(string format, out string SeriesPatternDetails, out string EpisodePatternDetails, out string PartsPatternDetails)
        {
            // The three fragments are filled as a side effect, and this call may throw
            // FormatException on a misordered format.
            Import_fill_pattern_details(format, out SeriesPatternDetails, out EpisodePatternDetails, out PartsPatternDetails);

            // The result is true when the format contains at least one tag.
            return new Regex(@"(?<suppart>'[SEP](t){0,1}\d+')").IsMatch(format);
        }

        /// <summary>
        /// Turns an onscreen format into one regex for the whole value. "S'S1' E'E1'" yields
        /// S\s*((?'S1'\d*))\s*\s*E\s*((?'E1'\d*))\s*. Matched against "S2 E5", that regex captures
        /// S1=2 and E1=5. The result is false only when the format has no tag, and unlike
        /// Import_fill_pattern_details no ordering checks are made.
        /// </summary>
        private bool Import_fill_pattern_details_from_format(string format, out string pattern)
        {
            bool patternUpdated = false;
            pattern = "";
            Regex subPartRegex = new Regex(@"(?<suppart>'[SEP](t){0,1}\d+')");
            MatchCollection splitedFormat = subPartRegex.Matches(format);

            if (0 < splitedFormat.Count)
            {
                // Store only one match per type
                Match seriesMatch = null, seriesTMatch = null, episodeMatch = null, episodeTMatch = null, partMatch = null, partTMatch = null;

                // Order all matches
                foreach (Match subMatch in splitedFormat)
                {
                    foreach (string groupName in subPartRegex.GetGroupNames())
                    {
                        // Capture match making reference
                        if ((!Regex.IsMatch(groupName, "^\\d+$")) && (subMatch.Groups[groupName].Success))
                        {
                            // Classification works as in Import_fill_pattern_details. Total
                            // prefixes are tested first, and the last tag of each kind wins.
                            if (subMatch.Value.StartsWith("'St")) { seriesTMatch = subMatch; }
                            else if (subMatch.Value.StartsWith("'S")) { seriesMatch = subMatch; }
                            else if (subMatch.Value.StartsWith("'Et")) { episodeTMatch = subMatch; }
                            else if (subMatch.Value.StartsWith("'E")) { episodeMatch = subMatch; }
                            else if (subMatch.Value.StartsWith("'Pt")) { partTMatch = subMatch; }
                            else if (subMatch.Value.StartsWith("'P")) { partMatch = subMatch; }
                        }
                    }
                }

                // Build sorted list
                List<Match> MatchList = new List<Match>();
                if (null != seriesMatch) { MatchList.Add(seriesMatch); }
                if (null != seriesTMatch) { MatchList.Add(seriesTMatch); }
                if (null != episodeMatch) { MatchList.Add(episodeMatch); }
                if (null != episodeTMatch) { MatchList.Add(episodeTMatch); }
                if (null != partMatch) { MatchList.Add(partMatch); }
                if (null != partTMatch) { MatchList.Add(partTMatch); }

                // Tags are processed in their order within the format, regardless of kind.
                MatchList.Sort((a, b) => a.Index.CompareTo(b.Index));

                // Start filling pattern detail 
                int lastIdx = 0;
                for (int i = 0; i < MatchList.Count; i++)
                {
                    Match m = MatchList[i];

                    //  Extract prefix
                    string entryMatch = format.Substring(lastIdx, m.Index - lastIdx);
                    //          Escape escapable char
                    char[] charSet = { '\\', '*', '+', '?', '|', '{', '}', '[', ']', '(', ')', '^', '$', '.', '#' };
                    // The backslash is escaped first so that backslashes added for the later
                    // characters are not doubled. Quotes, slashes, letters and spaces stay
                    // literal.
                    foreach (char escapable in charSet)
                    {
                        entryMatch = entryMatch.Replace(escapable.ToString(), "\\" + escapable.ToString());
                    }

                    //          Remove all multiple space/characters
                    entryMatch = Regex.Replace(entryMatch, "\\s+", " ");
                    //          Replace all space by \s*
                    entryMatch = entryMatch.Replace(" ", "\\s*");
                    //          Add tag
                    entryMatch = entryMatch + @"\s*((?" + m.Value + @"\d*)";

                    // Only the last tag receives the trailing literal text, placed inside its
                    // group. Text following any other tag becomes the next tag's prefix instead.
                    if (((MatchList.Count - 1) == i) )
                    {                         
                        // The suffix is everything after the last tag. It is escaped and
                        // normalised in the same way as the prefixes.
                        string entrySuffix = format.Substring(m.Index + m.Value.Length, format.Length - (m.Index + m.Value.Length));
                        //          Escape escapable char
                        foreach (char escapable in charSet)
                        {
                            entrySuffix = entrySuffix.Replace(escapable.ToString(), "\\" + escapable.ToString());
                        }
                        //          Remove all multiple space/characters
                        entrySuffix = Regex.Replace(entrySuffix, "\\s+", " ");
                        //          Replace all space by \s*
                        entrySuffix = entrySuffix.Replace(" ", "\\s*");
                        //          Add suffix
                        entryMatch = entryMatch + entrySuffix;
                    }

                    // Closes the group opened after the prefix and allows trailing whitespace
                    // before the next part.
                    entryMatch = entryMatch + @")\s*";

                    if (m.Value.StartsWith("'St"))
                    {
                        // Totals are optional. "/'St1'" becomes (/\s*((?'St1'\d*))\s*){0,1}, so
                        // "S2" still matches when the format also names a total.
                        pattern += "(" + entryMatch + "){0,1}";
                    }
                    else if (m.Value.StartsWith("'S"))
                    {
                        pattern += entryMatch;
                    }
                    else if (m.Value.StartsWith("'Et"))
                    {
                        pattern += "(" + entryMatch + "){0,1}";
                    }
                    else if (m.Value.StartsWith("'E"))
                    {
                        pattern += entryMatch;
                    }
                    else if (m.Value.StartsWith("'Pt"))
                    {
                        pattern += "(" + entryMatch + "){0,1}";
                    }
                    else if (m.Value.StartsWith("'P"))
                    {
                        pattern += entryMatch;
                    }
                    else
                    {
                        continue;
                    }

                    lastIdx = m.Index + m.Value.Length;
                }

                // Reaching here means at least one tag was found, even if every prefix was empty.
                patternUpdated = true;
            }

            return patternUpdated;
        }

        /// <summary>
        /// Parse value according to a provided input format ("'S'", "'St'", "'E'", "'Et'", "'P'" or "'Pt'" will be parsed)
        /// </summary>
        /// <param name="value">Value to parse</param>
        /// <param name="format">Input format</param>
        private void Import_Pattern_update(string value, string format)
        {
            string pattern;

            // A format with no tags parses nothing and raises nothing, so the surrounding Import
            // still reports success.
            if (Import_fill_pattern_details_from_format(format, out pattern))
            {
                Import_Pattern_match(value, pattern);
            }
        }

        /// <summary>
        /// Despite its name, inputSystem is the value text. The three regexes use named groups such
        /// as 'S1'; each is run over the whole text and every captured number is stored, with
        /// conflicting repeats rejected.
        /// </summary>
        private void Import_Pattern_update(string inputSystem, string SeriesTagPattern, string EpisodeTagPattern, string PartsTagPattern)
        {
            // Regex testing
            var regexResults = new Dictionary<string, Regex>();
            var matchings = new Dictionary<string, MatchCollection>();

            // These regexes are built without IgnoreCase, unlike in Import_Pattern_match, so with
            // the default patterns "s3" does not match the series regex.
            regexResults.Add("series",  new Regex(SeriesTagPattern));
            regexResults.Add("episode", new Regex(EpisodeTagPattern));
            regexResults.Add("parts",   new Regex(PartsTagPattern));

            // Each regex scans the whole value on its own and may match at several places.
            matchings.Add("series",     regexResults["series"].Matches(inputSystem));
            matchings.Add("episode",    regexResults["episode"].Matches(inputSystem));
            matchings.Add("parts",      regexResults["parts"].Matches(inputSystem));

            // check for matching
            bool foundMatching = false;
            foreach (KeyValuePair<string, MatchCollection> SubMatch in matchings)
            {
                if (SubMatch.Value.Count > 0)
                {
                    // We found a matching somewhere
                    foundMatching = true;
                    break;
                }
            }
            // This throws only when none of the three regexes matched. A bare S, E or P with no
            // digits still counts as a match; its empty group then fails int.TryParse below and
            // stores nothing.
            if (false == foundMatching) { throw new ArgumentException(string.Format("Could not find any subpart during parsing episode-num \"{0}\"", inputSystem)); }

            // Seek for all results
            //  Loop for type of matching
            foreach (KeyValuePair<string, MatchCollection> SubMatch in matchings)
            {
                //  Loop for all subpart in input format
                foreach (Match m in SubMatch.Value)
                {
                    //  Loop for any regex group identified during pattern matching
                    foreach (string groupName in regexResults[SubMatch.Key].GetGroupNames())
                    {
                        //  Ignore group name is generic "\d+" without context either if not matching
                        if ((m.Groups[groupName].Success) &&
                            (!Regex.IsMatch(groupName, "^\\d+$")))
                        {
                            //  Make sure we have matched any of our expected subgroup
                            Match subGroup = Regex.Match(groupName, @"^(?<type>[SEP](t){0,1})(?<base>\d+)$");
                            // Every named group must be S, St, E, Et, P or Pt followed by base
                            // digits. Any other name makes the pattern unusable and raises
                            // FormatException.
                            if (!subGroup.Success) { throw new FormatException(string.Format("Unsupported named regex group ('{0}') in episode-num parsing", groupName)); }

                            // We have a matching to treat, convert nomenclature
                            int currentValue;

                            // The base digits say what the first item is numbered in the text. The
                            // stored value is the text value plus 1 minus the base, so with 'S0'
                            // the text "S0" stores 1, and with 'S1' the text "S1" also stores 1.
                            int baseValue = int.Parse(subGroup.Groups["base"].Value);
                            switch (subGroup.Groups["type"].Value)
                            {
                                case "S":               //  Serie
                                    // Empty or oversized digit text fails TryParse, and that match
                                    // is ignored for this field.
                                    if (int.TryParse(m.Groups[groupName].Value, out currentValue))
                                    {
                                        currentValue += 1 - baseValue;

                                        // The first value seen is kept. A later match must agree,
                                        // so "S2 S2" is accepted while "S2 S3" throws
                                        // ArgumentException.
                                        if ((int.MinValue == mSeries) ||
                                            (currentValue == mSeries))
                                        {
                                            mSeries = currentValue;
                                        }
                                        else
                                        {
                                            throw new ArgumentException(string.Format("Different series detected during parsing episode-num \"{0}\"", inputSystem));
                                        }
                                    }
                                    break;
                                case "St":              //  Serie Total
                                    // The same rule applies to each of the following kinds: shift
                                    // by the base, then accept the value only if the field is
                                    // unset or equal.
                                    if (int.TryParse(m.Groups[groupName].Value, out currentValue))
                                    {
                                        currentValue += 1 - baseValue;

                                        if ((int.MinValue == mSeriesTotal) ||
                                            (currentValue == mSeriesTotal))
                                        {
                                            mSeriesTotal = currentValue;
                                        }
                                        else
                                        {
                                            throw new ArgumentException(string.Format("Different series total detected during parsing episode-num \"{0}\"", inputSystem));
                                        }
                                    }
                                    break;
                                case "E":               //  Episode
                                    if (int.TryParse(m.Groups[groupName].Value, out currentValue))
                                    {
                                        currentValue += 1 - baseValue;

                                        if ((int.MinValue == mEpisode) ||
                                            (currentValue == mEpisode))
                                        {
                                            mEpisode = currentValue;
                                        }
                                        else
                                        {
                                            throw new ArgumentException(string.Format("Different episodes detected during parsing episode-num \"{0}\"", inputSystem));
                                        }
                                    }
                                    break;
                                case "Et":              //  Episode Total
                                    if (int.TryParse(m.Groups[groupName].Value, out currentValue))
                                    {
                                        currentValue += 1 - baseValue;

                                        if ((int.MinValue == mEpisodeTotal) ||
                                            (currentValue == mEpisodeTotal))
                                        {
                                            mEpisodeTotal = currentValue;
                                        }
                                        else
                                        {
                                            throw new ArgumentException(string.Format("Different episodes total detected during parsing episode-num \"{0}\"", inputSystem));
                                        }
                                    }
                                    break;
                                case "P":               //  Part
                                    if (int.TryParse(m.Groups[groupName].Value, out currentValue))
                                    {
                                        currentValue += 1 - baseValue;

                                        if ((int.MinValue == mPart) ||
                                            (currentValue == mPart))
                                        {
                                            mPart = currentValue;
                                        }
                                        else
                                        {
                                            throw new ArgumentException(string.Format("Different parts detected during parsing episode-num \"{0}\"", inputSystem));
                                        }
                                    }
                                    break;
                                case "Pt":              //  Part Total
                                    if (int.TryParse(m.Groups[groupName].Value, out currentValue))
                                    {
                                        currentValue += 1 - baseValue;

                                        if ((int.MinValue == mPartTotal) ||
                                            (currentValue == mPartTotal))
                                        {
                                            mPartTotal = currentValue;
                                        }
                                        else
                                        {
                                            throw new ArgumentException(string.Format("Different parts total detected during parsing episode-num \"{0}\"", inputSystem));
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            //  At last, treat patteren sanity
            Import_session_sanity_check(inputSystem);
        }

        /// <summary>
        /// Parse value with a single pattern holding named subpart groups
        /// </summary>
        /// <param name="inputSystem">Value to parse</param>
        /// <param name="pattern">Regex pattern</param>
        private void Import_Pattern_match(string inputSystem, string pattern)
        {
            // Matching ignores case here, so a format built from "S'S1'" also reads "s4".
            Regex patternRegex = new Regex(pattern, RegexOptions.IgnoreCase);
            MatchCollection matches = patternRegex.Matches(inputSystem);
            // A value the format regex cannot match anywhere is rejected with ArgumentException,
            // which Import turns into a false result.
            if (0 >= matches.Count) { throw new ArgumentException(string.Format("Could not find pattern during parsing episode-num \"{0}\"", inputSystem)); }

            // Every non-overlapping match is processed, so a number repeated in the text must
            // agree with itself.
            foreach (Match m in matches)
            {
                foreach (string groupName in patternRegex.GetGroupNames())
                {
                    //  Ignore group name is generic "\d+" without context either if not matching
                    if ((m.Groups[groupName].Success) && (!Regex.IsMatch(groupName, "^\\d+$")))
                    {
                        //  Make sure we have matched any of our expected subgroup
                        Match subGroup = Regex.Match(groupName, @"^(?<type>[SEP](t){0,1})(?<base>\d+)$");
                        if (!subGroup.Success) { throw new FormatException(string.Format("Unsupported named regex group ('{0}') in episode-num parsing", groupName)); }

                        int baseValue = int.Parse(subGroup.Groups["base"].Value);
                        int currentValue;
                        if (int.TryParse(m.Groups[groupName].Value, out currentValue))
                        {
                            // The same base conversion is used as in Import_Pattern_update. With
                            // (?'E0'...) the text "E0" stores episode 1.
                            Import_store_value(subGroup.Groups["type"].Value, currentValue + 1 - baseValue, inputSystem);
                        }
                    }
                }
            }

            //  At last, treat patteren sanity
            Import_session_sanity_check(inputSystem);
        }

        /// <summary>
        /// Maps a tag kind to its field. The name passed along appears only in the conflict
        /// message.
        /// </summary>
        private void Import_store_value(string type, int currentValue, string inputSystem)
        {
            switch (type)
            {
                case "S":   Import_store_value(ref mSeries, currentValue, "series", inputSystem); break;
                case "St":  Import_store_value(ref mSeriesTotal, currentValue, "series total", inputSystem); break;
                case "E":   Import_store_value(ref mEpisode, currentValue, "episodes", inputSystem); break;
                case "Et":  Import_store_value(ref mEpisodeTotal, currentValue, "episodes total", inputSystem); break;
                case "P":   Import_store_value(ref mPart, currentValue, "parts", inputSystem); break;
                case "Pt":  Import_store_value(ref mPartTotal, currentValue, "parts total", inputSystem); break;
            }
        }

        /// <summary>
        /// The shared acceptance rule: an unset field takes the value, an equal value is allowed
        /// again, and any other value throws ArgumentException naming the kind.
        /// </summary>
        private static void Import_store_value(ref int storedValue, int currentValue, string subPartName, string inputSystem)
        {
            if ((int.MinValue == storedValue) || (currentValue == storedValue))
            {
                storedValue = currentValue;
            }
            else
            {
                throw new ArgumentException(string.Format("Different {0} detected during parsing episode-num \"{1}\"", subPartName, inputSystem));
            }
        }

        /// <summary>
        /// Rejects a number above its total. It applies only when both are set, because the
        /// int.MinValue sentinel fails the &gt;= 0 tests. Episode 12 of 12 passes; episode 13 of 12
        /// throws ArgumentException.
        /// </summary>
        private void Import_session_sanity_check(string inputSystem)
        {
            //  First check
            //      Make sure serie is lower than serie total if present
            if ((0 <= mSeriesTotal) && (0 <= mSeries) && (mSeries > mSeriesTotal)) { throw new ArgumentException(string.Format("\"{0}\" is invalid, serie number ({1}) > series ({2})", inputSystem, mSeries, mSeriesTotal)) ; }
            //      Make sure episode is lower than episode total if present
            if ((0 <= mEpisodeTotal) && (0 <= mEpisode) && (mEpisode > mEpisodeTotal))  { throw new ArgumentException(string.Format("\"{0}\" is invalid, episode number ({1}) > episode ({2})", inputSystem, mEpisode, mEpisodeTotal)); }
            //      Make sure part is lower than part total if present
            if ((0 <= mPartTotal) && (0 <= mPart) && (mPart > mPartTotal))              { throw new ArgumentException(string.Format("\"{0}\" is invalid, part number ({1}) > parts ({2})", inputSystem, mPart, mPartTotal)); }
        }

        /// <summary>
        /// Reads "season/total.episode/total.part/total". Season, episode and part are zero-based
        /// in the text; totals are plain counts.
        /// </summary>
        private void Import_xmltv_ns(string value)
        {
            // Exactly two dots are required. Each field and each "/total" may be empty, so ".."
            // and "1.2." both match but "1.2" does not.
            string pattern = @"^(\d*)(?:/(\d*)){0,1}\.(\d*)(?:/(\d*)){0,1}\.(\d*)(?:/(\d*)){0,1}$";
            // Spaces are removed before matching, so "1 . 2 ." is read as "1.2.".
            Match match = Regex.Match(value.Replace(" ", ""), pattern);
            if (!match.Success)
            {
                // On a mismatch the system attribute is switched to "onscreen" before throwing,
                // and that new value stays on the element after the caller catches the exception.
                SetAttribute("system", "onscreen");
                throw new ArgumentException(string.Format("\"{0}\" is not a valid xmlt_ns value", value));
            }

            //  Reset for sanity
            mSeries =       int.MinValue;
            mSeriesTotal =  int.MinValue;
            mEpisode =      int.MinValue;
            mEpisodeTotal = int.MinValue;
            mPart =         int.MinValue;
            mPartTotal =    int.MinValue;

            //  Parse season
            if (!int.TryParse(match.Groups[1].Value, out mSeries))          { mSeries = int.MinValue; }     else { mSeries++; }
            // int.TryParse writes 0 to its out argument when it fails, so each failing branch puts
            // int.MinValue back. Season, episode and part are incremented to one-based; totals are
            // kept as written. "2/5.9/10.0/2" stores season 3 of 5, episode 10 of 10 and part 1 of
            // 2.
            if (!int.TryParse(match.Groups[2].Value, out mSeriesTotal))     { mSeriesTotal = int.MinValue; };
            //  Parse episode
            if (!int.TryParse(match.Groups[3].Value, out mEpisode))         { mEpisode = int.MinValue; }    else { mEpisode++; };
            if (!int.TryParse(match.Groups[4].Value, out mEpisodeTotal))    { mEpisodeTotal = int.MinValue; };
            //  Parse part
            if (!int.TryParse(match.Groups[5].Value, out mPart))            { mPart = int.MinValue; }       else { mPart++; };
            if (!int.TryParse(match.Groups[6].Value, out mPartTotal))       { mPartTotal = int.MinValue; };

            // The check runs on the one-based numbers. "5/5.." gives season 6 of 5 and is
            // rejected, while "4/5.." is accepted.
            Import_session_sanity_check(value);
        }

        /// <summary>
        /// Writes the numbers back in xmltv_ns form, turning the one-based numbers into zero-based
        /// text. Season 3 with episode 10 of 12 gives "2.9/12.".
        /// </summary>
        private string ToString_xmltv_ns()
        {
            string value = "";
            // Only positive values are written, so unset fields and zeros are both left out.
            if (0 < mSeries)        { value += (mSeries - 1).ToString(); }
            if (0 < mSeriesTotal)   { value += "/" + mSeriesTotal.ToString(); }
            // The dots are written unconditionally, so a value with nothing set renders as "..".
            value += ".";
            if (0 < mEpisode)       { value += (mEpisode - 1).ToString(); }
            if (0 < mEpisodeTotal)  { value += "/" + mEpisodeTotal.ToString(); }
            value += ".";
            if (0 < mPart)          { value += (mPart - 1).ToString(); }
            if (0 < mPartTotal)     { value += "/" + mPartTotal.ToString(); }

            return value;
        }

        /// <summary>
        /// Renders the numbers by substituting them into a format's tags. With the default format,
        /// season 2 and episode 5 of 12, with no season total or parts, gives "S2 E5/12".
        /// </summary>
        private string ToString_onscreen(string format = null)
        {
            string valueOut = "";

            //  Default format
            if (string.IsNullOrEmpty(format)) { format = "S'S1'/'St1' E'E1'/'Et1' P'P1'/'Pt1'"; }

            //  Split %X%
            Regex subPartRegex = new Regex(@"(?<suppart>'[SEP](t){0,1}\d+')");
            MatchCollection splitedFormat = subPartRegex.Matches(format);

            // A format with no tags produces an empty string.
            if (0 < splitedFormat.Count)
            {
                int lastIdx = 0;

                //  Suborder output
                List<Match> MatchList = splitedFormat.Cast<Match>().Select(MatchOrder => MatchOrder).ToList();
                // The tags are substituted in the order they appear in the format.
                MatchList.Sort((a, b) => a.Index.CompareTo(b.Index));

                //  Replace matching tag with value
                foreach (Match m in MatchList)
                {
                    //  Extract prefix
                    string entryMatch = format.Substring(lastIdx, m.Index - lastIdx);
                    //  Check subpart tag
                    foreach (string groupName in subPartRegex.GetGroupNames())
                    {
                        //  Ignore generics 
                        if ((!Regex.IsMatch(groupName, "^\\d+$")) && (m.Groups[groupName].Success))
                        {
                            // The literal text before a tag is written only together with that
                            // tag's value. When the field is unset, both the prefix and the number
                            // are dropped, as with "/" before an unset total.
                            if (m.Value.StartsWith("'St"))
                            {
                                if (0 <= mSeriesTotal)
                                {
                                    // Stripping the quotes and the kind letters leaves the base
                                    // digits of the tag.
                                    string digit = m.Value.Replace("'", "").Replace("St", "");
                                    // The output is the stored value minus 1 plus the base. With
                                    // season 3, 'S1' prints 3 and 'S0' prints 2.
                                    valueOut += entryMatch + (mSeriesTotal - (1 - int.Parse(digit))).ToString();
                                }
                            }
                            else if (m.Value.StartsWith("'S"))
                            {
                                if (0 <= mSeries)
                                {
                                    string digit = m.Value.Replace("'", "").Replace("S", "");
                                    valueOut += entryMatch + (mSeries - (1 - int.Parse(digit))).ToString();
                                }
                            }
                            else if (m.Value.StartsWith("'Et"))
                            {
                                if (0 <= mEpisodeTotal)
                                {
                                    string digit = m.Value.Replace("'", "").Replace("Et", "");
                                    valueOut += entryMatch + (mEpisodeTotal - (1 - int.Parse(digit))).ToString();
                                }
                            }
                            else if (m.Value.StartsWith("'E"))
                            {
                                if (0 <= mEpisode)
                                {
                                    string digit = m.Value.Replace("'", "").Replace("E", "");
                                    valueOut += entryMatch + (mEpisode - (1 - int.Parse(digit))).ToString();
                                }
                            }
                            else if (m.Value.StartsWith("'Pt"))
                            {
                                if (0 <= mPartTotal)
                                {
                                    string digit = m.Value.Replace("'", "").Replace("Pt", "");
                                    valueOut += entryMatch + (mPartTotal - (1 - int.Parse(digit))).ToString();
                                }
                            }
                            else if (m.Value.StartsWith("'P"))
                            {
                                if (0 <= mPart)
                                {
                                    string digit = m.Value.Replace("'", "").Replace("P", "");
                                    valueOut += entryMatch + (mPart - (1 - int.Parse(digit))).ToString();
                                }
                            }
                        }
                    }

                    // The index advances even when the tag was skipped, so a skipped tag's prefix
                    // is lost rather than carried into the next tag.
                    lastIdx = m.Index + m.Value.Length;
                }

                //  Trim
                valueOut = valueOut.Trim();
            }

            // Text after the last tag is never added. The trim removes the leading space left when
            // earlier tags were skipped.
            return valueOut;
        }

        /// <summary>
        /// With a pattern, the value is parsed through a single regex built from that format.
        /// Without one, three fixed case-sensitive regexes are used, reading "S", "E" and "P" each
        /// followed by optional digits and an optional "/total", with base 1.
        /// </summary>
        private void Import_onscreen(string value, string pattern = null)
        {
            if (!string.IsNullOrEmpty(pattern))
            {
                //  Use provided pattern to extract value faster of if some needed value are catched using auto detection
                Import_Pattern_update(value, pattern);
            }
            else
            {
                //  Use default pattern, if a default is provided
                Import_Pattern_update(value, @"S\s*(?'S1'\d*)(\s*/\s*(?'St1'\d*)){0,1}", @"E\s*(?'E1'\d*)(\s*/\s*(?'Et1'\d*)){0,1}", @"P\s*(?'P1'\d*)(\s*/\s*(?'Pt1'\d*)){0,1}");
            }
        }

        /// <summary>
        /// Chooses the parser from the system after trimming and lower-casing it, so " XMLTV_NS "
        /// is read as xmltv_ns.
        /// </summary>
        private void Import_value(string system, string value, string pattern = null)
        {
            // A null system, or any other system, has no branch, so nothing is parsed and no
            // exception is raised.
            switch (((null != system) ? system.Trim().ToLowerInvariant() : ""))
            {
                case "xmltv_ns":
                    Import_xmltv_ns(value);
                    break;
                // The pattern is passed on only for onscreen; the xmltv_ns parser ignores it.
                case "onscreen":
                    Import_onscreen(value, pattern);
                    break;
            }
        }
        #endregion
    }
}
