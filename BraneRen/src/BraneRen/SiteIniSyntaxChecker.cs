/*
 * Validates single lines of a brace-and-pipe command language, one call per line, and describes
 * the first rejected spot. checkLine accepts blank, comment and some option lines outright.
 * Otherwise it peels the line from the left: an element name, then a { block or a dot with an
 * action word, an operation name, an optional parenthesised condition, and |-led arguments up to
 * the closing }. After each step, m_index is recomputed as the column in the stored original where
 * the unparsed text starts, so error can draw its caret there. The private helpers take the same
 * working string by ref, cut it further, and share m_index and the message buffer.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using FENRIREL.Common;


namespace BraneRen
{
	class SiteIniSyntaxChecker
	{
		/// <summary>
		/// Condition scan states: Normal is inside the parentheses, InsideString is between double
		/// quotes, and EscapeSeen covers the character right after a backslash in a string.
		/// </summary>
		private enum ParsingStates { Start, Normal, InsideString, EscapeSeen };
		/// <summary>
		/// States for getRegexPart; InSideDouble serves both quoted and unquoted patterns, and the
		/// unquoted flag tells them apart.
		/// </summary>
		private enum ParsingStateRegex { Start, Normal, InSideDouble, EscapeSeen };
		/// <summary>
		/// States for getScrubStringPart, where a backslash skips the next character so an escaped
		/// | or } does not end the part.
		/// </summary>
		private enum ParsingStateScrub { Start, Normal, EscapeSeen };

		/// <summary>
		/// Only read by the warning about an escaped | in getRegexPart.
		/// </summary>
		private int m_lineNumber = 0;
		private string m_lineOriginal = "";
		/// <summary>
		/// Column in m_lineOriginal where the text still to be parsed begins; the error caret is
		/// drawn at this column.
		/// </summary>
		private int m_index = 0;

		/// <summary>
		/// checkLine does not clear this buffer, so messages gather across calls on one instance.
		/// </summary>
		private StringBuilder m_errTxt = null;

		public SiteIniSyntaxChecker() {
			m_errTxt = new StringBuilder("");
		}

		/// <summary>
		/// Builds three lines, each indented by one space: the line with tabs shown as single
		/// spaces so columns match, then a caret m_index columns in (m_index 4 gives four spaces
		/// then ^), then the collected messages.
		/// </summary>
		public string error {
			get {
				StringBuilder sbResult = new StringBuilder("");
				StringBuilder sbErrMark = new StringBuilder("");
				for (int i = 0; i < m_index; i++) {
					sbErrMark.Append(' ');
				}
				sbErrMark.Append('^');

				sbResult.Append(string.Format(" {0}\n", m_lineOriginal.Replace('\t',' ')));
				sbResult.Append(string.Format(" {0}\n", sbErrMark.ToString()));
				sbResult.Append(string.Format(" {0}\n", m_errTxt.ToString()));
				return sbResult.ToString();
			}
		}

		/// <summary>
		/// Returns true when the line is accepted. The local line is shortened from the left as
		/// pieces are consumed, and m_index follows from its remaining length.
		/// </summary>
		public bool checkLine(int lineNumber, string line) {
			this.m_lineNumber = lineNumber;
			// Offsets are measured against this end-trimmed copy.
			this.m_lineOriginal = line.TrimEnd();
			this.m_index = 0;

			bool bResult = false;
			Match match;
			int i;
			string elem = "";
			string op = "";
			string cond = "";
			string arg = "";

			bool finished = false;

			ParsingStates state = ParsingStates.Start;

			if (string.IsNullOrEmpty(line)) return true;
			// remove leading whitespaces
			while (m_index < line.Length && (line[m_index] == ' ' || line[m_index] == '\t')) m_index++;
			// The line was all blanks; otherwise m_index now counts the leading spaces and tabs.
			if (m_index >= line.Length) return true;

			// check if it's a comment
			if (line[m_index] == '*') return true;

			// From here on, line starts at the first non-blank character and m_index equals that
			// column.
			line = line.Substring(m_index);

			// clean up site option lines
			match = Regex.Match(line, "site[\\. ]");
			// These patterns are not anchored, so a match anywhere in the line accepts the whole
			// line without further checks.
			if (match.Success) return true;

			match = Regex.Match(line, "urldate[\\. ]");
			if (match.Success) return true;

			match = Regex.Match(line, "url_index\\.headers\\s*\\{");
			if (match.Success) return true;

			match = Regex.Match(line, "index_urlshow.headers\\s*\\{");
			if (match.Success) return true;

			// retrieve the command string #1
			match = Regex.Match(line, @"^(\w+)$");
			// A line made of one word is valid only as end_scope or end_loop.
			if (match.Success) {
				switch (match.Groups[1].Value) {
					case "end_scope":
					case "end_loop":
						return true;
					default:
						m_errTxt.Append(string.Format(" Invalid command ({0})\n", match.Groups[1].Value));
						return false;
				}
			}

			// Element followed directly by {: the name must be in this list, and op stays empty,
			// so the operation checks below still run.
			match = Regex.Match(line, @"^(\w+)\s*\{");
			if (match.Success) {
				switch (match.Groups[1].Value) {
					case "loop":
					case "index_urlshow":
					case "index_urlchannellogo":
					case "index_urlsubdetail":
					case "index_showicon":
					case "url_index":
					case "url_preload":
					case "urlsubdetail":
					case "detail_urlsubdetail":
					case "url_primarysearch":
					case "url_mdb_p1":
					case "url_mdb_p2":
					case "url_mdb_p3":
					case "url_mdb_p4":
					case "url_mdb_p5":
					case "url_mdb_p6":
						string element = match.Groups[1].Value;

						// Drops only the name and its whitespace; the { stays for the operation
						// match.
						line = Regex.Replace(line, "^\\w+\\s*", "");
						m_index = m_lineOriginal.Length - line.Length;
						break;
					default:
						m_errTxt.Append(string.Format(" Invalid non-modifier element ({0})\n",match.Groups[1].Value));
						return false;
				}
			} else {
				// retrieve the element string
				match = Regex.Match(line, @"^(\w+)\.");
				if (!match.Success) {
					m_errTxt.Append(string.Format(" No valid line found\n"));
					return false;
				}

				// This is the element.action{...} form; the element name is kept but not checked
				// against any list.
				elem = match.Groups[1].Value;

				line = Regex.Replace(line, "^\\w+\\.", "");
				m_index = m_lineOriginal.Length - line.Length;

				// retrieve the action specifier string (    scrub|modify|range|headers|format      )
				match = Regex.Match(line, @"^(scrub|modify|range|headers|format)\s*");
				// Only these five action words pass; any other word is named in the message.
				if (!match.Success) {
					match = Regex.Match(line, @"^(\w+)\s*");
					if (match.Success) {
						m_errTxt.Append(string.Format(" Invalid actionSpecifier found ({0})\n", match.Groups[1].Value));
					} else {
						m_errTxt.Append(string.Format(" No actionSpecifier found\n"));
					}
					return false;
				}

				op = match.Groups[1].Value;

				line = Regex.Replace(line, @"^(scrub|modify|range|headers|format)\s*", "");
				m_index = m_lineOriginal.Length - line.Length;
			}

			// A headers action is accepted without looking at the rest of the line.
			if (op == "headers") {
				bResult = true;
			} else {

				// retrieve the command string #2
				match = Regex.Match(line, @"^\{\s*([^\(\|\}\s]*)\s*");
				// Captures the operation word after {, which may be empty; the group stops at (,
				// |, } or whitespace.
				if (!match.Success) {
					m_errTxt.Append(string.Format(" No operation found\n"));
					return false;
				}

				// An empty name is listed with the scrub operations, so {|...} passes.
				switch (match.Groups[1].Value) {
					// scrub
					case "":
					case "remove":
					case "clear":
					// modify
					case "url":
					case "single":
					case "multi":
					case "cleanup":
					case "regex":
					case "replace":
					case "calculate":
					case "substring":
					case "addend":
					case "addstart":
					case "select":
					case "sort":
					case "list":
					case "set":
					case "timezone":
					// format
					case "number":
					case "letter":
					case "xmltv":

						// Removes everything up to the first (, | or }, so line now starts with
						// one of them.
						line = Regex.Replace(line, @"^\{\s*([^\(\|\}]*)\s*", "");
						m_index = m_lineOriginal.Length - line.Length;
						break;
					default:
						m_errTxt.Append(string.Format(" Invalid operation ({0})\n", match.Groups[1].Value));
						return false;
				}

				// From here on, op holds the operation name rather than the action word.
				op = match.Groups[1].Value;

				//
				//        { operation[( condition[, ...] ) | | } ...}
				//

				// scan for end of condition - ')'
				state = ParsingStates.Start;
				finished = false;
				for (i = 0; i< line.Length; i++) {
					switch (state) {
						case ParsingStates.Start:
							if (line[i] == '(') state = ParsingStates.Normal;
							else if (line[i] == '|' || line[i] == '}') finished = true;
							else {
								m_errTxt.Append(string.Format(" operation followed by an invalid char ({0})\n", line[i]));
								return false;
							}
							break;
						case ParsingStates.Normal:
							if (line[i] == ')') finished = true;
							else if (line[i] == '"') state = ParsingStates.InsideString;
							break;
						case ParsingStates.InsideString:
							if (line[i] == '\\') state = ParsingStates.EscapeSeen;
							else if (line[i] == '"') state = ParsingStates.Normal;
							break;
						case ParsingStates.EscapeSeen:
							state = ParsingStates.InsideString;
							break;
						default:
							m_errTxt.Append(string.Format(" parsing error, invalid parsing state condition parts (bug!) ({0})\n",state));
							return false;
					}
					if (finished == true) break;
				}

				// i ran past the end without a terminator, which also happens when line is empty.
				if (line.Length <= i) {
					m_errTxt.Append(string.Format(" End of the conditions ) was not found\n"));
					return false;
				}

				// i is 0 when no condition was given. Example: for (type=regex) |x} the ) is at i
				// 11, so cond is the 10 characters type=regex and line resumes after the ).
				if (i > 0) {
					cond = line.Substring(1, i - 1);
					line = line.Substring(i + 1);
					m_index = m_lineOriginal.Length - line.Length;
				}

				// remove leading whitespace
				line = Regex.Replace(line, "^\\s*", "");
				m_index = m_lineOriginal.Length - line.Length;

				// operation sort or clean/cleanup can stop even if there is no end of command line yet
				if (op == "clear" || op == "cleanup" || op == "sort") {
					if (!isEndOfCmdLine(ref line, true)) return false;

					return isLineRemainder(ref line, true);
				}

				// operation regex requires a fixed! amount of ||
				if (op == "regex") {
					if (line.Length == 0 || line[0] != '|') {
						m_errTxt.Append(string.Format(" Expected a |\n"));
						return false;
					}

					// skip separator
					line = line.Substring(1);
					m_index++;

					if (!getRegexPart(ref line, ref arg)) {
						m_errTxt.Append(string.Format(" Expected a regex part\n"));
						return false;
					}

					// line is not empty here, because getRegexPart only succeeds after stopping on
					// a | or }, which it leaves at the front.
					if (line[0] != '|') {
						m_errTxt.Append(string.Format(" Expected a |\n"));
						return false;
					}

					// skip separator
					line = line.Substring(1);
					m_index++;

					if (line.Length == 0 || line[0] != '|') {
						m_errTxt.Append(string.Format(" Expected a |\n"));
						return false;
					}

					// skip separator
					line = line.Substring(1);
					m_index++;

					if (!isEndOfCmdLine(ref line, true)) return false;
					return isLineRemainder(ref line, true);
				}

				// operation scrub type regex contains a regex part
				match = Regex.Match(cond, @"(^|\s)type\s*\=\s*regex($|\s)");
				if (match.Success) {
					if (!getRegexPart(ref line, ref arg)) {
						m_errTxt.Append(string.Format(" Expected a regex part\n"));
						return false;
					}
					return true;
				}

				// all operations, unless especially handled


				// parse the other arguments
				while (true) {
					// check for end of the command line }
					finished = isEndOfCmdLine(ref line, false);
					// isEndOfCmdLine is called without logging, because a missing } here only
					// means another argument follows; once it consumes a }, the loop ends.
					if (finished) {
						break;
					}

					// if there is not end of command line there should be parameters
					if (!containsEndOfCmdLine(ref line, false)) {
						// With no } left anywhere, the argument scan cannot end, so the caret is
						// placed at the end of the line.
						m_errTxt.Append(string.Format(" No end of the command line }} found\n"));
						m_index = m_lineOriginal.Length;
						return false;
					}

					// getScrubStringPart reports its own detail through Log.LogLine; only this
					// generic text reaches error.
					if (!getScrubStringPart(ref line, ref arg)) {
						m_errTxt.Append(string.Format(" Expected a scrub part\n"));
						return false;
					}
				}

				if (!finished) return finished;

				// After the }, only blanks or a * comment may follow.
				return isLineRemainder(ref line, true);
			}				// don't skip (not headers)

			return true;
		}

		//         --------------------------------------
		// ---------------------------------------------
		//                      TOOLS
		// ---------------------------------------------
		//         --------------------------------------
		//

		private bool isEndOfCmdLine(ref string line, bool bLogError) {
			// Consumes a } at the very start of line and updates m_index. bLogError decides
			// whether a missing } is recorded, since the argument loop probes quietly.
			int idx = 0;

			if (string.IsNullOrEmpty(line) || line[idx] != '}') {
				if (bLogError) m_errTxt.Append(string.Format(" Expected end of the command line }}\n"));

				return false;
			} 

			// remove it
			line = line.Substring(1);
			m_index = m_lineOriginal.Length - line.Length;

			return true;			// everything is fine, no error
		}

		/// <summary>
		/// Only tests whether a } occurs anywhere in the rest, quoted or not; nothing is consumed.
		/// </summary>
		private bool containsEndOfCmdLine(ref string line, bool bLogError) {
			if (string.IsNullOrEmpty(line) || !line.Contains("}")) {
				if (bLogError) m_errTxt.Append(string.Format(" No end of the command line }} found\n"));

				return false;
			} 

			return true;			// everything is fine, no error
		}
		/// <summary>
		/// Checks what follows a consumed }: from index 1 on, blanks are skipped, a * accepts the
		/// rest as a comment, and any other character fails. Empty or all-blank remainders pass.
		/// </summary>
		private bool isLineRemainder(ref string line, bool bLogError) {
			int idx = 0;

			if (!(string.IsNullOrEmpty(line))) {
				// there are options after the cmd line }
				for (idx = 1; idx < line.Length; idx++) {
					// ignore comments
					if (line[idx] == '*') {
						// remove ignored part
						m_index += line.Length;
						// m_index has been moved past the comment text, and nothing remains to
						// parse.
						line = "";
						return true;
					}


					if (line[idx] != ' ' && line[idx] != '\t') {
						if (bLogError) m_errTxt.Append(string.Format(" Only start of comment * can be after a command line }}\n"));
						return false;
					}
				}
			}

			return true;			// everything is fine, no error
		}

		/// <summary>
		/// Cuts one argument that must start with |: the text up to the next unescaped | or }
		/// becomes part, and line keeps that terminator at its front for the next call. Example:
		/// |a\|b|c} gives part a\|b and leaves |c}.
		/// </summary>
		private bool getScrubStringPart(ref string line, ref string part) {
			int i = 0;
			bool finished = false;

			part = "";
			ParsingStateScrub state = ParsingStateScrub.Start;

			for (i = 0; i < line.Length; i++) {
				switch (state) {
					case ParsingStateScrub.Start:
						if (line[i] != '|') {
							// Failures in this helper go to Log.LogLine, not m_errTxt.
							Log.LogLine(Log.Lvl.Error, string.Format(" A scrub string should alway start with a leading separator |"));
							return false;
						}
						state = ParsingStateScrub.Normal;
						break;
					case ParsingStateScrub.Normal:
						if (line[i] == '\\') state = ParsingStateScrub.EscapeSeen;
						else if (i != 0 && (line[i] == '|' || line[i] == '}')) finished = true;
						break;
					case ParsingStateScrub.EscapeSeen:
						state = ParsingStateScrub.Normal;
						break;
					default:
						Log.LogLine(Log.Lvl.Error, string.Format(" parsing error, invalid parsing state scrub part (bug!) ({0})", state));
						return false;
				}

				if (finished) {
					part = line.Substring(1, i - 1);
					line = line.Substring(i);
					m_index = m_lineOriginal.Length - line.Length;
					break;
				}
			}
			// The line ran out before any terminator.
			if (!finished) {
				Log.LogLine(Log.Lvl.Error, string.Format(" No end of scrub part found ( | or }} )"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads one |-led regex part. If it opens with a double quote, unquoted stays true:
		/// backslashes escape, the closing quote returns to Normal, and the next | or } ends the
		/// part. Otherwise unquoted becomes false, the first | or } ends the part, and a backslash
		/// or quote is an error.
		/// </summary>
		private bool getRegexPart(ref string line, ref string part) {
			int i;
			bool finished = false;
			bool unquoted = true;

			ParsingStateRegex state = ParsingStateRegex.Start;

			for (i = 0; i < line.Length; i++) {
				switch (state) {
					case ParsingStateRegex.Start:
						if (line[i] != '|') {
							Log.LogLine(Log.Lvl.Error, string.Format(" A regex part should alway start with a leading separator |"));
							return false;
						}
						state = ParsingStateRegex.Normal;
						break;
					case ParsingStateRegex.Normal:
						if (line[i] == '"') state = ParsingStateRegex.InSideDouble;
						else if (line[i] == '|' || line[i] == '}') finished = true;
						else {
							unquoted = false;
							state = ParsingStateRegex.InSideDouble;
						}
						break;
					case ParsingStateRegex.InSideDouble:
						if (line[i] == '\\') {
							if (unquoted) 
								state = ParsingStateRegex.EscapeSeen;
							else {
								m_errTxt.Append(string.Format(" A backslash is seen inside an unquoted regex expr.\n"));
								// line is cut at the offending character so the caret points at
								// it.
								line = line.Substring(i);
								m_index = m_lineOriginal.Length - line.Length;
								
								return false;
							}
						} else if (line[i] == '"') {
							if (unquoted)
								state = ParsingStateRegex.Normal;
							else {
								m_errTxt.Append(string.Format(" A double quote is seen inside an unquoted regex expr.\n"));
								line = line.Substring(i);
								m_index = m_lineOriginal.Length - line.Length;

								return false;
							}
						} else if (line[i] == '|') {
							if (!unquoted)
								finished = true;
						} else if (line[i] == '}' && !unquoted) {
							finished = true;
						}
						break;
					case ParsingStateRegex.EscapeSeen:
						if (line[i] == '|') {
							// Only a warning is logged; the escaped | stays in the pattern.
							Log.LogLine(Log.Lvl.Warning, string.Format(" New syntax doesn't need a normal regex | be escaped (unless you want the real | in the regex) [line {0}]", this.m_lineNumber));
						}
						state = ParsingStateRegex.InSideDouble;
						break;
					default:
						m_errTxt.Append(string.Format(" parsing error, invalid parsing state regex part (bug!) ({0})\n", state));
						return false;
				}
				if (finished) {
					// Example: |"a\"b"| ends at i 7, giving the six-character part "a\"b" and
					// leaving | in line.
					part = line.Substring(1, i - 1);
					line = line.Substring(i);
					m_index = m_lineOriginal.Length - line.Length;
					break;
				}
			}
			// False when the line ends before a terminator, so callers read line[0] only after a
			// true result.
			return finished;
		}
	}
}
