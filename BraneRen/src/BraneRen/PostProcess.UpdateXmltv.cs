/*
 * Rewrites one XMLTV programme element in place, using rule templates and looked-up metadata for
 * the show. Update first calls EpgElements on the node. It then copies the metadata in ms into the
 * mdb-prefixed fields and expands each rule list in rx into per-field strings, evaluating quoted
 * tokens through Expand. Last, it edits the DOM. An expanded "" for a field deletes that field's
 * elements, while non-empty results become new elements. Each new element is inserted after the
 * last element of a neighbouring tag, so the children keep the XMLTV DTD order. The metadata copy
 * runs before any Expand call, and all expansion runs before any DOM edit.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using FENRIREL.Common;

namespace BraneRen
{
    internal partial class PostProcess
    {
        #region Inner Classes
        private partial class UpdateXmltv
        {

            /// <summary>
            /// xn is the programme element that is edited in place. ms may be null; the
            /// mdb-prefixed fields then keep whatever they held before the call. Every rx list is
            /// read through Count with no null check, so each must exist. The int keys of each list
            /// are used as array indexes, so they must run from 0 to Count-1.
            /// </summary>
            public void Update(XmlNode xn, MdbScrub ms, RexConfig rx)
            {
                // Runs before any epg-prefixed field is read below. Whether those values are empty
                // decides, for each field, whether new elements replace the node's own elements or
                // are inserted next to a neighbouring tag.
                EpgElements(xn);

                // Results of the rule expansion. Each array has one slot per rule entry and runs
                // parallel to its Language, Type or System companion. The single strings, apart
                // from xProductionDate, are only ever set to "", which means delete. A result that
                // is still null at the end leaves the node's existing elements for that field
                // untouched.
                string[] xTitle = null;
                string[] xTitleLanguage = null;
                string[] xSubTitle = null;
                string[] xSubTitleLanguage = null;
                string[] xDescription = null;
                string[] xDescriptionLanguage = null;
                string[] xReview = null;
                string[] xReviewType = null;
                string xCredits = null;
                string[] xDirector = null;
                string[] xActor = null;
                string xPresenter = null;
                string xWriter = null;
                string xProducer = null;
                string xComposer = null;
                string xCommentator = null;
                string xRating = null;
                string[] xCategory = null;
                string[] xCategoryLanguage = null;
                string xProductionDate = null;
                string[] xStarRating = null;
                string[] xStarRatingSystem = null;
                string[] xEpisode = null;
                string[] xEpisodeSystem = null;
                string[] xShowIcon = null;
                string xAspect = null;
                string xQuality = null;

                #region mdbScrub

                // Without a metadata result this whole block is skipped, so no mdb-prefixed field
                // is reset for this programme.
                if (ms != null)
                {
                    if (ms.ShowIds != null) // might be null if error in xml
                    {
                        // Only the first show id is used. When the lookup gave no ids, "" is
                        // stored.
                        mdbshowid = ms.ShowIds[0];
                    }
                    else
                    {
                        mdbshowid = "";
                    }
                    // There is no else branch here or for starratingvotes below, so an empty value
                    // leaves the earlier field value in place instead of clearing it.
                    if (ms.mdb.episode_id != "")
                    {
                        mdbepisodeid = Utils.stripNonValidXMLCharacters(ms.mdb.episode_id);
                    }
                    if (ms.mdb.episode != "")
                    {
                        mdbepisodenum = Utils.stripNonValidXMLCharacters(ms.mdb.episode);
                        // mdbepisodesystem is only overwritten when an episode number is present
                        // and the system value is non-empty; otherwise the previous value stays.
                        if (mi.EpisodeSystem != "")
                        {
                            mdbepisodesystem = mi.EpisodeSystem;
                        }
                    }
                    else
                    {
                        mdbepisodenum = "";
                    }
                    if (ms.mdb.title != "")
                    {
                        // Only the text before the first '|' is kept. For example, "Name|Part Two"
                        // gives "Name", and a title with no '|' is kept whole.
                        mdbtitle = Utils.stripNonValidXMLCharacters(ms.mdb.title).Split('|')[0]; // remove possible subtitle
                    }
                    else
                    {
                        mdbtitle = "";
                    }
                    if (ms.mdb.subtitle != "")
                    {
                        mdbsubtitle = Utils.stripNonValidXMLCharacters(ms.mdb.subtitle);
                    }
                    else
                    {
                        mdbsubtitle = "";
                    }
                    if (ms.mdb.starrating != "")
                    {
                        // The rating is rescaled into the range 0 to StarRatingMax: subtract,
                        // multiply, clamp, then round to one decimal. For example, 6.0 with
                        // subtract 2, multiply 0.5 and max 5 becomes 2.0 and is stored as "2/5". A
                        // raw 8.2 with subtract 1 and multiply 1 becomes 7.2 and is clamped to
                        // "5/5". The subtract and multiply steps are skipped at 0 and 1, where
                        // they would change nothing.
                        double sr = Utils.ConvertToDouble(ms.mdb.starrating);
                        if (mdbconfig.StarRatingSubtract != 0.0f)
                        {
                            sr -= mdbconfig.StarRatingSubtract;
                        }
                        if (mdbconfig.StarRatingMultiply != 1.0f)
                        {
                            sr *= mdbconfig.StarRatingMultiply;
                        }
                        if (sr > mdbconfig.StarRatingMax)
                        {
                            sr = mdbconfig.StarRatingMax;
                        }
                        if (sr < 0)
                        {
                            sr = 0;
                        }
                        // Math.Round defaults to round-half-to-even, so an exact midpoint such as
                        // 3.25 becomes 3.2, not 3.3.
                        sr = Math.Round(sr, 1);
                        // Both numbers are formatted with the current culture, so under a
                        // comma-decimal culture 2.5 is written as "2,5/5".
                        mdbstarrating = sr.ToString(CultureInfo.CurrentCulture) + "/" + mdbconfig.StarRatingMax;
                    }
                    else
                    {
                        mdbstarrating = "";
                    }
                    if (ms.mdb.starratingvotes != "")
                    {
                        mdbstarratingvotes = ms.mdb.starratingvotes;
                    }
                    if (ms.mdb.category != "")
                    {
                        mdbcategory = Utils.stripNonValidXMLCharacters(ms.mdb.category);
                    }
                    else
                    {
                        mdbcategory = "";
                    }
                    if (ms.mdb.commentsummary != "")
                    {
                        mdbcommentsummary = Utils.stripNonValidXMLCharacters(ms.mdb.commentsummary);
                    }
                    else
                    {
                        mdbcommentsummary = "";
                    }
                    if (ms.mdb.review != "")
                    {
                        mdbreview = Utils.stripNonValidXMLCharacters(ms.mdb.review);
                    }
                    else
                    {
                        mdbreview = "";
                    }
                    if (ms.mdb.plot != "")
                    {
                        mdbplot = Utils.stripNonValidXMLCharacters(ms.mdb.plot);
                    }
                    else
                    {
                        mdbplot = "";
                    }
                    if (ms.mdb.description != "")
                    {
                        mdbdescription = Utils.stripNonValidXMLCharacters(ms.mdb.description);
                    }
                    else
                    {
                        mdbdescription = "";
                    }
                    if (ms.mdb.showicon != "")
                    {
                        mdbshowicon = Utils.stripNonValidXMLCharacters(ms.mdb.showicon);
                    }
                    else
                    {
                        mdbshowicon = "";
                    }
                    if (ms.mdb.director != "")
                    {
                        mdbdirector = Utils.stripNonValidXMLCharacters(ms.mdb.director);
                    }
                    else
                    {
                        mdbdirector = "";
                    }
                    if (ms.mdb.actor != "")
                    {
                        mdbactor = Utils.stripNonValidXMLCharacters(ms.mdb.actor);
                    }
                    else
                    {
                        mdbactor = "";
                    }
                    if (ms.mdb.productiondate != "")
                    {
                        mdbproductiondate = Utils.stripNonValidXMLCharacters(ms.mdb.productiondate);
                    }
                    else
                    {
                        mdbproductiondate = "";
                    }
                }
                #endregion
                #region epiginfo
                // extract episodeinfo in description
                string epginfo = "";
                // One of the five markers (n), (r), (g), (c) or (f) is moved from the end of the
                // description into epginfo, so it can later be appended to the rewritten
                // description. For example, "Pilot episode. (r)" leaves "Pilot episode. " in
                // epgdescription and " (r)" in epginfo. A marker anywhere else in the text is left
                // alone.
                if (epgdescription.TrimEnd().EndsWith("(n)") ||
                    epgdescription.TrimEnd().EndsWith("(r)") ||
                    epgdescription.TrimEnd().EndsWith("(g)") ||
                    epgdescription.TrimEnd().EndsWith("(c)") ||
                    epgdescription.TrimEnd().EndsWith("(f)"))
                {
                    // The substring is taken from the trimmed text, so trailing whitespace after
                    // the marker is dropped. The leading space is added so the marker stays apart
                    // from the text it is appended to.
                    epginfo = " " + epgdescription.TrimEnd().Substring(epgdescription.TrimEnd().Length - 3);
                    epgdescription = epgdescription.TrimEnd().Substring(0, epgdescription.TrimEnd().Length - 3);
                }
                #endregion
                #region ExpandRex

                //Title
                if (rx.xTitle.Count != 0)
                {
                    // Arrays are sized by Count and indexed by the rule key. A slot that no token
                    // writes to stays null, which the checks further down treat differently from
                    // "".
                    xTitle = new string[rx.xTitle.Count];
                    xTitleLanguage = new string[rx.xTitle.Count];
                    // check if Rex have {'title'} as title
                    bool hasMdbTitle = false;
                    foreach (KeyValuePair<int, string[]> kvp in rx.xTitle)
                    {
                        foreach (string rt in kvp.Value)
                        {
                            if (rt.Contains("'title'"))
                            {
                                hasMdbTitle = true;
                            }
                        }
                    }
                    foreach (KeyValuePair<int, string[]> kvp in rx.xTitle)
                    {
                        string[] rText = kvp.Value;
                        xTitleLanguage[kvp.Key] = Attribute(rText, epgtitleattribute);
                        bool skip = false;
                        // When FirstTitleMatch is set on mdbscrub and some entry already uses the
                        // node's own title, an entry that uses 'mdb-title' is emptied instead of
                        // expanded. The empty string later keeps that entry from producing a title
                        // element.
                        if (hasMdbTitle)
                        {
                            foreach (string r in rText)
                            {
                                if (mdbscrub.FirstTitleMatch)
                                {
                                    if (r.Contains("'mdb-title'"))
                                    {
                                        skip = true;
                                    }
                                }
                            }
                        }
                        if (!skip)
                        {
                            // Token 0 is never appended; expansion always starts at token 1. The
                            // language for the entry was taken from the token list by Attribute
                            // above.
                            for (int r = 1; r < rText.Length; r++)
                            {
                                #region dot matches some condition
                                // A conditional group is three tokens: one starting with '{', a
                                // quoted field, and one ending with '}'. If the field expands to
                                // text, all three are appended and every brace in the string is
                                // stripped. If it expands to "", nothing of the group is added.
                                // For example, "{ (", "'field'", ")}" adds " (2001)" when the
                                // field gives "2001" and adds nothing when it is empty.
                                if (rText.Length > r + 2)
                                {
                                    string condIn = "";
                                    // The single & evaluates both sides, and rText[r + 2] exists
                                    // because of the length check just above.
                                    if (rText[r].StartsWith("{") & rText[r+2].EndsWith("}"))
                                    {
                                        if (rText[r+1].StartsWith("'") && rText[r+1].EndsWith("'"))
                                        {
                                            condIn = Expand(rText[r + 1]);
                                        }
                                        // the content between {'' } match
                                        if (condIn != "")
                                        {
                                            xTitle[kvp.Key] += rText[r] + condIn + rText[r + 2];
                                            // The brace stripping covers the whole accumulated
                                            // string, not just this group. Literal braces written
                                            // as lreal and rreal survive it, because they are
                                            // turned back only after the loop.
                                            xTitle[kvp.Key] = xTitle[kvp.Key].Replace("{", "").Replace("}","");
                                        }
                                        else
                                        {
                                            // do not add add {condOut}
                                            xTitle[kvp.Key] = xTitle[kvp.Key] ?? "";
                                        }
                                        // r now points at the closing token. It ends with '}', so
                                        // neither branch below appends it, and the loop's r++ then
                                        // moves past the group.
                                        r = r + 2;
                                    }
                                }
                                #endregion
                                // Quoted tokens are field references resolved by Expand, and bare
                                // tokens are copied as literal text. A token that starts with '{'
                                // or ends with '}' but is not part of a full three-token group is
                                // dropped.
                                if (rText[r].StartsWith("'") && rText[r].EndsWith("'"))
                                {
                                    xTitle[kvp.Key] += Expand(rText[r]);
                                }
                                else if (!rText[r].StartsWith("{") && !rText[r].EndsWith("}"))
                                {
                                    xTitle[kvp.Key] += rText[r];
                                }
                            }
                            if (xTitle[kvp.Key] != null)
                            {
                                // sreal, lreal and rreal are turned into a quote, '{' and '}' only
                                // after all grouping and brace stripping is done. An entry that
                                // nothing was appended to stays null and skips this step.
                                xTitle[kvp.Key] = xTitle[kvp.Key].Replace("sreal", "'").Replace("lreal", "{").Replace("rreal", "}");
                            }
                        }
                        else
                        {
                            // An empty string makes the insertion step create no title element for
                            // this entry.
                            xTitle[kvp.Key] = "";
                        }
                    }
                }

                //SubTitle
                if (rx.xSubTitle.Count != 0)
                {
                    // Same token grammar as for the title, without the mdb-title skip. The
                    // language comes from Attribute with epgsubtitleattribute.
                    xSubTitle = new string[rx.xSubTitle.Count];
                    xSubTitleLanguage = new string[rx.xSubTitle.Count];
                    foreach (KeyValuePair<int, string[]> kvp in rx.xSubTitle)
                    {
                        string[] rText = kvp.Value;
                        xSubTitleLanguage[kvp.Key] = Attribute(rText, epgsubtitleattribute);
                        for (int r = 1; r < rText.Length; r++)
                        {
                            #region dot matches some condition
                            if (rText.Length > r + 2)
                            {
                                string condIn = "";
                                // As with the title, the group test needs three tokens left. A '{'
                                // token near the end of the list, with fewer than two tokens after
                                // it, is simply dropped by the checks below.
                                if (rText[r].StartsWith("{") & rText[r + 2].EndsWith("}"))
                                {
                                    if (rText[r + 1].StartsWith("'") && rText[r + 1].EndsWith("'"))
                                    {
                                        condIn = Expand(rText[r + 1]);
                                    }
                                    // the content between {'' } match
                                    if (condIn != "")
                                    {
                                        xSubTitle[kvp.Key] += rText[r] + condIn + rText[r + 2];
                                        xSubTitle[kvp.Key] = xSubTitle[kvp.Key].Replace("{", "").Replace("}", "");
                                    }
                                    else
                                    {
                                        // do not add add {condOut}
                                        xSubTitle[kvp.Key] = xSubTitle[kvp.Key] ?? "";
                                    }
                                    r = r + 2;
                                }
                            }
                            #endregion
                            if (rText[r].StartsWith("'") && rText[r].EndsWith("'"))
                            {
                                xSubTitle[kvp.Key] += Expand(rText[r]);
                            }
                            else if (!rText[r].StartsWith("{") && !rText[r].EndsWith("}"))
                            {
                                xSubTitle[kvp.Key] += rText[r];
                            }
                        }
                        if (xSubTitle[kvp.Key] != null)
                        {
                            xSubTitle[kvp.Key] = xSubTitle[kvp.Key].Replace("sreal", "'").Replace("lreal", "{").Replace("rreal", "}");
                        }
                    }
                }

                //Description 
                if (rx.xDescription.Count != 0)
                {
                    // Same grammar again. Each entry becomes one desc element later, unless it
                    // ends up empty.
                    xDescription = new string[rx.xDescription.Count];
                    xDescriptionLanguage = new string[rx.xDescription.Count];
                    foreach (KeyValuePair<int, string[]> kvp in rx.xDescription)
                    {
                        string[] rText = kvp.Value;
                        xDescriptionLanguage[kvp.Key] = Attribute(rText, epgdescriptionattribute);
                        for (int r = 1; r < rText.Length; r++)
                        {
                            #region dot matches some condition
                            if (rText.Length > r + 2)
                            {
                                string condIn = "";
                                if (rText[r].StartsWith("{") & rText[r + 2].EndsWith("}"))
                                {
                                    if (rText[r + 1].StartsWith("'") && rText[r + 1].EndsWith("'"))
                                    {
                                        condIn = Expand(rText[r + 1]);
                                    }
                                    // the content between {'' } match
                                    if (condIn != "")
                                    {
                                        // For example, literal "Year", then "{: ", "'field'", "}"
                                        // gives "Year: 2001" when the field gives "2001", and just
                                        // "Year" when it gives "".
                                        xDescription[kvp.Key] += rText[r] + condIn + rText[r + 2];
                                        xDescription[kvp.Key] = xDescription[kvp.Key].Replace("{", "").Replace("}", "");
                                    }
                                    else
                                    {
                                        // do not add add {condOut}
                                        xDescription[kvp.Key] = xDescription[kvp.Key] ?? "";
                                    }
                                    r = r + 2;
                                }
                            }
                            #endregion
                            if (rText[r].StartsWith("'") && rText[r].EndsWith("'"))
                            {
                                xDescription[kvp.Key] += Expand(rText[r]);
                            }
                            else if (!rText[r].StartsWith("{") && !rText[r].EndsWith("}"))
                            {
                                xDescription[kvp.Key] += rText[r];
                            }
                        }
                        if (xDescription[kvp.Key] != null)
                        {
                            xDescription[kvp.Key] = xDescription[kvp.Key].Replace("sreal", "'").Replace("lreal", "{").Replace("rreal", "}");
                        }
                    }
                    // add EpisodeInfo to first description
                    if (xDescription.Length != 1 || xDescription[0] != "")
                    {
                        // The cut-off episode marker is appended to the first entry, except when
                        // the only entry is "". That way a rule meant to delete descriptions still
                        // yields the single "" that triggers deletion. A null first entry becomes
                        // just the marker text.
                        xDescription[0] += epginfo;
                    }
                }

                // credits
                if (rx.xCredits.Count != 0 && rx.xCredits[0][1] == "")
                { // if credits is emty string remove
                    // Only the second token of entry 0 is checked. Any other value leaves xCredits
                    // null, and the credits element is then edited role by role below instead of
                    // being removed.
                    xCredits = "";
                }

                //Director
                if (rx.xDirector.Count != 0)
                {
                    // Director and actor rules use the title grammar plus a separator between
                    // consecutive quoted tokens. Their results are later split on '|' into one
                    // element per name.
                    xDirector = new string[rx.xDirector.Count];
                    foreach (KeyValuePair<int, string[]> kvp in rx.xDirector)
                    {
                        string[] rText = kvp.Value;
                        for (int r = 1; r < rText.Length; r++)
                        {
                            #region dot matches some condition
                            if (rText.Length > r + 2)
                            {
                                string condIn = "";
                                if (rText[r].StartsWith("{") & rText[r + 2].EndsWith("}"))
                                {
                                    if (rText[r + 1].StartsWith("'") && rText[r + 1].EndsWith("'"))
                                    {
                                        condIn = Expand(rText[r + 1]);
                                    }
                                    // the content between {'' } match
                                    if (condIn != "")
                                    {
                                        xDirector[kvp.Key] += rText[r] + condIn + rText[r + 2];
                                        xDirector[kvp.Key] = xDirector[kvp.Key].Replace("{", "").Replace("}", "");
                                    }
                                    else
                                    {
                                        // do not add add {condOut}
                                        xDirector[kvp.Key] = xDirector[kvp.Key] ?? "";
                                    }
                                    r = r + 2;
                                }
                            }
                            #endregion
                            if (rText[r].StartsWith("'") && rText[r].EndsWith("'"))
                            {
                                xDirector[kvp.Key] += Expand(rText[r]);
                                // A separator is added only when the next token is also quoted, so
                                // none trails the last name. It defaults to "|". A token with
                                // parentheses supplies its own separator: the text after its first
                                // '(' with ")'" removed, so "'x(, )'" gives ", ". Only names
                                // separated by "|" become separate director elements later.
                                if (rText.Length > r + 1)
                                {  // next element
                                    if (rText[r + 1].StartsWith("'"))
                                    { // make sure we add | all but last
                                        string dl = "|"; // delimiters
                                        if (rText[r].Contains("(") && rText[r].Contains(")"))
                                        {
                                            dl = rText[r].Split('(')[1].Replace(")'", "");
                                        }
                                        xDirector[kvp.Key] += dl;
                                    }
                                }
                            }
                            else if (!rText[r].StartsWith("{") && !rText[r].EndsWith("}"))
                            {
                                xDirector[kvp.Key] += rText[r];
                            }
                        }
                        if (xDirector[kvp.Key] != null)
                        {
                            xDirector[kvp.Key] = xDirector[kvp.Key].Replace("sreal", "'").Replace("lreal", "{").Replace("rreal", "}");
                        }
                    }
                }

                //Actor
                if (rx.xActor.Count != 0)
                {
                    xActor = new string[rx.xActor.Count];
                    // Actor rules follow exactly the director steps, including the separator rule,
                    // and are stored by rule key in xActor.
                    foreach (KeyValuePair<int, string[]> kvp in rx.xActor)
                    {
                        string[] rText = kvp.Value;
                        for (int r = 1; r < rText.Length; r++)
                        {
                            #region dot matches some condition
                            if (rText.Length > r + 2)
                            {
                                string condIn = "";
                                if (rText[r].StartsWith("{") & rText[r + 2].EndsWith("}"))
                                {
                                    if (rText[r + 1].StartsWith("'") && rText[r + 1].EndsWith("'"))
                                    {
                                        condIn = Expand(rText[r + 1]);
                                    }
                                    // the content between {'' } match
                                    if (condIn != "")
                                    {
                                        xActor[kvp.Key] += rText[r] + condIn + rText[r + 2];
                                        xActor[kvp.Key] = xActor[kvp.Key].Replace("{", "").Replace("}", "");
                                    }
                                    else
                                    {
                                        // do not add add {condOut}
                                        xActor[kvp.Key] = xActor[kvp.Key] ?? "";
                                    }
                                    r = r + 2;
                                }
                            }
                            #endregion
                            if (rText[r].StartsWith("'") && rText[r].EndsWith("'"))
                            {
                                xActor[kvp.Key] += Expand(rText[r]);
                                if (rText.Length > r + 1)
                                {  // next element
                                    if (rText[r + 1].StartsWith("'"))
                                    { // make sure we add | all but last
                                        string dl = "|"; // delimiters
                                        if (rText[r].Contains("(") && rText[r].Contains(")"))
                                        {
                                            // As for directors, ", " as a separator keeps those
                                            // names together in one actor element, since the later
                                            // split only breaks on '|'.
                                            dl = rText[r].Split('(')[1].Replace(")'", "");
                                        }
                                        xActor[kvp.Key] += dl;
                                    }
                                }
                            }
                            else if (!rText[r].StartsWith("{") && !rText[r].EndsWith("}"))
                            {
                                xActor[kvp.Key] += rText[r];
                            }
                        }
                        if (xActor[kvp.Key] != null)
                        {
                            xActor[kvp.Key] = xActor[kvp.Key].Replace("sreal", "'").Replace("lreal", "{").Replace("rreal", "}");
                        }
                    }
                }

                // presenter
                if (rx.xPresenter.Count != 0 && rx.xPresenter[0][1] == "")
                {
                    // The presenter, writer, producer, composer and commentator rules only support
                    // removal. An empty second token in entry 0 sets the value to "", and anything
                    // else leaves it null, so existing elements are kept.
                    xPresenter = "";
                }

                // writer
                if (rx.xWriter.Count != 0 && rx.xWriter[0][1] == "")
                {
                    xWriter = "";
                }

                // producer
                if (rx.xProducer.Count != 0 && rx.xProducer[0][1] == "")
                {
                    xProducer = "";
                }

                // composer
                if (rx.xComposer.Count != 0 && rx.xComposer[0][1] == "")
                {
                    xComposer = "";
                }

                // commentator
                if (rx.xCommentator.Count != 0 && rx.xCommentator[0][1] == "")
                {
                    xCommentator = "";
                }

                // rating
                if (rx.xRating.Count != 0 && rx.xRating[0][1] == "")
                {
                    xRating = "";
                }

                //Category
                if (rx.xCategory.Count != 0)
                {
                    // Only token 1 of each entry is expanded, with no conditional groups or
                    // literal text. One entry can still give several categories, because the
                    // result is split on '|' when the elements are built.
                    xCategory = new string[rx.xCategory.Count];
                    xCategoryLanguage = new string[rx.xCategory.Count];
                    foreach (KeyValuePair<int, string[]> kvp in rx.xCategory)
                    {
                        string[] rText = kvp.Value;
                        xCategoryLanguage[kvp.Key] = Attribute(rText, epgcategoryattribute);
                        xCategory[kvp.Key] = Expand(rText[1]);
                    }
                }

                //StarRating
                if (rx.xStarRating.Count != 0)
                {
                    // Same grammar as the title. The system attribute comes from Attribute with
                    // epgstarratingattribute.
                    xStarRating = new string[rx.xStarRating.Count];
                    xStarRatingSystem = new string[rx.xStarRating.Count];
                    foreach (KeyValuePair<int, string[]> kvp in rx.xStarRating)
                    {
                        string[] rText = kvp.Value;
                        xStarRatingSystem[kvp.Key] = Attribute(rText, epgstarratingattribute);
                        for (int r = 1; r < rText.Length; r++)
                        {
                            #region dot matches some condition
                            if (rText.Length > r + 2)
                            {
                                string condIn = "";
                                if (rText[r].StartsWith("{") & rText[r + 2].EndsWith("}"))
                                {
                                    if (rText[r + 1].StartsWith("'") && rText[r + 1].EndsWith("'"))
                                    {
                                        condIn = Expand(rText[r + 1]);
                                    }
                                    // the content between {'' } match
                                    if (condIn != "")
                                    {
                                        xStarRating[kvp.Key] += rText[r] + condIn + rText[r + 2];
                                        xStarRating[kvp.Key] = xStarRating[kvp.Key].Replace("{", "").Replace("}", "");
                                    }
                                    else
                                    {
                                        // do not add add {condOut}
                                        xStarRating[kvp.Key] = xStarRating[kvp.Key] ?? "";
                                    }
                                    r = r + 2;
                                }
                            }
                            #endregion
                            if (rText[r].StartsWith("'") && rText[r].EndsWith("'"))
                            {
                                xStarRating[kvp.Key] += Expand(rText[r]);
                            }
                            else if (!rText[r].StartsWith("{") && !rText[r].EndsWith("}"))
                            {
                                xStarRating[kvp.Key] += rText[r];
                            }
                        }
                        if (xStarRating[kvp.Key] != null)
                        {
                            xStarRating[kvp.Key] = xStarRating[kvp.Key].Replace("sreal", "'").Replace("lreal", "{").Replace("rreal", "}");
                        }
                    }
                }

                //ProductionDate
                if (rx.xProductionDate.Count != 0)
                {
                    // A single date is shared by all entries. It starts as "", so a rule list with
                    // no quoted token deletes the node's date.
                    xProductionDate = "";
                    foreach (KeyValuePair<int, string[]> kvp in rx.xProductionDate)
                    {
                        string[] rText = kvp.Value;
                        for (int r = 1; r < rText.Length; r++)
                        {
                            if (rText[r].StartsWith("'") && rText[r].EndsWith("'"))
                            {
                                // A non-empty mdb- value ends the scan of this entry at once. An
                                // empty one, or any other quoted token, just overwrites the value,
                                // so the last quoted token wins. For example, with 'mdb-a' then
                                // 'b': if 'mdb-a' expands to "1999" the date is "1999", and if it
                                // is empty the date is whatever 'b' gives.
                                if (rText[r].Contains("mdb-"))
                                {
                                    xProductionDate = Expand(rText[r]);
                                    if (xProductionDate != "")
                                    {
                                        // Setting r to the length ends only this entry's loop. A
                                        // later entry can still overwrite the date.
                                        r = rText.Length;
                                    }
                                }
                                else
                                {
                                    xProductionDate = Expand(rText[r]);
                                }
                            }
                        }
                    }
                }

                //EpisodeNum
                if (rx.xEpisode.Count != 0)
                {
                    // As with categories, only token 1 is expanded, and the system attribute comes
                    // from Attribute with epgepisodeattribute.
                    xEpisode = new string[rx.xEpisode.Count];
                    xEpisodeSystem = new string[rx.xEpisode.Count];
                    foreach (KeyValuePair<int, string[]> kvp in rx.xEpisode)
                    {
                        string[] rText = kvp.Value;
                        xEpisode[kvp.Key] = Expand(rText[1]);
                        xEpisodeSystem[kvp.Key] = Attribute(rText, epgepisodeattribute);
                    }
                }

                //ShowIcon
                if (rx.xShowIcon.Count != 0)
                {
                    xShowIcon = new string[rx.xShowIcon.Count];
                    foreach (KeyValuePair<int, string[]> kvp in rx.xShowIcon)
                    {
                        string[] rText = kvp.Value;
                        // Only token 1 is expanded. Icons have no language or system companion
                        // array.
                        xShowIcon[kvp.Key] = Expand(rText[1]);
                    }
                }

                //Aspect
                if (rx.xAspect.Count != 0 && rx.xAspect[0][1] == "")
                {
                    // Aspect and quality only support removal, with the same empty-second-token
                    // test as the credit roles. The video block near the end acts on them.
                    xAspect = "";
                }

                //Quality
                if (rx.xQuality.Count != 0 && rx.xQuality[0][1] == "")
                {
                    xQuality = "";
                }

                //Review
                if (rx.xReview.Count != 0)
                {
                    // Same grammar as the title. The type attribute comes from Attribute with
                    // epgreviewattribute, and the insertion step falls back to "text" when it is
                    // empty.
                    xReview = new string[rx.xReview.Count];
                    xReviewType = new string[rx.xReview.Count];
                    foreach (KeyValuePair<int, string[]> kvp in rx.xReview)
                    {
                        string[] rText = kvp.Value;
                        xReviewType[kvp.Key] = Attribute(rText, epgreviewattribute);
                        for (int r = 1; r < rText.Length; r++)
                        {
                            #region dot matches some condition
                            if (rText.Length > r + 2)
                            {
                                string condIn = "";
                                if (rText[r].StartsWith("{") & rText[r + 2].EndsWith("}"))
                                {
                                    if (rText[r + 1].StartsWith("'") && rText[r + 1].EndsWith("'"))
                                    {
                                        condIn = Expand(rText[r + 1]);
                                    }
                                    // the content between {'' } match
                                    if (condIn != "")
                                    {
                                        xReview[kvp.Key] += rText[r] + condIn + rText[r + 2];
                                        xReview[kvp.Key] = xReview[kvp.Key].Replace("{", "").Replace("}", "");
                                    }
                                    else
                                    {
                                        // do not add add {condOut}
                                        xReview[kvp.Key] = xReview[kvp.Key] ?? "";
                                    }
                                    r = r + 2;
                                }
                            }
                            #endregion
                            if (rText[r].StartsWith("'") && rText[r].EndsWith("'"))
                            {
                                xReview[kvp.Key] += Expand(rText[r]);
                            }
                            else if (!rText[r].StartsWith("{") && !rText[r].EndsWith("}"))
                            {
                                xReview[kvp.Key] += rText[r];
                            }
                        }
                        if (xReview[kvp.Key] != null)
                        {
                            xReview[kvp.Key] = xReview[kvp.Key].Replace("sreal", "'").Replace("lreal", "{").Replace("rreal", "}");
                        }
                    }
                }
                #endregion

                #region UpdateXML

                // title
                XmlElement[] Title = null;
                if (xTitle != null && xTitle.Length != 0)
                {
                    // Only the first existing title is read and removed. Its lang value is kept in
                    // a.
                    XmlNode xt = xn.SelectSingleNode("title");
                    string a = "";
                    if (xt != null)
                    {
                        if (xt.Attributes["lang"] != null)
                        {
                            a = xt.Attributes["lang"].Value;
                        }
                        xn.RemoveChild(xt);
                    }
                    // i serves as the rule key, which relies on keys 0 to Count-1. Only a token
                    // exactly equal to "'title'" takes over the removed title's language, and only
                    // when its own language came back empty.
                    for (int i = 0; i < rx.xTitle.Count; i++)
                    {
                        // set orginal naive title attribute if to use mdb
                        foreach (string r in rx.xTitle[i])
                        {
                            if (r == "'title'" && xTitleLanguage[i] == "")
                            {
                                xTitleLanguage[i] = a;
                            }
                        }
                    }
                    Title = new XmlElement[xTitleLanguage.Length];
                    for (int i = 0; i < xTitle.Length; i++)
                    {
                        // Empty titles, including the blanked mdb-title entries, create nothing,
                        // and a null entry is not equal to "" so it still gets an element. The
                        // first title goes before every other child. Each later title goes
                        // directly after the first title element, so three titles end up in the
                        // order 0, 2, 1.
                        if (xTitle[i] != "")
                        {
                            Title[i] = Xmltv.CreateElement("title");
                            Title[i].InnerText = xTitle[i];
                            if (xTitleLanguage[i] != "")
                            {
                                Title[i].SetAttribute("lang", xTitleLanguage[i]);
                            }
                            // make sure title are BEFORE category tags(fix MP-plugin)
                            if (i == 0)
                            {
                                xn.InsertBefore(Title[i], xn.ChildNodes[0]);
                            }
                            else
                            {
                                xn.InsertAfter(Title[i], xn.SelectSingleNode("title"));
                            }
                        }
                    }
                }

                // sub-title
                string RootNodeTag = "";
                if (xSubTitle != null && xSubTitle.Length != 0)
                {
                    // A single empty entry means delete every sub-title. When there are several
                    // entries, empty ones are only skipped at insertion, so existing sub-titles
                    // are not removed by them.
                    if (xSubTitle.Length == 1 & xSubTitle[0] == "")
                    {
                        foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("sub-title")))
                        {
                            xn.RemoveChild(node);
                        }
                    }
                    else
                    {
                        // Elements are built for every entry, including empty ones, and the
                        // language is set only when it is non-empty.
                        XmlElement[] SubTitle = new XmlElement[xSubTitle.Length];
                        for (int i = 0; i < xSubTitle.Length; i++)
                        {
                            SubTitle[i] = Xmltv.CreateElement("sub-title");
                            SubTitle[i].InnerText = xSubTitle[i];
                            if (xSubTitleLanguage[i] != "")
                            {
                                SubTitle[i].SetAttribute("lang", xSubTitleLanguage[i]);
                            }
                        }
                        // When epgsubtitle is set, each new element goes after the current last
                        // sub-title, which keeps array order. Then the first sub-title in document
                        // order is removed. Only that one node goes, so any further pre-existing
                        // sub-titles remain before the new ones.
                        if (epgsubtitle != "")
                        {   // keep root nodes
                            foreach (XmlElement r in SubTitle)
                            {
                                if (r.InnerText != "")
                                {
                                    int rntc = xn.SelectNodes("sub-title").Count - 1;
                                    xn.InsertAfter(r, xn.SelectNodes("sub-title")[rntc]);
                                }
                            }
                            xn.RemoveChild(xn.SelectSingleNode("sub-title"));
                        }
                        else
                        {
                            // find rootnode title or subtitle as targets for insertions
                            RootNodeTag = "title";
                            // Walking backwards while always inserting right after the same last
                            // title puts the sub-titles in array order. For entries A and B, B is
                            // placed first, then A in front of it, giving title, A, B.
                            for (int i = SubTitle.Length - 1; i >= 0; i--)
                            {
                                if (SubTitle[i].InnerText != "")
                                {
                                    // number of tags to insert sub-tile's existing tags in xmltv
                                    int rntc = xn.SelectNodes(RootNodeTag).Count - 1;
                                    xn.InsertAfter(SubTitle[i], xn.SelectNodes(RootNodeTag)[rntc]);
                                }
                            }
                        }
                    }
                }

                // desc
                RootNodeTag = "";
                if (xDescription != null && xDescription.Length != 0)
                {
                    if (xDescription.Length == 1 & xDescription[0] == "")
                    {
                        foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("desc")))
                        {
                            xn.RemoveChild(node);
                        }
                    }
                    else
                    {
                        // remove empty strings
                        int distinctStrings = 0;
                        foreach (string s in xDescription)
                        {
                            if (s != "")
                            {
                                distinctStrings++;
                            }
                        }
                        XmlElement[] Description = new XmlElement[distinctStrings];
                        // i indexes the compacted element array and d the source entry, so each
                        // element takes the language of its own entry. For example, entries "",
                        // "A", "B" give two elements: A with language 1 and B with language 2.
                        int i = 0;
                        int d = 0;
                        foreach (string s in xDescription)
                        {
                            if (s != "")
                            {
                                Description[i] = Xmltv.CreateElement("desc");
                                Description[i].InnerText = s;
                                if (xDescriptionLanguage[d] != "")
                                {
                                    Description[i].SetAttribute("lang", xDescriptionLanguage[d]);
                                }
                                i++;
                            }
                            d++;
                        }
                        // The new descs are added after the last desc in order, then the first
                        // desc in document order is removed. Any other original desc nodes stay.
                        if (epgdescription != "")
                        {    // keep root nodes
                            foreach (XmlElement r in Description)
                            {
                                int rntc = xn.SelectNodes("desc").Count - 1;
                                xn.InsertAfter(r, xn.SelectNodes("desc")[rntc]);
                            }
                            xn.RemoveChild(xn.SelectSingleNode("desc"));
                        }
                        else
                        {
                            // find rootnode title as target for insertions
                            if (xn.SelectSingleNode("sub-title") != null)
                            {
                                // The anchor is the last sub-title when any exists, which includes
                                // ones inserted just above. Otherwise the descs go after the last
                                // title.
                                RootNodeTag = "sub-title";
                            }
                            else
                            {
                                RootNodeTag = "title";
                            }
                            // The backward walk with a fixed anchor keeps array order, as for
                            // sub-titles. Empty entries were already left out of Description, so
                            // every slot is filled.
                            for (int r = Description.Length - 1; r >= 0; r--)
                            {
                                // number of tags to insert sub-tile's existing tags in xmltv
                                int rntc = xn.SelectNodes(RootNodeTag).Count - 1;
                                xn.InsertAfter(Description[r], xn.SelectNodes(RootNodeTag)[rntc]);
                            }
                        }
                    }
                }

                // credits
                if (xCredits == "")
                { // delete credits
                    // xCredits is "" only when the credits rule asked for removal. The director,
                    // actor and other role rules are then not applied at all.
                    if (xn.SelectSingleNode("credits") != null)
                    {
                        xn.RemoveChild(xn.SelectSingleNode("credits"));
                    }
                }
                else
                {

                    // director
                    RootNodeTag = "";
                    if (xDirector != null && xDirector.Length != 0)
                    {
                        if (xDirector.Length == 1 & xDirector[0] == "")
                        {
                            foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("credits//director")))
                            {
                                xn.SelectSingleNode("credits").RemoveChild(node);
                            }
                            // remove empty credits
                            try
                            {
                                // Once credits has no children left it is dropped. If there is no
                                // credits element, SelectSingleNode gives null, and the exception
                                // from reading ChildNodes is swallowed by the empty catch.
                                if (xn.SelectSingleNode("credits").ChildNodes.Count == 0)
                                {
                                    xn.RemoveChild(xn.SelectSingleNode("credits"));
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            // All entries are joined with '|' and split again, dropping empty
                            // pieces. For example, one entry holding "A|B" and another holding "C"
                            // give the list A, B, C before RemoveDuplicates is applied with
                            // mdbini.StringMatch.
                            string allDirectors = "";
                            foreach (string dir in xDirector)
                            {
                                allDirectors += dir + "|"; // change delimiter
                            }
                            string[] splitDirectors = allDirectors.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                            splitDirectors = Utils.RemoveDuplicates(splitDirectors, "name", mdbini.StringMatch, false, "all", "keepfirst"); // names have no particular order
                            XmlElement[] Credits = new XmlElement[1];
                            XmlElement[] Directors = new XmlElement[splitDirectors.Length];
                            // A credits element is created only when there is at least one name.
                            // It goes after the last desc, else the last sub-title, else the last
                            // title, which matches where credits sits in XMLTV order.
                            if (xn.SelectSingleNode("credits") == null && splitDirectors.Length != 0)
                            {
                                Credits[0] = Xmltv.CreateElement("credits");
                                int rntc = xn.SelectNodes("desc").Count;
                                if (rntc != 0) { xn.InsertAfter(Credits[0], xn.SelectNodes("desc")[rntc - 1]); }
                                else
                                {
                                    rntc = xn.SelectNodes("sub-title").Count;
                                    if (rntc != 0) { xn.InsertAfter(Credits[0], xn.SelectNodes("sub-title")[rntc - 1]); }
                                    else
                                    {
                                        rntc = xn.SelectNodes("title").Count;
                                        xn.InsertAfter(Credits[0], xn.SelectNodes("title")[rntc - 1]);
                                    }
                                }
                            }
                            // When the source had directors, they are all removed first, so the
                            // new list replaces them instead of extending them. The new directors
                            // are then appended at the end of credits, after any other roles
                            // already there.
                            if (epgdirector != "")
                            {
                                foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("credits//director")))
                                {
                                    xn.SelectSingleNode("credits").RemoveChild(node);
                                }
                            }
                            for (int r = 0; r < splitDirectors.Length; r++)
                            {
                                Directors[r] = Xmltv.CreateElement("director");
                                Directors[r].InnerText = splitDirectors[r];
                                xn.SelectSingleNode("credits").AppendChild(Directors[r]);
                            }
                        }
                    }

                    // actor
                    RootNodeTag = "";
                    if (xActor != null && xActor.Length != 0)
                    {
                        // A single empty actor entry removes every actor under credits. Credits
                        // itself is dropped if that leaves it empty, with the same swallowed
                        // exception when it is missing.
                        if (xActor.Length == 1 & xActor[0] == "")
                        {
                            foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("credits//actor")))
                            {
                                xn.SelectSingleNode("credits").RemoveChild(node);
                            }
                            // remove empty credits
                            try
                            {
                                if (xn.SelectSingleNode("credits").ChildNodes.Count == 0)
                                {
                                    xn.RemoveChild(xn.SelectSingleNode("credits"));
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            // The actor list is joined, split and passed through RemoveDuplicates
                            // exactly as the director list is. For example, "A|B" and "B" give A,
                            // B, B before the duplicate filter runs.
                            string allActors = "";
                            foreach (string act in xActor)
                            {
                                allActors += act + "|"; // change delimiter
                            }
                            string[] splitActors = allActors.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                            splitActors = Utils.RemoveDuplicates(splitActors, "name", mdbini.StringMatch, false, "all", "keepfirst"); // names have no particular order
                            XmlElement[] Credits = new XmlElement[1];
                            XmlElement[] Actors = new XmlElement[splitActors.Length];
                            // If directors already created credits above, that element is reused
                            // and no second one is made.
                            if (xn.SelectSingleNode("credits") == null && splitActors.Length != 0)
                            {
                                Credits[0] = Xmltv.CreateElement("credits");
                                int rntc = xn.SelectNodes("desc").Count;
                                if (rntc != 0) { xn.InsertAfter(Credits[0], xn.SelectNodes("desc")[rntc - 1]); }
                                else
                                {
                                    rntc = xn.SelectNodes("sub-title").Count;
                                    if (rntc != 0) { xn.InsertAfter(Credits[0], xn.SelectNodes("sub-title")[rntc - 1]); }
                                    else
                                    {
                                        rntc = xn.SelectNodes("title").Count;
                                        xn.InsertAfter(Credits[0], xn.SelectNodes("title")[rntc - 1]);
                                    }
                                }
                            }
                            // Existing actors are replaced only when the source had actors.
                            // Otherwise the new ones are appended after whatever credits already
                            // holds.
                            if (epgactor != "")
                            {
                                foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("credits//actor")))
                                {
                                    xn.SelectSingleNode("credits").RemoveChild(node);
                                }
                            }
                            for (int r = 0; r < splitActors.Length; r++)
                            {
                                Actors[r] = Xmltv.CreateElement("actor");
                                Actors[r].InnerText = splitActors[r];
                                xn.SelectSingleNode("credits").AppendChild(Actors[r]);
                            }
                        }
                    }

                    // presenter
                    if (xPresenter == "")
                    {
                        // Removal only. When credits is missing, SelectNodes finds nothing, so the
                        // loop body never runs. The other four roles below follow the same
                        // pattern.
                        foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("credits//presenter")))
                        {
                            xn.SelectSingleNode("credits").RemoveChild(node);
                        }
                    }

                    // writer
                    if (xWriter == "")
                    {
                        foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("credits//writer")))
                        {
                            xn.SelectSingleNode("credits").RemoveChild(node);
                        }
                    }

                    // producer
                    if (xProducer == "")
                    {
                        foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("credits//producer")))
                        {
                            xn.SelectSingleNode("credits").RemoveChild(node);
                        }
                    }

                    // composer
                    if (xComposer == "")
                    {
                        foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("credits//composer")))
                        {
                            xn.SelectSingleNode("credits").RemoveChild(node);
                        }
                    }

                    // commentator
                    if (xCommentator == "")
                    {
                        foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("credits//commentator")))
                        {
                            xn.SelectSingleNode("credits").RemoveChild(node);
                        }
                    }
                }

                // rating
                if (xRating == "")
                { // delete all ratings
                    // Every rating element is removed. No rating element is ever created here.
                    foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("rating")))
                    {
                        xn.RemoveChild(node);
                    }
                }

                // category
                RootNodeTag = "";
                if (xCategory != null && xCategory.Length != 0)
                {
                    // A single empty entry removes all categories. Several entries, even if all
                    // empty, go through the flattening path instead.
                    if (xCategory.Length == 1 & xCategory[0] == "")
                    {
                        foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("category")))
                        {
                            xn.RemoveChild(node);
                        }
                    }
                    else
                    {
                        // iLoop carries the running key and iLan the source entry, so each
                        // '|'-separated piece gets its entry's language. For example,
                        // "Drama|Crime" with en and "Film" with de give keys 0, 1, 2 = Drama,
                        // Crime, Film with en, en, de.
                        int iLan = 0;
                        int eCrt = 0;
                        int iLoop = 0;
                        Dictionary<int, string> allCategories = new Dictionary<int, string>();
                        Dictionary<int, string> allLanguages = new Dictionary<int, string>();

                        string[] psplit = null;
                        foreach (string s in xCategory)
                        {
                            psplit = s.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                            eCrt = 0;
                            for (; eCrt < psplit.Length; eCrt++)
                            {
                                // Keys never repeat because iLoop advances by each entry's piece
                                // count. That keeps them contiguous from 0, which the indexed loop
                                // below relies on.
                                allCategories.Add(iLoop + eCrt, psplit[eCrt]);
                                allLanguages.Add(iLoop + eCrt, xCategoryLanguage[iLan]);
                            }
                            iLoop += eCrt;
                            iLan++;
                        }

                        // An entry that splits into no pieces adds nothing, so the array can be
                        // shorter than xCategory.
                        XmlElement[] Category = new XmlElement[allCategories.Count];
                        if (allCategories.Count != 0)
                        {
                            for (int r = 0; r < allCategories.Count; r++)
                            {
                                Category[r] = Xmltv.CreateElement("category");
                                Category[r].InnerText = allCategories[r];
                                if (allLanguages[r] != "")
                                {
                                    Category[r].SetAttribute("lang", allLanguages[r]);
                                }
                            }
                        }
                        // When epgcategory is set, the new categories are first added in order
                        // after the current last category. The old ones are removed afterwards.
                        if (epgcategory != "")
                        {   // keep root nodes
                            foreach (XmlElement r in Category)
                            {
                                // check if R-EPG have no match 
                                if (r != null)
                                {
                                    int rntc = xn.SelectNodes("category").Count - 1;
                                    xn.InsertAfter(r, xn.SelectNodes("category")[rntc]);
                                }
                            }
                            // mdb's can have more cats than categories so remove cat based on Rex split
                            int rexSplitCount = epgcategory.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries).Length;
                            // find n first epg category nodes
                            XmlNodeList xCats = xn.SelectNodes("category");
                            {
                                // The first rexSplitCount category nodes are removed, where the
                                // count is the number of '|'-separated pieces in epgcategory. For
                                // example, "Movie|Drama" with nodes X, Y, N1, N2 removes X and Y
                                // and leaves N1 and N2.
                                int removed = 0;
                                foreach (XmlNode node in new FENRIREL.Common.Isolator(xCats))
                                {
                                    if (removed >= rexSplitCount)
                                    {
                                        break;
                                    }
                                    xn.RemoveChild(node);
                                    removed++;
                                }
                            }
                        }
                        else
                        {
                            // find rootnode title as target for insertions
                            if (epgproductiondate != "")
                            {
                                // The date anchor is chosen from epgproductiondate, not from the
                                // tree. The other anchors in this chain (credits, desc, sub-title)
                                // are chosen by checking the tree, and title is the fallback,
                                // following the XMLTV order that puts category after these.
                                RootNodeTag = "date";
                            }
                            else if (xn.SelectSingleNode("credits") != null)
                            {
                                RootNodeTag = "credits";
                            }
                            else if (xn.SelectSingleNode("desc") != null)
                            {
                                RootNodeTag = "desc";
                            }
                            else if (xn.SelectSingleNode("sub-title") != null)
                            {
                                RootNodeTag = "sub-title";
                            }
                            else
                            {
                                RootNodeTag = "title";
                            }
                            // The backward walk with a fixed anchor keeps the flattened order.
                            for (int r = Category.Length - 1; r >= 0; r--)
                            {
                                // number of tags to insert sub-tile's existing tags in xmltv
                                int rntc = xn.SelectNodes(RootNodeTag).Count - 1;
                                if (Category[r] != null)
                                {
                                    xn.InsertAfter(Category[r], xn.SelectNodes(RootNodeTag)[rntc]);
                                }
                            }
                        }
                    }
                }

                // Production-Date
                if (xProductionDate != null)
                {
                    // A null date leaves the date element as it is. "" removes only the first date
                    // element.
                    if (xProductionDate == "")
                    {
                        if (xn.SelectSingleNode("date") != null)
                        {
                            xn.RemoveChild(xn.SelectSingleNode("date"));
                        }
                    }
                    else
                    {
                        // An existing date is replaced in place. The new one goes right after the
                        // first date, then that old date is removed.
                        XmlElement[] ProductionDate = new XmlElement[1];
                        ProductionDate[0] = Xmltv.CreateElement("date");
                        ProductionDate[0].InnerText = xProductionDate;
                        if (xn.SelectSingleNode("date") != null)
                        {
                            xn.InsertAfter(ProductionDate[0], xn.SelectSingleNode("date"));
                            xn.RemoveChild(xn.SelectSingleNode("date"));
                        }
                        else
                        {
                            // Without a date element, the anchor is picked from the epg-prefixed
                            // values: credits, then desc, then sub-title, else title. The last
                            // element of the chosen tag is used.
                            if (epgcredits != "")
                            {
                                RootNodeTag = "credits";
                            }
                            else if (epgdescription != "")
                            {
                                RootNodeTag = "desc";
                            }
                            else if (epgsubtitle != "")
                            {
                                RootNodeTag = "sub-title";
                            }
                            else
                            {
                                RootNodeTag = "title";
                            }
                            int rntc = xn.SelectNodes(RootNodeTag).Count - 1;
                            xn.InsertAfter(ProductionDate[0], xn.SelectNodes(RootNodeTag)[rntc]);
                        }
                    }
                }

                // StarRating
                RootNodeTag = "";
                if (xStarRating != null && xStarRating.Length != 0)
                {
                    if (xStarRating.Length == 1 & xStarRating[0] == "")
                    {
                        foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("star-rating")))
                        {
                            xn.RemoveChild(node);
                        }
                    }
                    else
                    {
                        // Each star-rating holds its text in a value child, and the system
                        // attribute is set only when non-empty. Empty entries leave a null slot
                        // that the insert loops skip.
                        XmlElement[] StarRating = new XmlElement[xStarRating.Length];
                        XmlElement[] StarRatingValue = new XmlElement[xStarRating.Length];
                        for (int i = 0; i < xStarRating.Length; i++)
                        {
                            if (xStarRating[i] != "")
                            {
                                StarRating[i] = Xmltv.CreateElement("star-rating");
                                StarRatingValue[i] = Xmltv.CreateElement("value");
                                StarRatingValue[i].InnerText = xStarRating[i];
                                StarRating[i].AppendChild(StarRatingValue[i]);
                                if (xStarRatingSystem[i] != "")
                                {
                                    StarRating[i].SetAttribute("system", xStarRatingSystem[i]);
                                }
                            }
                        }
                        // When epgstarrating is set, the new ratings go after the last existing
                        // star-rating in order. Then the first star-rating in document order is
                        // removed.
                        if (epgstarrating != "")
                        {   // keep root nodes
                            foreach (XmlElement r in StarRating)
                            {
                                if (r != null)
                                {
                                    int rntc = xn.SelectNodes("star-rating").Count - 1;
                                    xn.InsertAfter(r, xn.SelectNodes("star-rating")[rntc]);
                                }
                            }
                            xn.RemoveChild(xn.SelectSingleNode("star-rating"));
                        }
                        else
                        {
                            // find rootnode title as target for insertions
                            if (xn.SelectSingleNode("rating") != null)
                            {
                                // The anchor walks back through the XMLTV child order. It takes
                                // rating if present; then subtitles, premiere, previously-shown,
                                // video (for either quality or aspect), episode-num and icon,
                                // chosen from the epg-prefixed values; then category, date,
                                // credits, desc and sub-title, found in the tree; and title last.
                                RootNodeTag = "rating";
                            }
                            else if (epgsubtitles != "")
                            {
                                RootNodeTag = "subtitles";
                            }
                            else if (epgpremiere != "")
                            {
                                RootNodeTag = "premiere";
                            }
                            else if (epgpreviousshown != "")
                            {
                                RootNodeTag = "previously-shown";
                            }
                            else if (epgvideoquality != "")
                            {
                                RootNodeTag = "video";
                            }
                            else if (epgvideoaspect != "")
                            {
                                RootNodeTag = "video";
                            }
                            else if (epgepisode != "")
                            {
                                RootNodeTag = "episode-num";
                            }
                            else if (epgshowicon != "")
                            {
                                RootNodeTag = "icon";
                            }
                            else if (xn.SelectSingleNode("category") != null)
                            {
                                RootNodeTag = "category";
                            }
                            else if (xn.SelectSingleNode("date") != null)
                            {
                                RootNodeTag = "date";
                            }
                            else if (xn.SelectSingleNode("credits") != null)
                            {
                                RootNodeTag = "credits";
                            }
                            else if (xn.SelectSingleNode("desc") != null)
                            {
                                RootNodeTag = "desc";
                            }
                            else if (xn.SelectSingleNode("sub-title") != null)
                            {
                                RootNodeTag = "sub-title";
                            }
                            else
                            {
                                RootNodeTag = "title";
                            }
                            // Inserting backwards after one fixed anchor keeps array order, and
                            // null slots from empty entries are skipped.
                            for (int r = StarRating.Length - 1; r >= 0; r--)
                            {
                                if (StarRating[r] != null)
                                {
                                    // number of tags to insert sub-tile's existing tags in xmltv
                                    int rntc = xn.SelectNodes(RootNodeTag).Count - 1;
                                    xn.InsertAfter(StarRating[r], xn.SelectNodes(RootNodeTag)[rntc]);
                                }
                            }
                        }
                    }
                }

                // episode-num
                RootNodeTag = "";
                if (xEpisode != null && xEpisode.Length != 0)
                {
                    if (xEpisode.Length == 1 & xEpisode[0] == "")
                    {
                        foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("episode-num")))
                        {
                            xn.RemoveChild(node);
                        }
                    }
                    else
                    {
                        // Only non-empty entries get an element. The slots of empty entries stay
                        // null and are skipped when inserting.
                        XmlElement[] EpisodeNum = new XmlElement[xEpisode.Length];
                        for (int i = 0; i < xEpisode.Length; i++)
                        {
                            if (xEpisode[i] != "")
                            {
                                EpisodeNum[i] = Xmltv.CreateElement("episode-num");
                                EpisodeNum[i].InnerText = xEpisode[i];
                                // The test is against null, so an entry whose system came back as
                                // "" still gets system="".
                                if (xEpisodeSystem[i] != null)
                                {
                                    EpisodeNum[i].SetAttribute("system", xEpisodeSystem[i]);
                                }
                            }
                        }
                        // When epgepisode is set, the new elements go after the last existing
                        // episode-num, then the first one in document order is removed.
                        if (epgepisode != "")
                        {   // keep root nodes
                            foreach (XmlElement r in EpisodeNum)
                            {
                                if (r != null)
                                {
                                    int rntc = xn.SelectNodes("episode-num").Count - 1;
                                    xn.InsertAfter(r, xn.SelectNodes("episode-num")[rntc]);
                                }
                            }
                            xn.RemoveChild(xn.SelectSingleNode("episode-num"));
                        }
                        else
                        {
                            // find rootnode title as target for insertions
                            if (epgshowicon != "")
                            {
                                // Icon is chosen from epgshowicon; category, date, credits, desc
                                // and sub-title are found in the tree; title is the fallback. All
                                // of these precede episode-num in XMLTV order.
                                RootNodeTag = "icon";
                            }
                            else if (xn.SelectSingleNode("category") != null)
                            {
                                RootNodeTag = "category";
                            }
                            else if (xn.SelectSingleNode("date") != null)
                            {
                                RootNodeTag = "date";
                            }
                            else if (xn.SelectSingleNode("credits") != null)
                            {
                                RootNodeTag = "credits";
                            }
                            else if (xn.SelectSingleNode("desc") != null)
                            {
                                RootNodeTag = "desc";
                            }
                            else if (xn.SelectSingleNode("sub-title") != null)
                            {
                                RootNodeTag = "sub-title";
                            }
                            else
                            {
                                RootNodeTag = "title";
                            }
                            for (int r = EpisodeNum.Length - 1; r >= 0; r--)
                            {
                                if (EpisodeNum[r] != null)
                                {
                                    // number of tags to insert sub-tile's existing tags in xmltv
                                    int rntc = xn.SelectNodes(RootNodeTag).Count - 1;
                                    xn.InsertAfter(EpisodeNum[r], xn.SelectNodes(RootNodeTag)[rntc]);
                                }
                            }
                        }
                    }
                }

                // icon
                RootNodeTag = "";
                if (xShowIcon != null && xShowIcon.Length != 0)
                {
                    if (xShowIcon.Length == 1 & xShowIcon[0] == "")
                    {
                        foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("icon")))
                        {
                            xn.RemoveChild(node);
                        }
                    }
                    else
                    {
                        // Icons carry the expanded value in the src attribute, not as element
                        // text.
                        XmlElement[] Icon = new XmlElement[xShowIcon.Length];
                        for (int i = 0; i < xShowIcon.Length; i++)
                        {
                            if (xShowIcon[i] != "")
                            {
                                Icon[i] = Xmltv.CreateElement("icon");
                                Icon[i].SetAttribute("src", xShowIcon[i]);
                            }
                        }
                        // When epgshowicon is set, the new icons follow the last existing icon,
                        // and then the first icon in document order is removed.
                        if (epgshowicon != "")
                        {   // keep root nodes
                            foreach (XmlElement r in Icon)
                            {
                                if (r != null)
                                {
                                    int rntc = xn.SelectNodes("icon").Count - 1;
                                    xn.InsertAfter(r, xn.SelectNodes("icon")[rntc]);
                                }
                            }
                            xn.RemoveChild(xn.SelectSingleNode("icon"));
                        }
                        else
                        {
                            // find rootnode title as target for insertions
                            if (xn.SelectSingleNode("category") != null)
                            {
                                // The icon anchor chain checks only the tree, from category back
                                // to title.
                                RootNodeTag = "category";
                            }
                            else if (xn.SelectSingleNode("date") != null)
                            {
                                RootNodeTag = "date";
                            }
                            else if (xn.SelectSingleNode("credits") != null)
                            {
                                RootNodeTag = "credits";
                            }
                            else if (xn.SelectSingleNode("desc") != null)
                            {
                                RootNodeTag = "desc";
                            }
                            else if (xn.SelectSingleNode("sub-title") != null)
                            {
                                RootNodeTag = "sub-title";
                            }
                            else
                            {
                                RootNodeTag = "title";
                            }
                            for (int r = Icon.Length - 1; r >= 0; r--)
                            {
                                if (Icon[r] != null)
                                {
                                    // number of tags to insert sub-tile's existing tags in xmltv
                                    int rntc = xn.SelectNodes(RootNodeTag).Count - 1;
                                    xn.InsertAfter(Icon[r], xn.SelectNodes(RootNodeTag)[rntc]);
                                }
                            }
                        }
                    }
                }

                // video
                if (xAspect == "" && xQuality == "")
                { // delete all 
                    // Only "" triggers removal; with both values null the video element is left
                    // alone. When only aspect is "", only the aspect child is removed. The quality
                    // branch is reached only when aspect is not "".
                    if (xn.SelectSingleNode("video") != null)
                    {
                        xn.RemoveChild(xn.SelectSingleNode("video"));
                    }
                }
                else if (xAspect == "")
                { // delete aspect
                    if (xn.SelectSingleNode("video//aspect") != null)
                    {
                        xn.SelectSingleNode("video").RemoveChild(xn.SelectSingleNode("video//aspect"));
                    }
                }
                else if (xQuality == "" && xn.SelectSingleNode("video//quality") != null)
                {// delete quality
                    xn.SelectSingleNode("video").RemoveChild(xn.SelectSingleNode("video//quality"));
                }

                // review
                if (xReview != null && xReview.Length != 0)
                {
                    // A single empty entry removes every review. With several entries, empty ones
                    // are skipped without touching existing reviews.
                    if (xReview.Length == 1 & xReview[0] == "")
                    {
                        foreach (XmlNode node in new FENRIREL.Common.Isolator(xn.SelectNodes("review")))
                        {
                            xn.RemoveChild(node);
                        }
                    }
                    else
                    {
                        if (epgreview != "")
                        {   // remove existing review
                            // Only the first existing review is removed before the new ones are
                            // added.
                            xn.RemoveChild(xn.SelectSingleNode("review"));
                        }
                        // skip the reviews that are empty
                        XmlElement[] Review = new XmlElement[xReview.Length];
                        for (int i = 0; i < xReview.Length; i++)
                        {
                            if (xReview[i] != "")
                            {
                                Review[i] = Xmltv.CreateElement("review");
                                Review[i].InnerText = xReview[i];
                                if (xReviewType[i] != "")
                                {
                                    Review[i].SetAttribute("type", xReviewType[i]);
                                }
                                else
                                {
                                    Review[i].SetAttribute("type", "text");
                                }
                                // Reviews are appended at the very end of the programme element,
                                // where review sits last in XMLTV order. They keep array order,
                                // and the type falls back to "text".
                                xn.AppendChild(Review[i]);
                            }
                        }
                    }
                }
                #endregion
            }
        }

        #endregion
    }
}
