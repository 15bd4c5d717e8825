/*
 * Scrapes metadata from a fetched show page held in m_actualpage and scores how well that page
 * matches a show node from an XML guide. For each element kind, every MdbIni entry of that kind is
 * converted by Convert2Scrub, the scrub object's ElementName is set, and scrub.GetElements
 * extracts text, with several hits joined by '|'. GetMusthaveCompare and GetOptionalCompare
 * compare scraped titles, sub-titles, dates, directors and actors with the XML node and count
 * points, while GetElements fills every m_mdb field and logs what it found. The methods share the
 * m_mdb fields, m_convertedscrubstring and the scrub object, so each call overwrites what the
 * previous one left there. Because GetElements fills title, sub-title, actor, director, production
 * date and episode id only while they are empty, values a compare method left in those fields are
 * kept when the compare runs first.
 */
using System;
using System.Collections.Generic;
using System.Xml;


namespace LorveTro
{
  internal partial class PostProcess
  {
    #region Class MdbScrub

    public partial class MdbScrub
    {
      /// <summary>
      /// Returns true when at least one of the fourteen logged fields holds text after scraping and
      /// the scrub operations; the six temp fields are scraped but never logged and never set
      /// found, and type matters only for trimming the episode id.
      /// </summary>
      public bool GetElements(MdbIni mi, string type)
      {
        // found is set only in the logging block at the end, after all scraping and operations
        // have run.
        bool found = false;
        // title
        if (mi.MdbTitle != null && m_mdbtitle == "")
        {
          // The emptiness guard above means a title already present, for example one rebuilt by
          // GetMusthaveCompare, is kept and not scraped again.
          foreach (KeyValuePair<int, string[]> element in mi.MdbTitle)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbTitle";
            // Each entry appends '|' plus its result and the leading '|' is then cut, so hits 'A'
            // then 'B' give 'A|B', an empty first hit leaves the field empty, and 'A' then an
            // empty hit gives 'A|'.
            m_mdbtitle += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbtitle.StartsWith("|")) { m_mdbtitle = m_mdbtitle.Substring(1); }
          }
          // One dot per element kind that yielded text acts as a console progress marker; the temp
          // kinds print none.
          if (m_mdbtitle != "") { Console.Write("."); }
        }
        // subtitle
        if (mi.MdbSubTitle != null && m_mdbsubtitle == "")
        {
          // Same guarded accumulation as the title, into m_mdbsubtitle.
          foreach (KeyValuePair<int, string[]> element in mi.MdbSubTitle)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbSubTitle";
            m_mdbsubtitle += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbsubtitle.StartsWith("|")) { m_mdbsubtitle = m_mdbsubtitle.Substring(1); }
          }
          if (m_mdbsubtitle != "") { Console.Write("."); }
        }

        // actor
        if (mi.MdbActor != null && m_mdbactor == "")
        {
          // Actors stay as one '|'-joined list here; the log below shows only the first one.
          foreach (KeyValuePair<int, string[]> element in mi.MdbActor)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbActor";
            m_mdbactor += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbactor.StartsWith("|")) { m_mdbactor = m_mdbactor.Substring(1); }
          }
          if (m_mdbactor != "") { Console.Write("."); }
        }
        // director
        if (mi.MdbDirector != null && m_mdbdirector == "")
        {
          // Directors are gathered the same way; only the first is logged.
          foreach (KeyValuePair<int, string[]> element in mi.MdbDirector)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbDirector";
            m_mdbdirector += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbdirector.StartsWith("|")) { m_mdbdirector = m_mdbdirector.Substring(1); }
          }
          if (m_mdbdirector != "") { Console.Write("."); }
        }
        // productiondate
        if (mi.MdbProductionDate != null && m_mdbproductiondate == "")
        {
          // The raw scraped text is kept here; ExtractProductionDate is applied only in
          // GetOptionalCompare.
          foreach (KeyValuePair<int, string[]> element in mi.MdbProductionDate)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbProductionDate";
            m_mdbproductiondate += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbproductiondate.StartsWith("|")) { m_mdbproductiondate = m_mdbproductiondate.Substring(1); }
          }
          if (m_mdbproductiondate != "") { Console.Write("."); }
        }
        // episodeid
        if (mi.MdbEpisodeId != null && m_mdbepisodeid == "")
        {
          // For series only the first '|' part of this value survives, after the operations have
          // run.
          foreach (KeyValuePair<int, string[]> element in mi.MdbEpisodeId)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbEpisodeId";
            m_mdbepisodeid += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbepisodeid.StartsWith("|")) { m_mdbepisodeid = m_mdbepisodeid.Substring(1); }
          }
          if (m_mdbepisodeid != "") { Console.Write("."); }
        }
        // episode
        if (mi.MdbEpisode != null)
        {
          // From episode on there is no emptiness guard, so a repeated call appends this call's
          // hits to whatever the field already holds.
          foreach (KeyValuePair<int, string[]> element in mi.MdbEpisode)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbEpisode";
            m_mdbepisode += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbepisode.StartsWith("|")) { m_mdbepisode = m_mdbepisode.Substring(1); }
          }
          if (m_mdbepisode != "") { Console.Write("."); }
        }
        // starrating
        if (mi.MdbStarRating != null)
        {
          // Star rating uses ElementName 'MdbStarrating' with a lower-case r, unlike the MdbIni
          // member name.
          foreach (KeyValuePair<int, string[]> element in mi.MdbStarRating)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbStarrating";
            m_mdbstarrating += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbstarrating.StartsWith("|")) { m_mdbstarrating = m_mdbstarrating.Substring(1); }
          }
          if (m_mdbstarrating != "") { Console.Write("."); }
        }
        // starratingvotes
        if (mi.MdbStarRatingVotes != null)
        {
          // Vote counts are logged in full, not truncated.
          foreach (KeyValuePair<int, string[]> element in mi.MdbStarRatingVotes)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbStarratingVotes";
            m_mdbstarratingvotes += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbstarratingvotes.StartsWith("|")) { m_mdbstarratingvotes = m_mdbstarratingvotes.Substring(1); }
          }
          if (m_mdbstarratingvotes != "") { Console.Write("."); }
        }
        // commentsummary
        if (mi.MdbCommentSummary != null)
        {
          foreach (KeyValuePair<int, string[]> element in mi.MdbCommentSummary)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbCommentSummary";
            m_mdbcommentsummary += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbcommentsummary.StartsWith("|")) { m_mdbcommentsummary = m_mdbcommentsummary.Substring(1); }
          }
          if (m_mdbcommentsummary != "") { Console.Write("."); }
        }
        // review
        if (mi.MdbReview != null)
        {
          // Review is the only kind that is also passed through scrub.Cleanup.
          foreach (KeyValuePair<int, string[]> element in mi.MdbReview)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbReview";
            m_mdbreview += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbreview.StartsWith("|")) { m_mdbreview = m_mdbreview.Substring(1); }
            // Cleanup runs on the whole joined string after every entry, so text from earlier
            // entries is cleaned again on each pass.
            m_mdbreview = scrub.Cleanup(m_mdbreview, "", null);
          }
          if (m_mdbreview != "") { Console.Write("."); }
        }
        // plot
        if (mi.MdbPlot != null)
        {
          foreach (KeyValuePair<int, string[]> element in mi.MdbPlot)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbPlot";
            m_mdbplot += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbplot.StartsWith("|")) { m_mdbplot = m_mdbplot.Substring(1); }
          }
          if (m_mdbplot != "") { Console.Write("."); }
        }
        // description
        if (mi.MdbDescription != null)
        {
          // Description is logged truncated to 60 characters below.
          foreach (KeyValuePair<int, string[]> element in mi.MdbDescription)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbDescription";
            m_mdbdescription += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbdescription.StartsWith("|")) { m_mdbdescription = m_mdbdescription.Substring(1); }
          }
          if (m_mdbdescription != "") { Console.Write("."); }
        }
        // showicon
        if (mi.MdbShowIcon != null)
        {
          foreach (KeyValuePair<int, string[]> element in mi.MdbShowIcon)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "MdbShowIcon";
            m_mdbshowicon += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbshowicon.StartsWith("|")) { m_mdbshowicon = m_mdbshowicon.Substring(1); }
          }
          if (m_mdbshowicon != "") { Console.Write("."); }
        }
        // Temp_1
        if (mi.MdbTemp_1 != null)
        {
          // The six temp kinds use lower-case element names, print no progress dot and are not
          // logged; apart from being scraped, they appear only in the operations list below.
          foreach (KeyValuePair<int, string[]> element in mi.MdbTemp_1)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "mdb_temp_1";
            m_mdbtemp_1 += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbtemp_1.StartsWith("|")) { m_mdbtemp_1 = m_mdbtemp_1.Substring(1); }
          }
        }
        // Temp_2
        if (mi.MdbTemp_2 != null)
        {
          foreach (KeyValuePair<int, string[]> element in mi.MdbTemp_2)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "mdb_temp_2";
            m_mdbtemp_2 += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbtemp_2.StartsWith("|")) { m_mdbtemp_2 = m_mdbtemp_2.Substring(1); }
          }
        }
        // Temp_3
        if (mi.MdbTemp_3 != null)
        {
          foreach (KeyValuePair<int, string[]> element in mi.MdbTemp_3)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "mdb_temp_3";
            m_mdbtemp_3 += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbtemp_3.StartsWith("|")) { m_mdbtemp_3 = m_mdbtemp_3.Substring(1); }
          }
        }
        // Temp_4
        if (mi.MdbTemp_4 != null)
        {
          foreach (KeyValuePair<int, string[]> element in mi.MdbTemp_4)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "mdb_temp_4";
            m_mdbtemp_4 += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbtemp_4.StartsWith("|")) { m_mdbtemp_4 = m_mdbtemp_4.Substring(1); }
          }
        }
        // Temp_5
        if (mi.MdbTemp_5 != null)
        {
          foreach (KeyValuePair<int, string[]> element in mi.MdbTemp_5)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "mdb_temp_5";
            m_mdbtemp_5 += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbtemp_5.StartsWith("|")) { m_mdbtemp_5 = m_mdbtemp_5.Substring(1); }
          }
        }
        // Temp_6
        if (mi.MdbTemp_6 != null)
        {
          foreach (KeyValuePair<int, string[]> element in mi.MdbTemp_6)
          {
            m_convertedscrubstring = Convert2Scrub(element.Value);
            scrub.ElementName = "mdb_temp_6";
            m_mdbtemp_6 += "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
            if (m_mdbtemp_6.StartsWith("|")) { m_mdbtemp_6 = m_mdbtemp_6.Substring(1); }
          }
        }

        // Scrub the results
        var selectedOps = new[]
                            {
                              "mdb_title", "mdb_subtitle", "mdb_episode_id", "mdb_episode", "mdb_actor", "mdb_director",
                              "mdb_productiondate", "mdb_starrating", "mdb_starratingvotes", "mdb_commentsummary", "mdb_review", "mdb_plot",
                              "mdb_description", "mdb_showicon", "mdb_temp_1", "mdb_temp_2", "mdb_temp_3", "mdb_temp_4", "mdb_temp_5", "mdb_temp_6"
                            };
        // The operations run once, after every element has been scraped, and only when mdbini has
        // any configured; SelectedOperations receives the twenty element names listed above. After
        // them, for type 'series' the episode id keeps only its first part, e.g. '12|34' becomes
        // '12'.
        if (mdbini.Operations.Count > 0) { scrub.ScrubOperations(SelectedOperations(selectedOps), "mdb", false, false); }

        // Prepare results
        if (type == "series") { m_mdbepisodeid = m_mdbepisodeid.Split('|')[0]; }
        // find an (episode_id) element
        if (m_mdbepisodeid != "") { Program.utils.Log("EpisodeId = " + m_mdbepisodeid); found = true; }
        // find an (episode) element
        if (m_mdbepisode != "") { Program.utils.Log("Episode = " + m_mdbepisode); found = true; }
        // find a title element
        if (m_mdbtitle != "") { Program.utils.Log("Title = " + m_mdbtitle); found = true; }
        // find a sub-title element
        if (m_mdbsubtitle != "") { Program.utils.Log("Subtitle = " + m_mdbsubtitle); found = true; }
        // find a star-rating element
        if (m_mdbstarrating != "") { Program.utils.Log("Starrating = " + m_mdbstarrating); found = true; }
        // find a description element
        if (m_mdbdescription != "") { var neclen = m_mdbdescription.Length; var postfix = ""; if (neclen > 60) { neclen = 60; postfix = " ...."; } Program.utils.Log("Description = " + m_mdbdescription.Substring(0, neclen) + postfix); found = true; }
        // find an actor element
        if (m_mdbactor != "") { var fa = m_mdbactor.Split('|')[0]; Program.utils.Log("Actor = " + fa); found = true; }
        // find a director element
        if (m_mdbdirector != "") { var fd = m_mdbdirector.Split('|')[0]; Program.utils.Log("Director = " + fd); found = true; }
        // find a production date element
        if (m_mdbproductiondate != "") { Program.utils.Log("Productiondate = " + m_mdbproductiondate); found = true; }
        // find a starratingvotes element
        if (m_mdbstarratingvotes != "") { Program.utils.Log("Starratingvotes = " + m_mdbstarratingvotes); found = true; }
        // find a commentsummary element
        if (m_mdbcommentsummary != "") { var fc = m_mdbcommentsummary.Split('|')[0]; Program.utils.Log("First CommentSummary = " + fc); found = true; }
        // find a review element
        if (m_mdbreview != "") { var neclen = m_mdbreview.Length; var postfix = ""; if (neclen > 60) { neclen = 60; postfix = " ...."; } Program.utils.Log("Review = " + m_mdbreview.Substring(0, neclen) + postfix); found = true; }
        // find a plot element
        if (m_mdbplot != "") { var neclen = m_mdbplot.Length; var postfix = ""; if (neclen > 60) { neclen = 60; postfix = " ...."; } Program.utils.Log("Plot = " + m_mdbplot.Substring(0, neclen) + postfix); found = true; }
        // Long values are cut for the log only: a 100-character value logs its first 60 characters
        // followed by ' ....', while one of 60 or fewer is logged whole; the field itself is
        // unchanged.
        if (m_mdbshowicon != "") { var neclen = m_mdbshowicon.Length; var postfix = ""; if (neclen > 60) { neclen = 60; postfix = " ...."; } Program.utils.Log("ShowIcon = " + m_mdbshowicon.Substring(0, neclen) + postfix); found = true; }
        // found stays false only when none of the fourteen logged fields holds text; the temp
        // fields do not count.
        if (!found) { Program.utils.Log("No usefull data in MDB site!!"); Console.WriteLine("No usefull data in MDB site!!"); }
        // Ends the line of progress dots written while scraping.
        Console.Write("\n");
        return found;
      }

      /// <summary>
      /// Scores the must-have items for a movie or series: each listed item that matches adds one
      /// point, and the result is either the full item count or -10 when any item does not match.
      /// Both handled items stop trying entries once m_actualpage holds the 404 error text.
      /// </summary>
      public int GetMusthaveCompare(MdbIni mi, XmlNode show, string type)
      {
        int points = 0;
        string[] must = null;
        int musttot = 0;

        // Only 'movies' and 'series' choose a list; musttot is the number of items that must all
        // score.
        switch (type)
        {
          case "movies":
            must = mdbconfig.MovieMatchMust;
            musttot = mdbconfig.MovieMatchMust.Length;
            break;
          case "series":
            must = mdbconfig.SerieMatchMust;
            musttot = mdbconfig.SerieMatchMust.Length;
            break;
        }

        // An empty list skips all scoring, and the method returns 0 rather than -10.
        if (must.Length > 0)
        {
          foreach (string elem in must)
          {
            // Only 'title' and 'sub-title' are handled; any other must item scores nothing and so
            // forces the -10 result below.
            switch (elem)
            {
              case ("title"):
                // Title match
                if (mi.MdbTitle != null)
                {
                  // All direct title children of the show node are comparison targets.
                  var xmltitles = show.SelectNodes("title");
                  var ar_title = new string[xmltitles.Count];

                  for (int i = 0; i < xmltitles.Count; i++) { ar_title[i] = xmltitles[i].InnerText; }

                  var tmatch = "";
                  var titlecount = 0;
                  // Each MdbTitle entry is tried in turn until one matches; titlecount counts
                  // entries that produced text but did not match.
                  foreach (KeyValuePair<int, string[]> element in mi.MdbTitle)
                  {
                    m_convertedscrubstring = Convert2Scrub(element.Value);
                    // When invalid showid, return the 404 error. Issue a log and break.
                    if (m_actualpage == @"The remote server returned an error: (404) Not Found.") { Program.utils.Log("--> " + mdbscrub.ShowIds[MdbRun] + " not a valid ShowId!"); break; }
                    // scrub
                    scrub.ElementName = "MdbTitle";
                    // The hit replaces m_mdbtitle rather than appending, so only this entry's
                    // titles are compared.
                    m_mdbtitle = scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                    var selectedOps = new[] { "mdb_title", "mdb_temp_1", "mdb_temp_2", "mdb_temp_3", "mdb_temp_4", "mdb_temp_5", "mdb_temp_6" };
                    if (mdbini.Operations.Count > 0) { scrub.ScrubOperations(SelectedOperations(selectedOps), "mdb", false, false); }
                    if (m_mdbtitle != "")
                    {
                      // tmatch gathers the hits of every entry tried, including the matching one,
                      // for the merged list built after the loop.
                      if (tmatch != "") { tmatch += "|" + m_mdbtitle; }
                      else { tmatch = m_mdbtitle; }
                      var mdbtitles = m_mdbtitle.Split('|');
                      var fl_max = 0.0F;
                      var fl_levdist = 0.0F;
                      // Every XML title is compared with every scraped title and the highest
                      // TitleMatchLev score is kept; scores 0.4, 0.9 and 0.7 give 0.9.
                      foreach (string t1 in ar_title)
                      {
                        foreach (string t2 in mdbtitles)
                        {
                          fl_levdist = Program.utils.TitleMatchLev(t2, t1);
                          if (fl_levdist > fl_max) { fl_max = fl_levdist; }
                        }
                      }
                      // Reaching mdbini.StringMatch scores the point and stops further entries, so
                      // the title item gives at most one point.
                      if (fl_max >= mdbini.StringMatch)
                      {
                        points++;
                        // FirstTitleMatch is set only when no earlier entry produced non-matching
                        // text; entries that scraped nothing do not count against it.
                        if (titlecount == 0) { mdbscrub.FirstTitleMatch = true; }
                        break;
                      }
                      titlecount++;
                    }
                  }
                  // After the loop the gathered hits from all tried entries go through
                  // RemoveDuplicates with the same StringMatch threshold, and m_mdbtitle is
                  // rebuilt from what remains.
                  var ar_tmatch = tmatch.Split('|');
                  var ar_tjunk = Program.utils.RemoveDuplicates(ar_tmatch, "title", mdbini.StringMatch, false, "all");
                  m_mdbtitle = "";
                  // Joins the kept titles with '|' and no leading separator, e.g. 'A' and 'B' give
                  // 'A|B'.
                  foreach (string st in ar_tjunk)
                  {
                    if (m_mdbtitle == "")
                    {
                      m_mdbtitle = st;
                    }
                    else
                    {
                      m_mdbtitle += "|" + st;
                    }
                  }
                }
                break;

              case ("sub-title"):
                // Sub-title match
                if (mi.MdbSubTitle != null)
                {
                  // All direct sub-title children of the show node are comparison targets.
                  var xmlsubtitles = show.SelectNodes("sub-title");
                  var ar_sub = new string[xmlsubtitles.Count];

                  for (int i = 0; i < xmlsubtitles.Count; i++) { ar_sub[i] = xmlsubtitles[i].InnerText; }

                  // As with titles, entries are tried until one matches, but no hits are gathered
                  // across entries.
                  foreach (KeyValuePair<int, string[]> element in mi.MdbSubTitle)
                  {
                    m_convertedscrubstring = Convert2Scrub(element.Value);
                    // When invalid showid, return the 404 error. Issue a log and break.
                    if (m_actualpage == @"The remote server returned an error: (404) Not Found.") { Program.utils.Log("--> " + mdbscrub.ShowIds[MdbRun] + " not a valid ShowId!"); break; }
                    // scrub
                    scrub.ElementName = "MdbSubTitle";
                    m_mdbsubtitle = scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                    var selectedOps = new[] { "mdb_subtitle", "mdb_temp_1", "mdb_temp_2", "mdb_temp_3", "mdb_temp_4", "mdb_temp_5", "mdb_temp_6" };
                    if (mdbini.Operations.Count > 0) { scrub.ScrubOperations(SelectedOperations(selectedOps), "mdb", false, false); }
                    if (m_mdbsubtitle != "")
                    {
                      var mdbsubtitles = m_mdbsubtitle.Split('|');
                      var fl_max = 0.0F;
                      var fl_levdist = 0.0F;
                      // bestname records the scraped sub-title with the highest score; only a
                      // strictly higher score replaces it, so on a tie the first found is kept.
                      var bestname = "";
                      foreach (string t1 in ar_sub)
                      {
                        foreach (string t2 in mdbsubtitles)
                        {
                          fl_levdist = Program.utils.TitleMatchLev(t2, t1);
                          if (fl_levdist > fl_max)
                          {
                            fl_max = fl_levdist;
                            bestname = t2;
                          }
                        }
                      }
                      // Stop at the first matching scrub string, so the sub-title item scores at
                      // most one point. m_mdbsubtitle then keeps that string's best name; when no
                      // string matches, it is left empty.
                      if (fl_max >= mdbini.StringMatch)
                      {
                        points++;
                        m_mdbsubtitle = bestname;
                        break;
                      } else
                      {
                        m_mdbsubtitle = "";
                      }
                    }
                  }
                }
                break;
            }



          }
          // With must = {title, sub-title}, musttot is 2; a title match alone gives 1, which is
          // replaced by -10.
          if (points < musttot) { points = -10; }
        }
        return points;
      }

      /// <summary>
      /// Counts optional matches between the scraped page and the show node; there is no penalty,
      /// so a miss simply adds nothing.
      /// </summary>
      public int GetOptionalCompare(MdbIni mi, XmlNode show, string type)
      {
        int points = 0;
        string[] optional = null;
        // Only 'movies' and 'series' choose a list of optional items.
        switch (type)
        {
          case "movies":
            optional = mdbconfig.MovieMatchOptional;
            break;
          case "series":
            optional = mdbconfig.SerieMatchOptional;
            break;
        }
        // Items other than productiondate, director and actor score nothing.
        foreach (string elem in optional)
        {
          switch (elem)
          {
            case ("productiondate"):
              // Date match
              if (mi.MdbProductionDate != null && show.SelectSingleNode("date") != null)
              {

                // Every production-date entry is compared with no break, so each entry whose date
                // matches adds a point and this item can score more than one.
                foreach (KeyValuePair<int, string[]> element in mi.MdbProductionDate)
                {
                  m_convertedscrubstring = Convert2Scrub(element.Value);
                  scrub.ElementName = "MdbProductionDate";
                  // Overwrites m_mdbproductiondate, so afterwards it holds the last entry's
                  // extracted date, which the guard in GetElements then keeps.
                  m_mdbproductiondate = scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                  // ExtractProductionDate reduces the scraped text before the comparison and
                  // before the operations run.
                  m_mdbproductiondate = scrub.ExtractProductionDate(m_mdbproductiondate);
                  var selectedOps = new[] { "mdb_productiondate", "mdb_temp_1", "mdb_temp_2", "mdb_temp_3", "mdb_temp_4", "mdb_temp_5", "mdb_temp_6" };
                  if (mdbini.Operations.Count > 0) { scrub.ScrubOperations(SelectedOperations(selectedOps), "mdb", false, false); }

                  var xmldate = "";
                  var xmlproductiondate = show.SelectSingleNode("date");
                  if (xmlproductiondate != null)
                  {
                    xmldate = xmlproductiondate.InnerText;
                  }
                  // The test is exact string equality with the date element's text, with no
                  // parsing or tolerance.
                  if (xmldate == m_mdbproductiondate)
                  {
                    points++;
                  }
                }
              }
              break;
            case ("director"):
              // Director match
              if (mi.MdbDirector != null && show.SelectSingleNode("credits//director") != null)
              {
                // Each director entry is tried until one matches; the break leaves the entry loop,
                // so director scores at most one point.
                foreach (KeyValuePair<int, string[]> element in mi.MdbDirector)
                {
                  m_convertedscrubstring = Convert2Scrub(element.Value);
                  scrub.ElementName = "MdbDirector";
                  // m_mdbdirector keeps the hits of the last entry tried, which GetElements later
                  // keeps rather than rescraping.
                  m_mdbdirector = scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                  var selectedOps = new[] { "mdb_director", "mdb_temp_1", "mdb_temp_2", "mdb_temp_3", "mdb_temp_4", "mdb_temp_5", "mdb_temp_6" };
                  if (mdbini.Operations.Count > 0) { scrub.ScrubOperations(SelectedOperations(selectedOps), "mdb", false, false); }

                  var xmldirector = "";
                  // 'credits//director' selects the first director anywhere under the credits
                  // child; only that one is compared.
                  var xmldirectoroverview = show.SelectSingleNode("credits//director");
                  if (xmldirectoroverview != null)
                  {
                    // RemoveNoNameComponents is applied to the XML name before it is compared with
                    // NameMatchLev.
                    xmldirector = Program.utils.RemoveNoNameComponents(xmldirectoroverview.InnerText);
                    var dd = m_mdbdirector.Split('|');
                    var fl_max = 0.0F;
                    var fl_levdist = 0.0F;
                    foreach (string s in dd)
                    {
                      // Each scraped director is scored against the XML name and the best score
                      // decides, using the same StringMatch threshold as titles.
                      fl_levdist = Program.utils.NameMatchLev(s, xmldirector);
                      if (fl_levdist > fl_max) { fl_max = fl_levdist; }
                    }
                    if (fl_max >= mdbini.StringMatch) { points++; break; }
                  }
                }
              }
              break;
            case ("actor"):
              // Main actor match
              if (mi.MdbActor != null && show.SelectSingleNode("credits//actor") != null)
              {
                // We normally always only use the first occurrence in the actor list in the xml
                // Only the first, as in the mdb default list, always the first actor is listed as the most important actor....
                foreach (KeyValuePair<int, string[]> element in mi.MdbActor)
                {
                  // Mirrors the director check: the best NameMatchLev over the scraped actors
                  // against the first XML actor must reach StringMatch, and the first matching
                  // entry ends the loop.
                  m_convertedscrubstring = Convert2Scrub(element.Value);
                  scrub.ElementName = "MdbActor";
                  // m_mdbactor keeps the last tried entry's hits, which GetElements later keeps
                  // rather than rescraping.
                  m_mdbactor = scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                  var selectedOps = new[] { "mdb_actor", "mdb_temp_1", "mdb_temp_2", "mdb_temp_3", "mdb_temp_4", "mdb_temp_5", "mdb_temp_6" };
                  if (mdbini.Operations.Count > 0) { scrub.ScrubOperations(SelectedOperations(selectedOps), "mdb", false, false); }

                  var xmlactor = "";
                  var xmlactoroverview = show.SelectSingleNode("credits//actor");
                  if (xmlactoroverview != null)
                  {
                    xmlactor = Program.utils.RemoveNoNameComponents(xmlactoroverview.InnerText);
                    var aa = m_mdbactor.Split('|');
                    var fl_max = 0.0F;
                    var fl_levdist = 0.0F;
                    foreach (string s in aa)
                    {
                      fl_levdist = Program.utils.NameMatchLev(s, xmlactor);
                      if (fl_levdist > fl_max) { fl_max = fl_levdist; }
                    }
                    if (fl_max >= mdbini.StringMatch) { points++; break; }
                  }
                }
              }
              break;
          }
        }
        // With the list {productiondate, director}, one matching date entry and a matching
        // director give 2.
        return points;
      }
    }
    #endregion
  }
}
