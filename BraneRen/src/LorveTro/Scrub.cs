/*
 * Extracts a plausible four-digit year from free text, and applies configured text edits to named
 * string fields. ScrubOperations reads numbered operation strings in key order and unescapes them.
 * It keeps only those whose element name suits the pass type. For each kept operation it splits
 * off a condition and a '|' separated command, asks EvaluateModify whether to proceed, and passes
 * the matching field, of this class or of PostProcess.mdbscrub, through Edit. A "loop" operation
 * marks the operations after it as a body that is rerun while its condition holds, up to a maximum
 * count. Both methods log through a new Utils only when the shared debug flag is on and Silent is
 * off.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.XPath;
using System.Linq;

namespace LorveTro {
	partial class Scrub {

        /// <summary>
        /// An alternative production date scrubber; spots the first year listed.
        /// </summary>
        /// <returns></returns>
        public string ExtractProductionDate(string inhere){
            // The result is either an empty string or a four-digit year. year keeps the last
            // number that parsed, but it is reported only when found is true, so a rejected number
            // never reaches the result.
            string proddate = "";
            // Each '|' separated section is searched in order, and the search stops at the first
            // section that yields a year, so a year in an earlier section wins over one in a later
            // section.
            string[] scarray = inhere.Split('|');
            int n = 0;

            int length = 0;
            int year = 0;
            bool found = false;
            foreach(string test in scarray ){
                n=0;
                // Splitting on spaces, brackets and common punctuation with RemoveEmptyEntries
                // isolates candidate tokens. '-', '/' and quotes are not separators, so "1975-76"
                // stays one token.
                string[] curlies = test.Trim().Split(new char[] { ' ', ',', '.', ':', ';', '(', ')', '[', ']', '<', '>', '?', '!', '^', '{', '}', '\n', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                // found is not reset for each section, but once it is true the outer loop breaks,
                // so it is false whenever a new section is entered.
                while (!found && n < curlies.Length) {
                       string comp = curlies[n];
                       // Every punctuation character, including dashes, apostrophes and double
                       // quotes, is dropped before parsing: "'1975'" becomes "1975", while
                       // "1975-76" becomes "197576". Letters stay, so words never parse.
                       char[] componen = comp.ToLower().ToCharArray();
                       comp = "";
                       foreach (char lett in componen) {
                           if (!char.IsPunctuation(lett)) {
                               comp = comp + lett;
                           }
                       }
                       // length is measured after stripping, so "197576" parses but fails the
                       // four-character rule below.
                       length = comp.Length;
                       found = Int32.TryParse(comp, out year);
                       if (found) {
                           // Accepted years run from 1900 to one past the year of
                           // Program.JobStart. With a job start in year Y, a token equal to Y+1
                           // passes and Y+2 does not. The length check also rejects "01975", which
                           // parses to an in-range 1975 but has five characters.
                           if (year >= 1900 && year <= Program.JobStart.Year + 1 && length == 4) {
                               found = true;
                           } else {
                               found = false;
                           }
                       }
                       n++;
                   }
                if(found) {break;}
            }
            if (found) {
                proddate = year.ToString();
            } else {
                proddate = "";
            }

                   // On failure the whole input is logged, so the text that yielded no year can be
                   // inspected.
                   if (debug && !Silent) {
                       Utils u = new Utils(config, debug);

                       if (found) {
                           u.Log("Production date found = " + proddate);
                       } else { u.Log("No Production date found in : \n" + inhere); }
                   }

                   return proddate;
          }






		/// <summary>
		/// This method is used to perform all scrub operations as defined in the site.INI file.
		/// </summary>
		/// <param name="operations">Dictionary containing the operations in text format</param>
		/// <returns>nothing</returns>
	    public void ScrubOperations(Dictionary<int, string> operations, string type, bool channelfile, bool next) {
		// m_istime is cleared here and again for each operation, and it is set true only by
		// index_start, index_stop and stop. After each operation it therefore tells whether that
		// operation edited one of those three.
		m_istime = false;
		bool looping = false;
		bool loopeval = true;
		// These loop variables live outside the for loop and persist across operations. maxloop
		// caps the repeats, loopcount counts repeats done, revert is the body length and
		// noofscrubs is the index of the body's last operation.
		int maxloop = 100;
		int loopcount = 0;
		int noofscrubs = 0;
		int revert = 0;
		string evalstring = "";
	    // Operations are read as operations[0] to operations[Count-1], so the keys must be the
	    // consecutive integers from 0; a gap makes the indexer throw KeyNotFoundException. The
	    // loop tail below may move i backwards.
	    for (int i = 0; i < operations.Keys.Count; i++) {
		// debug is reset for every operation, so a "debug" flag in one operation's condition does
		// not carry over to the next.
		debug=false;
		Utils u = new Utils(config, debug);
		m_istime=false;
		string scrub=operations[i];
		// The two-character escapes backslash-n, backslash-t, backslash-r and backslash-b become
		// real control characters.
		scrub = scrub.Replace("\\n", "\n");
		scrub = scrub.Replace("\\t", "\t");
		scrub = scrub.Replace("\\r", "\r");
		scrub = scrub.Replace("\\b", "\b");
		// Escaped quotes and braces are swapped for placeholder tokens, so the '{' splitting below
		// does not see them; the debug log further down maps the placeholders back.
		scrub = scrub.Replace("\\'", "!?single!?");
		scrub = scrub.Replace("\\\"", "!?double!?");
		scrub = scrub.Replace("\\{", "!?curll!?");
		scrub = scrub.Replace("\\}", "!?curlr!?");
		// An escaped pipe becomes "!??!" so it survives the later Split('|') calls. If the text
		// contains a double backslash before a pipe anywhere, no pipe escapes are replaced at all.
		if (!(scrub.Contains("\\\\|"))) { scrub = scrub.Replace("\\|", "!??!"); }
        // A loop operation carries condition|count after its first '{', and the condition may hold
        // max=N. Example: a loop at index 3 with count 4 sets noofscrubs to 7, so operations 4 to
        // 7 form the body.
        if (scrub.StartsWith("loop")) {
            looping = true;
            maxloop = 100;
            string[] mxarr = new string[] { "max=" };
            string[] cmd = null;
            // cmd is filled only when a '{' is present, and the lines below index into it.
            if (scrub.Contains("{")) {
                string looptemp = scrub.Split('{')[1];
                cmd = looptemp.Split('|');
            }
            evalstring = cmd[0];
            if (cmd[0].Contains("max=")) {
                // The text after "max=" is cut at the first ')' or space and stripped of single
                // quotes, then passed through ExpandElement before parsing. For "(max=5)", the
                // split gives "(" and "5)", and "5" is handed to ExpandElement.
                string str2 = cmd[0].Split(mxarr, StringSplitOptions.RemoveEmptyEntries)[1];
                char[] chars = new char[] { ')', ' ' };
                str2 = ExpandElement(str2.Split(chars, StringSplitOptions.RemoveEmptyEntries)[0].Trim(new char[] { '\'' }));
                if (!(Int32.TryParse(str2, out maxloop))) {
                    // With maxloop 0, the check at the body's end never loops back, so the body
                    // runs once.
                    maxloop = 0;
                    u.Log("Error in loop: max value is not an integer! max=0 assumed");
                }
            }
            string rev = cmd[1];
            // Int32.Parse throws on a non-numeric count, whereas a bad max value only falls back
            // to 0.
            revert = Int32.Parse(rev);
            noofscrubs = revert + i;
        }
		// The element name is the text before the first '{' and before its first '.', trimmed, so
		// "index_title.modify {...}" gives "index_title". The loop header line also passes through
		// this step.
		string expression = scrub.Split('{')[0];
		string str = expression.Split('.')[0].Trim();
		m_elementname=str;
		bool good = false;
        // The pass type decides which element names may be applied now. "detail" admits every name
        // without "index", including the subdetail_ and mdb_ names handled below. "mdb" and "sort"
        // admit all names, and an unknown type admits none, though the loop bookkeeping at the end
        // still runs.
        switch(type) {
		case "index":
            if (str.StartsWith("index") && !str.Contains("showsplit")) good = true;
            break;
        case "splitindex":
            if (str.StartsWith("index") && (str.Contains("showsplit") || str.Contains("temp") || str.Contains("variable"))) good = true;
            break;
		case "detail":
            if (!(str.Contains("index"))) good = true;
            break;
        case "subdetail":
            if (str.StartsWith("subdetail"))  good = true;
            break;
        case "subpage":
            if (str=="index_variable_element") good = true;
            break;
        case "urlindex":
			if (str=="url_index" || str.StartsWith("index_temp") || str.Contains("variable"))
			good = true;
            break;
        case "postback":
			if ( str.StartsWith("index_temp") || str.Contains("variable") || str.Contains("url_index"))
			good = true;
			break;
        case "mdb":
			good = true;
			break;
        case "sort":
			good = true;
           break;
		}


		if (good) {
        ElementName = str;
		// allowempty goes to Edit with every change. It starts as "anycase" and changes only
		// through keywords found in a condition that contains '('.
		string allowempty = "anycase";
		bool eval = true;
		string[] eval1=null;

		// eval1[0] is the condition: the text after the first '{' up to the next '|'. eval1 is set
		// only when a '{' is present.
		if (scrub.Contains("{")) {
		string cmdtmp = scrub.Split('{')[1];
		eval1 = cmdtmp.Split('|');
		}

		int p = eval1[0].IndexOf("(");
        if (p != -1) {
		// The keyword checks are substring tests applied in order, so later ones override earlier
		// ones. "notnull" beats "null", and an "anycase" condition that also contains "remove" or
		// "replace" ends as "null" even if it also says "notnull".
		if (eval1[0].Contains("null") && !(eval1[0].Contains("notnull"))) { allowempty = "null";}
		if (eval1[0].Contains("notnull")) {allowempty="notnull";}
		if (eval1[0].Contains("anycase")) {
		if (eval1[0].Contains("add")) {allowempty="anycase";}
		if (eval1[0].Contains("remove") || eval1[0].Contains("replace")) { allowempty="null";}
		}

		// "debug" switches logging on for this operation only. With "debug.N", the text between
		// "debug." and the next ')' is converted to a number, so "(debug.3)" yields 3. When
		// IndexScrub is set, debug then stays on only if that number equals n.
		if (eval1[0].Contains("debug")) {
        debug=true;
            if(eval1[0].Contains("debug.")) {
                string[] debnum = new string[] { "debug.", ")" };
		        int debuggerig = Convert.ToInt32(ConvertToDouble(eval1[0].Split(debnum, StringSplitOptions.None)[1]));
                if (IndexScrub && debuggerig != n) {debug = false;}
            }
		}
		}
		// modify is everything after the first '{'. With no '{', IndexOf returns -1, so the whole
		// string is used.
		string modify=scrub.Substring(scrub.IndexOf("{")+1);
		string[] command;
		// A braced group may hold '|' characters that must not split the command, but only the
		// span from the first '{' to the first '}' is protected. It is swapped for "scrubs", the
		// text is split, and each piece containing "scrubs" gets the group back. Example:
		// "(x)|{a|b}|c" becomes "(x)", "{a|b}", "c".
		if (!(modify.Contains("{"))) {
			command = modify.Split('|');
		} else {
			string elementtoedit = modify.Substring(modify.IndexOf("{"),modify.IndexOf("}") - modify.IndexOf("{") + 1);
			modify=modify.Replace(elementtoedit,"scrubs");
			command = modify.Split('|');
			int loop=0;
			foreach (string co in command) {
				if (co.Contains("scrubs")) { command[loop]=command[loop].Replace("scrubs",elementtoedit);}
				loop++;
			}
		}

        // The log shows command[0] and up to two expressions with placeholders turned back into
        // characters. Expression-2 is printed only when there are exactly three parts.
        if (debug && !Silent) {
        u.Log("\nDebugging information SiteIni");
        u.Log("Element:  " + ElementName.ToUpper());
        u.Log("Modify");
        u.Log("     command & arguments : " + command[0].Replace("!?vert!?","|").Replace("!??!","|").Replace("!?single!?", "\'").Replace("!?double!?", "\"").Replace("!?amp!?", "\'").Replace("!?curll!?","{").Replace("!?curlr!?","}").Replace("!?line!?","\n").Replace("!?tab!?","\t"));
		if (command.Length > 1) {
            u.Log("     Expression-1            : " + command[1].Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "\'").Replace("!?double!?", "\"").Replace("!?amp!?", "\'").Replace("!?curll!?","{").Replace("!?curlr!?","}").Replace("!?line!?","\n").Replace("!?tab!?","\t"));
		}
		if (command.Length==3) {
            u.Log("     Expression-2            : " + command[2].Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "\'").Replace("!?double!?", "\"").Replace("!?amp!?", "\'").Replace("!?curll!?","{").Replace("!?curlr!?","}").Replace("!?line!?","\n").Replace("!?tab!?","\t"));
		}
        }

		// EvaluateModify checks the condition for this element, and the matching field below is
		// changed only when it returns true.
		eval = EvaluateModify(str, eval1[0], debug, u);

        if (eval) {

			// Each case feeds the current value of one field through Edit and stores the result
			// back, so several operations on the same element build on each other in key order. A
			// name that matches no case leaves every field untouched.
			switch (str) {
			case "index_showsplit":
				m_indexshowsplit=Edit(m_indexshowsplit,command,allowempty);
				break;
			case "index_urlshow":
				m_urlshow=Edit(m_urlshow,command,allowempty);
				break;
			case "index_urlsubdetail":
				m_indexurlsubdetail=Edit(m_indexurlsubdetail,command,allowempty);
				break;
			case "index_start":
				// m_istime is set before Edit is called, so it is already true while that call
				// runs.
				m_istime=true;
				m_start=Edit(m_start,command,allowempty);
				break;
			case "index_stop":
				m_istime=true;
				m_stop=Edit(m_stop,command,allowempty);
				break;
			case "index_duration":
				m_duration=Edit(m_duration,command,allowempty);
				break;
			case "index_title":
				m_indextitle=Edit(m_indextitle,command,allowempty);
				break;
			case "index_titleoriginal":
				m_indextitleoriginal=Edit(m_indextitleoriginal,command,allowempty);
				break;
			case "index_subtitle":
				m_indexsubtitle=Edit(m_indexsubtitle,command,allowempty);
				break;
			case "index_description":
				m_indexdescription=Edit(m_indexdescription,command,allowempty);
				break;
			case "index_director":
				m_indexdirector=Edit(m_indexdirector,command,allowempty);
				break;
			case "index_actor":
				m_indexactor=Edit(m_indexactor,command,allowempty);
				break;
			case "index_presenter":
				m_indexpresenter=Edit(m_indexpresenter,command,allowempty);
				break;
			case "index_producer":
				m_indexproducer=Edit(m_indexproducer,command,allowempty);
				break;
			case "index_writer":
				m_indexwriter=Edit(m_indexwriter,command,allowempty);
				break;
			case "index_composer":
				m_indexcomposer=Edit(m_indexcomposer,command,allowempty);
				break;
			case "index_commentator":
				m_indexcommentator=Edit(m_indexcommentator,command,allowempty);
				break;
			case "index_rating":
				m_indexrating=Edit(m_indexrating,command,allowempty);
				break;
			case "index_ratingicon":
				m_indexratingicon=Edit(m_indexratingicon,command,allowempty);
				break;
			case "index_category":
                m_indexcategory=Edit(m_indexcategory,command,allowempty);
				break;
			case "index_productiondate":
				m_indexproductiondate=Edit(m_indexproductiondate,command,allowempty);
				break;
			case "index_starrating":
				m_indexstarrating=Edit(m_indexstarrating,command,allowempty);
				break;
			case "index_episode":
				m_indexepisodenum=Edit(m_indexepisodenum,command,allowempty);
				break;
			case "index_showicon":
				m_indexshowicon=Edit(m_indexshowicon,command,allowempty);
				break;
			case "index_videoaspect":
				m_indexvideoaspect=Edit(m_indexvideoaspect,command,allowempty);
				break;
			case "index_videoquality":
				m_indexvideoquality=Edit(m_indexvideoquality,command,allowempty);
				break;
			case "index_subtitles":
				m_indexsubtitles=Edit(m_indexsubtitles,command,allowempty);
				break;
			case "index_premiere":
				m_indexpremiere=Edit(m_indexpremiere,command,allowempty);
				break;
			case "index_previousshown":
				m_indexpreviousshown=Edit(m_indexpreviousshown,command,allowempty);
				break;
			case "index_temp_1":
				m_indextemp_1=Edit(m_indextemp_1,command,allowempty);
				break;
			case "index_temp_2":
				m_indextemp_2=Edit(m_indextemp_2,command,allowempty);
				break;
			case "index_temp_3":
				m_indextemp_3=Edit(m_indextemp_3,command,allowempty);
				break;
			case "index_temp_4":
				m_indextemp_4=Edit(m_indextemp_4,command,allowempty);
				break;
			case "index_temp_5":
				m_indextemp_5=Edit(m_indextemp_5,command,allowempty);
				break;
			case "index_temp_6":
				m_indextemp_6=Edit(m_indextemp_6,command,allowempty);
				break;
			case "index_site_channel":
				m_indexsitechannel=Edit(m_indexsitechannel,command,allowempty);
				break;
			case "index_site_id":
				m_indexsiteid=Edit(m_indexsiteid,command,allowempty);
				break;
			case "index_urlchannellogo":
				m_urlchannellogo=Edit(m_urlchannellogo,command,allowempty);
				break;
			case "index_date":
				m_date=Edit(m_date,command,allowempty);
				break;
			case "index_variable_element":
				m_indexvariableelement=Edit(m_indexvariableelement,command,allowempty);
                // The result is copied to ChannelToUpdate only when next is false and the edited
                // value is not empty.
                if (!(next) && m_indexvariableelement != "") ChannelToUpdate.VariableElement = m_indexvariableelement;
				break;
			case "url_index":
				m_urlindex=Edit(m_urlindex,command,allowempty);
				break;
			case "stop":
				m_istime=true;
				m_stopalternative=Edit(m_stopalternative,command,allowempty);
				break;
			case "duration":
				m_durationalternative=Edit(m_durationalternative,command,allowempty);
				break;
			case "urlsubdetail":
				m_urlsubdetail=Edit(m_urlsubdetail,command,allowempty);
				break;
			case "title":
				m_title=Edit(m_title,command,allowempty);
				break;
			case "titleoriginal":
				m_titleoriginal=Edit(m_titleoriginal,command,allowempty);
				break;
			case "subtitle":
				m_subtitle=Edit(m_subtitle,command,allowempty);
				break;
			case "description":
				m_description=Edit(m_description,command,allowempty);
				break;
			case "director":
				m_director=Edit(m_director,command,allowempty);
				break;
			case "actor":
				m_actor=Edit(m_actor,command,allowempty);
				break;
			case "presenter":
				m_presenter=Edit(m_presenter,command,allowempty);
				break;
			case "producer":
				m_producer=Edit(m_producer,command,allowempty);
				break;
			case "writer":
				m_writer=Edit(m_writer,command,allowempty);
				break;
			case "composer":
				m_composer=Edit(m_composer,command,allowempty);
				break;
			case "commentator":
				m_commentator=Edit(m_commentator,command,allowempty);
				break;
			case "rating":
				m_rating=Edit(m_rating,command,allowempty);
				break;
			case "ratingicon":
				m_ratingicon=Edit(m_ratingicon,command,allowempty);
				break;
			case "category":
				m_category=Edit(m_category,command,allowempty);
				break;
			case "productiondate":
				m_productiondate=Edit(m_productiondate,command,allowempty);
				break;
			case "starrating":
				m_starrating=Edit(m_starrating,command,allowempty);
				break;
			case "episode":
				m_episodenum=Edit(m_episodenum,command,allowempty);
				break;
			case "showicon":
				m_showicon=Edit(m_showicon,command,allowempty);
				break;
			case "videoaspect":
				m_videoaspect=Edit(m_videoaspect,command,allowempty);
				break;
			case "videoquality":
				m_videoquality=Edit(m_videoquality,command,allowempty);
				break;
			case "subtitles":
				m_subtitles=Edit(m_subtitles,command,allowempty);
				break;
			case "premiere":
				m_premiere=Edit(m_premiere,command,allowempty);
				break;
			case "previousshown":
				m_previousshown=Edit(m_previousshown,command,allowempty);
				break;
			case "temp_1":
				m_temp_1=Edit(m_temp_1,command,allowempty);
				break;
			case "temp_2":
				m_temp_2=Edit(m_temp_2,command,allowempty);
				break;
			case "temp_3":
				m_temp_3=Edit(m_temp_3,command,allowempty);
				break;
			case "temp_4":
				m_temp_4=Edit(m_temp_4,command,allowempty);
				break;
			case "temp_5":
				m_temp_5=Edit(m_temp_5,command,allowempty);
				break;
			case "temp_6":
				m_temp_6=Edit(m_temp_6,command,allowempty);
				break;
			case "subdetail_title":
				m_subdetailtitle=Edit(m_subdetailtitle,command,allowempty);
				break;
			case "subdetail_titleoriginal":
				m_subdetailtitleoriginal=Edit(m_subdetailtitleoriginal,command,allowempty);
				break;
			case "subdetail_subtitle":
				m_subdetailsubtitle=Edit(m_subdetailsubtitle,command,allowempty);
				break;
			case "subdetail_description":
				m_subdetaildescription=Edit(m_subdetaildescription,command,allowempty);
				break;
			case "subdetail_director":
				m_subdetaildirector=Edit(m_subdetaildirector,command,allowempty);
				break;
			case "subdetail_actor":
				m_subdetailactor=Edit(m_subdetailactor,command,allowempty);
				break;
			case "subdetail_presenter":
				m_subdetailpresenter=Edit(m_subdetailpresenter,command,allowempty);
				break;
			case "subdetail_producer":
				m_subdetailproducer=Edit(m_subdetailproducer,command,allowempty);
				break;
			case "subdetail_writer":
				m_subdetailwriter=Edit(m_subdetailwriter,command,allowempty);
				break;
			case "subdetail_composer":
				m_subdetailcomposer=Edit(m_subdetailcomposer,command,allowempty);
				break;
			case "subdetail_commentator":
				m_subdetailcommentator=Edit(m_subdetailcommentator,command,allowempty);
				break;
			case "subdetail_rating":
				m_subdetailrating=Edit(m_subdetailrating,command,allowempty);
				break;
			case "subdetail_ratingicon":
				m_subdetailratingicon=Edit(m_subdetailratingicon,command,allowempty);
				break;
			case "subdetail_category":
				m_subdetailcategory=Edit(m_subdetailcategory,command,allowempty);
				break;
			case "subdetail_productiondate":
				m_subdetailproductiondate=Edit(m_subdetailproductiondate,command,allowempty);
				break;
			case "subdetail_starrating":
				m_subdetailstarrating=Edit(m_subdetailstarrating,command,allowempty);
				break;
			case "subdetail_episode":
				m_subdetailepisodenum=Edit(m_subdetailepisodenum,command,allowempty);
				break;
			case "subdetail_showicon":
				m_subdetailshowicon=Edit(m_subdetailshowicon,command,allowempty);
				break;
			case "subdetail_videoaspect":
				m_subdetailvideoaspect=Edit(m_subdetailvideoaspect,command,allowempty);
				break;
			case "subdetail_videoquality":
				m_subdetailvideoquality=Edit(m_subdetailvideoquality,command,allowempty);
				break;
			case "subdetail_subtitles":
				m_subdetailsubtitles=Edit(m_subdetailsubtitles,command,allowempty);
				break;
			case "subdetail_premiere":
				m_subdetailpremiere=Edit(m_subdetailpremiere,command,allowempty);
				break;
			case "subdetail_previousshown":
				m_subdetailpreviousshown=Edit(m_subdetailpreviousshown,command,allowempty);
				break;
			case "subdetail_temp_1":
				m_subdetailtemp_1=Edit(m_subdetailtemp_1,command,allowempty);
				break;
			case "subdetail_temp_2":
				m_subdetailtemp_2=Edit(m_subdetailtemp_2,command,allowempty);
				break;
			case "subdetail_temp_3":
				m_subdetailtemp_3=Edit(m_subdetailtemp_3,command,allowempty);
				break;
			case "subdetail_temp_4":
				m_subdetailtemp_4=Edit(m_subdetailtemp_4,command,allowempty);
				break;
			case "subdetail_temp_5":
				m_subdetailtemp_5=Edit(m_subdetailtemp_5,command,allowempty);
				break;
			case "subdetail_temp_6":
				m_subdetailtemp_6=Edit(m_subdetailtemp_6,command,allowempty);
				break;
			case "sort_by":
				m_sort_by=Edit(m_sort_by,command,allowempty);
				break;

			case "url_primarysearch":
				// From here on the cases write into PostProcess.mdbscrub rather than into this
				// object's fields.
				PostProcess.mdbscrub.UrlPrimary = Edit(PostProcess.mdbscrub.UrlPrimary,command,allowempty);
				break;
			case "url_mdb_p1":
				PostProcess.mdbscrub.UrlP1=Edit(PostProcess.mdbscrub.UrlP1,command,allowempty);
				break;
			case "url_mdb_p2":
				PostProcess.mdbscrub.UrlP2=Edit(PostProcess.mdbscrub.UrlP2,command,allowempty);
				break;
			case "url_mdb_p3":
				PostProcess.mdbscrub.UrlP3=Edit(PostProcess.mdbscrub.UrlP3,command,allowempty);
				break;
			case "url_mdb_p4":
				PostProcess.mdbscrub.UrlP4=Edit(PostProcess.mdbscrub.UrlP4,command,allowempty);
				break;
			case "url_mdb_p5":
				PostProcess.mdbscrub.UrlP5=Edit(PostProcess.mdbscrub.UrlP5,command,allowempty);
				break;
			case "url_mdb_p6":
				PostProcess.mdbscrub.UrlP6=Edit(PostProcess.mdbscrub.UrlP6,command,allowempty);
				break;
			case "show_id":
				PostProcess.mdbscrub.ShowId=Edit(PostProcess.mdbscrub.ShowId,command,allowempty);
				break;
			// mdb_variableelement and mdb_variable_element both edit the same MdbVariableElement
			// property.
			case "mdb_variableelement":
				PostProcess.mdbscrub.MdbVariableElement=Edit(PostProcess.mdbscrub.MdbVariableElement,command,allowempty);
				break;
			case "mdb_episode_id":
				PostProcess.mdbscrub.MdbEpisodeId=Edit(PostProcess.mdbscrub.MdbEpisodeId,command,allowempty);
				break;
			case "mdb_episode":
				PostProcess.mdbscrub.MdbEpisode=Edit(PostProcess.mdbscrub.MdbEpisode,command,allowempty);
				break;
			case "mdb_title":
				PostProcess.mdbscrub.MdbTitle=Edit(PostProcess.mdbscrub.MdbTitle,command,allowempty);
				break;
			case "mdb_subtitle":
				PostProcess.mdbscrub.MdbSubTitle=Edit(PostProcess.mdbscrub.MdbSubTitle,command,allowempty);
				break;
			case "mdb_productiondate":
				PostProcess.mdbscrub.MdbProductionDate=Edit(PostProcess.mdbscrub.MdbProductionDate,command,allowempty);
				break;
			case "mdb_actor":
				PostProcess.mdbscrub.MdbActor=Edit(PostProcess.mdbscrub.MdbActor,command,allowempty);
				break;
			case "mdb_director":
				PostProcess.mdbscrub.MdbDirector=Edit(PostProcess.mdbscrub.MdbDirector,command,allowempty);
				break;
			case "mdb_starrating":
				PostProcess.mdbscrub.MdbStarrating=Edit(PostProcess.mdbscrub.MdbStarrating,command,allowempty);
				break;
			case "mdb_starratingvotes":
				PostProcess.mdbscrub.MdbStarratingVotes=Edit(PostProcess.mdbscrub.MdbStarratingVotes,command,allowempty);
				break;
			case "mdb_commentsummary":
				PostProcess.mdbscrub.MdbCommentSummary=Edit(PostProcess.mdbscrub.MdbCommentSummary,command,allowempty);
				break;
			case "mdb_review":
				PostProcess.mdbscrub.MdbReview=Edit(PostProcess.mdbscrub.MdbReview,command,allowempty);
				break;
			case "mdb_plot":
				PostProcess.mdbscrub.MdbPlot=Edit(PostProcess.mdbscrub.MdbPlot,command,allowempty);
				break;
			case "mdb_description":
				PostProcess.mdbscrub.MdbDescription=Edit(PostProcess.mdbscrub.MdbDescription,command,allowempty);
				break;
			case "mdb_showicon":
				PostProcess.mdbscrub.MdbShowicon=Edit(PostProcess.mdbscrub.MdbShowicon,command,allowempty);
				break;
			case "mdb_variable_element":
				PostProcess.mdbscrub.MdbVariableElement=Edit(PostProcess.mdbscrub.MdbVariableElement,command,allowempty);
				break;
			case "mdb_temp_1":
				PostProcess.mdbscrub.MdbTemp_1=Edit(PostProcess.mdbscrub.MdbTemp_1,command,allowempty);
				break;
			case "mdb_temp_2":
				PostProcess.mdbscrub.MdbTemp_2=Edit(PostProcess.mdbscrub.MdbTemp_2,command,allowempty);
				break;
			case "mdb_temp_3":
				PostProcess.mdbscrub.MdbTemp_3=Edit(PostProcess.mdbscrub.MdbTemp_3,command,allowempty);
				break;
			case "mdb_temp_4":
				PostProcess.mdbscrub.MdbTemp_4=Edit(PostProcess.mdbscrub.MdbTemp_4,command,allowempty);
				break;
			case "mdb_temp_5":
				PostProcess.mdbscrub.MdbTemp_5=Edit(PostProcess.mdbscrub.MdbTemp_5,command,allowempty);
				break;
			case "mdb_temp_6":
				PostProcess.mdbscrub.MdbTemp_6=Edit(PostProcess.mdbscrub.MdbTemp_6,command,allowempty);
				break;
			}
		}
		}

		// When i reaches the body's last index, the loop condition is evaluated with an empty
		// element name. If it holds and fewer than maxloop repeats have run, i drops by revert.
		// The for loop's i++ then resumes at the operation after the header, so the header is not
		// re-read: with noofscrubs 7 and revert 4, i becomes 3 and then 4. Otherwise looping ends
		// and loopcount resets. With the default maxloop of 100, the body runs at most 101 times.
		if (looping) {
			if (i == noofscrubs) {
			loopeval = EvaluateModify("", evalstring, debug, u);
			if (loopeval && loopcount < maxloop) {
			loopcount++;
			i = i - revert;
			} else {
			looping = false;
			loopcount = 0;
			}
		}
	    }
	  }
	}
	}
}
