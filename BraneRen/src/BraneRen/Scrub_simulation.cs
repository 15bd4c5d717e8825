/*
 * Resolves named element references to text and uses those values to drive loops, modify
 * conditions and composed output. ExpandElement is the shared lookup: it searches several property
 * containers by reflection, then a table of fixed names, and returns the name itself when nothing
 * matches, which EvaluateEach and EvaluateModify use to spot unknown names. EvaluateEach expands a
 * '|'-separated source element and writes the item at a given index into a writable target chosen
 * by its prefix, returning false once the index passes the list or a limit. PreConditionals strips
 * option keywords from a bracketed argument and hides escaped characters as placeholder tokens,
 * which EvaluateModify turns back into characters before comparing element values. Compose splits
 * a quoted template and swaps each piece that is an element name, or a braced single/multi/regex
 * spec, for its value.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using FENRIREL.Common;
using FENRIREL.Common.Extentions;

namespace BraneRen
{
    // support class

    partial class Scrub
    {

        /// <summary>
        /// Parses a clause of the form each "target" in "source", expands the source to a
        /// '|'-separated list and assigns item number index to the target. Returns false when the
        /// source is not an element, the target is not writable, or index is past the list or past
        /// max. For example with source value a|b|c and max 5, index 0, 1 and 2 assign a, b and c
        /// and index 3 returns false; with max 1, index 2 already returns false.
        /// </summary>
        private bool EvaluateEach(string conditional, int index, int max, bool debug)
        {
            // result starts true; an unknown source clears it, and then the whole assignment block
            // is skipped.
            bool result = true;
            // Once b is set every later search stage is skipped, so a name that matches an earlier
            // container is never looked up in a later one.
            bool b = false;                                // match flag  must be set at the end of either condition
            //Quote fix in condition
            conditional = conditional.Replace("'", "\"");
            // Single quotes were turned into double quotes first, so both quoting styles reach
            // these patterns. The first pattern captures the quoted text right after each, which
            // is the target name; the second captures the quoted text after in, which is the
            // source element. For each "index_x" in 'detail_y' the target is index_x and the
            // source detail_y.
            string varname = IndicesAndRegexOperations(conditional, "each\\s\"([^\"\\\\]*(?:\\.[^\"\\\\]*)*)\"+\\s*", "", eType.type_regex, eMode.mode_substring);
            string varcontent = IndicesAndRegexOperations(conditional, "each\\s.+?\\sin\\s\"([^\"\\\\]*(?:\\.[^\"\\\\]*)*)\"", "", eType.type_regex, eMode.mode_substring);
            string expanded = ExpandElement(varcontent);
            // An empty expansion means a known element with no value; it is not an error and only
            // logs a warning when debugging.
            if (expanded == "" && debug == true) Log.LogLine(Log.Lvl.Debug, "     warning: empty " + varcontent, true, Log.OutputType.All);
            // ExpandElement hands back an unknown name unchanged, so equality here means the
            // source is not an element. This also catches an empty source name, since both sides
            // are then empty.
            if (expanded == varcontent)
            {
                Log.LogLine(Log.Lvl.Error, varcontent + " not permitted!", true, Log.OutputType.All);
                result = false;
            }


            // operation for each loop
            string[] items = expanded.Split('|');
            if (result == true)
            {
                // index is zero-based and must be below the item count and no greater than max.
                // Split always yields at least one item, so an empty expansion still gives one
                // empty item at index 0.
                if (index < items.Length && index <= max)
                {
                    result = true;
                    // 1 index
                    if (!b)
                    {
                        // Stage 1: properties of m_index that carry the TempElement attribute are
                        // writable as index_ followed by the property name. The inner break only
                        // leaves the attribute loop; the check on b below leaves the property
                        // loop.
                        foreach (PropertyInfo info in m_index.GetType().GetProperties())
                        {
                            foreach (Object obj_attribute in info.GetPublicCustomAttributes(false))
                            {
                                if (obj_attribute is TempElement)
                                {
                                    if ("index_" + info.Name == varname)
                                    {
                                        info.SetValue(m_index, items[index], null);
                                        b = true;
                                        break;
                                    }
                                }
                            }
                            if (b) break;
                        }
                    }

                    // 2 detail
                    if (!b)
                    {
                        // Stage 2: detail properties accept both the bare property name and the
                        // detail_ prefix, unlike the other stages, which require a prefix.
                        foreach (PropertyInfo info in m_detail.GetType().GetProperties())
                        {
                            foreach (Object obj_attribute in info.GetPublicCustomAttributes(false))
                            {
                                if (obj_attribute is TempElement)
                                {
                                    if (info.Name == varname || "detail_" + info.Name == varname)
                                    {
                                        info.SetValue(m_detail, items[index], null);
                                        b = true;
                                        break;
                                    }
                                }
                            }
                            if (b) break;
                        }
                    }

                    // 3 subdetail
                    if (!b)
                    {
                        // Stage 3: subdetail properties marked TempElement are writable only with
                        // the subdetail_ prefix.
                        foreach (PropertyInfo info in m_subdetail.GetType().GetProperties())
                        {
                            foreach (Object obj_attribute in info.GetPublicCustomAttributes(false))
                            {
                                if (obj_attribute is TempElement)
                                {
                                    if ("subdetail_" + info.Name == varname)
                                    {
                                        info.SetValue(m_subdetail, items[index], null);
                                        b = true;
                                        break;
                                    }
                                }
                            }
                            if (b) break;
                        }
                    }

                    // 4 global vars
                    if (!b)
                    {
                        // Global targets need no TempElement attribute: any public property of
                        // RW_GlobalElements whose name matches global_ plus the property name is
                        // set on ChannelToUpdate.Globals.
                        foreach (PropertyInfo info in typeof(RW_GlobalElements).GetProperties())
                        {
                            if ("global_" + info.Name == varname)
                            {
                                info.SetValue(ChannelToUpdate.Globals, items[index], null);
                                b = true;
                                break;
                            }
                        }
                    }

                    // 5 mdb vars
                    if (!b)
                    {
                        // Candidates come from the IMdbElements<string> interface and must carry
                        // TempElement there, but the value is written through the property of the
                        // same name on the runtime type of PostProcess.mdbscrub.mdb.
                        foreach (PropertyInfo info in typeof(IMdbElements<string>).GetProperties())
                        {
                            foreach (Object obj_attribute in info.GetPublicCustomAttributes(false))
                            {
                                if (obj_attribute is TempElement)
                                {
                                    if ("mdb_" + info.Name == varname)
                                    {
                                        PostProcess.mdbscrub.mdb.GetType().GetProperty(info.Name).SetValue(PostProcess.mdbscrub.mdb, items[index], null);
                                        b = true;
                                        break;
                                    }
                                }
                            }
                            if (b) break;
                        }
                    }

                    // 6 special cases
                    if (!b)
                    {
                        // Two targets are not properties of any container and are handled by name.
                        // Any other name that reaches this switch is rejected, so result turns
                        // false even though index was in range.
                        switch (varname)
                        {
                            case "index_variable_element":
                                ChannelToUpdate.VariableElement = items[index];
                                break;
                            case "mdb_variable_element":
                                PostProcess.mdbscrub.MdbVariableElement = items[index];
                                break;
                            default: result = false; Log.LogLine(Log.Lvl.Error, varname + " not permitted!", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "Loop condition: " + false, true, Log.OutputType.All);
                                break;
                        }
                    }

                    // The assigned value is logged only for a successful assignment, never after
                    // the rejection above.
                    if (result && debug)
                    {
                        Log.LogLine(Log.Lvl.Debug, "     " + varname + " = " + items[index], true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Debug, "     Loop condition: " + true, true, Log.OutputType.All);
                    }

                }
                else
                {
                    // Running out of items or passing max is the normal end of a loop and is only
                    // logged when debugging, unlike the error logged for an unknown name.
                    result = false;
                    if (debug) Log.LogLine(Log.Lvl.Debug, "no more elementvalues in " + varcontent, true, Log.OutputType.All);
                }
            }

            return result;
        }

        // pre modification routine to determine whether a consitutional element should be modified
        private string PreConditionals(string argument)
        {
            // Returns the bare condition from an argument. Escaped characters are swapped for
            // placeholder tokens first; then, when both '(' and ')' are present, the text after
            // the first '(' is kept and every option keyword is removed, leaving the comparison.
            // Without brackets the result is an empty string.
            string result = "";
            // EvaluateModify restores !??!, !?single!?, !?double!?, !?curll!?, !?curver!? and
            // !?curvel!? to their characters when it builds the comparison value. Escaped brackets
            // must be hidden before the '(' and ')' checks below, or they would be taken as the
            // argument's own brackets.
            if (argument.Contains("\\)")) argument = argument.Replace("\\)", "!?curver!?");
            if (argument.Contains("\\(")) argument = argument.Replace("\\(", "!?curvel!?");
            if (argument.Contains("\\|")) argument = argument.Replace("\\|", "!??!");
            if (argument.Contains("\\{")) argument = argument.Replace("\\{", "!?curll!?");
            if (argument.Contains("\\\"")) argument = argument.Replace("\\\"", "!?double!?");   // We need this to be able to enclose parameters with string's
            if (argument.Contains("\\'")) argument = argument.Replace("\\'", "!?single!?");

            if (argument.Contains("(") && argument.Contains(")"))
            {
                // Splitting on '(' keeps only the text between the first and second '('. Closing
                // brackets and the notnull, null and anycase keywords are then deleted; notnull
                // goes before null, so removing null cannot leave a stray not behind. Example:
                // (debug max=3 ~ 'abc') gives debug max=3 ~ 'abc' here.
                result = argument.Split(new char[] { '(' })[1].Replace(")", "").Replace("notnull", "").Replace("null", "").Replace("anycase", "").Trim();
                // Each mode_remove pass deletes one kind of option: debug with optional dotted
                // numbers, then quoted tags, separator, link and target values, then unquoted
                // format, max, type, style, scope and span values. Continuing the example, debug
                // max=3 ~ 'abc' becomes max=3 ~ 'abc' and then ~ 'abc'.
                result = IndicesAndRegexOperations(result, "(debug(?:\\.\\d+)*\\s*)", "", eType.type_regex, eMode.mode_remove);
                result = IndicesAndRegexOperations(result, "(?:tags|separator|link|target)=(?:\"[^\"\\\\]*(?:\\.[^\"\\\\]*)*\")+\\s*", "", eType.type_regex, eMode.mode_remove);
                result = IndicesAndRegexOperations(result, "(?:format|max|type|style|scope|span)=\\S+\\s*", "", eType.type_regex, eMode.mode_remove);
                // These passes remove removeduplicates with an optional value, keepfirst or
                // keeplast, sort pairs such as ascending,integer, timezone settings and quoted
                // pattern options.
                result = IndicesAndRegexOperations(result, "(?:removeduplicates)(?:=\\S+)*\\s*", "", eType.type_regex, eMode.mode_remove);
                result = IndicesAndRegexOperations(result, "(keepfirst|keeplast)*\\s*", "", eType.type_regex, eMode.mode_remove);
                result = IndicesAndRegexOperations(result, "(?:ascending|descending),(?:string|integer|datetime)", "", eType.type_regex, eMode.mode_remove);
                result = IndicesAndRegexOperations(result, "(\"*?timezone=.+\"*?)\\s*", "", eType.type_regex, eMode.mode_remove);
                result = IndicesAndRegexOperations(result, "(pattern=\".+?(?:\"\".+?)*\")", "", eType.type_regex, eMode.mode_remove);
            }
            // The final trim drops spaces left between removed options, so the example ends as ~
            // 'abc'.
            return result.Trim();
        }

        /// <summary>
        /// 
        /// routine to determine whether a consitutional element should be modified. Scan most inner loop first
        /// All elements can be searched...input formatting
        /// **** warning only works if type = element or condition is relational ***
        /// </summary>
        public bool EvaluateModify(string elementname, string argument, bool debug)
        {
            // Decides whether a modify step applies. An empty argument always applies. Otherwise
            // the argument is split on both quote characters: three pieces mean operator 'value'
            // tested against the current element, five pieces mean 'element' operator 'value'. The
            // element may hold several '|'-separated items, and the result is true if any one item
            // passes; a not in the operator then inverts that.
            bool result = false;
            //default execute when no condition
            if (argument == "") result = true;
            if (result == false)
            {
                // include support for replace statement translation
                bool lastisquote = (argument.LastIndexOf("'") == argument.Length - 1 ? true : false);   // set info if replace element / form start with quote 


                string s_data = "";
                string s_value = "";
                string s_operator = "";

                // Example: ~ 'abc' splits into "~ ", "abc" and an empty piece; 'detail_x' = 'abc'
                // splits into five pieces with detail_x and abc at positions 1 and 3. Any other
                // count leaves data, operator and value empty, so the loop below compares an empty
                // item with an empty value under the default = test.
                string[] s = argument.Split(new char[] { '\'', '"' });
                if (s.Length == 3)                                                              //match -> <element match 'value' >
                {
                    // The three-piece form tests the element this step works on. Its name is
                    // lowercased and trimmed before lookup, and a name that doesn't resolve gives
                    // empty data rather than the name itself.
                    s_data = ExpandElement(elementname.ToLower().Trim());
                    if (s_data == elementname.ToLower().Trim()) s_data = "";
                    s_operator = s[0];
                    // With a trailing quote the value must itself be an element: an unknown name
                    // yields an empty value, so 'abc' is compared with empty text unless abc
                    // resolves as an element.
                    if (lastisquote)
                    {
                        s_value = ExpandElement(s[1].ToLower().Trim());                                   // get replacewith element
                        if (s_value == s[1].ToLower().Trim()) s_value = "";               // no replacewith
                    }
                    else
                        s_value = s[1];
                }

                if (s.Length == 5)                                                              //replace -> <element replace '' with ':'>
                {
                    // The five-piece form takes the element from the first quoted piece and
                    // expands it as written, without the lowercasing and trimming used in the
                    // three-piece form.
                    s_data = ExpandElement(s[1]);                                             // get replace element
                    if (s_data == s[1]) s_data = "";                            // no replace data
                    s_operator = s[2];
                    if (lastisquote)
                    {
                        s_value = ExpandElement(s[3].ToLower().Trim());                                   // get replacewith element
                        if (s_value == s[3].ToLower().Trim()) s_value = "";               // no replacewith
                    }
                    else
                        s_value = s[3];
                }

                // Placeholder tokens, including those written by PreConditionals, are turned back
                // into their characters. Only the value is restored; the element data is compared
                // as it was expanded.
                s_value = s_value.Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t").Replace("!?curver!?", ")").Replace("!?curvel!?", "(");
                // The operator is found by substring tests in this order, and each later hit
                // overwrites an earlier one, so ~~ wins over ~, >= over > and <= over <. With none
                // of them present the test stays =. For example >= contains >, so modifyfactor is
                // first set to > and then to >=.
                string modifyfactor = "=";
                if (s_operator.Contains("~")) modifyfactor = "~";
                if (s_operator.Contains("~~")) modifyfactor = "~~";
                if (s_operator.Contains("==")) modifyfactor = "==";
                if (s_operator.Contains(">")) modifyfactor = ">";
                if (s_operator.Contains(">=")) modifyfactor = ">=";
                if (s_operator.Contains("<")) modifyfactor = "<";
                if (s_operator.Contains("<=")) modifyfactor = "<=";
                string modifyNotFactor = "";
                // not anywhere in the operator text, as in not = or not~, flips the final result
                // after every item has been tested.
                if (s_operator.Contains("not")) modifyNotFactor = "not";

                // Leading and trailing '|' are dropped before splitting, so |drama|comedy| gives
                // two items. Empty data still gives one empty item, so the switch runs at least
                // once.
                string[] sp = s_data.Trim(new char[] { '|' }).Split(new char[] { '|' });

                foreach (string n in sp)
                {
                    // result is only ever set to true inside the loop, so it ends true if any item
                    // passes. For = with items drama and comedy and value Comedy, the lowercased
                    // comparison of the second item sets it.
                    switch (modifyfactor)
                    {
                        // = and ~ lowercase both sides before calling Utils.Match, while == and ~~
                        // pass them unchanged with the exact modes; the mode strings are full,
                        // full exact, contains and contains exact.
                        case "=":
                            if (Utils.Match(n.ToLower(), s_value.ToLower(), "full"))
                                result = true;
                            // Debug lines are written for every item tested, and only while Silent
                            // is false.
                            if (debug && !Silent)
                            {
                                Log.LogLine(Log.Lvl.Debug, "     evaluation condition:", true, Log.OutputType.All);
                                if (n != "") Log.LogLine(Log.Lvl.Debug, "     " + n, true, Log.OutputType.All);
                                else Log.LogLine(Log.Lvl.Debug, "     Element: has no data", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     " + modifyfactor + " (equals) " + s_value, true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     Result = " + result, true, Log.OutputType.All);
                            }
                            break;
                        case "==":
                            if (Utils.Match(n, s_value, "full exact"))
                                result = true;
                            if (debug && !Silent)
                            {
                                Log.LogLine(Log.Lvl.Debug, "     evaluation condition:", true, Log.OutputType.All);
                                if (n != "") Log.LogLine(Log.Lvl.Debug, "     " + n, true, Log.OutputType.All);
                                else Log.LogLine(Log.Lvl.Debug, "     Element: has no data", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     " + modifyfactor + " (equals exact) " + s_value, true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     Result = " + result, true, Log.OutputType.All);
                            }
                            break;
                        case "~":
                            if (Utils.Match(n.ToLower(), s_value.ToLower(), "contains"))
                                result = true;
                            if (debug && !Silent)
                            {
                                Log.LogLine(Log.Lvl.Debug, "     evaluation condition:", true, Log.OutputType.All);
                                if (n != "") Log.LogLine(Log.Lvl.Debug, "     " + n, true, Log.OutputType.All);
                                else Log.LogLine(Log.Lvl.Debug, "     Element: has no data", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     " + modifyfactor + " (contains) " + s_value, true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     Result = " + result, true, Log.OutputType.All);
                            }
                            break;
                        case "~~":
                            if (Utils.Match(n, s_value, "contains exact"))
                                result = true;
                            if (debug && !Silent)
                            {
                                Log.LogLine(Log.Lvl.Debug, "     evaluation condition:", true, Log.OutputType.All);
                                if (n != "") Log.LogLine(Log.Lvl.Debug, "     " + n, true, Log.OutputType.All);
                                else Log.LogLine(Log.Lvl.Debug, "     Element: has no data", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     " + modifyfactor + " (contains exact) " + s_value, true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     Result = " + result, true, Log.OutputType.All);
                            }
                            break;
                        // The four relational cases convert both sides with Utils.ConvertToDouble
                        // and compare the numbers; the debug output shows both the raw text and
                        // the converted number.
                        case ">":
                            if (Utils.ConvertToDouble(n) > Utils.ConvertToDouble(s_value))
                                result = true;
                            if (debug && !Silent)
                            {
                                Log.LogLine(Log.Lvl.Debug, "     evaluation condition:", true, Log.OutputType.All);
                                if (n != "")
                                {
                                    Log.LogLine(Log.Lvl.Debug, "     " + n, true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "     Converted to number: " + Utils.ConvertToDouble(n), true, Log.OutputType.All);
                                }
                                else Log.LogLine(Log.Lvl.Debug, "     Element: has no data", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     " + modifyfactor + " (more than)           " + s_value, true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     " + modifyfactor + " (Converted to number) " + Utils.ConvertToDouble(s_value), true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     Result = " + result, true, Log.OutputType.All);
                            }
                            break;
                        case ">=":
                            if (Utils.ConvertToDouble(n) >= Utils.ConvertToDouble(s_value))
                                result = true;
                            if (debug && !Silent)
                            {
                                Log.LogLine(Log.Lvl.Debug, "     evaluation condition:", true, Log.OutputType.All);
                                if (n != "")
                                {
                                    Log.LogLine(Log.Lvl.Debug, "     " + n, true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "     Converted to number: " + Utils.ConvertToDouble(n), true, Log.OutputType.All);
                                }
                                else Log.LogLine(Log.Lvl.Debug, "     Element: has no data", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     " + modifyfactor + " (more or equal than)  " + s_value, true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     " + modifyfactor + " (Converted to number) " + Utils.ConvertToDouble(s_value), true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     Result = " + result, true, Log.OutputType.All);
                            }
                            break;
                        case "<":
                            if (Utils.ConvertToDouble(n) < Utils.ConvertToDouble(s_value))
                                result = true;
                            if (debug && !Silent)
                            {
                                Log.LogLine(Log.Lvl.Debug, "     evaluation condition:", true, Log.OutputType.All);
                                if (n != "")
                                {
                                    Log.LogLine(Log.Lvl.Debug, "     " + n, true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "     Converted to number: " + Utils.ConvertToDouble(n), true, Log.OutputType.All);
                                }
                                else Log.LogLine(Log.Lvl.Debug, "     Element: has no data", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     " + modifyfactor + " (less than)           " + s_value, true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     " + modifyfactor + " (Converted to number) " + Utils.ConvertToDouble(s_value), true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     Result = " + result, true, Log.OutputType.All);
                            }
                            break;
                        case "<=":
                            if (Utils.ConvertToDouble(n) <= Utils.ConvertToDouble(s_value))
                                result = true;
                            if (debug && !Silent)
                            {
                                Log.LogLine(Log.Lvl.Debug, "     evaluation condition:", true, Log.OutputType.All);
                                if (n != "")
                                {
                                    Log.LogLine(Log.Lvl.Debug, "     " + n, true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "     Converted to number: " + Utils.ConvertToDouble(n), true, Log.OutputType.All);
                                }
                                else Log.LogLine(Log.Lvl.Debug, "     Element: has no data", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     " + modifyfactor + " (less or equal than ) " + s_value, true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     " + modifyfactor + " (Converted to number) " + Utils.ConvertToDouble(s_value), true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "     Result = " + result, true, Log.OutputType.All);
                            }
                            break;
                    }
                }

                // set not output
                if (modifyNotFactor == "not")
                {
                    // Inversion applies to the combined result of all items, so not = with items
                    // drama and comedy and value comedy gives false.
                    result = !result;
                    if (debug && !Silent)
                    {
                        Log.LogLine(Log.Lvl.Debug, "    'not' condition : " + "Result = " + result, true, Log.OutputType.All);
                    }
                }

            }
            // A failed condition is reported once, after any inversion, and only when debugging
            // and not silent.
            if ((result == false) && (debug == true && Silent == false)) Log.LogLine(Log.Lvl.Debug, "     Operation modify not applied!", true, Log.OutputType.All);
            return result;
        }



        /// <summary>
        /// Looks a name up and returns its value as text. Stages run in a fixed order and the first
        /// match wins: index_, bare detail and subdetail_ properties; previous_ values from the
        /// three m_ containers; global_ and mdb_ properties; then a table of fixed names. A known
        /// element with an empty value returns empty text, while an unknown name returns the name
        /// unchanged, which callers compare against to tell the two apart.
        /// </summary>
        public string ExpandElement(string name)
        {
            string result = "";
            // matched stops every later stage as soon as one stage has produced a value, even an
            // empty one.
            bool matched = false;

            // 1 index
            if (!matched)
            {
                // These reads cover every public property of index, detail and subdetail, without
                // the TempElement check that EvaluateEach applies to its targets.
                foreach (PropertyInfo info in index.GetType().GetProperties())
                {
                    if (name.Equals("index_" + info.Name))
                    {
                        result = info.GetValue(index, null).ToString();
                        matched = true;
                        break;
                    }
                }
            }

            // 2 detail
            if (!matched)
            {
                // Detail properties are matched by bare name here; the detail_ prefix is not
                // accepted in this stage.
                foreach (PropertyInfo info in detail.GetType().GetProperties())
                {
                    if (name.Equals(info.Name))
                    {
                        result = info.GetValue(detail, null).ToString();
                        matched = true;
                        break;
                    }
                }
            }

            // 3 subdetail
            if (!matched)
            {
                foreach (PropertyInfo info in subdetail.GetType().GetProperties())
                {
                    if (name.Equals("subdetail_" + info.Name))
                    {
                        result = info.GetValue(subdetail, null).ToString();
                        matched = true;
                        break;
                    }
                }
            }


            // 4 index previous
            if (!matched)
            {
                // previous_ names are accepted only for properties marked EnablePrevious, and the
                // value comes from get_previous with the full prefixed name. A property without
                // the attribute sets nothing, so the name falls through to later stages.
                foreach (PropertyInfo info in m_index.GetType().GetProperties())
                {
                    if (name.Equals("previous_index_" + info.Name))
                    {
                        foreach (Object obj_attribute in info.GetPublicCustomAttributes(false))
                        {
                            if (obj_attribute is EnablePrevious)
                            {
                                m_index.get_previous("previous_index_" + info.Name, out result);
                                matched = true;
                                break;
                            }
                        }
                    }
                    if (matched) break;
                }
            }

            // 5 detail previous
            if (!matched)
            {
                foreach (PropertyInfo info in m_detail.GetType().GetProperties())
                {
                    // Both previous_ and previous_detail_ forms of a name are accepted, but
                    // get_previous is always asked for the previous_detail_ form.
                    if (name.Equals("previous_" + info.Name) || name.Equals("previous_detail_" + info.Name))
                    {
                        foreach (Object obj_attribute in info.GetPublicCustomAttributes(false))
                        {
                            if (obj_attribute is EnablePrevious)
                            {
                                m_detail.get_previous("previous_detail_" + info.Name, out result);
                                matched = true;
                                break;
                            }
                        }
                    }
                    if (matched) break;
                }
            }

            // 6 subdetail previous
            if (!matched)
            {
                foreach (PropertyInfo info in m_subdetail.GetType().GetProperties())
                {
                    if (name.Equals("previous_subdetail_" + info.Name))
                    {
                        foreach (Object obj_attribute in info.GetPublicCustomAttributes(false))
                        {
                            if (obj_attribute is EnablePrevious)
                            {
                                m_subdetail.get_previous("previous_subdetail_" + info.Name, out result);
                                matched = true;
                                break;
                            }
                        }
                    }
                    if (matched) break;
                }
            }

            // 7 global vars
            if (!matched)
            {
                // Global values are read from ChannelToUpdate.Globals, with property names taken
                // from the RW_GlobalElements type.
                foreach (PropertyInfo info in typeof(RW_GlobalElements).GetProperties())
                {
                    if (name.Equals("global_" + info.Name))
                    {
                        result = info.GetValue(ChannelToUpdate.Globals, null).ToString();
                        matched = true;
                        break;
                    }
                }
            }

            // 8 mdb vars
            if (!matched && PostProcess.mdbscrub != null && PostProcess.mdbscrub.mdb != null)
            {
                // This stage is skipped when PostProcess.mdbscrub or its mdb is null, so mdb_
                // names then fall through to the fixed-name table. The property list comes from
                // IMdbElements<string>, but the value is read from the same-named property of the
                // runtime object.
                foreach (PropertyInfo info in typeof(IMdbElements<string>).GetProperties())
                {
                    if (name.Equals("mdb_" + info.Name))
                    {
                        result = PostProcess.mdbscrub.mdb.GetType().GetProperty(info.Name).GetValue(PostProcess.mdbscrub.mdb, null).ToString();
                        matched = true;
                        break;
                    }
                }
            }

            // 9 special cases
            if (!matched)
            {
                // Fixed names reached only when no reflective stage matched, so an index_ name
                // here is used only if index has no property by that name. config_ names read the
                // channel being processed or program settings, and reading index_start,
                // index_stop, start or stop also sets m_istime.
                switch (name)
                {
                    // 0 config vars
                    case "config_site_id":
                        result = m_channeltoupdate.Channel.SiteId;
                        matched = true;
                        break;
                    case "config_xmltv_id":
                        result = m_channeltoupdate.Channel.XmltvId;
                        matched = true;
                        break;
                    case "config_display_name":
                        result = m_channeltoupdate.Channel.Name;
                        matched = true;
                        break;
                    case "config_site_channel":
                        result = m_channeltoupdate.Channel.SiteChannel;
                        matched = true;
                        break;
                    case "config_timespan_days":
                        // The timespan setting is an integer and is returned as its decimal text.
                        int ts = Program.settings.Timespan;
                        result = ts.ToString();
                        matched = true;
                        break;
                    case "config_credentials_user":
                        result = m_channeltoupdate.User;
                        matched = true;
                        break;
                    case "config_credentials_password":
                        result = m_channeltoupdate.Password;
                        matched = true;
                        break;

                    // 1 index container

                    case "index_showsplit":
                        result = IndexShowsplit;
                        matched = true;
                        break;
                    // StartPageClass.UrlShow  =  xml>config>site>channels>channel>url_index>showsplit>urlshow
                    case "index_urlshow":
                        result = UrlShow;
                        matched = true;
                        break;
                    // StartPageClass.UrlIndex ... xml>config>site>channels>channel>url_index>urlsub
                    case "index_urlsubdetail":
                        result = IndexUrlSub;
                        matched = true;
                        break;
                    case "index_urlchannellogo":
                        result = UrlChannelLogo;
                        matched = true;
                        break;
                    case "index_date":
                        result = Date;
                        matched = true;
                        break;          // also in detail !!
                    case "index_start":
                        m_istime = true;
                        result = Start;
                        matched = true;
                        break;         // also in subdetail and in detail
                    case "index_stop":
                        m_istime = true;
                        result = Stop;
                        matched = true;
                        break;         // also in subdetail and in detail
                    case "index_duration":
                        result = Duration;
                        matched = true;
                        break;
                    case "index_site_id":
                        result = IndexSiteId;
                        matched = true;
                        break;
                    case "index_site_channel":
                        result = IndexSiteChannel;
                        matched = true;
                        break;
                    case "index_variable_element":
                        // A null variable element is returned as empty text, so the name counts as
                        // known but empty.
                        result = ChannelToUpdate.VariableElement != null ? ChannelToUpdate.VariableElement : "";
                        matched = true;
                        break;

                    // 3 subdetail container

                    case "url_index":
                        result = UrlIndex;
                        matched = true;
                        break;

                    // 4 index container and detail (properties with previous attribute)
                    case "previous_start":
                        // These unprefixed previous_ names land here only when stage 5 found no
                        // detail property of that name marked EnablePrevious.
                        result = PreviousStart;
                        matched = true;
                        break;
                    case "previous_stop":
                        result = PreviousStop;
                        matched = true;
                        break;
                    case "previous_duration":
                        result = PreviousDuration;
                        matched = true;
                        break;

                    // unprefixed index,detail and subdetail container (if available)
                    case "start":
                        // Bare start, stop and duration land here only when detail has no property
                        // of that name, since stage 2 matches bare detail names first.
                        m_istime = true;
                        result = StartAlternative;
                        matched = true;
                        break;   //index detail subdetail
                    case "stop":
                        m_istime = true;
                        result = StopAlternative;
                        matched = true;
                        break;   //index detail subdetail
                    case "duration":
                        result = DurationAlternative;
                        matched = true;
                        break;                                                  // index
                    case "urlsubdetail":
                        result = UrlSub;
                        matched = true;
                        break;                                                      // subdetail

                    //***
                    //*** sort container
                    //***
                    case "sort_by":
                        result = Sort_By;
                        matched = true;
                        break;

                    // 9 mdb vars
                    case "x_title":
                        // x_, url_primarysearch and url_mdb_ names read members of
                        // PostProcess.mdbscrub directly, not through the mdb property list.
                        result = PostProcess.mdbscrub.XTitle;
                        matched = true;
                        break;
                    case "x_subtitle":
                        result = PostProcess.mdbscrub.XSubTitle;
                        matched = true;
                        break;
                    case "x_productiondate":
                        result = PostProcess.mdbscrub.XProductionDate;
                        matched = true;
                        break;
                    case "x_actor":
                        result = PostProcess.mdbscrub.XActor;
                        matched = true;
                        break;
                    case "x_director":
                        result = PostProcess.mdbscrub.XDirector;
                        matched = true;
                        break;
                    case "url_primarysearch":
                        result = PostProcess.mdbscrub.UrlPrimary;
                        matched = true;
                        break;
                    case "url_mdb_p1":
                        result = PostProcess.mdbscrub.UrlP1;
                        matched = true;
                        break;
                    case "url_mdb_p2":
                        result = PostProcess.mdbscrub.UrlP2;
                        matched = true;
                        break;
                    case "url_mdb_p3":
                        result = PostProcess.mdbscrub.UrlP3;
                        matched = true;
                        break;
                    case "url_mdb_p4":
                        result = PostProcess.mdbscrub.UrlP4;
                        matched = true;
                        break;
                    case "url_mdb_p5":
                        result = PostProcess.mdbscrub.UrlP5;
                        matched = true;
                        break;
                    case "url_mdb_p6":
                        result = PostProcess.mdbscrub.UrlP6;
                        matched = true;
                        break;
                    case "show_id":
                    case "mdb_show_id":
                        // When ShowIds is set, the entry at position MdbRun is returned; otherwise
                        // the single ShowId is used. show_id and mdb_show_id share this branch.
                        if (PostProcess.mdbscrub.ShowIds != null) result = PostProcess.mdbscrub.ShowIds[PostProcess.mdbscrub.MdbRun]; else result = PostProcess.mdbscrub.ShowId;
                        matched = true;
                        break;
                    case "mdb_variable_element":
                        result = PostProcess.mdbscrub.MdbVariableElement;
                        matched = true;
                        break;

                    // 11 internal element now
                    case "now":
                        // now, urldate and showdate return DateTime tick counts, in 100-nanosecond
                        // units, as decimal text rather than formatted dates.
                        result = DateTime.Now.Ticks.ToString();
                        matched = true;
                        break;

                    // 12 internal URL date
                    case "urldate":
                        result = ChannelToUpdate.ActualUrlDate.Ticks.ToString();
                        matched = true;
                        break;

                    // 13 internal show date
                    case "showdate":
                        result = ChannelToUpdate.ShowDate.Ticks.ToString();
                        matched = true;
                        break;
                }
            }

            // An empty result has two meanings. A matched element with no value stays empty,
            // except that names ending in episode_id come back wrapped in single quotes; an
            // unmatched name is returned as given.
            if (result == "")
            {
                if (name.EndsWith("episode_id") & matched) result = "'" + name + "'";          // do not use XMLTV to communicate episode_id in link url's
                else if (matched == false) result = name;
            }

            return result;
        }

        /// <summary>
        /// Builds text from a template whose element names sit between single quotes. With fewer
        /// than two single quotes the template comes back with only the backslash substitutions.
        /// Otherwise each quote-separated piece goes through ExpandElement: element names become
        /// their values and any other text comes back unchanged. For example, if e1 resolves to A
        /// and e2 to B, 'e1' - 'e2' yields A - B.
        /// </summary>
        public string Compose(string s, bool addenter)
        {

            if (s.Contains("\\")) s = s.Replace("\\", "!?esc!?");
            if (s.Contains("\\n")) s = s.Replace("\\n", "!?line!?");
            if (s.Contains("\\r")) s = s.Replace("\\r", "!?cr!?");
            if (s.Contains("\\t")) s = s.Replace("\\t", "!?tab!?");

            int nu = 0;
            // nu counts single quotes; at least two are needed to enclose an element name.
            foreach (char t in s) { if (t == '\'') ++nu; }
            if (nu > 1)
            {//clean up <detail/subdetail class output>  e.g. <element example> | evaluates to: example (without quote signs) , whereas <element example> evaluates to example ( !!!with!!! quote signs)
                s = s.Replace("\\'", "!?single!?");
                // RemoveEmptyEntries drops the empty text before a leading quote and between
                // adjacent quotes, so the pieces need not alternate strictly between literal text
                // and names.
                string[] x = s.Split(new char[] { '\'' }, StringSplitOptions.RemoveEmptyEntries);
                s = "";
                for (int i = 0; i < x.Length; i++)
                {
                    string y = x[i];
                    x[i] = ExpandElement(y);
                    // A piece with both braces, where at least one of them is unescaped, is a
                    // brace spec. If it mentions single, multi or regex, GetElements on Page
                    // builds the value and replaces the expansion; any other braced piece keeps
                    // its raw text with backslashes removed.
                    if (y.Contains("{") && y.Contains("}"))
                    {
                        if (!y.Contains("\\{") || !y.Contains("\\}"))
                        {
                            if (y.Contains("single") || y.Contains("multi") || y.Contains("regex"))
                            {
                                // Substring(1) drops the first character and Split on '}' ends the
                                // spec at the first closing brace. For example {single|a|b} gives
                                // the parameters single, a and b.
                                string[] param = y.Replace("!?single!?", "'").Split(new char[] { '}' })[0].Substring(1).Split(new char[] { '|' });
                                x[i] = GetElements(Page, param, false);
                            }
                            else x[i] = y.Replace("\\", "");
                        }
                        else x[i] = y.Replace("\\", "");
                    }

                    // With addenter set, >> is appended to the first piece when expansion changed
                    // it, plus a space when it is the only piece. Comparing y with x[0] detects
                    // that change, including a GetElements result.
                    if (i == 0 & addenter)
                        if (y != x[0])
                        {
                            x[0] = x[0] + ">>"; if (x.Length == 1) x[0] = x[0] + " ";
                        }
                    // Pieces are joined with no separator, so any spacing must come from the
                    // literal pieces themselves.
                    s = s + x[i];
                }

            }
            // The value returned for templates with fewer than two single quotes is the input
            // after the backslash substitutions only.
            return s;
        }
    }
}
