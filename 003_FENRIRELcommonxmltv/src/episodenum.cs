using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections.Generic;

namespace FENRIREL.common.xmltv {

	/// <summary>
	/// <para type="description">Store an episode-num element</para>
	/// <para type="remarks">
	/// from the XMLTV website : http://wiki.xmltv.org/index.php/XMLTVFormat#episodenum<br/>
	/// Description: Contains the number of this programme within a series, formatted in one of several ways.<br/>
	/// <br/>
	/// Multiple episode-num elements per programme are allowed, one for each format you'd like to provide. You may want to include both the human-friendly format (perhaps drawn from a database field) and the xmltv_ns format. If you wish to supply more complex information, you might use a different system attribute value (system="f5h0d2") along with an XML namespace鼠not described here, but the tv_separate_epnum tool can automatically convert many different flavors to get to the final formats you need, including http://www.tvtorrents.com/faq.html#gems_episode_string or http://www.tvtv.de.
	/// <br/>
	/// </para>
	/// </summary>
	public class episodenum : BaseXmltv_Element {
		private string _InputSystem;
		private string _InputValue;

		private string _OutputSystem;
		private string _OutputPattern;

		private int _Series;
		private int _SeriesTotal;
		private int _Episode;
		private int _EpisodeTotal;
		private int _Part;
		private int _PartTotal;


		/// <summary>
		/// <para type="control" name="Output">
		/// Choose your output system
		/// <br/>You may choose :
		///	<br/>'xmltv_ns' : Xml extension proposal 'http://wiki.xmltv.org/index.php/XMLTVFormat#episodenum';
		///	<br/>'onscreen' : like 'S1 E42/100 P1/8' .
		/// </para>
		/// </summary>
		public string OutputSystem {
			get { return _OutputSystem; }
			set { _OutputSystem = value; }
		}


		/// <summary>
		/// <para type="description">
		/// output pattern to use when "onscreen" output system is selected (ignored if "xmltv_ns" system selected)
		/// </para>
		/// <para type="remarks">
		/// description of output pattern can be found in <see cref="Import(string, string, string)"/> oject 'pattern' parameter.
		/// </para>
		/// </summary>
		public string OutputPattern {
			get { return _OutputPattern; }
			set { _OutputPattern = value; }
		}

		/// <summary>
		/// <para type="description">Current series number</para>
		/// </summary>
		public int Series {
			get { return _Series; }
			set {
				// Changing any number drops the saved raw input, so default output cannot echo
				// text that no longer matches the values.
				this._InputValue = null;
				this._Series = value;
			}
		}

		/// <summary>
		/// <para type="description">Current series total number</para>
		/// </summary>
		public int SeriesTotal {
			get { return _SeriesTotal; }
			set {
				this._InputValue = null;
				this._SeriesTotal = value;
			}
		}
		/// <summary>
		/// <para type="description">Current episode number</para>
		/// </summary>
		public int Episode {
			get { return _Episode; }
			set {
				this._InputValue = null;
				this._Episode = value;
			}
		}

		/// <summary>
		/// <para type="description">Current episode total number</para>
		/// </summary>
		public int EpisodeTotal {
			get { return _EpisodeTotal; }
			set {
				this._InputValue = null;
				this._EpisodeTotal = value;
			}
		}
		/// <summary>
		/// <para type="description">Current part number</para>
		/// </summary>
		public int Part {
			get { return _Part; }
			set {
				this._InputValue = null;
				this._Part = value;
			}
		}

		/// <summary>
		/// <para type="description">Current part total number</para>
		/// </summary>
		public int PartTotal {
			get { return _PartTotal; }
			set {
				this._InputValue = null;
				this._PartTotal = value;
			}
		}

		/// <summary>
		/// <para type="description">actual number of subpart defined int this object</para>
		/// </summary>
		public float SubPartsRatio {
			get {
				float res = 0;
				// int.MinValue marks an unset element, so this counts the set elements out of six.
				// For example, Series and Episode set gives 2/6 ≈ 0.333.
				if (int.MinValue != Series) {res+=1;}
				if (int.MinValue != SeriesTotal) {res+=1;}
				if (int.MinValue != Episode) {res+=1;}
				if (int.MinValue != EpisodeTotal) {res+=1;}
				if (int.MinValue != Part) {res+=1;}
				if (int.MinValue != PartTotal) {res+=1;}

				return (float)(res/6d);
			}
		}
 
		/// <summary>
		/// <para type="description">Constructor for episodenum object</para>
		/// </summary>
		public episodenum() {
			this._Init();
		}

		/// <summary>
		/// <para type="description">Constructor for episodenum object fron an XmlElement object</para>
		/// <para type="param_in" name="source">An episode-num xml element definition</para>
		/// </summary>
		public episodenum(XmlElement source) : base(source) {
			this._Init();
			this.Import(source);
		}

		/// <summary>
		/// <para type="description">XML element import method for episodenum object</para>
		/// <para type="param_in" name="source">An episode-num xml element definition</para>
		/// </summary>
		public override void Import(XmlElement source) {

			base.Import(source);

			string param1 = source.GetAttribute("system");
			string param2 = source.InnerText;
			try {
				// Malformed content of the element is ignored and the object is kept in whatever
				// partial state it has. Only an ArgumentException is swallowed here; a
				// FormatException from an onscreen pattern would still escape.
				this._Import(param1, param2);
			} catch (ArgumentException) {
			}
		}


		/// <summary>
		/// Import method for episodenum object.
		/// </summary>
		/// <param name="system">
		/// Input system definition, you may choose :
		///		<br/>'onscreen' : like 'S1 E42/100 P1/8' ;
		///		<br/>'xmltv_ns' : Xml extension proposal 'http://wiki.xmltv.org/index.php/XMLTVFormat#episodenum'.
		/// </param>
		/// <param name="value">data to parse</param>
		/// <param name="pattern">
		/// Pattern that can be used to specify character string to use to find or output each element of the element.
		/// Each element must be coded by the element type letter (S(eries), E(pisode), P(artition)) and an unique number in the pattern to allow to differenciate spaces from each other.
		/// Each element of the pattern must be surrounded by the quote (" or ') characters.
		/// If needed (ex. name collision) you may append character 't' just after the element type letter (available only on 'xmltv_ns' output system)
		/// Ex. : default pattern value is "S'S1'/'St1' E'E1'/'Et1' P'P1'/'Pt1'" (return "S1 E42/100 P1/8" for Series only value, "S10/10 E100/100 P8/8" for all known values)
		///  Pattern element numerotation starts from 1 !!!!
		/// </param>
		/// <returns>true on succes, false otherwise</returns>
		public bool Import(string system, string value, string pattern = null) {
			bool res = false;
			try {
				// Reset comes first so that no value from an earlier import survives. Values
				// already set before a failure are kept, but the call still returns false.
				this._Init();
				this._Import(system, value, pattern);
				res = true;
			} catch (Exception) {
			}
			return res;
		}

