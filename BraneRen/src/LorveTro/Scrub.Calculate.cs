/*
 * Implements the selection and arithmetic engine for text and date values.
 * IndicesAndRegexOperations picks parts of a '|'-separated string by an index pattern or a regular
 * expression. Calculate evaluates counts, position lookups and chained arithmetic on numbers,
 * dates and time spans. Both split their input into units (elements, characters, words, sentences,
 * paragraphs), and the index-based paths hand those arrays to Result, which decides which
 * positions are chosen and joins them back with '|'. Calculate turns its value into text through
 * the Format overloads, which use DateTimeNumber for numeric date encodings; the date paths read
 * the shared fields m_channeltoupdate, m_istime and timeoffset.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace LorveTro
{
	internal partial class Scrub
	{
		/// <summary>  
        /// Simple function with String input to retrieve a certain part of it or replace it 
        /// more plex experessions are still valid e.g. ";;3,4,5,6,7,8"
        /// <param name="sourceels"  type="string[]">Input string splitted into elements and passed as array of strings</param> >  
        /// <param name="mode"       type="string">indicator for the mode to execute e.g. substring, replace, remove</param>
        /// <param name="operators"  type="string">the index related Calculates</param>
        /// <returns>the resulting substring or complete result</returns>  
        /// </summary>
        /// 
        private string Result(string[] sourceels, string mode, string operators, string newstring)
        {
            // Result picks positions from an operators string of the form "indices
            // [length[/step]]". By mode, it returns the chosen elements, the unchosen ones, or all
            // elements with the chosen ones replaced by newstring, joined with '|'.
            string sResult = "";
            int index = 0;
            int count = sourceels.Length;
            int[] indices = null;
            int length = 0;
            int offset = 0;
            // The first space-separated part is a comma list of start indices. A second part is
            // either a length or "length/step". With any other number of parts the length becomes
            // count, so each run goes from its index to the end.
            string[] conds = operators.Split(' ');
            indices = new int[conds[0].Split(',').Length];
            int i;
            for (i = 0; i < conds[0].Split(',').Length; i++)
            {
                // Non-numeric entries, including an empty first part, count as index 0.
                if (!int.TryParse(conds[0].Split(',')[i], out indices[i])) indices[i] = 0;
            }
            if (conds.Length == 2)
            {
                if (conds[1].Contains("/"))
                {
                    if (!int.TryParse(conds[1].Split('/')[1], out offset)) offset = 0;
                    if (!int.TryParse(conds[1].Split('/')[0], out length)) length = 0;
                    // A run can't be longer than its step, so "3/2" gives length 2 and the repeats
                    // of one index never overlap.
                    if (length > offset) length = offset;
                }
                else
                {
                    // Without a '/', offset stays 0 and the run is taken once rather than
                    // repeated.
                    if (!int.TryParse(conds[1], out length)) length = 0;
                }
            }
            else
                length = count;
            int newindex = 0;
            int newoffset = 0;
            // negative indice calculation....
            if (offset != 0)
            {
                do
                {
                    // For a positive step the loop stops at the first negative value of count -
                    // n*offset, and adding offset back leaves count mod offset. For example, count
                    // 10 and offset 3 give 10, 7, 4, 1, -2 and then newindex 1. With index -1 the
                    // repeats then land on 0, 3, 6 and 9, ending on the last element.
                    newindex = count - newoffset * offset;
                    newoffset++;
                } while (newindex >= 0);
                newindex += offset;
            }
            else
            {
                // Without a step, negative indices count back from the end: "-2" with no length
                // selects the last two positions.
                newindex = count;
            }

            // included maps a running counter to each chosen position, and a position may appear
            // twice when runs overlap, which the ContainsValue test below absorbs. excluded ends
            // up holding the chosen positions in ascending order and keyvalues the rest.
            Dictionary<int, int> included = new Dictionary<int, int>();
            Dictionary<int, int> excluded = new Dictionary<int, int>();
            Dictionary<int, int> keyvalues = new Dictionary<int, int>();
            int m = 0;
            // From here a zero step means no repetition: a step of count runs the outer loop for j
            // = 0 and j = 1, and for in-range indices the second pass starts past the end.
            if (offset == 0) offset = count;
            // This is false only for an empty sourceels, which then yields an empty result.
            if (offset != 0)
            {
                foreach (int ind in indices)
                {
                    if (ind < 0)
                        index = newindex + ind;
                    else
                        index = ind;
                    // Each index is repeated every offset positions while j*offset stays within
                    // count. For example, 10 elements with "1 2/5" select 1, 2, 6 and 7; the third
                    // pass would start at 11, beyond the end.
                    for (int j = 0; j * offset <= count; j++)
                    {
                        if (index <= count)
                            for (int k = 0; k < length; k++)
                            {
                                // Positions before the start or past the end are skipped, so
                                // out-of-range indices select nothing instead of throwing.
                                if ((index + k < count) && index >= 0) included.Add(m++, index + k);
                            }
                        index += offset;
                    }
                }
            }
            int mi = 0;
            int ei = 0;
            // Every position is sorted once: chosen ones go to excluded, the others to keyvalues.
            for (int ix = 0; ix < count; ix++)
            {
                if (!included.ContainsValue(ix))
                {
                    keyvalues.Add(mi++, ix);
                }
                else
                {
                    excluded.Add(ei++, ix);
                }
            }

            // Any mode other than the three below leaves sResult empty.
            switch (mode)
            {
                // substring returns the chosen elements.
                case "substring":
                    foreach (KeyValuePair<int, int> kv in excluded)
                    {
                        sResult = sResult + sourceels[kv.Value] + "|";
                    }
                    break;
                // remove returns the elements that were not chosen.
                case "remove":
                    foreach (KeyValuePair<int, int> kv in keyvalues)
                    {
                        sResult = sResult + sourceels[kv.Value] + "|";
                    }
                    break;
                // replace overwrites the chosen entries in the caller's array, then returns the
                // whole array. For example, a|b|c with "1" and X gives a|X|X.
                case "replace":
                    foreach (KeyValuePair<int, int> kv in excluded)
                    {
                        sourceels[kv.Value] = newstring;
                    }
                    foreach (string key in sourceels)
                    {
                        sResult = sResult + key + "|";
                    }
                    break;
            }
			
            // Drops the separator left after the last element.
            if( sResult.EndsWith( "|" ) )
			    sResult = sResult.Substring( 0, sResult.Length - 1 );
			
			return sResult;
        }
		/// <summary>
		/// Applies mode (substring, remove or replace) to element, cut into the units named by
		/// type, using Result for index patterns or a regular expression for "regex". Except for
		/// type "element", each '|'-separated part is processed on its own and the part results are
		/// joined with '|'.
		/// </summary>
		private string IndicesAndRegexOperations( string element, string condition, string newstring, string type, string mode )
		{
		    var sResult = "";
		    var sSeparator = condition;

		    // A condition "text>> pattern" carries its own input: everything before the last ">> "
		    // replaces element and the rest becomes the pattern.
		    if (condition.Contains(">> "))
		    {
		        element = condition.Substring(0, condition.LastIndexOf(">> "));
		        sSeparator = condition.Replace(element + ">> ", "");
		    }

		    // An empty input gives an empty string without evaluating the pattern.
		    if (element != "")
		    {
		        char[] separator;
                // The element type treats each '|'-part as one unit and runs Result over all parts
                // at once.
                if (type == "element")
                {
					string[] els = element.Split('|');
					sResult = Result(els, mode, sSeparator, newstring);
                }
                else
                {
                    for (var i = 0; i < element.Split('|').Length; i++)
                    {
                        switch (type)
                        {
                            case "regex":
								// Surrounding double quotes are stripped from the pattern before
								// it is compiled.
								if( sSeparator.StartsWith( "\"" ) & sSeparator.EndsWith( "\"" ) )
									sSeparator = sSeparator.Substring( 1, sSeparator.Length - 2 );
                                var expr = new Regex( @sSeparator, RegexOptions.Singleline );
                                var query = expr.Matches(element.Split('|')[i]);
                                // RegexMatches turns the match collection into the list used
                                // below, whose items supply Value, Index and Length.
                                var newcolList = RegexMatches(query, sSeparator, debug);
                                var newres = "";
                                switch (mode)
                                {
                                    case "substring":
                                        // Building from the last match backwards gives the match
                                        // values in order, each followed by '|'.
                                        for (int j = newcolList.Count - 1; j >= 0; j--)
                                        {
                                            newres = newcolList[j].Value + "|" + newres;
                                        }
                                        // "####" marks the end of one part's result; it becomes
                                        // '|' after the loop.
                                        sResult = sResult + newres + "####";
                                        break;
                                    case "remove":
                                        newres = element.Split('|')[i];
                                        // Matches are removed from last to first, so each Index
                                        // still points into the unchanged left part of the string.
                                        for (int j = newcolList.Count - 1; j >= 0; j--)
                                        {
                                            newres = newres.Remove(newcolList[j].Index, newcolList[j].Length);
                                        }
                                        sResult = sResult + newres + "####";
                                        break;
                                    case "replace":
                                        newres = element.Split('|')[i];
                                        // Replace uses the same right-to-left order, so removing
                                        // and inserting at a later match never shifts earlier
                                        // matches.
                                        for (int j = newcolList.Count - 1; j >= 0; j--)
                                        {
                                            newres = newres.Remove(newcolList[j].Index, newcolList[j].Length);
                                            newres = newres.Insert(newcolList[j].Index, newstring);
                                        }
                                        sResult = sResult + newres + "####";
                                        break;
                                }
                                break;
                            case "char":
                                // Each character becomes one unit, and Result's '|' joins are
                                // removed afterwards so the chosen characters form one string
                                // again. For example, "abcdef" with "1 3" gives "bcd".
                                var charlist = new string[element.Split('|')[i].Length];
                                var charcount = 0;
                                var charels = element.Split('|')[i];

                                for (int j = 0; j < charels.Length; j++)
                                {
                                    var c = charels[j];
                                    charlist[charcount++] = c.ToString();
                                }
                                sResult = sResult + Result(charlist, mode, sSeparator, newstring).Replace("|", "") + "####";
                                break;
                            case "word":
                                // Empty entries are dropped, so runs of spaces collapse to single
                                // spaces in the rejoined text.
                                var wordels = element.Split('|')[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                sResult = sResult + Result(wordels, mode, sSeparator, newstring).Replace("|", " ") + "####";
                                break;
                            case "sentence":
                                separator = new[] { '.', '?', '!' };
                                // A placeholder is put in front of each terminator, so after
                                // splitting on the terminator the placeholder stays with its
                                // sentence and can become the punctuation again. For example, "Hi.
                                // Yo!" splits into "Hi##period##" and " Yo##exclamation##".
                                // Trailing spaces are trimmed first so they don't form a last
                                // sentence.
                                var sentelement = element.Split('|')[i].Replace(".", "##period##.")
                                                .Replace("?", "##question##?")
                                                .Replace("!", "##exclamation##!")
                                                .TrimEnd(' ');
                                var sentels = sentelement.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                // Placeholders become punctuation again and the '|' joins are
                                // dropped, so chosen sentences rejoin with their own spacing.
                                sResult = sResult + Result(sentels, mode, sSeparator, newstring)
                                                        .Replace( "##period##", "." )
                                                        .Replace( "##question##", "?" )
                                                        .Replace( "##exclamation##", "!" )
                                                        .Replace( "|", "" ) + "####";
                                break;
                            case "paragraph":
                                separator = new[] {'\n', '\r', '\a', };
                                // Existing bell characters are hidden first so only inserted ones
                                // split. Two-character breaks become a placeholder plus one bell,
                                // and single \n or \r keep their character behind a placeholder.
                                // Splitting then removes just the break character, and each
                                // paragraph keeps a marker for its own line break.
                                var paraelement = element.Split('|')[i].Replace( "\a", "##bell##" )
                                                .Replace( "\n\r", "##nr##\a" )
                                                .Replace( "\r\n", "##rn##\a" )
                                                .Replace( "\n", "##n##\n" )
                                                .Replace( "\r", "##r##\r" );
                                // StringSplitOptions.None keeps empty paragraphs, so blank lines
                                // keep their positions and are restored.
                                var paraels = paraelement.Split(separator, StringSplitOptions.None);
                                // Placeholders turn back into the original line breaks and bell
                                // characters, and the '|' joins are removed so paragraphs rejoin
                                // as text.
                                sResult = sResult + Result(paraels, mode, sSeparator, newstring)
                                    .Replace("##nr##", "\n\r")
                                    .Replace("##rn##", "\r\n")
                                    .Replace("##n##", "\n")
                                    .Replace("##r##", "\r")
                                    .Replace("##bell##", "\a")
                                    .Replace("|", "") + "####";
                                break;
                        }
                    }
                }
                // Part results are joined with '|'. Doubled separators and separators at either
                // end are removed, which also drops empty part results and empty elements.
                sResult = sResult.Replace("####", "|");
                while (sResult.Contains("||")) sResult = sResult.Replace("||", "|");
                if (sResult.EndsWith("|")) sResult = sResult.Substring(0, sResult.LastIndexOf("|"));
                if (sResult.StartsWith("|")) sResult = sResult.Substring(1, sResult.Length - 1);
		    }
			return sResult;
		}
		/// <summary>
		/// Evaluates condition against element and returns the result as text in format. A trailing
		/// '#' counts, a trailing '@' or '-@' finds the first or last unit containing a text, and
		/// anything else is a chain of "operand operator" pieces applied to a number, date or time
		/// span. "start&gt;&gt; rest" supplies its own start value or input, and an empty condition
		/// just formats element as a number.
		/// </summary>
		private string Calculate( string element, string condition, string format, string type, bool debug, Utils u )
		{
			string sResult = "";
			double Value = 0.0; // default all calculations default to 0.0
			double Temp = 0.0; // temporary storage for one operant
			var isdatetime = false;
			var istimespan = false;
			var date = new DateTime().AddDays( 1 );
			var timespan = new TimeSpan( 0 );
			var defaultdays = TimeSpan.FromHours(0.0);
			// Time strings without a day part are anchored to this date before parsing.
			var today = m_channeltoupdate.LocalDate.ToString( "yyyy/MM/dd" );
			var localformat = "";
			// localformat follows format: a time format gives "HH:mm", timespan gives "days", and
			// a date format gives "yyyy/MM/dd", overriding the time choice when both words appear.
			if (format.Contains("time") && !format.Contains("timespan")) localformat = "HH:mm";
			if (format.Contains("timespan")) localformat = "days";
			if (format.Contains("date") && format != "productiondate") localformat = "yyyy/MM/dd";
			// A "kind, pattern" format carries its own pattern: "date, dd.MM.yyyy" sets
			// localformat to "dd.MM.yyyy" and format to "date". The extra checks keep the utc and
			// timespan forms out of the plain rules.
			if (format.Contains("time,") && !format.Contains("timespan") && !format.Contains("utctime"))
			{
				localformat = format.Replace("time,", "").Trim();
				format = "time";
			}
			if (format.Contains("utctime,"))
			{
				localformat = format.Replace("utctime,","").Trim();
				format = "utctime";
			}
			if (format.Contains("date,") && !format.Contains("utcdate"))
			{
				localformat = format.Replace("date,","").Trim();
				format = "date";
			}
			if (format.Contains("utcdate,"))
			{
				localformat = format.Replace("utcdate,","").Trim();
				format = "utcdate";
			}
			if (format.Contains("timespan,"))
			{
				localformat = format.Replace("timespan,","").Trim();
				format = "timespan";
			}

			var type2 = "";
			string[] operand = new string[0];
			if (condition != "")
			{
				if (format.Contains("time") || format.Contains("date"))
				{
				  // With m_istime set, the anchor date moves forward by m_channeltoupdate.Day
				  // days.
				  if (m_istime) today = m_channeltoupdate.LocalDate.Add(TimeSpan.FromDays(m_channeltoupdate.Day)).ToString("yyyy/MM/dd");
				}
				// Conditions not ending in '#' or '@' are arithmetic chains; the else branch
				// handles counting and position lookups.
				if ( ( condition.Trim().LastIndexOf( '#' ) != condition.Trim().Length - 1 ) &&
					   ( condition.Trim().LastIndexOf( '@' ) != condition.Trim().Length - 1 ) )
				{
				  // With "start>> ops" the left side is the start value instead of element, and
				  // only the right side is parsed as operations.
				  if (condition.Contains(">> "))
					{
						var sep = new[] { ">> " };
						if (format.Contains("time") && format != "timespan" && condition.Contains(":"))
						{
							// The anchor date is prefixed so the time parses as a full DateTime. A
							// value that doesn't parse is read as a number and passed through the
							// numeric Format overload with "HH:mm".
							condition = today +  " " + condition;
							if (!DateTime.TryParse(condition.Split(sep, StringSplitOptions.None)[0], out date))
							{
								date = DateTime.Parse(Format(ConvertToDouble(condition.Split(sep, StringSplitOptions.None)[0]), format, "HH:mm"));
							}
							isdatetime = true;
						}
						else if (format.Contains("timespan"))
						{
						  var ops = condition.Split(sep, StringSplitOptions.RemoveEmptyEntries);
						    if (ops[0].Contains(":"))
								timespan = ConvertToTimespan(ops[0], localformat);
							else
								timespan = TimeSpan.Parse(Format(ConvertToDouble(condition.Split(sep, StringSplitOptions.None)[0]), format, localformat));
						    istimespan = true;
							// If nothing follows ">> ", a zero addition is appended so the right
							// side below is a valid no-op chain; the date case does the same.
							if (ops.Length == 1) condition = condition + "00:00:00 +";
						}
						else if (format.Contains("date") && format != "productiondate" && condition.Contains(":"))
						{
						    var opt = condition.Split(sep, StringSplitOptions.None)[0];
							if (!DateTime.TryParse(opt, out date))
							{
								date = DateTime.Parse(Format(ConvertToDouble(condition.Split(sep, StringSplitOptions.None)[0]), format, "yyyy/MM/dd HH:mm"));
							}
							isdatetime = true;
						}
						else if (format.Contains("date") && format != "productiondate" && condition.Contains("/"))
						{
							var ops = condition.Split(sep, StringSplitOptions.RemoveEmptyEntries);
							if (!DateTime.TryParse(ops[0], out date))
							{
								date = DateTime.Parse(Format(ConvertToDouble(condition.Split(sep, StringSplitOptions.None)[0]), format, "yyyy/MM/dd HH:mm"));
							}
							isdatetime = true;
							if (ops.Length == 1) condition = condition + "00:00:00 +";
						}
						else if (format == "productiondate")
						{
						  // The whole condition goes to ExtractProductionDate, and its text stays
						  // the result because final formatting is skipped for this format.
						  sResult = ExtractProductionDate(condition);
						}
						else
							Value = ConvertToDouble(condition.Split(sep, StringSplitOptions.None)[0]);

						// From here condition holds only the operation chain.
						condition = condition.Split(sep, StringSplitOptions.None)[1];
					}
					else if (format.Contains("time") && format != "timespan" && condition.Contains(":") && element != "" )
					{
						// Without ">> ", element is the start value. It is read as a date, time or
						// span only when the chain contains ':', otherwise as a number.
						element = today + " " + element;
						if (!DateTime.TryParse(element, out date))
						{
							date = DateTime.Parse(Format(ConvertToDouble(element), format, "HH:mm"));
						}
						isdatetime = true;
					}
					else if (format.Contains("date") && condition.Contains(":") && element != "")
					{
						if (!DateTime.TryParse(element, out date))
						{
							date = DateTime.Parse(Format(ConvertToDouble(element), format, "yyyy/MM/dd HH:mm"));
						}
						isdatetime = true;
					}
					else if (format.Contains("timespan") && condition.Contains(":") && element != "")
					{
						if (element.Contains(":")) 
							timespan = ConvertToTimespan(element, localformat);
						else
							timespan = TimeSpan.Parse(Format(ConvertToDouble(element), format, localformat));
						istimespan = true;
					}
					else
					{
						Value = ConvertToDouble(element);
					}


					// Each operator needs a leading space. An '@' is inserted after every
					// occurrence, working backwards over a snapshot so earlier positions stay
					// valid. Splitting on '@' then gives pieces that each end with their operator,
					// so "5 + 3 *" becomes "5 +" and " 3 *".
					var operators = new[] { " +", " -", " *", " /", " and", " or", " xor", " not" };
					char[] operandseparator = { '@' };
					foreach (string op in operators)
					{
						if (condition.Contains(op))
						{
							var i = 0;
							var confcond = condition;
							while (confcond.Contains(op))
							{
								i = confcond.LastIndexOf(op);
								condition = condition.Insert(i + op.Length, "@");
								confcond = confcond.Substring(0, i);
							}
						}
					}
					operand = condition.Split( operandseparator, StringSplitOptions.RemoveEmptyEntries );
					var log = "";
					// Pieces are applied left to right: each piece's operand is combined with the
					// running value using the operator at its end. For example, element "2" with
					// "5 + 3 *" adds 5 and then multiplies by 3.
					foreach (string operant in operand)
					{
						// For dates and times the piece becomes a TimeSpan. A plain number goes
						// through the numeric Format overload as HH:mm, while a piece with ':'
						// loses only its operator character, so "1:30 +" adds 1 hour 30 minutes.
						if (format.Contains("time") && format != "timespan" && isdatetime != false)
						{
							var hours = 0;
							var minutes = 0;
							string tcondition;
							if (!operant.Contains(":"))
							{
								tcondition = Format(ConvertToDouble(operant), format, "HH:mm");
							}
							else
							{
								tcondition = operant.Substring(0, operant.Length - 1);
							}
							hours = int.Parse(tcondition.Split(':')[0]);
							minutes = int.Parse(tcondition.Split(':')[1]);
							defaultdays = new TimeSpan(hours, minutes, 0);
						}
						else if (format.Contains("date") && isdatetime != false)
						{
							// Date operands read as days:hours[:minutes], so "2:06 +" adds two
							// days and six hours.
							var days = 0;
							var hours = 0;
							var minutes = 0;
							string tcondition;
							if (!operant.Contains(":"))
							{
								tcondition = Format(ConvertToDouble(operant), format, "dd:HH:mm");
							}
							else
							{
								tcondition = operant.Substring(0, operant.Length - 1);
							}
							days = int.Parse(tcondition.Split(':')[0]);
							hours = int.Parse(tcondition.Split(':')[1]);
							if (tcondition.Split(':').Length == 3)
							{
								minutes = int.Parse(tcondition.Split(':')[2]);
							}
							defaultdays = new TimeSpan(days, hours, minutes, 0);
						}
						else if (format == "timespan" && istimespan != false)
						{
							var days = 0;
							var hours = 0;
							var minutes = 0;
							string tcondition;
							if (!operant.Contains(":"))
							{
								tcondition = Format(ConvertToDouble(operant), format, "dd:HH:mm");
							}
							else
							{
								tcondition = operant.Substring(0, operant.Length - 1);
							}
							// Three parts are days:hours:minutes. Two parts mean days:hours under
							// the "days" format and hours:minutes otherwise.
							if (tcondition.Split(':').Length == 3)
							{
								days = int.Parse(tcondition.Split(':')[0]);
								hours = int.Parse(tcondition.Split(':')[1]);
								minutes = int.Parse(tcondition.Split(':')[2]);
							}
							if (tcondition.Split(':').Length == 2)
							{
								if (localformat == "days")
								{
									days = int.Parse(tcondition.Split(':')[0]);
									hours = int.Parse(tcondition.Split(':')[1]);
								}
								else
								{
									hours = int.Parse(tcondition.Split(':')[0]);
									minutes = int.Parse(tcondition.Split(':')[1]);
								}
							}
							defaultdays = new TimeSpan(days, hours, minutes, 0);
						}
						else
						{
							// Plain numbers drop the operator character before conversion.
							Temp = ConvertToDouble(operant.Substring(0, operant.Length - 1));
						}
						// Each operator test looks for its text anywhere in the piece and ignores
						// pieces containing ">>".
						if (operant.Contains("-") && !operant.Contains(">>"))
						{
							if (isdatetime)
							{
								date = date - defaultdays;
							}
							else if (istimespan)
							{
								timespan = timespan - defaultdays;
								// A span never goes below zero through subtraction.
								if (timespan < new TimeSpan(0))
									timespan = new TimeSpan(0);
							}
							else
							{
								Value = Value - Temp;
							}
						}
						if (operant.Contains("+") && !operant.Contains(">>"))
						{
							if (isdatetime)
							{
								date = date + defaultdays;
							}
							else if (istimespan)
							{
								timespan = timespan + defaultdays;
							}
							else
							{
								Value = Value + Temp;
							}
						}
						if (operant.Contains("*") && !operant.Contains(">>"))
						{
							Value = Value * Temp;
						}
						// Division by zero is skipped and leaves the value unchanged.
						if (operant.Contains("/") && !operant.Contains(">>") && Temp != 0.0)
						{
							Value = Value / Temp;
						}
						if (operant.Contains("and") && !operant.Contains(">>"))
						{
							try
							{
								// Bitwise operators need both values to print as whole numbers
								// that fit an int. Otherwise the value stays as it was and the
								// failure text is logged in debug mode.
								Value = (int.Parse(Value.ToString()) & int.Parse(Temp.ToString()));
							}
							catch
							{
								log = "Cannot perform \"and\" operation on " + Value + " with " + Temp;
							}
						}
						// The "xor" exclusion stops an xor piece from also running as "or".
						if (operant.Contains("or") && !operant.Contains("xor") && !operant.Contains(">>"))
						{
							try
							{
								Value = (int.Parse(Value.ToString()) | int.Parse(Temp.ToString()));
							}
							catch
							{
								log = "Cannot perform \"or\" operation on " + Value + " with " + Temp;
							}
						}
						if (operant.Contains("xor") && !operant.Contains(">>"))
						{
							try
							{
								Value = (int.Parse(Value.ToString()) ^ int.Parse(Temp.ToString()));
							}
							catch
							{
								log = "Cannot perform \"xor\" operation on " + Value + " with " + Temp;
							}
						}
						if (operant.Contains("not") && !operant.Contains(">>"))
						{
							try
							{
								// "not" complements the value as a byte, so 5 becomes 250. Values
								// outside 0..255 or with a fraction fail and are logged.
								Value = (byte)~byte.Parse(Value.ToString());
							}
							catch
							{
								log = "Cannot perform \"not\" operation on " + Value;
							}
						}

						// In debug mode the running result is logged after each piece unless
						// Silent is set.
						if( debug && !Silent )
						{
							u.Log("     Calculate " + operant);
							if (log != "")
								u.Log("     !! " + log + " !!");
							if (isdatetime)
								u.Log("     Result = " + Format(date, format, localformat));
							else
								u.Log("     Result = " + Format(Value, format, localformat));
						}
					}
				}
				else
				{
					// In the counting and lookup branch, "text>> pattern" again supplies its own
					// input on the left.
					var operandext = new[] { ">> " };
					var conditionext = condition.Split(operandext, StringSplitOptions.RemoveEmptyEntries);
					operand = new string[1];
					if (type == "string")
					{
						// The first and last characters of the search text are removed, and its
						// occurrences are counted as split parts minus one. For example, "a,b,c"
						// with "\",\" #" gives 2.
						if (condition.Trim().LastIndexOf('#') == condition.Trim().Length - 1)
						{
							operand[0] = conditionext[0].Replace("#", "").Trim();
							if (conditionext.Length > 1)
							{
								operand[0] = conditionext[1].Replace("#", "").Trim();
								element = conditionext[0].Substring(0, conditionext[0].Length);
							}
							operand[0] = operand[0].Substring(1, operand[0].Length - 2);
							var svarcond = element.Split(operand, StringSplitOptions.None);
							Value = svarcond.Length - 1;

							if( debug && !Silent )
							{
								// The placeholders !?double!? and !?single!? are logged as " and
								// '.
								u.Log("     Calculate \"" + operand[0].Replace("!?double!?", "\"").Replace("!?single!?", "'") + "\" # (count)");
								u.Log("     Result = " + Format(Value, format, localformat));
							}
						}
					}
					else
					{
						if (condition.Trim().LastIndexOf('#') == condition.Trim().Length - 1)
						{
							if (conditionext.Length > 1)
							{
								element = conditionext[0].Substring(0, conditionext[0].Length);
							}
							// For other types '#' gives the number of units: characters,
							// space-separated words (empty ones included), sentences, paragraphs,
							// or '|' elements.
							switch (type)
							{
								case "char":
									Value = element.Length;
									break;
								case "word":
									element = element.Replace("|", " ");
									Value = element.Split(' ').Length;
									break;
								case "sentence":
									var separator = new[] { '.', '?', '!', '|' };
									Value = element.Split(separator, StringSplitOptions.RemoveEmptyEntries).Length;
									break;
								case "paragraph":
									separator = new[] { '\n', '\r', '\a' };
									// Two-character line breaks are collapsed to one bell, so each
									// counts as a single break; empty pieces are not counted.
									element = element.Replace("\\a", "##a##")
													.Replace( "\n\r", "\a" )
													.Replace( "\r\n", "\a" );
									Value = element.Split(separator, StringSplitOptions.RemoveEmptyEntries).Length;
									break;
								case "element":
									separator = new[] { '|' };
									Value = element.Split(separator, StringSplitOptions.None).Length;
									break;
							}

							if( debug && !Silent )
							{
								u.Log("     Calculate  # , type=" + type + " ; length");
								u.Log("     Result = " + Format(Value, format, localformat));
							}
						}
					}
					// A trailing '@' finds the first unit containing the search text and "-@" the
					// last; the result is that unit's position, or -1 if none matches.
					if (condition.Trim().LastIndexOf('@') == condition.Trim().Length - 1)
					{
						operand[0] = conditionext[0].Replace("-@", "").Replace("@", "").Trim();
						if (conditionext.Length > 1)
						{
							operand[0] = conditionext[1].Replace("-@", "").Replace("@", "").Trim();
							element = conditionext[0].Substring(0, conditionext[0].Length);
						}
						// The enclosing characters are stripped only when text is left after
						// removing the markers.
						if( operand[0] != "" )
							operand[0] = operand[0].Substring( 1, operand[0].Length - 2 );
						type2 = "@ (index-of)";
						if( condition.Trim().EndsWith( "-@" ) )
							type2 = "-@ (last-index-of)";
						switch (type)
						{
							case "char":
								// For char and the default case the result is a character offset
								// from IndexOf or LastIndexOf.
								Value = element.IndexOf(operand[0]);
								if( type2 == "-@ (last-index-of)" ) 
									Value = element.LastIndexOf(operand[0]);
								break;
							case "word":
								// Words are split on single spaces without dropping empty entries,
								// so consecutive spaces shift word positions.
								element = element.Replace("|", " ");
								var words = element.Split(' ');
							    var j = 0;
							    if( type2 == "@ (index-of)" )
							    {
							        j = 0;
									while( j < words.Length && !words[j].Contains( operand[0] ) ) j++;
									if( j == words.Length)
										j = -1;
							    }
								else
								{
									j = words.Length - 1;
									while( j > -1 ) 
									{
										if( words[j].Contains( operand[0] ) ) break;
										j--;
									}
								}
								Value = j;
								break;
							case "sentence":
								var separator = new[] { '.', '?', '!', '|' };
								var sentences = element.Split(separator, StringSplitOptions.RemoveEmptyEntries);
							  if( type2 == "@ (index-of)" )
							  {
								  j = 0;
								  while( j < sentences.Length && !sentences[j].Contains( operand[0] ) ) j++;
								  if( j == sentences.Length)
									  j = -1;
							  }
							  else
							  {
								  j = sentences.Length - 1;
								  while( j > -1 ) 
								  {
									  if( sentences[j].Contains( operand[0] ) ) break;
									  j--;
								  }
							  }
							  Value = j;
							  break;
							case "paragraph":
								  separator = new[] {'\n', '\r', '\a'};
								  element = element.Replace("\\a", "##a##")
													.Replace( "\n\r", "\a" )
													.Replace( "\r\n", "\a" );					
								  var paragraphs = element.Split(separator, StringSplitOptions.RemoveEmptyEntries);
							  if( type2 == "@ (index-of)" )
							  {
								  // The search text gets the same backslash-a masking as the
								  // paragraphs, so both compare alike.
								  operand[0] = operand[0].Replace("\\a", "##a##" );
								  j = 0;
								  while( j < paragraphs.Length && !paragraphs[j].Contains( operand[0] ) ) j++;
								  if( j == paragraphs.Length)
									  j = -1;
							  }
								else
								{
									operand[0] = operand[0].Replace("\\a", "##a##" );
									j = paragraphs.Length - 1;
									while( j > -1 ) 
									{
										if( paragraphs[j].Contains( operand[0] ) ) break;
										j--;
									}
								}
								Value = j;
								break;
							case "element":
								separator = new[] { '|' };
								// Empty elements are dropped before searching. For example,
								// "red|green|blue" with "\"e\" @" gives 0, and with "\"e\" -@"
								// gives 2.
								var elements = element.Split(separator, StringSplitOptions.RemoveEmptyEntries);
							  if( type2 == "@ (index-of)" )
							  {
								  j = 0;
								  while( j < elements.Length && !elements[j].Contains( operand[0] ) ) j++;
								  if( j == elements.Length)
									  j = -1;
							  }
							  else
							  {
								  j = elements.Length - 1;
								  while( j > -1 ) 
								  {
									  if( elements[j].Contains( operand[0] ) ) break;
									  j--;
								  }
							  }
							  Value = j;
							  break;
							default:
								Value = element.IndexOf(operand[0]);
								if( type2 == "-@ (last-index-of)" ) 
									Value = element.LastIndexOf(operand[0]);
							  break;
						}
						if( debug && !Silent )
						{
							u.Log("     Calculate \"" + operand[0].Replace("!?double!?", "\"").Replace("!?single!?", "'") + "\" " + type2);
							u.Log("     Result = " + Format(Value, format, localformat));
						}
					}
				}
			}
			else
			{
				// With no condition, element is only read as a number and formatted.
				Value = ConvertToDouble(element);
			}
			// The output uses whichever kind the start value was read as: date, span or number.
			if (format != "productiondate")
			{
				if (isdatetime)
				{
					sResult = Format(date, format, localformat);
				}
				else
				{
					if (istimespan)
						sResult = Format( timespan, format, localformat );
					else
						sResult = Format( Value, format, localformat );
				}
			}
		    return sResult;
		}
		/// <summary>
		/// Encodes a DateTime as a number string. vba gives the OLE Automation day number, where
		/// 1900-01-01 is 2; unix gives seconds and java milliseconds since 1970-01-01; ticks gives
		/// the raw tick count. Any other format gives an empty string.
		/// </summary>
		private string DateTimeNumber( DateTime time, string format )
		{
			var sResult = "";
			var datetimespan = time.Ticks;
			// This is the tick count of 1970-01-01 00:00. A tick is 100 ns, so dividing the
			// difference by 10,000,000 gives seconds and by 10,000 gives milliseconds.
			var unixspan = (long)621355968000000000 ;
			switch (format)
			{
				case "vba":
				  // Adding two days makes 1900-01-01 day 2, so 1900-01-03 gives 4; only whole days
				  // are kept.
				  var span = time - new DateTime(1900, 1, 1) + TimeSpan.FromDays(2);
				  sResult = span.Days.ToString();
				  break;
				case "unix":
				  var unix = ( datetimespan - unixspan ) / 10000000;
				  sResult = unix.ToString();
				  break;
				case "java":
				  sResult = ( ( datetimespan - unixspan ) / 10000 ).ToString();
				  break;
				case "ticks":
				  sResult = datetimespan.ToString();
				  break;
			}
			return sResult;
		}
		/// <summary>
		/// Formats a DateTime with a custom .NET pattern, or with one of the numeric encodings from
		/// DateTimeNumber.
		/// </summary>
		private string Format(DateTime time, string format, string datetimeformat)
		{
			var sResult = "";
			var utc = format.Contains("utc");
			format = format.Replace("utc","");
			// Any format containing "utc" first shifts the time back by timeoffset.
			if (utc) time = time.Add(-timeoffset);
			if (datetimeformat != "vba" && datetimeformat != "unix" && datetimeformat != "java" && datetimeformat != "ticks")
			{
				sResult = time.ToString(datetimeformat);
			}
			else
			{
				sResult = DateTimeNumber(time, datetimeformat);
			}
			return sResult;
		}
		/// <summary>
		/// Renders a span as "days:hours:minutes" or "hours:minutes" without zero padding, so 1 day
		/// 2 h 5 min gives "1:2:5" under "days". The "hours" form leaves out the days, and any
		/// other format name gives an empty string.
		/// </summary>
		private string Format(TimeSpan time, string format, string timespanformat)
		{
			var sResult = "";
			var ldays = time.Days;
			var lhours = time.Hours;
			var lminutes = time.Minutes;
			if (timespanformat == "days")
			{
				sResult = ldays + ":" + lhours + ":" + lminutes;
			}
			if (timespanformat == "hours")
			{
				sResult = lhours + ":" + lminutes;
			}
			return sResult;
		}
	}
}
