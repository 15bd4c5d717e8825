/*
 * Sorts the programme elements of an XMLTV document into movie candidates, series candidates and
 * unselected programmes, using thresholds and word lists read from mdbconfig. The Select
 * constructor does all the work in one pass over /tv/programme, running the movie tests and then
 * the series tests on each programme, so one programme can land in both candidate sets. Programmes
 * on excluded channels, or that pass neither test, go to NotSelected instead. While it runs it
 * logs each channel name followed by one marker per programme. UpdateXmltv only holds an MdbIni
 * reference and a set of string fields that all start empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FENRIREL.Common;
using System.Text.RegularExpressions;

namespace BraneRen
{
	partial class PostProcess
	{
		/// <summary>
		/// These static fields belong to the partial PostProcess class as a whole, so every user of
		/// the class shares one instance of each.
		/// </summary>
		private static string processname = "";

		public static string[] episodenum_pattern = null;

		public static Grab grab = new Grab();

		public static XmlDocument Xmltv = new XmlDocument();

		/// <summary>
		/// All results are filled by the constructor; after construction the class only exposes
		/// them.
		/// </summary>
		private class Select
		{

			public Dictionary<int, XmlNode> SelectedMovies { get { return m_selectedmovies; } }
			public Dictionary<int, XmlNode> SelectedSeries { get { return m_selectedseries; } }
			public Dictionary<int, XmlNode> NotSelected { get { return m_notselected; } }
			/// <summary>
			/// Holds the same dictionary objects as SelectedSeries and SelectedMovies, not copies,
			/// under the keys "series" and "movies".
			/// </summary>
			public Dictionary<string, Dictionary<int, XmlNode>> Selections { get { return m_selections; } }

			/// <summary>
			/// Each dictionary is keyed by its own running counter, so keys run 0, 1, 2… in
			/// document order.
			/// </summary>
			Dictionary<int, XmlNode> m_selectedmovies = new Dictionary<int, XmlNode>();
			Dictionary<int, XmlNode> m_selectedseries = new Dictionary<int, XmlNode>();
			Dictionary<int, XmlNode> m_notselected = new Dictionary<int, XmlNode>();

			Dictionary<string, Dictionary<int, XmlNode>> m_selections = new Dictionary<string, Dictionary<int, XmlNode>>();

			public Select(System.Xml.XmlDocument m_xmltv)
			{
				Log.LogLine(Log.Lvl.Info, "Selecting serie and movie candidates:",true,Log.OutputType.All);
				Log.LogLine(Log.Lvl.Info, "      s=serie-candiadate  m=movie-candidate  b=both", true, Log.OutputType.All);

				// Programmes are visited in document order, and the channel headers in the log
				// depend on that order.
				XmlNodeList programmes = m_xmltv.SelectNodes("/tv/programme");

				bool candidate;

				int nonselected = 0;
				int movieselected = 0;
				DateTime dt;

#region Movies

				// The arguments are hours, minutes and seconds, so a configured value such as 90
				// gives a span of 1 hour 30 minutes.
				TimeSpan min_moviespan = new TimeSpan(0, mdbconfig.MovieSelectDuration, 0);
				int min_elements = mdbconfig.MovieSelectMinimum;
				string[] moviemusthave = mdbconfig.MovieSelectMustHave; // required elements (even if maybe empty)
				string[] moviecontains = mdbconfig.MovieSelectContains; // required content within description
				string[] movieoptional = mdbconfig.MovieSelectOptional; // optional (part of optionals must be there
				string[] excludeMovie  = mdbconfig.MovieUnselect;     // exclude description if found
				string[] movieaddif = mdbconfig.MovieSelectAddIf;
				bool eligible = true;
				int matchcount = 0;
#endregion Movies

#region Series

				bool iseligible = true;

				TimeSpan min_seriespan = new TimeSpan(0, mdbconfig.SerieSelectDuration, 0);
				int min_serieselements = mdbconfig.SerieSelectMinimum;
				string[] serieMustHave = mdbconfig.SerieSelectMustHave; // required elements (even if empty)
				string[] serieContains = mdbconfig.SerieSelectContains; // required content within description
				string[] serieOptional = mdbconfig.SerieSelectOptional; // optional (part of optionals must be there
				string[] excludeSeries = mdbconfig.SerieUnselect;		// exclude description if found
				string[] selectaddif = mdbconfig.SerieSelectAddIf;

				bool iscandidate;
				int candidates = 0;
				int serieselected = 0;
				int combineselected = 0;

				string channel = ""; // channel reference
				// Collects the one-letter markers for the current channel; a value of exactly "\n"
				// means no marker has been added since the last header.
				string lastchannel = "\n";
#endregion Series

				foreach (XmlNode prg in programmes)
				{
					iscandidate = false;
					candidate = false;
					string ch = prg.Attributes["channel"].Value;
					Boolean consoleChannelNameDone = false;
					// A header is printed whenever the channel differs from the previous
					// programme's channel, so a channel whose programmes are not contiguous is
					// printed again for each run.
					if (ch != channel)
					{
						channel = ch;
						if (lastchannel == "\n")
						{
							Log.LogLine(Log.Lvl.Info, "", true, Log.OutputType.All);
						}
						else
						{
							// Flushes the markers gathered for the previous channel before the new
							// channel name is logged.
							Log.LogLine(Log.Lvl.Info, lastchannel, Log.OutputType.All);
						}

						Log.LogLine(Log.Lvl.Info, channel, true, Log.OutputType.All);
						lastchannel = "\n";
						consoleChannelNameDone = true;
					}

					if (!mdbconfig.ExcludedChannels.ContainsValue(channel))
					{
						#region Movie select
						if (mdbconfig.Movies2Select)
						{
							eligible = true;
							matchcount = 0;
							// Example of the tag stripping: for "<desc lang=\"en\">a film.</desc>"
							// the split gives "", "desc lang=\"en\">a film." and "/desc>". The
							// second fragment rebuilds "<desc lang=\"en\">" and the third rebuilds
							// "</desc>", and both are replaced by spaces. The dot then becomes a
							// space, which leaves roughly " a film  ". Tags of 50 or more
							// characters stay in the text.
							string show = prg.InnerXml.ToLower();

							// remove specific text riddled within the xml (such as <description...>) 
							string[] subshow = show.Split('<');
							if (subshow.Length > 1)
							{
								foreach (string sss in subshow)
								{
									string ssss = "";
									int spaces = sss.IndexOf(">");
									if (spaces == -1) spaces = sss.IndexOf("<");
									if (spaces !=-1)
									{
										ssss = "<" + sss.Substring(0, spaces + 1);
										if (ssss.Length < 50)
										{
											show = show.Replace(ssss, " ");
										}	
									}
									show = show.Replace(".", " ").Replace(",", " ");
									// Cleanup runs once after each fragment, not once at the end.
									show = scrub.Cleanup(show, "lower", null);
								}
							}
							if (excludeMovie != null)
							{
								foreach (string s in excludeMovie)
								{
									// The loop does not stop early; any single excluded term found
									// in the stripped text rejects the movie.
									if (show.Contains(s)) eligible = false;
								}
							}
							if (eligible)
							{
								// check if all necessary elements are there
								foreach (string ch3e in moviemusthave)
								{
									// Each must-have entry is an XPath query relative to the
									// programme. Each one that is found also counts toward the
									// minimum, so the required elements contribute to the score.
									if (prg.SelectSingleNode(ch3e) == null)
									{
										eligible = false;
									}
									else
									{
										matchcount = matchcount + 1;
									}
								}
							}
							if (eligible)
							{
								string starttime = prg.Attributes["start"].Value;
								dt = Utils.ConvertToTime(prg.Attributes["start"].Value, true);
								// Example: with a 70-minute minimum, a programme running from
								// 20:00 to 21:00 lasts 60 minutes and is rejected.
								if (Utils.ConvertToTime(prg.Attributes["stop"].Value, true) - dt < min_moviespan) eligible = false;
							}
							if (eligible && moviecontains != null)
							{
								// When a contains list is configured, at least one of its terms
								// must appear in the stripped text.
								eligible = false;
								foreach (string s in moviecontains)
								{
									if (show.Contains(s)) eligible = true;
								}
							}
							if (eligible)
							{
								// count optionals required
								matchcount = matchcount + matches(movieoptional, prg);
							}
							// Example: with a minimum of 3, two must-have elements found plus one
							// matching optional ("actor" present, "director" absent) gives 3, and
							// the programme is selected.
							if (matchcount >= min_elements & eligible)
							{
								m_selectedmovies.Add(movieselected, prg);
								movieselected++;

								candidate = true;
							}
							else
							{
								// Clearing eligible lets the check after the series block treat a
								// programme below the threshold as not selected by the movie test.
								eligible = false;
							}
						}
						else
						{
							// With movie selection switched off, only the series result decides
							// whether the programme counts as unselected.
							eligible = false;
						}
						#endregion
						#region Serie Select

						if (mdbconfig.Series2Select)
						{
							candidates = 0;
							iseligible = true;
							string description = prg.InnerXml.ToLower();
							// Unlike the movie text, tags stay in the series text, and only
							// "&amp;" is turned back into "&" before matching.
							description = scrub.Cleanup(description, "lower", null).Replace("&amp;", "&");

							// check for unwanted deviations
							if (excludeSeries != null)
							{
								foreach (string s in excludeSeries)
								{
									if (description.Contains(s))
									{
										iseligible = false;
										// The series loop stops at the first excluded term, while
										// the movie loop keeps going; the result is the same
										// either way.
										break;
									}
								}
							}

							if (iseligible)
							{
								// check if all necessary elements are there
								foreach (string elem in serieMustHave)
								{
									if (prg.SelectSingleNode(elem) == null)
									{
										iseligible = false;
									}
									else
									{
										candidates = candidates + 1;
									}
								}
							}

							if (iseligible)
							{
								string starttime = prg.Attributes["start"].Value;
								dt = Utils.ConvertToTime(prg.Attributes["start"].Value, true);
								if (Utils.ConvertToTime(prg.Attributes["stop"].Value, true) - dt < min_seriespan) iseligible = false;
							}

							if (iseligible && serieContains != null)
							{
								iseligible = false;
								foreach (string s in serieContains)
								{
									if (description.Contains(s)) iseligible = true;
								}
							}

							if (iseligible)
							{
								// count optionals required
								candidates = candidates + matches(serieOptional, prg);
							}

							// This works the same way as the movie threshold, but it uses the
							// unstripped series text and the series settings.
							if (candidates >= min_serieselements & iseligible)
							{
								m_selectedseries.Add(serieselected, prg);
								serieselected++;
								iscandidate = true;
							}
							else
							{
								iseligible = false;
							}
						}
						else
						{
							iseligible = false;
						}
						#endregion

						// Markers: b means both candidates, s means series only and m means movies
						// only. A programme that passes neither test gets "." further down.
						if (iscandidate & candidate)
						{ lastchannel = lastchannel + "b"; combineselected++; }
						else if (iscandidate)
						{ lastchannel = lastchannel + "s"; }
						else if (candidate)
						{ lastchannel = lastchannel + "m"; }

					}
					else
					{
						// The header flag is set only for the first programme after a channel
						// change, so this note appears once per run of an excluded channel.
						if (consoleChannelNameDone)
						{
							Log.LogRaw(Log.Lvl.Info, " : no MDB data requested", Log.OutputType.All);
						}
						m_notselected.Add(nonselected, prg);
						nonselected++;
						// Skipping the rest of the loop keeps the programme from being added to
						// NotSelected a second time by the check below.
						continue;
					}
					if (!eligible && !iseligible)
					{
						m_notselected.Add(nonselected, prg); //add unselected
						nonselected++;
						lastchannel = lastchannel + ".";
					}
				}
				// Logs the markers of the last channel, which no later channel change would flush.
				Log.LogRaw(Log.Lvl.Info, lastchannel, Log.OutputType.All);

				// Only non-empty groups are added, with series inserted before movies.
				if (m_selectedseries.Count != 0) m_selections.Add("series", m_selectedseries);
				if (m_selectedmovies.Count != 0) m_selections.Add("movies", m_selectedmovies);

				// The "both" count is also included in the movie and serie counts.
				Log.LogLine(Log.Lvl.Info, string.Format("Candidates found: {0} movie / {1} serie / {2} both", movieselected, serieselected, combineselected), true, Log.OutputType.All);
				Log.LogLine(Log.Lvl.Info, string.Format(""), true, Log.OutputType.All);
			}

			/// <summary>
			/// Counts the optional names whose matching child element exists on the programme.
			/// "productiondate" and "date" both test date, "subtitle" and "sub-title" both test
			/// sub-title, and "episode" and "episode-num" both test episode-num. The credit roles
			/// are looked up under the credits child, so they count nothing when credits is absent.
			/// Unknown names add 0, a name listed twice counts twice, and a null list returns 0.
			/// </summary>
			private int matches(string[] optionals, XmlNode show)
			{
				int ret = 0;
				if (optionals != null)
				{
					XmlNode credits = show.SelectSingleNode("credits");
					foreach (string sMatch in optionals)
					{

						if (sMatch == "productiondate")
						{
							if (show.SelectSingleNode("date") != null) ret++;
						}
						if (sMatch == "date")
						{
							if (show.SelectSingleNode("date") != null) ret++;
						}
						if (sMatch == "description")
						{
							if (show.SelectSingleNode("description") != null) ret++;
						}
						if (sMatch == "subtitle")
						{
							if (show.SelectSingleNode("sub-title") != null) ret++;
						}
						if (sMatch == "sub-title")
						{
							if (show.SelectSingleNode("sub-title") != null) ret++;
						}
						if (sMatch == "rating")
						{
							if (show.SelectSingleNode("rating") != null) ret++;
						}
						if (sMatch == "category")
						{
							if (show.SelectSingleNode("category") != null) ret++;
						}
						if (sMatch == "episode")
						{
							if (show.SelectSingleNode("episode-num") != null) ret++;
						}
						if (sMatch == "episode-num")
						{
							if (show.SelectSingleNode("episode-num") != null) ret++;
						}
						if (sMatch == "actor")
						{
							if (credits != null && credits.SelectSingleNode("actor") != null) ret++;
						}
						if (sMatch == "director")
						{
							if (credits != null && credits.SelectSingleNode("director") != null) ret++;
						}
						if (sMatch == "producer")
						{
							if (credits != null && credits.SelectSingleNode("producer") != null) ret++;
						}
						if (sMatch == "writer")
						{
							if (credits != null && credits.SelectSingleNode("writer") != null) ret++;
						}
						if (sMatch == "presenter")
						{
							if (credits != null && credits.SelectSingleNode("presenter") != null) ret++;
						}
						if (sMatch == "composer")
						{
							if (credits != null && credits.SelectSingleNode("composer") != null) ret++;
						}
						if (sMatch == "commentator")
						{
							if (credits != null && credits.SelectSingleNode("commentator") != null) ret++;
						}
					}
				}
				return ret;
			}

		}

		/// <summary>
		/// Matches a run of non-whitespace at the start of the string followed by the literal
		/// ".scrub" (or ".modify" in the next pattern), and captures that run. For example,
		/// "title.scrub" captures "title".
		/// </summary>
		private static Regex _expScrub = new Regex(@"^([^\s]*)\.scrub", RegexOptions.Compiled);
		private static Regex _expModify = new Regex(@"^([^\s]*)\.modify", RegexOptions.Compiled);

		private partial class UpdateXmltv
		{
			/// <summary>
			/// Set only by the MdbIni constructor; the parameterless constructor leaves it null.
			/// </summary>
			PostProcess.MdbIni mi;

			/// <summary>
			/// Every string field starts as an empty string instead of null.
			/// </summary>
			private string mdbshowid = "";
			private string mdbepisodeid = "";
			private string mdbepisodenum = "";
			private string mdbepisodesystem = "";

			private string mdbtitle = "";
			private string mdbsubtitle = "";
			private string mdbstarrating = "";
			private string mdbstarratingvotes = "";
			private string mdbcommentsummary = "";
			private string mdbreview = "";
			private string mdbplot = "";
			private string mdbdescription = "";
			private string mdbshowicon = "";
			private string mdbcategory = "";
			private string mdbdirector = "";
			private string mdbactor = "";
			private string mdbproductiondate = "";

			private string epgtitle = "";
			private string epgtitleattribute = "";
			private string epgsubtitle = "";
			private string epgsubtitleattribute = "";
			private string epgdescription = "";
			private string epgdescriptionattribute = "";
			private string epgcredits = "";
			private string epgdirector = "";
			private string epgactor = "";
			private string epgpresenter = "";
			private string epgwriter = "";
			private string epgcomposer = "";
			private string epgcommentator = "";
			private string epgproducer = "";
			private string epgcategory = "";
			private string epgcategoryattribute = "";
			private string epgrating = "";
			private string epgproductiondate = "";
			private string epgstarrating = "";
			private string epgstarratingattribute = "";
			private string epgepisode = "";
			private string epgepisodeattribute = "";
			private string epgshowicon = "";
			private string epgsubtitles = "";
			private string epgpremiere = "";
			private string epgpreviousshown = "";
			private string epgvideoaspect = "";
			private string epgvideoquality = "";
			private string epgreview = "";
			private string epgreviewattribute = "";

			public UpdateXmltv()
			{
			}

			public UpdateXmltv(PostProcess.MdbIni mdbini)
			{
				mi = mdbini;
			}
		}

	}
}