		/// <summary>
		/// check id an xmltv_ns sub element is xmltv_ns valid
		/// </summary>
		/// <param name="value">episode-num sub element to process</param>
		/// <returns>true if xml_ns string is valid</returns>
		public static bool IsValidXmltv_ns(string value) {
			episodenum nfo = new episodenum();
			try {
				// Any ArgumentException counts as invalid. A null value throws a
				// NullReferenceException from Replace, which is not caught here.
				nfo._Import("xmltv_ns", value);
				return true;
			} catch (ArgumentException) {
			}
			return false;
		}

		/// <summary>
		/// Parse method for episodenum object.
		/// </summary>
		/// <param name="system">
		/// Input system definition, you may choose :
		///		<br/>'onscreen' : like 'S1 E42/100 P1/8' ;
		///		<br/>'xmltv_ns' : Xml extension proposal 'http://wiki.xmltv.org/index.php/XMLTVFormat#episodenum'.
		/// </param>
		/// <param name="value">data to parse</param>
		/// <param name="pattern">
		/// Pattern that can be used to specify character string to use to find or output each element of the element.
		/// Each element must be coded by the element type letter (S(eries), E(pisode), P(artition)) and an unique number in the pattern to allow to differenciate spaces from each other.
		/// Each element of the pattern must be surrounded by the quote (" or ') characters.
		/// If needed (ex. name collision) you may append character 't' just after the element type letter (available only on 'xmltv_ns' output system)
		/// Ex. : default pattern value is "S'S1'/'St1' E'E1'/'Et1' P'P1'/'Pt1'" (return "S1 E42/100 P1/8" for Series only value, "S10/10 E100/100 P8/8" for all known values)
		///  Pattern element numerotation starts from 1 !!!!
		/// </param>
		/// <returns>current object</returns>
		public static episodenum Parse(string system, string value, string pattern = null) {
			episodenum res = new episodenum();
			if (!res.Import(system, value, pattern)) {
				throw new FormatException(string.Format("Could not parse episode-num \"{0}\"", value));
			}
			return res;
		}

		/// <summary>
		/// TryParse method for episodenum object.
		/// </summary>
		/// <param name="system">
		/// Input system definition, you may choose :
		///		<br/>'onscreen' : like 'S1 E42/100 P1/8' ;
		///		<br/>'xmltv_ns' : Xml extension proposal 'http://wiki.xmltv.org/index.php/XMLTVFormat#episodenum'.
		/// </param>
		/// <param name="value">data to parse</param>
		/// <param name="result">Out variable to return an episodenum object</param>
		/// <returns>true on success, false otherwise</returns>
		public static bool TryParse(string system, string value, out episodenum result) {
			return episodenum.TryParse(system, value, null, out result);
		}

		/// <summary>
		/// TryParse method for episodenum object.
		/// </summary>
		/// <param name="systems">
		/// Input system definition, you may choose :
		///		<br/>'onscreen' : like 'S1 E42/100 P1/8' ;
		///		<br/>'xmltv_ns' : Xml extension proposal 'http://wiki.xmltv.org/index.php/XMLTVFormat#episodenum'.
		/// </param>
		/// <param name="value">data to parse</param>
		/// <param name="pattern">
		/// Pattern that can be used to specify character string to use to find or output each element of the element.
		/// Each element must be coded by the element type letter (S(eries), E(pisode), P(artition)) and an unique number in the pattern to allow to differenciate spaces from each other.
		/// Each element of the pattern must be surrounded by the quote (" or ') characters.
		/// If needed (ex. name collision) you may append character 't' just after the element type letter (available only on 'xmltv_ns' output system)
		/// Ex. : default pattern value is "S'S1'/'St1' E'E1'/'Et1' P'P1'/'Pt1'" (return "S1 E42/100 P1/8" for Series only value, "S10/10 E100/100 P8/8" for all known values)
		///  Pattern element numerotation starts from 1 !!!!
		/// </param>
		/// <param name="result">Out variable to return an episodenum object</param>
		/// <returns>true on success, false otherwise</returns>
		public static bool TryParse(string systems, string value, string pattern, out episodenum result) {
			bool res = false;
			try {
				result = new episodenum();
				if (result.Import(systems, value, pattern)) {
					res = true;
				} else {
					result = null;
				}
			} catch (Exception) {
				result = null;
			}
			return res;
		}

		/// <summary>
		/// <para type="description">Formating method for episodenum object</para>
		/// <para type="returns">Formated string</para>
		/// </summary>
		public override string ToString() {
			return ToString(null, null);
		}

		/// <summary>
		/// <para type="description">Formating method for episodenum object</para>
		/// <para type="param_in" name="system">
		/// Output system definition, you may choose : 
		///	<br/>'xmltv_ns' : Xml extension proposal 'http://wiki.xmltv.org/index.php/XMLTVFormat#episodenum';
		///	<br/>'onscreen' : like 'S1 E42/100 P1/8' .
		/// </para>
		/// <para type="param_in" name="pattern">
		/// Pattern that can be used to specify character string to use to find or output each element of the element.
		/// Each element must be coded by the element type letter (S(eries), E(pisode), P(artition)) and an unique number in the pattern to allow to differenciate spaces from each other.
		/// Each element of the pattern must be surrounded by the quote (" or ') characters.
		/// If needed (ex. name collision) you may append character 't' just after the element type letter (available only on 'xmltv_ns' output system)
		/// Ex. : default pattern value is "S'S1'/'St1' E'E1'/'Et1' P'P1'/'Pt1'" (return "S1 E42/100 P1/8" for Series only value, "S10/10 E100/100 P8/8" for all known values)
		///  Pattern element numerotation starts from 1 !!!!
		///  Note that output (excepted "onscreen" added values) pattern is ignored for legacy episodenum definition
		/// </para>
		/// <para type="returns">Formated string</para>
		/// </summary>
		public string ToString(string system, string pattern = null) {
			string oSystem;
			string oValue;

			this._GetOutputValues(system, pattern, out oSystem, out oValue);

			return oValue;
		}


