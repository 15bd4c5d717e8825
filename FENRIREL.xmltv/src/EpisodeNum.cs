/*
 * Holds one episode position as six integers (series, series total, episode, episode total, part,
 * part total) next to the raw text and the single attribute inherited through BaseXmltv_Super, and
 * converts between them. Text comes in through the constructors, Import, the Value and System
 * setters, Parse and TryParse. ConvertToSeries picks a parser from the lowercased attribute value:
 * a fixed-pattern parser (ConvertToSeriesByNsSystem) or a template-driven one
 * (ConvertToSeriesByDotSystem, optionally via ConvertXmltv_nsToSeriesString and
 * ConvertToSeriesByPattern). Both parsers end in ValidationCheckSeries. Output runs back through
 * ConvertToSystemAndValue into Value, ToString and Export. Setting any number discards the stored
 * raw text, so later output is rebuilt from the numbers rather than echoed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace FENRIREL.xmltv {
    /// <summary>
    /// The six numbers live in this class, while the raw text (base.Value) and the attribute read
    /// by the System property live in the base class. Most members keep the two in step: a parse
    /// rewrites the numbers from the text, and a number setter clears the text.
    /// </summary>
    public class EpisodeNum : BaseXmltv_Super {
        /// <summary>
        /// int.MinValue is the "unset" marker for every field. Every reader in the class tests
        /// against it or checks for a non-negative or positive value, so a real value of
        /// int.MinValue cannot be told apart from "not present".
        /// </summary>
        int Series_ = int.MinValue, SeriesTotal_ = int.MinValue, Episode_ = int.MinValue, EpisodeTotal_ = int.MinValue, Part_ = int.MinValue, PartTotal_ = int.MinValue;
        public int Series {
            get {
                return Series_;
            }
            set {
                // Clearing the raw text before storing the number means the Value getter and the
                // fall-through branch of ConvertToSystemAndValue no longer return stale text. The
                // System setter also stops re-parsing, because base.Value is now null. The other
                // five setters follow the same rule.
                base.Value = null;
                this.Series_ = value;
            }
        }


        public int SeriesTotal {
            get {
                return SeriesTotal_;
            }
            set {
                base.Value = null;
                this.SeriesTotal_ = value;
            }
        }


        public int Episode {
            get {
                return Episode_;
            }
            set {
                base.Value = null;
                this.Episode_ = value;
            }
        }


        public int EpisodeTotal {
            get {
                return EpisodeTotal_;
            }
            set {
                base.Value = null;
                this.EpisodeTotal_ = value;
            }
        }


        public int Part {
            get {
                return Part_;
            }
            set {
                base.Value = null;
                this.Part_ = value;
            }
        }


        public int PartTotal {
            get {
                return PartTotal_;
            }
            set {
                base.Value = null;
                this.PartTotal_ = value;
            }
        }


        /// <summary>
        /// Fraction of the six fields that are set, counting every field not equal to int.MinValue.
        /// For example, Series, Episode and EpisodeTotal set with the rest unset gives 3 / 6 = 0.5.
        /// All unset gives 0 and all set gives 1.
        /// </summary>
        public float SubPartsRatio {
            get {
                float counter = 0;

                if (int.MinValue != this.Series) {
                    counter++;
                }
                if (int.MinValue != this.SeriesTotal) {
                    counter++;
                }
                if (int.MinValue != this.Episode) {
                    counter++;
                }
                if (int.MinValue != this.EpisodeTotal) {
                    counter++;
                }
                if (int.MinValue != this.Part) {
                    counter++;
                }
                if (int.MinValue != this.PartTotal) {
                    counter++;
                }

                // The division is done in double and then narrowed to float, so the result is one
                // of the seven values 0, 1/6, ... , 1.
                return (float)(counter / 6d);
            }
        }


        /// <summary>
        /// Hides the base Value. Reads are rendered from the numbers, and writes store raw text and
        /// re-parse it.
        /// </summary>
        public string Value {
            get {
                string system, value;

                // A null system and null pattern send ConvertToSystemAndValue to its default
                // system string. The result is rendered from the numbers or falls back to
                // base.Value, depending on which branch that default selects.
                ConvertToSystemAndValue(null, null, out system, out value);

                return value;
            }
            set {
                // The raw text is stored first, so it survives even if Import then fails and
                // clears the numbers.
                base.Value = value;

                // Re-parses under the system currently stored in the attribute. Import also writes
                // that same attribute back, and a failed parse leaves all six numbers unset
                // without throwing.
                Import(GetAttribute(global::c.q.hi()), base.Value);
            }
        }


        /// <summary>
        /// Changing the system re-parses the existing raw text under the new system, so the numbers
        /// can change or become unset. Numbers set since (no raw text) stay.
        /// </summary>
        public string System {
            // Reads the single attribute listed in SupportedAttributes. ConvertToSeries and
            // ConvertToSystemAndValue use this attribute to choose the format.
            get {
                return GetAttribute(global::c.q.hi());
            }
            set {
                SetAttribute(global::c.q.hi(), value);

                // When a number setter has cleared the raw text, there is nothing to re-parse, so
                // the numbers set by hand are kept.
                if (null != base.Value) {
                    Import(GetAttribute(global::c.q.hi()), base.Value);
                }
            }
        }


        /// <summary>
        /// Stores the raw text and the system both in the base object (as value and attribute
        /// dictionary) and through Import. Import's boolean result is ignored, so an unparseable
        /// value produces an object with the text kept and all numbers unset.
        /// </summary>
        public EpisodeNum(string value, string system) : base(global::c.q.hj(), new List<string> { global::c.q.hi() }, value, new Dictionary<string, string>{
            { global::c.q.hi(), system }
        }) {
            // Puts every field at the unset marker before any parsing. Import resets them again on
            // its own.
            InitLocalVars();

            Import(system, value);
        }


        /// <summary>
        /// Builds from an XML element: the base constructor receives the element, and
        /// Import(XmlElement) then loads it and derives the numbers from its text and attribute.
        /// </summary>
        public EpisodeNum(XmlElement el) : base(global::c.q.hj(), new List<string> { global::c.q.hi() }, el) {
            InitLocalVars();

            Import(el);
        }


        /// <summary>
        /// Unlike the other constructors, this one never parses, so a value passed here leaves all
        /// six numbers unset until Import or the Value or System setter is used.
        /// </summary>
        public EpisodeNum(string value = null, Dictionary<string, string> attrList = null) : base(global::c.q.hj(), new List<string> { global::c.q.hi() }, value, attrList) {
            InitLocalVars();
        }


        /// <summary>
        /// Loads the text and attribute from the element, then parses them. Only ArgumentException
        /// is absorbed, so the FormatException thrown by the template parsers for a bad group name
        /// escapes to the caller.
        /// </summary>
        public void Import(XmlElement el) {
            base.Import(el);
            try {
                // The system comes from the element's own attribute, as loaded by base.Import, not
                // from any earlier state of this object.
                ConvertToSeries(GetAttribute(global::c.q.hi()), base.Value);
            }
            catch (ArgumentException) {
                // A rejected value leaves the loaded raw text and attribute in place but clears
                // all six numbers.
                InitLocalVars();
            }
        }


        /// <summary>
        /// Central parse routine used by the constructors, Value, System, Parse and TryParse. It
        /// returns false instead of throwing, because every exception is caught.
        /// </summary>
        public bool Import(string system, string value, string pattern = null) {
            var success = false;
            try {
                // Clears the numbers first, because the parsers only fill a field when it is still
                // int.MinValue and throw on a second, different value. Stale numbers from an
                // earlier parse would otherwise cause false conflicts.
                InitLocalVars();
                // The text and attribute are written before parsing, so they stay on the object
                // even when parsing then fails.
                base.Value = value;
                SetAttribute(global::c.q.hi(), system);
                // For a system that ConvertToSeries does not recognise, nothing is parsed and no
                // exception is raised, so Import returns true with all numbers unset.
                ConvertToSeries(system, value, pattern);
                success = true;
            }
            catch (Exception) {
                // Any failure, including a regex construction error from a bad custom pattern,
                // ends with all numbers cleared and a false result.
                InitLocalVars();
            }
            return success;
        }


        /// <summary>
        /// The same one-entry list that every constructor hands to the base class as its allowed
        /// attributes.
        /// </summary>
        public static List<string> SupportedAttributes() {
            return new List<string> { global::c.q.hi() };
        }


        /// <summary>
        /// Checks a string only against the fixed-pattern parser selected by c.q.hk(). It uses a
        /// throwaway instance, so no caller state is touched.
        /// </summary>
        public static bool IsValidXmltv_ns(string value) {
            var impTesting = new EpisodeNum();
            try {
                // Only ArgumentException means "invalid" here. Any other exception type raised
                // while parsing, such as one from a null value reaching Replace, propagates to the
                // caller.
                impTesting.ConvertToSeries(global::c.q.hk(), value);
                return true;
            }
            catch (ArgumentException) { }
            return false;
        }


        /// <summary>
        /// Throws a FormatException when Import cannot parse the value.
        /// </summary>
        public static EpisodeNum Parse(string system, string value, string pattern = null) {
            // A fresh instance guarantees the numbers start unset before Import runs.
            var returner = new EpisodeNum();
            
            // Import swallows every parse error, so its false result is turned back into an
            // exception here.
            if (!returner.Import(system, value, pattern))
                throw new FormatException();

            return returner;
        }


        /// <summary>
        /// Same as the four-argument overload with no custom pattern, so the template system falls
        /// back to its built-in patterns.
        /// </summary>
        public static bool TryParse(string system, string value, out EpisodeNum result) {
            return TryParse(system, value, null, out result);
        }


        /// <summary>
        /// On a parse failure the new instance is still returned through result, with its numbers
        /// cleared and the rejected text kept. result becomes null only if something throws outside
        /// Import.
        /// </summary>
        public static bool TryParse(string systems, string value, string pattern, out EpisodeNum result) {
            var success = false;
            try {
                result = new EpisodeNum();
                success = result.Import(systems, value, pattern);
            }
            catch (Exception) {
                result = null;
            }
            return success;
        }


        /// <summary>
        /// Renders with the default system and no pattern, giving the same text as the Value
        /// getter.
        /// </summary>
        public override string ToString() {
            return ToString(null, null);
        }


        /// <summary>
        /// The pattern is forwarded in the "value" slot of ConvertToSystemAndValue, where it serves
        /// as the output template for the template system. The resolved system name is discarded.
        /// </summary>
        public string ToString(string system, string pattern = null) {
            string value, iSystem;

            ConvertToSystemAndValue(system, pattern, out iSystem, out value);

            return value;
        }


        /// <summary>
        /// Exports using the system string from c.q.eo(). The stored attribute is therefore not
        /// what chooses the output format unless that default falls through to the raw-text branch.
        /// </summary>
        public XmlElement Export(XmlDocument doc) {
            return Export(doc, global::c.q.eo());
        }


        /// <summary>
        /// base.Export creates the element, and its inner text is then replaced by the rendering
        /// for the requested system and pattern.
        /// </summary>
        public XmlElement Export(XmlDocument iDoc, string system, string pattern = null) {
            var returner = base.Export(iDoc);
            if (null != returner) {
                string value, rSystem;
                ConvertToSystemAndValue(system, pattern, out rSystem, out value);

                // If the rendering is null, empty or only whitespace, no element is returned at
                // all, so callers must handle null.
                if (string.IsNullOrWhiteSpace(value)) {
                    returner = null;
                }
                else {
                    returner.InnerText = value;
                }
            }
            return returner;
        }


        /// <summary>
        /// Resets all six numbers to the unset marker. It does not touch the raw text or the
        /// attribute.
        /// </summary>
        void InitLocalVars() {
            Series_ = int.MinValue;
            SeriesTotal_ = int.MinValue;
            Episode_ = int.MinValue;
            EpisodeTotal_ = int.MinValue;
            Part_ = int.MinValue;
            PartTotal_ = int.MinValue;
        }


        /// <summary>
        /// Dispatches a parse by system. The system is trimmed and lowercased before comparison, so
        /// surrounding spaces and case in the attribute do not matter.
        /// </summary>
        void ConvertToSeries(string system, string value, string pattern = null) {
            var sysLower = global::c.q.eo();
            // A null system falls back to the default string from c.q.eo() instead of failing on
            // Trim.
            if (null != system) {
                sysLower = system.Trim().ToLowerInvariant();
            }

            // The fixed-format system uses a single built-in regex, so any pattern argument is
            // ignored.
            if (sysLower == global::c.q.hk()) {
                ConvertToSeriesByNsSystem(value);
            }
            else if (sysLower == global::c.q.hl()) {
                // Without a custom pattern, three built-in regexes are used directly. With one,
                // the pattern is first translated into a regex by ConvertXmltv_nsToSeriesString.
                if (string.IsNullOrEmpty(pattern)) {
                    ConvertToSeriesByDotSystem(value, global::c.q.hm(), global::c.q.hn(), global::c.q.ho());
                }
                else {
                    // Any system matching neither branch falls through silently, leaving the
                    // numbers as Import reset them.
                    ConvertToSeriesByDotSystem(value, pattern);
                }
            }
        }


        /// <summary>
        /// Produces the output text and the system name it belongs to. The value parameter is the
        /// output template for the template branch, not data to parse.
        /// </summary>
        void ConvertToSystemAndValue(string system, string value, out string iSystem, out string iValue) {
            // Null or empty becomes the default system string. Unlike ConvertToSeries, there is no
            // Trim here, so a system with surrounding spaces reaches the final raw-text branch.
            if (string.IsNullOrEmpty(system)) {
                system = global::c.q.eo();
            }
            // Lowercased so the comparisons below ignore case.
            var notNullAndLower = system.ToLowerInvariant();

            if (notNullAndLower == global::c.q.hk()) {
                iValue = ConvertSeriesToXmltv_ns_String();
                iSystem = global::c.q.hk();
            }
            else if (notNullAndLower == global::c.q.hl()) {
                iValue = ConvertSeriesToXmltv_dot_String(value);
                iSystem = global::c.q.hl();
            }
            else if (notNullAndLower == global::c.q.hp()) {
                iValue = ConvertSeriesToXmltv_ns_String();
                iValue += global::c.q.hq();
                iValue += ConvertSeriesToXmltv_dot_String(null);
                iSystem = global::c.q.hp();
            }
            else {
                // Any other system returns the stored raw text and attribute unchanged. This text
                // is null after a number setter has run.
                iValue = base.Value;
                iSystem = GetAttribute(global::c.q.hi());
            }
        }


        /// <summary>
        /// Turns a display template into three regex strings. Tokens found by the c.q.hr() regex
        /// become capture sections, and the literal text between tokens is lowercased and
        /// rewritten. The method throws FormatException when paired tokens are out of order or have
        /// other tokens between them, and returns true even when no token is found.
        /// </summary>
        bool ConvertToXmltvAbbreviations_Dictionary(string value, out string seriesPattern, out string seriesTotalPattern, out string episodePattern) {
            seriesPattern = global::c.q.eo();
            seriesTotalPattern = global::c.q.eo();
            episodePattern = global::c.q.eo();

            // The same token regex drives this method, ConvertSeriesToXmltv_ns,
            // ConvertXmltv_nsToSeriesString and ConvertSeriesToXmltv_dot_String, so any change to
            // it affects parsing and rendering together.
            Regex rgx = new Regex(global::c.q.hr());
            var allMatch = rgx.Matches(value);

            //we have to know order so we must order the matches so we know what to replace
            if (0 < allMatch.Count) {
                Match Season = null;
                Match Episode = null;
                Match Part = null;
                Match SeasonTotal = null;
                Match EpisodeTotal = null;
                Match PartTotal = null;

                // Each match is classified by its leading text. A later token of the same kind
                // overwrites an earlier one, so only the last occurrence of each kind is kept.
                foreach (Match match in allMatch) {
                    foreach (string gName in rgx.GetGroupNames()) {
                        // Group names matched by c.q.er() are skipped. A token is classified only
                        // when one of the remaining named groups took part in the match.
                        if (!Regex.IsMatch(gName, global::c.q.er())) {
                            if (match.Groups[gName].Success) {
                                if (match.Value.StartsWith(global::c.q.hs())) {
                                    Episode = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.ht())) {
                                    Season = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.hu())) {
                                    EpisodeTotal = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.hv())) {
                                    SeasonTotal = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.hw())) {
                                    Part = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.hx())) {
                                    PartTotal = match;
                                }
                            }
                        }
                    }
                }

                // Ordering rules for the tokens held in the local Season and Episode variables:
                // the one in Episode must come after Season, and none of the total or part tokens
                // may sit between them. Otherwise a FormatException is thrown.
                if (null != Episode && null != Season) {
                    if (Episode.Index < Season.Index) {
                        throw new FormatException(string.Format(global::c.q.hy(), Array.Empty<object>()));
                    }
                    else if (null != SeasonTotal && SeasonTotal.Index > Season.Index && SeasonTotal.Index < Episode.Index) {
                        throw new FormatException(string.Format(global::c.q.hz(), Array.Empty<object>()));
                    }
                    else if (null != EpisodeTotal && EpisodeTotal.Index > Season.Index && EpisodeTotal.Index < Episode.Index) {
                        throw new FormatException(string.Format(global::c.q.ia(), Array.Empty<object>()));
                    }
                    else if (null != PartTotal && PartTotal.Index > Season.Index && PartTotal.Index < Episode.Index) {
                        throw new FormatException(string.Format(global::c.q.ib(), Array.Empty<object>()));
                    }
                    else if (null != Part && Part.Index > Season.Index && Part.Index < Episode.Index) {
                        throw new FormatException(string.Format(global::c.q.ic(), Array.Empty<object>()));
                    }
                }
                // The same rule for the two total tokens: EpisodeTotal must follow SeasonTotal,
                // with no other kind of token between them.
                if (null != EpisodeTotal && null != SeasonTotal) {
                    if (EpisodeTotal.Index < SeasonTotal.Index) {
                        throw new FormatException(string.Format(global::c.q.ie(), Array.Empty<object>()));
                    }
                    else if (null != Season && Season.Index > SeasonTotal.Index && Season.Index < EpisodeTotal.Index) {
                        throw new FormatException(string.Format(global::c.q.ig(), Array.Empty<object>()));
                    }
                    else if (null != Episode && Episode.Index > SeasonTotal.Index && Episode.Index < EpisodeTotal.Index) {
                        throw new FormatException(string.Format(global::c.q.ih(), Array.Empty<object>()));
                    }
                    else if (null != PartTotal && PartTotal.Index > SeasonTotal.Index && PartTotal.Index < EpisodeTotal.Index) {
                        throw new FormatException(string.Format(global::c.q.ii(), Array.Empty<object>()));
                    }
                    else if (null != Part && Part.Index > SeasonTotal.Index && Part.Index < EpisodeTotal.Index) {
                        throw new FormatException(string.Format(global::c.q.ij(), Array.Empty<object>()));
                    }
                }
                // For the part tokens the order is reversed compared with the two checks above:
                // Part must come after PartTotal, with no series or episode token between them.
                if (null != Part && null != PartTotal) {
                    if (Part.Index < PartTotal.Index) {
                        throw new FormatException(string.Format(global::c.q.ik(), Array.Empty<object>()));
                    }
                    else if (null != Season && Season.Index > PartTotal.Index && Season.Index < Part.Index) {
                        throw new FormatException(string.Format(global::c.q.il(), Array.Empty<object>()));
                    }
                    else if (null != Episode && Episode.Index > PartTotal.Index && Episode.Index < Part.Index) {
                        throw new FormatException(string.Format(global::c.q.im(), Array.Empty<object>()));
                    }
                    else if (null != SeasonTotal && SeasonTotal.Index > PartTotal.Index && SeasonTotal.Index < Part.Index) {
                        throw new FormatException(string.Format(global::c.q.io(), Array.Empty<object>()));
                    }
                    else if (null != EpisodeTotal && EpisodeTotal.Index > PartTotal.Index && EpisodeTotal.Index < Part.Index) {
                        throw new FormatException(string.Format(global::c.q.ip(), Array.Empty<object>()));
                    }
                }

                //If there is a match then extract all relevant parts where we have both converted and not converted and pass back

                var matchOrderer = new List<Match>();
                // Collects the tokens that were found, then sorts them by position. Sorting is
                // what lets the next loop take the literal text between consecutive tokens.
                if (null != Season) {
                    matchOrderer.Add(Season);
                }
                if (null != Episode) {
                    matchOrderer.Add(Episode);
                }
                if (null != SeasonTotal) {
                    matchOrderer.Add(SeasonTotal);
                }
                if (null != EpisodeTotal) {
                    matchOrderer.Add(EpisodeTotal);
                }
                if (null != Part) {
                    matchOrderer.Add(Part);
                }
                if (null != PartTotal) {
                    matchOrderer.Add(PartTotal);
                }

                // Sorted by Index so that aMatch.Index - startIndex below is never negative.
                // Unsorted tokens would make Substring throw ArgumentOutOfRangeException.
                matchOrderer.Sort((Match a, Match b) => {
                    return a.Index.CompareTo(b.Index);
                });

                // startIndex marks the end of the previous token, so each pass takes only the
                // literal text since that token.
                var startIndex = 0;
                foreach (Match aMatch in matchOrderer) {
                    // Literal text before this token is lowercased and rewritten with c.q.iq()
                    // replaced by c.q.ir(). The token itself is wrapped in c.q.it() and c.q.iu()
                    // and added without being lowercased.
                    string originalSrting = value.Substring(startIndex, aMatch.Index - startIndex);
                    originalSrting = originalSrting.ToLowerInvariant();
                    originalSrting = originalSrting.Replace(global::c.q.iq(), global::c.q.ir());

                    // The literal prefix stays attached to its token, so a token that is routed
                    // into one pattern takes its preceding text with it.
                    originalSrting = originalSrting + global::c.q.it() + aMatch.Value + global::c.q.iu();
                    if (aMatch.Value.StartsWith(global::c.q.hs())) {
                        seriesPattern += global::c.q.iv() + originalSrting + global::c.q.iw();
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.ht())) {
                        seriesPattern += originalSrting;
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.hu())) {
                        seriesTotalPattern += global::c.q.iv() + originalSrting + global::c.q.iw();
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.hv())) {
                        seriesTotalPattern += originalSrting;
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.hw())) {
                        episodePattern += global::c.q.iv() + originalSrting + global::c.q.iw();
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.hx())) {
                        episodePattern += originalSrting;
                    }
                    // Text after the last token is never added to any of the three patterns.
                    startIndex = aMatch.Index + aMatch.Value.Length;
                }
            }

            // Always true. Failures surface only as FormatException from the ordering checks.
            return true;
        }


        /// <summary>
        /// Same construction as ConvertToXmltvAbbreviations_Dictionary, but the first two prefixes
        /// are assigned to the opposite local variables. That flips the direction of the first
        /// ordering check. Returns false when the template holds no token at all.
        /// </summary>
        bool ConvertSeriesToXmltv_ns(string value, out string seriesPattern, out string seriesTotalPattern, out string episodePattern) {
            var returner = false;
            seriesPattern = global::c.q.eo();
            seriesTotalPattern = global::c.q.eo();
            episodePattern = global::c.q.eo();
            Regex rgx = new Regex(global::c.q.hr());
            var allMatch = rgx.Matches(value);

            //we have to know order so we must order the matches so we know what to replace
            if (0 < allMatch.Count) {
                Match Season = null;
                Match Episode = null;
                Match Part = null;
                Match SeasonTotal = null;
                Match EpisodeTotal = null;
                Match PartTotal = null;

                foreach (Match match in allMatch) {
                    foreach (string gName in rgx.GetGroupNames()) {
                        if (!Regex.IsMatch(gName, global::c.q.er())) {
                            if (match.Groups[gName].Success) {
                                if (match.Value.StartsWith(global::c.q.hs())) {
                                    Season = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.ht())) {
                                    Episode = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.hu())) {
                                    SeasonTotal = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.hv())) {
                                    EpisodeTotal = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.hw())) {
                                    Part = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.hx())) {
                                    PartTotal = match;
                                }
                            }
                        }
                    }
                }

                // Here the token in Season must come after the one in Episode, with no total or
                // part token between them. This mirrors the first check of the previous method
                // with the names swapped.
                if (null != Season && null != Episode) {
                    if (Season.Index < Episode.Index) {
                        throw new FormatException(string.Format(global::c.q.hy(), Array.Empty<object>()));
                    }
                    else if (null != EpisodeTotal && EpisodeTotal.Index > Episode.Index && EpisodeTotal.Index < Season.Index) {
                        throw new FormatException(string.Format(global::c.q.hz(), Array.Empty<object>()));
                    }
                    else if (null != SeasonTotal && SeasonTotal.Index > Episode.Index && SeasonTotal.Index < Season.Index) {
                        throw new FormatException(string.Format(global::c.q.ia(), Array.Empty<object>()));
                    }
                    else if (null != PartTotal && PartTotal.Index > Episode.Index && PartTotal.Index < Season.Index) {
                        throw new FormatException(string.Format(global::c.q.ib(), Array.Empty<object>()));
                    }
                    else if (null != Part && Part.Index > Episode.Index && Part.Index < Season.Index) {
                        throw new FormatException(string.Format(global::c.q.ic(), Array.Empty<object>()));
                    }
                }
                if (null != SeasonTotal && null != EpisodeTotal) {
                    if (SeasonTotal.Index < EpisodeTotal.Index) {
                        throw new FormatException(string.Format(global::c.q.ie(), Array.Empty<object>()));
                    }
                    else if (null != Episode && Episode.Index > EpisodeTotal.Index && Episode.Index < SeasonTotal.Index) {
                        throw new FormatException(string.Format(global::c.q.ig(), Array.Empty<object>()));
                    }
                    else if (null != Season && Season.Index > EpisodeTotal.Index && Season.Index < SeasonTotal.Index) {
                        throw new FormatException(string.Format(global::c.q.ih(), Array.Empty<object>()));
                    }
                    else if (null != PartTotal && PartTotal.Index > EpisodeTotal.Index && PartTotal.Index < SeasonTotal.Index) {
                        throw new FormatException(string.Format(global::c.q.ii(), Array.Empty<object>()));
                    }
                    else if (null != Part && Part.Index > EpisodeTotal.Index && Part.Index < SeasonTotal.Index) {
                        throw new FormatException(string.Format(global::c.q.ij(), Array.Empty<object>()));
                    }
                }
                if (null != Part && null != PartTotal) {
                    if (Part.Index < PartTotal.Index) {
                        throw new FormatException(string.Format(global::c.q.ik(), Array.Empty<object>()));
                    }
                    else if (null != Episode && Episode.Index > PartTotal.Index && Episode.Index < Part.Index) {
                        throw new FormatException(string.Format(global::c.q.il(), Array.Empty<object>()));
                    }
                    else if (null != Season && Season.Index > PartTotal.Index && Season.Index < Part.Index) {
                        throw new FormatException(string.Format(global::c.q.im(), Array.Empty<object>()));
                    }
                    else if (null != EpisodeTotal && EpisodeTotal.Index > PartTotal.Index && EpisodeTotal.Index < Part.Index) {
                        throw new FormatException(string.Format(global::c.q.io(), Array.Empty<object>()));
                    }
                    else if (null != SeasonTotal && SeasonTotal.Index > PartTotal.Index && SeasonTotal.Index < Part.Index) {
                        throw new FormatException(string.Format(global::c.q.ip(), Array.Empty<object>()));
                    }
                }

                //If there is a match then extract all relevant parts where we have both converted and not converted and pass back

                var matchOrderer = new List<Match>();
                if (null != Season) {
                    matchOrderer.Add(Season);
                }
                if (null != Episode) {
                    matchOrderer.Add(Episode);
                }
                if (null != SeasonTotal) {
                    matchOrderer.Add(SeasonTotal);
                }
                if (null != EpisodeTotal) {
                    matchOrderer.Add(EpisodeTotal);
                }
                if (null != Part) {
                    matchOrderer.Add(Part);
                }
                if (null != PartTotal) {
                    matchOrderer.Add(PartTotal);
                }

                matchOrderer.Sort((Match a, Match b) => {
                    return a.Index.CompareTo(b.Index);
                });

                var startIndex = 0;
                foreach (Match aMatch in matchOrderer) {
                    string originalSrting = value.Substring(startIndex, aMatch.Index - startIndex);
                    originalSrting = originalSrting.ToLowerInvariant();
                    originalSrting = originalSrting.Replace(global::c.q.iq(), global::c.q.ir());

                    originalSrting = originalSrting + global::c.q.it() + aMatch.Value + global::c.q.iu();
                    if (aMatch.Value.StartsWith(global::c.q.hs())) {
                        seriesPattern += global::c.q.iv() + originalSrting + global::c.q.iw();
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.ht())) {
                        seriesPattern += originalSrting;
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.hu())) {
                        seriesTotalPattern += global::c.q.iv() + originalSrting + global::c.q.iw();
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.hv())) {
                        seriesTotalPattern += originalSrting;
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.hw())) {
                        episodePattern += global::c.q.iv() + originalSrting + global::c.q.iw();
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.hx())) {
                        episodePattern += originalSrting;
                    }
                    startIndex = aMatch.Index + aMatch.Value.Length;
                }
                // True is reached only after at least one token was found and every ordering check
                // passed.
                returner = true;
            }
            return returner;
        }


        /// <summary>
        /// Turns a user template into a regex string for ConvertToSeriesByPattern. Literal text is
        /// escaped, each token is wrapped by c.q.iz() and c.q.iu() and closed with c.q.ja(), and
        /// text after the last token is kept. Returns false when the template contains no token.
        /// </summary>
        bool ConvertXmltv_nsToSeriesString(string value, out string returnSeries) {
            var returner = false;

            returnSeries = global::c.q.eo();
            Regex rgx = new Regex(global::c.q.hr());
            var allMatch = rgx.Matches(value);

            if (0 < allMatch.Count) {
                Match Season = null;
                Match Episode = null;
                Match Part = null;
                Match SeasonTotal = null;
                Match EpisodeTotal = null;
                Match PartTotal = null;

                foreach (Match match in allMatch) {
                    foreach (string gName in rgx.GetGroupNames()) {
                        if (!Regex.IsMatch(gName, global::c.q.er())) {
                            if (match.Groups[gName].Success) {
                                if (match.Value.StartsWith(global::c.q.hs())) {
                                    Episode = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.ht())) {
                                    Season = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.hu())) {
                                    EpisodeTotal = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.hv())) {
                                    SeasonTotal = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.hw())) {
                                    Part = match;
                                }
                                else if (match.Value.StartsWith(global::c.q.hx())) {
                                    PartTotal = match;
                                }
                            }
                        }
                    }
                }

                //If there is a match then fill in all relevant parts that have been found against the provided pattern
                var matchOrderer = new List<Match>();
                if (null != Season) {
                    matchOrderer.Add(Season);
                }
                if (null != Episode) {
                    matchOrderer.Add(Episode);
                }
                if (null != SeasonTotal) {
                    matchOrderer.Add(SeasonTotal);
                }
                if (null != EpisodeTotal) {
                    matchOrderer.Add(EpisodeTotal);
                }
                if (null != Part) {
                    matchOrderer.Add(Part);
                }
                if (null != PartTotal) {
                    matchOrderer.Add(PartTotal);
                }

                matchOrderer.Sort((Match a, Match b) => {
                    return a.Index.CompareTo(b.Index);
                });

                var startIndex = 0;
                // Characters that have meaning in a regex and must be matched literally when they
                // appear in the template text.
                var specialChars = new char[] { '\\', '*', '+', '?', '|', '{', '}', '[', ']', '(', ')', '^', '$', '.', '#' };
                for (int matchIndex = 0; matchIndex < matchOrderer.Count; matchIndex++) {
                    Match aMatch = matchOrderer[matchIndex];
                    string originalSrting = value.Substring(startIndex, aMatch.Index - startIndex);
                    //Escape the regex characters of the literal text
                    foreach (char specialChar in specialChars) {
                        // Each listed character is prefixed with c.q.ix(). Backslash is first in
                        // the list, so it is escaped before the other characters.
                        originalSrting = originalSrting.Replace(specialChar.ToString(), global::c.q.ix() + specialChar);
                    }
                    // After escaping, a regex rewrite with c.q.iy() and then a plain replacement
                    // of c.q.iq() with c.q.ir() normalise the literal text, in the same way as the
                    // other pattern builders.
                    originalSrting = Regex.Replace(originalSrting, global::c.q.iy(), global::c.q.iq());
                    originalSrting = originalSrting.Replace(global::c.q.iq(), global::c.q.ir());

                    // Unlike the two builders above, no lowercasing happens here. Case is handled
                    // instead by ConvertToSeriesByPattern compiling the result with IgnoreCase.
                    originalSrting = originalSrting + global::c.q.iz() + aMatch.Value + global::c.q.iu();
                    // Only the last token in position order takes the trailing text, so a template
                    // ending in literal characters still requires them in the parsed value.
                    if (matchOrderer.Count - 1 == matchIndex) {
                        //The last match also takes the remaining text
                        var remainderStart = aMatch.Index + aMatch.Value.Length;
                        string remainder = value.Substring(remainderStart, value.Length - remainderStart);
                        foreach (char specialChar in specialChars) {
                            remainder = remainder.Replace(specialChar.ToString(), global::c.q.ix() + specialChar);
                        }
                        remainder = Regex.Replace(remainder, global::c.q.iy(), global::c.q.iq());
                        remainder = remainder.Replace(global::c.q.iq(), global::c.q.ir());
                        originalSrting += remainder;
                    }
                    // Every section is closed the same way, whichever kind of token it holds.
                    originalSrting += global::c.q.ja();
                    if (aMatch.Value.StartsWith(global::c.q.hs())) {
                        returnSeries += global::c.q.iv() + originalSrting + global::c.q.iw();
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.ht())) {
                        returnSeries += originalSrting;
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.hu())) {
                        returnSeries += global::c.q.iv() + originalSrting + global::c.q.iw();
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.hv())) {
                        returnSeries += originalSrting;
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.hw())) {
                        returnSeries += global::c.q.iv() + originalSrting + global::c.q.iw();
                    }
                    else if (aMatch.Value.StartsWith(global::c.q.hx())) {
                        returnSeries += originalSrting;
                    }
                    startIndex = aMatch.Index + aMatch.Value.Length;
                }
                // True only when the template yielded at least one section. The caller treats
                // false as "nothing to parse".
                returner = true;
            }
            return returner;
        }


        /// <summary>
        /// A custom template with no token makes the condition below false, so parsing silently
        /// does nothing and Import still reports success with all numbers unset.
        /// </summary>
        void ConvertToSeriesByDotSystem(string value, string pattern) {
            string seriesPattern;
            if (ConvertXmltv_nsToSeriesString(pattern, out seriesPattern)) {
                ConvertToSeriesByPattern(value, seriesPattern);
            }
        }


        /// <summary>
        /// Parses with three ready-made regexes at once. Values from all matching groups are merged
        /// into the six fields, and any two readings of the same field must agree.
        /// </summary>
        void ConvertToSeriesByDotSystem(string value, string seriesPattern, string seriesTotalPattern, string episodePattern) {
            var success = false;

            //Here we presume we are passed patterns.

            var patterns = new Dictionary<string, Regex>();
            // The three regexes are stored under fixed keys from c.q.jb(), jc() and jd().
            // Construction throws if a passed pattern is not valid regex, which Import turns into
            // a false result.
            patterns.Add(global::c.q.jb(), new Regex(seriesPattern));
            patterns.Add(global::c.q.jc(), new Regex(seriesTotalPattern));
            patterns.Add(global::c.q.jd(), new Regex(episodePattern));

            //We must verify that the value matches one of the expected patterns. store the matches
            var valueMatches = new Dictionary<string, MatchCollection>();
            // All three patterns are run against the whole value. A value only needs to satisfy
            // one of them.
            valueMatches.Add(global::c.q.jb(), patterns[global::c.q.jb()].Matches(value));
            valueMatches.Add(global::c.q.jc(), patterns[global::c.q.jc()].Matches(value));
            valueMatches.Add(global::c.q.jd(), patterns[global::c.q.jd()].Matches(value));

            //Submitted value must have some kind of meaning.  Assert Matches
            foreach (KeyValuePair<string, MatchCollection> mcKV in valueMatches) {
                // Succeeds as soon as any of the three patterns matched somewhere in the value.
                if (0 < mcKV.Value.Count) {
                    success = true;
                    break;
                }
            }
            // No match from any pattern means the text carries no recognisable numbers, which is
            // rejected with ArgumentException.
            if (!success) {
                throw new ArgumentException(string.Format(global::c.q.je(), value));
            }

            foreach (KeyValuePair<string, MatchCollection> mcKV in valueMatches) {
                foreach (Match aMatch in mcKV.Value) {
                    //Assert - we have provided enough format components and not too many to extract data from the match
                    foreach (string gName in patterns[mcKV.Key].GetGroupNames()) {
                        // Every successful named group is a data field. Its name encodes which
                        // field it fills and a numeric offset, and the next step reads both back
                        // out.
                        if (!Regex.IsMatch(gName, global::c.q.er())) {
                            if (aMatch.Groups[gName].Success) {
                                //We have a group that has matched.  Extract data

                                //Decompose the pattern
                                Match decomposition = Regex.Match(gName, global::c.q.jf());
                                // A group name that does not fit the c.q.jf() layout is a template
                                // error, not bad data, so it is reported as FormatException.
                                if (!decomposition.Success) {
                                    throw new FormatException(string.Format(global::c.q.jg(), gName));
                                }
                                // The offset read from the group name. It shifts captured text
                                // onto the stored numbering. int.Parse throws FormatException if
                                // that part of the name is not an integer.
                                var numbersPerPattern = int.Parse(decomposition.Groups[global::c.q.jh()].Value);

                                //Convert the source to a number
                                var currentPattern = decomposition.Groups[global::c.q.ji()].Value;
                                // The kind part of the group name selects the field. Kinds that
                                // match none of the six branches are ignored.
                                if (currentPattern == global::c.q.jj()) {
                                    if (int.TryParse(aMatch.Groups[gName].Value, out var seriesNumber)) {
                                        // Stored value = captured + 1 - offset. For example, a
                                        // captured "3" with offset 0 stores 4, and with offset 1
                                        // stores 3. Captured text that is not an integer is
                                        // skipped without error.
                                        seriesNumber += 1 - numbersPerPattern;
                                        //Assert - number matches the fethered position
                                        if (int.MinValue == this.Series_) {
                                            // The first reading of a field is stored. Any later
                                            // reading, from another group, match or pattern, must
                                            // equal it, otherwise ArgumentException is thrown.
                                            this.Series_ = seriesNumber;
                                        }
                                        else {
                                            if (seriesNumber != this.Series_) {
                                                throw new ArgumentException(string.Format(global::c.q.jp(), value));
                                            }
                                        }
                                    }
                                }
                                else if (currentPattern == global::c.q.jk()) {
                                    if (int.TryParse(aMatch.Groups[gName].Value, out var seriesTotalNumber)) {
                                        seriesTotalNumber += 1 - numbersPerPattern;
                                        //Assert - number matches the fethered position
                                        if (int.MinValue == this.SeriesTotal_) {
                                            this.SeriesTotal_ = seriesTotalNumber;
                                        }
                                        else {
                                            if (seriesTotalNumber != this.SeriesTotal_) {
                                                throw new ArgumentException(string.Format(global::c.q.jq(), value));
                                            }
                                        }
                                    }
                                }
                                else if (currentPattern == global::c.q.jl()) {
                                    if (int.TryParse(aMatch.Groups[gName].Value, out var episodeNumber)) {
                                        episodeNumber += 1 - numbersPerPattern;
                                        //Assert - number matches the fethered position
                                        if (int.MinValue == this.Episode_) {
                                            this.Episode_ = episodeNumber;
                                        }
                                        else {
                                            if (episodeNumber != this.Episode_) {
                                                throw new ArgumentException(string.Format(global::c.q.jr(), value));
                                            }
                                        }
                                    }
                                }
                                else if (currentPattern == global::c.q.jm()) {
                                    if (int.TryParse(aMatch.Groups[gName].Value, out var episodeTotalNumber)) {
                                        episodeTotalNumber += 1 - numbersPerPattern;
                                        //Assert - number matches the fethered position
                                        if (int.MinValue == this.EpisodeTotal_) {
                                            this.EpisodeTotal_ = episodeTotalNumber;
                                        }
                                        else {
                                            if (episodeTotalNumber != this.EpisodeTotal_) {
                                                throw new ArgumentException(string.Format(global::c.q.js(), value));
                                            }
                                        }
                                    }
                                }
                                else if (currentPattern == global::c.q.jn()) {
                                    if (int.TryParse(aMatch.Groups[gName].Value, out var partNumber)) {
                                        partNumber += 1 - numbersPerPattern;
                                        //Assert - number matches the fethered position
                                        if (int.MinValue == this.Part_) {
                                            this.Part_ = partNumber;
                                        }
                                        else {
                                            if (partNumber != this.Part_) {
                                                throw new ArgumentException(string.Format(global::c.q.jt(), value));
                                            }
                                        }
                                    }
                                }
                                else if (currentPattern == global::c.q.jo()) {
                                    if (int.TryParse(aMatch.Groups[gName].Value, out var partTotalNumber)) {
                                        partTotalNumber += 1 - numbersPerPattern;
                                        //Assert - number matches the fethered position
                                        if (int.MinValue == this.PartTotal_) {
                                            this.PartTotal_ = partTotalNumber;
                                        }
                                        else {
                                            if (partTotalNumber != this.PartTotal_) {
                                                throw new ArgumentException(string.Format(global::c.q.ju(), value));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            //Check to see if something is out of whack
            ValidationCheckSeries(value);
        }


        /// <summary>
        /// Parses the value with a regex built from a user template. Matching ignores case, and
        /// each successful named group feeds one of the six fields under the same offset and
        /// agreement rules as the three-pattern parser.
        /// </summary>
        void ConvertToSeriesByPattern(string value, string pattern) {
            // IgnoreCase lets the template text match the value regardless of case. The template
            // itself was not lowercased when it was built.
            Regex rgx = new Regex(pattern, RegexOptions.IgnoreCase);
            var matchCollection = rgx.Matches(value);
            // A value that the template does not match at all is rejected with ArgumentException,
            // so Import reports failure.
            if (0 >= matchCollection.Count) {
                throw new ArgumentException(string.Format(global::c.q.jv(), value));
            }

            foreach (Match aMatch in matchCollection) {
                //Assert - we have provided enough format components and not too many to extract data from the match
                foreach (string gName in rgx.GetGroupNames()) {
                    // Success is tested before the group-name filter here. The effect is the same
                    // as in the three-pattern parser: only participating data groups are read.
                    if (aMatch.Groups[gName].Success && !Regex.IsMatch(gName, global::c.q.er())) {

                        //gName is actually a pattern so decompose the pattern
                        Match decomposition = Regex.Match(gName, global::c.q.jf());
                        if (!decomposition.Success) {
                            throw new FormatException(string.Format(global::c.q.jg(), gName));
                        }
                        int seriesNumber;
                        // The offset comes from the group name. For example, an offset of 1 with a
                        // captured "5" stores 5 + 1 - 1 = 5.
                        var numbersPerPattern = int.Parse(decomposition.Groups[global::c.q.jh()].Value);

                        //Convert the source to a number
                        var currentPattern = decomposition.Groups[global::c.q.ji()].Value;
                        if (currentPattern == global::c.q.jj()) {
                            if (int.TryParse(aMatch.Groups[gName].Value, out seriesNumber)) {
                                // If the same field is captured by several matches, all of them
                                // must yield the same number, otherwise the value is rejected.
                                seriesNumber += 1 - numbersPerPattern;
                                //Assert - number matches the fethered position
                                if (int.MinValue == this.Series_) {
                                    this.Series_ = seriesNumber;
                                }
                                else {
                                    if (seriesNumber != this.Series_) {
                                        throw new ArgumentException(string.Format(global::c.q.jp(), value));
                                    }
                                }
                            }
                        }
                        else if (currentPattern == global::c.q.jk()) {
                            if (int.TryParse(aMatch.Groups[gName].Value, out seriesNumber)) {
                                seriesNumber += 1 - numbersPerPattern;
                                //Assert - number matches the fethered position
                                if (int.MinValue == this.SeriesTotal_) {
                                    this.SeriesTotal_ = seriesNumber;
                                }
                                else {
                                    if (seriesNumber != this.SeriesTotal_) {
                                        throw new ArgumentException(string.Format(global::c.q.jq(), value));
                                    }
                                }
                            }
                        }
                        else if (currentPattern == global::c.q.jl()) {
                            if (int.TryParse(aMatch.Groups[gName].Value, out seriesNumber)) {
                                seriesNumber += 1 - numbersPerPattern;
                                //Assert - number matches the fethered position
                                if (int.MinValue == this.Episode_) {
                                    this.Episode_ = seriesNumber;
                                }
                                else {
                                    if (seriesNumber != this.Episode_) {
                                        throw new ArgumentException(string.Format(global::c.q.jr(), value));
                                    }
                                }
                            }
                        }
                        else if (currentPattern == global::c.q.jm()) {
                            if (int.TryParse(aMatch.Groups[gName].Value, out seriesNumber)) {
                                seriesNumber += 1 - numbersPerPattern;
                                //Assert - number matches the fethered position
                                if (int.MinValue == this.EpisodeTotal_) {
                                    this.EpisodeTotal_ = seriesNumber;
                                }
                                else {
                                    if (seriesNumber != this.EpisodeTotal_) {
                                        throw new ArgumentException(string.Format(global::c.q.js(), value));
                                    }
                                }
                            }
                        }
                        else if (currentPattern == global::c.q.jn()) {
                            if (int.TryParse(aMatch.Groups[gName].Value, out seriesNumber)) {
                                seriesNumber += 1 - numbersPerPattern;
                                //Assert - number matches the fethered position
                                if (int.MinValue == this.Part_) {
                                    this.Part_ = seriesNumber;
                                }
                                else {
                                    if (seriesNumber != this.Part_) {
                                        throw new ArgumentException(string.Format(global::c.q.jt(), value));
                                    }
                                }
                            }
                        }
                        else if (currentPattern == global::c.q.jo()) {
                            if (int.TryParse(aMatch.Groups[gName].Value, out seriesNumber)) {
                                seriesNumber += 1 - numbersPerPattern;
                                //Assert - number matches the fethered position
                                if (int.MinValue == this.PartTotal_) {
                                    this.PartTotal_ = seriesNumber;
                                }
                                else {
                                    if (seriesNumber != this.PartTotal_) {
                                        throw new ArgumentException(string.Format(global::c.q.ju(), value));
                                    }
                                }
                            }
                        }

                    }
                }
            }
            //Check to see if something is out of whack
            ValidationCheckSeries(value);
        }


        /// <summary>
        /// Final consistency check run after every parse. A position may not exceed its total, but
        /// the check applies only when both are non-negative, so an unset total never rejects
        /// anything.
        /// </summary>
        void ValidationCheckSeries(string value) {
            // For example, Series 5 with SeriesTotal 4 throws. Series 5 with SeriesTotal unset
            // passes, and a total of 0 with Series 1 throws because 0 counts as set here.
            if (0 <= this.SeriesTotal_ && 0 <= this.Series_ && this.Series_ > this.SeriesTotal_) {
                throw new ArgumentException(string.Format(global::c.q.jw(), value, this.Series_, this.SeriesTotal_));
            }

            if (0 <= this.EpisodeTotal_ && 0 <= this.Episode_ && this.Episode_ > this.EpisodeTotal_) {
                throw new ArgumentException(string.Format(global::c.q.jx(), value, this.Episode_, this.EpisodeTotal_));
            }

            // Episode and part are checked the same way. The exception message receives the raw
            // value, the position and the total as format arguments.
            if (0 <= this.PartTotal_ && 0 <= this.Part_ && this.Part_ > this.PartTotal_) {
                throw new ArgumentException(string.Format(global::c.q.jy(), value, this.Part_, this.PartTotal_));
            }
        }


        /// <summary>
        /// Parses the fixed format with the single regex from c.q.jz(). Capture groups 1 to 6 map
        /// in order to series, series total, episode, episode total, part and part total.
        /// </summary>
        void ConvertToSeriesByNsSystem(string value) {
            //This is the xmltv_ns format and it is known so this is a fixed thing
            //This formatting and separation should not vary since its parsing the xmltv_ns value and converting its segments into a series
            var pattern = global::c.q.jz();
            // Every occurrence of c.q.iq() is removed from the value before matching. A null value
            // throws NullReferenceException here rather than ArgumentException.
            var match = Regex.Match(value.Replace(global::c.q.iq(), global::c.q.eo()), pattern);
            // On failure the attribute is switched to the value from c.q.hl() before throwing.
            // Because Import keeps the attribute after catching, the System property reports that
            // value afterwards.
            if (!match.Success) {
                SetAttribute(global::c.q.hi(), global::c.q.hl());
                throw new ArgumentException(string.Format(global::c.q.ka(), value));
            }
            // All six numbers are cleared so that every field is decided by this match alone, even
            // when called from IsValidXmltv_ns on a fresh instance.
            this.Series_ = int.MinValue;
            this.SeriesTotal_ = int.MinValue;
            this.Episode_ = int.MinValue;
            this.EpisodeTotal_ = int.MinValue;
            this.Part_ = int.MinValue;
            this.PartTotal_ = int.MinValue;

            // TryParse writes 0 into the field when it fails, so the field is reset to the unset
            // marker. An empty or missing group therefore means "unset", not zero.
            if (!int.TryParse(match.Groups[1].Value, out this.Series_)) {
                this.Series_ = int.MinValue;
            }
            else {
                // Groups 1, 3 and 5 hold zero-based positions and are stored one-based. Group
                // texts "1", "", "3", "10" store Series 2, SeriesTotal unset, Episode 4 and
                // EpisodeTotal 10.
                this.Series_++;
            }
            // Totals in groups 2, 4 and 6 are stored as captured, with no shift.
            if (!int.TryParse(match.Groups[2].Value, out this.SeriesTotal_)) {
                this.SeriesTotal_ = int.MinValue;
            }
            if (!int.TryParse(match.Groups[3].Value, out this.Episode_)) {
                this.Episode_ = int.MinValue;
            }
            else {
                this.Episode_++;
            }
            if (!int.TryParse(match.Groups[4].Value, out this.EpisodeTotal_)) {
                this.EpisodeTotal_ = int.MinValue;
            }
            if (!int.TryParse(match.Groups[5].Value, out this.Part_)) {
                this.Part_ = int.MinValue;
            }
            else {
                this.Part_++;
            }
            if (!int.TryParse(match.Groups[6].Value, out this.PartTotal_)) {
                this.PartTotal_ = int.MinValue;
            }

            // Runs after all six fields are filled, so an episode greater than its total in the
            // input is rejected here.
            ValidationCheckSeries(value);
        }


        /// <summary>
        /// Renders the fixed format: three segments separated by c.q.kc(). Each segment holds a
        /// zero-based position, then c.q.kb() and the total if present. This is the reverse of the
        /// shift applied in ConvertToSeriesByNsSystem.
        /// </summary>
        string ConvertSeriesToXmltv_ns_String() {
            //This pattern is fixed and should not change
            var returner = global::c.q.eo();

            // Only values of 1 or more are written, so an unset field or a 0 leaves its part of
            // the segment empty.
            if (0 < this.Series_) {
                returner += (this.Series_ - 1).ToString();
            }
            if (0 < this.SeriesTotal_) {
                // The total is appended with its separator even when the position was left out.
                // For example, SeriesTotal 5 alone gives kb, 5, then the segment separator.
                returner = returner + (global::c.q.kb()) + this.SeriesTotal_.ToString();
            }
            // The segment separator is always written after the first and second segments, so the
            // output always has three segments, even with all numbers unset.
            returner += (global::c.q.kc());
            if (0 < this.Episode_) {
                returner += (this.Episode_ - 1).ToString();
            }
            if (0 < this.EpisodeTotal_) {
                returner = returner + (global::c.q.kb()) + this.EpisodeTotal_.ToString();
            }
            // No separator follows the last segment. Series 2, SeriesTotal 5 and Episode 4 give
            // "1", kb, "5", kc, "3", kc and nothing after it.
            returner += (global::c.q.kc());
            if (0 < this.Part_) {
                returner += (this.Part_ - 1).ToString();
            }
            if (0 < this.PartTotal_) {
                returner = returner + (global::c.q.kb()) + this.PartTotal_.ToString();
            }

            return returner;
        }


        /// <summary>
        /// Renders the numbers into a display template. Each token is replaced by a field value
        /// adjusted by the offset written in the token, and each token carries the literal text
        /// before it.
        /// </summary>
        string ConvertSeriesToXmltv_dot_String(string pattern = null) {
            var returner = global::c.q.eo();
            // With no template given, the built-in template from c.q.kd() is used.
            if (string.IsNullOrEmpty(pattern)) {
                //We basically was asked to convert the underlying value to the desired system when we had no pattern.
                pattern = global::c.q.kd();
            }

            // The same token regex as the pattern builders, so a template accepted for parsing
            // renders with the same token set.
            Regex rgx = new Regex(global::c.q.hr());
            var allMatches = rgx.Matches(pattern);
            if (0 < allMatches.Count) {
                var previousIndex = 0;
                // Tokens are copied to a list and sorted by position so the literal-text slices
                // below are taken left to right.
                var matchOrderer = allMatches.Cast<Match>().Select(x => x).ToList();
                matchOrderer.Sort((Match a, Match b) => {
                    return a.Index.CompareTo(b.Index);
                });
                // Each token consumes the literal text between the previous token and itself. Text
                // after the last token is never written.
                foreach (Match aMatch in matchOrderer) {
                    //compute out the jump so we can move along
                    var previousString = pattern.Substring(previousIndex, aMatch.Index - previousIndex);

                    foreach (string gName in rgx.GetGroupNames()) {
                        if (!Regex.IsMatch(gName, global::c.q.er())) {

                            if (aMatch.Groups[gName].Success) {
                                // Each prefix selects one field. A field that is negative (unset)
                                // writes nothing, and the literal text before its token is dropped
                                // with it.
                                if (aMatch.Value.StartsWith(global::c.q.hs())) {
                                    if (0 <= this.SeriesTotal_) {
                                        // The token with the c.q.ke() text and the kind marker
                                        // removed must leave only an integer offset. Otherwise
                                        // int.Parse throws FormatException out of ToString, Value
                                        // or Export.
                                        var clean = aMatch.Value.Replace(global::c.q.ke(), global::c.q.eo()).Replace(global::c.q.jk(), global::c.q.eo());
                                        // Written value = field - (1 - offset), the exact inverse
                                        // of parsing's captured + 1 - offset. For example,
                                        // EpisodeTotal 10 with offset 0 prints 9, and with offset
                                        // 1 prints 10.
                                        returner = returner + (previousString + (this.SeriesTotal_ - (1 - int.Parse(clean))).ToString());
                                    }
                                }
                                else if (aMatch.Value.StartsWith(global::c.q.ht())) {
                                    if (0 <= this.Series_) {
                                        var clean = aMatch.Value.Replace(global::c.q.ke(), global::c.q.eo()).Replace(global::c.q.jj(), global::c.q.eo());
                                        returner = returner + (previousString + (this.Series_ - (1 - int.Parse(clean))).ToString());
                                    }
                                }
                                else if (aMatch.Value.StartsWith(global::c.q.hu())) {
                                    if (0 <= this.EpisodeTotal_) {
                                        var clean = aMatch.Value.Replace(global::c.q.ke(), global::c.q.eo()).Replace(global::c.q.jm(), global::c.q.eo());
                                        returner = returner + (previousString + (this.EpisodeTotal_ - (1 - int.Parse(clean))).ToString());
                                    }
                                }
                                else if (aMatch.Value.StartsWith(global::c.q.hv())) {
                                    if (0 <= this.Episode_) {
                                        var clean = aMatch.Value.Replace(global::c.q.ke(), global::c.q.eo()).Replace(global::c.q.jl(), global::c.q.eo());
                                        returner = returner + (previousString + (this.Episode_ - (1 - int.Parse(clean))).ToString());
                                    }
                                }
                                else if (aMatch.Value.StartsWith(global::c.q.hw())) {
                                    if (0 <= this.PartTotal_) {
                                        var clean = aMatch.Value.Replace(global::c.q.ke(), global::c.q.eo()).Replace(global::c.q.jo(), global::c.q.eo());
                                        returner = returner + (previousString + (this.PartTotal_ - (1 - int.Parse(clean))).ToString());
                                    }
                                }
                                else if (aMatch.Value.StartsWith(global::c.q.hx())) {
                                    if (0 <= this.Part_) {
                                        var clean = aMatch.Value.Replace(global::c.q.ke(), global::c.q.eo()).Replace(global::c.q.jn(), global::c.q.eo());
                                        returner = returner + (previousString + (this.Part_ - (1 - int.Parse(clean))).ToString());
                                    }
                                }
                            }
                        }
                    }
                    // Moves past the whole token, so the next slice starts right after it.
                    previousIndex = aMatch.Index + aMatch.Value.Length;
                }
                // Leading and trailing whitespace is trimmed, which removes spacing left behind
                // when a leading token was skipped as unset.
                returner = returner.Trim();
            }
            return returner;
        }
    }
}
