/*
 * Applies one scrub operation to an element that holds one or more values joined by '|', and
 * returns the edited string. Edit reads its options from operation[0] with
 * IndicesAndRegexOperations. It builds the operation's expressions from operation[1] and
 * operation[2] with Compose, turns the "!?name!?" placeholders in them back into characters, then
 * dispatches on the operation name. The condition argument decides whether the result replaces the
 * element. When duplicates are removed, RemoveDuplicateFromLinks drops the same positions from
 * every linked element through RemoveElements. IsWithinFolder limits which external program the
 * "set" operation may start.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using FENRIREL.Common;
using System.IO;

namespace BraneRen
{
  internal partial class Scrub
  {
    /// <summary>
    /// operation[0] is the operation with its options, such as "addend(separator=", "
    /// type=string)". operation[1] and operation[2], when present, are the first and second
    /// expressions. condition is one of "notnull", "null" or "anycase" and decides whether a result
    /// overwrites element; "notnull" keeps the old value when the result is empty.
    /// </summary>
    public string Edit(string element, string[] operation, string condition)
    {
      Log.Enable = true;

      string format = "F2";
      string type = "string";
      string stylem = "none";
      string span = "all";
      string[] tags = null;
      string separator = ", ";
      bool useseparator = false;
      bool multiple = false;
      string keep = "keepfirst";
      string timezone = "";
      // The operation name is the text before the first '(', so "substring(type=regex)" gives
      // "substring"; the switch below matches on this value.
      string t = operation[0].Split('(')[0].Trim();
      string tstr = "";
      string elem = "";
      // This flag is reset on every call, so the final un-escape step runs unless something during
      // this edit sets it to true.
      m_MultiEscapeFullyFixed = false;

      //-----------------------------------------------------
      //  proces operation[0]
      //-----------------------------------------------------
      if (operation[0].Contains("type"))
      {
        // The capture is the word after "type=", so "type=regex)" gives "regex". If nothing is
        // found, type stays empty, and the checks below treat that as a non-string type.
        type = IndicesAndRegexOperations(operation[0], @"type=(\w+)(?:\s|\))+",
          "", eType.type_regex, eMode.mode_substring, false);

        if ("" == type)
        {
          Log.LogLine(Log.Lvl.Warning, String.Format("could get type from operations {0}",operation[0]));
        }
      }
      // With no separator option the separator is "|", and useseparator stays false, so the join
      // rewrite at the end of Edit is skipped.
      if (operation[0].Contains("separator"))
      {
        useseparator = true;
        separator = IndicesAndRegexOperations(operation[0], "separator=\"(.+?)\"",
          "", eType.type_regex, eMode.mode_substring, false);
      }
      else
        separator = "|";
      if (operation[0].Contains("style"))
      {
        stylem = IndicesAndRegexOperations(operation[0], @"style=?(\S+)(?:\s|\))+",
          "", eType.type_regex, eMode.mode_substring, false);
      }
      if (operation[0].Contains("format"))
      {
        format = IndicesAndRegexOperations(operation[0], @"format=(\S+)(?:\s|\))+",
          "", eType.type_regex, eMode.mode_substring, false);
      }
      // The duplicate criterion is stored in stylem and overwrites any style option read above.
      // Cleanup later splits it at the comma into a comparison mode and a length.
      if (operation[0].Contains("removeduplicates"))
      {
        multiple = true;
        stylem = IndicesAndRegexOperations(operation[0], @"removeduplicates=?(\S+)(?:\s|\))+",
          "", eType.type_regex, eMode.mode_substring, false);

        //equal100 name1 span1 keepfirst
        if (stylem == "")
          stylem = "equal,100";
        // Any criterion that mentions none of equal, name or title falls back to "equal,100".
        if (!(stylem.Contains("equal")) & !(stylem.Contains("name")) & !(stylem.Contains("title")))
          stylem = "equal,100";

        // The link list is stored in the linkedelements field. Cleanup later passes it to
        // RemoveDuplicateFromLinks so that the linked elements lose the same positions.
        linkedelements = IndicesAndRegexOperations(operation[0], "link=(?:(\"\\w+?\")+)(?:\\s|\\))+",
          "", eType.type_regex, eMode.mode_substring, false).Split('|');

        for (int i = 0; i < linkedelements.Length; i++)
          linkedelements[i] = linkedelements[i].Trim('"');

        span = IndicesAndRegexOperations(operation[0], @"span=(\d+)(?:\s|\))+",
          "", eType.type_regex, eMode.mode_substring, false);
        keep = IndicesAndRegexOperations(operation[0], @"(keepfirst|keeplast)*\s*",
          "", eType.type_regex, eMode.mode_substring, false);
      }
      if (operation[0].Contains("tags"))
      {
        // The tag list is split on '|', quotes are trimmed, and the placeholders are decoded into
        // quotes, braces, newline and tab before the list is handed to Cleanup.
        tags = IndicesAndRegexOperations(operation[0],
          @"tags=(""[^""\\]*(\\.[^""\\]*)*"")+\s*", "", eType.type_regex, eMode.mode_substring, false)
          .Split('|');
        for (int i = 0; i < tags.Length; i++)
          tags[i] = tags[i].Trim('"').Replace("!?single!?", "'")
            .Replace("!?double!?", "\"")
            .Replace("!?curll!?", "{")
            .Replace("!?curlr!?", "}")
            .Replace("!?line!?", "\n")
            .Replace("!?tab!?", "\t");
      }

      //-----------------------------------------------------
      //  proces operation[1]
      //-----------------------------------------------------
      bool composeexpression = false;
      // Expression mode tells Compose to build a calculation or regex expression rather than plain
      // text. It is on for calculate, substring and any non-string type.
      if ((t == "calculate") || (t == "substring") || (type != "string"))
        composeexpression = true;
      // A calculate that carries timezone= is switched to the "timezone" case and skips expression
      // composition, so CorrectTimezone gets the raw zone text.
      if ((t == "calculate") && (operation[0].Contains("timezone=")))
      {
        composeexpression = false;
        timezone = IndicesAndRegexOperations(operation[0], "timezone=\"*?(\\w.+?)\"*?(?:\\s|\\))",
          "", eType.type_regex, eMode.mode_substring, false);
        t = "timezone";
      }

      // A bare calculate with no expression works on the element itself, prefixed with ">> ".
      if ((t == "calculate") && (operation.Length == 1) && (composeexpression))
        tstr = element + ">> ";

      if (operation.Length > 1)
        tstr = Compose(operation[1], composeexpression);

      //-----------------------------------------------------
      //  proces operation[2]
      //-----------------------------------------------------

      if (operation.Length == 3)
        elem = Compose(operation[2], false);

      //-----------------------------------------------------

      bool do_not_doubledebug = false;
      //-----------------------------------------------------
      //  clean up strings before unescape
      //-----------------------------------------------------

      if ((debug) && (!Silent))
      {

        // A single-part operation whose text contains "debug" only dumps the element. It then sets
        // do_not_doubledebug so the "after operation" dump at the end is not printed as well.
        if (operation.Length == 1)
        {
          if (operation[0].Contains("debug"))
          {
            do_not_doubledebug = true;
            Log.LogLine(Log.Lvl.Debug, "     Element value:");
            if (element != "")
            {
              Log.LogLine(Log.Lvl.Debug, element);
              if (element.Contains("|"))
              {
                Log.LogLine(Log.Lvl.Debug, "Multi value element!");
                Log.LogLine(Log.Lvl.Debug, "Elements listed on separate lines for easy inspection:");
                Log.LogLine(Log.Lvl.Debug, "\n" + element.Replace("|", "|\n\n"));
              }
            }
            else
              Log.LogLine(Log.Lvl.Debug, "empty element!");
          }

        }
        else
        {
          Log.LogLine(Log.Lvl.Debug, "     Element value before operation:");
          if (element != "")
            Log.LogLine(Log.Lvl.Debug, element);
          else
            Log.LogLine(Log.Lvl.Debug, "empty element before the operation!");

          // The composer result is logged only when Compose changed the expression text.
          if ((operation.Length > 1) && (tstr != operation[1]))
          {
            Log.LogLine(Log.Lvl.Debug, "     String composer result for Expression-1 :");
            Log.LogLine(Log.Lvl.Debug, "     Expression-1 expanded   : "
              + tstr.Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?esc!?", "\\"));
          }
          // operation[2] is read only when elem is non-empty, which happens only when there are
          // three parts, so the index is always in range.
          if ((elem != "") && (elem != operation[2]))
          {
            Log.LogLine(Log.Lvl.Debug, "     String composer result for Expression-2 :");
            Log.LogLine(Log.Lvl.Debug, "     Expression-2  expanded  : "
              + elem.Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?esc!?", "\\"));
          }
        }
      }

      if ((tstr != null) && (elem != null))
      {
        // Each '|' piece of the first expression is decoded separately and then rejoined. The
        // array s keeps the decoded pieces, and the remove, replace, addstart, addend and select
        // cases work on s. A "!??!" or "!?vert!?" decoded inside a piece stays one entry of s even
        // though the rejoined tstr now shows an extra '|'.
        string[] s = tstr.Split('|');
        tstr = "";
        for (int i = 0; i < s.Length; i++)
        {
          if (s[i].Contains("!?"))
          {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(s[i]);

            // The esc placeholder is handled first. "!?esc!?" followed by a real newline, return
            // or tab becomes the two-character text such as backslash-n. Any other "!?esc!?"
            // becomes a single backslash.
            if (s[i].Contains("!?esc!?"))
              sb.Replace("!?esc!?\n", @"\n").Replace("!?esc!?\r", @"\r").Replace("!?esc!?\t", @"\t").Replace("!?esc!?", "\\");
            if (s[i].Contains("!?curl"))
              sb.Replace("!?curll!?", "{").Replace("!?curlr!?", "}");
            if (s[i].Contains(""))
              sb.Replace("!?vert!?", "|");
            if (s[i].Contains("!?single!?"))
              sb.Replace("!?single!?", "'");
            if (s[i].Contains("!?double!?"))
              sb.Replace("!?double!?", "\"");
            if (s[i].Contains("!?single!?"))
              sb.Replace("!?single!?", "'");
            if (s[i].Contains("!?line!?"))
              sb.Replace("!?line!?", "\n");
            if (s[i].Contains("!?ret!?"))
              sb.Replace("!?ret!?", "\r"); 
            if (s[i].Contains("!?tab!?"))
              sb.Replace("!?tab!?", "\t");
            if (s[i].Contains("!??!"))
              sb.Replace("!??!", "|");
            s[i] = sb.ToString();
          }
          if (i == 0)
            tstr = s[i];
          else
            tstr = tstr + "|" + s[i];
        }
        if (elem != "")
        {
          // The second expression gets the same per-piece decoding, so "x!?tab!?y|z" becomes "x",
          // tab, "y|z".
          string[] p = elem.Split('|');
          elem = "";
          for (int i = 0; i < p.Length; i++)
          {
            if (p[i].Contains("!?"))
            {
              System.Text.StringBuilder sb = new System.Text.StringBuilder(p[i]);

              if (p[i].Contains("!?esc!?"))
                sb.Replace("!?esc!?\n", @"\n").Replace("!?esc!?\r", @"\r").Replace("!?esc!?\t", @"\t").Replace("!?esc!?", "\\");
              if (p[i].Contains("!?curl"))
                sb.Replace("!?curll!?", "{").Replace("!?curlr!?", "}");
              if (p[i].Contains(""))
                sb.Replace("!?vert!?", "|");
              if (p[i].Contains("!?single!?"))
                sb.Replace("!?single!?", "'");
              if (p[i].Contains("!?double!?"))
                sb.Replace("!?double!?", "\"");
              if (p[i].Contains("!?single!?"))
                sb.Replace("!?single!?", "'");
              if (p[i].Contains("!?line!?"))
                sb.Replace("!?line!?", "\n");
              if (p[i].Contains("!?ret!?"))
                sb.Replace("!?ret!?", "\r");
              if (p[i].Contains("!?tab!?"))
                sb.Replace("!?tab!?", "\t");
              if (p[i].Contains("!??!"))
                sb.Replace("!??!", "|");
              p[i] = sb.ToString();
            }
            if (i == 0)
              elem = p[i];
            else
              elem = elem + "|" + p[i];
          }
        }


        //-----------------------------------------------------
        //  execute operation
        //-----------------------------------------------------
        string el = element;
        // newarr refers to the same array as fields, so writing newarr[k] also changes fields. In
        // the add loops, each later piece of s therefore sees the values already changed by
        // earlier pieces.
        string[] fields = element.Split('|');
        string[] newarr = fields;
        // A separator given as "!??!" stands for the pipe itself.
        if (separator == "!??!")
          separator = "|";
        int del = 0;
        string extel = "";

        switch (t)
        {
          //-----------------------------------------------------
          case "remove":
            // In string mode every non-empty piece of s is removed by plain text replacement. The
            // first s.Length-1 non-empty pieces are removed together with a following separator,
            // and the later ones are removed bare.
            if (type == "string")
            {
              foreach (string m in s)
              {
                if (m != "")
                {
                  // For example, element "x, y" with s = ["x","y"] and separator ", " first loses
                  // "x, " and becomes "y", then loses "y" and becomes "". With "notnull" the
                  // original element is then kept.
                  if (del < s.Length - 1)
                    el = el.Replace(m + separator, "");
                  else
                    el = el.Replace(m, "");
                  del++;
                }
              }
            }
            else
              el = IndicesAndRegexOperations(element, tstr, "", type, "remove", debug);
            // Under "notnull" an empty result leaves element unchanged. Under any other condition
            // the result is assigned.
            if ((condition == "notnull") && (el == "")) break;
            element = el;
            break;
          //-----------------------------------------------------
          case "replace":
            // Each non-empty piece of s is replaced by the whole second expression, in order.
            // Later pieces therefore also match text produced by earlier replacements.
            if (type == "string")
            {
              foreach (string m in s)
              {
                if (m != "")
                  el = el.Replace(m, elem);
              }
            }
            else
              el = IndicesAndRegexOperations(element, tstr, elem, type, "replace", debug);
            if ((condition == "notnull") && (el == "")) break;
            element = el;
            break;
          //-----------------------------------------------------
          case "addstart":
            // The pieces are applied from last to first. Every piece but the last gets the
            // separator appended, so each prefix ends up in front of the ones added before it. For
            // s = ["x","y"], separator ", ", condition "anycase" and element "a|b", the first pass
            // gives "ya|yb" and the second gives "x, ya|x, yb".
            for (int i = s.Length - 1; i > -1; i--)
            {
              string valnoglob = s[i];
              if ((valnoglob != "") && (i != s.Length - 1))
                valnoglob = valnoglob + separator;

              int k = 0;
              foreach (string g in fields)
              {
                // "notnull" prefixes only non-empty fields, and "anycase" prefixes every field.
                // "null" fills only empty fields with the piece. A field filled on an earlier pass
                // is no longer empty, so it does not take the later pieces.
                if ((condition == "notnull") && (g != ""))
                  newarr[k] = valnoglob + g;
                if ((condition == "null") && (g == ""))
                  newarr[k] = valnoglob;
                if (condition == "anycase")
                  newarr[k] = valnoglob + g;
                k++;
              }
            }
            // The fields are rejoined with '|'. Under any other condition string the fields come
            // back unchanged.
            System.Text.StringBuilder newel = new System.Text.StringBuilder("");
            for (int i = 0; i < newarr.Length; i++)
            {
              string g = newarr[i];
              if (i == 0)
                newel.Append(g);
              else
                newel.Append('|').Append(g);
            }
            element = newel.ToString();
            break;
          //-----------------------------------------------------
          case "addend":
            // With a non-string type the appended pieces are not the expression pieces. They are
            // the substrings taken from the element by the expression, split on '|'.
            if (type != "string")
            {
              el = IndicesAndRegexOperations(element, tstr, "", type, "substring", debug);
              s = el.Split('|');
            }
            // The pieces are applied from first to last, each but the last followed by the
            // separator. For s = ["x","y"], separator ", " and field "a", the result is "ax, y".
            for (int i = 0; i < s.Length; i++)
            {
              string valnoglob = s[i];
              if ((valnoglob != "") && (i != s.Length - 1))
                valnoglob = valnoglob + separator;

              int k = 0;
              foreach (string g in fields)
              {
                if ((condition == "notnull") && (g != ""))
                  newarr[k] = g + valnoglob;
                if ((condition == "null") && (g == ""))
                  newarr[k] = valnoglob;
                if (condition == "anycase")
                  newarr[k] = g + valnoglob;
                k++;
              }
            }
            System.Text.StringBuilder newel2 = new System.Text.StringBuilder("");
            for (int i = 0; i < newarr.Length; i++)
            {
              string g = newarr[i];
              if (i == 0)
                newel2.Append(g);
              else
                newel2.Append('|').Append(g);
            }
            element = newel2.ToString();

            break;
          //-----------------------------------------------------
          case "cleanup":
            if (multiple)
            {
              // The comparison length defaults to the channel's TitleMatch value and is overridden
              // by the number after the comma, so "name,30" uses 30. If that number does not
              // parse, TryParse leaves it at 0.
              int leftstrlen = this.ChannelToUpdate.ScrubStrings.TitleMatch;
              if(stylem.Contains(","))
                Int32.TryParse(stylem.Split(',')[1], out leftstrlen);
              // In the returned array, o[0] is the comma list of removed positions and o[1] onward
              // are the values that remain; they are rejoined below as the new element.
              string[] o = Utils.RemoveDuplicates(element.Split('|'), stylem.Split(',')[0],
                leftstrlen, true, span, keep);
              string[] indices = o[0].Split(new string[] { "," }, StringSplitOptions.None);
              if (debug)
              {
                if (o[0] != "")
                  Log.LogLine(Log.Lvl.Debug, "     Duplicates removed on index " + o[0]);
                else
                  Log.LogLine(Log.Lvl.Debug, "     No duplicates found");
              }
              for (int i = 1; i < o.Length; i++)
              {
                if (1 == i)
                  extel = extel + o[i];
                else
                  extel = extel + "|" + o[i];
              }

              // Linked elements are trimmed only when something was removed. This also keeps an
              // empty index list away from the parsing in RemoveDuplicateFromLinks.
              if (linkedelements != null)
              {
                if (o[0] != "")
                  RemoveDuplicateFromLinks(linkedelements, indices);
              }
              multiple = false;
            }
            else
              extel = Cleanup(element, stylem, tags);

            // Cleanup results follow the condition rules: "notnull" keeps the old value when the
            // result is empty, "null" and "anycase" always assign, and any other condition leaves
            // the element unchanged.
            if (condition == "notnull")
            {
              if (extel != "")
                element = extel;
              break;
            }

            if (condition == "null" || condition == "anycase")
            {
              element = extel;
              break;
            }

            break;
          //-----------------------------------------------------
          case "calculate":
            el = Calculate(element, tstr, format, type, debug);
            if (condition == "notnull" && el != "")
              element = el;
            // This break pattern is shared by calculate, timezone and substring. "notnull" has
            // already assigned a non-empty result and stops here. "null" and "anycase" fall
            // through to an unconditional assignment, and any other condition leaves element
            // unchanged.
            if (condition != "null" && condition != "anycase")
              break;
            element = el;
            break;
          //-----------------------------------------------------        
          case "timezone":
            el = CorrectTimezone(element, timezone);
            if (condition == "notnull" && el != "")
              element = el;
            if (condition != "null" && condition != "anycase")
              break;
            element = el;
            break;
          //-----------------------------------------------------        
          case "substring":
            el = IndicesAndRegexOperations(element, tstr, "", type, "substring", debug);
            if (condition == "notnull" && el != "")
              element = el;
            if (condition != "null" && condition != "anycase")
              break;
            element = el;
            break;
          //-----------------------------------------------------
          case "select":
            // Only the first expression piece is passed to Select, as the rule for choosing from
            // the fields.
            element = Select(fields, s[0]);
            break;
          //-----------------------------------------------------                      
          case "sort":
            element = Sort(fields, ChannelToUpdate.ScrubStrings, operation[0]);
            // Sort leaves debug switched on when its options mention debug, which enables the
            // after-operation dump at the end of this call.
            if (operation[0].Contains("debug")) debug = true;
            break;
          //-----------------------------------------------------
          case "set":
            // A plain set replaces the element with the composed first expression. With type=run,
            // that expression is a program path relative to the configured folder, and the second
            // expression is passed as its arguments.
            if (type != "run")
              element = tstr;
            else
            {
              //starts external program
              string path = Program.ConfigIniLogPath + tstr;
              // The program runs only if the combined path resolves inside the configured folder
              // and the file exists; otherwise an error is logged and element is left unchanged.
              if (IsWithinFolder(Program.ConfigIniLogPath, path) && File.Exists(path))
              {
                Process process = new Process();

                // Configure the process using the StartInfo properties.
                try
                {
                  process.StartInfo.UseShellExecute = false;
                  // Standard output is redirected and becomes the new element value. Redirecting
                  // requires UseShellExecute to be false.
                  process.StartInfo.RedirectStandardOutput = true;
                  process.StartInfo.Arguments = elem;
                  process.StartInfo.FileName = path;
                  process.Start();
                  // Output is read to the end before waiting. A child that fills the output pipe
                  // would block if WaitForExit were called first.
                  element = process.StandardOutput.ReadToEnd();
                  process.WaitForExit();
                  // A non-zero exit code logs the program path and arguments and empties the
                  // element, discarding whatever output it printed.
                  if (process.ExitCode != 0)
                  {
                    //set failure result and put output into debug
                    LogMessageList lm = new LogMessageList();
                    lm.LogLine(Log.Lvl.Error, String.Format("External program had exit code {0}", process.ExitCode));
                    lm.LogLine(Log.Lvl.Error, String.Format("  Program: {0}", path));
                    lm.LogLine(Log.Lvl.Error, String.Format("  Params : {0}", elem));
                    Log.LogMessages(lm);
                    element = "";
                  }
                }
                catch (System.Exception)
                {
                  // If starting or reading the process throws, only an info line is logged, and
                  // element keeps the value it had when the exception occurred.
                  Log.LogLine(Log.Lvl.Info, "Exception");
                }
              }
              else
              {
                Log.LogLine(Log.Lvl.Error, "Could not find run file " + path);
              }
            }
            break;
        }
      }

      //-----------------------------------------------------
      //  clean up strings
      //-----------------------------------------------------

      //
      // step 1: un-escape any remaining chars
      //
      if (!m_MultiEscapeFullyFixed)
      {
        // The final un-escape is skipped for remove, cleanup and sort, and for a regex substring,
        // so placeholders in those results stay encoded.
        if ((t != "remove") && (t != "cleanup") && (t != "sort"))
        {
          if (!((t =="substring") && (type == "regex")))
          {
            if (element.Contains("!?"))  //required for escape encoded strings (e.g. !?esc!?) chars that are reconstructed at compose
            {

              System.Text.StringBuilder sb = new System.Text.StringBuilder(element);

              // "!??!" becomes '|' here, before the separator rewrite below. A pipe decoded this
              // way is therefore also turned into the chosen separator.
              sb.Replace("!??!", "|").Replace("!?single!?", "'")
                .Replace("!?double!?", "\"")
                .Replace("!?curll!?", "{")
                .Replace("!?curlr!?", "}")
                .Replace("!?line!?", "\n")
                .Replace("!?tab!?", "\t");
              element = sb.ToString();
            }
          }
        }
      }

      if (useseparator)
      {
        // One Replace pass collapses non-overlapping pairs of pipes, and the outer pipes are
        // trimmed before the join is rewritten. For example, "a||b|" becomes "a|b", which becomes
        // "a, b" with separator ", ".
        if (element.Contains(@"|"))
          element = element.Replace(@"||", @"|").TrimStart('|').TrimEnd('|');

        element = element.Replace(@"|", separator);
      }

      // The after-operation dump is suppressed when the debug-only path above has already printed
      // the element.
      if ((debug) && (!Silent) && (do_not_doubledebug != true))
      {
        Log.LogLine(Log.Lvl.Debug, "     Element value after operation:");
        Log.LogLine(Log.Lvl.Debug, element);
      }
      return element;

    }
    private static bool IsWithinFolder(string baseFolder, string path)
    {
      try
      {
        // An empty base folder means the current directory, written with a trailing separator so
        // that GetFullPath resolves it to a directory path.
        string root = Path.GetFullPath(String.IsNullOrEmpty(baseFolder)
          ? "." + Path.DirectorySeparatorChar : baseFolder);
        // GetFullPath resolves ".." segments, so a relative part that climbs out of the base
        // folder no longer starts with the base path.
        string full = Path.GetFullPath(path);
        // The comparison is an ordinal, case-insensitive prefix test of the two full paths.
        return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
      }
      catch (System.Exception)
      {
        // Any path that GetFullPath rejects counts as outside the folder.
        return false;
      }
    }

    private void RemoveDuplicateFromLinks(string[] linkedelements, string[] str_indices)
    {
      // The removed positions arrive as decimal text and are parsed as Int16. Text that is not a
      // number, or is out of that range, throws here.
      int[] indices = new int[str_indices.Length];
      for (int i = 0; i < str_indices.Length; i++)
        indices[i] = Int16.Parse(str_indices[i]);
      // Each linked name is looked up in order: index properties with the "index_" prefix, detail
      // properties by bare name, subdetail properties with "subdetail_", global properties with
      // "global_", then mdb properties with "mdb_". Names that none of these match fall through to
      // the fixed switch below. The first match wins, and the updated flag stops the later
      // lookups.
      Log.Enable = true;

      //Walk linked list
      foreach (string p in linkedelements)
      {
        if (debug)
          Log.LogLine(Log.Lvl.Debug, "  Linked element: " + p);

        bool updated = false;

        //Update index element: "index_" + property name
        if (!updated)
        {
          // Reflection lists the index object's public properties; the first whose prefixed name
          // equals the link has its value trimmed and written back as a string.
          PropertyInfo[] xpx = index.GetType().GetProperties();
          foreach (PropertyInfo pxx in xpx)
          {
            if (p.Equals("index_" + pxx.Name))
            {
              string newelement = RemoveElements(pxx.GetValue(index, null).ToString(), indices);
              pxx.SetValue(index, newelement, null);
              updated = true;
              break;
            }

          }
        }


        //Update detail element: property name
        if (!updated)
        {
          PropertyInfo[] xdx = detail.GetType().GetProperties();
          foreach (PropertyInfo pdx in xdx)
          {
            if (p.Equals(pdx.Name))
            {
              string newelement = RemoveElements(pdx.GetValue(detail, null).ToString(), indices);
              pdx.SetValue(detail, newelement, null);
              updated = true;
              break;
            }

          }
        }


        //Update subdetail element: "subdetail_" + property name
        if (!updated)
        {
          PropertyInfo[] xsdx = subdetail.GetType().GetProperties();
          foreach (PropertyInfo psdx in xsdx)
          {
            if (p.Equals("subdetail_" + psdx.Name))
            {
              string newelement = RemoveElements(psdx.GetValue(subdetail, null).ToString(), indices);
              psdx.SetValue(subdetail, newelement, null);
              updated = true;
              break;
            }

          }
        }


        //Update global element: "global_" + property name
        if (!updated && m_indexglobals != null)
        {
          PropertyInfo[] xgx = m_indexglobals.GetType().GetProperties();
          foreach (PropertyInfo pgx in xgx)
          {
            if (p.Equals("global_" + pgx.Name))
            {
              pgx.SetValue(m_indexglobals, RemoveElements(pgx.GetValue(m_indexglobals, null).ToString(), indices), null);
              updated = true;
              break;
            }

          }
        }

        //Update mdb element: "mdb_" + property name
        if (!updated && PostProcess.mdbscrub != null && PostProcess.mdbscrub.mdb != null)
        {
          // The mdb names come from the IMdbElements<string> interface. The value is read and
          // written through the same-named property on the current mdb object.
          PropertyInfo[] xmdbx = typeof(IMdbElements<string>).GetProperties();
          foreach (PropertyInfo pmdbx in xmdbx)
          {
            if (p.Equals("mdb_" + pmdbx.Name))
            {
              PropertyInfo pcurmdbx = PostProcess.mdbscrub.mdb.GetType().GetProperty(pmdbx.Name);
              string newval = RemoveElements(
                pcurmdbx.GetValue(PostProcess.mdbscrub.mdb, null).ToString(), indices);
              pcurmdbx.SetValue(PostProcess.mdbscrub.mdb, newval, null);
              updated = true;
              break;
            }

          }
        }

        if (!updated)
        {
          // These names are kept in fields or on PostProcess.mdbscrub rather than exposed as
          // properties. Several names, such as "stop" and "index_stop", trim the same field.
          switch (p)
          {
            case "index_showsplit":
              m_indexshowsplit = RemoveElements(m_indexshowsplit, indices);
              break;
            case "index_urlshow":
              m_urlshow = RemoveElements(m_urlshow, indices);
              break;
            case "index_urlsubdetail":
              m_urlsubdetail = RemoveElements(m_urlsubdetail, indices);
              break;
            case "index_urlchannellogo":
              m_urlchannellogo = RemoveElements(m_urlchannellogo, indices);
              break;
            case "index_date":
              m_date = RemoveElements(m_date, indices);
              break;
            case "index_start":
              m_start = RemoveElements(m_start, indices);
              break;
            case "index_stop":
              m_stop = RemoveElements(m_stop, indices);
              break;
            case "index_duration":
              m_duration = RemoveElements(m_duration, indices);
              break;
            case "index_site_id":
              m_indexsiteid = RemoveElements(m_indexsiteid, indices);
              break;
            case "index_site_channel":
              m_indexsitechannel = RemoveElements(m_indexsitechannel, indices);
              break;
            case "index_variable_element":
              m_indexvariableelement = RemoveElements(m_indexvariableelement, indices);
              // The trimmed variable element is also copied to the channel being updated.
              ChannelToUpdate.VariableElement = m_indexvariableelement;
              break;
            case "url_index":
              m_urlindex = RemoveElements(m_urlindex, indices);
              break;
            case "stop":
              m_stop = RemoveElements(m_stop, indices);
              break;
            case "duration":
              m_duration = RemoveElements(m_duration, indices);
              break;
            case "urlsubdetail":
              m_urlsubdetail = RemoveElements(m_urlsubdetail, indices);
              break;
            case "x_title":
              PostProcess.mdbscrub.XTitle = RemoveElements(PostProcess.mdbscrub.XTitle, indices);
              break;
            case "x_subtitle":
              PostProcess.mdbscrub.XSubTitle = RemoveElements(PostProcess.mdbscrub.XSubTitle, indices);
              break;
            case "x_productiondate":
              PostProcess.mdbscrub.XProductionDate = RemoveElements(PostProcess.mdbscrub.XProductionDate, indices);
              break;
            case "x_actor":
              PostProcess.mdbscrub.XActor = RemoveElements(PostProcess.mdbscrub.XActor, indices);
              break;
            case "x_director":
              PostProcess.mdbscrub.XDirector = RemoveElements(PostProcess.mdbscrub.XDirector, indices);
              break;
            case "url_primarysearch":
              PostProcess.mdbscrub.UrlPrimary = RemoveElements(PostProcess.mdbscrub.UrlPrimary, indices);
              break;
            case "url_mdb_p1":
              PostProcess.mdbscrub.UrlP1 = RemoveElements(PostProcess.mdbscrub.UrlP1, indices);
              break;
            case "url_mdb_p2":
              PostProcess.mdbscrub.UrlP2 = RemoveElements(PostProcess.mdbscrub.UrlP2, indices);
              break;
            case "url_mdb_p3":
              PostProcess.mdbscrub.UrlP3 = RemoveElements(PostProcess.mdbscrub.UrlP3, indices);
              break;
            case "url_mdb_p4":
              PostProcess.mdbscrub.UrlP4 = RemoveElements(PostProcess.mdbscrub.UrlP4, indices);
              break;
            case "url_mdb_p5":
              PostProcess.mdbscrub.UrlP5 = RemoveElements(PostProcess.mdbscrub.UrlP5, indices);
              break;
            case "url_mdb_p6":
              PostProcess.mdbscrub.UrlP6 = RemoveElements(PostProcess.mdbscrub.UrlP6, indices);
              break;
            case "show_id":
              PostProcess.mdbscrub.ShowId = RemoveElements(PostProcess.mdbscrub.ShowId, indices);
              break;
            case "mdb_variable_element":
              PostProcess.mdbscrub.MdbVariableElement = RemoveElements(PostProcess.mdbscrub.MdbVariableElement, indices);
              break;
          }
        }
      }
    }

    //removes elements (separated by '|') at the given 0-based indices
    public string RemoveElements(string multielement, int[] indices)
    {
      Log.Enable = true;
      if (debug)
      {
        Log.LogLine(Log.Lvl.Debug, "     Element before the operation:");
        Log.LogLine(Log.Lvl.Debug, multielement);
      }
      // An empty input is returned as it is and is not split into one empty value.
      if (multielement != "")
      {
        string[] elements = multielement.Split('|');
        multielement = "";
        //navigate all elements of multielement; skip if index is match with indices
        //rejoin
        for (int i = 0; i < elements.Length; i++)
        {
          //check if i is match with any
          bool match = false;
          // Each position is checked against every index, so duplicate or out-of-range indices
          // have no effect. For example, "a|b|c" with indices [1, 7] gives "a|c".
          foreach (int index in indices)
          {
            if (index == i)
            {
              match = true;
            }
          }
          if (!match)
          {
            // Every kept value is followed by a pipe, and the last pipe is cut below; if every
            // value is removed, the result is "".
            multielement =
                multielement + elements[i] + '|';
          }
        }
        //remove appending '|'
        if (multielement.Length > 0)
          multielement = multielement.Substring(0, multielement.Length - 1);
      }
      if (debug)
      {
        Log.LogLine(Log.Lvl.Debug, "     Element after the operation:");
        Log.LogLine(Log.Lvl.Debug, multielement);
      }
      return multielement;
    }


  }

}