		/// <summary>
		/// <para type="description">XML element export method for episodenum object</para>
		/// <para type="returns">An episode-num XmlElement element</para>
		/// </summary>
		public override XmlElement Export(XmlDocument doc) {
			return Export(doc, "", null);
		}

		/// <summary>
		/// <para type="description">XML element export method for episodenum object</para>
		/// <para type="param_in" name="doc">Parent document</para>
		/// <para type="param_in" name="system">
		/// Output system definition, you may choose : 
		///	<br/>'xmltv_ns' : Xml extension proposal 'http://wiki.xmltv.org/index.php/XMLTVFormat#episodenum';
		///	<br/>'onscreen' : like 'S1 E42/100 P1/8' .
		/// </para>
		/// <para type="param_in" name="pattern">
		/// Pattern that can be used to specify character string to use to find or output each element of the element.
		/// Each element must be coded by the element type letter (S(eries), E(pisode), P(artition)) and an unique number in the pattern to allow to differenciate spaces from each other.
		/// Each element of the pattern must be surrounded by the quote (" or ') characters.
		/// If needed (ex. name collision) you may append character 't' just after the element type letter (available only on 'xmltv_ns' output system)
		/// Ex. : default pattern value is "S'S1'/'St1' E'E1'/'Et1' P'P1'/'Pt1'" (return "S1 E42/100 P1/8" for Series only value, "S10/10 E100/100 P8/8" for all known values)
		///  Pattern element numerotation starts from 1 !!!!
		///  Note that output (excepted "onscreen" added values) pattern is ignored for legacy episodenum definition
		/// </para>
		/// <para type="returns">An episode-num xml element definition</para>
		/// </summary>
		public XmlElement Export(XmlDocument doc, string system, string pattern = null) {
			if (null == doc) { doc = new XmlDocument(); }

			XmlElement res = doc.CreateElement("episode-num");

			string oSystem;
			string oValue;
			this._GetOutputValues(system, pattern, out oSystem, out oValue);

			res.InnerText = oValue;
			// The system attribute is written only when there is a system to name. Echoing an
			// import that had no system attribute gives a bare element.
			if (!string.IsNullOrWhiteSpace(oSystem)) {
				XmlAttribute attr1 = doc.CreateAttribute("system");
				attr1.InnerText = oSystem;
				res.Attributes.Append(attr1);
			}

			return res;
		}
		
		/// <summary>
		/// int.MinValue is the unset marker for every numeric element. Zero and negative values are
		/// real values, and only xmltv_ns output skips them.
		/// </summary>
		private void _Init() {
			this._Series = int.MinValue;
			this._SeriesTotal = int.MinValue;
			this._Episode = int.MinValue;
			this._EpisodeTotal = int.MinValue;
			this._Part = int.MinValue;
			this._PartTotal = int.MinValue;
			this._InputValue = null;
			this._InputSystem = null;

			this.OutputPattern = "";
			this.OutputSystem = "";
		}

		private void _Import(string system, string value, string pattern=null) {
			string oSystem = "";

			// The raw input is saved first so that output with no system can echo it unchanged.
			// This is also why every numeric setter clears _InputValue.
			this._InputSystem = system;
			this._InputValue = value;

			if (null != system) {
				oSystem = system.Trim().ToLowerInvariant();
			}
			// An unknown or empty system is accepted silently. It parses nothing, but the raw
			// value is still kept for echoing.
			switch (oSystem) {
				case "xmltv_ns":
					this._Import_xmltv_ns(value);
					break;
				case "onscreen":
					// With no pattern given, fixed regexes parse each letter-prefixed part
					// independently, in any order and with optional "/total". A case mismatch such
					// as "s1" is not matched.
					if (string.IsNullOrEmpty(pattern)) {
						this._ImportOnscreenPatternModular(
							value,
							  "S\\s*(?'S1'\\d*)" + "(\\s*/\\s*(?'St1'\\d*)){0,1}",
							  "E\\s*(?'E1'\\d*)" + "(\\s*/\\s*(?'Et1'\\d*)){0,1}",
							  "P\\s*(?'P1'\\d*)" + "(\\s*/\\s*(?'Pt1'\\d*)){0,1}"
							);
					} else {
						this._ImportOnscreen(value, pattern);
					}
					break;
				default:
					break;
			}
		}

		private void _GetOutputValues(string system, string pattern, out string oSystem, out string oValue) {
			if (string.IsNullOrEmpty(system)) { system = ""; }
			switch (system.ToLowerInvariant()) {
				case "xmltv_ns":
					oValue = this._ToXmltv_ns();
					oSystem = "xmltv_ns";
					break;
				case "onscreen":
					oValue = this._ToOnscreen(pattern);
					oSystem = "onscreen";
					break;
				case "debug":
					oValue = this._ToXmltv_ns();
					oValue += " | ";
					oValue += this._ToOnscreen();
					oSystem = "debug";
					break;
				default:
					// With no known system, the raw input is returned as it was imported. It is
					// null once any numeric property has been set, or if nothing was ever
					// imported.
					oValue = this._InputValue;
					oSystem = this._InputSystem;
					break;
			}
		}

