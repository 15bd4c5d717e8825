/*
 * Evaluates a small expression language against a scraped value: a condition string can add,
 * subtract, multiply, divide or apply bitwise operators to a number, clock time, date or timespan,
 * or it can count and locate substrings, words, sentences, paragraphs and '|'-separated elements.
 * Calculate is the entry point. It splits the format spec into a kind ('time', 'date', 'utctime',
 * 'utcdate', 'timespan' or a numeric format) and a separate datetimeformat, parses the starting
 * operand, cuts the condition into postfix segments and folds each segment into a running number,
 * DateTime or TimeSpan. Format(double) turns raw numbers into text that Calculate parses again:
 * hour fractions, VBA serials, Unix seconds, Java milliseconds and ticks. The DateTime and
 * TimeSpan overloads of Format render the final result, helped by DateTimeNumber and
 * ConvertToTimespan. The code reads instance state such as m_channeltoupdate, m_istime,
 * timeoffset, cultinfo and Silent but never assigns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FENRIREL.Common;

namespace BraneRen
{
  /// <summary>
  /// this is a basic grabber that can extract the programslisting form html input data
  /// </summary>
  partial class Scrub
  {
    /// <summary>
    /// Returns the result as text. An empty condition only formats element as a number. A condition
    /// ending in '#' counts, and one ending in '@' or '-@' finds a position. Anything else is a
    /// chain of postfix operations such as "10 + 2 *", evaluated left to right with no precedence,
    /// giving (element + 10) * 2. With "left&gt;&gt; right" the starting operand comes from the
    /// left side instead of element. Failures of DateTime.Parse, TimeSpan.Parse and int.Parse in
    /// this method are not caught, except around the bitwise operators.
    /// </summary>
    private string Calculate(string element, string condition, string format, string type, bool debug)
    {
      string text = "";
      double number = 0;
      double number2 = 0;
      bool istime = false;
      bool istimespan = false;
      DateTime time = DateTime.MinValue + TimeSpan.FromDays(1);
      DateTime time2 = new DateTime();
      TimeSpan diff = new TimeSpan(0);
      TimeSpan durationtime = TimeSpan.FromHours(0);
      // The channel's local date as yyyy/MM/dd. It is put in front of bare clock times such as
      // "07:30" so DateTime.TryParse sees a full date.
      string today = m_channeltoupdate.LocalDate.ToString("yyyy/MM/dd");
      string datetimeformat = "";
      // Default output formats per kind: clock times render as HH:mm, timespans in the "days" unit
      // and dates as yyyy/MM/dd. The checks run in order, so a later match overrides an earlier
      // one. "productiondate" is excluded although it contains "date".
      if (format.Contains("time") && !format.Contains("timespan"))
        datetimeformat = "HH:mm";
      if (format.Contains("timespan"))
        datetimeformat = "days";
      if (format.Contains("date") && format != "productiondate")
        datetimeformat = "yyyy/MM/dd";
      // A comma after the kind carries a custom output format. For example, "time, HH:mm:ss"
      // leaves format "time" and datetimeformat "HH:mm:ss". The utc and timespan variants are
      // excluded here because their names also contain "time"; their own blocks below handle them.
      if (format.Contains("time,") && !format.Contains("timespan") && !format.Contains("utctime"))
      {
        datetimeformat = format.Replace("time,", "").Trim();
        format = "time";
      }
      if (format.Contains("utctime,"))
      {
        datetimeformat = format.Replace("utctime,", "").Trim();
        format = "utctime";
      }
      if (format.Contains("date,") && !format.Contains("utcdate"))
      {
        datetimeformat = format.Replace("date,", "").Trim();
        format = "date";
      }
      if (format.Contains("utcdate,"))
      {
        datetimeformat = format.Replace("utcdate,", "").Trim();
        format = "utcdate";
      }
      if (format.Contains("timespan,"))
      {
        datetimeformat = format.Replace("timespan,", "").Trim();
        format = "timespan";
      }
      // Turns the space placeholder back into a space and removes double quotes, so the result can
      // go straight to DateTime.ToString.
      datetimeformat = datetimeformat.Replace("!?space!?", " ").Replace("\"", "");
      string errorinfo = "";
      string[] index;
      bool isinteger = false;
      index = new string[] { };
      if (condition != "")
      {
        if (format.Contains("time") || format.Contains("date"))
        {
          // When m_istime is set, date and time operands are anchored to the channel's local date
          // plus its Day count instead of the plain local date.
          if (m_istime == true)
          {
            today = m_channeltoupdate.LocalDate.Add(System.TimeSpan.FromDays(m_channeltoupdate.Day)).ToString("yyyy/MM/dd");
          }
        }
        // Conditions whose trimmed text ends in '#' (count) or '@' (index) go to the else branch
        // further down. Everything else is arithmetic.
        if (condition.Trim().LastIndexOf('#') != condition.Trim().Length - 1 &
             condition.Trim().LastIndexOf('@') != condition.Trim().Length - 1)
        {
          // The text before ">> " is the starting operand and the text after it is the operation
          // chain. Each branch below parses the left side according to format.
          if (condition.Contains(">> "))
          {
            string[] condsplit = new string[] { ">> " };
            // Clock time on the left: today's date is put in front of the whole condition so the
            // left part parses as a full DateTime. If that fails, the left part is read as a
            // number and sent through Format with HH:mm.
            if (format.Contains("time") && format != "timespan" && condition.Contains(":"))
            {
              condition = today + " " + condition;
              if (!DateTime.TryParse(condition.Split(condsplit, StringSplitOptions.None)[0], out time))
                time = DateTime.Parse(Format(Utils.ConvertToDouble(condition.Split(condsplit, StringSplitOptions.None)[0]), format, "HH:mm"));
              istime = true;
            }
            else if (format.Contains("timespan"))
            {
              // Timespan on the left is read in one of four ways. Colon text goes through
              // ConvertToTimespan. A decimal goes through Format in the datetimeformat unit. A
              // whole number up to 10,000,000 counts minutes. A larger whole number is taken as a
              // timestamp and switches the calculation to DateTime mode, so two timestamps can be
              // subtracted.
              string[] str = condition.Split(condsplit, StringSplitOptions.RemoveEmptyEntries);
              istimespan = true;
              if (str[0].Contains(":"))
              {
                diff = ConvertToTimespan(str[0], datetimeformat);
              }
              else if (str[0].Contains(".") || str[0].Contains(","))
                diff = TimeSpan.Parse(Format(Utils.ConvertToDouble(condition.Split(condsplit, StringSplitOptions.None)[0]), format, datetimeformat));
              else if (long.Parse(str[0]) <= 10000000)
              {
                isinteger = true;
                format = format + "/minutes";
                diff = TimeSpan.Parse(Format(Utils.ConvertToDouble(condition.Split(condsplit, StringSplitOptions.None)[0]), format, datetimeformat));
              }
              else
              {// in case it is a datetime timestamp
                // isinteger together with istime tells the step after the split to convert the
                // right-hand number into a date as well.
                isinteger = true;
                istime = true;
                istimespan = false;
                time = DateTime.Parse(Format(Utils.ConvertToDouble(condition.Split(condsplit, StringSplitOptions.None)[0]), "date", ""));
              }
              // With nothing after the separator, "00:00:00 +" is appended so the split at the end
              // of this block still finds a right side, and the chain adds a zero duration.
              if (str.Length == 1)
                condition = condition + "00:00:00 +";
            }
            else
            {
              // Date with a time of day on the left: parsed directly, or read as a number and
              // rendered by Format as yyyy/MM/dd HH:mm.
              if (format.Contains("date") && format != "productiondate" && condition.Contains(":"))
              {
                if (!DateTime.TryParse(condition.Split(condsplit, StringSplitOptions.None)[0], out time))
                  time = DateTime.Parse(Format(Utils.ConvertToDouble(condition.Split(condsplit, StringSplitOptions.None)[0]), format, "yyyy/MM/dd HH:mm"));
                istime = true;
              }
              else if (format.Contains("date") && format != "productiondate" && condition.Contains("/"))
              {
                // Date without a time on the left: parsed the same way, and an empty right side
                // again gets a zero operation appended.
                string[] str = condition.Split(condsplit, StringSplitOptions.RemoveEmptyEntries);
                if (!DateTime.TryParse(str[0], out time))
                  time = DateTime.Parse(Format(Utils.ConvertToDouble(condition.Split(condsplit, StringSplitOptions.None)[0]), format, "yyyy/MM/dd HH:mm"));
                istime = true;
                if (str.Length == 1)
                  condition = condition + "00:00:00 +";
              }
              else if (format == "productiondate")
              {
                // productiondate and chartodec produce their text here. The final formatting step
                // skips these two formats, so this text is returned unchanged.
                text = ExtractProductionDate(condition, (debug & !Silent));
              }
              else if (format == "chartodec")
              {
                // Each character's low byte becomes a three-digit decimal, and the groups are
                // joined. For example, "AB" gives "065066". Characters above 255 keep only their
                // low 8 bits.
                text = "";
                string test = condition.Split(condsplit, StringSplitOptions.None)[0];

                char[] values = test.ToCharArray();
                byte[] decvalues = new byte[test.Length];
                for (int i = 0; i < values.Length; i++)
                  decvalues[i] = (byte)(values[i] & 255);
                foreach (byte dv in decvalues)
                  text += String.Format("{0}", dv.ToString("D3"));
              }
              else
                number = Utils.ConvertToDouble(condition.Split(condsplit, StringSplitOptions.None)[0]);
            }
            // From here on, condition holds only the operation chain after the separator.
            condition = condition.Split(condsplit, StringSplitOptions.None)[1];
            // When both sides are numeric timestamps, the right-hand number is replaced by its
            // date text and the operator is kept, so the segment loop can parse it into time2.
            if (isinteger & istime)
              condition = DateTime.Parse(Format(Utils.ConvertToDouble(condition.Split()[0]), "date", "")) + " " + condition.Split()[1];
          }
          else if (format.Contains("time") && format != "timespan" && condition.Contains(":") && element != "")
          {
            element = today + " " + element;
            if (!DateTime.TryParse(element, out time))
              time = DateTime.Parse(Format(Utils.ConvertToDouble(element), format, "HH:mm"));
            istime = true;
          }
          else if (format.Contains("date") && condition.Contains(":") && element != "")
          {
            if (!DateTime.TryParse(element, out time))
              time = DateTime.Parse(Format(Utils.ConvertToDouble(element), format, "yyyy/MM/dd HH:mm"));
            istime = true;
          }
          else if (format.Contains("timespan") && element != "")
          {
            if (element.Contains(":"))
            {
              diff = ConvertToTimespan(element, datetimeformat);
            }
            else if (element.Contains(".") || element.Contains(","))
              diff = TimeSpan.Parse(Format(Utils.ConvertToDouble(element), format, datetimeformat));
            else
            {
              format = format + "/minutes";
              diff = TimeSpan.Parse(Format(Utils.ConvertToDouble(element), format, datetimeformat));
            }
            // Puts the condition's operand into colon form so the segment loop can split it.
            // Without a decimal point it is always read as minutes. With one, it is read as
            // minutes only if element already switched format to minutes. The value is then
            // rewritten as "h:m" (hours) or "d:h:m" (days), and the operator is re-attached.
            if (!condition.Contains(".") & !condition.Contains(","))
            {
              format = format + "/minutes";
              string formatstring = "";
              if (datetimeformat == "hours")
                formatstring = "h\\:m";
              else if (datetimeformat == "days")
                formatstring = "d\\:h\\:m";
              TimeSpan newcondtime = System.TimeSpan.Parse(Format(Utils.ConvertToDouble(condition.Split()[0]), format, datetimeformat));
              condition = newcondtime.ToString(formatstring) + " " + condition.Split()[1];
            }
            else
            {
              string formatstring = "";
              if (datetimeformat == "hours")
                formatstring = "h\\:m";
              else if (datetimeformat == "days")
                formatstring = "d\\:h\\:m";
              TimeSpan newcondtime = System.TimeSpan.Parse(Format(Utils.ConvertToDouble(condition.Split()[0]), format, datetimeformat));
              condition = newcondtime.ToString(formatstring) + " " + condition.Split()[1];
            }
            istimespan = true;
          }
          else
            number = Utils.ConvertToDouble(element);
          // Marks the end of every operator with '@' so the chain splits into segments that each
          // end with their operator. For example, "10 + 2 *" becomes "10 +@ 2 *@". Occurrences are
          // handled from last to first in a shrinking copy, so each insert lands after the earlier
          // ones and does not shift their positions.
          string[] conditionvalues = { " +", " -", " *", " /", " and", " or", " xor", " not", " shiftr", "shiftl" };
          char[] splits = { '@' };
          foreach (string s in conditionvalues)
          {
            if (condition.Contains(s))
            {
              int del = 0;
              string temp = condition;
              while (temp.Contains(s))
              {
                del = temp.LastIndexOf(s);
                condition = condition.Insert(del + s.Length, "@");
                temp = temp.Substring(0, del);
              }
            }
          }
          // Empty pieces are dropped, so the trailing '@' adds no segment. Each segment is then
          // folded into the running value in order.
          string[] conditionsplit = condition.Split(splits, StringSplitOptions.RemoveEmptyEntries);
          string operationerror = "";
          foreach (string s in conditionsplit)
          {
            // For each segment, the operand is first parsed into durationtime, time2 or number2,
            // depending on the mode. Then every operator found in the segment is applied. Clock
            // time: the last character (the operator) is cut off and the rest is split at ':', so
            // "01:30 +" adds 1 h 30 min. A plain number is first turned into HH:mm through Format.
            if (((format.Contains("time") && format != "timespan") & istime == true))
            {
              int hours = 0;
              int minutes = 0;
              string timestring = "";
              if (!s.Contains(":"))
                timestring = Format(Utils.ConvertToDouble(s), format, "HH:mm");
              else
                timestring = s.Substring(0, s.Length - 1);
              hours = int.Parse(timestring.Split(':')[0]);
              minutes = int.Parse(timestring.Split(':')[1]);
              durationtime = new TimeSpan(hours, minutes, 0);
            }
            else if (format.Contains("date") & istime == true)
            {
              // Date arithmetic reads days:hours with optional minutes. For example, "1:12 +"
              // moves the date forward by 1 day and 12 hours.
              int days = 0;
              int hours = 0;
              int minutes = 0;
              string timestring = "";
              if (!s.Contains(":"))
                timestring = Format(Utils.ConvertToDouble(s), format, "dd:HH:mm");
              else
                timestring = s.Substring(0, s.Length - 1);
              days = int.Parse(timestring.Split(':')[0]);
              hours = int.Parse(timestring.Split(':')[1]);
              if (timestring.Split(':').Length == 3)
                minutes = int.Parse(timestring.Split(':')[2]);
              durationtime = new TimeSpan(days, hours, minutes, 0);
            }
            else if (format.Contains("timespan"))
            {
              // In timespan mode, three parts mean d:h:m with the days unit; otherwise only the
              // first two parts are used, as h:m. Two parts mean d:h with days and h:m with hours.
              // In timestamp mode the operand before the last space is parsed into time2 instead.
              if (istimespan == true)
              {
                int days = 0;
                int hours = 0;
                int minutes = 0;
                string timestring = "";
                if (!s.Contains(":"))
                  timestring = Format(Utils.ConvertToDouble(s), format, "dd:HH:mm");
                else
                  timestring = s.Substring(0, s.Length - 1);
                if (timestring.Split(':').Length == 3)
                {
                  if (datetimeformat == "days")
                  {
                    days = int.Parse(timestring.Split(':')[0]);
                    hours = int.Parse(timestring.Split(':')[1]);
                    minutes = int.Parse(timestring.Split(':')[2]);
                  }
                  else
                  {
                    hours = int.Parse(timestring.Split(':')[0]);
                    minutes = int.Parse(timestring.Split(':')[1]);
                  }
                }
                if (timestring.Split(':').Length == 2)
                {
                  if (datetimeformat == "days")
                  {
                    days = int.Parse(timestring.Split(':')[0]);
                    hours = int.Parse(timestring.Split(':')[1]);
                  }
                  else
                  {
                    hours = int.Parse(timestring.Split(':')[0]);
                    minutes = int.Parse(timestring.Split(':')[1]);
                  }
                }
                durationtime = new TimeSpan(days, hours, minutes, 0);
              }
              else if (istime == true)
                time2 = DateTime.Parse(s.Substring(0, s.LastIndexOf(" ")));
            }
            else
              number2 = Utils.ConvertToDouble(s.Substring(0, s.Length - 1));
            // now perform calculations
            // -
            if (s.Contains("-") && !s.Contains(">>"))
            {
              // Subtracts the duration from a DateTime. In timestamp mode with a timespan format
              // it takes the difference of the two dates instead. A duration that would go
              // negative is clamped to zero.
              if (istime == true)
                if (format.Contains("timespan"))
                  diff = time.Subtract(time2);
                else
                  time -= durationtime;
              else if (istimespan == true)
              {
                diff -= durationtime;
                if (diff < new TimeSpan(0))
                  diff = new TimeSpan(0);
              }
              else
                number -= number2;
            }
            // +
            if (s.Contains("+") && !s.Contains(">>"))
            {
              if (istime == true)
                time += durationtime;
              else if (istimespan == true)
                diff += durationtime;
              else
                number += number2;
            }
            // *
            if (s.Contains("*") && !s.Contains(">>"))
              number *= number2;
            // /
            if ((s.Contains("/") && !s.Contains(">>")) && number2 != 0)
              number /= number2;
            // and
            if ((s.Contains("and")) && !s.Contains(">>"))
            {
              // The bitwise operators need number and number2 to print as whole numbers that fit
              // an int. Otherwise int.Parse throws, number keeps its value and operationerror
              // holds the message for the debug log. For example, 6 and 3 gives 2.
              try
              {
                number = int.Parse(number.ToString()) & int.Parse(number2.ToString());
              }
              catch
              {
                operationerror = "Cannot perform \"and\" operation on " + number + " with " + number2;
              }
            }
            // or
            if ((s.Contains("or")) && !s.Contains("xor") && !s.Contains(">>"))
            {
              try
              {
                number = int.Parse(number.ToString()) | int.Parse(number2.ToString());
              }
              catch
              {
                operationerror = "Cannot perform \"or\" operation on " + number + " with " + number2;
              }
            }
            // xor
            if ((s.Contains("xor")) && !s.Contains(">>"))
            {
              try
              {
                number = int.Parse(number.ToString()) ^ int.Parse(number2.ToString());
              }
              catch
              {
                operationerror = "Cannot perform \"xor\" operation on " + number + " with " + number2;
              }
            }
            // not
            if (s.Contains("not") && !s.Contains(">>"))
            {
              // "not" works on a single byte and ignores number2, so 5 becomes 250. Values outside
              // 0 to 255 end in operationerror.
              try
              {
                number = (byte)~byte.Parse(number.ToString());
              }
              catch
              {
                operationerror = "Cannot perform \"not\" operation on " + number;
              }
            }
            // shiftl
            if ((s.Contains("shiftl")) && !s.Contains(">>"))
            {
              // Shifts use number2 as the bit count, so 1 shiftl 4 gives 16.
              try
              {
                number = int.Parse(number.ToString()) << int.Parse(number2.ToString());
              }
              catch
              {
                operationerror = "Cannot perform \"shiftl\" operation on " + number + " with " + number2;
              }
            }
            // shiftr
            if ((s.Contains("shiftr")) && !s.Contains(">>"))
            {
              try
              {
                number = int.Parse(number.ToString()) >> int.Parse(number2.ToString());
              }
              catch
              {
                operationerror = "Cannot perform \"shiftr\" operation on " + number + " with " + number2;
              }
            }

            // output values
            if (debug & !Silent)
            {
              Log.LogLine(Log.Lvl.Debug, "     Calculate " + s, true, Log.OutputType.All);
              if (operationerror != "")
                Log.LogLine(Log.Lvl.Debug, "     !! " + operationerror + " !!", true, Log.OutputType.All);
              if (istime == true)
              {
                if (!format.Contains("timespan"))
                  Log.LogLine(Log.Lvl.Debug, "     Result = " + Format(time, format, datetimeformat), true, Log.OutputType.All);
                else
                  Log.LogLine(Log.Lvl.Debug, "     Result = " + Format(diff, format, datetimeformat), true, Log.OutputType.All);

              }
              else if (istimespan == true)
                Log.LogLine(Log.Lvl.Debug, "     Result = " + Format(diff, format, datetimeformat), true, Log.OutputType.All);
              else
                Log.LogLine(Log.Lvl.Debug, "     Result = " + Format(number, format, datetimeformat), true, Log.OutputType.All);
            }

          }
        }
        else
        { // count
          // Counting and index lookups. With "text>> pattern", the text to search comes from the
          // left side; without the separator, element is searched.
          string[] strseparator = { ">> " };
          string[] condstring = condition.Split(strseparator, StringSplitOptions.RemoveEmptyEntries);
          index = new string[1];
          // For type "string", '#' counts occurrences of a quoted pattern. The first and last
          // characters (the quotes) are cut off, and the count is the number of Split pieces minus
          // one, so "," in "a,b,c" gives 2. This type has no '@' case of its own and uses the
          // default IndexOf below.
          if (type == "string")
          {
            if (condition.Trim().LastIndexOf('#') == condition.Trim().Length - 1)
            {
              index[0] = condstring[0].Replace("#", "").Trim();
              if (condstring.Length > 1)
              {
                index[0] = condstring[1].Replace("#", "").Trim();
                // the string between the brackets
                element = condstring[0].Substring(0, condstring[0].Length);
              }
              index[0] = index[0].Substring(1, index[0].Length - 2);
              // do the counting
              number = element.Split(index, StringSplitOptions.None).Length - 1;
              if (debug & !Silent)
              {
                Log.LogLine(Log.Lvl.Debug, "     Calculate \"" + index[0].Replace("!?double!?", "\"").Replace("!?single!?", "'") + "\" # (count)", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Debug, "     Result = " + Format(number, format, datetimeformat), true, Log.OutputType.All);
              }
            }
          }
          else
          {
            // Counts for the other types. char is the text length. word counts space-separated
            // pieces after '|' becomes a space, keeping empty pieces, so "a  b" gives 3. sentence
            // counts non-empty pieces between . ? ! and |. element counts '|' pieces including
            // empty ones, so "a||b" gives 3. An unknown type leaves number at 0.
            if (condition.Trim().LastIndexOf('#') == condition.Trim().Length - 1)
            {
              if (condstring.Length > 1)
                // the string between the brackets
                element = condstring[0].Substring(0, condstring[0].Length);
              switch (type)
              {
                case "char":
                  number = element.Length;
                  break;
                case "word":
                  element = element.Replace("|", " ");
                  number = element.Split(' ').Length;
                  break;
                case "sentence":
                  char[] sstop = { '.', '?', '!', '|' };
                  number = element.Split(sstop, StringSplitOptions.RemoveEmptyEntries).Length;
                  break;
                case "paragraph":
                  char[] pstop = { '\n', '\r', '\a' };
                  // A literal backslash-a in the text is first renamed so it cannot clash with the
                  // bell character. The bell then replaces each CRLF or LFCR pair, so a
                  // two-character line break counts as one split.
                  element = element.Replace("\\a", "##a##").Replace("\n\r", "\a").Replace("\r\n", "\a");
                  number = element.Split(pstop, StringSplitOptions.RemoveEmptyEntries).Length;
                  break;
                case "element":
                  char[] delim = { '|' };
                  number = element.Split(delim, StringSplitOptions.None).Length;
                  break;
              }
              if (debug & !Silent)
              {
                Log.LogLine(Log.Lvl.Debug, "     Calculate  # , type=" + type + " ; length", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Debug, "     Result = " + Format(number, format, datetimeformat), true, Log.OutputType.All);
              }
            }
          }
          // '@' gives the zero-based position of the pattern, and "-@" searches from the end. The
          // pattern may be quoted; a single-character pattern keeps its quote character.
          if (condition.Trim().LastIndexOf('@') == condition.Trim().Length - 1)
          {
            index[0] = condstring[0].Replace("-@", "").Replace("@", "").Trim();
            // need to find the border for search for the right factor to add
            if (condstring.Length > 1)
            {
              index[0] = condstring[1].Replace("-@", "").Replace("@", "").Trim();
              // the string between the brackets
              element = condstring[0].Substring(0, condstring[0].Length);
            }
            if (index[0] != "" && index[0].Length > 1)
              index[0] = index[0].Trim('"');
            errorinfo = "@ (index-of)";
            if (condition.Trim().EndsWith("-@"))
              errorinfo = "-@ (last-index-of)";
            int n;
            // char and the default case return a character index. word, sentence, paragraph and
            // element return the index of the first or last piece containing the pattern; element
            // drops empty pieces here, unlike the count. Every case gives -1 when nothing matches:
            // the forward loops reset n, and the backward loops stop at -1 on their own.
            switch (type)
            {
              case "char":
                number = element.IndexOf(index[0]);
                if (errorinfo == "-@ (last-index-of)")
                  number = element.LastIndexOf(index[0]);
                break;
              case "word":
                element = element.Replace("|", " ");
                string[] winsteadofword;
                winsteadofword = element.Split(' ');
                if (errorinfo == "@ (index-of)")
                {
                  for (n = 0; n < winsteadofword.Length; n++)
                  {
                    if (winsteadofword[n].Contains(index[0]))
                      break;
                  }
                  if (n == winsteadofword.Length)
                    n = -1;
                }
                else
                {
                  for (n = winsteadofword.Length - 1; n > -1; n--)
                  {
                    if (winsteadofword[n].Contains(index[0]))
                      break;
                  }
                }
                number = n;
                break;
              case "sentence":
                char[] index2;
                index2 = new Char[] { '.', '?', '!', '|' };
                string[] winsteadofsent;
                winsteadofsent = element.Split(index2, StringSplitOptions.RemoveEmptyEntries);
                if (errorinfo == "@ (index-of)")
                {
                  for (n = 0; n < winsteadofsent.Length; n++)
                  {
                    if (winsteadofsent[n].Contains(index[0]))
                      break;
                  }
                  if (n == winsteadofsent.Length)
                    n = -1;
                }
                else
                {
                  for (n = winsteadofsent.Length - 1; n > -1; n--)
                  {
                    if (winsteadofsent[n].Contains(index[0]))
                      break;
                  }
                }
                number = n;
                break;
              case "paragraph":
                index2 = new Char[] { '\n', '\r', '\a' };
                element = element.Replace("\\a", "##a##").Replace("\n\r", "\a").Replace("\r\n", "\a");
                string[] winsteadofpar;
                winsteadofpar = element.Split(index2, StringSplitOptions.RemoveEmptyEntries);
                if (errorinfo == "@ (index-of)")
                {
                  // The pattern gets the same backslash-a renaming as the text, so the two still
                  // match.
                  index[0] = index[0].Replace("\\a", "##a##");
                  for (n = 0; n < winsteadofpar.Length; n++)
                  {
                    if (winsteadofpar[n].Contains(index[0]))
                      break;
                  }
                  if (n == winsteadofpar.Length)
                    n = -1;
                }
                else
                {
                  index[0] = index[0].Replace("\\a", "##a##");
                  for (n = winsteadofpar.Length - 1; n > -1; n--)
                  {
                    if (winsteadofpar[n].Contains(index[0]))
                      break;
                  }
                }
                number = n;
                break;
              case "element":
                index2 = new Char[] { '|' };
                string[] winsteadofelement;
                winsteadofelement = element.Split(index2, StringSplitOptions.RemoveEmptyEntries);
                if (errorinfo == "@ (index-of)")
                {
                  for (n = 0; n < winsteadofelement.Length; n++)
                  {
                    if (winsteadofelement[n].Contains(index[0]))
                      break;
                  }
                  if (n == winsteadofelement.Length)
                    n = -1;
                }
                else
                {
                  for (n = winsteadofelement.Length - 1; n > -1; n--)
                  {
                    if (winsteadofelement[n].Contains(index[0]))
                      break;
                  }
                }
                number = n;
                break;
              default:
                number = element.IndexOf(index[0]);
                if (errorinfo == "-@ (last-index-of)")
                  number = element.LastIndexOf(index[0]);
                break;
            }
            if (debug & !Silent)
            {
              Log.LogLine(Log.Lvl.Debug, "     Calculate \"" + index[0].Replace("!?double!?", "\"").Replace("!?single!?", "'") + "\" " + errorinfo, true, Log.OutputType.All);
              Log.LogLine(Log.Lvl.Debug, "     Result = " + Format(number, format, datetimeformat), true, Log.OutputType.All);
            }
          }
        }
      }
      else
        number = Utils.ConvertToDouble(element);

      // Picks the renderer. istime renders a DateTime unless the format is a timespan, in which
      // case the timestamp difference is rendered. istimespan renders the duration. Otherwise the
      // number is rendered.
      if (format != "productiondate" && format != "chartodec")
      {
        if (istime == true)
        {
          if (!format.Contains("timespan"))
            text = Format(time, format, datetimeformat);
          else
            text = Format(diff, format, datetimeformat);
        }
        else if (istimespan == true)
          text = Format(diff, format, datetimeformat);
        else
          text = Format(number, format, datetimeformat);
      }
      return text;
    }

    /// <summary>
    /// Turns a DateTime into a serial number as text. vba counts whole days from 1900/01/01 plus
    /// two, matching the minus two in Format(double) so the two convert back and forth; 1900/01/11
    /// gives 12. unix counts seconds and java milliseconds since DateTime.UnixEpoch, truncated.
    /// ticks is the raw count. Only tick counts are compared, so DateTimeKind plays no part. Any
    /// other format returns an empty string.
    /// </summary>
    private string DateTimeNumber(DateTime time, string format)
    {
      string number = "";
      switch (format)
      {
        case "vba":
          number = ((time - new DateTime(1900, 1, 1) + TimeSpan.FromDays(2)).Days).ToString();
          break;
        case "unix":
          number = (((time.Ticks) - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerSecond).ToString();
          break;
        case "java":
          number = (((time.Ticks) - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond).ToString();
          break;
        case "ticks":
          number = (time.Ticks).ToString();
          break;
      }
      return number;
    }

    /// <summary>
    /// For utc formats the timeoffset field is subtracted before rendering. The numeric names go to
    /// DateTimeNumber. Anything else is a custom format string in the current culture, whereas
    /// Format(double) uses cultinfo.
    /// </summary>
    private string Format(DateTime time, string format, string datetimeformat)
    {
      string text = "";
      bool isutctime = format.Contains("utc");
      format = format.Replace("utc", "");
      if (isutctime)
        time = time.Add(-timeoffset);
      if (!new string[]{"vba", "unix", "java", "ticks"}.Contains(datetimeformat))
        text = time.ToString(datetimeformat, System.Globalization.CultureInfo.CurrentCulture);
      else
        text = DateTimeNumber(time, datetimeformat);
      return text;
    }

    /// <summary>
    /// Renders without zero padding. "days" gives d:h:m, so 1 day 2 h 5 min becomes "1:2:5".
    /// "hours" gives h:m and drops whole days. Any other unit returns an empty string; format is
    /// not used.
    /// </summary>
    private string Format(TimeSpan time, string format, string timespanformat)
    {
      string text = "";
      int days = time.Days;
      int hours = time.Hours;
      int minutes = time.Minutes;
      if (timespanformat == "days")
        text = days + ":" + hours + ":" + minutes;
      if (timespanformat == "hours")
        text = hours + ":" + minutes;
      return text;
    }

    /// <summary>
    /// Converts a raw number into text according to the kind in format. A leading "utc" and a
    /// "/minutes" marker are stripped first and remembered. A quoted datetimeformat is unquoted.
    /// </summary>
    public string Format(double element, string format, string datetimeformat)
    {
      string result = "";
      bool isutctime = false;
      bool ismin = false;
      if (format.StartsWith("utc"))
      {
        isutctime = true;
        format = format.Remove(0, 3);
      }
      if (format.Contains("/minutes"))
      {
        ismin = true;
        format = format.Replace("/minutes", "");
      }
      if (datetimeformat.StartsWith("\"") && datetimeformat.EndsWith("\""))
        datetimeformat = datetimeformat.Trim('"').Replace("!?space!?", " ");
      switch (format)
      {
        case "time":
        case "date":
          DateTime starttime = DateTime.Parse("1900/01/01 00:00");
          long startticks = starttime.Ticks;
          long result1;
          // Below 100 the number is an hour of day. Whole days are removed by subtracting 24, the
          // hours become ticks, and the result is rounded to the nearest minute. It is then added
          // to today's date, taken from UTC now minus the channel's ScrubStrings.Offset. For
          // example, 31.5 becomes 7.5, which gives 07:30 today.
          if (element < 100)
          {
            if (element >= 24)
            {
              do { element -= 24; } while (element >= 24);
            }
            result1 = Convert.ToInt64((element * 60 * 60) * (1 * 10 * 1000 * 1000));
            TimeSpan mytimespan = new TimeSpan(result1);
            if (mytimespan.Seconds < 30)
              mytimespan = mytimespan.Add(-new TimeSpan(0, 0, mytimespan.Seconds));
            else
              mytimespan = mytimespan.Add(new TimeSpan(0, 0, 60 - mytimespan.Seconds));
            DateTime currdt = DateTime.UtcNow;
            currdt = currdt.Add(-m_channeltoupdate.ScrubStrings.Offset);
            currdt = currdt.Date;
            result1 = (currdt.Add(mytimespan)).Ticks;
          }
          else if (element < (100 * 1000) && element > (15 * 1000))
          {// number would indicate vba datetime
            DateTime t = DateTime.Parse("1900/01/01 00:00");
            result1 = (t.AddDays(element - 2)).Ticks;
          }
          else if (element < 2000000000 && element > 1000000000)
          {// number would indicate unix datetime
            element *= 1 * 10 * 1000 * 1000;
            element += DateTime.UnixEpoch.Ticks;
            result1 = (DateTime.FromBinary(Convert.ToInt64(element))).Ticks;
          }
          else if (element < 2000000000000 && element > 1000000000000)
          {// number would indicate java datetime
            element *= 1 * 10 * 1000;
            element += DateTime.UnixEpoch.Ticks;
            result1 = (DateTime.FromBinary(Convert.ToInt64(element))).Ticks;
          }
          else if (element > 599266080000000000)
          {
            result1 = (DateTime.FromBinary(Convert.ToInt64(element))).Ticks;
          }
          else
          {
            result1 = startticks;
          }
          DateTime restime = new DateTime(result1);
          // The utc kinds subtract timeoffset before cultinfo formats the result. A "date" kind
          // with a numeric datetimeformat is rendered again through DateTimeNumber.
          if (isutctime)
            restime = restime.Add(-timeoffset);
          result = restime.ToString(datetimeformat, cultinfo);

          if ("date" == format && new string[] { "vba", "unix", "java", "ticks" }.Contains(datetimeformat))
            result = DateTimeNumber(restime, datetimeformat);
          break;
        // The number counts days or hours, depending on datetimeformat, or minutes when "/minutes"
        // was present. For example, 90 with /minutes and hours gives "1:30:0". The hours output
        // drops whole days, so 1500 minutes gives "1:0:0". Any other unit returns an empty string.
        case "timespan":
          double result2 = 0;
          TimeSpan restime2 = new TimeSpan(0);
          if (datetimeformat == "days")
          {
            if (ismin)
              result2 = TimeSpan.TicksPerMinute * element;
            else
              result2 = TimeSpan.TicksPerDay * element;
            restime2 = new TimeSpan((long)result2);
            result = restime2.Days + ":" + restime2.Hours + ":" + restime2.Minutes + ":" + "0";
          }
          if (datetimeformat == "hours")
          {
            if (ismin)
              result2 = TimeSpan.TicksPerMinute * element;
            else
              result2 = TimeSpan.TicksPerHour * element;
            restime2 = new TimeSpan((long)result2);
            result = restime2.Hours + ":" + restime2.Minutes + ":" + "0";
          }
          break;
        default:
          // Any other format is a numeric .NET format string. The rounded F0 value is used when
          // the format contains 'D', which needs an integer, so 7 with "D3" gives "007". Other
          // formats such as "F2" format the double itself.
          long number = long.Parse(element.ToString("F0"));
          if (format.Contains("D"))
            result = number.ToString(format);
          else
            result = element.ToString(format);
          break;
      }
      // A result of exactly 1900/01/01 00:00 matches the fallback start time in that format, so a
      // warning is logged.
      if (result.ToString() == "1900/01/01 00:00")
        Log.LogLine(Log.Lvl.Warning, "Result of datetime calculation " + result.ToString() + " might be wrong!", true, Log.OutputType.All);
      return result;
    }

    /// <summary>
    /// Reads colon-separated text into a TimeSpan. With unit "days", the four-argument constructor
    /// takes the parts as days, hours and an optional minutes field, so "1:2:30" is 1 day 2 h 30
    /// min. With "hours", the first two parts are hours and minutes, so "2:15" is 2 h 15 min. Any
    /// other unit returns zero.
    /// </summary>
    private TimeSpan ConvertToTimespan(string element, string unit)
    {
      TimeSpan time = new TimeSpan(0);
      int hours = 0;
      int minutes = 0;
      int seconds = 0;
      string[] timestring = element.Split(':');
      if (unit == "days")
      {
        hours = int.Parse(timestring[0]);
        minutes = int.Parse(timestring[1]);
        if (timestring.Length == 3)
          seconds = int.Parse(timestring[2]);
        time = new TimeSpan(hours, minutes, seconds, 0);
      }
      else if (unit == "hours")
      {
        minutes = int.Parse(timestring[0]);
        seconds = int.Parse(timestring[1]);
        time = new TimeSpan(minutes, seconds, 0);
      }
      return time;
    }

  }

}
