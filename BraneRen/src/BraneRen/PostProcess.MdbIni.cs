/*
 * Reads a site's MDB ini file line by line and fills this object's fields from it. These cover
 * site settings such as URL, culture, charsets and match factor, the URL templates and request
 * headers, the scrub definitions for each element, and an ordered list of modify, loop and scope
 * operations. Each line is cut at its last closing brace and patched if the site needs an older
 * minimum software version. It is then split on pipes that are not escaped and routed by its
 * leading keyword; scrubs for the generic elements are matched by reflection over
 * IMdbElements<string>. Syntax errors are tagged with the file and line, and the finished
 * operation list then goes through the siteini steps in a fixed order before its scopes are
 * evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Xml.Schema;
using System.Text.RegularExpressions;
using System.Text;
using System.Xml.Serialization;
using System.Reflection;
using System.Linq.Expressions;
using FENRIREL.Common;
using FENRIREL.Common.Extentions;

namespace BraneRen
{
  internal partial class PostProcess
  {
    public partial class MdbIni
    {
      public MdbIni(string site)
      {
        // LocateIni returns a path even when no match is found, so the file counts as present only
        // when that path ends in the site name plus ".ini".
        string iniFileLocated = Utils.LocateIni(PostProcess.MdbConfigIniLogPath, site);
        if (!iniFileLocated.EndsWith(site + ".ini"))
        {
          Log.LogLine(Log.Lvl.Error, @"MDB ini file - " + iniFileLocated + @" - doesn't exist", true, Log.OutputType.All);
          Log.LogLine(Log.Lvl.Error, @"Check filename and location!", true, Log.OutputType.All);
          Log.LogLine(Log.Lvl.Error, @"Cannot run MDB postprocessor", true, Log.OutputType.All);
          // Returning here skips everything below, so Header is never assigned and no operations,
          // scopes or headers are built for this site.
          return; //BAIL
        }

        Header = new FENRIREL.Common.SiteIniHeader();

        string iniContents = System.IO.File.ReadAllText(iniFileLocated);

        string sitelo = "";
        string sitemo = "";
        string theline;
        bool hasloopEnd = false; ;

        // The whole file is read into memory first and then walked with a StringReader, so
        // currentLine counts lines from 1 and matches the file for error reports.
        System.IO.StringReader file = new System.IO.StringReader(iniContents); // ReadAllText
        int currentLine = 0;

        // Reset to an empty string so the field holds a value even when the site line has no
        // mdbinitype parameter.
        m_mdbinitype = "";
        try
        {
          while ((theline = file.ReadLine()) != null)
          {
            currentLine++;
            bool customScrub = false;
            // get out opf commentline
            int xmlIdx = theline.LastIndexOf("}");
            if (xmlIdx != -1)
            {
              theline = theline.Substring(0, xmlIdx);
            }

            // Only lines for which Header.parseLine returns true are handled, and lines starting
            // with '*' are skipped.
            if (Header.parseLine(theline) && !theline.StartsWith("*"))
              {
                // This is a plain string comparison against "V1.56.12"; when the site file asks
                // for an older minimum, PatchedIniLine rewrites the line before it is parsed.
                if (Header.MinSw.CompareTo("V1.56.12") < 0)
                {
                  theline = PatchedIniLine(theline);
                }

                // put in some house keeping. replace \| : otherwise the escapes get dropped, next as we need this char
                theline = theline.Replace("\\|", "!??!");

                // get out the param list
                string testString = theline.Substring(theline.IndexOf("{") + 1);
                // now split it
                string[] param = testString.Split('|');
                // With no '{' on the line, IndexOf returns -1 and the substring starts at 0, so
                // testString is the whole line; only a line that is empty after the brace and
                // holds no pipe is skipped.
                if (param.Length > 1 || testString != "")      // when there is a param then analyze it
                {
                  // what did we have here
                  if (theline.StartsWith("site"))
                  {
                    // Each parameter is tried against every key, and any exception from one
                    // parameter is logged at debug level, after which the next parameter is
                    // handled. That includes the charset error thrown below.
                    foreach (string p in param)
                    {
                      try
                      {

                        // Split('=')[1] keeps only the text between the first and second '='; for
                        // example "url=a=b" yields "a".
                        if (p.ToLower().Contains("url=")) m_siteurl = p.Split('=')[1];
                        if (p.ToLower().Contains("mdbinitype=")) m_mdbinitype = p.Split('=')[1];
                        if (p.ToLower().Contains("cultureinfo=")) m_cultureinfo = new System.Globalization.CultureInfo(p.Split('=')[1]);
                        if (p.ToLower().Contains("charset="))
                        {
                          // A comma list fills the encoder slots in order, so
                          // "charset=utf-8,latin1" puts utf-8 in slot 0 and latin1 in slot 1.
                          string[] cs = p.Split('=')[1].Split(',');
                          for (int id = 0; id < cs.Length; id++)
                          {
                            try { m_encoder[id] = System.Text.Encoding.GetEncoding(cs[id]); }
                            catch (System.ArgumentException) { throw new FENRIREL.Common.InvalidSiteIniSyntaxException(string.Format("charset ({1}) at position ({0}), is not a valid for this platform", id + 1, cs[id])); }
                          }
                          // With a single charset, slot 1 reuses slot 0, so both encoder slots are
                          // always set when charset is present.
                          if (cs.Length == 1) { m_encoder[1] = m_encoder[0]; }
                        }
                        if (p.ToLower().Contains("matchfactor=")) m_stringmatch = int.Parse(p.Split('=')[1]);
                        if (p.ToLower().Contains("grabengine=")) FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Warning, @"grabengine switch in siteini, not supported anymore!", true, FENRIREL.Common.Log.OutputType.All);
                        // Unlike the other keys, this match does not include the '=', but the
                        // value is still taken after the first '='.
                        if (p.ToLower().Contains("episodesystem")) m_episodesystem = p.Split('=')[1];

                      }
                      catch (System.Exception ex)
                      {
                        FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, @"the line " + theline + @"} contains errors", true, Log.OutputType.All);
                        FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, ex.Message, true, Log.OutputType.All);
                      }
                    }
                  }
                  else
                    if (theline.StartsWith("url_primarysearch"))
                    {
                      // The plain url_primarysearch line supplies the search URL parts; the
                      // .modify and .headers variants are told apart by the longer prefix.
                      if (!theline.StartsWith("url_primarysearch.modify") && !theline.StartsWith("url_primarysearch.headers"))
                      {
                        m_urlprimarysearch = param;
                      }
                      else if (theline.StartsWith("url_primarysearch.modify"))
                      {
                        // Keying by Count appends in file order, and later steps rely on
                        // m_operations keeping the order of the file.
                        m_operations[m_operations.Count] = theline;
                      }
                      else if (theline.StartsWith("url_primarysearch.headers"))
                      {
                        // sitelo builds up across every headers line. For example, "{a|b}" and
                        // then "{c}" give "a|b|c|", which RemoveEmptyEntries turns into a, b and
                        // c, and key 0 is overwritten with the combined list each time.
                        foreach (string p in param) { sitelo += p + "|"; }
                        m_urlprimarysearchheaders = sitelo.Split(new Char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        m_dict_urlprimarysearchheaders[0] = m_urlprimarysearchheaders;
                      }
                    }
                    else
                      if (theline.StartsWith("url_mdb.headers"))
                      {
                        // Works the same way as the primary search headers, building up in sitemo
                        // so that every url_mdb.headers line joins one list under key 0.
                        foreach (string p in param) { sitemo += p + "|"; }
                        m_urlmdbheaders = sitemo.Split(new Char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        m_dict_urlmdbheaders[0] = m_urlmdbheaders;
                      }
                      else
                        if (theline.StartsWith("url_mdb_p1"))
                        {
                          // Each url_mdb_pN line keeps only its last parameter list, while its
                          // .modify lines are queued as operations.
                          if (!theline.StartsWith("url_mdb_p1.modify"))
                            m_urlmdbp1 = param;
                          else
                            m_operations[m_operations.Count] = theline;
                        }
                        else
                          if (theline.StartsWith("url_mdb_p2"))
                          {
                            if (!theline.StartsWith("url_mdb_p2.modify")) m_urlmdbp2 = param;
                            else m_operations[m_operations.Count] = theline;
                          }
                          else
                            if (theline.StartsWith("url_mdb_p3"))
                            {
                              if (!theline.StartsWith("url_mdb_p3.modify")) m_urlmdbp3 = param;
                              else m_operations[m_operations.Count] = theline;
                            }
                            else
                              if (theline.StartsWith("url_mdb_p4"))
                              {
                                if (!theline.StartsWith("url_mdb_p4.modify")) m_urlmdbp4 = param;
                                else m_operations[m_operations.Count] = theline;
                              }
                              else
                                if (theline.StartsWith("url_mdb_p5"))
                                {
                                  if (!theline.StartsWith("url_mdb_p5.modify")) m_urlmdbp5 = param;
                                  else m_operations[m_operations.Count] = theline;
                                }
                                else
                                  if (theline.StartsWith("url_mdb_p6"))
                                  {
                                    if (!theline.StartsWith("url_mdb_p6.modify")) m_urlmdbp6 = param;
                                    else m_operations[m_operations.Count] = theline;
                                  }
                                  else
                                    if (theline.StartsWith("url_mdb_p7"))
                                    {
                                      if (!theline.StartsWith("url_mdb_p7.modify")) m_urlmdbp7 = param;
                                      else m_operations[m_operations.Count] = theline;
                                    }
                                    else
                                      if (theline.StartsWith("url_mdb_p8"))
                                      {
                                        if (!theline.StartsWith("url_mdb_p8.modify")) m_urlmdbp8 = param;
                                        else m_operations[m_operations.Count] = theline;
                                      }
                                      else
                                        if (theline.StartsWith("mdb_show_id"))
                                        {
                                          if (theline.StartsWith("mdb_show_id.scrub"))
                                          {
                                            // The dictionary is created on the first scrub line,
                                            // and each further mdb_show_id.scrub line adds a new
                                            // entry keyed by its position.
                                            if (m_mdbshowid == null)
                                            {
                                              m_mdbshowid = new Dictionary<int, string[]>();
                                              m_mdbshowid[0] = param;
                                            }
                                            else
                                            {
                                              m_mdbshowid[m_mdbshowid.Count] = param;
                                            }
                                          }
                                          // An mdb_show_id line that is neither .scrub nor .modify
                                          // is accepted without effect.
                                          if (theline.StartsWith("mdb_show_id.modify"))
                                          {
                                            m_operations[m_operations.Count] = theline;
                                          }
                                        }
                                        else
                                        {
                                          // For each element name N, this loop maps "mdb_N.scrub"
                                          // and "mdb_N.modify" lines onto m_mdbScrub. It expects
                                          // m_mdbScrub to have a property with the same name N
                                          // holding a Dictionary<int, string[]>.
                                          foreach (PropertyInfo _pi in typeof(IMdbElements<string>).GetProperties())
                                          {
                                            PropertyInfo _pi_mdbScrub = m_mdbScrub.GetType().GetProperty(_pi.Name);
                                            if (theline.StartsWith("mdb_" + _pi.Name + "."))
                                            {
                                              if (theline.StartsWith("mdb_" + _pi.Name + ".scrub"))
                                              {
                                                // The scrub dictionary is fetched by reflection, the
                                                // new parameters are added at key Count so that
                                                // several scrub lines stay in order, and the
                                                // dictionary is written back.
                                                Dictionary<int, string[]> l_pi_mdbScrub = (Dictionary<int, string[]>)(_pi_mdbScrub.GetValue(m_mdbScrub, null));
                                                l_pi_mdbScrub.Add(l_pi_mdbScrub.Count, param);
                                                _pi_mdbScrub.SetValue(m_mdbScrub, l_pi_mdbScrub, null);
                                                // customScrub marks the line as handled. Such a line
                                                // still falls through to the else branch below,
                                                // because it does not start with
                                                // "mdb_variable_element", "loop" or "end_loop", and
                                                // this flag keeps it from failing the syntax check
                                                // there.
                                                customScrub = true;
                                                break;
                                              }
                                              if (theline.StartsWith("mdb_" + _pi.Name + ".modify"))
                                              {
                                                bool doCustomModify = true;
                                                foreach (var attr in _pi.GetPublicCustomAttributes(false))
                                                {
                                                  // Elements marked DisableGenericIniModify are not
                                                  // queued here, but the line still counts as handled,
                                                  // so it raises no syntax error.
                                                  if (attr is DisableGenericIniModify)
                                                  {
                                                    doCustomModify = false;
                                                    break;
                                                  }
                                                }
                                                if (doCustomModify)
                                                {
                                                  m_operations[m_operations.Count] = theline;
                                                }
                                                customScrub = true;
                                                break;
                                              }
                                            }
                                          }
                                          if (theline.StartsWith("mdb_variable_element"))
                                          {
                                            if (theline.StartsWith("mdb_variable_element.scrub"))
                                            {
                                              // Works the same way as mdb_show_id: created lazily,
                                              // with each scrub line added at the next index.
                                              if (m_mdbvariableelement == null)
                                              {
                                                m_mdbvariableelement = new Dictionary<int, string[]>();
                                                m_mdbvariableelement[0] = param;
                                              }
                                              else
                                              {
                                                m_mdbvariableelement[m_mdbvariableelement.Count] = param;
                                              }
                                            }
                                            if (theline.StartsWith("mdb_variable_element.modify"))
                                            {
                                              m_operations[m_operations.Count] = theline;
                                            }
                                          }
                                          else
                                            if (theline.StartsWith("loop"))
                                            {
                                              m_operations[m_operations.Count] = theline;
                                              // Only loop lines ending in "|end" need CalcLoopEnd
                                              // after parsing.
                                              if (theline.EndsWith("|end")) hasloopEnd = true;
                                            }
                                            else
                                              if (theline.StartsWith("end_loop"))
                                              {
                                                m_operations[m_operations.Count] = theline;
                                              }
                                              else
                                              {
                                                if (theline.StartsWith("scope"))
                                                {
                                                  m_operations[m_operations.Count] = theline;
                                                  // addscope defers AddScope until the whole file has
                                                  // been read.
                                                  addscope = true;
                                                }
                                                if (theline.StartsWith("end_scope"))
                                                {
                                                  m_operations[m_operations.Count] = theline;
                                                }

                                                if (!customScrub)
                                                {
                                                  // Any line that reaches this point without being
                                                  // handled and matches the modify or scrub pattern
                                                  // names an unknown element, and its captured name is
                                                  // reported.
                                                  Match syntaxMatch = _expModify.Match(theline);
                                                  if (syntaxMatch.Success)
                                                    throw new FENRIREL.Common.InvalidSyntaxException(string.Format("Unkown element to modify: {0}", syntaxMatch.Groups[1].Value));
                                                  syntaxMatch = _expScrub.Match(theline);
                                                  if (syntaxMatch.Success)
                                                    throw new FENRIREL.Common.InvalidSyntaxException(string.Format("Unkown element to scrub: {0}", syntaxMatch.Groups[1].Value));
                                                }
                                              }
                                        }
                }
              }
          }
          // When no header lines were present, key 0 is given a null value, so that after a
          // successful parse key 0 exists in both header dictionaries.
          if (m_dict_urlprimarysearchheaders.Keys.Count == 0) m_dict_urlprimarysearchheaders[0] = null;
          if (m_dict_urlmdbheaders.Keys.Count == 0) m_dict_urlmdbheaders[0] = null;
        }
        catch (FENRIREL.Common.InvalidSyntaxException e)
        {
          // The exception gets the located file and the current line, and "throw;" then rethrows
          // it with its original stack trace.
          e.File = iniFileLocated;
          e.Line = currentLine;
          throw;
        }

        FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, string.Format("found: {0} -- Revision {1}", iniFileLocated, Header.Revision.NumberString), true, Log.OutputType.All);
        FENRIREL.Common.ConsoleVersion appVersion = (FENRIREL.Common.ConsoleVersion) System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        // A newer required version only logs warnings and pauses through Utils.Wait(5); processing
        // then goes on with this file.
        if ((FENRIREL.Common.ConsoleVersion) Header.MinSw > appVersion)
        {
          Log.LogLine(FENRIREL.Common.Log.Lvl.Warning, string.Format(@"Incompatible version of {0}", iniFileLocated), true, Log.OutputType.All);
          Log.LogLine(FENRIREL.Common.Log.Lvl.Warning, string.Format(@"SW {0} should be >= SiteIni {1}: ", appVersion, Header.MinSw), true, Log.OutputType.All);
          Log.LogLine(FENRIREL.Common.Log.Lvl.Warning, string.Format(@"Upgrade your LorveTro+Plus version to {0} or higher!! @http://www.epg-grabber.example/download", Header.MinSw), true, Log.OutputType.All);
          Utils.Wait(5);
        }

        // AddScope and CalcLoopEnd run on the raw ini lines, before VerifyIni checks the scope
        // structure and ConvertIniCommands turns them into commands.
        if (addscope) { siteini.AddScope(m_operations, site); }
        if (hasloopEnd) { siteini.CalcLoopEnd(m_operations, site); }
        siteini.VerifyIni("scope", "mdb", m_operations, site);
        m_operations = siteini.ConvertIniCommands(m_operations);
        m_operations = siteini.CleanupIni(m_operations);
        // The scope list is built from the final, cleaned operations, so the keys it refers to are
        // those left after CleanupIni.
        m_scopelist = EvaluateScopes(m_operations);


      }
    }

  }
}