		private bool _IsFormatPatternModular(string pattern,
			out string series_regex,
			out string episodes_regex,
			out string parts_regex
			) {

			series_regex = "";
			episodes_regex = "";
			parts_regex = "";

			Regex aRegex_final = new Regex(@"(?<suppart>\'[SEP](t){0,1}\d+\')");
			MatchCollection aMatcheCollection_final = aRegex_final.Matches(pattern);
			if (aMatcheCollection_final.Count > 0)
			{
				Match series = null;
				Match series_total = null;
				Match episode = null;
				Match episode_total = null;
				Match part = null;
				Match part_total = null;
				foreach (Match match in aMatcheCollection_final)
				{
					foreach (string suppart_c in aRegex_final.GetGroupNames())
					{
						if (!Regex.IsMatch(suppart_c, @"^\d+$")
							&& match.Groups[suppart_c].Success
							) {

							// 'St' has to be tested before 'S', and likewise 'Et' before 'E' and
							// 'Pt' before 'P', because every total also starts with its base
							// letter. If the same letter appears more than once, the last
							// occurrence in the pattern wins.
							if (match.Value.StartsWith("'St")) {
								series_total = match;
							} else if (match.Value.StartsWith("'S")) {
								series = match;
							} else if (match.Value.StartsWith("'Et")) {
								episode_total = match;
							} else if (match.Value.StartsWith("'E")) {
								episode = match;
							} else if (match.Value.StartsWith("'Pt")) {
								part_total = match;
							} else if (match.Value.StartsWith("'P")) {
								part = match;
							}
						}
					}
				}

				// Check order an enclosing
				if (null != series_total && null != series) {
					// A total must come after its own number, and no element of another type may
					// sit between them. For example, "S'S1' E'E1'/'St1'" is rejected.
					if (series_total.Index < series.Index) { throw new FormatException(string.Format("'St' is defined befor 'S'")); }
					if (null != episode && episode.Index > series.Index && episode.Index < series_total.Index) { throw new FormatException(string.Format("'E' seen between 'S' and 'St'")); }
					if (null != episode_total && episode_total.Index > series.Index && episode_total.Index < series_total.Index) { throw new FormatException(string.Format("'Et' seen between 'S' and 'St'")); }
					if (null != part && part.Index > series.Index && part.Index < series_total.Index) { throw new FormatException(string.Format("'P' seen between 'S' and 'St'")); }
					if (null != part_total && part_total.Index > series.Index && part_total.Index < series_total.Index) { throw new FormatException(string.Format("'Pt' seen between 'S' and 'St'")); }
				}
				if (null != episode_total && null != episode) {
					if (episode_total.Index < episode.Index) { throw new FormatException(string.Format("'Et' is defined befor 'E'")); }
					if (null != series && series.Index > episode.Index && series.Index < episode_total.Index) { throw new FormatException(string.Format("'S' seen between 'E' and 'Et'")); }
					if (null != series_total && series_total.Index > episode.Index && series_total.Index < episode_total.Index) { throw new FormatException(string.Format("'St' seen between 'E' and 'Et'")); }
					if (null != part && part.Index > episode.Index && part.Index < episode_total.Index) { throw new FormatException(string.Format("'P' seen between 'E' and 'Et'")); }
					if (null != part_total && part_total.Index > episode.Index && part_total.Index < episode_total.Index) { throw new FormatException(string.Format("'Pt' seen between 'E' and 'Et'")); }
				}
				if (null != part_total && null != part) {
					if (part_total.Index < part.Index) { throw new FormatException(string.Format("'Pt' is defined befor 'P'")); }
					if (null != series && series.Index > part.Index && series.Index < part_total.Index) { throw new FormatException(string.Format("'S' seen between 'P' and 'Pt'")); }
					if (null != series_total && series_total.Index > part.Index && series_total.Index < part_total.Index) { throw new FormatException(string.Format("'St' seen between 'P' and 'Pt'")); }
					if (null != episode && episode.Index > part.Index && episode.Index < part_total.Index) { throw new FormatException(string.Format("'E' seen between 'P' and 'Pt'")); }
					if (null != episode_total && episode_total.Index > part.Index && episode_total.Index < part_total.Index) { throw new FormatException(string.Format("'Et' seen between 'P' and 'Pt'")); }
				}

				// sortir et balancer dans un tableau
				List<Match> lM = new List<Match>();
				if (null != series) { lM.Add(series); }
				if (null != series_total) { lM.Add(series_total); }
				if (null != episode) { lM.Add(episode); }
				if (null != episode_total) { lM.Add(episode_total); }
				if (null != part) { lM.Add(part); }
				if (null != part_total) { lM.Add(part_total); }
				lM.Sort(delegate(Match m1, Match m2) { return m1.Index.CompareTo(m2.Index); });

				int index = 0;
				foreach (Match match in lM)
				{
					// Prefix text is lowercased and not regex-escaped. The named group is written
					// as "(?'S1'\d*)", so the quoted element itself becomes the group name.
					string prefix = pattern.Substring(index, match.Index - index);
					prefix = prefix.ToLowerInvariant(); // Looking ignoring capital cases
					prefix = prefix.Replace(" ", "\\s*");
					prefix += "(?" + match.Value + @"\d*)";

					if (match.Value.StartsWith("'St")) {
						series_regex += "(" + prefix + "){0,1}";
					} else if (match.Value.StartsWith("'S")) {
						series_regex += prefix;
					} else if (match.Value.StartsWith("'Et")) {
						episodes_regex += "(" + prefix + "){0,1}";
					} else if (match.Value.StartsWith("'E")) {
						episodes_regex += prefix;
					} else if (match.Value.StartsWith("'Pt")) {
						parts_regex += "(" + prefix + "){0,1}";
					} else if (match.Value.StartsWith("'P")) {
						parts_regex += prefix;
					} else {
						continue;
					}

					index = match.Index + match.Value.Length;
				}
			}

			return true;
		}

