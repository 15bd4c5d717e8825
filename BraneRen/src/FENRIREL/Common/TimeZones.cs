/*
 * Loads time-zone data in the tz source format (Rule, Zone and Link lines) into static
 * dictionaries and converts DateTime values between UTC and a zone's local time. Initialize forces
 * a lazily built singleton whose constructor picks a data file, else a folder, else an embedded
 * resource, and passes it to a Database loader. The loaders group Rule lines by set name, build
 * Zone objects from header and continuation lines, and record alias links. A Zone selects its
 * ZoneRule by date, then GetDstOffset finds the rule change in effect and returns an OffsetInfo
 * that the conversion methods combine. Data must be loaded before any lookup.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

#endregion

namespace FENRIREL.Common
{
    #region Utility Classes for time zones

    /// <summary>
    ///   Utility Class for Time Zones
    /// </summary>
    public class TimeZones
    {
        // Convert UTC offset to Zone Name
        static Dictionary<string, string> m_convOffsetTimezone = new Dictionary<string, string>()
            {
                {"-11:00", "Pacific/Midway"},
                {"-10:00", "Pacific/Honolulu"},
                {"-09:30", "Pacific/Marquesas"},
                {"-09:00", "America/Anchorage"},
                {"-08:00", "US/Pacific"},
                {"-07:00", "US/Mountain"},
                {"-06:00", "US/Central"},
                {"-05:00", "US/Eastern"},
                {"-04:00", "America/Halifax"},
                {"-03:30", "America/St_Johns"},
                {"-03:00", "America/Argentina/Buenos_Aires"},
                {"-02:00", "America/Noronha"},
                {"-01:00", "Atlantic/Azores"},
                {"+00:00", "Atlantic/Canary"},
                {"+01:00", "Europe/Paris"},
                {"+02:00", "Europe/Athens"},
                {"+03:00", "Europe/Moscow"},
                {"+03:30", "Asia/Tehran"},
                {"+04:00", "Asia/Dubai"},
                {"+04:30", "Asia/Kabul"},
                {"+05:00", "Asia/Karachi"},
                {"+05:30", "Asia/Calcutta"},
                {"+06:00", "Asia/Omsk"},
                {"+06:30", "Indian/Cocos"},
                {"+07:00", "Asia/Jakarta"},
                {"+08:00", "Asia/Shanghai"},
                {"+09:00", "Asia/Tokyo"},
                {"+09:30", "Australia/Darwin"},
                {"+10:00", "Pacific/Guam"},
                {"+10:30", "Australia/Lord_Howe"},
                {"+11:00", "Pacific/Guadalcanal"},
                {"+11:30", "Pacific/Norfolk"},
                {"+12:00", "Pacific/Fiji"},
                {"+13:00", "Pacific/Enderbury"},
                {"+14:00", "Pacific/Kiritimati"},
        };

        #region Singleton

        /// <summary>
        /// Set only after the constructor has finished, so a non-null value means the Database load
        /// has already succeeded once.
        /// </summary>
        private static TimeZones instance = null;
        /// <summary>
        /// Serialises the first creation, so concurrent first calls to Initialize load the data
        /// only once.
        /// </summary>
        private static object lockThis = new object();

        private static TimeZones Instance
        {
            get
            {
                // Every read takes the lock, even after creation; the null test inside it lets the
                // constructor run only while instance is still null.
                lock (lockThis)
                {
                    if (instance == null)
                    {
                        // If the constructor throws, the assignment never happens and instance
                        // stays null, so the next access tries again. Database is not reset first,
                        // so zones and links loaded before the failure are kept (the first entry
                        // wins), while rule lines would be appended a second time.
                        instance = new TimeZones();
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// Chooses one data source in a fixed order: timezonesdata.txt beside the application, else
        /// a tzdata folder there, else the embedded resource. Any exception while loading is
        /// wrapped in InvalidConfigException, carrying the logged message, the stack trace and the
        /// path or resource name that was tried.
        /// </summary>
        private TimeZones()
        {
            // Both paths are based on AppContext.BaseDirectory, the application's base folder, not
            // on the current working directory.
            string folder = Path.Combine(AppContext.BaseDirectory, "tzdata");
            string file = Path.Combine(AppContext.BaseDirectory, "timezonesdata.txt");

            Log.LogLine(Log.Lvl.Debug, "Loading timezone data", true, Log.OutputType.All);
            // The single file takes precedence: when it exists the folder is never read, even if
            // loading the file fails.
            if (File.Exists(file))
            {
                try
                {
                    Log.LogLine(Log.Lvl.Debug, "Single file: " + file, true, Log.OutputType.All);
                    constructor(file, "file");
                }
                catch (Exception ex)
                {
                    LogMessageList l = new LogMessageList();
                    l.LogLine(Log.Lvl.Error, "Loading TimeZones database from file");
                    l.LogLine(Log.Lvl.Error, ex.Message);
                    l.LogLine(Log.Lvl.Error, ex.StackTrace);
                    throw new InvalidConfigException(l)
                      {
                          File = file
                      };
                }
            }
            else if (Directory.Exists(folder))
            {
                try
                {
                    Log.LogLine(Log.Lvl.Debug, "Timezone folder: " + folder, true, Log.OutputType.All);
                    constructor(folder, "folder");
                }
                catch (Exception ex)
                {
                    LogMessageList l = new LogMessageList();
                    l.LogLine(Log.Lvl.Error, "Loading TimeZones database from path");
                    l.LogLine(Log.Lvl.Error, ex.Message);
                    l.LogLine(Log.Lvl.Error, ex.StackTrace);
                    throw new InvalidConfigException(l)
                    {
                        File = folder
                    };
                }
            }
            else
            {
                // Only checks that the assembly carries at least one manifest resource. Whether
                // the specific name built below exists is found out only when its stream is
                // opened.
                string[] assemblyNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                if (assemblyNames.Length > 0)
                {
                    try
                    {
                        // The resource name joins the namespace of BraneRen.Program, the namespace
                        // of this class and a fixed file name. A name that does not exist gives a
                        // null stream; the StreamReader then throws, and the catch below handles
                        // it.
                        constructor(typeof(BraneRen.Program).Namespace + "." + typeof(TimeZones).Namespace + ".timezonesdata.txt", "resource");
                    }
                    catch (Exception ex)
                    {
                        LogMessageList l = new LogMessageList();
                        l.LogLine(Log.Lvl.Error, "Loading TimeZones database from embedded");
                        l.LogLine(Log.Lvl.Error, ex.Message);
                        l.LogLine(Log.Lvl.Error, ex.StackTrace);
                        // The reported File is the first resource name in the assembly, which need
                        // not be the one that was requested.
                        throw new InvalidConfigException(l)
                        {
                            File = assemblyNames[0]
                        };
                    }
                }
                else
                {
                    // Reached when there is no file, no folder and no embedded resource at all;
                    // nothing has been loaded into Database at this point.
                    throw new InvalidConfigException(new LogMessage(Log.Lvl.Error, "Could not find the embedded TimeZones database"));
                }
            }
        }

        /// <summary>
        /// Dispatches on the kind string set by the private constructor: "resource", "file" or
        /// "folder". Any other value loads nothing and returns silently. Every loader adds into the
        /// static Database dictionaries rather than replacing them.
        /// </summary>
        public void constructor(string file, string f)
        {
            switch (f)
            {
                case "resource":
                    {
                        Log.LogLine(Log.Lvl.Debug, "Embedded timezones source: " + file, true, Log.OutputType.All);
                        Database.LoadEmbeddedData(file);
                        TimeZones.Zone zn = new TimeZones.Zone();
                        break;
                    }
                case "file":
                    {
                        Log.LogLine(Log.Lvl.Debug, "Tzdata file: " + file, true, Log.OutputType.All);
                        Database.LoadFile(file);
                        TimeZones.Zone zn = new TimeZones.Zone();
                        break;
                    }
                case "folder":
                    {
                        Log.LogLine(Log.Lvl.Debug, "Tzdata path :" + file, true, Log.OutputType.All);
                        // LoadFiles filters file names and then runs LoadFile on each, so files in
                        // the folder that are not tz source are dropped by LoadFile's first-line
                        // check.
                        Database.LoadFiles(file);
                        TimeZones.Zone zn = new TimeZones.Zone();
                        break;
                    }
            }
        }

        #endregion

        /// <summary>
        ///   Initialize the Zones for the application.
        /// </summary>
        public static void Initialize()
        {
            // Reading Instance triggers the load on first use. Later calls only take the lock and
            // return, so repeated calls are cheap once a load has succeeded.
            TimeZones tz = TimeZones.Instance;
        }

        /// <summary>
        /// </summary>
        /// <param name="input"> </param>
        /// <returns> </returns>
        public static string ConvertOffsetToTimezone(string input)
        {
            // Searches anywhere in the input for "UTC" (any case) followed by a sign and hh:mm,
            // then looks the captured text up in m_convOffsetTimezone, which maps each listed
            // offset to one representative zone name. For "(UTC+05:30) Chennai" the capture is
            // "+05:30", giving "Asia/Calcutta". Only the first match counts. Offsets missing from
            // the table, such as "+05:45" or "-00:00", return null, as do inputs without a match.
            // "UTC+5:30" does not fit the two-digit pattern.
            Match m = Regex.Match(input, "UTC([-+]\\d{2}:\\d{2})", RegexOptions.IgnoreCase);
            string timezone;
            if (m.Success && m_convOffsetTimezone.TryGetValue(m.Groups[1].Value, out timezone))
            {
                return timezone;
            }

            return null;
        }

        #region Nested type: Database

        /// <summary>
        ///   This Database Class encapsulates all of the static classes and lists which are leveraged by a default instance of a TimeZone instances.
        /// </summary>
        public static class Database
        {
            /// <summary>
            /// Rule lines grouped by rule-set name, in the order they were read. Several lines with
            /// the same name form one set, and a zone line refers to the set through
            /// ZoneRule.RuleName.
            /// </summary>
            private static Dictionary<string, List<TimeZones.Rule>> _rules;
            /// <summary>
            /// Zones by the name on their Zone header line. The first zone of a given name wins;
            /// later ones are not stored.
            /// </summary>
            private static Dictionary<string, Zone> _zones;
            /// <summary>
            /// Maps an alias name to a target zone name, built from Link lines. GetZone resolves it
            /// exactly one step.
            /// </summary>
            private static Dictionary<string, string> _links;

            /// <summary>
            /// All three dictionaries are static, so every loader call and every Zone in the
            /// process shares them. They use the default ordinal, case-sensitive string comparison.
            /// </summary>
            static Database()
            {
                _zones = new Dictionary<string, Zone>();
                _rules = new Dictionary<string, List<Rule>>();
                _links = new Dictionary<string, string>();
            }

            /// <summary>
            /// Returns the live dictionary, not a copy. Zone methods read rule sets from it on
            /// every offset lookup, so changes made through it take effect immediately.
            /// </summary>
            public static Dictionary<string, List<Rule>> Rules
            {
                get { return _rules; }
            }

            public static Dictionary<string, Zone> Zones
            {
                get { return _zones; }
            }

            /// <summary>
            /// Empties all three dictionaries but leaves the singleton in place, so Initialize will
            /// not reload afterwards; data must then be loaded again through the loaders directly.
            /// </summary>
            public static void Reset()
            {
                _zones.Clear();
                _rules.Clear();
                _links.Clear();
            }

            /// <summary>
            ///   Lookup a zone by its name
            /// </summary>
            /// <param name="zoneName"> </param>
            /// <returns> </returns>
            public static Zone GetZone(string zoneName)
            {
                // Looks up the exact name first, then a link. The link target is indexed directly,
                // so a link whose target is missing from _zones throws KeyNotFoundException
                // instead of returning null. Unknown names return null, and a null name throws
                // from ContainsKey.
                if (_zones.ContainsKey(zoneName))
                {
                    return _zones[zoneName];
                }
                else if (_links.ContainsKey(zoneName))
                {
                    return _zones[_links[zoneName]];
                }

                return null;
            }

            /// <summary>
            ///   Returns an array of zone names.  This comes in handy for the Displaying of the available zone names. Just set the return value of this method to a ListBox/DropDownList datasource and viola!
            /// </summary>
            /// <returns> </returns>
            public static string[] GetZoneNames()
            {
                // The array is sized for both dictionaries and filled with link names first, then
                // zone names, each in dictionary enumeration order and unsorted. A name present
                // both as a link and as a zone appears twice.
                string[] names = new string[_zones.Keys.Count + _links.Keys.Count];

                int i = 0;
                foreach (string key in _links.Keys)
                {
                    names[i] = key;
                    i++;
                }

                foreach (string key in _zones.Keys)
                {
                    names[i] = key;
                    i++;
                }

                return names;
            }

            /// <summary>
            ///   Warning: This method will need to resolve Zone -> Rule -> Zone dependancies if you load a specific file into the database.
            /// </summary>
            /// <param name="filename"> </param>
            public static void LoadFile(string filename)
            {
                // Continuation lines of a zone carry no name, so the last Zone returned by Parse
                // is kept here and passed in with the next zone line. It starts null, so an
                // indented zone line with no Zone header before it in the same file fails inside
                // Parse.
                Zone previousZone = null;
                // Only the first line that is neither a comment nor blank decides whether the file
                // is used at all.
                bool firstLine = true;
                using (StreamReader sr = new StreamReader(filename))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        // TrimStart lets indented comment lines be skipped. A '#' later in a line
                        // is left for StripTrailingComments, which only Link and zone lines pass
                        // through; Rule lines are not stripped.
                        if (!line.TrimStart().StartsWith("#"))
                        {
                            if (!string.IsNullOrEmpty(line.Trim()))
                            {
                                if (firstLine)
                                {
                                    firstLine = false;
                                    // The test runs on the untrimmed line, so a file whose first
                                    // meaningful line is indented, or is any other text, is
                                    // skipped as a whole. The return leaves all dictionaries
                                    // untouched for this file.
                                    if (!line.StartsWith("Rule") && !line.StartsWith("Link") && !line.StartsWith("Zone"))
                                    {
                                        Log.LogLine(Log.Lvl.Debug, "Skipping timezone file: " + filename, true, Log.OutputType.All);
                                        return; // file contains irrelevant data
                                    }
                                    else
                                    {
                                        Log.LogLine(Log.Lvl.Debug, "Using timezone file: " + filename, true, Log.OutputType.All);
                                    }
                                }

                                if (line.StartsWith("Rule"))
                                {
                                    // Each rule line is appended to its named set without a
                                    // duplicate check, so loading the same file twice doubles its
                                    // rules.
                                    Rule newRule = new Rule(line);
                                    if (!_rules.ContainsKey(newRule.Name))
                                    {
                                        _rules.Add(newRule.Name, new List<Rule>());
                                    }

                                    _rules[newRule.Name].Add(newRule);
                                }
                                else if (line.StartsWith("Link"))
                                {
                                    // Spaces become tabs, and one pass collapses pairs of tabs, so
                                    // a gap of three whitespace characters still leaves one empty
                                    // token. For example, three tabs between target and alias give
                                    // the tokens Link, target, empty, alias.
                                    string[] tokens = StripTrailingComments(line).Trim().Replace(' ', '\t').Replace("\t\t", "\t").Split('\t');
                                    // Three tokens is the plain form Link TARGET ALIAS; four
                                    // tokens is that form with one empty token before the alias.
                                    // Any other count is ignored, and the first link seen for an
                                    // alias wins.
                                    if (tokens.Length == 3)
                                    {
                                        if (!_links.ContainsKey(tokens[2]))
                                        {
                                            _links.Add(tokens[2], tokens[1]);
                                        }
                                    }
                                    else if (tokens.Length == 4)
                                    {
                                        if (!_links.ContainsKey(tokens[3]))
                                        {
                                            _links.Add(tokens[3], tokens[1]);
                                        }
                                    }
                                }
                                else
                                {
                                    #region Zone

                                    // Every line that is not Rule or Link lands here, including
                                    // Zone headers and their indented continuation lines. For a
                                    // continuation, Parse returns previousZone itself with one
                                    // more ZoneRule, so the ContainsKey test is true and nothing
                                    // is added again.
                                    Zone newZone = Zone.Parse(StripTrailingComments(line), previousZone);
                                    // When a header repeats an existing zone name, the new Zone is
                                    // not stored. It still becomes previousZone, so its
                                    // continuation lines attach to that discarded object rather
                                    // than to the stored zone.
                                    if (!_zones.ContainsKey(newZone.Name))
                                    {
                                        _zones.Add(newZone.Name, newZone);
                                    }

                                    previousZone = newZone;

                                    #endregion
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            ///   Embedded resources can be loaded in only one way. 
            /// </summary>
            /// <param name="resourcename"> </param>
            public static void LoadEmbeddedData(string resourcename)
            {
                Zone previousZone = null;
                // The name must match an embedded resource exactly; otherwise
                // GetManifestResourceStream gives null and the StreamReader constructor throws.
                StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcename));
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    // Unlike LoadFile, there is no first-line check here, so any non-comment line
                    // that is neither Rule nor Link is parsed as a zone line.
                    if (!line.Trim().StartsWith("#"))
                    {
                        if (!string.IsNullOrEmpty(line.Trim()))
                        {
                            if (line.StartsWith("Rule"))
                            {
                                Rule newRule = new Rule(line);
                                if (!_rules.ContainsKey(newRule.Name))
                                {
                                    _rules.Add(newRule.Name, new List<Rule>());
                                }

                                _rules[newRule.Name].Add(newRule);
                            }
                            else if (line.StartsWith("Link"))
                            {
                                string[] tokens = StripTrailingComments(line).Trim().Replace(' ', '\t').Replace("\t\t", "\t").Split('\t');
                                if (tokens.Length == 3)
                                {
                                    if (!_links.ContainsKey(tokens[2]))
                                    {
                                        _links.Add(tokens[2], tokens[1]);
                                    }
                                }
                                else if (tokens.Length == 4)
                                {
                                    if (!_links.ContainsKey(tokens[3]))
                                    {
                                        _links.Add(tokens[3], tokens[1]);
                                    }
                                }
                            }
                            else
                            {
                                #region Zone

                                Zone newZone = Zone.Parse(StripTrailingComments(line), previousZone);
                                if (!_zones.ContainsKey(newZone.Name))
                                {
                                    _zones.Add(newZone.Name, newZone);
                                }

                                previousZone = newZone;

                                #endregion
                            }
                        }
                    }
                }
            }

            /// <summary>
            ///   This method will load all timezone files in a given directory you specify.
            /// </summary>
            /// <param name="directory"> </param>
            public static void LoadFiles(string directory)
            {
                // Only files directly inside the folder are listed, in the order
                // Directory.GetFiles returns them. That order matters, because the first Zone and
                // Link of a name win while rules accumulate.
                foreach (string fileName in Directory.GetFiles(directory))
                {
                    // Excludes helper files by extension and by a fixed list of exact file names.
                    // Anything else still has to pass LoadFile's first-line check, which drops
                    // files that do not start with Rule, Link or Zone.
                    if (!fileName.EndsWith(".tab") && !fileName.EndsWith(".sh") && !fileName.EndsWith(".awk") && !("factory" == Path.GetFileName(fileName)) && !("leapseconds" == Path.GetFileName(fileName)) && !("leap-seconds.list" == Path.GetFileName(fileName)) && !("Makefile" == Path.GetFileName(fileName)) && !("README" == Path.GetFileName(fileName)) && !("backzone" == Path.GetFileName(fileName)))
                    {
                        LoadFile(fileName);
                    }
                }
            }

            /// <summary>
            ///   Converts a DateTime Month token to its respective integer representation.
            /// </summary>
            /// <param name="monthStr"> </param>
            /// <returns> </returns>
            public static int ConvertToMonth(string monthStr)
            {
                // Matches the three-letter English abbreviations exactly and case-sensitively, so
                // "jan" or "January" throw. The offending text goes into the exception's
                // parameter-name argument, not into its message.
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
                        throw new ArgumentException("The value is an invalid month", monthStr);
                }
            }

            /// <summary>
            ///   Converts a string of Time into its respective TimeSpan representation.
            /// </summary>
            /// <param name="time"> </param>
            /// <returns> </returns>
            public static TimeSpan ConvertToTimeSpan(string time)
            {
                // Strip the trailing s/u
                if (time.EndsWith("s") || time.EndsWith("u"))
                {
                    // Only a single trailing 's' or 'u' is removed. Any other letter, such as 'g',
                    // 'z' or 'w', stays in the last field and makes Convert.ToInt32 throw
                    // FormatException.
                    time = time.Substring(0, time.Length - 1);
                }

                // Fields are hours[:minutes[:seconds]]: "2:00" gives two hours and "1:30:15" gives
                // 1 h 30 min 15 s.
                string[] tokens = time.Split(':');
                int hours = Convert.ToInt32(tokens[0]);
                int minutes = 0;
                int seconds = 0;
                // The sign of the hour field is copied onto minutes and seconds, so "-3:30" gives
                // hours -3 and minutes -30, that is minus three and a half hours. A zero hour
                // counts as positive.
                int sign = (Math.Sign(hours) == 0) ? 1 : Math.Sign(hours);

                if(tokens.Length > 1)
                {
                    minutes = Convert.ToInt32(tokens[1]) * sign;
                }

                if(tokens.Length > 2)
                {
                    seconds = Convert.ToInt32(tokens[2]) * sign;
                }

                // The TimeSpan constructor accepts hours beyond 23, so "25:00" becomes one day and
                // one hour.
                return new TimeSpan(hours, minutes, seconds);
            }

            /// <summary>
            ///   Converts the string of Date into its respective DateTime representation.
            /// </summary>
            /// <param name="token"> </param>
            /// <param name="year"> </param>
            /// <param name="month"> </param>
            /// <returns> </returns>
            public static DateTime ConvertToDateTime(string token, int year, int month)
            {
                // Starts at the first of the month with Kind Local, and the day token then moves
                // it. Three forms are accepted: a plain day number, "DDD>=N" and "lastDDD", with
                // the weekday abbreviation matched case-insensitively.
                DateTime dt = new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Local);

                int dayToken = 1;
                if (int.TryParse(token, out dayToken))
                {
                    // A plain number counts from the first of the month. When it runs into the
                    // next month, that date's day-of-month is subtracted to land on the month's
                    // last day: day 31 in April gives 1 May, and 1 May minus one day is 30 April.
                    dt = dt.AddDays(dayToken - 1);

                    // If we roll over into the next month, then we just need to return the last day of the month
                    if (dt.Month != month)
                    {
                        dt = dt.AddDays(-1 * dt.Day);
                    }
                }
                else
                {
                    // A non-numeric token shorter than three characters throws here from
                    // Substring, before the length test below.
                    string firstThree = token.Substring(0, 3);
                    string lastThree = "";
                    if (token.Length - 3 >= 0)
                    {
                        lastThree = token.Substring(token.Length - 3, 3);
                    }

                    // Form DDD>=N: the weekday name must be followed directly by ">=", and the
                    // number starts at index 5. "Sun>=8" in March 2021 starts from Monday 8 March,
                    // and FirstDayOccurance moves forward six days to Sunday 14 March. The result
                    // is not clamped, so it may fall in the following month. Forms such as
                    // "Sun<=25" match neither branch and throw.
                    if (IsDay(firstThree) && token.StartsWith(firstThree + ">=", StringComparison.InvariantCultureIgnoreCase))
                    {
                        DayOfWeek dow = ConvertToDay(firstThree);
                        if (int.TryParse(token.Substring(5, token.Length - 5), out dayToken))
                        {
                            if (dayToken < 1 || dayToken > 31)
                            {
                                throw new ArgumentException("The value is an invalid day of month token", token);
                            }

                            dt = FirstDayOccurance(dt.AddDays(dayToken - 1), dow);
                        }
                        else
                        {
                            throw new ArgumentException("The value is an invalid day of month token", token);
                        }
                    }
                    else if (IsDay(lastThree) && token.Equals("last" + lastThree, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Form lastDDD: starts from the last day of the month and walks back to
                        // the wanted weekday. For "lastSun" in March 2021 the 31st is a Wednesday,
                        // so it goes back three days to Sunday 28 March.
                        DayOfWeek dow = ConvertToDay(lastThree);
                        dt = LastDayOccurance(dt.AddMonths(1).AddDays(-1), dow);
                    }
                    else
                    {
                        throw new ArgumentException("The value is an invalid day of month token", token);
                    }
                }

                return dt;
            }

            /// <summary>
            ///   Returns whether a given DateTime token (three-letter day - e.g. Mon, ignoring case) is an actual Day token.
            /// </summary>
            /// <param name="dayStr"> </param>
            /// <returns> </returns>
            public static bool IsDay(string dayStr)
            {
                // Case-insensitive through ToUpperInvariant; only the seven English three-letter
                // abbreviations count.
                switch (dayStr.ToUpperInvariant())
                {
                    case "MON":
                    case "TUE":
                    case "WED":
                    case "THU":
                    case "FRI":
                    case "SAT":
                    case "SUN":
                        {
                            return true;
                        }
                    default:
                        {
                            return false;
                        }
                }
            }

            /// <summary>
            ///   Returns the DayOfWeek representation for a give DateTime Day of week token.
            /// </summary>
            /// <param name="dayStr"> </param>
            /// <returns> </returns>
            public static DayOfWeek ConvertToDay(string dayStr)
            {
                // Accepts the same names as IsDay. ConvertToDateTime tests IsDay first, so the
                // throw is reached only on direct calls with other text.
                switch (dayStr.ToUpperInvariant())
                {
                    case "MON":
                        {
                            return DayOfWeek.Monday;
                        }
                    case "TUE":
                        {
                            return DayOfWeek.Tuesday;
                        }
                    case "WED":
                        {
                            return DayOfWeek.Wednesday;
                        }
                    case "THU":
                        {
                            return DayOfWeek.Thursday;
                        }
                    case "FRI":
                        {
                            return DayOfWeek.Friday;
                        }
                    case "SAT":
                        {
                            return DayOfWeek.Saturday;
                        }
                    case "SUN":
                        {
                            return DayOfWeek.Sunday;
                        }
                    default:
                        {
                            throw new ArgumentException("The value is an invalid day", dayStr);
                        }
                }
            }

            /// <summary>
            ///   This method will log the information contained within the Database.  Its a good way to enumerate the states of the database.  This is best utilized through a debugger environment.
            /// </summary>
            public static void LogInfo()
            {
                // Logs only the names in each dictionary, sorted, at Debug level; rule contents
                // and zone lines are not written.
                Log.LogLine(Log.Lvl.Debug, "Database info:", true, Log.OutputType.All);

                Log.LogLine(Log.Lvl.Debug, "Zones:", true, Log.OutputType.All);
                int i = 0;
                string[] keys = new string[_zones.Keys.Count];
                i = 0;
                foreach (string key in _zones.Keys)
                {
                    keys[i] = key;
                    i++;
                }
                Array.Sort(keys);
                foreach (string key in keys)
                {
                    Log.LogLine(Log.Lvl.Debug, key, true, Log.OutputType.All);
                }

                Log.LogLine(Log.Lvl.Debug, "Links:", true, Log.OutputType.All);
                keys = new string[_links.Keys.Count];
                i = 0;
                foreach (string key in _links.Keys)
                {
                    keys[i] = key;
                    i++;
                }
                Array.Sort(keys);
                foreach (string key in keys)
                {
                    Log.LogLine(Log.Lvl.Debug, key, true, Log.OutputType.All);
                }

                Log.LogLine(Log.Lvl.Debug, "Rules:", true, Log.OutputType.All);
                keys = new string[_rules.Keys.Count];
                i = 0;
                foreach (string key in _rules.Keys)
                {
                    keys[i] = key;
                    i++;
                }
                Array.Sort(keys);
                foreach (string key in keys)
                {
                    Log.LogLine(Log.Lvl.Debug, key, true, Log.OutputType.All);
                }
            }

            private static string StripTrailingComments(string s)
            {
                // Everything from the first '#' is dropped and the rest is right-trimmed, so "Link
                // A B # old" becomes "Link A B". A line without '#' is returned unchanged.
                int indexOf = s.IndexOf('#');
                if (indexOf >= 0)
                {
                    s = s.Substring(0, indexOf).TrimEnd();
                }

                return s;
            }

            /// <summary>
            /// Moves dt back to the nearest date on or before it that falls on dow; it never moves
            /// forward.
            /// </summary>
            private static DateTime LastDayOccurance(DateTime dt, DayOfWeek dow)
            {
                if (dow == dt.DayOfWeek)
                {
                    return dt;
                }

                int mine = ConvertToInt32(dt.DayOfWeek);
                int desired = ConvertToInt32(dow);

                // With Monday=1 to Sunday=7: from Sunday (7) to Friday (5) it goes back two days.
                // From Wednesday (3) to Sunday (7) the difference is 4, minus 7, so it goes back
                // three days.
                if (mine > desired)
                {
                    dt = dt.AddDays(desired - mine);
                }
                else
                {
                    dt = dt.AddDays((desired - mine) - 7);
                }

                return dt;
            }

            /// <summary>
            /// Moves dt forward to the nearest date on or after it that falls on dow; it never
            /// moves back. Friday (5) wanting Monday (1) goes forward 7 - 4 = 3 days.
            /// </summary>
            private static DateTime FirstDayOccurance(DateTime dt, DayOfWeek dow)
            {
                if (dow == dt.DayOfWeek)
                {
                    return dt;
                }

                int mine = ConvertToInt32(dt.DayOfWeek);
                int desired = ConvertToInt32(dow);

                if (mine > desired)
                {
                    dt = dt.AddDays(7 - (mine - desired));
                }
                else
                {
                    dt = dt.AddDays(desired - mine);
                }

                return dt;
            }

            /// <summary>
            /// Numbers the weekdays Monday 1 to Sunday 7 in weekday order, so differences between
            /// results are day distances; unlike DayOfWeek, Sunday comes last. Any value outside
            /// the enum also maps to 7.
            /// </summary>
            private static int ConvertToInt32(DayOfWeek dow)
            {
                switch (dow)
                {
                    case DayOfWeek.Monday:
                        {
                            return 1;
                        }
                    case DayOfWeek.Tuesday:
                        {
                            return 2;
                        }
                    case DayOfWeek.Wednesday:
                        {
                            return 3;
                        }
                    case DayOfWeek.Thursday:
                        {
                            return 4;
                        }
                    case DayOfWeek.Friday:
                        {
                            return 5;
                        }
                    case DayOfWeek.Saturday:
                        {
                            return 6;
                        }
                    case DayOfWeek.Sunday:
                    default:
                        {
                            return 7;
                        }
                }
            }
        }

        #endregion

        #region Nested type: Zone

        /// <summary>
        /// A named zone held as a list of ZoneRule lines in file order, each valid up to its Until.
        /// The zone's time arithmetic lives here and reads rule sets from the shared Database.
        /// </summary>
        public class Zone
        {
            private string _name;
            private List<ZoneRule> _zoneRules;

            public Zone()
            {
                _zoneRules = new List<ZoneRule>();
            }

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public List<ZoneRule> ZoneRules
            {
                get { return _zoneRules; }
            }

            /// <summary>
            /// Current wall-clock time in this zone. UtcNow has Kind Utc, so ConvertToLocal applies
            /// the standard offset and any daylight saving.
            /// </summary>
            public DateTime Now
            {
                get
                {
                    DateTime dtNow = DateTime.UtcNow;
                    return ConvertToLocal(dtNow);
                }
            }

            /// <summary>
            /// Parses one Zone header or continuation line. Tokens are split on single tabs and
            /// spaces without dropping empties, so runs of separators show up as empty strings, and
            /// sizeOffset counts how many were skipped to keep later indexes aligned. The columns
            /// read are standard offset, rule-set name, format, then an optional until year, month,
            /// day and time.
            /// </summary>
            public static Zone Parse(string line, Zone defaultZone)
            {
                Zone z = null;

                string[] tokens = line.Split(new char[] { '\t', ' ' });
                // A line that begins with any non-separator text starts a new zone named by the
                // second token. A line that begins with a tab or space continues defaultZone, and
                // when defaultZone is null, adding the rule throws NullReferenceException.
                if (tokens[0].Length > 0)
                {
                    z = new Zone();
                    z.Name = tokens[1];
                }
                else
                {
                    z = defaultZone;
                }

                ZoneRule rule = new TimeZones.ZoneRule();
                z.ZoneRules.Add(rule);
                // On a continuation line indented with three tabs, tokens[1] is empty, so only the
                // header-line entry carries the zone's name here.
                rule.ZoneName = tokens[1];

                int sizeOffset = 0;

                // Up to two empty tokens are skipped before the offset. An indent of three tabs
                // gives empty tokens 0 to 2, so one is skipped and the offset is read from index
                // 3.
                if (tokens[2] == "")
                {
                    sizeOffset++;
                }
                if (tokens[2 + sizeOffset] == "")
                {
                    sizeOffset++;
                }

                // The standard offset may be signed; "-5:00" gives minus five hours.
                rule.GmtOffset = TimeZones.Database.ConvertToTimeSpan(tokens[2 + sizeOffset]);

                if (tokens[3 + sizeOffset] == "")
                {
                    sizeOffset++;
                }

                // The rule column is kept as text. When it is "-" or a fixed amount, no set of
                // that name exists, and GetDstOffset treats the line as having no rules.
                rule.RuleName = tokens[3 + sizeOffset];

                // Skips up to five empty tokens before the format, each step first checking that
                // the index still exists.
                for (int i = 0; i < 5; i++)
                {
                    if ((tokens.Length >= 5 + sizeOffset) && tokens[4 + sizeOffset] == "")
                    {
                        sizeOffset++;
                    }
                }

                rule.Format = tokens[4 + sizeOffset];

                if ((tokens.Length >= 6 + sizeOffset) && tokens[5 + sizeOffset] == "")
                {
                    sizeOffset++;
                }

                // With no fields after the format, the line applies without an end.
                // DateTime.MaxValue makes it the catch-all that GetZoneRule reaches last.
                if (tokens.Length <= 5 + sizeOffset)
                {
                    rule.Until = DateTime.MaxValue;
                }
                else
                {
                    // Until fields: the year, then an optional month (default January), day
                    // (default 1; a number or a DDD>=N or lastDDD form resolved by
                    // ConvertToDateTime) and time (default midnight).
                    int year = Convert.ToInt32(tokens[5 + sizeOffset]);
                    int month = 1;
                    int day = 1;
                    int hour = 0;
                    int minute = 0;
                    int second = 0;
                    string dtk = "";
                    DateTimeKind dtkType;

                    if (tokens.Length >= 7 + sizeOffset)
                    {
                        month = TimeZones.Database.ConvertToMonth(tokens[6 + sizeOffset]);
                    }

                    if (tokens.Length >= 8 + sizeOffset)
                    {
                        if (tokens[7 + sizeOffset] == "")
                        {
                            sizeOffset++;
                        }

                        if (!int.TryParse(tokens[7 + sizeOffset], out day))
                        {
                            day = TimeZones.Database.ConvertToDateTime(tokens[7 + sizeOffset], year, month).Day;
                        }
                    }

                    if (tokens.Length >= 9 + sizeOffset)
                    {
                        if (tokens[8 + sizeOffset] == "")
                        {
                            sizeOffset++;
                        }

                        TimeSpan time = TimeZones.Database.ConvertToTimeSpan(tokens[8 + sizeOffset]);
                        hour = time.Hours;
                        minute = time.Minutes;
                        second = time.Seconds;
                        dtk = tokens[8 + sizeOffset].Substring(tokens[8 + sizeOffset].Length - 1);
                    }

                    // The last character of the time token sets the Kind: 'u' gives Utc, 's' gives
                    // Unspecified, and anything else gives Local, as does a missing time, since
                    // dtk stays empty. "1996 Oct lastSun 1:00u" yields 27 October 1996 01:00 with
                    // Kind Utc.
                    dtkType = DateTimeKind.Local;
                    if (dtk == "u" || dtk == "g" || dtk == "z")
                    {
                        dtkType = DateTimeKind.Utc;
                    }
                    if (dtk == "s")
                    {
                        dtkType = DateTimeKind.Unspecified;
                    }
                    rule.Until = new DateTime(year, month, day, hour, minute, second, dtkType);
                }

                return z;
            }

            /// <summary>
            ///   When given a specific datetime, returns the appropriate format according to the time zone in effect.  For example, during standard time, GMT is returned, but during DayLight savings time, BST is returned.
            /// </summary>
            /// <param name="dt"> </param>
            /// <returns> </returns>
            public string GetFormat(DateTime dt)
            {
                // Picks the zone line in effect at dt, then the most recent change in its rule
                // set, and fills the format with that rule's letters. "CE%sT" with "S" gives
                // "CEST", and with "-" gives "CET". A slash format such as "GMT/BST" gives the
                // first part when the letters are empty and the second otherwise.
                ZoneRule rule = GetZoneRule(dt);
                if (TimeZones.Database.Rules.ContainsKey(rule.RuleName))
                {
                    System.DateTime cutoverdt = System.DateTime.MinValue;
                    Rule dstRule = GetRule(dt, TimeZones.Database.Rules[rule.RuleName], out cutoverdt);
                    // When no rule of the set covers dt's year range, the format is returned
                    // untouched, including any %s.
                    if (dstRule != null)
                    {
                        string format = dstRule.Letters;
                        if (format == "-")
                        {
                            format = "";
                        }

                        if (rule.Format.Contains("%s"))
                            return rule.Format.Replace("%s", format);

                        // e.g.: CET/CEST (Central European Time)
                        if (rule.Format.Contains("/"))
                            return (rule.Format.Split('/'))[format == string.Empty ? 0 : 1];
                        
                        return rule.Format;
                    }
                }

                // Zone lines without a known rule set, such as "-", also return the format as
                // written.
                return rule.Format;
            }

            /// <summary>
            /// This method will return how much the zone's standard time differs from UTC as of that date.
            /// </summary>
            /// <param name="dt"></param>
            /// <returns></returns>
            public TimeSpan GetUtcOffset(DateTime dt)
            {
                // Standard offset only, taken from the first zone line whose Until is on or after
                // dt; daylight saving is not added.
                ZoneRule r = GetZoneRule(dt);
                return r.GmtOffset;
            }

            /// <summary>
            /// This method will return the GMT Offset and the Daylight savings time offset both as of a specific DateTime provided.
            /// </summary>
            /// <param name="dt"></param>
            /// <returns></returns>
            public OffsetInfo GetOffsets(DateTime dt)
            {
                // The zone line is chosen with dt as given. Only a Utc value is then moved by the
                // standard offset, so the DST lookup works on local time; Local and Unspecified
                // inputs are taken as local.
                ZoneRule r = GetZoneRule(dt);
                if (dt.Kind == DateTimeKind.Utc)
                {
                    dt = dt.Add(r.GmtOffset);
                }

                return GetDstOffset(dt, r);
            }

            /// <summary>
            /// This method will return a UTC conversion of the time provided. This method is considered 'Safe'
            /// </summary>
            /// <param name="dt"></param>
            /// <returns></returns>
            public DateTime ConvertToUtc(DateTime dt)
            {
                // Treats any non-Utc value as wall-clock time in this zone. It subtracts the
                // standard offset, plus the saving in effect unless dt falls in the window right
                // after a change.
                if (dt.Kind != DateTimeKind.Utc)
                {
                    OffsetInfo oi = GetOffsets(dt);
                    TimeSpan offset = oi.DstOffset;
                    // When no saving is in effect, the width of a possible transition window is
                    // taken from the first change within the next 365 days that carries a saving.
                    if (offset == TimeSpan.Zero)
                    {
                        foreach (DateTime d in GetCutoverWindows(dt, dt.Add(TimeSpan.FromDays(365))))
                        {
                            if (GetOffsets(d).DstOffset != TimeSpan.Zero)
                            {
                                offset = GetOffsets(d).DstOffset;
                                break;
                            }
                        }


                    }
                    if (oi.HasRule)
                    {
                        // Inside the window [CutoverDate, CutoverDate + offset) only the standard
                        // offset is removed, and both branches do the same. With standard +1:00, a
                        // 1:00 saving and a CutoverDate of local 02:00, 02:30 becomes 01:30 UTC.
                        // 04:00 lies outside the window and becomes 04:00 - 1:00 - 1:00 = 02:00
                        // UTC.
                        if (oi.DstOffset != TimeSpan.Zero && dt >= oi.CutoverDate && dt < (oi.CutoverDate.Add(offset)))
                        {
                            return new DateTime((dt.Subtract(oi.GmtOffset)).Ticks, DateTimeKind.Utc);
                        }
                        else if (oi.DstOffset == TimeSpan.Zero && dt >= oi.CutoverDate && dt < (oi.CutoverDate.Add(offset)))
                        {
                            return new DateTime((dt.Subtract(oi.GmtOffset)).Ticks, DateTimeKind.Utc);
                        }
                        else
                        {
                            return new DateTime((((dt.Subtract(oi.GmtOffset)).Subtract(oi.DstOffset)).Ticks), DateTimeKind.Utc);
                        }
                    }

                    // Without a rule there is no saving to remove, only the standard offset.
                    return new DateTime((dt - oi.GmtOffset).Ticks, DateTimeKind.Utc);
                }

                return dt;
            }

            /// <summary>
            /// This method will safely convert any DateTime instance to the respective DateTime in Local Time.
            /// </summary>
            /// <param name="dt"></param>
            /// <returns></returns>
            public DateTime ConvertToLocal(DateTime dt)
            {
                //switch to local representation if not already
                if (dt.Kind != DateTimeKind.Local)
                {
                    // Any non-Local value, Utc or Unspecified, is taken as UTC. The standard
                    // offset is added first and the result marked Local, then the saving in effect
                    // at that local time is looked up.
                    dt = new DateTime(dt.Add(GetUtcOffset(dt)).Ticks, DateTimeKind.Local);
                    OffsetInfo oi = GetOffsets(dt);

                    DateTime dt1 = dt;
                    TimeSpan offset = TimeSpan.Zero;
                    // With a saving in effect, dt1 adds it and the offsets are looked up again at
                    // dt1, so a result that crosses a change sees the rule on the far side. With
                    // no saving, dt1 equals dt and offset is zero, which makes the window test
                    // below always false.
                    if (oi.DstOffset != TimeSpan.Zero)
                    {
                        offset = oi.DstOffset;
                        dt1 = dt.Add(oi.DstOffset);
                        oi = GetOffsets(dt1);
                    }
                    else
                    {
                        offset = oi.DstOffset;
                    }

                    if (oi.HasRule)
                    {
                        // Inside the window right after the change found at dt1, the standard-only
                        // time is returned; otherwise the saved time is. For example, 12:00 UTC
                        // with standard +1:00 and a 1:00 saving, away from any change, gives 13:00
                        // and then 14:00 Local.
                        if (dt1 >= oi.CutoverDate && dt1 < (oi.CutoverDate.Add(offset)))
                        {
                            return new DateTime(dt.Ticks, DateTimeKind.Local);
                        }
                        else
                        {
                            return dt1;
                        }
                    }
                    
                    return new DateTime(dt.Ticks, DateTimeKind.Local);
                }

                // A Local value is returned unchanged, as already being in this zone's time.
                return dt;
            }


            /// <summary>
            /// This method will determine if the given time and date are in a dst cutover window.
            /// A DateTime of kind Utc is converted to local time first.
            /// out: true if in transition
            /// </summary>
            /// <param name="dt"></param>
            /// <returns></returns>
            public bool InTransition(DateTime dt)
            {
                // A Utc value is converted to this zone's local time first; Local and Unspecified
                // values are taken as local already.
                dt = (dt.Kind != DateTimeKind.Utc) ? dt : this.ConvertToLocal(dt);

                OffsetInfo oi = GetOffsets(dt);
                TimeSpan offset = oi.DstOffset;
                if (offset == TimeSpan.Zero)
                {
                    // The window width is found as in ConvertToUtc: the current saving, or when
                    // that is zero, the first nonzero saving among the changes in the next 365
                    // days.
                    foreach (DateTime d in GetCutoverWindows(dt, dt.Add(TimeSpan.FromDays(365))))
                    {
                        if (GetOffsets(d).DstOffset != TimeSpan.Zero)
                        {
                            offset = GetOffsets(d).DstOffset;
                            break;
                        }
                    }


                }
                if (oi.HasRule)
                {
                    // The two branches cover IsDst true and false with the same window test, so
                    // the result is true exactly when dt lies in [CutoverDate, CutoverDate +
                    // offset) of the change in effect.
                    if (this.IsDst(dt) && dt >= oi.CutoverDate && dt < (oi.CutoverDate.Add(offset)))
                    {
                        return true;
                    }
                    else if (this.IsDst(dt) == false && dt >= oi.CutoverDate && dt < (oi.CutoverDate.Add(offset)))
                    {
                        return true;
                    }
                }
                return false;
            }
            

            /// <summary>
            /// This method will safely convert any DateTime instance to the respective DateTime in Local Time.
            /// </summary>
            /// <param name="dt"></param>
            /// <returns></returns>
            public DateTime ConvertToLocal(DateTime dt, bool n)
            {
                //switch to local representation if not already
                if (dt.Kind != DateTimeKind.Local)
                {
                    // Like the one-argument overload, treats a non-Local value as UTC and adds the
                    // standard offset. It then decides from the offsets at that standard time
                    // alone, without a second lookup at the shifted time.
                    dt = new DateTime(dt.Add(GetUtcOffset(dt)).Ticks, DateTimeKind.Local);
                    OffsetInfo oi = GetOffsets(dt);
                    if (oi.HasRule)
                    {
                        // The saving is left out only when the standard-shifted time is already in
                        // saving and falls in the window of length DstOffset after the change.
                        // Otherwise DstOffset, zero or not, is added.
                        if (this.IsDst(dt) && dt >= oi.CutoverDate && dt < (oi.CutoverDate.Add(oi.DstOffset)))
                        {
                            return new DateTime(dt.Ticks, DateTimeKind.Local);
                        }
                        else
                        {
                            return new DateTime(dt.Add(oi.DstOffset).Ticks, DateTimeKind.Local);
                        }
                    }
                    else
                    {
                        return new DateTime(dt.Ticks, DateTimeKind.Local);
                    }
                }

                return dt;
            }


            /// <summary>
            /// Walks backwards from to toward from. At each step it finds the zone line and the
            /// latest change in its rule set on or before d, and records that change if it is not
            /// before from. Inserting at index 0 keeps the list ascending, so one year with a
            /// spring and an autumn change gives [spring, autumn]. The walk stops at a zone line
            /// without a known rule set, or when no rule applies.
            /// </summary>
            public List<DateTime> GetCutoverWindows(DateTime from, DateTime to)
            {
                List<DateTime> cutoverDates = new List<DateTime>();
                DateTime d = to;

                while (d >= from)
                {
                    DateTime cutover = DateTime.MinValue;
                    ZoneRule currzone = GetZoneRule(d);
                    if (TimeZones.Database.Rules.ContainsKey(currzone.RuleName))
                    {
                        Rule r = GetRule(d, TimeZones.Database.Rules[currzone.RuleName], out cutover);
                        if (r == null)
                        {
                            break;
                        }

                        if (cutover >= from)
                        {
                            cutoverDates.Insert(0, cutover);
                        }

                        // Stepping to the day before the change makes the next GetRule find the
                        // previous change; a change earlier than from puts d below from and ends
                        // the loop.
                        d = cutover.AddDays(-1);
                    }
                    else
                    {
                        break;
                    }
                }

                return cutoverDates;
            }

            /// <summary>
            /// This method will return true/false if the specific date is within the bounds of a DST Offset date range.
            /// </summary>
            /// <param name="dt"></param>
            /// <returns></returns>
            public bool IsDst(DateTime dt)
            {
                // A Utc value is converted to local first. The result is true when the rule in
                // effect has a nonzero saving.
                if (dt.Kind == DateTimeKind.Utc)
                {
                    dt = ConvertToLocal(dt);
                }

                return (GetOffsets(dt).DstOffset != TimeSpan.Zero) ? true : false;
            }

            /// <summary>
            /// This method will return a TimeSpan of the GMT and DST Offset as of a specific point in time.
            /// </summary>
            /// <param name="dt"></param>
            /// <returns></returns>
            public TimeSpan GetOffset(DateTime dt)
            {
                // Total offset from UTC at dt, standard plus saving; +1:00 and 1:00 give +2:00.
                OffsetInfo oi = GetOffsets(dt);
                return oi.GmtOffset + oi.DstOffset;
            }

            /// <summary>
            /// Returns the first zone line whose Until is on or after dt, so the lines must be in
            /// ascending Until order, as the file gives them. DateTime comparison ignores Kind, so
            /// a Utc-kind Until is compared by ticks against a local dt. Dates after the last Until
            /// throw ArgumentException.
            /// </summary>
            private ZoneRule GetZoneRule(DateTime dt)
            {
                foreach (ZoneRule rule in ZoneRules)
                {
                    if (dt <= rule.Until)
                    {
                        return rule;
                    }
                }

                throw new ArgumentException("No rule found for given date", dt.ToString());
            }

            /// <summary>
            /// Among rules whose years cover dt.Year, finds the change with the latest cutover not
            /// after dt, trying both the previous and the current year. The To + 1 bound lets a
            /// rule whose last year has passed still supply its late change for dates early in the
            /// following year. cutoverDt comes back with Kind Local, or MinValue when nothing
            /// matched.
            /// </summary>
            private Rule GetRule(DateTime dt, List<Rule> rules, out DateTime cutoverDt)
            {
                Rule ret = null;
                cutoverDt = DateTime.MinValue;

                foreach (Rule rule in rules)
                {
                    if (dt.Year >= rule.From && dt.Year <= (rule.To + 1))
                    {
                        DateTime tempCutover = DateTime.MinValue;

                        if (rule.TryGetCutoverDateTime(dt.Year - 1, out tempCutover))
                        {
                            if (tempCutover > cutoverDt && tempCutover <= dt)
                            {
                                // A Utc cutover is turned into local time through ConvertToLocal
                                // of the day before, with the day added back afterwards, so the
                                // offsets used are those before the change.
                                if (tempCutover.Kind == DateTimeKind.Utc)
                                {
                                    cutoverDt = ConvertToLocal(tempCutover.AddDays(-1)).AddDays(1);
                                }
                                if (tempCutover.Kind == DateTimeKind.Local)
                                {
                                    cutoverDt = tempCutover;
                                }
                                if (tempCutover.Kind == DateTimeKind.Unspecified)
                                {
                                    // A standard-time (Unspecified) cutover gets the saving in
                                    // effect a day earlier added, turning it into wall-clock time.
                                    cutoverDt = tempCutover.Add(GetOffsets(tempCutover.AddDays(-1)).DstOffset); 
                                }
                                cutoverDt = DateTime.SpecifyKind(cutoverDt, DateTimeKind.Local);
                                ret = rule;
                            }
                        }

                        if (rule.TryGetCutoverDateTime(dt.Year, out tempCutover))
                        {
                            if (tempCutover > cutoverDt && tempCutover <= dt)
                            {
                                if (tempCutover.Kind == DateTimeKind.Utc)
                                {
                                    cutoverDt = ConvertToLocal(tempCutover.AddDays(-1)).AddDays(1);
                                }
                                if (tempCutover.Kind == DateTimeKind.Local)
                                {
                                    cutoverDt = tempCutover;
                                }
                                if (tempCutover.Kind == DateTimeKind.Unspecified)
                                {
                                    cutoverDt = tempCutover.Add(GetOffsets(tempCutover.AddDays(-1)).DstOffset); // E. Europe hack
                                }
                                cutoverDt = DateTime.SpecifyKind(cutoverDt, DateTimeKind.Local);
                                ret = rule;
                            }
                        }
                    }
                }

                return ret;
            }

            /// <summary>
            /// Selects the rule of the zone line's set that is in effect at dt and packages it as
            /// OffsetInfo. Each rule's cutover is compared with dt translated to the rule's own
            /// clock: minus saving and standard offset for a Utc-kind rule, minus saving for a
            /// standard-time rule. tempDt is left as it is otherwise. The latest cutover not after
            /// that translated time wins.
            /// </summary>
            private OffsetInfo GetDstOffset(DateTime dt, ZoneRule zone)
            {
                Rule ret = null;
                DateTime cutoverDt = DateTime.MinValue;
                DateTime cutover = DateTime.MinValue;
                DateTime tempDt = dt;

                if (!TimeZones.Database.Rules.ContainsKey(zone.RuleName))
                {
                    // A rule column with no matching set, such as "-", gives the standard offset
                    // only, HasRule false and a zero saving.
                    return new OffsetInfo(zone);
                }

                TimeSpan val = TimeSpan.Zero;
                // val becomes the last nonzero Save among the rules covering dt's year; it stands
                // for the saving in effect just before a change back to standard time.
                foreach (Rule rule in TimeZones.Database.Rules[zone.RuleName])
                {
                    if (dt.Year >= rule.From && dt.Year <= (rule.To + 1))
                    {
                        if (rule.Save != TimeSpan.Zero)
                        {
                            val = rule.Save;
                        }
                    }
                }
                foreach (Rule rule in TimeZones.Database.Rules[zone.RuleName])
                {
                    if (dt.Year >= rule.From && dt.Year <= (rule.To + 1))
                    {
                        DateTime tempCutover = DateTime.MinValue;
                        TimeSpan currentRuleOffset = TimeSpan.Zero;
                        // A rule that starts saving is tested with no saving removed, while a rule
                        // that ends saving (Save zero) is tested as if val were still in effect.
                        // Example: standard +1:00, with rules "Mar lastSun 1:00u, Save 1:00" and
                        // "Oct lastSun 1:00u, Save 0". Local 02:30 on 31 October 2021 becomes
                        // 00:30 for the October rule, which is before its 01:00 cutover, so the
                        // March rule stays in effect.
                        if (rule.Save != TimeSpan.Zero)
                        {
                            currentRuleOffset = TimeSpan.Zero;
                        }
                        else if (rule.Save == TimeSpan.FromHours(0))
                        {
                            currentRuleOffset = val;
                        }
                        if (rule.Dtk == DateTimeKind.Utc)
                        {
                            tempDt = dt.Add((-currentRuleOffset - GetUtcOffset(dt)));
                        }
                        if (rule.Dtk == DateTimeKind.Unspecified)
                        {
                            tempDt = dt.Add((-currentRuleOffset));
                        }

                        bool dtUsable = false;
                        // Last year's change is looked up here, with its local time, only when
                        // dt's year is at least the current clock year; that local time looks up
                        // the offsets of last year, and this bound stops it going back further.
                        if (dt.Year - 1 >= DateTime.Now.Year - 1)
                        {
                            dtUsable = true;
                        }

                        if (dtUsable && rule.TryGetCutoverDateTime(dt.Year - 1, out tempCutover))
                        {
                            if (tempCutover > cutover && tempCutover <= tempDt)
                            {
                                // cutover keeps the raw rule time used for ordering candidates,
                                // while cutoverDt holds its local wall-clock form for OffsetInfo.
                                cutover = tempCutover;
                                if (tempCutover.Kind == DateTimeKind.Utc)
                                {
                                    cutoverDt = ConvertToLocal(tempCutover.AddDays(-1)).AddDays(1);
                                }
                                if (tempCutover.Kind == DateTimeKind.Local)
                                {
                                    cutoverDt = tempCutover;
                                }
                                if (tempCutover.Kind == DateTimeKind.Unspecified)
                                {
                                    cutoverDt = tempCutover.Add(GetOffsets(tempCutover.AddDays(-1)).DstOffset); // E. Europe hack
                                }
                                cutoverDt = DateTime.SpecifyKind(cutoverDt, DateTimeKind.Local);
                                ret = rule;
                            }
                        }

                        if (rule.TryGetCutoverDateTime(dt.Year, out tempCutover))
                        {
                            if (tempCutover > cutover && tempCutover <= tempDt)
                            {
                                cutover = tempCutover;
                                if (tempCutover.Kind == DateTimeKind.Utc)
                                {
                                    cutoverDt = ConvertToLocal(tempCutover.AddDays(-1)).AddDays(1);
                                }
                                if (tempCutover.Kind == DateTimeKind.Local)
                                {
                                    cutoverDt = tempCutover;
                                }
                                if (tempCutover.Kind == DateTimeKind.Unspecified)
                                {
                                    cutoverDt = tempCutover.Add(GetOffsets(tempCutover.AddDays(-1)).DstOffset); 
                                }
                                cutoverDt = DateTime.SpecifyKind(cutoverDt, DateTimeKind.Local);
                                ret = rule;
                            }
                        }
                    }
                }

                // A date of an earlier year before that year's first change takes last year's
                // final change. That change lies months before dt, so its raw time serves.
                if (ret == null)
                {
                    foreach (Rule rule in TimeZones.Database.Rules[zone.RuleName])
                    {
                        DateTime tempCutover = DateTime.MinValue;
                        if (rule.TryGetCutoverDateTime(dt.Year - 1, out tempCutover) && tempCutover > cutover)
                        {
                            cutover = tempCutover;
                            cutoverDt = DateTime.SpecifyKind(tempCutover, DateTimeKind.Local);
                            ret = rule;
                        }
                    }
                }

                // Still nothing matched, so only the standard offset applies.
                if (ret == null)
                {
                    return new OffsetInfo(zone);
                }
                else
                {
                    // OffsetInfo takes the chosen rule's Save, so a change back to standard gives
                    // HasRule true, a zero DstOffset, and that change's time as CutoverDate.
                    return new OffsetInfo(zone, ret, cutoverDt);
                }
            }
        }

        #endregion

        #region Nested type: Rule

        /// <summary>
        /// One Rule line of the tz source. It gives a year range; the month, day and time of a
        /// change; the clock that time is read on; the saving that starts then; and the letters for
        /// the format.
        /// </summary>
        public class Rule
        {
            private string _name;
            private int _from;
            private int _to;
            private string _type;
            private int _in;
            private string _on;
            private TimeSpan _at;
            private DateTimeKind _dtk;
            private TimeSpan _save;
            private string _letters;

            public Rule(string line)
            {
                // Empty entries are removed, so runs of tabs and spaces count as one separator,
                // and fields are read by fixed position. "Rule X 1981 max - Mar lastSun 1:00u 1:00
                // S" gives From 1981, To 9999, In 3, At 1:00 with Kind Utc, Save 1:00 and Letters
                // "S". A line with fewer fields throws IndexOutOfRangeException.
                string[] tokens = line.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Name = tokens[1];

                if (tokens[2] == "min")
                {
                    // "min" stands for the earliest year DateTime can hold.
                    From = DateTime.MinValue.Year; // 1
                }
                else
                {
                    From = Convert.ToInt32(tokens[2]);
                }

                // To is a year, "max" for the latest DateTime year, or "only" for the same year as
                // From.
                To = ConvertToDateYear(tokens[3], From);
                Type = tokens[4];
                In = TimeZones.Database.ConvertToMonth(tokens[5]);
                int sizeOffset = 0;

                if (tokens[6] == "")
                {
                    sizeOffset++;
                }

                On = tokens[6 + sizeOffset];
                if (tokens[7 + sizeOffset] == "")
                {
                    sizeOffset++;
                }

                At = TimeZones.Database.ConvertToTimeSpan(tokens[7 + sizeOffset]);
                // The last character of the time field picks the clock: 's' is standard time
                // (Unspecified), 'u' is UTC, and anything else is local wall time.
                // ConvertToTimeSpan has already stripped an 's' or 'u' when computing At.
                string dtk = tokens[7 + sizeOffset].Substring(tokens[7 + sizeOffset].Length - 1);
                if (dtk == "s")
                {
                    Dtk = DateTimeKind.Unspecified;
                }
                else if (dtk == "u" || dtk == "g" || dtk == "z")
                {
                    Dtk = DateTimeKind.Utc;
                }
                else
                {
                    Dtk = DateTimeKind.Local;
                }

                Save = TimeZones.Database.ConvertToTimeSpan(tokens[8 + sizeOffset]);
                Letters = tokens[9 + sizeOffset];
            }

            /// <summary>
            /// Builds the moment of the change in the given year; the example rule above gives 28
            /// March 2021 01:00 with Kind Utc for 2021. Years outside From..To, inclusive, return
            /// false with dt left at MinValue.
            /// </summary>
            public bool TryGetCutoverDateTime(int year, out DateTime dt)
            {
                dt = DateTime.MinValue;
                if (year < From || year > To)
                {
                    return false;
                }

                dt = new DateTime(year, In, TimeZones.Database.ConvertToDateTime(On, year, In).Day, At.Hours, At.Minutes, At.Seconds, Dtk);
                return true;
            }

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public int From
            {
                get { return _from; }
                set { _from = value; }
            }

            public int To
            {
                get { return _to; }
                set { _to = value; }
            }

            public string Type
            {
                get { return _type; }
                set { _type = value; }
            }

            public int In
            {
                get { return _in; }
                set { _in = value; }
            }

            public string On
            {
                get { return _on; }
                set { _on = value; }
            }

            public TimeSpan At
            {
                get { return _at; }
                set { _at = value; }
            }

            public DateTimeKind Dtk
            {
                get { return _dtk; }
                set { _dtk = value; }
            }

            public TimeSpan Save
            {
                get { return _save; }
                set { _save = value; }
            }

            public string Letters
            {
                get { return _letters; }
                set { _letters = value; }
            }

            #region Private Methods

            /// <summary>
            /// Parses the TO field: a number as is, "max" as 9999, "only" as the FROM year. Any
            /// other word throws ArgumentException.
            /// </summary>
            private static int ConvertToDateYear(string year, int onlyYear)
            {
                int filterVal;
                if (!int.TryParse(year, out filterVal))
                {
                    switch (year)
                    {
                        case "max":
                            {
                                filterVal = DateTime.MaxValue.Year;
                                break;
                            }
                        case "only":
                            {
                                filterVal = onlyYear;
                                break;
                            }
                        default:
                            {
                                throw new ArgumentException("The value is invalid in for a TimeZone Rule", year);
                            }
                    }
                }

                return filterVal;
            }

      
            #endregion
        }

        #endregion

        #region Nested type: OffsetInfo

        /// <summary>
        /// Result of one offset lookup. It holds the zone line's standard offset, the saving of the
        /// rule in effect (zero without a rule), the local wall time when that rule took effect
        /// (MinValue without a rule), and whether a rule was found.
        /// </summary>
        public struct OffsetInfo
        {
            private readonly DateTime _cutoverDate;
            private bool _hasRule;
            private TimeSpan _dstOffset;
            private TimeSpan _gmtOffset;

            public OffsetInfo(TimeZones.ZoneRule zone, Rule rule, DateTime cutoverDate)
            {
                _cutoverDate = cutoverDate;
                _gmtOffset = zone.GmtOffset;
                _dstOffset = rule.Save;
                _hasRule = true;
            }

            public OffsetInfo(TimeZones.ZoneRule zone)
            {
                _gmtOffset = zone.GmtOffset;
                _hasRule = false;
                _cutoverDate = DateTime.MinValue;
                _dstOffset = TimeSpan.Zero;
            }

            public DateTime CutoverDate
            {
                get { return _cutoverDate; }
            }

            public TimeSpan DstOffset
            {
                get { return _dstOffset; }
            }

            public TimeSpan GmtOffset
            {
                get { return _gmtOffset; }
            }

            public bool HasRule
            {
                get { return _hasRule; }
            }
        }

        #endregion

        #region Nested type: ZoneRule

        /// <summary>
        /// One line of a zone: standard offset, rule-set name, format, and the moment up to which
        /// the line applies. The Kind of Until records which clock the file gave, but comparisons
        /// with it ignore Kind.
        /// </summary>
        public class ZoneRule
        {
            private string _zoneName;
            private TimeSpan _gmtOffset;
            private string _ruleName;
            private string _format;
            private DateTime _until;

            public string ZoneName
            {
                get { return _zoneName; }
                set { _zoneName = value; }
            }

            public TimeSpan GmtOffset
            {
                get { return _gmtOffset; }
                set { _gmtOffset = value; }
            }

            public string RuleName
            {
                get { return _ruleName; }
                set { _ruleName = value; }
            }

            public string Format
            {
                get { return _format; }
                set { _format = value; }
            }

            public DateTime Until
            {
                get { return _until; }
                set { _until = value; }
            }

            public ZoneRule()
                : base()
            {
            }
        }

        #endregion
    }

    #endregion
}
