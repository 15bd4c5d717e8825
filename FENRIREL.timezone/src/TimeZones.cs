using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using FENRIREL.logger;
using System.Text.RegularExpressions;

namespace FENRIREL.timezone
{
	public class TimeZones
	{
		static string s_TZ = null;
		private static TimeZones Instance
		{
			get 
			{
				// The lock makes the database load at most once when several threads first ask for
				// the instance.
				lock(m_lockObjec)
				{
					if (m_instance == null)
					{
						m_instance = new TimeZones();
					}

					return m_instance;
				}
			}
		}

		public static void Initialize(string path)
		{
			s_TZ = Path.Combine(path, "oraTZ_5.tar.gz");

			TimeZones temp = Instance;
		}

		/// <summary>
		/// Runs once through Instance, after Initialize has set the database path. When the file is
		/// missing it is produced by UpdateTz first, and exceptions from that path are not logged.
		/// </summary>
		private TimeZones()
		{
			if(System.IO.File.Exists(s_TZ))
			{
				try
				{
					constructor(s_TZ, "tar.gz");
				}
				catch(Exception e)
				{
					LogMessageList lml = new LogMessageList();
					lml.LogLine(logger.Log.LogLevel.ERROR, "An error occured while attempting to create the timezone database.");
					lml.LogLine(logger.Log.LogLevel.ERROR, e.Message);
					lml.LogLine(logger.Log.LogLevel.ERROR, e.StackTrace);
					throw;
				}
			}
			else
			{
				
				UpdateTz.Main(new string[]{s_TZ});
				constructor(s_TZ, "tar.gz");
			}
		}

		public void constructor(string file, string Load)
		{
			switch (Load)
			{
				case "embedded":
					TimeZones.Database.LoadEmbeddedData(file);
					new TimeZones.Zone();
					break;

				case "tar.gz":
					TimeZones.Database.LoadFile(file);
					new TimeZones.Zone();
					break;

				case "File":
					TimeZones.Database.LoadFiles(file);
					new TimeZones.Zone();
					break;

				default:
					break;
			}
		}

		#region Database
		public static class Database
		{
			#region Static Constructor
			static Database()
			{
				m_zones = new Dictionary<string, TimeZones.Zone>();
				m_rules = new Dictionary<string, List<TimeZones.Rule>>();
				m_links = new Dictionary<string, string>();
			}
			#endregion

			public static Dictionary<string, List<TimeZones.Rule>> Rules
			{ get { return m_rules; } }

			public static Dictionary<string, TimeZones.Zone> Zones
			{ get { return m_zones; } }

			#region Reset
			public static void Reset()
			{
				m_zones.Clear();
				m_rules.Clear();
				m_links.Clear();
			}
			#endregion

			#region GetZone
			/// <summary>
			/// An alias is resolved to its target zone; unknown names return null.
			/// </summary>
			public static TimeZones.Zone GetZone(string zoneName)
			{
				if(m_zones.ContainsKey(zoneName))
				{
					return m_zones[ zoneName ];
				}
				else if(m_links.ContainsKey(zoneName))
				{
					return m_zones[ m_links[zoneName] ];
				}
				else
				{
					return null;
				}
			}
			#endregion

			#region GetZoneNames
			public static string[] GetZoneNames()
			{
				// Aliases come first, then zone names.
				string[] ZoneNames = new string[m_zones.Keys.Count + m_links.Keys.Count];

				int i = 0;
				foreach(string key1 in m_links.Keys)
				{
					ZoneNames[i] = key1;
					i++;
				}

				foreach(string key2 in m_zones.Keys)
				{
					ZoneNames[i] = key2;
					i++;
				}

				return ZoneNames;
			}
			#endregion

			#region LoadFile
			/// <summary>
			/// The first non-comment line must start with link, rule or zone, or the file is not
			/// loaded. Lines that are neither rule nor link are treated as zone lines or
			/// continuations of the last zone, so defaultZone carries across lines in order.
			/// </summary>
			public static void LoadFile(string filename)
			{
				TimeZones.Zone defaultZone = null;
				bool isFirstLine = true;
				using(StreamReader sr = new StreamReader(filename))
				{
					while(!sr.EndOfStream)
					{
						string line = sr.ReadLine();
						if(line.TrimStart().StartsWith("#") || string.IsNullOrEmpty(line.Trim()))
						{
							continue;
						}
						if(isFirstLine)
						{
							isFirstLine = false;
							if(!line.StartsWith("link") && !line.StartsWith("rule") && !line.StartsWith("zone"))
							{
								logger.Log.LogLine(logger.Log.LogLevel.ALL, "The following file is not a valid timezone database file: " + filename, true, logger.Log.OutputType.CONSOLE);
								return;
							}
							logger.Log.LogLine(logger.Log.LogLevel.INFO, "Note: Loaded Timezone Information from File " + filename, logger.Log.OutputType.CONSOLE);
						}
						if(line.StartsWith("rule"))
						{
							TimeZones.Rule r = new TimeZones.Rule(line);
							// Rules sharing a name are grouped into one list in file order.
							if(!m_rules.ContainsKey(r.Name))
							{
								m_rules.Add(r.Name, new List<TimeZones.Rule>());
							}
							m_rules[r.Name].Add(r);
						}
						else if(line.StartsWith("link"))
						{
							/*
							link    Europe/Stockholm        Europe/Oslo
							link    Pacific/Kiritimati      Pacific/Tarawa  # Gilbert Is
							*/
							string[] tokens = RemoveComments(line).Trim().Replace(' ', '\t').Replace("\t\t", "\t").Split(new Char[] {'\t'});

							if(tokens.Length == 3)
							{
								if(!m_links.ContainsKey(tokens[2]))
								{
									m_links.Add(tokens[2], tokens[1]);
								}
							}
							else if(tokens.Length == 4)
							{
								if(!m_links.ContainsKey(tokens[3]))
								{
									m_links.Add(tokens[3], tokens[1]);
								}
							}
						}
						else
						{
							TimeZones.Zone z = TimeZones.Zone.Parse(RemoveComments(line), defaultZone);
							if(!m_zones.ContainsKey(z.Name))
							{
								m_zones.Add(z.Name, z);
							}
							// The latest zone line becomes the parent of following continuation
							// lines, including when it was a duplicate not added to Zones.
							defaultZone = z;
						}
					}
				}
			}
			#endregion