		private bool _IsParsePatternModular(string pattern,
			out string series_regex,
			out string episodes_regex,
			out string parts_regex
			) {
			bool res = false;
			series_regex = "";
			episodes_regex = "";
			parts_regex = "";

			Regex aRegex_final = new Regex(@"(?<suppart>\'[SEP](t){0,1}\d+\')");
			MatchCollection aMatcheCollection_final = aRegex_final.Matches(pattern);
			if (aMatcheCollection_final.Count > 0)
			{
				Match series = null;
				Match series_total = null;
				Match episode = null;
				Match episode_total = null;
				Match part = null;
				Match part_total = null;
				foreach (Match match in aMatcheCollection_final)
				{
					foreach (string suppart_c in aRegex_final.GetGroupNames())
					{
						if (!Regex.IsMatch(suppart_c, @"^\d+$")
							&& match.Groups[suppart_c].Success
							) {

							if (match.Value.StartsWith("'St")) {
								series_total = match;
							} else if (match.Value.StartsWith("'S")) {
								series = match;
							} else if (match.Value.StartsWith("'Et")) {
								episode_total = match;
							} else if (match.Value.StartsWith("'E")) {
								episode = match;
							} else if (match.Value.StartsWith("'Pt")) {
								part_total = match;
							} else if (match.Value.StartsWith("'P")) {
								part = match;
							}
						}
					}
				}

				// Check order an enclosing
				if (null != series_total && null != series) {
					if (series_total.Index < series.Index) { throw new FormatException(string.Format("'St' is defined befor 'S'")); }
					if (null != episode && episode.Index > series.Index && episode.Index < series_total.Index) { throw new FormatException(string.Format("'E' seen between 'S' and 'St'")); }
					if (null != episode_total && episode_total.Index > series.Index && episode_total.Index < series_total.Index) { throw new FormatException(string.Format("'Et' seen between 'S' and 'St'")); }
					if (null != part && part.Index > series.Index && part.Index < series_total.Index) { throw new FormatException(string.Format("'P' seen between 'S' and 'St'")); }
					if (null != part_total && part_total.Index > series.Index && part_total.Index < series_total.Index) { throw new FormatException(string.Format("'Pt' seen between 'S' and 'St'")); }
				}
				if (null != episode_total && null != episode) {
					if (episode_total.Index < episode.Index) { throw new FormatException(string.Format("'Et' is defined befor 'E'")); }
					if (null != series && series.Index > episode.Index && series.Index < episode_total.Index) { throw new FormatException(string.Format("'S' seen between 'E' and 'Et'")); }
					if (null != series_total && series_total.Index > episode.Index && series_total.Index < episode_total.Index) { throw new FormatException(string.Format("'St' seen between 'E' and 'Et'")); }
					if (null != part && part.Index > episode.Index && part.Index < episode_total.Index) { throw new FormatException(string.Format("'P' seen between 'E' and 'Et'")); }
					if (null != part_total && part_total.Index > episode.Index && part_total.Index < episode_total.Index) { throw new FormatException(string.Format("'Pt' seen between 'E' and 'Et'")); }
				}
				if (null != part_total && null != part) {
					if (part_total.Index < part.Index) { throw new FormatException(string.Format("'Pt' is defined befor 'P'")); }
					if (null != series && series.Index > part.Index && series.Index < part_total.Index) { throw new FormatException(string.Format("'S' seen between 'P' and 'Pt'")); }
					if (null != series_total && series_total.Index > part.Index && series_total.Index < part_total.Index) { throw new FormatException(string.Format("'St' seen between 'P' and 'Pt'")); }
					if (null != episode && episode.Index > part.Index && episode.Index < part_total.Index) { throw new FormatException(string.Format("'E' seen between 'P' and 'Pt'")); }
					if (null != episode_total && episode_total.Index > part.Index && episode_total.Index < part_total.Index) { throw new FormatException(string.Format("'Et' seen between 'P' and 'Pt'")); }
				}

				// sortir et balancer dans un tableau
				List<Match> lM = new List<Match>();
				if (null != series) { lM.Add(series); }
				if (null != series_total) { lM.Add(series_total); }
				if (null != episode) { lM.Add(episode); }
				if (null != episode_total) { lM.Add(episode_total); }
				if (null != part) { lM.Add(part); }
				if (null != part_total) { lM.Add(part_total); }
				lM.Sort(delegate(Match m1, Match m2) { return m1.Index.CompareTo(m2.Index); });

				int index = 0;
				foreach (Match match in lM)
				{
					string prefix = pattern.Substring(index, match.Index - index);
					prefix = prefix.ToLowerInvariant(); // Looking ignoring capital cases
					prefix = prefix.Replace(" ", "\\s*");
					prefix += "(?" + match.Value + @"\d*)";

					if (match.Value.StartsWith("'St")) {
						series_regex += "(" + prefix + "){0,1}";
					} else if (match.Value.StartsWith("'S")) {
						series_regex += prefix;
					} else if (match.Value.StartsWith("'Et")) {
						episodes_regex += "(" + prefix + "){0,1}";
					} else if (match.Value.StartsWith("'E")) {
						episodes_regex += prefix;
					} else if (match.Value.StartsWith("'Pt")) {
						parts_regex += "(" + prefix + "){0,1}";
					} else if (match.Value.StartsWith("'P")) {
						parts_regex += prefix;
					} else {
						continue;
					}

					index = match.Index + match.Value.Length;
				}

				res = true;
			}

			return res;
		}

		private bool _IsParsePatternSimple(string pattern,
			out string regex
			) {
			bool res = false;
			regex = "";

			Regex aRegex_final = new Regex(@"(?<suppart>\'[SEP](t){0,1}\d+\')");
			MatchCollection aMatcheCollection_final = aRegex_final.Matches(pattern);
			if (aMatcheCollection_final.Count > 0)
			{
				Match series = null;
				Match series_total = null;
				Match episode = null;
				Match episode_total = null;
				Match part = null;
				Match part_total = null;
				foreach (Match match in aMatcheCollection_final)
				{
					foreach (string suppart_c in aRegex_final.GetGroupNames())
					{
						if (!Regex.IsMatch(suppart_c, @"^\d+$")
							&& match.Groups[suppart_c].Success
							) {

							if (match.Value.StartsWith("'St")) {
								series_total = match;
							} else if (match.Value.StartsWith("'S")) {
								series = match;
							} else if (match.Value.StartsWith("'Et")) {
								episode_total = match;
							} else if (match.Value.StartsWith("'E")) {
								episode = match;
							} else if (match.Value.StartsWith("'Pt")) {
								part_total = match;
							} else if (match.Value.StartsWith("'P")) {
								part = match;
							}
						}
					}
				}

				// sortir et balancer dans un tableau
				List<Match> lM = new List<Match>();
				if (null != series) { lM.Add(series); }
				if (null != series_total) { lM.Add(series_total); }
				if (null != episode) { lM.Add(episode); }
				if (null != episode_total) { lM.Add(episode_total); }
				if (null != part) { lM.Add(part); }
				if (null != part_total) { lM.Add(part_total); }
				lM.Sort(delegate(Match m1, Match m2) { return m1.Index.CompareTo(m2.Index); });

				int index = 0;
				for (int i = 0; i < lM.Count; i++) {
					Match match = lM[i];
					// Literal text between elements is regex-escaped, and each run of whitespace
					// becomes \s*, so "S'S1' / 'St1'" also accepts "S1/3".
					string prefix = pattern.Substring(index, match.Index - index);
					char[] regex_special_char = new char[] {
						'\\', '*', '+', '?', '|', '{', '}', '[', ']', '(', ')', '^', '$', '.', '#'
					};
					// The backslash is escaped first so that the backslashes added for later
					// characters are not escaped a second time.
					foreach (char c in regex_special_char) {
						prefix = prefix.Replace(c.ToString(), ("\\" + c.ToString()));
					}
					prefix = Regex.Replace(prefix, @"\s+", " ");
					prefix = prefix.Replace(" ", @"\s*");
					prefix = prefix + @"\s*" + @"((?" + match.Value + @"\d*)";
					// Only the last element carries the trailing literal text of the pattern;
					// otherwise text after the final placeholder would be ignored.
					if ((lM.Count - 1) == i) {
						string suffix = pattern.Substring(match.Index + match.Value.Length, pattern.Length - (match.Index + match.Value.Length));
						foreach (char c in regex_special_char) {
							suffix = suffix.Replace(c.ToString(), ("\\" + c.ToString()));
						}
						suffix = Regex.Replace(suffix, @"\s+", " ");
						suffix = suffix.Replace(" ", @"\s*");
						prefix += suffix;
					}
					prefix += @")\s*";

					if (match.Value.StartsWith("'St")) {
						// A total, with its prefix, is optional in the built regex, so "S1" still
						// matches the pattern "S'S1'/'St1'".
						regex += "(" + prefix + "){0,1}";
					} else if (match.Value.StartsWith("'S")) {
						regex += prefix;
					} else if (match.Value.StartsWith("'Et")) {
						regex += "(" + prefix + "){0,1}";
					} else if (match.Value.StartsWith("'E")) {
						regex += prefix;
					} else if (match.Value.StartsWith("'Pt")) {
						regex += "(" + prefix + "){0,1}";
					} else if (match.Value.StartsWith("'P")) {
						regex += prefix;
					} else {
						continue;
					}
					index = match.Index + match.Value.Length;
				}
				res = true;
			}

			return res;
		}

