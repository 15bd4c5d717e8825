/*
 * Turns a raw index page into an ordered list of show fragments and reads per-channel values from
 * it. SplitIndex cuts the page with each index_showsplit rule. Several sections go through
 * MergeIndex, which reads start times with GetTime, measures each section's span with
 * IndexTimeSpan and interleaves the sections by time. A single section may instead be reordered by
 * SortIndex. Selected operations (SelectedOperations feeding ScrubOperations) then work through
 * shared fields such as m_indexshowsplit, ElementName and UrlIndex. Format, ConvertToTimespan and
 * ConvertToDouble convert between numbers, times and strings, and ConvertToDouble changes the
 * shared Program.CultureInside.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

namespace LorveTro
{
  partial class Scrub
  {
    /// <summary>
    /// If format contains "utc" anywhere, the utc flag is set and "utc" is removed. What is left
    /// picks the branch: "time", "date", "timespan", or any other string, which is used as a .NET
    /// numeric format. Under "timespan", a datetimeformat other than "days" or "hours" leaves the
    /// result empty.
    /// </summary>
    private string Format(double element, string format, string datetimeformat) {

      string result = "";
      bool utc = format.Contains("utc");

      DateTime time;
      DateTime timenow;

      format = format.Replace("utc", "");
      switch(format) {
        case "time":
          // Values below 100 are read as an hour of the day. They are brought under 24 by
          // subtracting 24 and rounded to the nearest minute: 9.995 is 35982 s, or 9:59:42, and
          // since 42 ≥ 30 it is rounded up 18 s to 10:00:00. Milliseconds are not rounded.
          if (element < 100) {
            if (element >= 24) {
              do { element -= 24; } while (element >= 24);
            }
            long ticks = Convert.ToInt64((element * 3600) * 10000000);
            TimeSpan span = new TimeSpan(ticks);
            if (span.Seconds < 30) {
              span = span.Add(-new TimeSpan(0, 0, span.Seconds));
            } else {
              span = span.Add(new TimeSpan(0, 0, 60 - span.Seconds));
            }
            // The hour is placed on today's date, taken as UtcNow minus the channel's
            // ScrubStrings.Offset. The utc flag then also subtracts timeoffset.
            time = DateTime.UtcNow.Add(-m_channeltoupdate.ScrubStrings.Offset).Date.Add(span);
            if (utc) { time = time.Add(-timeoffset); }
            result = time.ToString(datetimeformat, Program.CultureInside);
          } else if (element < 2000000000 && element > 1000000000) {
            element *= 10000000;
            element += 621355968000000000;
            time = DateTime.FromBinary(Convert.ToInt64(element));
            if (utc) { time = time.Add(-timeoffset); }
            result = time.ToString(datetimeformat, Program.CultureInside);
          } else if (element < 2000000000000 && element > 1000000000000) {
            element *= 10000;
            element += 621355968000000000;
            time = DateTime.FromBinary(Convert.ToInt64(element));
            if (utc) { time = time.Add(-timeoffset); }
            result = time.ToString(datetimeformat, Program.CultureInside);
          } else {
            // Any other value is handed to DateTime.FromBinary as it is, so it is read as a tick
            // count.
            time = DateTime.FromBinary(Convert.ToInt64(element));
            if (utc) { time = time.Add(-timeoffset); }
            result = time.ToString(datetimeformat, Program.CultureInside);
          }
          break;
        case "date":
          // Uses the same branches as "time", plus Excel-style day numbers. The chosen DateTime is
          // kept in timenow so it can be reused after the branches.
          timenow = DateTime.Now;
          if (element < 100) {
            if (element >= 24) {
              do { element -= 24; } while (element >= 24);
            }
            long ticks = Convert.ToInt64((element * 3600) * 10000000);
            TimeSpan span = new TimeSpan(ticks);
            if (span.Seconds < 30) {
              span = span.Add(-new TimeSpan(0, 0, span.Seconds));
            } else {
              span = span.Add(new TimeSpan(0, 0, 60 - span.Seconds));
            }
            timenow = DateTime.UtcNow.Add(-m_channeltoupdate.ScrubStrings.Offset).Date.Add(span);
            if (utc) { timenow = timenow.Add(-timeoffset); }
            result = timenow.ToString(datetimeformat, Program.CultureInside);
          } else if (element < 100000 && element > 15000) {
            // julian xl data(days since 1900/01/01)
            timenow = DateTime.Parse("1900/01/01 00:00").AddDays(element - 2);
            if (utc) { timenow = timenow.Add(-timeoffset); }
            result = timenow.ToString(datetimeformat, Program.CultureInside);
          } else if (element < 2000000000 && element > 1000000000) {
            element *= 10000000;
            element += 621355968000000000;
            timenow = DateTime.FromBinary(Convert.ToInt64(element));
            if (utc) { timenow = timenow.Add(-timeoffset); }
            result = timenow.ToString(datetimeformat, Program.CultureInside);
          } else if (element < 2000000000000 && element > 1000000000000) {
            element *= 10000;
            element += 621355968000000000;
            timenow = DateTime.FromBinary(Convert.ToInt64(element));
            if (utc) { timenow = timenow.Add(-timeoffset); }
            result = timenow.ToString(datetimeformat, Program.CultureInside);
          } else {
            timenow = DateTime.FromBinary(Convert.ToInt64(element));
            if (utc) { timenow = timenow.Add(-timeoffset); }
            result = timenow.ToString(datetimeformat, Program.CultureInside);
          }
          // For these four names, the formatted string is replaced by what DateTimeNumber returns
          // for timenow and that name. Here datetimeformat names a numeric output, not a pattern.
          if(datetimeformat=="vba" || datetimeformat=="unix" || datetimeformat=="java" || datetimeformat=="ticks") {
            result = DateTimeNumber(timenow, datetimeformat);
          }
          break;
        // Element counts days or hours, and multiplying by ticks per day (864000000000) or per
        // hour (36000000000) builds the span. For example, 1.5 with "days" prints "1:12:0:0", and
        // 1.5 with "hours" prints "1:30:0".
        case "timespan":
          double time_total = 0;
          TimeSpan time_span = new TimeSpan(0);
          //in ticks
          if (datetimeformat == "days") {
            time_total = 864000000000 * element;
            time_span = new TimeSpan((long)time_total);
            result = time_span.Days.ToString() + ":" + time_span.Hours.ToString() + ":" + time_span.Minutes.ToString() + ":0";
          }
          if (datetimeformat == "hours") {
            time_total = 36000000000 * element;
            time_span = new TimeSpan((long)time_total);
            result = time_span.Hours.ToString() + ":" + time_span.Minutes.ToString() + ":0";
          }
          break;
        default:
          // Element is rounded to a whole number first, so a "D" format, which only integers
          // accept, can be used: 7.2 with "D3" gives "007". Other formats such as "F2" are applied
          // to the double itself.
          long num = long.Parse(element.ToString("F0"));
          if (format.Contains("D")) { result = num.ToString(format); } else { result = element.ToString(format); }
          break;
      }

      return result;
    }

    /// <summary>
    /// Parses "D:H[:M]" when unit is "days" and "H:M" when unit is "hours". Any other unit returns
    /// a zero span. For example, "2:5:30" as days is 2 days 5 h 30 min. A missing part or a
    /// non-number throws, from the array index or from int.Parse.
    /// </summary>
    private TimeSpan ConvertToTimespan(string element, string unit) {
      TimeSpan timespan = new TimeSpan(0);
      int days = 0;
      int hours = 0;
      int minutes = 0;

      string[] hrsnmin = element.Split(':');

      if (unit == "days") {
        days = int.Parse(hrsnmin[0]);
        hours = int.Parse(hrsnmin[1]);
        if (hrsnmin.Length == 3) { minutes = int.Parse(hrsnmin[2]); }
        timespan = new TimeSpan(days, hours, minutes, 0);
      } else if (unit == "hours") {
        hours = int.Parse(hrsnmin[0]);
        minutes = int.Parse(hrsnmin[1]);
        timespan = new TimeSpan(hours, minutes, 0);
      }
      return timespan;
    }

    /// <summary>
    /// Returns the first space-separated token that reads as a number, or as an "HH:mm" time turned
    /// into decimal hours. Returns 0 when no token does, which includes an empty string. For
    /// example, "at 07:45" skips "at" and gives 7.75. "1,5" gives 1.5 because quotes are dropped
    /// and commas become dots.
    /// </summary>
    public double ConvertToDouble(string element) {
      double result = 0;
      
      string[] SplittedEntries = element.Trim().Split(' ');
      bool isexact = false;
      bool isexactt = false;
      bool iscorrect = false;
      double resin;
      DateTime hmRes = DateTime.Now;
      int sE = 0;
      do {
        string numberstring = SplittedEntries[sE].Replace("\"", "").Replace(",", ".");
        // Changes the decimal separator on the shared Program.CultureInside, so every later parse
        // and format through that culture uses it too.
        Program.CultureInside.NumberFormat.NumberDecimalSeparator = ".";
        isexactt = double.TryParse(numberstring, System.Globalization.NumberStyles.Number, Program.CultureInside, out resin);
        if (isexactt) {
          result = resin;
        } else {
          isexact = DateTime.TryParseExact(numberstring, "HH:mm", Program.CultureInside, System.Globalization.DateTimeStyles.None, out hmRes);
          if (isexact)
          {
            // The parsed time is written back out and split to get hours and minutes. The minutes
            // divided by 60 give the fraction of an hour.
            string[] hourminute = hmRes.ToString("HH:mm",Program.CultureInside).Split(':');
            double min = double.Parse(hourminute[1]) / 60;
            result = double.Parse(hourminute[0]) + min;
          }
        }
        iscorrect = (isexactt) || isexact;
        sE++;
      } while (!iscorrect && sE < SplittedEntries.Length);

      return result;
    }

    #region index scrubbing
    /// <summary>
    /// Cuts the index page into shows, once per index_showsplit entry. With several sections, they
    /// are merged into time order. A single section is read under its own key and is sorted only
    /// when its command asks for it.
    /// </summary>
    public string[] SplitIndex(string index, SiteIni ScrubStrings)
    {
      // The shared ElementName is set before the GetElements calls below.
      ElementName = "index_showsplit";
      string[] indexshows=null;
      char[] eolchar = new char[] { '|' };

      Dictionary<int, string> Shows = new Dictionary<int, string>();
      Dictionary<int, string[]> ShowsPerIndexPage = new Dictionary<int, string[]>();

      foreach (int sis in ScrubStrings.IndexShowSplit.Keys)
      {
        // Each rule's GetElements result is one '|'-joined string of shows. An empty result leaves
        // that rule's key out of ShowsPerIndexPage and sets the site summary's NoShows to 1.
        Shows[sis] = GetElements(index, ScrubStrings.IndexShowSplit[sis], true);
        if(Shows[sis] != "")
        ShowsPerIndexPage[sis] = Shows[sis].Split(eolchar, StringSplitOptions.RemoveEmptyEntries);
        else
        {
          Utils lut = new Utils(config, false);
          Console.WriteLine("\nno shows in indexpage!");
          lut.Log("\n     no indexpage for this channel!");
          Program.summaries.SiteIniSummaries[ChannelToUpdate.Site].NoShows = 1;
        }
      }

      // MergeIndex and IndexTimeSpan address sections by key from 0 to Count-1, so the result
      // depends on the keys staying consecutive. With no sections at all, indexshows stays null.
      if (ShowsPerIndexPage.Keys.Count > 1) { indexshows = MergeIndex(ShowsPerIndexPage, ScrubStrings); }
      else if (ShowsPerIndexPage.Keys.Count == 1)
      {
        int onlykey = ShowsPerIndexPage.Keys.First();
        indexshows = ShowsPerIndexPage[onlykey];
        //sort index
        if (ScrubStrings.IndexShowSplit[onlykey][0].Contains("sort"))
          indexshows = SortIndex(indexshows, ScrubStrings.IndexShowSplit[onlykey][0], ScrubStrings.IndexStart, debug);
      }

      bool isop = false;

      // Post-split operations run only when at least one operation starts with "index_showsplit".
      // The shows are appended to m_indexshowsplit as "show|", and ScrubOperations then works on
      // that shared field under the "splitindex" selection. The split that follows must come after
      // that call, since it rebuilds the returned shows from whatever the field holds, dropping
      // empty entries.
      if (ScrubStrings.Operations.Count > 0) {
        foreach (int op in ScrubStrings.Operations.Keys) {
          if (ScrubStrings.Operations[op].StartsWith("index_showsplit")) {
            isop = true;
            break;
          }
        }
        if (isop) {
          if (indexshows != null) {
            Dictionary<int, string> IndexOperationsSplit = SelectedOperations("splitindex", ScrubStrings.Operations);
            foreach (string s in indexshows) {
              m_indexshowsplit += s + "|";
            }
            ScrubOperations(IndexOperationsSplit, "splitindex", false, false);
            indexshows = m_indexshowsplit.Split(eolchar, StringSplitOptions.RemoveEmptyEntries);
          }
        }
      }

      return indexshows;
    }

    /// <summary>
    /// Keeps the operations for one scope and renumbers them from 0. An operation tagged "scope=x"
    /// is kept only when x equals scope, with "scope=x" removed. An untagged operation is kept for
    /// every scope unless it starts with "scope.range". Reads operations[0] to operations[Count-1],
    /// so keys must run consecutively from 0.
    /// </summary>
    public Dictionary<int, string> SelectedOperations(string scope, Dictionary<int, string> operations) {
      Dictionary<int, string> result = new Dictionary<int, string>();
      int n = 0;
      for (int i = 0; i < operations.Keys.Count; i++) {
        string op = operations[i];
        if (op.Contains("scope=")) {
          // Padding ')' with a space ends the scope value at the next space. In
          // "foo(scope=urlindex)" the token is "scope=urlindex", the value is "urlindex", and the
          // kept text is "foo()".
          string tmp = op.Replace(")", " )");
          int start = tmp.IndexOf("scope=");
          tmp = tmp.Substring(start, tmp.IndexOf(" ",start)-start);
          string scopeop = tmp.Split('=')[1];
          if (scopeop == scope) {
            result.Add(n, op.Replace("scope=" + scope, ""));
            n++;
          }
        } else if (!op.StartsWith("scope.range")) {
          result.Add(n, op);
          n++;
        }
      }
      return result;
    }

    /// <summary>
    /// Estimates how many hours each section covers. Each pass lowers timelimit by half an hour,
    /// starting from one day. A step back in time larger than timelimit counts as crossing midnight
    /// and adds 24 h. Passes repeat while the spans sum to more than one day and timelimit is not
    /// negative.
    /// </summary>
    private Dictionary<int, TimeSpan> IndexTimeSpan(Dictionary<int, string[]> ShowsPerIndexPage, SiteIni ScrubStrings)
    {
      Dictionary<int, TimeSpan> result = new Dictionary<int, TimeSpan>();

      DateTime dt = DateTime.Now;
      DateTime newen = DateTime.Now.AddDays(14);
      DateTime oldst = DateTime.Now.AddDays(-14);
      DateTime colldt = DateTime.Now;
      
      TimeSpan inTsp = TimeSpan.FromDays(1);
      TimeSpan outTsp = TimeSpan.FromDays(0);
      TimeSpan extra = TimeSpan.FromHours(0.5);
      TimeSpan timelimit = TimeSpan.FromDays(1);

      bool tooslow = false;

      do
      {
        timelimit = timelimit.Add(-extra);
        outTsp = TimeSpan.FromDays(0);
        inTsp = TimeSpan.FromDays(1);

        foreach (int Nis in ShowsPerIndexPage.Keys)
        {
          // The walk starts at the section's first start time. GetTime returns its previous
          // argument when a show has no readable time, and a show that throws is skipped.
          dt = GetTime(ShowsPerIndexPage[Nis][0], dt, ScrubStrings);
          foreach (string IndexShow in ShowsPerIndexPage[Nis])
          {
            try
            {
              colldt = GetTime(IndexShow, dt, ScrubStrings);
              if (dt - colldt > timelimit)
                colldt += new TimeSpan(24, 0, 0);
              // oldst ends as the latest time and newen as the earliest, since they start 14 days
              // before and after now. Their difference is the section's span, and both are reset
              // for the next section.
              if (colldt > oldst) oldst = colldt;
              if (colldt < newen) newen = colldt;
              dt = colldt;
            }
            catch { }
          }
          result[Nis] = oldst - newen;
          newen = DateTime.Now.AddDays(14);
          oldst = DateTime.Now.AddDays(-14);
          inTsp -= result[Nis];
          outTsp += result[Nis];
        }
        tooslow = timelimit < TimeSpan.FromHours(0);
      } while (outTsp > TimeSpan.FromDays(1) && !tooslow);

      // The final timelimit is stored under the key after the sections, which assumes section keys
      // run from 0 to Count-1.
      result[result.Keys.Count] = timelimit;

      //make sure that all shows are spread according the 1 day
      if (tooslow)
      {
        // If even a negative timelimit could not bring the total under one day, every entry
        // becomes zero, the timelimit included.
        for (int i = 0; i < result.Keys.Count; i++)
        {
          result[i] = TimeSpan.FromHours(0);
        }
      }
      else
      {
        // Each span gets a share of the remaining hours in proportion to its size, which scales
        // the spans to sum to 24 h. For example, spans of 8 h and 10 h give outTsp 18 h and inTsp
        // 6 h, so 8 + 8/18*6 ≈ 10.67 h and 10 + 10/18*6 ≈ 13.33 h. The last key, the timelimit, is
        // not scaled.
        for (int i = 0; i < result.Keys.Count - 1; i++)
        {
          double part = (result[i].TotalHours / outTsp.TotalHours) * inTsp.TotalHours;
          result[i] = result[i].Add(TimeSpan.FromHours(part));
        }
      }

      return result;
    }

    /// <summary>
    /// Measures already parsed start times the same way, but timelimit rises from 0 to 23.5 h in
    /// half-hour steps. All 48 passes run, and the pass with the smallest span total is kept. A
    /// total is kept only if it is at most 3 days, and with equal totals the later, larger
    /// timelimit wins because of &lt;=.
    /// </summary>
    private Dictionary<int, TimeSpan> IndexTimeSpan(Dictionary<int, DateTime[]> StartTimes)
    {
      Dictionary<int, TimeSpan> result = new Dictionary<int, TimeSpan>();
      TimeSpan[] leftresult = new TimeSpan[StartTimes.Count];
      DateTime dt = DateTime.Now;
      DateTime newen = DateTime.Now.AddDays(14);
      DateTime oldst = DateTime.Now.AddDays(-14);
      DateTime colldt = DateTime.Now;
      TimeSpan inTsp = TimeSpan.FromDays(1);
      TimeSpan outTsp = TimeSpan.FromDays(1);
      TimeSpan besttempoutTsp = TimeSpan.FromDays(0);
      TimeSpan bestoutTsp = TimeSpan.FromDays(3);
      TimeSpan extra = TimeSpan.FromHours(0.5);
      TimeSpan timelimit = TimeSpan.FromDays(0);

      Utils lut = new Utils(config, false);
      bool tooslow = false;

      do
      {
        besttempoutTsp = TimeSpan.FromDays(0);
        outTsp = TimeSpan.FromDays(1);

        foreach (int Nis in StartTimes.Keys)
        {
          dt = StartTimes[Nis][0];
          foreach (DateTime InDt in StartTimes[Nis])
          {
            colldt = InDt;
            if (dt - colldt > timelimit)
              colldt += new TimeSpan(24, 0, 0);
            if (colldt > oldst) oldst = colldt;
            if (colldt < newen) newen = colldt;
            dt = colldt;
          }
          // leftresult is indexed by key, so section keys must run from 0 to Count-1.
          leftresult[Nis] = oldst - newen;
          newen = DateTime.Now.AddDays(14);
          oldst = DateTime.Now.AddDays(-14);
          outTsp -= leftresult[Nis];
          besttempoutTsp += leftresult[Nis];
        }

        if (besttempoutTsp <= bestoutTsp)
        {
          foreach (int Nis in StartTimes.Keys)
          {
            result[Nis] = leftresult[Nis];
          }
          // The timelimit of the best pass goes under the key after the sections. MergeIndex reads
          // it back as indexlength[Keys.Count - 1].
          result[StartTimes.Keys.Count] = timelimit;
          bestoutTsp = besttempoutTsp;
          inTsp = outTsp;
        }

        // bestoutTsp only ever falls, so the final tooslow says whether even the best total was
        // over 36 h. In that case every entry is zeroed, and if no pass was kept the result is
        // empty.
        tooslow = bestoutTsp > TimeSpan.FromHours(36);
        timelimit = timelimit.Add(extra);

      } while (timelimit < TimeSpan.FromDays(1));
      
      if (tooslow)
      {
        for (int i = 0; i < result.Keys.Count; i++)
        {
          result[i] = TimeSpan.FromHours(0);
        }
      }
      else
      {
        // Scaling again makes the spans sum to 24 h, and here it also shrinks them when the best
        // total is over a day. For example, a best of 30 h with spans of 12 h and 18 h gives inTsp
        // -6 h, so 12 - 2.4 = 9.6 h and 18 - 3.6 = 14.4 h.
        for (int i = 0; i < result.Keys.Count - 1; i++)
        {
          double part = (result[i].TotalHours / bestoutTsp.TotalHours) * inTsp.TotalHours;
          result[i] = result[i].Add(TimeSpan.FromHours(part));
        }
      }

      return result;
    }

    /// <summary>
    /// Reads a show's start time from its index_start text. '.', ',' and "'" become ':', and only a
    /// string with exactly two numeric parts (AM/PM allowed after the minutes) is converted.
    /// Convert.ToDateTime puts such a time-only string on today's date, so "20.15" gives today at
    /// 20:15. Anything else, such as "20:15:00", returns previous. A numeric pair that is no valid
    /// time, such as "25:00", throws.
    /// </summary>
    private DateTime GetTime(string IndexShow, DateTime previous, SiteIni ScrubStrings)
    {
      DateTime tempresult = previous;

      string timestring = GetElements(IndexShow, ScrubStrings.IndexStart, true);

      timestring = timestring.Replace(".", ":").Replace(",", ":").Replace("'", ":");
      bool truetime = true;
      double check;
      string[] checkt = timestring.Split(new char[] { ':' });
      if (checkt.Length == 2)
      {
        truetime = !double.TryParse(checkt[0].Trim(), out check) || !double.TryParse(checkt[1].Replace("AM", "").Replace("PM", "").Trim(), out check);
      }
      
      if (!truetime) { tempresult = Convert.ToDateTime(timestring,Program.CultureInside); }

      return tempresult;

    }

    /// <summary>
    /// Interleaves the sections into one list by time. A run of consecutive shows is taken from
    /// section 0, then from section 1 and so on, round after round, until all nrofshows shows are
    /// placed. Placed shows are nulled in ShowsPerIndexpage, so the caller's arrays change. Returns
    /// null when there are no shows or no usable time structure.
    /// </summary>
    private string[] MergeIndex(Dictionary<int, string[]> ShowsPerIndexpage, SiteIni ScrubStrings)
    {
      Utils lut = new Utils(config, false);
      string[] result = null;
      int nrofshows = 0;
      foreach (int Np in ShowsPerIndexpage.Keys)
      {
        nrofshows += ShowsPerIndexpage[Np].Length;
      }

      if (nrofshows != 0)
      {
        Dictionary<int, DateTime[]> StartTimes = new Dictionary<int, DateTime[]>();
        DateTime[] SortTimes = new DateTime[nrofshows];
        DateTime lastdate;
        DateTime[] timeperpage;
        int pageno;
        foreach (int Np in ShowsPerIndexpage.Keys)
        {
          // Each section starts from DateTime's default value. Shows before the first readable
          // time get that value, and later unreadable ones repeat the previous time.
          lastdate = new DateTime();
          timeperpage = new DateTime[ShowsPerIndexpage[Np].Length];
          pageno = 0;
          foreach (string IndexShow in ShowsPerIndexpage[Np])
          {
            timeperpage[pageno] = GetTime(IndexShow, lastdate, ScrubStrings);
            lastdate = timeperpage[pageno];
            pageno++;
          }
          StartTimes[Np] = timeperpage;
        }

        bool tooslow = false;
        bool nolength = true;
        // nolength stays true only if every rule gives "timespan=". Then the merge can still go
        // ahead when IndexTimeSpan finds no usable spans.
        foreach (int Inis in ScrubStrings.IndexShowSplit.Keys)
        {
          if (!ScrubStrings.IndexShowSplit[Inis][0].Contains("timespan=")) { nolength = false; }
        }

        bool debugshow = false;

        TimeSpan lengthsis = TimeSpan.FromHours(0);
        Dictionary<int, TimeSpan> indexlength = IndexTimeSpan(StartTimes);
        foreach (int Nis in indexlength.Keys)
        {
          lengthsis = lengthsis.Add(indexlength[Nis]);
        }
        // IndexTimeSpan returns all zeros, or nothing at all, when it finds no usable layout, so a
        // zero sum is the failure signal.
        tooslow = lengthsis == TimeSpan.FromHours(0);

        if (!tooslow || (tooslow && nolength))
        {
          result = new string[nrofshows];
          string[] separatorShow = new string[ScrubStrings.IndexShowSplit.Keys.Count];

          
          TimeSpan[] requiredlengthTs = new TimeSpan[ScrubStrings.IndexShowSplit.Keys.Count];
          TimeSpan maxlength = TimeSpan.FromHours(0);
          TimeSpan validatelength = TimeSpan.FromHours(0);
          // For each section this sets the debug flag, the separator text and the required show
          // length. The length comes from timespan= when every rule has it, else from the measured
          // span. validatelength then becomes the largest timespan= value, or, when none is given,
          // the timelimit IndexTimeSpan chose.
          foreach (int INis in ScrubStrings.IndexShowSplit.Keys)
          {
            // Splitting the text from the key onward on these tokens leaves an empty part before
            // the value, so part [1] is the value. For example, `separator="|" timespan=2)` gives
            // "|" as the separator and 2 as the length in hours.
            string[] splitter = new string[] { "debug", "separator=", "timespan=", " ", ")" };
            if (ScrubStrings.IndexShowSplit[INis][0].Contains("debug")) { debugshow = true; }
            if (ScrubStrings.IndexShowSplit[INis][0].Contains("separator=")) {
              // The value is the token after "separator=". Quotes are removed.
              separatorShow[INis] = ScrubStrings.IndexShowSplit[INis][0].Substring(ScrubStrings.IndexShowSplit[INis][0].IndexOf("separator=")).Split(splitter, StringSplitOptions.None)[1].Replace("\"", "");
            }
            //if no length available, then first try the shows length defined in timespan param
            if (nolength)
            {
              // The token after "timespan=" is read as the show length in hours.
              requiredlengthTs[INis] = TimeSpan.FromHours(ConvertToDouble(ScrubStrings.IndexShowSplit[INis][0].Substring(ScrubStrings.IndexShowSplit[INis][0].IndexOf("timespan=")).Split(splitter, StringSplitOptions.None)[1].Replace("\"", "")));
              //gotthe show with max length
              if (requiredlengthTs[INis] > maxlength) maxlength = requiredlengthTs[INis];
            }
            else
            {
              requiredlengthTs[INis] = indexlength[INis];
            }
          }

          //if no length available, use the max defined shows length in timespan param
          if (maxlength != validatelength){ validatelength = maxlength; }
          else validatelength = indexlength[indexlength.Keys.Count - 1];

          // NegativeResult is the read position inside the current section, loop is the current
          // section and i is the next output slot. The first show of section 0 is placed before
          // the loop, so reading starts at position 1 there and at 0 in every other section.
          // delivery holds whole days added after midnight wraps and carries over across sections.
          int NegativeResult = 1;
          int loop = 0;
          int i = 1;
          TimeSpan inc = TimeSpan.FromDays(1);
          TimeSpan delivery = TimeSpan.FromDays(0);
          DateTime prev = DateTime.Now;
          prev = StartTimes[0][0];
          try
          {
            if (StartTimes[0][1] - prev < requiredlengthTs[0].Add(-inc))
            {
              delivery.Add(inc);//only for for first one
            }
          }
          catch { }
          DateTime prevsec = prev;
          bool hyphen = false;

          result[0] = ShowsPerIndexpage[0][0];
          ShowsPerIndexpage[0][0] = null;
          while (i < nrofshows)
          {
            while (loop < ShowsPerIndexpage.Keys.Count)
            {
              // Placed shows are null, so the position moves past them. A section with nothing
              // left is passed over.
              if (ShowsPerIndexpage[loop].Length > NegativeResult)
              {
                while (ShowsPerIndexpage[loop][NegativeResult] == null)
                {
                  NegativeResult++;
                  if (NegativeResult >= ShowsPerIndexpage[loop].Length)
                  {
                    break;
                  }
                }
              }

              // Takes shows from this section until its run ends, recording each adjusted time in
              // SortTimes.
              if (!hyphen && NegativeResult < ShowsPerIndexpage[loop].Length)
              {
                do
                {
                  prev = StartTimes[loop][NegativeResult].Add(delivery);
                  result[i] = ShowsPerIndexpage[loop][NegativeResult];
                  SortTimes[i] = prev;
                  ShowsPerIndexpage[loop][NegativeResult] = null;
                  NegativeResult++;
                  i++;
                  if (NegativeResult < ShowsPerIndexpage[loop].Length)
                  {
                    // Without a separator, the run ends on a jump to the next start of more than
                    // one day minus the section's required length. With both lengths at 2 h: after
                    // 10:00, a show at 09:00 is moved a day on, giving a 23 h gap, over 22 h, so
                    // the run ends. After 23:00, a show at 01:00 is 22 h back, so it counts as
                    // after midnight and delivery grows by a day. With a separator, the run ends
                    // at a show containing it.
                    if (separatorShow[loop] == null)
                    {
                      prevsec = StartTimes[loop][NegativeResult].Add(delivery);
                      if (prev - prevsec > validatelength)
                      {
                        prevsec = prevsec.Add(inc); delivery = delivery.Add(inc);
                      }
                      if (prevsec - prev < TimeSpan.FromHours(0)) { prevsec = prevsec.Add(inc); }
                      if (prevsec - prev > inc.Add(-requiredlengthTs[loop])) { hyphen = true; }
                    }
                    else
                      hyphen=ShowsPerIndexpage[loop][NegativeResult].Contains(separatorShow[loop]);
                  }
                } while (hyphen==false && NegativeResult < ShowsPerIndexpage[loop].Length);
              }
              // hyphen is reset and the next section is read from position 0. After the last
              // section the rounds start again at section 0 until i reaches nrofshows.
              hyphen = false;
              loop++;
              NegativeResult = 0;
            }

            loop = 0;
            prev = DateTime.Now;
          }
        }
        else
        {
          // Reached when the spans are zero and not every rule gives timespan=. SplitIndex then
          // has no merged shows.
          result = null;
          Console.WriteLine("\nNo suitable time structure found to merge the indexpage pages!!");
          Console.WriteLine("Unable to update Channel, try again later");
          lut.Log("\nNo suitable time structure found to merge the indexpage pages!!");
          lut.Log("Unable to update Channel\n");
        }

        //also show result in case debug is switched on
        if ((debugshow) && (!Silent) || tooslow)
        {
          // Logs each section's start times and, when the merge worked, the merged SortTimes.
          // Entries go 20 to a line, because j/20 printed with two decimals ends in "00" only when
          // j is a multiple of 20.
          if (!tooslow)lut.Log("\nMerging of the shows of indexpages fractions");
          lut.Log("Unsorted startimes in index page sections:");
          string stringout = "";
          foreach (int St in StartTimes.Keys)
          {
            stringout = "";
            lut.Log("\nIndexpage section " + St.ToString());
            for (int j=0;j<StartTimes[St].Length;j++)
            {
              stringout += StartTimes[St][j].ToShortTimeString() + " ";
              double temptemp = ConvertToDouble(j.ToString()) / 20;
              string detempstr = temptemp.ToString("F2", CultureInfo.InvariantCulture).Split('.')[1];
              if (j != 0) { if (temptemp.ToString("F2", CultureInfo.InvariantCulture).Split('.')[1] == "00") { lut.Log(stringout); stringout = "";}}
            }
          }
          if (!tooslow)
          {
            lut.Log("\nSorted and merged startimes:");
            stringout = "";
            for (int j = 0; j < SortTimes.Length; j++)
            {
              stringout += SortTimes[j].ToShortTimeString() + " ";
              double temptemp = ConvertToDouble(j.ToString()) / 20;
              string detempstr = temptemp.ToString("F2", CultureInfo.InvariantCulture).Split('.')[1];
              if (j != 0) { if (temptemp.ToString("F2", CultureInfo.InvariantCulture).Split('.')[1] == "00") { lut.Log(stringout); stringout = ""; } }
            }
          }
          lut.Log("\n");
        }
      }

      return result;
    }

    /// <summary>
    /// Reorders one section by the start times read through scrubstringsstart and blanks taken
    /// shows in the caller's array. A show is appended when it is no more than an hour before the
    /// last one taken (halfanhour holds 1), and a drop of more than day (20 h) is read as midnight
    /// and adds 24. A show further back starts a skip to a seek hour. Slots never filled stay "".
    /// </summary>
    private string[] SortIndex(string[] indexshows, string sortcommand, string[] scrubstringsstart, bool debug)
    {
      string[] sortedindex = new string[indexshows.Length];
      string[] unsortedtimes = new string[indexshows.Length];
      string[] sortedtimes = new string[indexshows.Length];
      for (int z = 0; z < sortedindex.Length; z++) { sortedindex[z] = ""; }
      if(debug && !Silent){
        for (int z2 = 0; z2 < sortedtimes.Length; z2++) { sortedtimes[z2] = ""; unsortedtimes[z2] = ""; }
      }
      double halfanhour = 1;
      double day = 20;
      bool fullhour = true;
      string[] inhours = null;
      double startdt = ConvertToDouble(GetElements(indexshows[0], scrubstringsstart, true).Replace(".", ":"));
      double nextdt = 0;
      sortedindex[0] = indexshows[0];
      if (debug && !Silent) { sortedtimes[0] = GetElements(indexshows[0], scrubstringsstart, true).Replace(".", ":"); unsortedtimes[0] = sortedtimes[0]; }
      indexshows[0] = "";
      int nsh = 1;
      bool ismidnightjump = false;
      int whenhourchange = 0;
      string inraw = "";

      // The part after "@", up to a space or ')', is split on commas. "fullhour" or "halfhour"
      // clears the list and sets how the seek hour is chosen. Any other values are hours, used one
      // per skip in order: "@6,18" gives seek hours 6 and 18.
      if (sortcommand.Contains("@")) {
        string[] snflist = new string[] { "@" };
        string[] endsplit = new string[] { " ", ")" };
        string[] sep1 = new string[] { "," };
        inhours = sortcommand.Split(snflist, StringSplitOptions.RemoveEmptyEntries)[1].Split(endsplit, StringSplitOptions.RemoveEmptyEntries)[0].Split(sep1, StringSplitOptions.RemoveEmptyEntries);
        switch (inhours[0]) {
          case "fullhour":
            inhours = null;
            fullhour = true;
            break;
          case "halfhour":
            inhours = null;
            fullhour = false;
            break;
        }
      }

      for (int o = 1; o < indexshows.Length; o++){
        inraw = GetElements(indexshows[o], scrubstringsstart, true).Replace(".", ":");

        if (inraw != "") {
          nextdt = ConvertToDouble(inraw);

          if (startdt - nextdt > day) { nextdt += 24; ismidnightjump = true; }//day
          if (nextdt > startdt - halfanhour)
          {
            sortedindex[nsh] = indexshows[o];
            //debug stuff
            if (debug && !Silent) { sortedtimes[nsh] = inraw; unsortedtimes[o] = inraw; }
            startdt = nextdt;
            indexshows[o] = "";
            nsh++;
          }
          else
          {
            double seekdt = 0;
            int inhoursCounter = 100;
            // Without a list, the seek time is the next full hour, or with halfhour the next half
            // hour when that is nearer: a last time of 14.2 gives 15, then 14.5 since 0.8 > 0.5.
            // With a list and no entry left, the seek time is 0, so no show is skipped.
            if (inhours == null) {
              seekdt = Math.Floor(startdt)+1;
              if (!fullhour && seekdt - startdt > 0.5) { seekdt -= 0.5; }
            } else {
              if (whenhourchange < inhours.Length) { seekdt = ConvertToDouble(inhours[whenhourchange]); }
              inhoursCounter = inhours.Length;
            }
            // Shows before the seek time are passed over but not blanked, so a later restart picks
            // them up.
            while (seekdt > nextdt && o < indexshows.Length - 1)
            {
              o++;
              nextdt = ConvertToDouble(GetElements(indexshows[o], scrubstringsstart, true).Replace(".", ":"));
            }
            whenhourchange++;
            // Restarts at the first show not yet taken, after list length + 1 skips (101 without a
            // list), after a midnight jump, or at the last show. startdt 0 lets that show be
            // taken, and o-- makes the loop's o++ land back on it.
            if (whenhourchange == inhoursCounter+1 || ismidnightjump || o == indexshows.Length - 1)
            {
              for (o = 0;indexshows[o] == "";o++){}//look for next index shows
              startdt = 0;
              ismidnightjump = false;
              whenhourchange = 0;
            }
            o--;
          }
        }
        else { indexshows[o] = ""; }

      }

      // Logs the sort command text after '(' with "debug " removed, then the unsorted and sorted
      // times, 20 to a line.
      if (debug && !Silent) {
        Utils lut = new Utils(config, debug);
        lut.Log("\nindex_showsplit sorting command: " + sortcommand.Split('(')[1].Replace(")", "").Replace("debug ", ""));
        lut.Log("unsorted startimes:");
        string stringout = "";
        for (int o = 0; o < unsortedtimes.Length; o++) {
          stringout += unsortedtimes[o] + " ";
          double temptemp = ConvertToDouble(o.ToString()) / 20;
          string detempstr = temptemp.ToString("F2", CultureInfo.InvariantCulture).Split('.')[1];
          if (o != 0) { if (temptemp.ToString("F2", CultureInfo.InvariantCulture).Split('.')[1] == "00") { lut.Log(stringout); stringout = ""; } }
        }
        lut.Log("\nsorted startimes:");
        stringout = "";
        for (int o = 0; o < sortedtimes.Length; o++) {
          stringout += sortedtimes[o] + " ";
          double temptemp = ConvertToDouble(o.ToString()) / 20;
          string detempstr = temptemp.ToString("F2", CultureInfo.InvariantCulture).Split('.')[1];
          if (o != 0) { if (temptemp.ToString("F2", CultureInfo.InvariantCulture).Split('.')[1] == "00") { lut.Log(stringout); stringout = ""; } }
        }
        lut.Log("\n");
      }

      return sortedindex;
    }

    #endregion

    /// <summary>
    /// Reads the channel-list values from the index page. IndexPage and Page are set to the page
    /// first, then each GetMultiElement call runs with ElementName set to the matching name and
    /// fills its m_index field. Operations for the "channellist" scope then run in "index" mode.
    /// </summary>
    public void ScrubSiteIdAndSiteChannel(string index, SiteIni scrubstrings)
    {
      IndexPage = index;
      Page = IndexPage;

      IndexScrub = false;

      ElementName = "index_site_channel";
      m_indexsitechannel = GetMultiElement(index, scrubstrings.IndexSiteChannel);
      ElementName = "index_site_id";
      m_indexsiteid = GetMultiElement(index, scrubstrings.IndexSiteId);

      ElementName = "index_temp_1";
      m_indextemp_1 = GetMultiElement(index, scrubstrings.IndexTemp_1);
      ElementName = "index_temp_2";
      m_indextemp_2 = GetMultiElement(index, scrubstrings.IndexTemp_2);
      ElementName = "index_temp_3";
      m_indextemp_3 = GetMultiElement(index, scrubstrings.IndexTemp_3);
      ElementName = "index_temp_4";
      m_indextemp_4 = GetMultiElement(index, scrubstrings.IndexTemp_4);
      ElementName = "index_temp_5";
      m_indextemp_5 = GetMultiElement(index, scrubstrings.IndexTemp_5);
      ElementName = "index_temp_6";
      m_indextemp_6 = GetMultiElement(index, scrubstrings.IndexTemp_6);

      if (scrubstrings.Operations.Count > 0) {
        Dictionary<int, string> IndexSiteIdOperations = SelectedOperations("channellist", scrubstrings.Operations);
        ScrubOperations(IndexSiteIdOperations, "index", true, false);
      }
    }

    /// <summary>
    /// Runs the "urlindex" operations and returns UrlIndex. They run only if some operation starts
    /// with "url_index" or is tagged scope=urlindex, and SelectedOperations then also passes
    /// untagged operations. With none, UrlIndex is returned unchanged.
    /// </summary>
    public string ScrubUrlIndexModified(SiteIni scrubstrings) {
      IndexScrub = false;
      bool isop = false;

      //preprocessing
      foreach (int op in scrubstrings.Operations.Keys) {
        if (scrubstrings.Operations[op].StartsWith("url_index") || scrubstrings.Operations[op].Contains("scope=urlindex")) {
          isop = true;
          break;
        }
      }

      if (isop) {
        Dictionary<int, string> IndexUrlModified = SelectedOperations("urlindex", scrubstrings.Operations);
        ScrubOperations(IndexUrlModified, "urlindex", false, false);
      }
      return UrlIndex;
    }

    /// <summary>
    /// Uses the same "urlindex" selection as ScrubUrlIndexModified, but runs it in "subpage" mode.
    /// It runs only when an operation both starts with "index_variable_element" and is tagged
    /// scope=urlindex, and any effect is left in shared state.
    /// </summary>
    public void UrlVariable(SiteIni scrubstrings){
      bool isop = false;

      foreach (int op in scrubstrings.Operations.Keys) {
        if (scrubstrings.Operations[op].StartsWith("index_variable_element") && scrubstrings.Operations[op].Contains("scope=urlindex")) {
          isop = true;
          break;
        }
      }

      if (isop) {
        Dictionary<int, string> IndexUrlModified = SelectedOperations("urlindex", scrubstrings.Operations);
        ScrubOperations(IndexUrlModified, "subpage", false, false);
      }
    }
  }
}