			#region LoadEmbeddedData
			public static void LoadEmbeddedData(string resourcename)
			{
				TimeZones.Zone defaultZone = null;
				StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcename));
				while(!sr.EndOfStream)
				{
					string line = sr.ReadLine();
					if(line.Trim().StartsWith("#") || string.IsNullOrEmpty(line.Trim()))
					{
						continue;
					}
					if(line.StartsWith("rule"))
					{
						TimeZones.Rule r = new TimeZones.Rule(line);
						if(!m_rules.ContainsKey(r.Name))
						{
							m_rules.Add(r.Name, new List<TimeZones.Rule>());
						}
						m_rules[r.Name].Add(r);
					}
					else if(line.StartsWith("link"))
					{
						/*
						link    Europe/Stockholm        Europe/Oslo
						link    Pacific/Kiritimati      Pacific/Tarawa  # Gilbert Is
						*/
						string[] tokens = RemoveComments(line).Trim().Replace(' ', '\t').Replace("\t\t", "\t").Split(new Char[] {'\t'});

						if(tokens.Length == 3)
						{
							if(!m_links.ContainsKey(tokens[2]))
							{
								m_links.Add(tokens[2], tokens[1]);
							}
						}
						else if(tokens.Length == 4)
						{
							if(!m_links.ContainsKey(tokens[3]))
							{
								m_links.Add(tokens[3], tokens[1]);
							}
						}
					}
					else
					{
						TimeZones.Zone z = TimeZones.Zone.Parse(RemoveComments(line), defaultZone);
						if(!m_zones.ContainsKey(z.Name))
						{
							m_zones.Add(z.Name, z);
						}
						defaultZone = z;
					}
				}
			}
			#endregion

			#region LoadFiles
			public static void LoadFiles(string directory)
			{
				foreach(string file in Directory.GetFiles(directory))
				{
					// Only data files are loaded; files with these names or extensions are
					// skipped.
					if(!file.EndsWith(".applera") && !file.EndsWith(".md5") && !file.EndsWith(".txt")
						&& Path.GetFileName(file) != "algr_version_cfg" && Path.GetFileName(file) != "backward"
						&& Path.GetFileName(file) != "backzone" && Path.GetFileName(file) != "pacificnew"
						&& Path.GetFileName(file) != "solar87" && Path.GetFileName(file) != "solar88")
					{
						LoadFile(file);
					}
				}
			}
			#endregion

			#region ConvertToMonth
			/// <summary>
			/// Converts a Month string to a number.  If the Month string provided does
			/// not represent a month it throws an exception.
			/// </summary>
			/// <param name="monthStr">A string indicating the abbreviated name of the Month.</param>
			/// <returns>The number of the Month (1-12).</returns>
			public static int ConvertToMonth(string monthStr)
			{
				switch (monthStr)
				{
					case "Jan":
						return 1;
					case "Feb":
						return 2;
					case "Mar":
						return 3;
					case "Apr":
						return 4;
					case "May":
						return 5;
					case "Jun":
						return 6;
					case "Jul":
						return 7;
					case "Aug":
						return 8;
					case "Sep":
						return 9;
					case "Oct":
						return 10;
					case "Nov":
						return 11;
					case "Dec":
						return 12;
					default:
						throw new ArgumentException("An invalid Month string was specified.", monthStr);
				}
			}
			#endregion

			#region ConvertToTimeSpan
			/// <summary>
			/// Converts a time string to a <see cref="TimeSpan"/> object.
			/// </summary>
			/// <param name="time">The time string to convert.</param>
			/// <returns>The <see cref="TimeSpan"/>.</returns>
			public static TimeSpan ConvertToTimeSpan(string time)
			{
				if(time.EndsWith("s") || time.EndsWith("u"))
				{
					time = time.Substring(0, time.Length - 1);
				}
				string[] tokens = time.Split(':');
				int hours = System.Convert.ToInt32(tokens[0]);
				int minutes = 0;
				int seconds = 0;
				int sign = Math.Sign(hours);
				if(tokens.Length > 1)
				{
					minutes = System.Convert.ToInt32(tokens[1]) * (sign == 0 ? 1 : sign);
				}
				if(tokens.Length > 2)
				{
					seconds = System.Convert.ToInt32(tokens[2]) * (sign == 0 ? 1 : sign);
				}
				return new TimeSpan(hours, minutes, seconds);
			}
			#endregion

			#region ConvertToDateTime
			/// <summary>
			/// Converts a token to a <see cref="DateTime"/> value.
			/// 
			/// The token must be in one of these formats:
			/// <list>
			/// <item>DD = Day of the Month (1-31)</item>
			/// <item>-DDD = Last Day of the Month on DDD where DDD is Mon-Sun</item>
			/// <item>DDDDD = Actual Date in DDDDD where DDDDD is a 3-letter abbreviation (i.e. Aug)</item>
			/// </list>
			/// </summary>
			/// <param name="token">Token to be converted.</param>
			/// <param name="year">The Year for this date.</param>
			/// <param name="month">The Month for this date.</param>
			/// <returns>The Date which corresponds to the specified token.</returns>
			public static DateTime ConvertToDateTime(string token, int year, int month)
			{
				// Handles plain days, "Ddd>=N" and "lastDdd". A plain day beyond the month's end
				// is moved back to the month's last day, so day 31 in April gives April 30.
				DateTime dt = new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Local);