		/// <summary>
		/// <para type="description">Onscreen import method for episodenum object</para>
		/// </summary>
		/// <param name="value">data to parse</param>
		/// <param name="pattern">
		/// Pattern that can be used to specify character string to use to find or output each element of the element.
		/// Each element must be coded by the element type letter (S(eries), E(pisode), P(artition)) and an unique number in the pattern to allow to differenciate spaces from each other.
		/// Each element of the pattern must be surrounded by the quote (" or ') characters.
		/// If needed (ex. name collision) you may append character 't' just after the element type letter (available only on 'xmltv_ns' output system)
		/// Ex. : default pattern value is "S'S1'/'St1' E'E1'/'Et1' P'P1'/'Pt1'" (return "S1 E42/100 P1/8" for Series only value, "S10/10 E100/100 P8/8" for all known values)
		///  Pattern element numerotation starts from 1 !!!!
		/// </param>
		private void _ImportOnscreen(string value,string pattern) {

			string regex;
			// When the pattern contains no 'X1'-style elements, nothing is parsed and no error is
			// raised, so Import still reports success with every value unset.
			if (this._IsParsePatternSimple(pattern, out regex)) {
				this._ImportOnscreenPatternSimple(value, regex);
				return;
			}
		}

		private void _ImportOnscreenPatternModular(string value,
			string series_regex,
			string episodes_regex,
			string parts_regex
			) {

			bool found = false;

			Dictionary<string, Regex> aRegex = new Dictionary<string,Regex>();
			Dictionary<string, MatchCollection> aMatcheCollection = new Dictionary<string,MatchCollection>();

			aRegex.Add("series", new Regex(series_regex));
			aRegex.Add("episode", new Regex(episodes_regex));
			aRegex.Add("parts", new Regex(parts_regex));

			aMatcheCollection.Add("series", aRegex["series"].Matches(value));
			aMatcheCollection.Add("episode", aRegex["episode"].Matches(value));
			aMatcheCollection.Add("parts", aRegex["parts"].Matches(value));

			foreach (KeyValuePair<string, MatchCollection> kp in aMatcheCollection)
			{
				if (kp.Value.Count>0) {
					found = true;
					break;
				}
			}
			// An error is raised only when none of the three regexes matches anywhere. Each one
			// alone can match a single "S", "E" or "P" letter with no digits, so this check is
			// loose.
			if (!found) { throw new ArgumentException(string.Format("Could not find any subpart during parsing episode-num \"{0}\"", value)); }
			foreach (KeyValuePair<string, MatchCollection> kp in aMatcheCollection) {
				foreach (Match match in kp.Value)
				{
					// Don't go over named regex groups
					foreach (string suppart_n in aRegex[kp.Key].GetGroupNames())
					{
						if (match.Groups[suppart_n].Success
							&& !Regex.IsMatch(suppart_n, @"^\d+$")
							) {
							// Group names must be a type letter, an optional "t", and a base
							// number. Any other named group in the regex is rejected with a
							// FormatException, which Import(string, string, string) turns into
							// false.
							Match suppart_n_m = Regex.Match(suppart_n, @"^(?<type>[SEP](t){0,1})(?<base>\d+)$");
							if (!suppart_n_m.Success) { throw new FormatException(string.Format("Unsupported named regex group ('{0}') in episode-num parsing", suppart_n)); }

							int match_value;

							int base_v = int.Parse(suppart_n_m.Groups["base"].Value);
							switch (suppart_n_m.Groups["type"].Value) {
								case "S":
									if (int.TryParse(match.Groups[suppart_n].Value, out match_value)) {
										// The captured number is shifted by the group's base, for
										// example 'S0' captures 0 and stores 1, so everything is
										// stored counting from one. An empty capture fails
										// TryParse and leaves the value unset rather than raising
										// an error.
										match_value += 1 - base_v;
										// When several matches give the same element, the first
										// one sets it. A later match that disagrees throws, and a
										// matching repeat is accepted.
										if (int.MinValue == this._Series) {
											this._Series = match_value;
										} else if (match_value != this._Series) {
											throw new ArgumentException(string.Format("Different series detected during parsing episode-num \"{0}\"", value));
										}
									}
									break;
								case "St":
									if (int.TryParse(match.Groups[suppart_n].Value, out match_value)) {
										match_value += 1 - base_v;
										if (int.MinValue == this._SeriesTotal) {
											this._SeriesTotal = match_value;
										} else if (match_value != this._SeriesTotal) {
											throw new ArgumentException(string.Format("Different series total detected during parsing episode-num \"{0}\"", value));
										}
									}
									break;
								case "E":
									if (int.TryParse(match.Groups[suppart_n].Value, out match_value)) {
										match_value += 1 - base_v;
										if (int.MinValue == this._Episode) {
											this._Episode = match_value;
										} else if (match_value != this._Episode) {
											throw new ArgumentException(string.Format("Different episodes detected during parsing episode-num \"{0}\"", value));
										}
									}
									break;
								case "Et":
									if (int.TryParse(match.Groups[suppart_n].Value, out match_value)) {
										match_value += 1 - base_v;
										if (int.MinValue == this._EpisodeTotal) {
											this._EpisodeTotal = match_value;
										} else if (match_value != this._EpisodeTotal) {
											throw new ArgumentException(string.Format("Different episodes total detected during parsing episode-num \"{0}\"", value));
										}
									}
									break;
								case "P":
									if (int.TryParse(match.Groups[suppart_n].Value, out match_value)) {
										match_value += 1 - base_v;
										if (int.MinValue == this._Part) {
											this._Part = match_value;
										} else if (match_value != this._Part) {
											throw new ArgumentException(string.Format("Different parts detected during parsing episode-num \"{0}\"", value));
										}
									}
									break;
								case "Pt":
									if (int.TryParse(match.Groups[suppart_n].Value, out match_value)) {
										match_value += 1 - base_v;
										if (int.MinValue == this._PartTotal) {
											this._PartTotal = match_value;
										} else if (match_value != this._PartTotal) {
											throw new ArgumentException(string.Format("Different parts total detected during parsing episode-num \"{0}\"", value));
										}
									}
									break;
								default:
									break;
							}
						}
					}
				}
			}

			this._ImportValidate(value);
		}

