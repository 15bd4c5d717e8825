/*
 * Merges movie-database ("mdb") data into an XMLTV guide. UpdateXmltv.Expand turns a placeholder
 * token into the text of one stored guide or mdb field. The Select constructor walks every
 * programme in the guide and sorts each one into movie candidates, series candidates, or not
 * selected, using the rules in PostProcess.mdbconfig. MdbScrub holds URL and page slots plus the
 * mdb fields, and AddLmdbData fills those fields from one result XML node. Fields that hold
 * several values keep them joined by "|", and Expand swaps that "|" for a separator the caller
 * asks for.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;

namespace LorveTro {
	partial class PostProcess {

		partial class UpdateXmltv {

			/// <summary>
			/// Takes a token such as "actor(', ')" and returns the matching field. Quotes are
			/// removed first, giving "actor(, )". Splitting on '(' then gives ["actor", ", )"], and
			/// dropping the ")" leaves the separator ", ". So an actor list "A|B" comes back as "A,
			/// B".
			/// </summary>
			public string Expand(string part) {
				string expandedpart = part;
				string sep = "|";

				// Quotes are stripped before the split so that a quoted separator made of spaces
				// or commas survives as literal text.
				string[] partsep = part.Replace("'", "").Split('(');

				// The separator is used only when there is exactly one '('. A token with no '('
				// keeps the default "|", so a multi-valued field is returned unchanged.
				if (partsep.Length == 2) {
					sep = partsep[1].Replace(")", "");
				}

				switch (partsep[0]) {
					case "mdb-showid":
						expandedpart = mdbshowid;
						break;
					case "mdb-episodeid":
						expandedpart = mdbepisodeid;
						break;
					case "mdb-episodenum":
						expandedpart = mdbepisodenum;
						break;
					// "mdb-episode" and "mdb-episodenum" both return the same value.
					case "mdb-episode":
						expandedpart = mdbepisodenum;
						break;
					case "mdb-title":
						expandedpart = mdbtitle;
						break;
					case "mdb-subtitle":
						expandedpart = mdbsubtitle;
						break;
					case "mdb-starrating":
						expandedpart = mdbstarrating;
						break;
					case "mdb-commentsummary":
						// Only the multi-valued fields go through Replace; the single-valued
						// fields are returned as stored.
						expandedpart = mdbcommentsummary.Replace("|", sep);
						break;
					case "mdb-review":
						expandedpart = mdbreview;
						break;
					case "mdb-plot":
						expandedpart = mdbplot;
						break;
					case "mdb-description":
						expandedpart = mdbdescription;
						break;
					case "mdb-showicon":
						expandedpart = mdbshowicon;
						break;
					case "mdb-director":
						expandedpart = mdbdirector.Replace("|", sep);
						break;
					case "mdb-actor":
						expandedpart = mdbactor.Replace("|", sep);
						break;
					case "mdb-productiondate":
						expandedpart = mdbproductiondate;
						break;
					case "title":
						expandedpart = epgtitle;
						break;
					case "subtitle":
						expandedpart = epgsubtitle;
						break;
					case "description":
						expandedpart = epgdescription;
						break;
					case "credits":
						expandedpart = epgcredits.Replace("|", sep);
						break;
					case "director":
						expandedpart = epgdirector.Replace("|", sep);
						break;
					case "actor":
						expandedpart = epgactor.Replace("|", sep);
						break;
					case "presenter":
						expandedpart = epgpresenter.Replace("|", sep);
						break;
					case "writer":
						expandedpart = epgwriter.Replace("|", sep);
						break;
					case "composer":
						expandedpart = epgcomposer.Replace("|", sep);
						break;
					case "commentator":
						expandedpart = epgcommentator.Replace("|", sep);
						break;
					case "producer":
						expandedpart = epgproducer.Replace("|", sep);
						break;
					case "category":
						expandedpart = epgcategory.Replace("|", sep);
						break;
					case "rating":
						expandedpart = epgrating.Replace("|", sep);
						break;
					case "productiondate":
						expandedpart = epgproductiondate;
						break;
					case "starrating":
						expandedpart = epgstarrating;
						break;
					case "episodenum":
						expandedpart = epgepisode;
						break;
					// "episode" and "episodenum" both map to the same guide field.
					case "episode":
						expandedpart = epgepisode;
						break;
					case "showicon":
						expandedpart = epgshowicon;
						break;
					case "review":
						expandedpart = epgreview;
						break;
					case "aspect":
						expandedpart = epgvideoaspect;
						break;
					case "quality":
						expandedpart = epgvideoquality;
						break;
					// An unknown token is logged, and the method returns the input part unchanged,
					// quotes and parentheses included.
					default:
						Program.utils.Log("\n- - - Warning! Mdb Element '" + partsep[0] + "' not recognised!");
						break;
				}
				return expandedpart;
			}
		}

		/// <summary>
		/// All the classification happens in the constructor; callers then read the four
		/// dictionaries through their properties.
		/// </summary>
		class Select {

			/// <summary>
			/// Keys are a running count starting at 0, so key order follows the order in which
			/// shows were accepted, which is guide order.
			/// </summary>
			private Dictionary<int, XmlNode> m_selectedmovies = new Dictionary<int, XmlNode>();
			public Dictionary<int, XmlNode> SelectedMovies {
				get {
					return m_selectedmovies;
				}
			}

			private Dictionary<int, XmlNode> m_selectedseries = new Dictionary<int, XmlNode>();
			public Dictionary<int, XmlNode> SelectedSeries {
				get {
					return m_selectedseries;
				}
			}

			/// <summary>
			/// Holds shows on excluded channels and shows that neither the movie test nor the
			/// series test accepted, under its own 0-based counter.
			/// </summary>
			private Dictionary<int, XmlNode> m_notselected = new Dictionary<int, XmlNode>();
			public Dictionary<int, XmlNode> NotSelected {
				get {
					return m_notselected;
				}
			}

			/// <summary>
			/// Gets a "series" entry and a "movies" entry only when the matching dictionary is
			/// non-empty, so a missing key means no candidates of that kind.
			/// </summary>
			private Dictionary<string, Dictionary<int, XmlNode>> m_selections = new Dictionary<string, Dictionary<int, XmlNode>>();
			public Dictionary<string, Dictionary<int, XmlNode>> Selections {
				get {
					return m_selections;
				}
			}

			/// <summary>
			/// The movie test and the series test run independently on each show, so one programme
			/// can land in both SelectedMovies and SelectedSeries.
			/// </summary>
			public Select(XmlDocument m_xmltv) {

				Console.WriteLine("Selecting serie and movie candidates:");
				Console.WriteLine("\n      s=serie-candiadate  m=movie-candidate  b=both\n");

				Program.utils.Log("Selecting movie and serie candidates:");

				// "//programme" matches programme elements at any depth, in document order.
				XmlNodeList xnl = m_xmltv.SelectNodes("//programme"); // get all programmes

				int unselectCounter = 0;
				DateTime ts;
				DateTime te;

				// movies
				TimeSpan movieMinduration = new TimeSpan(0, PostProcess.mdbconfig.MovieSelectDuration, 0);
				// The must-have elements that are present also count toward this minimum, together
				// with the optional matches.
				int movieOptionalMinimum = PostProcess.mdbconfig.MovieSelectMinimum;
				string[] movieMustHave = PostProcess.mdbconfig.MovieSelectMustHave;
				string[] movieMustContain = PostProcess.mdbconfig.MovieSelectContains;
				string[] movieOptional = PostProcess.mdbconfig.MovieSelectOptional;
				string[] movieMustNotHave = PostProcess.mdbconfig.MovieUnselect;

				// These flags are declared outside the loop. When a selection type is disabled,
				// its flag is forced to false for every show, so the not-selected test always sees
				// a value for the current show.
				bool movieSelect = true;
				int movieOptionalCount = 0;
				int moviesFoundCounter = 0;
				bool movieFound;

				// series
				TimeSpan serieMinduration = new TimeSpan(0, PostProcess.mdbconfig.SerieSelectDuration, 0);
				int serieOptionalMinimum = PostProcess.mdbconfig.SerieSelectMinimum;
				string[] serieMustHave = PostProcess.mdbconfig.SerieSelectMustHave;
				string[] serieMustContain = PostProcess.mdbconfig.SerieSelectContains;
				string[] serieOptional = PostProcess.mdbconfig.SerieSelectOptional;
				string[] serieMustNotHave = PostProcess.mdbconfig.SerieUnselect;

				bool serieSelect = true;
				int serieOptionalCount = 0;
				int seriesFoundCounter = 0;
				// True only when the show was actually added to the series dictionary; it drives
				// the progress letter.
				bool m_serieSelect;

				int bothFoundCounter = 0;
				string currentchannel = "";

				foreach (XmlNode showNode in xnl) {

					// Reset for each show, so the progress output reflects only the current
					// programme.
					m_serieSelect = false;
					movieFound = false;

					// Every programme must have a channel attribute; the output assumes shows of
					// one channel come in a contiguous run.
					string channelid = showNode.Attributes["channel"].Value;
					bool hit = false;

					// hit marks the first show of each channel run, so the excluded-channel notice
					// prints once per run.
					if (channelid != currentchannel) {
						currentchannel = channelid;
						Console.WriteLine("\n" + currentchannel);
						hit = true;
					}

					// Process shows on included channel only
					if (!PostProcess.mdbconfig.ExcludedChannels.ContainsValue(currentchannel)) {

						#region Select movies candidates

						// The movie test rejects a show in this order: a must-not-have keyword, a
						// missing must-have element, a too-short duration, no must-contain
						// keyword, and finally too few required plus optional matches.
						if (PostProcess.mdbconfig.Movies2Select) {
							movieOptionalCount = 0;
							movieSelect = true;
							// The keyword tests work on lower-cased inner XML with tags removed,
							// not on the XML nodes.
							string showInnerXML = showNode.InnerXml.ToLower();

							// remove xml tags
							string[] checkSI = showInnerXML.Split('<');
							if (checkSI.Length > 1) {
								foreach (string checkToken in checkSI) {
									string checkhit = "";
									int pointer = checkToken.IndexOf(">");
									if (pointer == -1) {
										pointer = checkToken.IndexOf("<");
									}
									if (pointer != -1) {
										checkhit = "<" + checkToken.Substring(0, pointer + 1);
										if (checkhit.Length < 50) {
											showInnerXML = showInnerXML.Replace(checkhit, " ");
										}
									}
									// The punctuation replacement and Cleanup run on every pass of
									// the loop, not once after it.
									showInnerXML = showInnerXML.Replace(".", " ").Replace(",", " ");
									showInnerXML = PostProcess.scrub.Cleanup(showInnerXML, "lower");
								}
							}

							// Matching is by substring on the cleaned text: any single hit rejects
							// the show. A null list skips the test.
							if (movieMustNotHave != null) {
								foreach (string s in movieMustNotHave) {
									if (showInnerXML.Contains(s)) {
										movieSelect = false;
									}
								}
							}

							if (movieSelect) {

								// Each must-have entry is an XPath relative to the programme. One
								// missing entry rejects the show, but every entry that is found
								// still adds to the count.
								foreach (string s in movieMustHave) {
									if (showNode.SelectSingleNode(s) == null) {
										movieSelect = false;
									} else {
										movieOptionalCount++;
									}
								}
							}

							// Duration is stop minus start. Example: 20:00 to 21:30 is 90 minutes,
							// which passes an 80-minute MovieSelectDuration and fails a 100-minute
							// one.
							if (movieSelect) {
								string strstart = showNode.Attributes["start"].Value;
								ts = Program.utils.ConvertToTime(showNode.Attributes["start"].Value, true, null);
								te = Program.utils.ConvertToTime(showNode.Attributes["stop"].Value, true, null);
								if ((te - ts) < movieMinduration) {
									movieSelect = false;
								}
							}

							// The flag is first cleared, so at least one must-contain keyword has
							// to appear. A null list imposes no requirement.
							if (movieSelect && movieMustContain != null) {
								movieSelect = false;
								foreach (string s in movieMustContain) {
									if (showInnerXML.Contains(s)) {
										movieSelect = true;
									}
								}
							}

							// Optional matches are counted only for shows still accepted, which
							// avoids XPath lookups on rejected shows.
							if (movieSelect) {
								movieOptionalCount += matches(movieOptional, showNode);
							}

							// Example: two must-have elements found plus one optional match gives
							// 3, which meets a minimum of 3. The show is stored under the current
							// movie counter.
							if (movieOptionalCount >= movieOptionalMinimum && movieSelect != false) {
								m_selectedmovies.Add(moviesFoundCounter, showNode);
								moviesFoundCounter++;
								movieFound = true;
							} else {
								movieSelect = false;
							}
						} else {
							movieSelect = false;
						}
						#endregion 

						#region Select serie candidates

						// The same pipeline as for movies, with the series settings from mdbconfig
						// and its own counters.
						if (PostProcess.mdbconfig.Series2Select) {
							serieOptionalCount = 0;
							serieSelect = true;
							string showInnerXML = showNode.InnerXml.ToLower();

							// remove xml tags
							string[] checkS = showInnerXML.Split('<');
							if (checkS.Length > 1) {
								foreach (string checkToken in checkS) {
									string checkhit = "";
									int pointer = checkToken.IndexOf(">");
									if (pointer == -1) {
										pointer = checkToken.IndexOf("<");
									}
									if (pointer != -1) {
										checkhit = "<" + checkToken.Substring(0, pointer + 1);
										if (checkhit.Length < 50) {
											showInnerXML = showInnerXML.Replace(checkhit, " ");
										}
									}
									showInnerXML = showInnerXML.Replace(".", " ").Replace(",", " ");
									// Unlike the movie text, "&amp;" is turned back into "&" here,
									// so series keywords containing '&' can match.
									showInnerXML = PostProcess.scrub.Cleanup(showInnerXML, "lower").Replace("&amp;", "&");
								}
							}

							if (serieMustNotHave != null) {
								foreach (string s in serieMustNotHave) {
									if (showInnerXML.Contains(s)) {
										serieSelect = false;
									}
								}
							}

							if (serieSelect) {

								foreach (string s in serieMustHave) {
									if (showNode.SelectSingleNode(s) == null) {
										serieSelect = false;
									} else {
										serieOptionalCount++;
									}
								}
							}

							if (serieSelect) {
								string strstart = showNode.Attributes["start"].Value;
								ts = Program.utils.ConvertToTime(showNode.Attributes["start"].Value, true, null);
								te = Program.utils.ConvertToTime(showNode.Attributes["stop"].Value, true, null);
								if ((te - ts) < serieMinduration) {
									serieSelect = false;
								}
							}

							if (serieSelect && serieMustContain != null) {
								serieSelect = false;
								foreach (string s in serieMustContain) {
									if (showInnerXML.Contains(s)) {
										serieSelect = true;
									}
								}
							}

							if (serieSelect) {
								serieOptionalCount += matches(serieOptional, showNode);
							}

							// Written differently from the movie branch, but a show is added only
							// when it passes every test and reaches the minimum.
							if (serieOptionalCount >= serieOptionalMinimum) {
								if (serieSelect) {
									m_selectedseries.Add(seriesFoundCounter, showNode);
									seriesFoundCounter++;
									m_serieSelect = true;
								}
							} else {
								serieSelect = false;
							}
						} else {
							serieSelect = false;
						}
						#endregion

						// progress
						if (m_serieSelect && movieFound != false) {
							Console.Write("b");
							bothFoundCounter++;
						} else if (m_serieSelect) {
							Console.Write("s");
						} else if (movieFound) {
							Console.Write("m");
						}

					} else {
						// Shows on excluded channels skip both tests and go straight to
						// NotSelected.
						if (hit) { Console.Write(" : no MDB data requested"); }
						m_notselected.Add(unselectCounter, showNode);
						unselectCounter++;
					}

					// The channel check stops excluded-channel shows from being added to
					// NotSelected twice. For those shows the flags may still hold the previous
					// show's values.
					if (!movieSelect && !serieSelect && !PostProcess.mdbconfig.ExcludedChannels.ContainsValue(currentchannel)) { 
						m_notselected.Add(unselectCounter, showNode);
						unselectCounter++;
						Console.Write("."); 
					}
				}

				// Selections is filled only after the loop, with the same dictionary instances
				// that the properties expose.
				if (m_selectedseries.Count != 0) {
					m_selections.Add("series",m_selectedseries);
				}
				if (m_selectedmovies.Count != 0) {
					m_selections.Add("movies",m_selectedmovies);
				}

				Console.WriteLine("\nFound " + moviesFoundCounter + " movie - and " + seriesFoundCounter + " serie candidates.");
				Console.WriteLine("      " + bothFoundCounter + " shows are selected as both\n");
				Program.utils.Log("Found " + moviesFoundCounter + " movie - and " + seriesFoundCounter + " serie candidates.");
				Program.utils.Log("      " + bothFoundCounter + " shows are selected as both\n");
			}

			/// <summary>
			/// Counts how many of the optional names are present on the show.
			/// "productiondate"/"date", "subtitle"/"sub-title" and "episode"/"episode-num" test the
			/// same element, so listing both names of a pair counts one element twice. Unknown
			/// names add nothing, and a null list gives 0.
			/// </summary>
			private int matches(string[] optionals,XmlNode show) {
				int m = 0;

				if (optionals != null) {

					// The credits node is looked up once. Person names are searched only as its
					// direct children, and the count stays 0 for them when credits is absent.
					XmlNode credits = show.SelectSingleNode("credits");

					foreach (string optionalstr in optionals) {

						switch (optionalstr) {
							case "productiondate":
								if (show.SelectSingleNode("date") != null) {
									m++;
								}
								break;
							case "date":
								if (show.SelectSingleNode("date") != null) {
									m++;
								}
								break;
							case "description":
								if (show.SelectSingleNode("description") != null) {
									m++;
								}
								break;
							case "subtitle":
								if (show.SelectSingleNode("sub-title") != null) {
									m++;
								}
								break;
							case "sub-title":
								if (show.SelectSingleNode("sub-title") != null) {
									m++;
								}
								break;
							case "rating":
								if (show.SelectSingleNode("rating") != null) {
									m++;
								}
								break;
							case "category":
								if (show.SelectSingleNode("category") != null) {
									m++;
								}
								break;
							case "actor":
								if (credits != null && credits.SelectSingleNode("actor") != null) {
									m++;
								}
								break;
							case "director":
								if (credits != null && credits.SelectSingleNode("director") != null) {
									m++;
								}
								break;
							case "producer":
								if (credits != null && credits.SelectSingleNode("producer") != null) {
									m++;
								}
								break;
							case "writer":
								if (credits != null && credits.SelectSingleNode("writer") != null) {
									m++;
								}
								break;
							case "presenter":
								if (credits != null && credits.SelectSingleNode("presenter") != null) {
									m++;
								}
								break;
							case "composer":
								if (credits != null && credits.SelectSingleNode("composer") != null) {
									m++;
								}
								break;
							case "commentator":
								if (credits != null && credits.SelectSingleNode("commentator") != null) {
									m++;
								}
								break;
							case "episode":
								if (show.SelectSingleNode("episode-num") != null) {
									m++;
								}
								break;
							case "episode-num":
								if (show.SelectSingleNode("episode-num") != null) {
									m++;
								}
								break;
						}
					}
				}

				return m;
			}	
		}

		public partial class MdbScrub {

			#region private vars
			/// <summary>
			/// The primary URL is kept apart from the eight numbered slots; Refresh does not clear
			/// it.
			/// </summary>
			private string m_urlprimary = "";
			/// <summary>
			/// Eight numbered URL slots, each paired with a bool that starts true; MdbP1 to MdbP8
			/// run parallel to them.
			/// </summary>
			private string m_urlp1 = "";
			private bool m_urlp1valid = true;
			private string m_urlp2 = "";
			private bool m_urlp2valid = true;
			private string m_urlp3 = "";
			private bool m_urlp3valid = true;
			private string m_urlp4 = "";
			private bool m_urlp4valid = true;
			private string m_urlp5 = "";
			private bool m_urlp5valid = true;
			private string m_urlp6 = "";
			private bool m_urlp6valid = true;
			private string m_urlp7 = "";
			private bool m_urlp7valid = true;
			private string m_urlp8 = "";
			private bool m_urlp8valid = true;
			/// <summary>
			/// PrimaryPage, like UrlPrimary, survives Refresh; MdbP1 to MdbP8 are cleared with the
			/// URL slots.
			/// </summary>
			private string m_primarypage = "";
			private string m_mdbp1 = "";
			private string m_mdbp2 = "";
			private string m_mdbp3 = "";
			private string m_mdbp4 = "";
			private string m_mdbp5 = "";
			private string m_mdbp6 = "";
			private string m_mdbp7 = "";
			private string m_mdbp8 = "";
			private string m_showid = "";
			/// <summary>
			/// Unlike the string fields, this array starts as null; AddLmdbData replaces it with a
			/// one-element array.
			/// </summary>
			private string[] m_showids;
			private string m_xtitle = "";
			private string m_xsubtitle = "";
			private string m_xproductiondate = "";
			private string m_xactor = "";
			private string m_xdirector = "";
			private bool m_firsttitlematch;
			private string m_mdbtitle = "";
			private string m_mdbsubtitle = "";
			private string m_mdbepisodeid = "";
			private string m_mdbepisode = "";
			private string m_mdbproductiondate = "";
			private string m_mdbactor = "";
			private string m_mdbdirector = "";
			private string m_mdbstarrating = "";
			private string m_mdbstarratingvotes = "";
			private string m_mdbcommentsummary = "";
			private string m_mdbreview = "";
			private string m_mdbplot = "";
			private string m_mdbdescription = "";
			private string m_mdbshowicon = "";
			private string m_mdbvariableelement = "";
			private string m_mdbtemp_1 = "";
			private string m_mdbtemp_2 = "";
			private string m_mdbtemp_3 = "";
			private string m_mdbtemp_4 = "";
			private string m_mdbtemp_5 = "";
			private string m_mdbtemp_6 = "";
			/// <summary>
			/// These three have getters only, so callers can read them but never assign them
			/// through the properties; they start as null.
			/// </summary>
			private string[] m_convertedscrubstring;
			private Dictionary<int, string[]> m_convertedscrubdict;
			private string m_actualpage;
			private int m_mdbrun;
			#endregion //private vars

			#region public vars

			public string UrlPrimary {
				get { return m_urlprimary; }
				set { m_urlprimary = value; }
			}

			public string UrlP1 {
				get { return m_urlp1; }
				set { m_urlp1 = value; }
			}

			public string UrlP2 {
				get { return m_urlp2; }
				set { m_urlp2 = value; }
			}

			public string UrlP3 {
				get { return m_urlp3; }
				set { m_urlp3 = value; }
			}

			public string UrlP4 {
				get { return m_urlp4; }
				set { m_urlp4 = value; }
			}

			public string UrlP5 {
				get { return m_urlp5; }
				set { m_urlp5 = value; }
			}

			public string UrlP6 {
				get { return m_urlp6; }
				set { m_urlp6 = value; }
			}

			public string UrlP7 {
				get { return m_urlp7; }
				set { m_urlp7 = value; }
			}

			public string UrlP8 {
				get { return m_urlp8; }
				set { m_urlp8 = value; }
			}

			public string PrimaryPage {
				get { return m_primarypage; }
				set { m_primarypage = value; }
			}

			public string MdbP1 {
				get { return m_mdbp1; }
				set { m_mdbp1 = value; }
			}

			public string MdbP2 {
				get { return m_mdbp2; }
				set { m_mdbp2 = value; }
			}

			public string MdbP3 {
				get { return m_mdbp3; }
				set { m_mdbp3 = value; }
			}

			public string MdbP4 {
				get { return m_mdbp4; }
				set { m_mdbp4 = value; }
			}

			public string MdbP5 {
				get { return m_mdbp5; }
				set { m_mdbp5 = value; }
			}

			public string MdbP6 {
				get { return m_mdbp6; }
				set { m_mdbp6 = value; }
			}

			public string MdbP7 {
				get { return m_mdbp7; }
				set { m_mdbp7 = value; }
			}

			public string MdbP8 {
				get { return m_mdbp8; }
				set { m_mdbp8 = value; }
			}

			public string XTitle {
				get { return m_xtitle; }
				set { m_xtitle = value; }
			}

			public string XSubTitle {
				get { return m_xsubtitle; }
				set { m_xsubtitle = value; }
			}

			public string XProductionDate {
				get { return m_xproductiondate; }
				set { m_xproductiondate = value; }
			}

			public string XActor {
				get { return m_xactor; }
				set { m_xactor = value; }
			}

			public string XDirector {
				get { return m_xdirector; }
				set { m_xdirector = value; }
			}

			public bool FirstTitleMatch {
				get { return m_firsttitlematch; }
				set { m_firsttitlematch = value; }
			}

			public string MdbTitle {
				get { return m_mdbtitle; }
				set { m_mdbtitle = value; }
			}

			public string MdbSubTitle {
				get { return m_mdbsubtitle; }
				set { m_mdbsubtitle = value; }
			}

			public string MdbEpisodeId {
				get { return m_mdbepisodeid; }
				set { m_mdbepisodeid = value; }
			}

			public string MdbEpisode {
				get { return m_mdbepisode; }
				set { m_mdbepisode = value; }
			}

			public string MdbProductionDate {
				get { return m_mdbproductiondate; }
				set { m_mdbproductiondate = value; }
			}

			public string MdbActor {
				get { return m_mdbactor; }
				set { m_mdbactor = value; }
			}

			public string MdbDirector {
				get { return m_mdbdirector; }
				set { m_mdbdirector = value; }
			}

			public string MdbStarrating {
				get { return m_mdbstarrating; }
				set { m_mdbstarrating = value; }
			}

			public string MdbStarratingVotes {
				get { return m_mdbstarratingvotes; }
				set { m_mdbstarratingvotes = value; }
			}

			public string MdbCommentSummary {
				get { return m_mdbcommentsummary; }
				set { m_mdbcommentsummary = value; }
			}

			public string MdbReview {
				get { return m_mdbreview; }
				set { m_mdbreview = value; }
			}

			public string MdbPlot {
				get { return m_mdbplot; }
				set { m_mdbplot = value; }
			}

			public string MdbDescription {
				get { return m_mdbdescription; }
				set { m_mdbdescription = value; }
			}

			public string MdbShowicon {
				get { return m_mdbshowicon; }
				set { m_mdbshowicon = value; }
			}

			public string MdbVariableElement {
				get { return m_mdbvariableelement; }
				set { m_mdbvariableelement = value; }
			}

			public string MdbTemp_1 {
				get { return m_mdbtemp_1; }
				set { m_mdbtemp_1 = value; }
			}

			public string MdbTemp_2 {
				get { return m_mdbtemp_2; }
				set { m_mdbtemp_2 = value; }
			}

			public string MdbTemp_3 {
				get { return m_mdbtemp_3; }
				set { m_mdbtemp_3 = value; }
			}

			public string MdbTemp_4 {
				get { return m_mdbtemp_4; }
				set { m_mdbtemp_4 = value; }
			}

			public string MdbTemp_5 {
				get { return m_mdbtemp_5; }
				set { m_mdbtemp_5 = value; }
			}

			public string MdbTemp_6 {
				get { return m_mdbtemp_6; }
				set { m_mdbtemp_6 = value; }
			}

			public string ShowId {
				get { return m_showid; }
				set { m_showid = value; }
			}

			public string[] ShowIds {
				get { return m_showids; }
				set { m_showids = value; }
			}

			public string[] ConvertedScrubstring {
				get { return m_convertedscrubstring; }
			}

			public Dictionary<int, string[]> ConvertedScrubDict {
				get { return m_convertedscrubdict; }
			}

			public string ActualPage {
				get { return m_actualpage; }
			}

			public int MdbRun {
				get { return m_mdbrun; }
				set { m_mdbrun = value; }
			}

			#endregion //public vars

			/// <summary>
			/// The field initializers leave every string field as "" and every bool slot as true
			/// before any method runs.
			/// </summary>
			public MdbScrub() {
			}

			/// <summary>
			/// Clears the eight URL slots and the eight MdbP slots. The primary URL and page, and
			/// all mdb fields, keep their values.
			/// </summary>
			public void Refresh() {
				m_urlp1 = "";
				m_urlp2 = "";
				m_urlp3 = "";
				m_urlp4 = "";
				m_urlp5 = "";
				m_urlp6 = "";
				m_urlp7 = "";
				m_urlp8 = "";
				m_mdbp1 = "";
				m_mdbp2 = "";
				m_mdbp3 = "";
				m_mdbp4 = "";
				m_mdbp5 = "";
				m_mdbp6 = "";
				m_mdbp7 = "";
				m_mdbp8 = "";
			}

			/// <summary>
			/// Copies values from the child elements of one result node into the fields, logging
			/// each value found and printing a dot. A field changes only when its element exists.
			/// Title is cleared first, but director, actor, production date and comment summary are
			/// appended to whatever they already hold, so repeated calls on one instance add up.
			/// </summary>
			public void AddLmdbData(XmlNode xn) {

				// A fresh one-element array on each call; its single entry stays null when there
				// is no showid element.
				m_showids = new string[1];

				//LookUp: Show IDs
				XmlNode n = xn.SelectSingleNode("showid");
				if (n != null) {
					m_showids[0] = n.InnerText;
					Program.utils.Log("ShowId = " + m_showids[0]);
					Console.Write(".");
				}

				// Only the first episodeid, episode-num and sub-title elements are used.
				XmlNodeList xnl = xn.SelectNodes("episodeid");
				if (xnl.Count != 0) {
					m_mdbepisodeid = xnl[0].InnerText;
					Program.utils.Log("EpisodeId = " + m_mdbepisodeid);
					Console.Write(".");
				}

				xnl = xn.SelectNodes("episode-num");
				if (xnl.Count != 0) {
					m_mdbepisode = xnl[0].InnerText;
					Program.utils.Log("Episode = " + m_mdbepisode);
					Console.Write(".");
				}

				m_mdbtitle = "";
				// Titles are joined with a leading "|" that is removed afterwards: "A" and "B"
				// give "|A|B", then "A|B".
				xnl = xn.SelectNodes("titles/title");
				if (xnl.Count != 0) {
					foreach (XmlNode s in xnl) {
						m_mdbtitle = m_mdbtitle + "|" + s.InnerText;
					}
					if (m_mdbtitle.StartsWith("|")) { m_mdbtitle = m_mdbtitle.Substring(1); }
					Program.utils.Log("Title = " + m_mdbtitle);
					Console.Write(".");
				}

				xnl = xn.SelectNodes("sub-title");
				if (xnl.Count != 0) {
					m_mdbsubtitle = xnl[0].InnerText;
					Program.utils.Log("Subtitle = " + m_mdbsubtitle);
					Console.Write(".");
				}

				// When the votes attribute is missing, a newline is printed instead of the second
				// dot.
				xnl = xn.SelectNodes("star-rating");
				if (xnl.Count != 0) {
					m_mdbstarrating = xnl[0].InnerText;
					Program.utils.Log("Starrating = " + m_mdbstarrating);
					Console.Write(".");
					if (xnl[0].Attributes["votes"] != null) {
						m_mdbstarratingvotes = xnl[0].Attributes["votes"].Value;
                        Program.utils.Log("Starratingvotes = " + m_mdbstarratingvotes);
						Console.Write(".");
					} else {
						Console.Write("\n");
					}
				}

				xnl = xn.SelectNodes("description");
				if (xnl.Count != 0) {
					m_mdbdescription = xnl[0].InnerText;
					// Only the log is shortened; the field keeps the full text. A 100-character
					// description logs its first 60 characters followed by " ....". Because d
					// never exceeds the length, Substring stays in range.
					int d = m_mdbdescription.Length;
					string extension = "";
					if (d > 60) {
						d = 60;
						extension = " ....";
					}
					Program.utils.Log("Description = " + m_mdbdescription.Substring(0, d) + extension);
					Console.Write(".");
				}

				// "credits//director" finds director elements at any depth under credits. The
				// field keeps every name, while the log shows only the first.
				xnl = xn.SelectNodes("credits//director");
				if (xnl.Count != 0) {
					foreach (XmlNode s in xnl) {
						m_mdbdirector = m_mdbdirector + "|" + s.InnerText;
					}
					if (m_mdbdirector.StartsWith("|")) { m_mdbdirector = m_mdbdirector.Substring(1); }
					string mdbdirector = m_mdbdirector.Split('|')[0];
					Program.utils.Log("Director = " + mdbdirector);
					Console.Write(".");
				}

				xnl = xn.SelectNodes("credits//actor");
				if (xnl.Count != 0) {
					foreach (XmlNode s in xnl) {
						m_mdbactor = m_mdbactor + "|" + s.InnerText;
					}
					if (m_mdbactor.StartsWith("|")) { m_mdbactor = m_mdbactor.Substring(1); }
					string mdbactor = m_mdbactor.Split('|')[0];
					Program.utils.Log("Lead Actor = " + mdbactor);
					Console.Write(".");
				}

				xnl = xn.SelectNodes("date");
				if (xnl.Count != 0) {
					foreach (XmlNode s in xnl) {
						m_mdbproductiondate = m_mdbproductiondate + "|" + s.InnerText;
					}
					if (m_mdbproductiondate.StartsWith("|")) { m_mdbproductiondate = m_mdbproductiondate.Substring(1); }
					Program.utils.Log("Productiondate = " + m_mdbproductiondate);
					Console.Write(".");
				}

				// Each summary is appended with a trailing "|", and the last "|" is cut off
				// afterwards: "x" and "y" give "x|y|", then "x|y".
				xnl = xn.SelectNodes("commentsummaries//commentsummary");
				if (xnl.Count != 0) {
					foreach (XmlNode s in xnl) {
						m_mdbcommentsummary = m_mdbcommentsummary + s.InnerText + "|";
					}
					if (m_mdbcommentsummary.Contains("|")) { m_mdbcommentsummary = m_mdbcommentsummary.Substring(0, m_mdbcommentsummary.LastIndexOf("|")); }
					string mdbfirst_commentsummary = m_mdbcommentsummary.Split('|')[0];
					Program.utils.Log("First CommentSummary = " + mdbfirst_commentsummary);
					Console.Write(".");
				}

				xnl = xn.SelectNodes("review");
				if (xnl.Count != 0) {
					m_mdbreview = xnl[0].InnerText;
                    int d = m_mdbreview.Length;
					string extension = "";
                    if (d > 60) {
						d = 60;
						extension = " ....";
					}
                    Program.utils.Log("Review = " + m_mdbreview.Substring(0, d) + extension);
					Console.Write(".");
				}

				xnl = xn.SelectNodes("plot");
				if (xnl.Count != 0) {
					m_mdbplot = xnl[0].InnerText;
					int d = m_mdbplot.Length;
					string extension = "";
					if (d > 60) {
						d = 60;
						extension = " ....";
					}
					Program.utils.Log("Plot = " + m_mdbplot.Substring(0, d) + extension);
					Console.Write(".");
				}

				// Only the src attribute of the first icon is used; an icon without src leaves the
				// field unchanged.
				xnl = xn.SelectNodes("icon");
				if (xnl.Count != 0) {
					if (xnl[0].Attributes["src"] != null) {
						m_mdbshowicon = xnl[0].Attributes["src"].Value;
                        int d = m_mdbshowicon.Length;
						string extension = "";
						if (d > 60) {
							d = 60;
							extension = " ....";
						}
                        Program.utils.Log("Show Icon = " + m_mdbshowicon.Substring(0, d) + extension);
						Console.Write(".");
					}
				}
			}
		}
	}
}
