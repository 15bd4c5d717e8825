/*
 * Turns an index page into a list of show strings and reads per-channel values from it. SplitIndex
 * cuts the page into sections by index_showsplit. Several sections go to MergeIndex, which parses
 * start times with GetTime and sizes each section with IndexTimeSpan before interleaving them; a
 * single section may go to SortIndex. Splitindex operations can then rework the list through
 * m_indexshowsplit. SelectedOperations picks the operations for a scope, and the other public
 * methods pass them to ScrubOperations after storing values in shared fields such as m_index,
 * m_indexglobals, ElementName and ChannelToUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FENRIREL.Common;
using FENRIREL.Common.Extentions;
using Environment = System.Environment;

namespace BraneRen
{
	internal partial class Scrub
	{
		/// <summary>
		/// The text GetElements returns for each section is cut at '|'. An empty section is logged
		/// and sets NoShows for the site, but it gets no entry in the array dictionary. With no
		/// sections configured, the result stays null unless splitindex operations run.
		/// </summary>
		public string[] SplitIndex(string index, SiteIni ScrubStrings)
		{
			ElementName = "index_showsplit";
			string[] IndexShows = null;
			char[] delim = { '|' };
			Dictionary<int, string> ShowsPerIndexPage = new Dictionary<int, string>();
			Dictionary<int, string[]> ShowsPerIndexPageArray = new Dictionary<int, string[]>();
			if (ScrubStrings.IndexShowSplit != null)
			{
				foreach (int indexshowsplitkey in ScrubStrings.IndexShowSplit.Keys)
				{
					// need to call garbage collector to collect all unsused large byte[] objects, othewise there will be memory bulkloss!
					GC.Collect();

					ShowsPerIndexPage[indexshowsplitkey] = GetElements(index, ScrubStrings.IndexShowSplit[indexshowsplitkey], true);
					if (ShowsPerIndexPage[indexshowsplitkey] != "")
					{
						ShowsPerIndexPageArray[indexshowsplitkey] = ShowsPerIndexPage[indexshowsplitkey].Split(delim, StringSplitOptions.RemoveEmptyEntries);
					}
					else
					{
						Log.Enable = Program.config.Logging;
						Log.LogLine(Log.Lvl.Error, "no shows in indexpage!");
						Program.summaries.SiteIniSummaries[ChannelToUpdate.Channel.Site].NoShows = 1;
					}
				}
				// Only non-empty sections are counted, so two configured sections with one empty
				// fall into the single-section branch.
				if (ShowsPerIndexPageArray.Keys.Count > 1)
				{
					IndexShows = MergeIndex(ShowsPerIndexPageArray, ScrubStrings);
				}
				else if (ShowsPerIndexPageArray.Keys.Count == 1)
				{
					// With one section this reads the key of that section, whatever number it
					// has.
					int onekey = ShowsPerIndexPageArray.Keys.First();
					IndexShows = ShowsPerIndexPageArray[onekey];
					// The single section is sorted only when the first string of its spec contains
					// "sort".
					if (ScrubStrings.IndexShowSplit[onekey][0].Contains("sort"))
					{
						IndexShows = SortIndex(IndexShows, ScrubStrings.IndexShowSplit[onekey][0], ScrubStrings.IndexStart, debug);
					}
				}
			}
			// The shows are appended, each followed by '|', to whatever m_indexshowsplit already
			// holds. The splitindex operations then run, and the list is re-read from that field,
			// so the result reflects m_indexshowsplit even when IndexShows was null.
			if (ScrubStrings.Operations.Count > 0)
			{
				Dictionary<int, string> Operation = SelectedOperations("splitindex", ScrubStrings.Operations);
				if (IndexShows != null)
				{
					StringBuilder sb = new StringBuilder(m_indexshowsplit);
					foreach (string show in IndexShows)
					{
						sb.Append(show).Append('|');
					}
					m_indexshowsplit = sb.ToString();
				}
				ScrubOperations(Operation, "splitindex", false, false);
				IndexShows = m_indexshowsplit.Split(delim, StringSplitOptions.RemoveEmptyEntries);
			}
			return IndexShows;
		}

		/// <summary>
		/// Builds a new dictionary, renumbered from 0, with the operations for one scope. It keeps
		/// those whose scope= names that scope, with the tag removed, and every operation without
		/// scope= except those starting with scope.range. Operations scoped elsewhere are dropped.
		/// The loop reads operations[0] to operations[Count-1], so the keys must be exactly
		/// 0..Count-1.
		/// </summary>
		public Dictionary<int, string> SelectedOperations(string scope, Dictionary<int, string> operations)
		{
			Dictionary<int, string> selected = new Dictionary<int, string>();
			int j = 0;

			#region scopes description
			//----- scopes: description -----
			// scope=xmltv([ scope])
			//		xmltv fields like category, icon, language and countrycode to be processed I
			//		only xmltv fields have implicit scope xmltv => not needed to specify this scope
			//		as last parameter in element text. Also valid is no scopes at all.

			// scope=channellist [scope]
			//		channellist fields like channel_name, channel_id and xmltvid to be processed in the sitexml
			//		only these fields have implicit scope channellist => not needed to specify this scope
			//		as last parameter in element text. Also valid is no scopes at all.

			// scope=program [scope]
			//		program field element like title, description etc to be proccessed
			//		these fields have no scope as last parameter in element text. Also
			//		valid is no scopes at all

			// scope=day [scope]
			//		day field element, like day, date, etc to be proccessed
			
			// scope=postback [scope]
			//		postback field element, like postback, postdata to be proccessed

			// scope=index [scope]
			//		index field element, like index_start, index_date, etc. to be processed

			// scope=datelogo [scope]
			//		datelogo field element, like index_date, index_urlchannellogo etc to be processed

			// scope=splitindex [scope]
			//		splitindex field element, like index_showsplit to be processed

			// scope=urlindex [scope]
			//		urlindex field element, to be processed in index page to proceed to program page


			// scope.range=01-12-2010 31-12-2010 [scope.range] or no scope
			// optional scope.range returns true if today is in this range
			// [scopes / scope.range] optional always last parameters in command within element text
			//----------
			#endregion

			for (int i = 0; i < operations.Keys.Count; i++)
			{
				string operation = operations[i];
				if (operation.Contains("scope="))
				{
					// Putting a space before ')' ends a scope name that closes the command. For
					// example, "... scope=splitindex)" becomes "... scope=splitindex )", and the
					// text up to the next space after scope= gives "splitindex". Only the first
					// scope= in an operation is read.
					string scopestring = operation.Replace(")", " )");
					int index = scopestring.IndexOf("scope=");
					scopestring = scopestring.Substring(index, scopestring.IndexOf(" ", index) - index)
						.Split('=')[1];
					if (scopestring == scope)
					{
						// Only "scope=" plus the scope name is removed; the rest of the command
						// stays.
						selected.Add(j, operation.Replace("scope=" + scope, ""));
						j++;
					}
				}
				else if (!(operation.StartsWith("scope.range")))
				{
					selected.Add(j, operation);
					j++;
				}
			}
			return selected;
		}

		/// <summary>
		/// Estimates how many hours each index section covers from its shows' start times. Each
		/// pass lowers the midnight tolerance by half an hour, starting at 23.5 h. A drop from one
		/// show to the next that exceeds the tolerance counts as passing midnight and adds a day.
		/// Passes repeat while the summed spans exceed a day, until the tolerance falls below zero.
		/// The result holds one span per section key plus an extra entry, keyed by the section
		/// count, holding the final tolerance.
		/// </summary>
		Dictionary<int, TimeSpan> IndexTimeSpan(Dictionary<int, string[]> ShowsPerIndexPage, SiteIni ScrubStrings)
		{
			Dictionary<int, TimeSpan> timespans = new Dictionary<int, TimeSpan>();

			DateTime previous = DateTime.Now;
			DateTime first = DateTime.Now.AddDays(+14);
			DateTime last = DateTime.Now.AddDays(-14);
			DateTime current = DateTime.Now;
			TimeSpan s1 = TimeSpan.FromDays(1);
			TimeSpan s2 = TimeSpan.FromDays(0);
			TimeSpan s0 = TimeSpan.FromHours(0.5);
			TimeSpan rangeoverlap = TimeSpan.FromDays(1.0);
			bool overlap = false;
			do
			{
				rangeoverlap = rangeoverlap.Add(-s0);
				s2 = TimeSpan.FromDays(0);
				s1 = TimeSpan.FromDays(1);
				foreach (int indexpagenr in ShowsPerIndexPage.Keys)
				{
					// Seeding previous with the section's own first time makes the first
					// comparison zero, so no day is added to the first show.
					previous = GetTime(ShowsPerIndexPage[indexpagenr][0], previous, ScrubStrings);
					foreach (string index_show in ShowsPerIndexPage[indexpagenr])
					{
						// A show whose time fails to convert is left out, and previous keeps the
						// last good time.
						try
						{
							current = GetTime(index_show, previous, ScrubStrings);
							if ((previous - current) > rangeoverlap)
							{
								current += new TimeSpan(24, 0, 0);
							}
							if (current > last)
							{
								last = current;
							}
							if (current < first)
							{
								first = current;
							}
							previous = current;
						}
						catch { }
					}
					// The ±14 day sentinels are reset after each section, so each span reflects
					// only that section's shows.
					timespans[indexpagenr] = last - first;
					first = DateTime.Now.AddDays(+14);
					last = DateTime.Now.AddDays(-14);
					// At the end of a pass, s1 is one day minus the summed spans (the part of 24 h
					// not yet covered) and s2 is the sum.
					s1 -= timespans[indexpagenr];
					s2 += timespans[indexpagenr];
				}
				overlap = rangeoverlap < TimeSpan.FromHours(0);
			}
			while (s2 > TimeSpan.FromDays(1.0) && !overlap);
			timespans[timespans.Keys.Count] = rangeoverlap;
			// A negative tolerance means no tolerance brought the sections within a day, so every
			// entry is zeroed, the tolerance entry included.
			if (overlap)
			{
				for (int i = 0; i < timespans.Keys.Count; i++)
				{
					timespans[i] = TimeSpan.FromHours(0);
				}
			}
			else
			{
				// The uncovered time is shared out in proportion to each span. For example, spans
				// of 8 h and 12 h with 4 h left become 9.6 h and 14.4 h, totalling 24 h. The last
				// entry, the tolerance, is skipped.
				for (int i = 0; i < timespans.Keys.Count - 1; i++)
				{
					double op = (timespans[i].TotalHours / s2.TotalHours) * s1.TotalHours;
					timespans[i] = timespans[i].Add(TimeSpan.FromHours(op));
				}
			}
			
			return timespans;
		}

		/// <summary>
		/// Makes the same estimate from start times that are already parsed, but tries every
		/// tolerance from 0 to 23.5 h in half-hour steps. It keeps the spans of the pass with the
		/// smallest sum not above three days; because of &lt;=, a later pass wins a tie.
		/// indpgTimeSpans is indexed by section key, so keys must run 0..Count-1. If the best sum
		/// is over 36 h, or no pass qualified, the entries are zeroed (an empty result stays
		/// empty).
		/// </summary>
		Dictionary<int, TimeSpan> IndexTimeSpan(Dictionary<int, DateTime[]> StartTimes)
		{
			Dictionary<int, TimeSpan> timespans = new Dictionary<int, TimeSpan>();
			TimeSpan[] indpgTimeSpans = new TimeSpan[StartTimes.Count];

			DateTime previous = DateTime.Now;
			DateTime first = DateTime.Now.AddDays(+14);
			DateTime last = DateTime.Now.AddDays(-14);
			DateTime current = DateTime.Now;

			TimeSpan n1 = TimeSpan.FromDays(1);
			TimeSpan s1 = TimeSpan.FromDays(1);
			TimeSpan s2 = TimeSpan.FromDays(0);
			TimeSpan ovrlmin = TimeSpan.FromDays(3);
			TimeSpan s0 = TimeSpan.FromHours(0.5);
			TimeSpan rangeoverlap = TimeSpan.FromDays(0.0);
			bool overlap = false;
			do
			{
				s2 = TimeSpan.FromDays(0);
				s1 = TimeSpan.FromDays(1);
				foreach (int indexpagenr in StartTimes.Keys)
				{
					previous = StartTimes[indexpagenr][0];
					foreach (DateTime time in StartTimes[indexpagenr])
					{
						current = time;
						// With tolerance 0, any step back counts as crossing midnight. For
						// example, 22:00, 23:30, 00:30 gives a 23 h drop, so 00:30 moves to the
						// next day and the span is 2.5 h.
						if ((previous - current) > rangeoverlap)
						{
							current += new TimeSpan(24, 0, 0);
						}
						if (current > last)
						{
							last = current;
						}
						if (current < first)
						{
							first = current;
						}
						previous = current;
					}
					indpgTimeSpans[indexpagenr] = last - first;
					first = DateTime.Now.AddDays(14);
					last = DateTime.Now.AddDays(-14);
					s1 -= indpgTimeSpans[indexpagenr];
					s2 += indpgTimeSpans[indexpagenr];
				}
				if (s2 <= ovrlmin)
				{
					foreach (int key in StartTimes.Keys)
					{
						timespans[key] = indpgTimeSpans[key];
					}
					// The extra entry records the tolerance of the best pass. MergeIndex uses it
					// as the day-wrap limit when no explicit timespan is given.
					timespans[StartTimes.Keys.Count] = rangeoverlap;
					ovrlmin = s2;
					n1 = s1;
				}
				// This is evaluated on every pass, but only the value from the final minimum
				// decides the outcome.
				overlap = ovrlmin > TimeSpan.FromHours(36);
				rangeoverlap = rangeoverlap.Add(s0);
			}
			while (rangeoverlap < TimeSpan.FromDays(1));
			if (overlap)
			{
				for (int i = 0; i < timespans.Keys.Count; i++)
				{
					timespans[i] = TimeSpan.FromHours(0);
				}
			}
			else
			{
				for (int i = 0; i < timespans.Keys.Count - 1; i++)
				{
					// Each span gets its share of n1, the uncovered time of the chosen pass.
					double op = (timespans[i].TotalHours / ovrlmin.TotalHours) * n1.TotalHours;
					timespans[i] = timespans[i].Add(TimeSpan.FromHours(op));
				}
			}
			return timespans;
		}

		/// <summary>
		/// Returns one show's start time, or previous unchanged when the text is not exactly two
		/// numeric parts. '.', ',' and apostrophes all become ':', so "20.15" becomes "20:15" and
		/// parses to today at 20:15. AM/PM is ignored for the numeric check but kept for the parse,
		/// so "8:15 PM" passes. A value with seconds splits into three parts and falls back to
		/// previous. A value such as "25:70" passes the check, and Convert.ToDateTime then throws
		/// to the caller.
		/// </summary>
		DateTime GetTime(string IndexShow, DateTime previous, SiteIni ScrubStrings)
		{
			DateTime current = previous;
			string datetime = GetElements(IndexShow, ScrubStrings.IndexStart, true);
			datetime = datetime.Replace('.', ':').Replace(',', ':').Replace('\'', ':');
			bool IsTimeStamp = true;
			double number;
			string[] datetimesplit = datetime.Split(':');
			if (datetimesplit.Length == 2)
			{
				IsTimeStamp = !(double.TryParse(datetimesplit[0].Trim(), out number) && double.TryParse(datetimesplit[1].Replace("AM", "").Replace("PM", "").Trim(), out number));
			}

			if (!IsTimeStamp)
			{
				current = Convert.ToDateTime(
					datetime,
					System.Globalization.CultureInfo.CurrentCulture);
			}
			return current;
		}

		/// <summary>
		/// Interleaves the shows of several index sections into one list. Blocks of consecutive
		/// shows are taken from sections 0, 1, … in turn, cycling until every show is placed. A
		/// block ends at a separator text, or at a time gap when the section has no separator.
		/// Placed entries are set to null in the caller's arrays. Returns null when there are no
		/// shows or no usable time structure.
		/// </summary>
		string[] MergeIndex(Dictionary<int, string[]> ShowsPerIndexpage, SiteIni ScrubStrings)
		{
			string[] IndexShows = null;
			int totlength = 0;
			foreach (int key in ShowsPerIndexpage.Keys)
			{
				totlength += ShowsPerIndexpage[key].Length;
			}
			if (totlength != 0)
			{
				Dictionary<int, DateTime[]> StartTimes = new Dictionary<int, DateTime[]>();
				DateTime[] mergedtimes = new DateTime[totlength];
				foreach (int key in ShowsPerIndexpage.Keys)
				{
					// Each section starts from DateTime's default value, so a first show with no
					// readable time gets that value.
					DateTime previous = new DateTime();
					DateTime[] times = new DateTime[ShowsPerIndexpage[key].Length];
					int j = 0;
					foreach (string show in ShowsPerIndexpage[key])
					{
						times[j] = GetTime(show, previous, ScrubStrings);
						previous = times[j];
						j++;
					}
					StartTimes[key] = times;
				}

				bool ShowError = false;
				// Stays true only when every section's first spec string contains timespan=, so
				// that all spans are given explicitly. One section without it switches the merge
				// to the estimated spans.
				bool noAutoTimespan = true;
				foreach (int indxpgsplitnr in ScrubStrings.IndexShowSplit.Keys)
				{
					if (!(ScrubStrings.IndexShowSplit[indxpgsplitnr][0].Contains("timespan=")))
					{
						noAutoTimespan = false;
					}
				}
				bool debug = false;
				TimeSpan totaltimespan = TimeSpan.FromHours(0);
				Dictionary<int, TimeSpan> timespans = IndexTimeSpan(StartTimes);
				foreach (int key in timespans.Keys)
				{
					totaltimespan = totaltimespan.Add(timespans[key]);
				}
				// A zero total means IndexTimeSpan found no structure. The merge still runs when
				// every section gives its own timespan.
				ShowError = (totaltimespan == TimeSpan.FromHours(0));
				if (!ShowError || noAutoTimespan)
				{
					IndexShows = new string[totlength];
					string[] seperator = new string[ScrubStrings.IndexShowSplit.Keys.Count];
					TimeSpan[] timespanlimits = new TimeSpan[ScrubStrings.IndexShowSplit.Keys.Count];
					TimeSpan totaltimespanlimt = TimeSpan.FromHours(0);
					TimeSpan maxspanlimit = TimeSpan.FromHours(0);
					foreach (int indxpgsplitnr in ScrubStrings.IndexShowSplit.Keys)
					{
						string[] splitvars = { "debug", "separator=", "timespan=", " ", ")" };
						if (ScrubStrings.IndexShowSplit[indxpgsplitnr][0].Contains("debug"))
						{
							debug = true;
						}
						//Find callback separator in index element in the indexpage sections
						if (ScrubStrings.IndexShowSplit[indxpgsplitnr][0].Contains("separator="))
						{
							// Takes the value after separator=, cut at the next space, ')' or
							// keyword, with quotes removed. For example, separator="<hr>"
							// timespan=6) gives <hr>. These arrays are indexed by section key, so
							// keys must be 0..Count-1.
							seperator[indxpgsplitnr] = ScrubStrings.IndexShowSplit[indxpgsplitnr][0].Substring(ScrubStrings.IndexShowSplit[indxpgsplitnr][0].IndexOf("separator=")).Split(splitvars, StringSplitOptions.None)[1].Replace("\"", "");
						}
						if (noAutoTimespan)
						{
							// The timespan is given in hours and is read from the piece after
							// "timespan=".
							timespanlimits[indxpgsplitnr] = TimeSpan.FromHours(Utils.ConvertToDouble(ScrubStrings.IndexShowSplit[indxpgsplitnr][0].Substring(ScrubStrings.IndexShowSplit[indxpgsplitnr][0].IndexOf("timespan=")).Split(splitvars, StringSplitOptions.None)[1].Replace("\"","")));
							if (timespanlimits[indxpgsplitnr] > maxspanlimit)
							{
								maxspanlimit = timespanlimits[indxpgsplitnr];
							}
						}
						else
						{
							timespanlimits[indxpgsplitnr] = timespans[indxpgsplitnr];
						}
					}
					// The largest explicit timespan becomes the day-wrap limit. Without one, the
					// tolerance entry that IndexTimeSpan stores under its last key is used.
					if (maxspanlimit != totaltimespanlimt)
					{
						totaltimespanlimt = maxspanlimit;
					}
					else
					{
						totaltimespanlimt = timespans[timespans.Keys.Count - 1];
					}
					int indxpg = 0, indxpgsplt = 1, i = 1;
					TimeSpan shift = TimeSpan.FromDays(1);
					TimeSpan callbackstrings = TimeSpan.FromDays(0);
					DateTime current = StartTimes[0][0];
					try
					{
						if (StartTimes[0][1] - current < (timespanlimits[0].Add(-shift)))
						{
							callbackstrings.Add(shift);
						}
					}
					catch { }
					DateTime previous = current;
					bool ShowHasSeperator = false;
					// Section 0's first show is placed directly and nulled, so the scan starts at
					// that section's second show.
					IndexShows[0] = ShowsPerIndexpage[indxpg][0];
					ShowsPerIndexpage[indxpg][0] = null;
					// Sweeps sections 0..n-1 repeatedly until all totlength slots are filled. Each
					// visit to a section takes one block.
					while (i < totlength)
					{
						while (indxpg < ShowsPerIndexpage.Keys.Count)
						{
							if (ShowsPerIndexpage[indxpg].Length > 0)
							{
								// Skips shows of this section already placed in earlier sweeps.
								while (indxpgsplt < ShowsPerIndexpage[indxpg].Length && ShowsPerIndexpage[indxpg][indxpgsplt] == null)
								{
									indxpgsplt++;
									if (indxpgsplt >= ShowsPerIndexpage[indxpg].Length)
									{
										break;
									}
								}
							}
							// Takes shows one by one until a boundary before the next show is
							// found. The show after the boundary waits for the next sweep.
							while (!ShowHasSeperator && indxpgsplt < ShowsPerIndexpage[indxpg].Length)
							{
								current = StartTimes[indxpg][indxpgsplt] + callbackstrings;
								IndexShows[i] = ShowsPerIndexpage[indxpg][indxpgsplt];
								mergedtimes[i] = current;
								ShowsPerIndexpage[indxpg][indxpgsplt] = null;
								indxpgsplt++;
								i++;
								// The boundary is judged against the next show of the same
								// section, so a section's last show never sets it.
								if ((indxpgsplt) < ShowsPerIndexpage[indxpg].Length)
								{
									if (seperator[indxpg] == null)
									{
										previous = StartTimes[indxpg][indxpgsplt] + callbackstrings;
										// A drop larger than the limit is taken as a new day. The
										// next show, and through callbackstrings every later time,
										// move a day ahead.
										if ((current - previous) > totaltimespanlimt)
										{
											previous = previous + TimeSpan.FromDays(1);
											callbackstrings = callbackstrings + TimeSpan.FromDays(1);
										}
										// A smaller drop shifts the next time by a day only for
										// this comparison. With a 6 h limit, 11:30 followed by
										// 06:00 becomes 06:00 the next day, an 18.5 h gap.
										if ((previous - current) < TimeSpan.FromHours(0))
										{
											previous = previous + TimeSpan.FromDays(1);
										}
										// A gap longer than 24 h minus the section's span cannot
										// lie inside one block, so the block ends here. With a 6 h
										// span the threshold is 18 h, so the 18.5 h gap above ends
										// the block.
										if ((previous - current) > (TimeSpan.FromDays(1).Add(-timespanlimits[indxpg])))
										{
											ShowHasSeperator = true;
										}
									}
									else
									{
										// With a separator, the next show starts a new block when
										// it contains the separator text.
										ShowHasSeperator = ShowsPerIndexpage[indxpg][indxpgsplt].Contains(seperator[indxpg]);
									}
								}
							}
							// The next section is scanned from index 0; the null skip then finds
							// its first unplaced show.
							ShowHasSeperator = false;
							indxpg++;
							indxpgsplt = 0;
						}
						indxpg = 0;
						current = DateTime.Now;
					}
				}
				else
				{
					IndexShows = null;
					Log.LogLine(Log.Lvl.Error, "No suitable time structure found to merge the indexpage pages!!");
					Log.LogLine(Log.Lvl.Error, "Unable to update Channel, try again later");
				}
				// Debug output is written when a section asks for debug and Silent is off. It is
				// always written on error, so the unmerged times can be inspected.
				if ((debug && !Silent) || ShowError)
				{
					if (!ShowError)
					{
						Log.LogLine(Log.Lvl.Debug, "Merging of the shows of indexpages fractions");
					}
					Log.LogLine(Log.Lvl.Debug, "Unsorted startimes in index page sections:");
					string unsortedindex;
					unsortedindex = "";
					foreach (int section in StartTimes.Keys)
					{
						unsortedindex = "";
						Log.LogLine(Log.Lvl.Debug, "Indexpage section " + section);
						for (int t = 0; t < StartTimes[section].Length; t++)
						{
							unsortedindex += StartTimes[section][t].ToShortTimeString() + " ";
							double mod20 = (Utils.ConvertToDouble(t.ToString()) / 20);
							string indexing = mod20.ToString("F2").Split('.')[1];
							// Flushes the line each time t is a nonzero multiple of 20, detected
							// by the two fraction digits of t/20 being 00.
							if (t != 0 && mod20.ToString("F2").Split('.')[1] == "00")
							{
								Log.LogLine(Log.Lvl.Debug, unsortedindex);
								unsortedindex = "";
							}
						}
					}
					if (!ShowError)
					{
						Log.LogLine(Log.Lvl.Debug, "Sorted and merged startimes:");
						unsortedindex = "";
						for (int t = 0; t < mergedtimes.Length; t++)
						{
							unsortedindex += mergedtimes[t].ToShortTimeString() + " ";
							double mod20 = (Utils.ConvertToDouble(t.ToString()) / 20);
							string indexing = mod20.ToString("F2").Split('.')[1];
							if (t != 0 && mod20.ToString("F2").Split('.')[1] == "00")
							{
								Log.LogLine(Log.Lvl.Debug, unsortedindex);
								unsortedindex = "";
							}
						}
					}
					Log.LogLine(Log.Lvl.Debug, "");
				}
			}
			return IndexShows;
		}

		/// <summary>
		/// Reorders one section's shows by start time, treating the values as hours. It walks the
		/// list taking each show that is less than an hour (offset) earlier than the last one
		/// taken, and skips ahead past shows that fall back in time. Skipped shows are picked up on
		/// later passes that restart at the first untaken show. Taken shows become "" in the
		/// caller's array, and unfilled output slots stay "".
		/// </summary>
		string[] SortIndex(string[] indexshows, string sortcommand, string[] scrubstringsstart, bool debug)
		{
			string[] sortedshows = new string[indexshows.Length];
			string[] unsortedshows = new string[indexshows.Length];
			string[] unsortedsortedshows = new string[indexshows.Length];
			for (int i = 0; i < sortedshows.Length; i++)
			{
				sortedshows[i] = "";
			}
			if (debug && !Silent)
			{
				for (int i = 0; i < unsortedsortedshows.Length; i++)
				{
					unsortedsortedshows[i] = "";
					unsortedshows[i] = "";
				}
			}
			double offset = 1;// 1e sort command number e,d. 1+
			double cutoff = 20;//1e sort command number e.g. 20-
			bool ShowAfterFullHour = true;
			string[] command = null;
			if (sortcommand.Contains("@"))
			{
				char[] seperators1 = { '@' };
				char[] seperators2 = { ' ', ')' };
				char[] seperators3 = { ',' };
				// The command is the text after '@' up to a space or ')', split on commas.
				// "fullhour" or "halfhour" choose the automatic skip target. Anything else is a
				// list of skip targets used in turn; for example, @6,12,18 gives 6, 12 and 18.
				command = sortcommand.Split(seperators1, StringSplitOptions.RemoveEmptyEntries)[1].Split(seperators2, StringSplitOptions.RemoveEmptyEntries)[0].Split(seperators3, StringSplitOptions.RemoveEmptyEntries);
				switch (command[0])
				{
					case "fullhour":
						command = null;
						ShowAfterFullHour = true;
						break;
					case "halfhour":
						command = null;
						ShowAfterFullHour = false;
						break;
				}
			}

			double previous = Utils.ConvertToDouble(GetElements(indexshows[0], scrubstringsstart, true).Replace(".", ":"));
			double current = 0;
			sortedshows[0] = indexshows[0];
			if (debug && !Silent)
			{
				unsortedsortedshows[0] = GetElements(indexshows[0], scrubstringsstart, true).Replace(".", ":");
				unsortedshows[0] = unsortedsortedshows[0];
			}
			indexshows[0] = "";
			int j = 1;
			bool consecutive24hshift = false;
			int k = 0;
			for (int i = 1; i < indexshows.Length; i++)
			{
				string timestamp = GetElements(indexshows[i], scrubstringsstart, true).Replace(".", ":");
				if (timestamp != "")
				{
					current = Utils.ConvertToDouble(timestamp);
					// A drop of more than 20 (cutoff) counts as passing midnight, so 23 followed
					// by 1 compares as 25. This also forces a restart after the next skip.
					if (previous - current > cutoff)
					{
						current = current + 24;
						consecutive24hshift = true;
					}
					// A step back of under an hour is still accepted, so 20.5 after 21 stays in
					// place.
					if (current > (previous - offset))
					{
						sortedshows[j] = indexshows[i];
						if (debug && !Silent)
						{
							unsortedsortedshows[j] = timestamp;
							unsortedshows[i] = timestamp;
						}
						previous = current;
						indexshows[i] = "";
						j++;
					}
					else
					{
						// For an out-of-order show, the target is the next command value. Without
						// a command, it is the next full hour after the last taken time, or the
						// next half hour in halfhour mode when more than half an hour remains; for
						// example, previous 7.2 gives 8, or 7.5 in halfhour mode.
						double sortoffset = 0.0;
						int sortcommandlength = 100;
						if (command != null)
						{
							if (k < command.Length)
							{
								sortoffset = Utils.ConvertToDouble(command[k]);
							}
							sortcommandlength = command.Length;
						}
						else
						{
							sortoffset = Math.Floor(previous) + 1;
							if ((!ShowAfterFullHour) && ((sortoffset - previous) > 0.5))
							{
								sortoffset = sortoffset - 0.5;
							}
						}
						// Shows below the target are passed over and left for a later pass. The
						// scan stops at the first show at or above the target, or at the last
						// show.
						while (sortoffset > current && i < indexshows.Length - 1)
						{
							i++;
							current = Utils.ConvertToDouble(GetElements(indexshows[i], scrubstringsstart, true).Replace(".", ":"));
						}
						k++;
						// A new pass starts from the first untaken show with previous 0 once the
						// command list is used up, after a midnight shift, or at the end of the
						// list. With no command, the length of 100 means a restart on count needs
						// 101 skips.
						if (k == sortcommandlength + 1 || consecutive24hshift || i == indexshows.Length - 1)
						{
							i = 0;
							while (indexshows[i] == "")
							{
								i++;
							}
							previous = 0;
							consecutive24hshift = false;
							k = 0;
						}

						// Steps back so the for loop's increment lands on the show just found,
						// which is then tested against previous again.
						i--;
					}
				}
				else
				{
					indexshows[i] = "";
				}
			}
			if (debug && !Silent)
			{
				FENRIREL.Common.Log.Enable = debug;
				// Needs a '(' in the sort command, because the logged text is taken after it.
				Log.LogLine(Log.Lvl.Debug, "index_showsplit sorting command: " + sortcommand.Split('(')[1].Replace(")", "").Replace("debug ", ""));
				Log.LogLine(Log.Lvl.Debug, "unsorted startimes:");
				string unsortedindex = "";
				for (int i = 0; i < unsortedshows.Length; i++)
				{
					unsortedindex += unsortedshows[i] + " ";
					double mod20 = (Utils.ConvertToDouble(i.ToString()) / 20);
					string indexing = mod20.ToString("F2").Split('.')[1];
					if (i != 0 && mod20.ToString("F2").Split('.')[1] == "00")
					{
						Log.LogLine(Log.Lvl.Debug, unsortedindex);
						unsortedindex = "";
					}
				}
				Log.LogLine(Log.Lvl.Debug, "sorted startimes:");
				unsortedindex = "";
				for (int i = 0; i < unsortedsortedshows.Length; i++)
				{
					unsortedindex += unsortedsortedshows[i] + " ";
					double mod20 = (Utils.ConvertToDouble(i.ToString()) / 20);
					string indexing = mod20.ToString("F2").Split('.')[1];
					if (i != 0 && mod20.ToString("F2").Split('.')[1] == "00")
					{
						Log.LogLine(Log.Lvl.Debug, unsortedindex);
						unsortedindex = "";
					}
				}
				Log.LogLine(Log.Lvl.Debug, "");
			}
			return sortedshows;
		} // end function SortIndex

		/// <summary>
		/// Reads the site channel and site id lists from the index page. It then reads every
		/// property of scrubstrings.index marked with TempElement, storing each result in the
		/// same-named property of m_index through reflection. Finally it runs the
		/// channellist-scoped operations. ElementName is set before each extraction to the element
		/// being read.
		/// </summary>
		public void ScrubSiteIdAndSiteChannel(string index, SiteIni scrubstrings)
		{
			IndexPage = index;
			Page = IndexPage;
			IndexScrub = false;
			ElementName = "index_site_channel";
			m_indexsitechannel = GetMultiElement(IndexPage, scrubstrings.IndexSiteChannel);
			ElementName = "index_site_id";
			m_indexsiteid = GetMultiElement(IndexPage, scrubstrings.IndexSiteId);
			foreach (var propertyInfo in scrubstrings.index.GetType().GetProperties())
			{
				// The break stops at the first TempElement attribute, so each property is read
				// once.
				foreach (var attr in propertyInfo.GetPublicCustomAttributes(false))
				{
					if (attr is TempElement)
					{

						ElementName = "index_" + propertyInfo.Name;
						var tempItem = GetMultiElement(IndexPage,
							(Dictionary<int, string[]>) propertyInfo.GetValue(scrubstrings.index, null));
						// RW_Elements needs a property with the same name; otherwise GetProperty
						// returns null and the SetValue call throws.
						typeof (RW_Elements)
							.GetProperty(propertyInfo.Name)
							.SetValue(m_index, tempItem, null);
						break;
					}

				}
			}
			if (scrubstrings.Operations.Count > 0)
			{
				Dictionary<int, string> Operation = SelectedOperations("channellist", scrubstrings.Operations);
				ScrubOperations(Operation, "index", true, false);
			}
		}

		/// <summary>
		/// Runs the urlindex operations only when some operation starts with url_index or is scoped
		/// to urlindex. Returns UrlIndex as it stands afterwards, whether or not it changed.
		/// </summary>
		public string ScrubUrlIndexModified(SiteIni scrubstrings)
		{
			IndexScrub = false;
			bool index_globalselected = false;
			foreach (var item in scrubstrings.Operations)
			{
				if (item.Value.StartsWith("url_index") || item.Value.Contains("scope=urlindex")) index_globalselected = true;
			}
			if (index_globalselected)
			{
				Dictionary<int, string> Operation = SelectedOperations("urlindex", scrubstrings.Operations);
				ScrubOperations(Operation, "urlindex", false, false);
			}
			return UrlIndex;
		}

		/// <summary>
		/// Runs the urlindex operations in subpage mode only when a urlindex-scoped operation
		/// targets index_variable_element or a global_ element named after an RW_GlobalElements
		/// property. The inner break leaves only the property loop, so the remaining operations are
		/// still checked.
		/// </summary>
		public void UrlVariable(SiteIni scrubstrings)
		{
			bool index_globalselected = false;
			foreach (var operation in scrubstrings.Operations)
			{
				if (operation.Value.Contains("scope=urlindex"))
				{
					if (operation.Value.StartsWith("index_variable_element"))
					{
						index_globalselected = true;
						break;
					}
					foreach (var propertyInfo in typeof(RW_GlobalElements).GetProperties())
					{
						if (operation.Value.StartsWith("global_" + propertyInfo.Name) && operation.Value.Contains("scope=urlindex"))
						{
							index_globalselected = true;
							break;		
						}
					}
				}
			}
			if (index_globalselected)
			{
				Dictionary<int, string> Operation = SelectedOperations("urlindex", scrubstrings.Operations);
				ScrubOperations(Operation, "subpage", false, false);
			}
		}

		/// <summary>
		/// Re-reads globals, the variable element and TempElement properties from the given page
		/// without changing IndexPage or Page. It then runs either the urlindex or the postback
		/// operations, depending on the minimum software version in the header.
		/// </summary>
		public void ScrubPostData(string index, SiteIni scrubstrings)
		{
			IndexScrub = false;
			foreach (var propertyInfo in typeof(RW_GlobalElements).GetProperties())
			{
				ElementName = "global_"+ propertyInfo.Name;
				// Each RW_GlobalElements property is paired by name with a List<string> property
				// of RW_IniGlobalElements. The extracted text goes to m_indexglobals and is copied
				// on to ChannelToUpdate.Globals.
				propertyInfo.SetValue(m_indexglobals, GetElements(index, (typeof(RW_IniGlobalElements).GetProperty(propertyInfo.Name).GetValue(scrubstrings.IndexGlobals, null) as List<string>).ToArray(), true), null);
				propertyInfo.SetValue(ChannelToUpdate.Globals, propertyInfo.GetValue(m_indexglobals, null), null);
			}
			ElementName = "index_variable_element";
			m_indexvariableelement = GetElements(index, scrubstrings.IndexVariableElement, true);
			// Copied even when empty; ScrubDateAndLogo instead keeps the earlier value.
			ChannelToUpdate.VariableElement = m_indexvariableelement;
			foreach (var propertyInfo in scrubstrings.index.GetType().GetProperties())
			{
				foreach (var attr in propertyInfo.GetPublicCustomAttributes(false))
				{
					if (attr is TempElement)
					{
						var tempItem = GetMultiElement(index, (Dictionary<int, string[]>) propertyInfo.GetValue(scrubstrings.index, null));
						typeof (RW_Elements)
							.GetProperty(propertyInfo.Name)
							.SetValue(m_index, tempItem, null);
						break;
					}

				}
			}
			// The version is read from ChannelToUpdate.ScrubStrings, not from the scrubstrings
			// argument. Older site files run their urlindex-scoped operations here in index mode.
			if (scrubstrings.Operations.Count > 0)
			{
				Dictionary<int, string> Operation;
				// This is needed to be backwards compatible.
				if ( (FENRIREL.Common.ConsoleVersion)ChannelToUpdate.ScrubStrings.Header.MinSw < (FENRIREL.Common.ConsoleVersion)"111.532" )
				{
					Operation = SelectedOperations("urlindex", scrubstrings.Operations);
					ScrubOperations(Operation, "index", false, false);
				}
				else
				{
					Operation = SelectedOperations("postback", scrubstrings.Operations);
					ScrubOperations(Operation, "postback", false, false);
				}
			}
		}

		/// <summary>
		/// Makes the index page the current page, reads the date, channel logo url, globals and
		/// variable element from it, then runs the datelogo-scoped operations in index mode.
		/// </summary>
		public void ScrubDateAndLogo(string index, SiteIni scrubstrings)
		{
			IndexPage = index;
			Page = IndexPage;
			IndexScrub = false;
			ElementName = "index_date";
			m_date = GetElements(index, scrubstrings.IndexDate, true);
			ElementName = "index_urlchannellogo";
			m_urlchannellogo = GetElements(index, scrubstrings.UrlChannelLogo, true);
			foreach (var propertyInfo in typeof(RW_GlobalElements).GetProperties())
			{
				ElementName = "global_" + propertyInfo.Name;
				propertyInfo.SetValue(m_indexglobals, GetElements(index, (typeof(RW_IniGlobalElements).GetProperty(propertyInfo.Name).GetValue(scrubstrings.IndexGlobals, null) as List<string>).ToArray(), true), null);
				propertyInfo.SetValue(ChannelToUpdate.Globals, propertyInfo.GetValue(m_indexglobals, null), null);
			}
			ElementName = "index_variable_element";
			m_indexvariableelement = GetElements(index, scrubstrings.IndexVariableElement, true);
			// An empty variable element leaves the channel's earlier value in place.
			if (m_indexvariableelement != "")
			{
				ChannelToUpdate.VariableElement = m_indexvariableelement;
			}

			
			if (scrubstrings.Operations.Count > 0)
			{
				Dictionary<int, string> Operation = SelectedOperations("datelogo", scrubstrings.Operations);
				ScrubOperations(Operation, "index", false, false);
			}
		}
	}
}