		private void _ImportOnscreenPatternSimple(string value,string regex) {
			Regex aRegex = new Regex(regex);

			MatchCollection aMatcheCollection = aRegex.Matches(value);
			if (aMatcheCollection.Count <= 0) { throw new ArgumentException(string.Format("Could not find pattern during parsing episode-num \"{0}\"", value)); }
			foreach (Match match in aMatcheCollection)
			{
				// Don't go over named regex groups
				foreach (string suppart_n in aRegex.GetGroupNames())
				{
					if (match.Groups[suppart_n].Success
						&& !Regex.IsMatch(suppart_n, @"^\d+$")
						) {
						Match suppart_n_m = Regex.Match(suppart_n, @"^(?<type>[SEP](t){0,1})(?<base>\d+)$");
						if (!suppart_n_m.Success) { throw new FormatException(string.Format("Unsupported named regex group ('{0}') in episode-num parsing", suppart_n)); }

						int match_value;
						
						int base_v = int.Parse(suppart_n_m.Groups["base"].Value);
						switch (suppart_n_m.Groups["type"].Value) {
							case "S":
								if (int.TryParse(match.Groups[suppart_n].Value, out match_value)) {
									match_value += 1 - base_v;
									if (int.MinValue == this._Series) {
										this._Series = match_value;
									} else if (match_value != this._Series) {
										throw new ArgumentException(string.Format("Different series detected during parsing episode-num \"{0}\"", value));
									}
								}
								break;
							case "St":
								if (int.TryParse(match.Groups[suppart_n].Value, out match_value)) {
									match_value += 1 - base_v;
									if (int.MinValue == this._SeriesTotal) {
										this._SeriesTotal = match_value;
									} else if (match_value != this._SeriesTotal) {
										throw new ArgumentException(string.Format("Different series total detected during parsing episode-num \"{0}\"", value));
									}
								}
								break;
							case "E":
								if (int.TryParse(match.Groups[suppart_n].Value, out match_value)) {
									match_value += 1 - base_v;
									if (int.MinValue == this._Episode) {
										this._Episode = match_value;
									} else if (match_value != this._Episode) {
										throw new ArgumentException(string.Format("Different episodes detected during parsing episode-num \"{0}\"", value));
									}
								}
								break;
							case "Et":
								if (int.TryParse(match.Groups[suppart_n].Value, out match_value)) {
									match_value += 1 - base_v;
									if (int.MinValue == this._EpisodeTotal) {
										this._EpisodeTotal = match_value;
									} else if (match_value != this._EpisodeTotal) {
										throw new ArgumentException(string.Format("Different episodes total detected during parsing episode-num \"{0}\"", value));
									}
								}
								break;
							case "P":
								if (int.TryParse(match.Groups[suppart_n].Value, out match_value)) {
									match_value += 1 - base_v;
									if (int.MinValue == this._Part) {
										this._Part = match_value;
									} else if (match_value != this._Part) {
										throw new ArgumentException(string.Format("Different parts detected during parsing episode-num \"{0}\"", value));
									}
								}
								break;
							case "Pt":
								if (int.TryParse(match.Groups[suppart_n].Value, out match_value)) {
									match_value += 1 - base_v;
									if (int.MinValue == this._PartTotal) {
										this._PartTotal = match_value;
									} else if (match_value != this._PartTotal) {
										throw new ArgumentException(string.Format("Different parts total detected during parsing episode-num \"{0}\"", value));
									}
								}
								break;
							default:
								break;
						}
					}
				}
			}

			this._ImportValidate(value);
		}

		private void _ImportValidate(string value) {
			// A number greater than its total is rejected, but only when both are set and not
			// negative. A missing total never makes a value invalid.
			if (0 <= this._SeriesTotal && 0 <= this._Series && this._Series > this._SeriesTotal) { throw new ArgumentException(string.Format("\"{0}\" is invalid, serie number ({1}) > series ({2})", value, this._Series, this._SeriesTotal)); }
			if (0 <= this._EpisodeTotal && 0 <= this._Episode && this._Episode > this._EpisodeTotal) { throw new ArgumentException(string.Format("\"{0}\" is invalid, episode number ({1}) > episode ({2})", value, this._Episode, this._EpisodeTotal)); }
			if (0 <= this._PartTotal && 0 <= this._Part && this._Part > this._PartTotal) { throw new ArgumentException(string.Format("\"{0}\" is invalid, part number ({1}) > parts ({2})", value, this._Part, this._PartTotal)); }
		}

