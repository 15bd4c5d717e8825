/*
 * Turns the start, stop and duration text scraped for each show into DateTime values and decides
 * whether each show is kept, flagging rejects in m_crap with a reason in m_strcrap. GetTimes runs
 * once per index entry n. It carries state from one show to the next: m_date, m_prevstart,
 * m_prevstop, NextDay, FirstDay, IndexDay and StartHasDate. It also looks ahead through later
 * index entries to set NextStart and trim overlaps. GetTimesFromDetail and GetStopFromDetail then
 * refine that result from detail-page values, using m_start, NextStart and DayStopAlternative as
 * earlier calls left them. Private helpers normalise strings through patterns and parse them, and
 * IncludeExclude turns an include=/exclude= argument into element ranges or strings to match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace BraneRen {
  /// <summary>
  /// Scrub - wrapping all show related tasks (including: time conversions, language translations and filtering)
  /// </summary>
  partial class Scrub {
    public partial class Times {
      /// <summary>
      /// Works out the times for index show n; s holds its scrubbed fields and indexshows lets
      /// later entries serve as a stop or as overlap checks. When the method ends, m_start, m_stop
      /// and m_date hold the result and m_crap says whether to drop the show.
      /// </summary>
      public void GetTimes(int n, string[] indexshows, Scrub s, ChannelToUpdate chtu, UpdatedChannel uch) {
        // A separate Scrub receives the fields of later index entries, so reading ahead never
        // overwrites s.
        Scrub Scrub = new Scrub(chtu, true);  // create local scrub obj

        // These per-show flags are reset here, but m_date, m_start and m_stop keep their values
        // from the previous call on purpose.
        m_n = n;
        m_crap = false;
        m_strcrap = "";
        NextDay = false;

        if (s.Start != "") { // start is given
          // The previous show's times are saved before they are overwritten; the check further on
          // compares m_prevstop with the new start to detect a midnight rollover.
          m_prevstart = m_start;
          m_prevstop = m_stop;

          // Applies StartPattern, if any, so the string reaches the parser in a form it accepts.
          String ds = Convert2TimeString(s.Start, s, StartPattern, DebugStartPattern);
          // A time without a date takes its date from m_date, which the previous show left behind.
          if (!timehasdate(ds)) {  // for not first show, correct date by previous stop day
            // Only the first show has no previous date, so GetDate sets m_date from the site for
            // it.
            if (n == 0)
              GetDate(s, chtu);  // for first show, use site date

            // Without a pattern the raw site text is parsed in the site culture, CiSite.
            if (StartPattern == null)
              C = CiSite;
            else
              C = CultureInfo.CurrentCulture;

            m_start = Convert2Time(ds, C, "starttime", chtu);

            if (chtu.ScrubStrings.IndexStart != null && chtu.ScrubStrings.IndexStart[0].Contains("debug"))
              FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Converted to: \n" + m_start.ToString(C), true);

            // Moves the parsed time onto m_date and keeps its clock time: parsed as today 20:15
            // with m_date two days later gives 20:15 on m_date.
            m_start = m_start.Add(m_date - m_start.Date);

          } else {
            StartHasDate = true;

            if (StartPattern == null)
              C = CiSite;
            else
              C = CultureInfo.CurrentCulture;

            m_start = Convert2Time(ds, C, "startdatetime", chtu);

            if (chtu.ScrubStrings.IndexStart != null && chtu.ScrubStrings.IndexStart[0].Contains("debug"))
              FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Converted to: \n" + m_start.ToString(C), true);

            // An explicit date on the start becomes the running date for the shows that follow.
            m_date = m_start.Date;
          }

          if (s.Stop != "") {
            m_startonly = false;
            String dss = Convert2TimeString(s.Stop, s, StopPattern, DebugStopPattern);
            if (!timehasdate(dss)) {
              if (StopPattern == null)
                C = CiSite;
              else
                C = CultureInfo.CurrentCulture;

              m_stop = Convert2Time(dss, C, "stoptime", chtu);

              if (chtu.ScrubStrings.IndexStop != null && chtu.ScrubStrings.IndexStop[0].Contains("debug"))
                FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Converted to: \n" + m_stop.ToString(C), true);

              // The stop time is placed on m_date, just like a start without a date.
              m_stop = m_stop.Add(m_date - m_stop.Date);

            } else {
              StopHasDate = true;

              if (StopPattern == null)
                C = CiSite;
              else
                C = CultureInfo.CurrentCulture;

              m_stop = Convert2Time(dss, C, "stopdatetime", chtu);

              if (chtu.ScrubStrings.IndexStop[0].Contains("debug"))
                FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Converted to: \n" + m_stop.ToString(C), true);

              m_date = m_stop.Date;

            }
          } else if (s.Duration != "") {
            m_startonly = false;
            // Duration is read in the site culture. Example: start 23:30 plus 1:30 gives a stop of
            // 01:00 on the next day, which advances m_date and sets NextDay.
            Duration = Convert2TimeSpan(s.Duration, CiSite, "duration", chtu);
            m_stop = m_start.Add(Duration);
            if (m_date < m_stop.Date) {
              // stop spill over in the next day
              m_date = m_stop.Date;
              NextDay = true;
            }
            // A stop derived from a dated start is itself dated, so the later date fixes that skip
            // dated stops also apply to it.
            if (StartHasDate)
              StopHasDate = true;
          } else if (n < indexshows.Length - 1) // use next start as stop
          {
            // With no stop or duration, the next index entry is scrubbed and its start is used as
            // this show's stop.
            Scrub.ScrubIndexShowDetails(indexshows[n + 1], chtu.ScrubStrings, true);
            Program.SavePrevious(s, Scrub);

            if (Scrub.Start != "") {
              String stm = Convert2TimeString(Scrub.Start, s, StartPattern, DebugStartPattern);
              if (!timehasdate(stm)) {
                if (StartPattern == null)
                  C = CiSite;
                else
                  C = CultureInfo.CurrentCulture;

                // Same conversion as for a start; without a date the value is pinned to m_date on
                // the next line.
                m_stop = Convert2Time(stm, C, "stoptime", chtu);
                m_stop = m_stop.Add(m_date - m_stop.Date);
              } else {
                if (StartPattern == null)
                  C = CiSite;
                else
                  C = CultureInfo.CurrentCulture;

                m_stop = Convert2Time(stm, C, "stoptime", chtu);
                m_date = m_stop.Date;
              }

              // NextStart is kept for the overlap loop further on and for the clamp in
              // GetStopFromDetail.
              NextStart = m_stop;
            } else {
              // The next entry exists but has no start, so this show gets no stop and is rejected.
              m_crap = true;
              m_strcrap = ": no value for next starttime";
            }
          } else {
            // No stop, no duration and no following entry to borrow a start from.
            m_crap = true;

            if (n < indexshows.Length - 1)
              m_strcrap = ": no next startime to use as stop";
            else
              m_strcrap = " : last show, no next startime to use as stop";
          }
        } else {
          // Without a start nothing else can be derived, so the show is rejected at once.
          m_crap = true;
          m_strcrap = ": no starttime";
        }

        // All later adjustments and range checks run only for shows that got both times.
        if (!m_crap) {
          //used only for display on to screen
          m_logstart = FENRIREL.Common.Utils.ConvertToTime(m_start.ToString("yyyyMMddHHmmss") + chtu.ScrubStrings.TimeOffsetUtc, false, chtu.ScrubStrings.Zone).ToString();

          //date from index page is mandatory for afternoon and evening show, probably wrong for midnight show !!!
          DateTime dfromIndex = Date;
          // s.Date holds one date per index day, separated by '|'; IndexDay picks the current one.
          // Once the list is used up, DateFromIndex is switched off for the rest of the run.
          if (DateFromIndex && IndexDay < s.Date.Split('|').Length)
            dfromIndex = Convert2Time(s.Date.Split('|')[IndexDay], CiSite, "index_date", chtu);
          else
            DateFromIndex = false;

          if (!StopHasDate) {
            // trick because sometime date is incorrect, i.e early in the morning -> move to next day
            if ((m_start - m_stop) > TimeSpan.FromHours(4)) {//move stop to next day if more like 20 hours difference between start and stop
              while ((m_start - m_stop) > TimeSpan.FromHours(4)) {
                m_stop = m_stop.AddDays(1);
                m_date = m_date.AddDays(1);
                NextDay = true;
              }
            } else if (m_stop < m_start) {
              // A stop up to 4 hours before the start cannot be a rollover, so the show is
              // rejected and counted in uch.Crap.
              m_crap = true;
              uch.Crap += 1;
              m_strcrap = "negative show time! at " + LogStart;
            }
            //move start by 24 hour in later shows (keep stop unchanged as move back and forth may happpen more than once)
            if (n > 0 && !m_crap && m_prevstop - m_start > TimeSpan.FromHours(0)) {
              m_start = m_start.AddDays(1);
              m_stop = m_stop.AddDays(1);
              m_date = m_date.AddDays(1);
              NextDay = true;
            }
          }
          //check if early Mornig shows (00-06) of today and not just tomorrow morning!
          if (!m_crap && FirstShowNow && !StartHasDate) {
            if (m_start < SiteTime.Date.AddDays(1))// beforenoon + no explicit date -> then is scrubbed
              m_crap = true; //it should be in tomorrows morning
            else {// put it on today, rewind all these as well (because none of this can be in the morning then)
              m_start = m_start.AddDays(-1);
              m_stop = m_stop.AddDays(-1);
              m_date = m_date.AddDays(-1);
              NextDay = false;
              FirstShowNow = false;
            }
          }

          // The days grabbed are capped by the site: with a setting of 7 and MaxDays of 3,
          // realTimespan becomes 2.
          int realTimespan = Program.settings.Timespan;
          if (chtu.ScrubStrings.MaxDays - 1 < realTimespan)
            realTimespan = chtu.ScrubStrings.MaxDays - 1;

          // Shows starting after the last allowed day are dropped, and m_last marks that the end
          // is reached. With overflow allowed, one extra day is accepted.
          if (chtu.ScrubStrings.AllowLastDayOverflow == false) {
            if (m_start.Date > SiteTime.Date.Add(TimeSpan.FromDays(realTimespan))) {
              m_crap = true;
              m_last = true;
            }
          } else if (m_start.Date > SiteTime.Date.Add(TimeSpan.FromDays(realTimespan + 1))) {
            m_crap = true;
            m_last = true;
          }


          // A kept show that crossed midnight counts one more day for the channel. FirstDay counts
          // down the days still to skip, and further on any show is rejected while FirstDay is
          // above zero.
          if (!m_crap && NextDay) {
            chtu.Day += 1;
            chtu.ShowDate = m_date;
            FirstDay -= 1;

            // On each new day the index-page date must equal Date. If it doesn't, the page is
            // treated as belonging to the wrong day and grabbing stops through m_last; otherwise
            // the next index date is selected.
            if (DateFromIndex && !StartHasDate && IndexDay < s.Date.Split('|').Length) {
              dfromIndex = Convert2Time(s.Date.Split('|')[IndexDay], CiSite, "index_date", chtu);
              if (dfromIndex != Date) {
                m_crap = true;
                m_strcrap =
                  " grabbing, Site error; indexpage for wrong date ( " + dfromIndex.ToString("d") + " should be " + Date.ToString("d") + ") !!";

                m_last = true;
              } else
                IndexDay += 1;
            }
          }

          if (FirstDay > 0) m_crap = true;

          // Anything that starts before the site's current day is rejected and logged with its
          // start time.
          if (m_start < SiteTime.Date) {
            m_crap = true;
            m_strcrap = ": show that happened before \'today\' @ " + Start.ToString("dd/MM/yyyy HH:mm");
          }

          // Walks the following index entries while this stop runs past NextStart, to find shows
          // this one overlaps.
          if (!m_crap && !m_startonly) {
            int i = n;

            // Loop variable i starts at n and steps through the later entries; the loop stops at
            // the last entry even if the stop still overlaps.
            while (m_stop > NextStart && i < indexshows.Length - 1) {
              i++;
              Scrub.ScrubIndexShowDetails(indexshows[i], chtu.ScrubStrings, true);
              String ds = "";
              if (Scrub.Start != "")
                ds = Convert2TimeString(Scrub.Start, Scrub, StartPattern, DebugStartPattern);

              if (!StartHasDate) //Dates will only work if dates can be distinguished
              {
                // A next start without a date is put on m_date, moved one day ahead if it lies
                // more than 4 hours before this start, and moved one more day if it is still
                // before this stop.
                NextStart = Convert2Time(ds, C, "nextstarttime", chtu);
                if (NextStart.Date != m_date)
                  NextStart = NextStart.Add(m_date.Subtract(NextStart.Date));
                if ((m_start - NextStart) > TimeSpan.FromHours(4))
                  NextStart = NextStart.AddDays(1);
                if ((m_stop - NextStart) > TimeSpan.FromHours(0))
                  NextStart = NextStart.AddDays(1);
              } else
                NextStart = Convert2Time(ds, C, "nextstartdatetime", chtu);

              if (Scrub.Stop != "") {
                // The next stop is put on m_date too, and moved ahead one day when it would fall
                // more than 4 hours before its own start.
                NextStop = Convert2Time(Convert2TimeString(Scrub.Stop, Scrub, StopPattern, DebugStopPattern), C, "stopdatetime", chtu);
                if (NextStop.Date != m_date)
                  NextStop = NextStop.Add(m_date.Subtract(NextStop.Date));
                if (!StopHasDate && NextStart - NextStop > TimeSpan.FromHours(4))
                  NextStop = NextStop.AddDays(1);
              } else if (Scrub.Duration != "") {
                Duration = Convert2TimeSpan(Scrub.Duration, CiSite, "nextduration", chtu);
                NextStop = NextStart.Add(Duration);
              }
              //check for overlap between this and next start
              if (m_stop > NextStart && m_stop < NextStop) {
                FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "   conflicting stoptime or duration in show starting at " + m_start.ToString("dd/MM/yyyy HH:mm"), true);
                FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "   stoptime " + m_stop.ToString("dd/MM/yyyy HH:mm") + "               corrected to " + NextStart.ToString("dd/MM/yyyy HH:mm"), true);
                m_stop = NextStart;
                m_date = m_stop.Date;
              } else if (NextStop <= m_stop && NextStart < m_start) {
                FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "   skipped : show starting before the actual show at" + NextStart.ToString("dd/MM/yyyy HH:mm"), true);
                m_n = i;
              } else if (m_stop > NextStart && m_stop >= NextStop) // overlaps fully
              {
                FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "   skipped : fully overlapping show from " + NextStart.ToString("dd/MM/yyyy HH:mm"), true);
                FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "                                      to " + NextStop.ToString("dd/MM/yyyy HH:mm"), true);
                m_n = i;
              }
            }
          }
        }
      }

      /// <summary>
      /// Replaces the start, and the stop if present, with values from the detail page. It uses
      /// m_n, m_date and m_startonly as GetTimes left them, and DayStopAlternative counts the days
      /// added so that GetStopFromDetail can apply them again.
      /// </summary>
      public void GetTimesFromDetail(Scrub s, ChannelToUpdate chtu) {
        m_strcrap = "";
        if (s.StartAlternative != "") { // got starttime on detailspage ! use that (extra request action)
          m_startfromdetail = true;
          m_prevstart = m_start;
          m_prevstop = m_stop;

          String ds = Convert2TimeString(s.StartAlternative, s, StartPattern, DebugStartPattern);
          bool debug = false;
          // Debug output is on when the Start scrub string or any operation beginning with "start"
          // contains "debug".
          if (chtu.ScrubStrings.Start != null) debug = chtu.ScrubStrings.Start[0].Contains("debug");
          if (!debug) foreach (KeyValuePair<int, string> op in chtu.ScrubStrings.Operations) { if (op.Value.StartsWith("start") & op.Value.Contains("debug")) { debug = true; break; } }
          if (!timehasdate(ds)) {  // for not first show, correct date by previous stop day
            // m_n == 0 means the first show, so the date comes from the site, as in GetTimes.
            if (m_n == 0) GetDate(s, chtu);  // for first show, use site date
            if (StartPattern == null) C = CiSite; else C = CultureInfo.CurrentCulture;
            m_start = Convert2Time(ds, C, "starttime from detail", chtu);
            if (debug) FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Converted to: \n" + m_start.ToString(C), true);
            m_start = m_start.Add(m_date - m_start.Date);
          } else {
            StartHasDate = true;
            if (StartPattern == null) C = CiSite; else C = CultureInfo.CurrentCulture;
            m_start = Convert2Time(ds, C, "startdatetime from detail", chtu);
            if (debug) FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Converted to: \n" + m_start.ToString(C), true);
            m_date = m_start.Date;
          }
          // Only for a show with no stop: a start more than 4 hours before the previous start is
          // moved a day at a time, and each day is counted in DayStopAlternative.
          if (!StartHasDate && m_startonly) {
            while (m_prevstart - m_start > TimeSpan.FromHours(4)) {
              DayStopAlternative++;
              m_start += TimeSpan.FromDays(1);
              m_date += TimeSpan.FromDays(1);
            }
          }

          if (s.StopAlternative != "") { // got stoptime on detailspage ! use that (extra request action) 
            m_stopfromdetail = true;
            m_startonly = false;
            String dss = Convert2TimeString(s.StopAlternative, s, StopPattern, DebugStopPattern);
            if (StopPattern == null) C = CiSite; else C = CultureInfo.CurrentCulture;
            m_stop = Convert2Time(dss, C, "stoptimetime from detail", chtu);
            if (chtu.ScrubStrings.Stop[0].Contains("debug")) FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Converted to: \n" + m_stop.ToString(C), true);
            if (!timehasdate(dss)) {
              // A stop with no date first gets the days already counted, then more days until it
              // is at most 4 hours before the start.
              m_stop += TimeSpan.FromDays(DayStopAlternative);
              while (m_start - m_stop > TimeSpan.FromHours(4)) {
                DayStopAlternative++;
                m_stop += TimeSpan.FromDays(1);
                m_date += TimeSpan.FromDays(1);
              }
              // If the previous stop is more than 12 hours after this start, one more day is added
              // to the stop and the date.
              if (m_prevstop - m_start > TimeSpan.FromHours(12)) {
                DayStopAlternative++;
                m_stop += TimeSpan.FromDays(1);
                m_date += TimeSpan.FromDays(1);
              }
            }
          } else {
            if (s.DurationAlternative != "") {
              m_startonly = false;
              Duration = Convert2TimeSpan(s.DurationAlternative, CiSite, "duration from detailpage", chtu);
              m_stop = m_start + Duration;
            } else
              m_startonly = true; //no endtime from details page -> no problem !
          }
        }
      }

      /// <summary>
      /// Sets the stop from a detail-page stop or duration, and never lets it go past NextStart.
      /// Example: with NextStart 21:00, a detail stop of 20:45 is accepted and a detail stop of
      /// 21:30 is clipped to 21:00.
      /// </summary>
      public void GetStopFromDetail(Scrub s, ChannelToUpdate chtu) {
        m_strcrap = "";
        // The current stop is the default, so with no detail values only the NextStart clamp can
        // change it.
        DateTime stopfromdetail = m_stop;
        m_stopfromdetail = false;
        if (s.StopAlternative != "") { // got stoptime on detailspage ! use that (extra request action) 

          stopfromdetail = Convert2Time(s.StopAlternative, CiSite, "stop from detailpage", chtu);
          if (!timehasdate(s.StopAlternative)) {
            // Adds the days counted during GetTimesFromDetail before rolling further forward, so
            // the stop lands after the start.
            stopfromdetail += TimeSpan.FromDays(DayStopAlternative);

            while (m_start - stopfromdetail > TimeSpan.FromHours(4)) {
              DayStopAlternative++;
              stopfromdetail += TimeSpan.FromDays(1);
            }
          }
        } else if (s.DurationAlternative != "") { // got duration on detail page, calculate start+duration
          TimeSpan duration = TimeSpan.Zero;
          duration = Convert2TimeSpan(s.DurationAlternative, CiSite, "duration from detailpage", chtu);
          stopfromdetail = m_start + duration;
        }

        // m_stopfromdetail turns true only if the stop really changes or is clamped.
        if (stopfromdetail != m_stop && stopfromdetail <= NextStart) {
          m_stop = stopfromdetail;
          m_stopfromdetail = true;
        }
        if (stopfromdetail > NextStart) {
          m_stop = NextStart;
          m_stopfromdetail = true;
        }
      }

      //-----------------------
      // Helper Functions
      //-----------------------
      private bool timehasdate(string time) {
        // parts separated by spaces
        String[] tm = time.Split(':')[0].Split(new string[] { " ", "T" }, StringSplitOptions.RemoveEmptyEntries);
        if (tm.Length == 1)
          return false;
        else
          return true;
      }
      /// <summary>
      /// Escaped \y, \M and \d are literals and are removed first. The pattern counts as dated only
      /// if it contains M: "dd HH:mm" gives false, "dd/MM HH:mm" gives true.
      /// </summary>
      private bool patternhasdate(string pattern) {
        pattern = pattern.Replace(@"\y", "").Replace(@"\M", "").Replace(@"\d", "");

        if (pattern.Contains("y") || pattern.Contains("M") || pattern.Contains("d")) {
          if (!pattern.Contains("M"))
            return false;
          else
            return true;
        } else
          return false;
      }
      /// <summary>
      /// Reshapes a scraped string into one that Convert2Time can parse. With a pattern, the string
      /// is parsed exactly and written out in the site culture, with date and time ("g") or time
      /// only ("t"). Without a pattern, a whole number is passed to s.Format, and other text is
      /// returned unchanged.
      /// </summary>
      public String Convert2TimeString(string dts, Scrub s, string pattern, bool debug) {
        CultureInfo i_C = CultureInfo.InvariantCulture;

        if (debug && pattern != null) {
          FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, @"Apply matching patterns to timestring,", FENRIREL.Common.Log.OutputType.LogFile);
          FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "input       : " + dts, FENRIREL.Common.Log.OutputType.LogFile);
          FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "pattern     : " + pattern, FENRIREL.Common.Log.OutputType.LogFile);
        }
        bool changed24 = false;
        // Any "24" in the text triggers the hour-24 repair; changed24 records whether it altered
        // the text.
        if (dts.Contains("24")) {
          string ds_prev = dts;
          dts = dts_Remove24hourError(ds_prev, pattern, i_C);
          if (dts != ds_prev)
            changed24 = true;
        }
        if (pattern != null) {
          try {
            if (patternhasdate(pattern)) {
              DateTime dt = DateTime.ParseExact(dts, pattern, i_C);
              // A repaired 24:xx became 00:xx of the same day, so one day is added to land on the
              // intended moment. The time-only branch cannot carry this day.
              if (changed24) // 24h error, move to next day
                dt = dt.AddDays(1);
              String val = dt.ToString("g", CiSite);
              if (debug) {
                FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, @"pattern has date component", FENRIREL.Common.Log.OutputType.LogFile);
                FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "result      : " + val, FENRIREL.Common.Log.OutputType.LogFile);
              }
              return val;
            } else {
              String val = DateTime.ParseExact(dts, pattern, i_C).ToString("t", CiSite);
              if (debug) {
                FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, @"pattern has no date component", FENRIREL.Common.Log.OutputType.LogFile);
                FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "result      : " + val, FENRIREL.Common.Log.OutputType.LogFile);
              }
              return val;
            }
          } catch (Exception e) {
            // A string that doesn't fit the pattern is logged and returned unchanged, so the later
            // parse still sees the original text.
            FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Warning, "\n" + e.Message, true);
            FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Warning, "timepattern   " + pattern + " doesnot fit to", true);
            FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Warning, "time scrubbed " + dts, true);
            return dts;
          }
        } else {
          double d;
          if (double.TryParse(dts, System.Globalization.NumberStyles.Integer, CultureInfo.CurrentCulture, out d)) {
            try {
              return s.Format(d, "time", "yyyy/MM/dd HH:mm").ToString();
            } catch (Exception e) {
              FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Warning, "\n" + e.Message, true);
              return dts;
            }
          } else
            return dts;
        }
      }
      /// <summary>
      /// Tries parsing; on the calendar error that an hour of 24 raises, the "24" occurrence at
      /// matches[count - 1] is swapped for "00", starting with the last one. Each attempt starts
      /// again from the original dts, so only one occurrence is changed at a time. Example: "24:30"
      /// becomes "00:30".
      /// </summary>
      private String dts_Remove24hourError(string dts, string pattern, System.Globalization.CultureInfo invC) {
        String result = dts;
        bool parsed = false;
        Regex hour24 = new Regex("24");  // replace one 24 hour at a time, starting with the last one
        MatchCollection matches = hour24.Matches(dts);
        int count = matches.Count;
        do {
          try {
            if (pattern != null)
              DateTime.ParseExact(result, pattern, invC);
            else
              DateTime.Parse(result);

            parsed = true; // still here so no hour error !
          } catch (Exception e) {
            // Only this exact message counts as an hour error; any other failure returns the
            // current text at once.
            if (e.Message.Contains(@"The DateTime represented by the string is not supported in calendar System.Globalization.GregorianCalendar.")) {
              if (count > 0) {
                result = hour24.Replace(dts, "00", 1, matches[count - 1].Index);
                count--;
              } else
                return result;
            } else
              return result;
          }
        } while (!parsed & count >= 0);
        return result;
      }
      /// <summary>
      /// Parses in culture ci. On failure it logs the culture, the error, the element name el and
      /// the machine's time format, sets DateTimeError on the site summary and throws a
      /// GrabbingException, so the DateTime.Now default is never returned.
      /// </summary>
      public DateTime Convert2Time(string dts, System.Globalization.CultureInfo ci, string el, ChannelToUpdate ch) {
        DateTime dt = DateTime.Now;
        try {
          dt = DateTime.Parse(dts, ci);
        } catch (Exception e) {
          FENRIREL.Common.LogMessageList lmlist = new FENRIREL.Common.LogMessageList();
          lmlist.LogLine(FENRIREL.Common.Log.Lvl.Error, "Current culture: " + System.Threading.Thread.CurrentThread.CurrentCulture.Name);
          lmlist.LogLine(FENRIREL.Common.Log.Lvl.Error, "time parsing error : " + e.Message);
          lmlist.LogLine(FENRIREL.Common.Log.Lvl.Error, el + " time scrubbed : " + dts);
          lmlist.LogLine(FENRIREL.Common.Log.Lvl.Error, "computer date/time format: " + DateTime.Now.ToString());

          Program.summaries.SiteIniSummaries[ch.Channel.Site].DateTimeError = 1;
          throw new FENRIREL.Common.GrabbingException(lmlist);
        }
        return dt;
      }
      /// <summary>
      /// A plain number is passed to Format with "timespan/minutes". With two colons, the first one
      /// becomes the day separator: "1:02:30" becomes "1::02:30" and then "1.02:30", which parses
      /// as 1 day, 2 hours and 30 minutes.
      /// </summary>
      private TimeSpan Convert2TimeSpan(string tss, CultureInfo ci, string el, ChannelToUpdate ch) {
        TimeSpan ts = TimeSpan.Zero;
        try {
          if (!tss.Contains(":") && !tss.Contains(".") && !tss.Contains(",")) {
            Scrub s = new Scrub();
            ts = TimeSpan.Parse(s.Format((FENRIREL.Common.Utils.ConvertToDouble(tss)), "timespan/minutes", "days"));
          } else {
            string Fix_tss = tss;

            if (tss.IndexOf(":") != tss.LastIndexOf(":"))
              Fix_tss = tss.Insert(tss.IndexOf(":"), ":").Replace("::", ".");

            ts = TimeSpan.Parse(Fix_tss);
          }
        } catch (Exception e) {
          FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Error, "timeSpan parsing error : " + e.Message, true);
          FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Error, "duration scrubbed " + tss, true);
          FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Error, "execution stopped", true);
          // On failure the error is flagged for the site, and after a 5-second wait the whole
          // process ends with exit code 1 instead of throwing.
          Program.summaries.SiteIniSummaries[ch.Channel.Site].DateTimeError = 1;
          FENRIREL.Common.Utils.Wait(5);  //wait 5 seconds
          Environment.Exit(1);
        }
        return ts;
      }
    }

    /// <summary>
    /// Holds the result of one include=/exclude= argument: either index bounds into a list of
    /// ellength elements, or strings to match in ToMatchArray.
    /// </summary>
    public class IncludeExclude {
      //class properties : start
      private bool m_include;
      public bool include { get { return m_include; } }
      private bool m_exclude;
      public bool exclude { get { return m_exclude; } }
      private bool m_both;
      public bool both { get { return m_both; } }

      /// <summary>
      /// MinEl and MaxEl bound the included elements; ExcBelow, ExcAbove and ExcAbs describe the
      /// excluded ones. The constructor starts them at the whole range, so nothing is excluded by
      /// default.
      /// </summary>
      private int m_minel;
      public int MinEl { get { return m_minel; } }
      private int m_maxel;
      public int MaxEl { get { return m_maxel; } }
      private int m_excbelow;
      public int ExcBelow { get { return m_excbelow; } }
      private int m_excabove;
      public int ExcAbove { get { return m_excabove; } }
      private int m_excabs;
      public int ExcAbs { get { return m_excabs; } }
      //class properties : end

      private string[] m_tomatcharray;
      /// <summary>
      /// Null when the argument chose elements by number (first, last or absolute) instead of by
      /// text.
      /// </summary>
      public string[] ToMatchArray { get { return m_tomatcharray; } }

      private bool m_silent;
      public bool Silent { get { return m_silent; } }

      public IncludeExclude(string argument, int ellength, string type, bool first, bool silent, bool debug) {
        m_silent = silent;
        // Escaped characters are swapped for placeholder tokens so the splitting and quote
        // stripping below don't act on them; the loop at the end puts them back in each match
        // string.
        argument = argument.Replace(@"\)", "!?curver!?");
        argument = argument.Replace(@"\|", "!?vert!?");
        argument = argument.Replace(@"\{", "!?curll!?");
        argument = argument.Replace(@"\""", "!?double!?");
        argument = argument.Replace(@"\'", "!?single!?");
        //split if es&ee
        String[] dsarray = argument.Split(new string[] { "separator=" }, StringSplitOptions.None);
        switch (type) {
          case "es&ee":
            argument = dsarray[0];
            break;
          case "separator":
            if (dsarray.Length == 2)
              argument = dsarray[1];
            else
              argument = "";
            break;
          default:
            break;
        }

        // default start : get all, include all
        int i = 0;  //0
        int a = -1; //-1

        m_minel = 0;
        m_maxel = ellength;

        m_excabove = ellength;
        m_excbelow = 0;
        m_excabs = -1;

        m_both = false;
        //determine include/exclude/both
        if (argument.Contains("include=") && argument.Contains("exclude=")) {
          m_both = true;
          m_include = argument.IndexOf("include=") < argument.IndexOf("exclude=");
          m_exclude = argument.IndexOf("include=") > argument.IndexOf("exclude=");
          if (!first) {
            m_include = !m_include;
            m_exclude = !m_exclude;
            m_both = false;
          }
          if (m_include)
            dsarray = new string[] { "include=" };
          else
            dsarray = new string[] { "exclude=" };
        } else {
          if (!both && argument.Contains("include=")) {
            m_include = true; m_exclude = false;
            dsarray = new string[] { "include=" };
          }
          if (!both && argument.Contains("exclude=")) {
            m_exclude = true; m_include = false;
            dsarray = new string[] { "exclude=" };
          }
        }

        if (m_include || m_exclude) {
          // Takes the text after the chosen keyword and turns ')' into spaces.
          string line = argument.Split(dsarray, StringSplitOptions.None)[1].Replace(")", " ").Trim();

          //only get text from current argument
          if (both && m_exclude) {
            line = line.Substring(0, line.IndexOf("include=")).Trim();
            if (line.LastIndexOf("\"") != -1)
              line = line.Substring(0, line.LastIndexOf("\""));
          }
          if (both && m_include) {
            line = line.Substring(0, line.IndexOf("exclude=")).Trim();
            if (line.LastIndexOf("\"") != -1)
              line = line.Substring(0, line.LastIndexOf("\""));
          }
          // quotes seperate text matches, only check quote year datetime formatpatterns with quotes
          if (line.Contains("first") && !line.Contains("\"")) { if (!int.TryParse(line.Replace("first", ""), out i)) { i = 0; } if (line == "first") i = 1; }
          if (line.Contains("last") && !line.Contains("\"")) { if (!int.TryParse(line.Replace("last", "-"), out i)) { i = 0; } if (line == "last") i = -1; }
          // A plain number such as "4" is an absolute element position.
          if (!int.TryParse(line, out a)) a = -1;

          if (i != 0 || a != -1) m_tomatcharray = null;
          else {
            // Several strings are separated by doubled quotes or by quote-space-quote; otherwise
            // the line is a single match string with its quotes removed.
            if (line.Contains(@"""""")) {
              dsarray = new string[] { @"""""" };
              m_tomatcharray = line.Split(dsarray, StringSplitOptions.None);
            } else if (line.Contains(@""" """) && line != @""" """) {
              dsarray = new string[] { @""" """ };
              m_tomatcharray = line.Split(dsarray, StringSplitOptions.None);
            } else {
              m_tomatcharray = new string[1];
              m_tomatcharray[0] = line.Replace(@"""", "");
            }

            for (int j = 0; j < m_tomatcharray.Length; j++) {
              m_tomatcharray[j] = m_tomatcharray[j].Replace(@"""", "");
              m_tomatcharray[j] = m_tomatcharray[j].Replace("!?curver!?", @")");
              m_tomatcharray[j] = m_tomatcharray[j].Replace("!?vert!?", @"|");
              m_tomatcharray[j] = m_tomatcharray[j].Replace("!?vert!?", @"|");
              m_tomatcharray[j] = m_tomatcharray[j].Replace("!?curll!?", @"{");
              m_tomatcharray[j] = m_tomatcharray[j].Replace("!?double!?", @"""");
              m_tomatcharray[j] = m_tomatcharray[j].Replace("!?single!?", @"'");
            }
          }
          if (debug && !Silent) {
            string am = "";
            if (include)
              am = "include"; if (this.exclude)
              am = "exclude";
            string type1 = "";
            string value = "";
            if (line != null) { type1 = "string"; value = line; }
            if (line == null && a == -1) { type1 = "relative"; value = i.ToString(); }
            if (a > -1) { type1 = "absolute"; value = a.ToString(); }
            FENRIREL.Common.Log.Enable = true;
            FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Argument -" + am + "- , " + type1 + " value = " + value, true);
          }

          m_maxel = ellength;
          int f = 0;
          if (include) {
            // Example with ellength 10: "first3" makes MaxEl 3; "last3" makes MinEl 7; absolute 4
            // gives MinEl 3 and MaxEl 4, which is the fourth element alone. MaxEl is capped at
            // ellength.
            if (i > 0) m_maxel = i;
            if (i < 0) m_minel = ellength + i;
            if (a > -1) { m_minel = a - 1; m_maxel = a; }
            if (f > ellength) m_minel = ellength;
            if (m_maxel > ellength) m_maxel = ellength;
          }
          int g = 0;
          int h = ellength;
          if (exclude) {
            // Exclusion mirrors inclusion: "first2" sets ExcBelow to 2, "last2" sets ExcAbove to
            // ellength - 2, and an absolute number goes to ExcAbs.
            if (i > 0) m_excbelow = i;
            if (i < 0) m_excabove = ellength + i;
            if (a > -1) { m_excabs = a; }
            if (g > ellength) m_excbelow = ellength;
            if (h > ellength) m_excabove = ellength;
          }
        }
      }
    }

    public enum eMode {
      mode_unkown,
      mode_remove,
      mode_substring,
      mode_replace
    }

    public enum eType {
      type_unkown,
      type_regex,
      type_char,
      type_sentence,
      type_word,
      type_paragraph,
      type_element
    }
  }
}