				int dayval = -1;
				if (int.TryParse(token, out dayval))
				{
					dt = dt.AddDays(dayval - 1);
					if (dt.Month != month)
					{
						dt = dt.AddDays(-1 * dt.Day);
					}
					return dt;
				}
				else
				{
					string day = token.Substring(0, 3);
					string temp = "";
					if (token.Length - 3 >= 0)
					{
						temp = token.Substring(token.Length - 3, 3);
					}

					if (IsDay(day) && token.StartsWith(day + ">", StringComparison.InvariantCultureIgnoreCase))
					{
						DayOfWeek dow = Database.ConvertToDay(day);
						int daynum = -1;
						// Skips the three-letter day and the two characters ">=" before reading N.
						if (int.TryParse(token.Substring(5, token.Length - 5), out daynum))
						{
							if ((daynum < 1) || (daynum > 31))
							{
								throw new ArgumentException("Invalid Token specified.", token);
							}
							// Takes the first day on or after day N of the month that falls on
							// dow, for example Sun>=8 gives the second Sunday.
							dt = NextDay(dt.AddDays(daynum - 1), dow);
						}
						else
						{
							throw new ArgumentException("Invalid Token specified.", token);
						}
					}
					else if (IsDay(temp) && token.Equals("last" + temp, StringComparison.InvariantCultureIgnoreCase))
					{
						DayOfWeek dow = Database.ConvertToDay(temp);
						// Starts from the last day of the month and steps back to the last day
						// that falls on dow.
						dt = PrevDay(dt.AddMonths(1).AddDays(-1), dow);
					}
					else
					{
						throw new ArgumentException("Invalid Token specified.", token);
					}
				}
				return dt;
			}
			#endregion

			#region IsDay
			/// <summary>
			/// Is a day string valid.
			/// </summary>
			/// <param name="dayStr">Three letter string representation of the day.</param>
			/// <returns>true if valid day is fed in, otherwise false.</returns>
			public static bool IsDay(string dayStr)
			{
				switch (dayStr.ToUpperInvariant())
				{
					case "MON":
					case "TUE":
					case "WED":
					case "THU":
					case "FRI":
					case "SAT":
					case "SUN":
						return true;
					default:
						return false;
				}
			}
			#endregion

			#region ConvertToDay
			/// <summary>
			/// Converts a three letter day string to <see cref="DayOfWeek"/> BCL enum.
			/// </summary>
			/// <param name="dayStr">Three letter string representation of the day.</param>
			/// <returns>DayOfWeek enum representing the input.</returns>
			public static DayOfWeek ConvertToDay(string dayStr)
			{
				switch (dayStr.ToUpperInvariant())
				{
					case "MON":
						return DayOfWeek.Monday;
					case "TUE":
						return DayOfWeek.Tuesday;
					case "WED":
						return DayOfWeek.Wednesday;
					case "THU":
						return DayOfWeek.Thursday;
					case "FRI":
						return DayOfWeek.Friday;
					case "SAT":
						return DayOfWeek.Saturday;
					case "SUN":
						return DayOfWeek.Sunday;
					default:
						throw new ArgumentException("An invalid Day string was specified.", dayStr);
				}
			}
			#endregion

			#region LogInfo
			public static void LogInfo()
			{
				logger.Log.LogLine(logger.Log.LogLevel.ALL, "Database:", true, logger.Log.OutputType.CONSOLE);
				logger.Log.LogLine(logger.Log.LogLevel.ALL, "Zones:", true, logger.Log.OutputType.CONSOLE);

				string[] arr;
				int i = 0;

				arr = new string [m_zones.Keys.Count];
				i = 0;
				foreach(string key in m_zones.Keys)
				{
					arr[i] = key;
					i++;
				}
				Array.Sort(arr);

				foreach(string key in arr)
				{
					logger.Log.LogLine(logger.Log.LogLevel.ALL, key, true, logger.Log.OutputType.CONSOLE);
				}

				logger.Log.LogLine(logger.Log.LogLevel.ALL, "Links:", true, logger.Log.OutputType.CONSOLE);

				arr = new string [m_links.Keys.Count];
				i = 0;
				foreach(string key in m_links.Keys)
				{
					arr[i] = key;
					i++;
				}
				Array.Sort(arr);

				foreach(string key in arr)
				{
					logger.Log.LogLine(logger.Log.LogLevel.ALL, key, true, logger.Log.OutputType.CONSOLE);
				}

				logger.Log.LogLine(logger.Log.LogLevel.ALL, "Rules:", true, logger.Log.OutputType.CONSOLE);

				arr = new string [m_rules.Keys.Count];
				i = 0;
				foreach(string key in m_rules.Keys)
				{
					arr[i] = key;
					i++;
				}
				Array.Sort(arr);

				foreach(string key in arr)
				{
					logger.Log.LogLine(logger.Log.LogLevel.ALL, key, true, logger.Log.OutputType.CONSOLE);
				}
			}
			#endregion

			#region RemoveComments
			/// <summary>
			/// Removes comments from processed lines in the zoneinfo file
			/// </summary>
			private static string RemoveComments(string line)
			{
				int pos = line.IndexOf('#');

				// if it is a line with comments the strip it
				if(pos >= 0)
				{
					line = line.Substring(0, pos).TrimEnd();
				}
				return line;
			}
			#endregion

			#region NextDay
			/// <summary>
			/// Generates next Date based on Day of Week provided.
			/// </summary>
			/// <param name="dt">The DateTime object from which to start.</param>
			/// <param name="dow">The DayOfWeek you want the next Date for.</param>
			/// <returns>The next Date on dow.</returns>
			private static DateTime NextDay(DateTime dt, DayOfWeek dow)
			{
				// Days are numbered Monday=1 to Sunday=7 so they can be compared; when dt already
				// falls on dow it is returned unchanged.
				if(dow == dt.DayOfWeek)
				{
					return dt;
				}
				int cday = ConvertToDayNumber(dt.DayOfWeek);
				int nday = ConvertToDayNumber(dow);

				if(cday > nday)
				{
					dt = dt.AddDays(DAYS_IN_WEEK - (cday - nday));
				}
				else
				{
					dt = dt.AddDays(nday - cday);
				}
				return dt;
			}
			#endregion

			#region PrevDay
			/// <summary>
			/// Generates previous Date based on Day of Week provided.
			/// </summary>
			/// <param name="dt">The DateTime object from which to start.</param>
			/// <param name="dow">The DayOfWeek you want the previous Date for.</param>
			/// <returns>The previous Date on dow.</returns>
			private static DateTime PrevDay(DateTime dt, DayOfWeek dow)
			{
				if(dow == dt.DayOfWeek)
				{
					return dt;
				}
				int cday = ConvertToDayNumber(dt.DayOfWeek);
				int nday = ConvertToDayNumber(dow);

				if(cday > nday)
				{
					dt = dt.AddDays(nday - cday);
				}
				else
				{
					dt = dt.AddDays(nday - cday - DAYS_IN_WEEK);
				}

				return dt;
			}
			#endregion

			#region ConvertToDayNumber
			/// <summary>
			/// We will assume the convention of Monday being the first day of the week.
			/// Needed because BCL does not allow for DayOfWeek to be IComparable so we need
			/// a numeric representation of day.  This method just converts BCL DayOfWeek to a numeric
			/// value of DayOfWeek.
			/// </summary>
			/// <param name="dow">DayOfWeek BCL metadata object.</param>
			/// <returns>Numeric value of the DayOfWeek based on the rules specified above.</returns>
			private static int ConvertToDayNumber(DayOfWeek dow)
			{
				switch(dow)
				{
					case DayOfWeek.Monday:
						return 1;
					case DayOfWeek.Tuesday:
						return 2;
					case DayOfWeek.Wednesday:
						return 3;
					case DayOfWeek.Thursday:
						return 4;
					case DayOfWeek.Friday:
						return 5;
					case DayOfWeek.Saturday:
						return 6;
					default:
						return 7;
				}
			}
			#endregion

			#region Members
			private static Dictionary<string, List<TimeZones.Rule>> m_rules;
			private static Dictionary<string, TimeZones.Zone> m_zones;
			private static Dictionary<string, string> m_links;

			private const int DAYS_IN_WEEK = 7;
			#endregion
		}
		#endregion

		#region Zone
		public class Zone
		{
			#region Constructor
			public Zone()
			{
				m_zoneRules = new List<TimeZones.ZoneRule>();
			}
			#endregion
			
			#region Properties
			public string Name
			{
				get { return m_name; }
				set { m_name = value; }
			}

			public List<TimeZones.ZoneRule> ZoneRules
			{
				get { return m_zoneRules; }
			}

			public DateTime Now
			{
				get
				{
					DateTime now = System.DateTime.UtcNow;
					return this.ConvertToLocal(now);
				}
			}
			#endregion

			#region Parse
			/// <summary>
			/// Convert a Zone line into a Zone object.
			/// </summary>
			/// <remarks>
			/// Below is an example of the format of the Zone line.
			/// Zone           America/New_York -5:00  US         E%sT  2007 Nov  4  2:00 -5:00 S
			/// </remarks>
			/// <param name="line">The Zone line to parse.</param>
			/// <param name="defaultZone">Default Zone object to use if this line defines a continuing zone.</param>
			/// <returns>The Zone.</returns>
			public static TimeZones.Zone Parse(string line, TimeZones.Zone defaultZone)
			{
				TimeZones.Zone zone = null;

				string[] tokens = line.Split(new char[] {'\t', ' '});

				//if no name is specified this is a line continuing an existing Zone
				if(tokens[0].Length > 0)
				{
					zone = new TimeZones.Zone();
					zone.Name = tokens[1];
				}
				else
				{
					zone = defaultZone;
				}

				TimeZones.ZoneRule zoneRule = new TimeZones.ZoneRule();
				zone.ZoneRules.Add(zoneRule);

				zoneRule.ZoneName = tokens[1];

				int offset = 0;
				if(tokens[2] == String.Empty)
				{
					offset++;
					if(tokens[2 + offset] == String.Empty)
					{
						offset++;
						if(tokens[2 + offset] == String.Empty)
						{
							offset++;
						}
					}
				}
				zoneRule.GmtOffset = Database.ConvertToTimeSpan(tokens[2 + offset]);

				if(tokens[3 + offset] == String.Empty)
				{
					offset++;
				}
				zoneRule.RuleName = tokens[3 + offset];

				// Skips up to five further empty tokens before the Format field, for columns
				// padded with several separators.
				for(int i = 0; i < 5; i++)
				{
					if(tokens.Length >= 5 + offset && tokens[4 + offset] == String.Empty)
					{
						offset++;
					}
				}
				zoneRule.Format = tokens[4 + offset];

				if(tokens.Length >= 6 + offset && tokens[5 + offset] == String.Empty)
				{
					offset++;
				}

				// Without an until field the segment runs open-ended, which makes it the match for
				// every later date in GetDotNetZoneRule.
				if(tokens.Length <= 5 + offset)
				{
					zoneRule.Until = DateTime.MaxValue;
				}
				else
				{
					int year = System.Convert.ToInt32(tokens[5  + offset]);
					int month = 1;
					int day = 1;
					int hour = 0;
					int min = 0;
					int sec = 0;
					string dtk = String.Empty;

					if (tokens.Length >= 7 + offset)
					{
						month = Database.ConvertToMonth(tokens[6 + offset]);
					}

					if (tokens.Length >= 8 + offset)
					{
						if(tokens[7 + offset] == String.Empty)
						{
							offset++;
						}
						if (!int.TryParse(tokens[7 + offset], out day))
						{
							// A day given as a rule like lastSun or Sun>=8 is turned into a
							// calendar day for the until year and month.
							day = Database.ConvertToDateTime(tokens[7  + offset], year, month).Day;
						}
					}

					if (tokens.Length >= 9 + offset)
					{
						if(tokens[8 + offset] == String.Empty)
						{
							offset++;
						}
						TimeSpan ts = Database.ConvertToTimeSpan(tokens[8  + offset]);
						hour = ts.Hours;
						min = ts.Minutes;
						sec = ts.Seconds;
						// The last character of the time names its kind: "s" is standard time
						// (Unspecified), "u", "g" or "z" is UTC, anything else is local wall
						// clock.
						dtk = tokens[8  + offset].Substring(tokens[8  + offset].Length - 1);
					}

					DateTimeKind datetimekind = DateTimeKind.Local;
					if(dtk == "s") { datetimekind = DateTimeKind.Unspecified; }
					if(dtk == "u" || dtk == "g" || dtk == "z" ) { datetimekind = DateTimeKind.Utc; }

					zoneRule.Until = new DateTime(year, month, day, hour, min, sec, datetimekind);
				}
				return zone;
			}
			#endregion

			#region GetUtcOffset
			public TimeSpan GetUtcOffset(DateTime dt)
			{
				return this.GetDotNetZoneRule(dt).GmtOffset;
			}
			#endregion

			#region GetOffsets
			public OffsetInfo GetOffsets(DateTime dt)
			{
				TimeZones.ZoneRule zoneRule = this.GetDotNetZoneRule(dt);
				
				// A UTC time is shifted by the base offset alone before looking up the rule, since
				// cutovers compare against local times.
				if(dt.Kind == DateTimeKind.Utc)
				{
					dt = dt.Add(zoneRule.GmtOffset);
				}

				return GetDotNetOffsets(dt, zoneRule);
			}
			#endregion

			#region ConvertToUtc
			/// <summary>
			/// Times in a gap or overlap of a transition get only the base offset taken off; other
			/// times have both base offset and saving removed. A time already in UTC comes back
			/// unchanged.
			/// </summary>
			public DateTime ConvertToUtc(DateTime dt)
			{
				if(dt.Kind == DateTimeKind.Utc) 
				{
					return dt;
				}

				TimeZones.OffsetInfo ofs = this.GetOffsets(dt);

				TimeSpan dstSaveOffset = ofs.DstOffset;

				// Outside daylight saving there is no saving in force, so the width of the
				// transition window is taken from the first cutover within the next 365 days that
				// has a nonzero saving.
				if(dstSaveOffset == TimeSpan.Zero)
				{
					foreach(DateTime cutoverdate in this.GetCutoverWindows(dt, dt.Add(TimeSpan.FromDays(365))))
					{
						if(this.GetOffsets(cutoverdate).DstOffset != TimeSpan.Zero)
						{
							dstSaveOffset = this.GetOffsets(cutoverdate).DstOffset;
							break;
						}
					}
				}

				if(ofs.HasRule)
				{
					// Inside the window of one saving after a cutover, only the base offset is
					// removed, so a wall-clock time that repeats or is skipped maps to a single
					// UTC time.
					if(ofs.DstOffset != TimeSpan.Zero && dt >= ofs.CutoverDate && dt < ofs.CutoverDate.Add(dstSaveOffset))
					{
						dt = dt.Subtract(ofs.GmtOffset);
						return new DateTime(dt.Ticks, DateTimeKind.Utc);
					}
					else if(ofs.DstOffset == TimeSpan.Zero && dt >= ofs.CutoverDate && dt < ofs.CutoverDate.Add(dstSaveOffset))
					{
						dt = dt.Subtract(ofs.GmtOffset);
						return new DateTime(dt.Ticks, DateTimeKind.Utc);
					}
					else
					{
						dt = dt.Subtract(ofs.GmtOffset);
						dt = dt.Subtract(ofs.DstOffset);
						return new DateTime(dt.Ticks, DateTimeKind.Utc);
					}
				}
				else
				{
					DateTime temp = dt - ofs.GmtOffset;
					return new DateTime(temp.Ticks, DateTimeKind.Utc);
				}
			}
			#endregion

			#region ConvertToLocal
			/// <summary>
			/// Local times are returned unchanged. Other times get the base offset added; the
			/// saving is added only if the result then still lands outside the window right after
			/// the cutover.
			/// </summary>
			public DateTime ConvertToLocal(DateTime dt)
			{
				if(dt.Kind == DateTimeKind.Local)
				{
					return dt;
				}

				// The zone rule is picked with the unshifted dt, so a time close to a zone rule's
				// Until can use the prior segment's base offset.
				dt = new DateTime(dt.Add(this.GetUtcOffset(dt)).Ticks, DateTimeKind.Local);

				TimeZones.OffsetInfo ofs = this.GetOffsets(dt);

				DateTime ndt = dt;

				TimeSpan dstOffset = TimeSpan.Zero;

				if(ofs.DstOffset != TimeSpan.Zero)
				{
					dstOffset = ofs.DstOffset;
					// Offsets are looked up again at the shifted time, because adding the saving
					// can cross a cutover.
					ndt = dt.Add(ofs.DstOffset);

					ofs = this.GetOffsets(ndt);
				}
				else
				{
					dstOffset = ofs.DstOffset;
				}

				if(ofs.HasRule)
				{
					// A shifted time inside the window right after the cutover falls back to the
					// time without the saving.
					if(ndt >= ofs.CutoverDate && ndt < ofs.CutoverDate.Add(dstOffset))
					{
						return new DateTime(dt.Ticks, DateTimeKind.Local);
					}
					else
					{
						return ndt;
					}
				}
				else
				{
					return new DateTime(dt.Ticks, DateTimeKind.Local);
				}
			}
			#endregion

			#region InTransition
			/// <summary>
			/// True when the local time lies within one saving of the latest cutover, in either
			/// direction of change; zones without a rule never report a transition.
			/// </summary>
			public bool InTransition(DateTime dt)
			{
				if(dt.Kind == DateTimeKind.Utc) 
				{
					dt = this.ConvertToLocal(dt);
				}

				TimeZones.OffsetInfo ofs = this.GetOffsets(dt);

				TimeSpan dstSaveOffset = ofs.DstOffset;

				if(dstSaveOffset == TimeSpan.Zero)
				{
					foreach(DateTime cutoverdate in this.GetCutoverWindows(dt, dt.Add(TimeSpan.FromDays(365))))
					{
						if(this.GetOffsets(cutoverdate).DstOffset != TimeSpan.Zero)
						{
							dstSaveOffset = this.GetOffsets(cutoverdate).DstOffset;
							break;
						}
					}
				}

				if(ofs.HasRule)
				{
					if(this.IsDst(dt) && dt >= ofs.CutoverDate && dt < ofs.CutoverDate.Add(dstSaveOffset))
					{
						return true;
					}
					else if(!this.IsDst(dt) && dt >= ofs.CutoverDate && dt < ofs.CutoverDate.Add(dstSaveOffset))
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			#endregion

			#region ConvertToLocal
			/// <summary>
			/// Converts a specified <see cref="DateTime"/> to Local-Time.
			/// </summary>
			/// <param name="dt">The <see cref="DateTime"/> to convert to local-time.</param>
			/// <param name="convert">Convert or not.</param>
			/// <returns>If successful converts the specified <see cref="DateTime"/> to Local-Time.</returns>
			public DateTime ConvertToLocal(DateTime dt, bool convert)
			{
				if(dt.Kind == DateTimeKind.Local)
				{
					return dt;
				}

				dt = new DateTime(dt.Add(this.GetUtcOffset(dt)).Ticks, DateTimeKind.Local);

				TimeZones.OffsetInfo ofs = this.GetOffsets(dt);

				if(ofs.HasRule)
				{
					if(this.IsDst(dt) && dt >= ofs.CutoverDate && dt < ofs.CutoverDate.Add(ofs.DstOffset))
					{
						return new DateTime(dt.Ticks, DateTimeKind.Local);
					}
					else
					{
						return new DateTime(dt.Add(ofs.DstOffset).Ticks, DateTimeKind.Local);
					}
				}
				else
				{
					return new DateTime(dt.Ticks, DateTimeKind.Local);
				}
			}
			#endregion

			#region GetCutoverWindows
			/// <summary>
			/// Gets all Cutover-Points between two dates.
			/// </summary>
			/// <param name="from">The very beginning time.</param>
			/// <param name="to">The very ending time.</param>
			/// <returns>A <see cref="System.Collections.Generic.List{T}"/> containing all Cutover-Points between the two times.</returns>
			public List<DateTime> GetCutoverWindows(DateTime from, DateTime to)
			{
				List<DateTime> ret = new List<DateTime>();

				DateTime dt = to;
				// Walks backwards from to: each step finds the latest cutover at or before dt,
				// then restarts a day earlier, so each cutover is reached once and the list ends
				// up in ascending order.
				while(dt >= from)
				{
					DateTime pdt = DateTime.MinValue;
					TimeZones.ZoneRule zoneRule = this.GetDotNetZoneRule(dt);
					if(TimeZones.Database.Rules.ContainsKey(zoneRule.RuleName))
					{
						// Stops when no rule covers dt, or when the rule set for the zone rule in
						// force at dt has no entry in Rules.
						if(this.GetDotNetZoneRule(dt, TimeZones.Database.Rules[zoneRule.RuleName], out pdt) == null)
						{
							break;
						}

						if (pdt >= from)
						{
							ret.Insert(0, pdt);
						}
						// Stepping back a full day past the found cutover keeps the same
						// transition from being found again and ends the loop.
						dt = pdt.AddDays(-1);
					}
					else
					{
						break;
					}
				}

				return ret;
			}
			#endregion

			#region IsDst
			/// <summary>
			/// Returns whether the specified <see cref="DateTime"/> is in Day-Light Saving Time.
			/// </summary>
			/// <param name="dt">The time to evaluate.</param>
			/// <returns>Whether the specified <see cref="DateTime"/> is in Day-Light Saving Time.</returns>
			public bool IsDst(DateTime dt)
			{
				// UTC input is converted to local time first, because the cutovers that GetOffsets
				// compares against are local.
				if(dt.Kind == DateTimeKind.Utc) 
				{
					dt = this.ConvertToLocal(dt);
				}

				bool ret = false;
				if(this.GetOffsets(dt).DstOffset != TimeSpan.Zero)
				{
					ret = true;
				}
				else
				{
					ret = false;
				}

				return ret;
			}
			#endregion

			#region GetOffset
			/// <summary>
			/// Returns the UTC-Offset for a given time.
			/// </summary>
			/// <param name="dt">The time for which to get the UTC-Offset.</param>
			/// <returns>The UTC-Offset.</returns>
			public TimeSpan GetOffset(DateTime dt)
			{
				TimeZones.OffsetInfo ofs = this.GetOffsets(dt);
				// The sum gives the total shift from UTC; for example a base of -5:00 and a saving
				// of 1:00 gives -4:00.
				return ofs.GmtOffset + ofs.DstOffset;
			}
			#endregion
			
			#region GetDotNetZoneRule
			/// <summary>
			/// Gets the TimeZones.ZoneRule for a given time.
			/// </summary>
			/// <param name="dt">The date to get the zone rule for.</param>
			/// <returns>The TimeZones.ZoneRule for the specified time.</returns>
			private TimeZones.ZoneRule GetDotNetZoneRule(DateTime dt)
			{
				// ZoneRules are checked in file order, so they must be stored by rising Until; the
				// first one whose Until is on or after dt applies. A time after every Until
				// throws.
				foreach(TimeZones.ZoneRule zr in this.ZoneRules)
				{
					if(dt <= zr.Until)
					{
						return zr;
					}
				}

				throw new ArgumentException("A suitable zone was not found.", dt.ToString());
			}
			#endregion

			#region GetDotNetZoneRule
			/// <summary>
			/// Finds the rule in the set whose most recent cutover at or before dt is latest,
			/// checking the previous and current year so a date early in a year still sees last
			/// year's cutover. ActualCutoverDate is always returned with Local kind; it stays
			/// MinValue and the result is null when no rule applies.
			/// </summary>
			private Rule GetDotNetZoneRule(DateTime dt, List<TimeZones.Rule> rules, out DateTime ActualCutoverDate)
			{
				TimeZones.Rule best = null;
				ActualCutoverDate = DateTime.MinValue;

				foreach(TimeZones.Rule r in rules)
				{
					// A rule is still considered one year past its To year so that its last
					// cutover can carry over into the following January. For example, with To 2006
					// a date in 2007 still looks at the 2006 cutover.
					if(dt.Year >= r.From && dt.Year <= (r.To + 1))
					{
						//Previous
						DateTime pyear = DateTime.MinValue;
						if(r.TryGetCutoverDateTime(dt.Year - 1, out pyear))
						{
							if(pyear > ActualCutoverDate && pyear <= dt)
							{
								//Utc
								if(pyear.Kind == DateTimeKind.Utc)
								{
									// A UTC cutover is converted a day early and shifted back a
									// day, so the conversion uses the offset in force before the
									// transition rather than the one the transition starts.
									ActualCutoverDate = this.ConvertToLocal(pyear.AddDays(-1)).AddDays(1);
								}

								//Local
								if(pyear.Kind == DateTimeKind.Local)
								{
									ActualCutoverDate = pyear;
								}

								//Unspecified
								if(pyear.Kind == DateTimeKind.Unspecified)
								{
									// A standard-time ("s") cutover has no daylight saving
									// applied, so the saving in force on the day before is added
									// to turn it into wall-clock time.
									ActualCutoverDate = pyear.Add(this.GetOffsets(pyear.AddDays(-1)).DstOffset);
								}

								ActualCutoverDate = DateTime.SpecifyKind(ActualCutoverDate, DateTimeKind.Local);
								best = r;
							}
						}

						//Current
						if(r.TryGetCutoverDateTime(dt.Year, out pyear))
						{
							if(pyear > ActualCutoverDate && pyear <= dt)
							{
								//Utc
								if(pyear.Kind == DateTimeKind.Utc)
								{
									ActualCutoverDate = this.ConvertToLocal(pyear.AddDays(-1)).AddDays(1);
								}

								//Local
								if(pyear.Kind == DateTimeKind.Local)
								{
									ActualCutoverDate = pyear;
								}

								//Unspecified
								if(pyear.Kind == DateTimeKind.Unspecified)
								{
									ActualCutoverDate = pyear.Add(this.GetOffsets(pyear.AddDays(-1)).DstOffset);
								}

								ActualCutoverDate = DateTime.SpecifyKind(ActualCutoverDate, DateTimeKind.Local);
								best = r;
							}
						}
					}
				}

				return best;
			}
			#endregion

			#region GetDotNetOffsets
			/// <summary>
			/// Provides an <see cref="OffsetInfo"/> object that contains 
			/// Day-Light Saving Time Offset and Cutover-Date.
			/// </summary>
			/// <param name="dt">The time to evaluate.</param>
			/// <param name="zoneRule">
			/// The zone rule whose rule name is looked up in the 
			/// <see cref="TimeZones.Database.Rules"/> 
			/// <see cref="System.Collections.Generic.Dictionary{TKey, TValue}">Dictionary</see>.
			/// </param>
			/// <returns>
			/// An <see cref="OffsetInfo"/> object containing the Day-Light Saving Time Offset 
			/// and Transition Date.
			/// </returns>
			private OffsetInfo GetDotNetOffsets(DateTime dt, TimeZones.ZoneRule zoneRule)
			{
				Rule bestRule = null;
				DateTime bestCutoverDate = DateTime.MinValue;

				DateTime bestActualCutoverDate = DateTime.MinValue;
				DateTime dti = dt;

				if(!TimeZones.Database.Rules.ContainsKey(zoneRule.RuleName))
				{
					return new OffsetInfo(zoneRule);
				}

				TimeSpan best_save = TimeSpan.Zero;

				foreach(TimeZones.Rule r in TimeZones.Database.Rules[zoneRule.RuleName])
				{
					// The last rule in the list with a nonzero Save for the year wins, so list
					// order decides best_save when more than one applies.
					if(dt.Year >= r.From && dt.Year <= (r.To + 1) && r.Save != System.TimeSpan.Zero)
					{
						best_save = r.Save;
					}
				}

				foreach(TimeZones.Rule r in TimeZones.Database.Rules[zoneRule.RuleName])
				{
					if(dt.Year >= r.From && dt.Year <= (r.To + 1))
					{
						//Output
						DateTime pyear = DateTime.MinValue;

						TimeSpan save = TimeSpan.Zero;
						// A rule that sets a nonzero Save contributes no shift here; only a rule
						// whose Save is zero, which ends daylight saving, shifts dt back by
						// best_save.
						if(r.Save != TimeSpan.Zero)
						{
							save = System.TimeSpan.Zero;
						}
						else if(r.Save == TimeSpan.FromHours(0))
						{
							save = best_save;
						}

						// Cutovers given in UTC are compared against dt moved to UTC by removing
						// both the saving and the zone's base offset; standard-time cutovers only
						// remove the saving.
						if(r.Dtk == DateTimeKind.Utc)
						{
							dti = dt.Add(TimeSpan.Zero - save - GetUtcOffset(dt));
						}
						else if(r.Dtk == DateTimeKind.Unspecified)
						{
							dti = dt.Add(TimeSpan.Zero - save);
						}

						//GetCutOverDateTime will generate exception for dates greater than DateTime.MaxYear
						//Go to previous year only if it is greater than equal to Current Year
						bool flag = false;
						// The previous year is checked here, with its local time, only when dt is
						// in the current year or later; that local time looks up the offsets of the
						// previous year, and this bound stops it going back further.
						if((dt.Year - 1) >= (System.DateTime.Now.Year - 1))
						{
							flag = true;
						}

						if(flag && r.TryGetCutoverDateTime(dt.Year - 1, out pyear))
						{
							// Keeps the latest cutover at or before dti, so with several rules for
							// a year the most recent transition decides DstOffset and CutoverDate.
							if(pyear > bestCutoverDate && pyear <= dti)
							{
								bestCutoverDate = pyear;

								//Utc
								if(pyear.Kind == DateTimeKind.Utc)
								{
									bestActualCutoverDate = this.ConvertToLocal(pyear.AddDays(-1)).AddDays(1);
								}

								//Local
								if(pyear.Kind == DateTimeKind.Local)
								{
									bestActualCutoverDate = pyear;
								}

								//Unspecified
								if(pyear.Kind == DateTimeKind.Unspecified)
								{
									bestActualCutoverDate = pyear.Add(this.GetOffsets(pyear.AddDays(-1)).DstOffset);
								}

								bestActualCutoverDate = DateTime.SpecifyKind(bestActualCutoverDate, DateTimeKind.Local);
								bestRule = r;
							}
						}

						if(r.TryGetCutoverDateTime(dt.Year, out pyear))
						{
							if(pyear > bestCutoverDate && pyear <= dti)
							{
								bestCutoverDate = pyear;

								//Utc
								if(pyear.Kind == DateTimeKind.Utc)
								{
									bestActualCutoverDate = this.ConvertToLocal(pyear.AddDays(-1)).AddDays(1);
								}

								//Local
								if(pyear.Kind == DateTimeKind.Local)
								{
									bestActualCutoverDate = pyear;
								}

								//Unspecified
								if(pyear.Kind == DateTimeKind.Unspecified)
								{
									bestActualCutoverDate = pyear.Add(this.GetOffsets(pyear.AddDays(-1)).DstOffset);
								}

								bestActualCutoverDate = DateTime.SpecifyKind(bestActualCutoverDate, DateTimeKind.Local);
								bestRule = r;
							}
						}
					}
				}

				// A date of an earlier year before that year's first cutover takes the previous
				// year's last cutover. That cutover lies months before dt, so its raw time serves.
				if(bestRule == null)
				{
					foreach(TimeZones.Rule r in TimeZones.Database.Rules[zoneRule.RuleName])
					{
						DateTime pyear = DateTime.MinValue;
						if(r.TryGetCutoverDateTime(dt.Year - 1, out pyear) && pyear > bestCutoverDate)
						{
							bestCutoverDate = pyear;
							bestActualCutoverDate = DateTime.SpecifyKind(pyear, DateTimeKind.Local);
							bestRule = r;
						}
					}
				}

				// No rule with a cutover before dt leaves HasRule false and DstOffset zero, just
				// as a zone whose rule name is not in Rules does.
				if(bestRule == null)
				{
					return new OffsetInfo(zoneRule);
				}
				else
				{
					return new OffsetInfo(zoneRule, bestRule, bestActualCutoverDate);
				}
			}
			#endregion

			#region Members
			private string m_name = null;
			private List<TimeZones.ZoneRule> m_zoneRules = null;
			#endregion
		}
		#endregion

		#region Rule
		public class Rule
		{
			#region Constructor
			/// <summary>
			/// Tokens are split with empty entries removed, so the empty-token checks below never
			/// fire. Fields are: name, from, to, type, in, on, at, save, letters.
			/// </summary>
			public Rule(string line)
			{
				string[] tokens = line.Split(new char[] {'\t', ' '}, StringSplitOptions.RemoveEmptyEntries);

				this.Name = tokens[1];

				if(tokens[2] == "min")
				{
					// "min" is the smallest year DateTime supports.
					this.From = DateTime.MinValue.Year;
				}
				else
				{
					this.From = System.Convert.ToInt32(tokens[2]);
				}

				this.To = ConvertToYear(tokens[3], this.From);
				this.Type = tokens[4];
				this.In = Database.ConvertToMonth(tokens[5]);

				int offset = 0;
				if(tokens[6] == String.Empty)
				{
					offset++;
				}
				this.On = tokens[6 + offset];

				if(tokens[7 + offset] == String.Empty)
				{
					offset++;
				}
				this.At = Database.ConvertToTimeSpan(tokens[7 + offset]);

				string dt = tokens[7 + offset].Substring(tokens[7 + offset].Length - 1);
				if(dt == "s") { this.Dtk = DateTimeKind.Unspecified; }
				else if(dt == "u" || dt == "g" || dt == "z" ) { this.Dtk = DateTimeKind.Utc; }
				else { this.Dtk = DateTimeKind.Local; }

				this.Save = Database.ConvertToTimeSpan(tokens[8 + offset]);
				this.Letters = tokens[9 + offset];
			}
			#endregion

			#region GetCutOverDateTime
			public bool TryGetCutoverDateTime(int year, out DateTime dt)
			{
				// Years outside From to To give no cutover; "max" makes To the largest year
				// DateTime supports.
				if(year < this.From || year > this.To)
				{
					dt = DateTime.MinValue;
					return false;
				}
				else
				{
					dt = new DateTime(year, this.In, Database.ConvertToDateTime(this.On, year, this.In).Day, this.At.Hours, this.At.Minutes, this.At.Seconds, this.Dtk);
					return true;
				}
			}
			#endregion

			#region Properties
			public string Name
			{
				get { return this.m_name; }
				set { this.m_name = value; }
			}

			public int From
			{
				get { return this.m_from; }
				set { this.m_from = value; }
			}

			public int To
			{
				get { return this.m_to; }
				set { this.m_to = value; }
			}

			public string Type
			{
				get { return this.m_type; }
				set { this.m_type = value; }
			}

			public int In
			{
				get { return this.m_in; }
				set { this.m_in = value; }
			}

			public string On
			{
				get { return this.m_on; }
				set { this.m_on = value; }
			}

			public TimeSpan At
			{
				get { return this.m_at; }
				set { this.m_at = value; }
			}

			public DateTimeKind Dtk
			{
				get { return this.m_dtk; }
				set { this.m_dtk = value; }
			}

			public TimeSpan Save
			{
				get { return this.m_save; }
				set { this.m_save = value; }
			}

			public string Letters
			{
				get { return this.m_letters; }
				set { this.m_letters = value; }
			}
			#endregion

			#region ConvertToYear
			/// <summary>
			/// Special parse method to handle years and the keywords (min, max, & only).
			/// </summary>
			/// <remarks>
			/// Possible values for year include actual year,
			/// min , max, and only.
			/// 
			/// 'Only' indicates the year in the From field alone.
			/// </remarks>
			/// <param name="yearstr">The keyword or year to convert.</param>
			/// <param name="fromval">The year</param>
			private static int ConvertToYear(string yearstr, int fromval)
			{
				int retval = -1;

				if (int.TryParse(yearstr, out retval))
				{
					return retval;
				}
				else
				{
					switch (yearstr)
					{
						case "max":
							return DateTime.MaxValue.Year;
						case "only":
							return fromval;
						default:
							throw new ArgumentException("An unknown keyword or non-integer value was specified.", yearstr);
					}
				}
			}
			#endregion

			#region Members
			private string m_name;
			private int m_from;
			private int m_to;
			private string m_type;
			private int m_in;
			private string m_on;
			private TimeSpan m_at;
			private DateTimeKind m_dtk;
			private TimeSpan m_save;
			private string m_letters;
			#endregion
		}
		#endregion

		#region OffsetInfo
		/// <summary>
		/// HasRule false means no rule applied, so CutoverDate is MinValue and DstOffset is zero.
		/// </summary>
		public struct OffsetInfo
		{
			public OffsetInfo(TimeZones.ZoneRule zone, TimeZones.Rule rule, DateTime cutoverDate)
			{
				m_cutoverDate = cutoverDate;
				m_gmtOffset = zone.GmtOffset;
				m_dstOffset = rule.Save;
				m_hasRule = true;
			}

			public OffsetInfo(TimeZones.ZoneRule zone)
			{
				m_gmtOffset = zone.GmtOffset;
				m_hasRule = false;
				m_cutoverDate = DateTime.MinValue;
				m_dstOffset = TimeSpan.Zero;
			}

			public DateTime CutoverDate
			{ get { return this.m_cutoverDate; } }

			public TimeSpan DstOffset
			{ get { return this.m_dstOffset; } }

			public TimeSpan GmtOffset
			{ get { return this.m_gmtOffset; } }

			public bool HasRule
			{ get { return this.m_hasRule; } }

			private readonly DateTime m_cutoverDate;
			private bool m_hasRule;
			private TimeSpan m_dstOffset;
			private TimeSpan m_gmtOffset;
		}
		#endregion

		#region ZoneRule
		public class ZoneRule
		{
			#region Properties
			public string ZoneName
			{
				get { return this.m_zoneName; }
				set { this.m_zoneName = value; }
			}

			public TimeSpan GmtOffset
			{
				get { return this.m_gmtOffset; }
				set { this.m_gmtOffset = value; }
			}

			public string RuleName
			{
				get { return this.m_ruleName; }
				set { this.m_ruleName = value; }
			}

			public string Format
			{
				get { return this.m_format; }
				set { this.m_format = value; }
			}

			public DateTime Until
			{
				get { return this.m_until; }
				set { this.m_until = value; }
			}
			#endregion

			#region Members
			private string m_zoneName;
			private TimeSpan m_gmtOffset;
			private string m_ruleName;
			private string m_format;
			private DateTime m_until;
			#endregion
		}
		#endregion

		private static Dictionary<string, string> timezoneFormatConversion = new Dictionary<string, string>()
		{
			{"-1200", "Pacific/Midway"},
			{"-1100", "Pacific/Samoa"},
			{"-1000", "US/Hawaii"},
			{"-0900", "US/Alaska"},
			{"-0800", "US/Pacific"},
			{"-0700", "US/Mountain"},
			{"-0600", "US/Central"},
			{"-0500", "US/Eastern"},
			{"-0400", "America/Santiago"},
			{"-0300", "America/Guyana"},
			{"-0230", "Canada/Newfoundland"},
			{"-0200", "America/Godthab"},
			{"-0100", "Atlantic/Cape_Verde"},
			{"+0000", "Africa/Sierra_Leone"},
			{"+0100", "CET"},
			{"+0200", "Europe/Athens"},
			{"+0300", "Europe/Minsk"},
			{"+0330", "Asia/Tehran"},
			{"+0400", "Asia/Kabul"},
			{"+0500", "Asia/Aqtau"},
			{"+0530", "Asia/Kolkata"},
			{"+0545", "Asia/Kathmandu"},
			{"+0600", "Indian/Chagos"},
			{"+0630", "Indian/Cocos"},
			{"+0700", "Asia/Jakarta"},
			{"+0800", "Australia/Perth"},
			{"+0845", "Australia/Eucla"},
			{"+0900", "Asia/Seoul"},
			{"+0930", "Australia/Darwin"},
			{"+1000", "Australia/Sydney"},
			{"+1030", "Australia/Lord_Howe"},
			{"+1100", "Australia/Currie"},
			{"+1200", "Asia/Srednekolymsk"},
			{"+1300", "Pacific/Tongatapu"},
			{"+1345", "Pacific/Chatham"},
			{"+1400", "Pacific/Kiritimati"},
		};

		#region ConvertOffsetToTimezone
		/// <summary>
		/// Takes the first sign-and-four-digit group in the input, such as "+0530", and returns a
		/// representative zone from the table. Offsets not in the table, or inputs with no such
		/// group, give null.
		/// </summary>
		public static string ConvertOffsetToTimezone(string input)
		{
			var matches = Regex.Match(input, @"([+-]\d{4})", RegexOptions.IgnoreCase);

			if (matches.Success)
			{
				if (timezoneFormatConversion.TryGetValue(matches.Groups[1].Value, out var output))
				{
					return output;
				}
			}

			return null;
		}
		#endregion

		#region Members

		// singleton...
		static TimeZones m_instance = null;
		static Object    m_lockObjec = new Object();
		#endregion

	} // CLASS
} // NAMESPACE