		/// <summary>
		/// <para type="description">Import method for episodenum object</para>
		/// <para type="param_in" name="value">Xmltv_ns string to parse</para>
		/// </summary>
		private void _Import_xmltv_ns(string value) {
			// The xmltv_ns form is three dot-separated fields (series, episode, part), each an
			// optional number with an optional "/total". Both dots are required, so "2.5" fails
			// while "..", with every field empty, matches and leaves every value unset.
			string regex = @"^(\d*)(?:/(\d*)){0,1}\.(\d*)(?:/(\d*)){0,1}\.(\d*)(?:/(\d*)){0,1}$";
			// Every space is removed before matching, so "1 . 2 . 3" is read the same as "1.2.3".
			// The error message still quotes the original value.
			Match match = Regex.Match(value.Replace(" ", ""), regex); // Ignore Any space
			if (!match.Success) { throw new ArgumentException(string.Format("\"{0}\" is not a valid xmlt_ns value", value)); }

			this._Series = int.MinValue;
			this._SeriesTotal = int.MinValue;
			this._Episode = int.MinValue;
			this._EpisodeTotal = int.MinValue;
			this._Part = int.MinValue;
			this._PartTotal = int.MinValue;

			// The xmltv_ns numbers count from zero and the stored numbers count from one, so a
			// number is incremented and a total is kept as read. For example, "0/3.41/100.0/8"
			// gives Series 1/3, Episode 42/100, Part 1/8.
			if (!int.TryParse(match.Groups[1].Value, out this._Series)) { this._Series = int.MinValue; } else { this._Series++; }
			if (!int.TryParse(match.Groups[2].Value, out this._SeriesTotal)) { this._SeriesTotal = int.MinValue; }
			if (!int.TryParse(match.Groups[3].Value, out this._Episode)) { this._Episode = int.MinValue; } else { this._Episode++; }
			if (!int.TryParse(match.Groups[4].Value, out this._EpisodeTotal)) { this._EpisodeTotal = int.MinValue; }
			if (!int.TryParse(match.Groups[5].Value, out this._Part)) { this._Part = int.MinValue; } else { this._Part++; }
			if (!int.TryParse(match.Groups[6].Value, out this._PartTotal)) { this._PartTotal = int.MinValue; }

			this._ImportValidate(value);
		}

		private string _ToXmltv_ns() {
			string res = "";

			// This is the reverse of the import shift. Series 1 is written as "0". A value of zero
			// or below, including the unset marker int.MinValue, leaves its field empty, but the
			// dots are always written, so a fully unset object gives "..".
			if (0 < this._Series) { res += (this._Series - 1).ToString(); }
			if (0 < this._SeriesTotal) { res += "/" + this._SeriesTotal.ToString(); }
			res += ".";
			if (0 < this._Episode) { res += (this._Episode - 1).ToString(); }
			if (0 < this._EpisodeTotal) { res += "/" + this._EpisodeTotal.ToString(); }
			res += ".";
			if (0 < this._Part) { res += (this._Part - 1).ToString(); }
			if (0 < this._PartTotal) { res += "/" + this._PartTotal.ToString(); }

			return res;
		}

		private string _ToOnscreen(string pattern=null) {
			string res = "";

			// The default pattern puts each element at base 1 and each total after a "/". For
			// example, Series 1, Episode 42/100, Part 1/8 gives "S1 E42/100 P1/8".
			if (string.IsNullOrEmpty(pattern)) { pattern = "S'S1'/'St1' E'E1'/'Et1' P'P1'/'Pt1'"; }

			Regex aRegex_final = new Regex(@"(?<suppart>\'[SEP](t){0,1}\d+\')");
			MatchCollection aMatcheCollection_final = aRegex_final.Matches(pattern);
			if (aMatcheCollection_final.Count > 0)
			{
				int index = 0;
				List<Match> lM = new List<Match>(from Match match in aMatcheCollection_final select match);
				lM.Sort(delegate(Match m1, Match m2) { return m1.Index.CompareTo(m2.Index); });
				foreach (Match match in lM)
				{
					string prefix = pattern.Substring(index, match.Index - index);
					// Don't go over named regex groups
					foreach (string suppart_c in aRegex_final.GetGroupNames())
					{
						if (!Regex.IsMatch(suppart_c, @"^\d+$")
							&& match.Groups[suppart_c].Success
							) {

							if (match.Value.StartsWith("'St")) {
								// Onscreen output tests for zero or above, while xmltv_ns output
								// tests for above zero. A stored 0 is therefore printed here but
								// omitted there. An unset element writes nothing, and its prefix
								// text is dropped with it.
								if (0 <= this._SeriesTotal) {
									string mbase = match.Value.Replace("'", "").Replace("St", "");
									// A pattern element's number is its base, and the value is
									// shown as stored + base - 1. With 'S1', Series 5 prints "5";
									// with 'S0', it prints "4". Import subtracts the same shift,
									// so the two directions round-trip.
									res += prefix + (this._SeriesTotal - (1 - int.Parse(mbase)));
								}
							} else if (match.Value.StartsWith("'S")) {
								if (0 <= this._Series) {
									string mbase = match.Value.Replace("'", "").Replace("S", "");
									res += prefix + (this._Series - (1 - int.Parse(mbase)));
								}
							} else if (match.Value.StartsWith("'Et")) {
								if (0 <= this._EpisodeTotal) {
									string mbase = match.Value.Replace("'", "").Replace("Et", "");
									res += prefix + (this._EpisodeTotal - (1 - int.Parse(mbase)));
								}
							} else if (match.Value.StartsWith("'E")) {
								if (0 <= this._Episode) {
									string mbase = match.Value.Replace("'", "").Replace("E", "");
									res += prefix + (this._Episode - (1 - int.Parse(mbase)));
								}
							} else if (match.Value.StartsWith("'Pt")) {
								if (0 <= this._PartTotal) {
									string mbase = match.Value.Replace("'", "").Replace("Pt", "");
									res += prefix + (this._PartTotal - (1 - int.Parse(mbase)));
								}
							} else if (match.Value.StartsWith("'P")) {
								if (0 <= this._Part) {
									string mbase = match.Value.Replace("'", "").Replace("P", "");
									res += prefix + (this._Part - (1 - int.Parse(mbase)));
								}
							}
						}
					}
					index = match.Index + match.Value.Length;
				}
				// The text before each element goes out only when that element has a value. With
				// the default pattern and only Series set, the result is "S1", with no dangling "
				// E" or " P".
				res = res.Trim();
			}

			return res;
		}
	}
}
