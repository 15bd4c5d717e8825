/*
 * Evaluates the conditions of modify and condition commands against the scrub's current values,
 * and expands internal element names into those values. EvaluateModify takes the parenthesised
 * part of an argument and splits it into operator text, an element and a search phrase. It
 * resolves the element, and any single-quoted phrase, through ExpandElement, then compares them
 * with u.Match or numerically through ConvertToDouble, logging each step when debug is set and
 * Silent is off. ExpandElement maps a fixed set of lower-case names to fields of the channel being
 * updated, the config, this scrub's index, detail and subdetail values, and the static state of
 * LorveTro.PostProcess.mdbscrub. Compose uses the same expansion to build a string from
 * single-quoted pieces, and runs brace pieces through GetElements on Page. All of them read shared
 * instance state, so results depend on what the scrub has filled in before the call.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace LorveTro {
    internal partial class Scrub {

        // Evaluate "modify" and "condition" commands
        public bool EvaluateModify(string elementname, string argument,bool debug,Utils u) {

            // Returns true if check is sucsessfull

            // Currently supported operators:
            //  = equal
            //  == equal exact
            //  ~ contains
            //  ~~ contains exact
            //  > greater as
            //  >= greater or equal as
            //  < smaller as
            //  <= smaller or equal as
            //  not negates the result
            //  '|' to cobine 2 or more search phrases
            //  e.g.<modify element=... argument="element(&lt;element&gt;="test exactly|try")" type="remove"/>
            //
            // Postprocessor can work with internal defined elements like "index_title"

            bool restult = false;

            // hide escaped characters for evaluation
            argument = argument.Replace(@"\)", "!?curver!?");
            // Escaped characters become placeholders before any splitting, so a backslashed
            // parenthesis, quote or pipe in the search text is not read as syntax by the
            // Split('(') and quote splits below. For example \( in a phrase survives as !?curvel!?
            // and is turned back into ( only in the search phrase.
            argument = argument.Replace(@"\(", "!?curvel!?");
            argument = argument.Replace(@"\|", "!??!");
            argument = argument.Replace(@"\{", "!?curll!?");
            argument = argument.Replace(@"\""", "!?double!?");
            argument = argument.Replace(@"\'", "!?single!?");


            // Only an argument with both an opening and a closing parenthesis is evaluated; any
            // other argument skips to the final else and counts as a passed check.
            if (argument.Contains("(") && argument.Contains(")")) {

                // Takes the text after the first unescaped '(' (up to any next one), drops every
                // ')' and the flag words, and trims. "notnull" is removed before "null" so that no
                // stray "not" is left behind, which would otherwise negate the result further
                // down.
                string condition = argument.Split('(')[1].Replace(")", "").Replace("debug", "").Replace("notnull", "").Replace("null", "").Replace("anycase", "").Trim();

                // has scope
                if (condition.StartsWith("scope")) {
                    // With a leading scope word, everything up to the first space is discarded, so
                    // "scope x title ~ \"a\"" keeps only "title ~ \"a\"" (after trimming) for
                    // evaluation.
                    condition = condition.Substring(condition.IndexOf(" ")).Trim();
                }


                // remove "format", "type", "style"
                string[] removeformat = { "format", "separator", "type", "style", "max", "tags", "removeduplicates", "target", "scope" };
                // Cuts the condition at the first occurrence of any of these option keywords, so
                // trailing options such as type or separator never reach the quote split. For
                // example, =\"a\" type=remove becomes =\"a\".
                condition = condition.Split(removeformat, System.StringSplitOptions.None)[0].Trim();

                // remove empty operation
                if(condition == "") {
                    // A condition that is empty after the flags and options are stripped has
                    // nothing to test and passes at once; the remaining evaluation is skipped.
                    restult = true;
                }

                if(!restult) { 
                    // Finde expanded scope string between '
                    bool end_by_quot = (condition.LastIndexOf("'") == (condition.Length - 1)) ? true : false;
                    // Element, searchphrase and operation start empty; if the quote split yields
                    // neither 3 nor 5 parts, they stay empty. Element then splits into one empty
                    // piece, and the operator logic below runs against nothing.
                    string Element = "";
                    string searchphrase = "";
                    string operation = "";
                    char[] aq = { '\'', '"' };
                    // Splitting on both quote kinds tells the two accepted shapes apart by part
                    // count. =\"abc\" gives ["=", "abc", ""] (3 parts), and 'index_title' ~
                    // \"abc\" gives ["", "index_title", " ~ ", "abc", ""] (5 parts). end_by_quot
                    // records whether the last character is a single quote, which marks the phrase
                    // as an element name rather than literal text.
                    string[] Conditions = condition.Split(aq);
                    // Three parts means the element is not written in the condition, so the
                    // elementname argument supplies it and the text before the first quote holds
                    // the operator.
                    if (Conditions.Length == 3) {
                        // ExpandElement returns an unknown name unchanged, so comparing with the
                        // input detects it. An unrecognised elementname therefore yields an empty
                        // Element, which the loop logs as having no data.
                        Element = ExpandElement(elementname.ToLower().Trim());
                        if (Element == elementname.ToLower().Trim()) {
                            Element = "";
                        }
                        operation = Conditions[0];
                        if (end_by_quot == true) {
                            // A phrase closed by a single quote is an element reference, such as
                            // ='index_title', so its current value is compared instead. An unknown
                            // name, or one whose value is empty, leaves the phrase empty.
                            searchphrase = ExpandElement(Conditions[1].ToLower().Trim());
                            if (searchphrase == Conditions[1].ToLower().Trim()) {
                                searchphrase = "";
                            }
                        } else {
                            // A double-quoted phrase is literal text and is kept as written,
                            // without lower-casing or trimming.
                            searchphrase = Conditions[1];
                        }
                    } else if (Conditions.Length == 5) {
                        // Five parts means the element is named between the first pair of quotes,
                        // and the operator sits between the two quoted parts. Unlike the
                        // three-part form, this name is neither lower-cased nor trimmed before
                        // lookup, and ExpandElement matches names case-sensitively.
                        Element = ExpandElement(Conditions[1]);
                        if (Element == Conditions[1]) {
                            Element = "";
                        }
                        // Only this text between the quotes is searched for operator symbols and
                        // "not"; the quoted element and phrase themselves never count as
                        // operators.
                        operation = Conditions[2];
                        if (end_by_quot == true) {
                            searchphrase = ExpandElement(Conditions[3].ToLower().Trim());
                            if (searchphrase == Conditions[3].ToLower().Trim()) {
                                searchphrase = "";
                            }
                        } else {
                            searchphrase = Conditions[3];
                        }
                    }

                    // unhide 
                    searchphrase = searchphrase.Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t").Replace("!?curver!?", ")").Replace("!?curvel!?", "(");

                    // determine operation type:
                    string operatortype = "=";
                    // Each check can overwrite the one before it, so later and longer symbols win.
                    // "~~" overrides "~", ">=" overrides ">", and "<" or "<=" override either
                    // greater-than form. With no symbol found, operatortype stays "=". For
                    // example, " not ~~ " ends as "~~", and "==" ends as "==".
                    if (operation.Contains("~")) {
                        operatortype = "~";
                    }
                    if (operation.Contains("~~")) {
                        operatortype = "~~";
                    }
                    if (operation.Contains("==")) {
                        operatortype = "==";
                    }
                    if (operation.Contains(">")) {
                        operatortype = ">";
                    }
                    if (operation.Contains(">=")) {
                        operatortype = ">=";
                    }
                    if (operation.Contains("<")) {
                        operatortype = "<";
                    }
                    if (operation.Contains("<=")) {
                        operatortype = "<=";
                    }

                    // negation
                    string NOT = "";
                    // Any occurrence of "not" in the operator text requests negation. It is
                    // applied only once, after all element pieces have been compared.
                    if (operation.Contains("not")) {
                        NOT = "not";
                    }

                    // For "|" operation
                    string[] elements = Element.Split('|');
                    // An element value containing '|' is tested piece by piece, and the result is
                    // an OR. Any matching piece sets the result to true, and a later piece never
                    // resets it. For example, "news|sport" with ~ "sport" yields true on the
                    // second piece.
                    foreach (string singleelement in elements) {
                        // Depending on Operator
                        switch (operatortype) {
                            case "=":
                                // Equal
                                if (u.Match(singleelement.ToLower(), searchphrase.ToLower(), "full")) {
                                    restult = true;
                                }
                                // Diagnostics are written only when the caller asks for debug
                                // output and the scrub is not Silent. An empty piece is reported
                                // as having no data instead of printing a blank line.
                                if (debug == true && Silent == false) {
                                    u.Log("     evaluation condition:");
                                    if (singleelement != "") {
                                        u.Log("     " + singleelement);
                                    } else {
                                        u.Log("     Element: has no data");
                                    }
                                    u.Log("     " + operatortype + " (equals) " + searchphrase);
                                    u.Log("     Result = " + restult);
                                }
                                break;
                            case "==":
                                // Equal exact
                                if (u.Match(singleelement, searchphrase, "full")) {
                                    restult = true;
                                }
                                if (debug == true && Silent == false) {
                                    u.Log("     evaluation condition:");
                                    if (singleelement != "") {
                                        u.Log("     " + singleelement);
                                    } else {
                                        u.Log("     Element: has no data");
                                    }
                                    u.Log("     " + operatortype + " (equals exact) " + searchphrase);
                                    u.Log("     Result = " + restult);
                                }
                                break;
                            case "~":
                                // contains
                                if (u.Match(singleelement.ToLower(), searchphrase.ToLower(), "contains")) {
                                    restult = true;
                                }
                                if (debug == true && Silent == false) {
                                    u.Log("     evaluation condition:");
                                    if (singleelement != "") {
                                        u.Log("     " + singleelement);
                                    } else {
                                        u.Log("     Element: has no data");
                                    }
                                    u.Log("     " + operatortype + " (contains) " + searchphrase);
                                    u.Log("     Result = " + restult);
                                }
                                break;
                            case "~~":
                                // contains exact
                                if (u.Match(singleelement, searchphrase, "contains")) {
                                    restult = true;
                                }
                                if (debug == true && Silent == false) {
                                    u.Log("     evaluation condition:");
                                    if (singleelement != "") {
                                        u.Log("     " + singleelement);
                                    } else {
                                        u.Log("     Element: has no data");
                                    }
                                    u.Log("     " + operatortype + " (contains exact) " + searchphrase);
                                    u.Log("     Result = " + restult);
                                }
                                break;
                            case ">":
                                // more as
                                if (ConvertToDouble(singleelement) > ConvertToDouble(searchphrase)) {
                                    restult = true;
                                }
                                if (debug == true && Silent == false) {
                                    u.Log("     evaluation condition:");
                                    if (singleelement != "") {
                                        u.Log("     " + singleelement);
                                        // The converted numbers are logged next to the raw
                                        // strings, so a maintainer can see how each side was read
                                        // when a numeric check fails unexpectedly.
                                        u.Log("     Converted to number: " + ConvertToDouble(singleelement));
                                    } else {
                                        u.Log("     Element: has no data");
                                    }
                                    u.Log("     " + operatortype + " (more than)           " + searchphrase);
                                    u.Log("     " + operatortype + " (Converted to number) " + ConvertToDouble(searchphrase));
                                    u.Log("     Result = " + restult);
                                }
                                break;
                            case ">=":
                                // more or equal as
                                if (ConvertToDouble(singleelement) >= ConvertToDouble(searchphrase)) {
                                    restult = true;
                                }
                                if (debug == true && Silent == false) {
                                    u.Log("     evaluation condition:");
                                    if (singleelement != "") {
                                        u.Log("     " + singleelement);
                                        u.Log("     Converted to number: " + ConvertToDouble(singleelement));
                                    } else {
                                        u.Log("     Element: has no data");
                                    }
                                    u.Log("     " + operatortype + " (more or equal than)  " + searchphrase);
                                    u.Log("     " + operatortype + " (Converted to number) " + ConvertToDouble(searchphrase));
                                    u.Log("     Result = " + restult);
                                }
                                break;
                            case "<":
                                // smaller as
                                if (ConvertToDouble(singleelement) < ConvertToDouble(searchphrase)) {
                                    restult = true;
                                }
                                if (debug == true && Silent == false) {
                                    u.Log("     evaluation condition:");
                                    if (singleelement != "") {
                                        u.Log("     " + singleelement);
                                        u.Log("     Converted to number: " + ConvertToDouble(singleelement));
                                    } else {
                                        u.Log("     Element: has no data");
                                    }
                                    u.Log("     " + operatortype + " (less than)           " + searchphrase);
                                    u.Log("     " + operatortype + " (Converted to number) " + ConvertToDouble(searchphrase));
                                    u.Log("     Result = " + restult);
                                }
                                break;
                            case "<=":
                                // smaller or equal as
                                if (ConvertToDouble(singleelement) <= ConvertToDouble(searchphrase)) {
                                    restult = true;
                                }
                                if (debug == true && Silent == false) {
                                    u.Log("     evaluation condition:");
                                    if (singleelement != "") {
                                        u.Log("     " + singleelement);
                                        u.Log("     Converted to number: " + ConvertToDouble(singleelement));
                                    } else {
                                        u.Log("     Element: has no data");
                                    }
                                    u.Log("     " + operatortype + " (less or equal than ) " + searchphrase);
                                    u.Log("     " + operatortype + " (Converted to number) " + ConvertToDouble(searchphrase));
                                    u.Log("     Result = " + restult);
                                }
                                break;
                            // operatortype is always one of the seven values assigned above, so
                            // this branch is not reached.
                            default:
                                break;
                        }
                    }

                    // negate "NOT"
                    if (NOT == "not") {
                        // Negation flips the combined OR of all pieces. With "not ~", the result
                        // is true only when no piece matched, and an empty element also turns into
                        // true.
                        if (restult == true) {
                            restult = false;
                        } else {
                            restult = true;
                        }
                        if (debug == true && Silent == false) {
                            u.Log("    'not' condition : Result = " + restult);
                        }
                    }
                }
            } else {
                // Without a parenthesised condition there is nothing to check, so the modify
                // operation is allowed to apply.
                restult = true;
            }
            // Show condition log, if element has no data or false condition result
            if (restult == false) {
                // Failures are logged once here, after negation, so the message reflects the final
                // decision rather than a single piece.
                if (debug == true && Silent == false) {
                    u.Log("     Operation modify not applied!");
                }
            }
            // The caller applies the modify operation only when this is true.
            return restult;
        }

        /* Expand internal element names in [] */
        public string ExpandElement(string name) {
            // t receives the element's current value, and keep marks that the name matched one of
            // the known cases. This lets a known element with an empty value be told apart from an
            // unknown name after the switch.
            string t = "";
            bool keep = false;

            // Matching is exact and case-sensitive against lower-case names; callers lower-case
            // the name where they need it, as EvaluateModify does in its three-part form.
            switch (name) {
                case "config_site_id":
                    // config_* names read the settings of the channel currently being updated,
                    // held in m_channeltoupdate.
                    t = m_channeltoupdate.Site_Id;
                    keep = true;
                    break;
                case "config_xmltv_id":
                    t = m_channeltoupdate.Xmltv_Id;
                    keep = true;
                    break;
                case "config_display_name":
                    t = m_channeltoupdate.DisplayName;
                    keep = true;
                    break;
                case "config_site_channel":
                    t = m_channeltoupdate.SiteChannel;
                    keep = true;
                    break;
                case "config_timespan_days":
                    // The number of days is turned into text so it can take part in string and
                    // numeric comparisons like any other element.
                    t = config.Days.ToString();
                    keep = true;
                    break;
                case "config_credentials_user":
                    t = m_channeltoupdate.User;
                    keep = true;
                    break;
                case "config_credentials_password":
                    t = m_channeltoupdate.Password;
                    keep = true;
                    break;
                // Show feature elements from televison guide index page
                case "previous_index_temp_1":
                    // previous_index_temp_1 to 6 return this scrub's PreviousIndexTemp fields.
                    t = this.PreviousIndexTemp_1;
                    keep = true;
                    break;
                case "previous_index_temp_2":
                    t = this.PreviousIndexTemp_2;
                    keep = true;
                    break;
                case "previous_index_temp_3":
                    t = this.PreviousIndexTemp_3;
                    keep = true;
                    break;
                case "previous_index_temp_4":
                    t = this.PreviousIndexTemp_4;
                    keep = true;
                    break;
                case "previous_index_temp_5":
                    t = this.PreviousIndexTemp_5;
                    keep = true;
                    break;
                case "previous_index_temp_6":
                    t = this.PreviousIndexTemp_6;
                    keep = true;
                    break;
                case "index_showsplit":
                    // The index_* names return the values taken from the guide's index page, kept
                    // apart from the detail-page values further down.
                    t = IndexShowsplit;
                    keep = true;
                    break;
                case "index_urlshow":
                    t = UrlShow;
                    keep = true;
                    break;
                case "index_urlsubdetail":
                    t = IndexUrlSub;
                    keep = true;
                    break;
                case "index_urlchannellogo":
                    t = UrlChannelLogo;
                    keep = true;
                    break;
                case "index_date":
                    t = Date;
                    keep = true;
                    break;
                case "index_start":
                    // Reading index_start or index_stop also sets m_istime as a side effect, so
                    // expanding these names changes state that other code of this class can read.
                    m_istime = true;
                    t = Start;
                    keep = true;
                    break;
                case "index_stop":
                    m_istime = true;
                    t = Stop;
                    keep = true;
                    break;
                case "index_duration":
                    t = Duration;
                    keep = true;
                    break;
                case "index_title":
                    t = IndexTitle;
                    keep = true;
                    break;
                case "index_titleoriginal":
                    t = IndexTitleOriginal;
                    keep = true;
                    break;
                case "index_subtitle":
                    t = IndexSubTitle;
                    keep = true;
                    break;
                case "index_description":
                    t = IndexDescription;
                    keep = true;
                    break;
                case "index_director":
                    t = IndexDirector;
                    keep = true;
                    break;
                case "index_actor":
                    t = IndexActor;
                    keep = true;
                    break;
                case "index_presenter":
                    t = IndexPresenter;
                    keep = true;
                    break;
                case "index_writer":
                    t = IndexWriter;
                    keep = true;
                    break;
                case "index_composer":
                    t = IndexComposer;
                    keep = true;
                    break;
                case "index_commentator":
                    t = IndexCommentator;
                    keep = true;
                    break;
                case "index_producer":
                    t = IndexProducer;
                    keep = true;
                    break;
                case "index_rating":
                    t = IndexRating;
                    keep = true;
                    break;
                case "index_ratingicon":
                    t = IndexRatingIcon;
                    keep = true;
                    break;
                case "index_category":
                    t = IndexCategory;
                    keep = true;
                    break;
                case "index_productiondate":
                    t = IndexProductionDate;
                    keep = true;
                    break;
                case "index_starrating":
                    t = IndexStarRating;
                    keep = true;
                    break;
                case "index_episode":
                    t = IndexEpisodeNum;
                    keep = true;
                    break;
                case "index_showicon":
                    t = IndexShowIcon;
                    keep = true;
                    break;
                case "index_videoaspect":
                    t = IndexVideoAspect;
                    keep = true;
                    break;
                case "index_videoquality":
                    t = IndexVideoQuality;
                    keep = true;
                    break;
                case "index_subtitles":
                    t = IndexSubtitles;
                    keep = true;
                    break;
                case "index_premiere":
                    t = IndexPremiere;
                    keep = true;
                    break;
                case "index_previousshown":
                    t = IndexPreviousShown;
                    keep = true;
                    break;
                case "index_temp_1":
                    t = IndexTemp_1;
                    keep = true;
                    break;
                case "index_temp_2":
                    t = IndexTemp_2;
                    keep = true;
                    break;
                case "index_temp_3":
                    t = IndexTemp_3;
                    keep = true;
                    break;
                case "index_temp_4":
                    t = IndexTemp_4;
                    keep = true;
                    break;
                case "index_temp_5":
                    t = IndexTemp_5;
                    keep = true;
                    break;
                case "index_temp_6":
                    t = IndexTemp_6;
                    keep = true;
                    break;
                case "index_site_id":
                    t = IndexSiteId;
                    keep = true;
                    break;
                case "index_site_channel":
                    t = IndexSiteChannel;
                    keep = true;
                    break;
                case "index_variable_element":
                    // The variable element of the channel may be null; it is mapped to an empty
                    // string so the empty-value rule after the switch applies to it.
                    t = ChannelToUpdate.VariableElement ?? "";
                    keep = true;
                    break;
                // Show Details from televison guide index page
                case "url_index":
                    // url_index and the previous_* names return this scrub's UrlIndex and
                    // previous-show values.
                    t = UrlIndex;
                    keep = true;
                    break;
                case "previous_start":
                    t = PreviousStart;
                    keep = true;
                    break;
                case "previous_stop":
                    t = PreviousStop;
                    keep = true;
                    break;
                case "previous_duration":
                    t = PreviousDuration;
                    keep = true;
                    break;
                case "previous_temp_1":
                    t = PreviousTemp_1;
                    keep = true;
                    break;
                case "previous_temp_2":
                    t = PreviousTemp_2;
                    keep = true;
                    break;
                case "previous_temp_3":
                    t = PreviousTemp_3;
                    keep = true;
                    break;
                case "previous_temp_4":
                    t = PreviousTemp_4;
                    keep = true;
                    break;
                case "previous_temp_5":
                    t = PreviousTemp_5;
                    keep = true;
                    break;
                case "previous_temp_6":
                    t = PreviousTemp_6;
                    keep = true;
                    break;
                case "previous_detail_temp_1":
                    // previous_detail_temp_1 to 6 are aliases that return the same PreviousTemp
                    // fields as previous_temp_1 to 6.
                    t = PreviousTemp_1;
                    keep = true;
                    break;
                case "previous_detail_temp_2":
                    t = PreviousTemp_2;
                    keep = true;
                    break;
                case "previous_detail_temp_3":
                    t = PreviousTemp_3;
                    keep = true;
                    break;
                case "previous_detail_temp_4":
                    t = PreviousTemp_4;
                    keep = true;
                    break;
                case "previous_detail_temp_5":
                    t = PreviousTemp_5;
                    keep = true;
                    break;
                case "previous_detail_temp_6":
                    t = PreviousTemp_6;
                    keep = true;
                    break;
                    // Show Details from Subdetailpage times have priority over times on televison guide index page
                case "stop":
                    // stop also sets m_istime, like index_start and index_stop, and returns the
                    // alternative stop value rather than the index one.
                    m_istime = true;
                    t = StopAlternative;
                    keep = true;
                    break;
                case "duration":
                    // duration returns the alternative duration, not the index-page Duration.
                    t = DurationAlternative;
                    keep = true;
                    break;
                    // Show feature elements from Subdetailpage:
                case "urlsubdetail":
                    // These unprefixed names return the detail values (Title, Description and the
                    // rest), separate from the index_* and subdetail_* fields of the same kind.
                    t = UrlSub;
                    keep = true;
                    break;
                case "title":
                    t = Title;
                    keep = true;
                    break;
                case "titleoriginal":
                    t = TitleOriginal;
                    keep = true;
                    break;
                case "subtitle":
                    t = SubTitle;
                    keep = true;
                    break;
                case "description":
                    t = Description;
                    keep = true;
                    break;
                case "director":
                    t = Director;
                    keep = true;
                    break;
                case "actor":
                    t = Actor;
                    keep = true;
                    break;
                case "presenter":
                    t = Presenter;
                    keep = true;
                    break;
                case "writer":
                    t = Writer;
                    keep = true;
                    break;
                case "composer":
                    t = Composer;
                    keep = true;
                    break;
                case "commentator":
                    t = Commentator;
                    keep = true;
                    break;
                case "producer":
                    t = Producer;
                    keep = true;
                    break;
                case "rating":
                    t = Rating;
                    keep = true;
                    break;
                case "ratingicon":
                    t = RatingIcon;
                    keep = true;
                    break;
                case "category":
                    t = Category;
                    keep = true;
                    break;
                case "productiondate":
                    t = ProductionDate;
                    keep = true;
                    break;
                case "starrating":
                    t = StarRating;
                    keep = true;
                    break;
                case "episode":
                    t = EpisodeNum;
                    keep = true;
                    break;
                case "showicon":
                    t = ShowIcon;
                    keep = true;
                    break;
                case "videoaspect":
                    t = VideoAspect;
                    keep = true;
                    break;
                case "videoquality":
                    t = VideoQuality;
                    keep = true;
                    break;
                case "subtitles":
                    t = Subtitles;
                    keep = true;
                    break;
                case "premiere":
                    t = Premiere;
                    keep = true;
                    break;
                case "previousshown":
                    t = PreviousShown;
                    keep = true;
                    break;
                case "temp_1":
                    t = Temp_1;
                    keep = true;
                    break;
                case "temp_2":
                    t = Temp_2;
                    keep = true;
                    break;
                case "temp_3":
                    t = Temp_3;
                    keep = true;
                    break;
                case "temp_4":
                    t = Temp_4;
                    keep = true;
                    break;
                case "temp_5":
                    t = Temp_5;
                    keep = true;
                    break;
                case "temp_6":
                    t = Temp_6;
                    keep = true;
                    break;
                case "subdetail_title":
                    // subdetail_* names return the values kept for the sub-detail page.
                    t = SubdetailTitle;
                    keep = true;
                    break;
                case "subdetail_subtitle":
                    t = SubdetailSubTitle;
                    keep = true;
                    break;
                case "subdetail_description":
                    t = SubdetailDescription;
                    keep = true;
                    break;
                case "subdetail_director":
                    t = SubdetailDirector;
                    keep = true;
                    break;
                case "subdetail_actor":
                    t = SubdetailActor;
                    keep = true;
                    break;
                case "subdetail_presenter":
                    t = SubdetailPresenter;
                    keep = true;
                    break;
                case "subdetail_writer":
                    t = SubdetailWriter;
                    keep = true;
                    break;
                case "subdetail_composer":
                    t = SubdetailComposer;
                    keep = true;
                    break;
                case "subdetail_commentator":
                    t = SubdetailCommentator;
                    keep = true;
                    break;
                case "subdetail_producer":
                    t = SubdetailProducer;
                    keep = true;
                    break;
                case "subdetail_rating":
                    t = SubdetailRating;
                    keep = true;
                    break;
                case "subdetail_ratingicon":
                    t = SubdetailRatingIcon;
                    keep = true;
                    break;
                case "subdetail_category":
                    t = SubdetailCategory;
                    keep = true;
                    break;
                case "subdetail_productiondate":
                    t = SubdetailProductionDate;
                    keep = true;
                    break;
                case "subdetail_starrating":
                    t = SubdetailStarRating;
                    keep = true;
                    break;
                case "subdetail_episode":
                    t = SubdetailEpisodeNum;
                    keep = true;
                    break;
                case "subdetail_showicon":
                    t = SubdetailShowIcon;
                    keep = true;
                    break;
                case "subdetail_videoaspect":
                    t = SubdetailVideoAspect;
                    keep = true;
                    break;
                case "subdetail_videoquality":
                    t = SubdetailVideoQuality;
                    keep = true;
                    break;
                case "subdetail_subtitles":
                    t = SubdetailSubtitles;
                    keep = true;
                    break;
                case "subdetail_premiere":
                    t = SubdetailPremiere;
                    keep = true;
                    break;
                case "subdetail_previousshown":
                    t = SubdetailPreviousShown;
                    keep = true;
                    break;
                case "subdetail_temp_1":
                    t = SubdetailTemp_1;
                    keep = true;
                    break;
                case "subdetail_temp_2":
                    t = SubdetailTemp_2;
                    keep = true;
                    break;
                case "subdetail_temp_3":
                    t = SubdetailTemp_3;
                    keep = true;
                    break;
                case "subdetail_temp_4":
                    t = SubdetailTemp_4;
                    keep = true;
                    break;
                case "subdetail_temp_5":
                    t = SubdetailTemp_5;
                    keep = true;
                    break;
                case "subdetail_temp_6":
                    t = SubdetailTemp_6;
                    keep = true;
                    break;
                    // previous subdetail element
                case "previous_subdetail_temp_1":
                    // previous_subdetail_temp_1 to 6 return the stored PreviousSubdetailTemp
                    // fields.
                    t = PreviousSubdetailTemp_1;
                    keep = true;
                    break;
                case "previous_subdetail_temp_2":
                    t = PreviousSubdetailTemp_2;
                    keep = true;
                    break;
                case "previous_subdetail_temp_3":
                    t = PreviousSubdetailTemp_3;
                    keep = true;
                    break;
                case "previous_subdetail_temp_4":
                    t = PreviousSubdetailTemp_4;
                    keep = true;
                    break;
                case "previous_subdetail_temp_5":
                    t = PreviousSubdetailTemp_5;
                    keep = true;
                    break;
                case "previous_subdetail_temp_6":
                    t = PreviousSubdetailTemp_6;
                    keep = true;
                    break;
                // sort handling
                case "sort_by":
                    // sort_by exposes the Sort_By value so conditions can test it.
                    t = Sort_By;
                    keep = true;
                    break;
                // mdb handling
                case "x_title":
                    // The x_*, url_* and mdb_* names read static members of
                    // LorveTro.PostProcess.mdbscrub, not this instance, so their values are
                    // whatever that class last stored.
                    t = LorveTro.PostProcess.mdbscrub.XTitle;
                    keep = true;
                    break;
                case "x_subtitle":
                    t = LorveTro.PostProcess.mdbscrub.XSubTitle;
                    keep = true;
                    break;
                case "x_productiondate":
                    t = LorveTro.PostProcess.mdbscrub.XProductionDate;
                    keep = true;
                    break;
                case "x_actor":
                    t = LorveTro.PostProcess.mdbscrub.XActor;
                    keep = true;
                    break;
                case "x_director":
                    t = LorveTro.PostProcess.mdbscrub.XDirector;
                    keep = true;
                    break;
                case "url_primarysearch":
                    t = LorveTro.PostProcess.mdbscrub.UrlPrimary;
                    keep = true;
                    break;
                case "url_mdb_p1":
                    t = LorveTro.PostProcess.mdbscrub.UrlP1;
                    keep = true;
                    break;
                case "url_mdb_p2":
                    t = LorveTro.PostProcess.mdbscrub.UrlP2;
                    keep = true;
                    break;
                case "url_mdb_p3":
                    t = LorveTro.PostProcess.mdbscrub.UrlP3;
                    keep = true;
                    break;
                case "url_mdb_p4":
                    t = LorveTro.PostProcess.mdbscrub.UrlP4;
                    keep = true;
                    break;
                case "url_mdb_p5":
                    t = LorveTro.PostProcess.mdbscrub.UrlP5;
                    keep = true;
                    break;
                case "url_mdb_p6":
                    t = LorveTro.PostProcess.mdbscrub.UrlP6;
                    keep = true;
                    break;
                case "show_id":
                    // When ShowIds is set, the entry at index MdbRun is used; otherwise the single
                    // ShowId is returned. mdb_show_id below is an alias of the same lookup.
                    t = LorveTro.PostProcess.mdbscrub.ShowIds == null ? LorveTro.PostProcess.mdbscrub.ShowId : LorveTro.PostProcess.mdbscrub.ShowIds[LorveTro.PostProcess.mdbscrub.MdbRun];
                    keep = true;
                    break;
                case "mdb_show_id":
                    t = LorveTro.PostProcess.mdbscrub.ShowIds == null ? LorveTro.PostProcess.mdbscrub.ShowId : LorveTro.PostProcess.mdbscrub.ShowIds[LorveTro.PostProcess.mdbscrub.MdbRun];
                    keep = true;
                    break;
                case "episode_id":
                    // episode_id and mdb_episode_id are aliases for MdbEpisodeId, and mdb_episode
                    // and mdb_episodenum both return MdbEpisode.
                    t = LorveTro.PostProcess.mdbscrub.MdbEpisodeId;
                    keep = true;
                    break;
                case "mdb_episode_id":
                    t = LorveTro.PostProcess.mdbscrub.MdbEpisodeId;
                    keep = true;
                    break;
                case "mdb_episode":
                    t = LorveTro.PostProcess.mdbscrub.MdbEpisode;
                    keep = true;
                    break;
                case "mdb_episodenum":
                    t = LorveTro.PostProcess.mdbscrub.MdbEpisode;
                    keep = true;
                    break;
                case "mdb_variable_element":
                    t = LorveTro.PostProcess.mdbscrub.MdbVariableElement;
                    keep = true;
                    break;
                case "mdb_title":
                    t = LorveTro.PostProcess.mdbscrub.MdbTitle;
                    keep = true;
                    break;
                case "mdb_subtitle":
                    t = LorveTro.PostProcess.mdbscrub.MdbSubTitle;
                    keep = true;
                    break;
                case "mdb_productiondate":
                    t = LorveTro.PostProcess.mdbscrub.MdbProductionDate;
                    keep = true;
                    break;
                case "mdb_actor":
                    t = LorveTro.PostProcess.mdbscrub.MdbActor;
                    keep = true;
                    break;
                case "mdb_director":
                    t = LorveTro.PostProcess.mdbscrub.MdbDirector;
                    keep = true;
                    break;
                case "mdb_starrating":
                    t = LorveTro.PostProcess.mdbscrub.MdbStarrating;
                    keep = true;
                    break;
                case "mdb_starratingvotes":
                    t = LorveTro.PostProcess.mdbscrub.MdbStarratingVotes;
                    keep = true;
                    break;
                case "mdb_commentsummary":
                    t = LorveTro.PostProcess.mdbscrub.MdbCommentSummary;
                    keep = true;
                    break;
                case "mdb_review":
                    t = LorveTro.PostProcess.mdbscrub.MdbReview;
                    keep = true;
                    break;
                case "mdb_plot":
                    t = LorveTro.PostProcess.mdbscrub.MdbPlot;
                    keep = true;
                    break;
                case "mdb_description":
                    t = LorveTro.PostProcess.mdbscrub.MdbDescription;
                    keep = true;
                    break;
                case "mdb_showicon":
                    t = LorveTro.PostProcess.mdbscrub.MdbShowicon;
                    keep = true;
                    break;
                case "mdb_temp_1":
                    t = LorveTro.PostProcess.mdbscrub.MdbTemp_1;
                    keep = true;
                    break;
                case "mdb_temp_2":
                    t = LorveTro.PostProcess.mdbscrub.MdbTemp_2;
                    keep = true;
                    break;
                case "mdb_temp_3":
                    t = LorveTro.PostProcess.mdbscrub.MdbTemp_3;
                    keep = true;
                    break;
                case "mdb_temp_4":
                    t = LorveTro.PostProcess.mdbscrub.MdbTemp_4;
                    keep = true;
                    break;
                case "mdb_temp_5":
                    t = LorveTro.PostProcess.mdbscrub.MdbTemp_5;
                    keep = true;
                    break;
                case "mdb_temp_6":
                    t = LorveTro.PostProcess.mdbscrub.MdbTemp_6;
                    keep = true;
                    break;
                // special op
                case "now":
                    // now, urldate and showdate return DateTime tick counts as text, a plain
                    // integer that the numeric operators of EvaluateModify can compare.
                    t = DateTime.Now.Ticks.ToString();
                    keep = true;
                    break;
                case "urldate":
                    // urldate reads ActualUrlDate and showdate reads ShowDate of ChannelToUpdate,
                    // each converted to ticks.
                    t = ChannelToUpdate.ActualUrlDate.Ticks.ToString();
                    keep = true;
                    break;
                case "showdate":
                    t = ChannelToUpdate.ShowDate.Ticks.ToString();
                    keep = true;
                    break;
                // An unmatched name leaves t empty and keep false; the rule below then hands the
                // name back unchanged.
                default:
                    break;
            }
            // Only an empty result is post-processed; any non-empty value from a known name is
            // returned as is.
            if (t == "") {
                // A known name ending in episode_id with no value comes back wrapped in single
                // quotes, e.g. 'mdb_episode_id'. The result is non-empty and differs from the
                // name, so callers do not drop it as unknown or empty.
                if (name.EndsWith("episode_id") && keep != false) {
                    // don't remove such mdb element
                    t = "'" + name + "'";
                } else if (!keep) {
                    // An unknown name is returned as it came in. EvaluateModify and Compose rely
                    // on this equality to detect names that are not elements.
                    t = name;
                }
            }

            // Known elements with empty values (other than the episode_id names) return an empty
            // string.
            return t;
        }    // of method Expand

        // Replace line feed \n and internal element names in [] 
        public string Compose(string s, bool addenter) {

            // remove backshashed and correct delimiter based on \n 
            s = s.Replace(@"\", "!?esc!?");
            s = s.Replace(@"\n", "!?line!?");
            s = s.Replace(@"\r", "!?cr!?");
            s = s.Replace(@"\t", "!?tab!?");
            // Counts single quotes by comparing lengths with and without them. For example,
            // "'title' - 'subtitle'" has 4, and only a count of two or more triggers expansion;
            // otherwise the string is returned with just the replacements above applied.
            int num = s.Length - s.Replace("'", "").Length;
            if (num > 1) {

                // name pair of [,] detected
                s = s.Replace(@"\'", "!?single!?");
                // Splitting on single quotes alternates literal text and element names.
                // RemoveEmptyEntries drops the empty pieces at the ends and between adjacent
                // quotes, so "'title' - 'subtitle'" gives ["title", " - ", "subtitle"].
                string[] nm = s.Split(new char[] { '\'' }, StringSplitOptions.RemoveEmptyEntries);
                // The output is rebuilt from scratch by concatenating the processed pieces in
                // their original order; the quote characters themselves are not copied.
                s = "";
                for (int d = 0; d < nm.Length; d++) {
                    string str = nm[d];
                    // Each piece is expanded first. Element names become their values and other
                    // text comes back unchanged, so " - " above stays literal while title and
                    // subtitle become the current values.
                    nm[d] = ExpandElement(str);
                    // Post-process element if requested "{single|multi}"
                    if (str.Contains("{") && str.Contains("}")) {
                        if (str.Contains("\\{") && str.Contains("\\}")) {
                            nm[d] = str.Replace(@"\", "");
                        } else {
                            // A brace piece naming single, multi or regex is run as an extraction
                            // command on the current Page; other brace pieces are kept as text
                            // with backslashes removed.
                            if (str.Contains("single") || str.Contains("multi") || str.Contains("regex")) {
                                // The piece's escaped single quotes are restored, and the text up
                                // to the first '}' is taken without its first character. This
                                // assumes the piece starts with '{', so "{single|x}rest" yields
                                // "single|x".
                                string commandstring = str.Replace("!?single!?", "'").Split('}')[0].Substring(1);
                                // The command text is split on '|' into the arguments handed to
                                // GetElements, e.g. ["single", "x"].
                                string[] commands = commandstring.Split('|');
                                nm[d] = GetElements(Page, commands, false);
                            } else {
                                nm[d] = str.Replace(@"\", "");
                            }
                        }
                    }
                    // Only the first piece can receive a marker, and only when addenter is set.
                    if (d == 0) {
                        if (addenter == true) {
                            // The marker is added only if the first piece was changed by expansion
                            // or a command, i.e. it named something. A literal first piece is left
                            // alone.
                            if (nm[0] != str) {
                                // A first piece that names something is suffixed with ">>". If it
                                // is also the only piece, a trailing space is added, so "'title'"
                                // with addenter becomes the title value followed by ">> ".
                                nm[0] = nm[0] + ">>";
                                if (nm.Length == 1) {
                                    nm[0] = nm[0] + " ";
                                }
                            }
                        }
                    }
                    // Pieces are joined with no separator, so any spacing between values must come
                    // from the literal pieces between the quotes.
                    s = s + nm[d];
                }
            }
            // Returns the composed string; escape placeholders set above remain in it for later
            // processing.
            return s;
        }
    }   // of class Scrub
}   // of namespace LorveTro
