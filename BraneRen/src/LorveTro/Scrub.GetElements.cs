/*
 * Extracts '|'-joined elements from a text source, usually HTML, using a list of filter strings.
 * The first filter names the result type and carries its arguments. The following filters give an
 * optional head string, then block start, element start, element end and block end. GetElements
 * splits the source into blocks and trims each at the block end, then narrows them with
 * SelectBlocks and splits them into elements. It then applies the include/exclude, separator and
 * max arguments read from the first filter. IncludeExclude turns the include= and exclude=
 * arguments into an index window and match strings, which both filter loops read.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.IO;

namespace LorveTro
{
	internal partial class Scrub
	{
		/// <summary>
		/// Shared by every Scrub; passed to each Utils logger built here and in IncludeExclude.
		/// </summary>
		private static Config config = new Config();

		/// <summary>
		/// Returns the extracted elements joined by '|', or an empty string when the source is
		/// null, fewer than two filters are given, the type is unknown or no block matches. Filters
		/// containing "regex" go to GrebElements instead.
		/// </summary>
		public string GetElements(string from, string[] filters, bool fromscrub)
		{
			// Calls made from the scrub path start with debug off; it is switched back on below
			// only when the first filter asks for it.
			if (fromscrub)
				debug = false;

			Utils M = new Utils(config, debug);

			string el = "";
			if (from == null)
			{
				return el;
			}

			if (filters == null || filters.Length <= 1)
			{
				// no fiter
			}
			else if (filters[0].Contains("regex"))
			{
				el = GrebElements(from, filters, fromscrub);
			}
			else
			{
				int fi = 0;
				// The type is the text before '(', so "multi(max=3)" gives "multi".
				string type = filters[0].Split('(')[0].Trim();
				string aStart = "";
				string aStart2 = "";
				string[] els = new string[1];
				string[] es = null;
				string eStart2 = "";
				string eEnd = "";
				string aEnd = "";


				string FindBlocks = "";
				// A url filter uses filters[1] as a head string, so every later filter sits one
				// position further on. FindBlocks is read before the unescape loop, so its \n
				// stays literal.
				if (type == "url")
				{
					FindBlocks = filters[1].Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
					fi++;
				}

				for (int i = 0; i < filters.Length; i++)
				{
					// Turns typed escapes such as a backslash followed by n into real control
					// characters. This changes the caller's array in place.
					filters[i] = filters[i].Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\r", "\r").Replace("\\b", "\b");
				}

				if (filters.Length > 0)
				{
					aStart = filters[0].Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
				}

				// fi points at the last filter used, so each optional filter is read only when one
				// is left; a missing one becomes null.
				if (filters.Length > (fi + 1))
				{
					aStart2 = filters[fi + 1].Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
					fi++;
				}
				else
				{
					aStart2 = null;
				}

				if (filters.Length > (fi + 1))
				{
					eStart2 = filters[fi + 1].Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
					fi++;
				}
				else
				{
					eStart2 = null;
				}

				if (filters.Length > (fi + 1))
				{
					eEnd = filters[fi + 1].Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
					fi++;
				}
				else
				{
					eEnd = null;
				}

				if (filters.Length > (fi + 1))
				{
					aEnd = filters[fi + 1].Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
					fi++;
				}
				else
				{
					aEnd = null;
				}

				// A "debug" argument in the first filter turns on logging and the source dump even
				// if debug was off.
				if (aStart.Contains("debug") || (debug == true && !Silent))
				{

					if (fromscrub)
					{
						debug = true;
						if (aStart.Contains("debug."))
						{
							// "debug.3)" gives 3; under IndexScrub, logging stays on only when
							// that number equals n.
							int debugN = Convert.ToInt32(ConvertToDouble(aStart.Split(new String[] { "debug.", ")" }, StringSplitOptions.None)[1]));
							if (IndexScrub && debugN != n)
							{
								debug = false;
							}
						}

						if (debug)
						{
							M.Log("\nDebugging information SiteIni");
							M.Log("Element:  " + ElementName.ToUpper());
						}
					}
					else
					{
						M.Log("Start Scrub inside string composer");
					}

					if (debug) M.Log("html source written to : " + HtmlSource);

					// The file is deleted and rewritten, so it always holds only the latest
					// source.
					if (HtmlSource != null)
					{
						File.Delete((HtmlSource));
						StreamWriter SR = new StreamWriter((HtmlSource), true, encoder[0]);
						using (SR)
						{
							SR.Write(from);
							SR.Flush();
							SR.Close();
						}
					}

					if (debug)
					{
						M.Log("scrub strings:");

						M.Log("     type & arguments : " + aStart);
						if (FindBlocks != "")
						{
							M.Log("     headstring       : " + FindBlocks);
						}

						if (aStart2 != null)
						{
							M.Log("     blockstart   (bs): " + aStart2);
						}

						if (eStart2 != null)
						{
								M.Log("     elementstart (es): " + eStart2);
						}

						if (eEnd != null)
						{
							M.Log("     elementend   (ee): " + eEnd);
						}

						if (aEnd != null)
						{
							M.Log("     blockend     (be): " + aEnd);
						}
					}

				}


				string[] blokken;
				string[] aSplitter2 = new string[1];

				StringSplitOptions Sso = StringSplitOptions.None;

				aSplitter2[0] = aStart2;

				// Block 0 is the text before the first block start, and blocks 1..n follow each
				// block start.
				blokken = from.Split(aSplitter2, Sso);

				// i2 is the index of the first real block; with an empty block start the whole of
				// block 0 counts as a block.
				int i2 = 1;
				if (aStart2 == "")
				{
					i2 = 0;
				}

				for (int i = i2; i < blokken.Length; i++)
				{
					if (aEnd != null)
					{
						aSplitter2[0] = aEnd;
						// Each block is cut at its first block end, and the block end is added
						// back. For example, "a</ul>b" with be "</ul>" becomes "a</ul>".
						blokken[i] = blokken[i].Split(aSplitter2, Sso)[0] + aEnd;
					}
				}



				blokken = SelectBlocks(blokken, aStart, i2);

				// Only block 0 is kept as it is, plus the blocks that contain the element start,
				// so es slots are not given to empty blocks.
				if (eStart2 != null && eStart2 != "")
				{
					int b = 1;
					for (int i = 1; i < blokken.Length; i++)
					{
						if (blokken[i].Contains(eStart2))
						{
							b++;
						}

					}
					els = new string[b];

					b = 1;
					els[0] = blokken[0];
					for (int i = 1; i < blokken.Length; i++)
						if (blokken[i].Contains(eStart2))
						{
							els[b] = blokken[i];
							b++;
						}
				}
				else
				{
					els = blokken;
				}

				if (els.Length > i2)
				{
					// Block i - 1 + i2 goes to slot i - 1 in es.
					es = new string[els.Length - i2];

					if (eStart2 != null && eStart2 != "")
					{
						aSplitter2[0] = eStart2;
						// For each block, every piece after an element start becomes one element.
						// With es "<li>" and ee "</li>", "x<li>a</li><li>b</li>" gives
						// "a</li>|b</li>".
						for (int i = 1; i < els.Length + 1 - i2; i++)
						{
							string[] tmpEls = null;

							try
							{
								tmpEls = els[i - 1 + i2].Split(aSplitter2, Sso);
								for (int i2a = 1; i2a < tmpEls.Length; i2a++)
								{
									if (eEnd == null || tmpEls[i2a].Contains(eEnd))
									{
										es[i - 1] = es[i - 1] + "|" + tmpEls[i2a];
									}
									else
									{
										// A piece without the element end is joined to the next
										// piece with the element start put back, so a nested start
										// does not split an element.
										es[i - 1] = es[i - 1] + tmpEls[i2a] + eStart2;
									}
								}
								// es slots begin as null, and concatenation treats null as empty,
								// which is why the result starts with "|". A block with no pieces
								// stays null: StartsWith then throws, and the empty catch leaves
								// the slot null.
								if (es[i - 1].StartsWith("|"))
								{
									es[i - 1] = es[i - 1].Substring(1);
								}
							}
							catch
							{
							}
						}
					}
					else
					{
						// Without an element start, each whole block is a single element.
						for (int i = i2; i < els.Length; i++)
						{
							es[i - i2] = els[i];
						}
					}

					if (debug && !Silent)
					{
						M.Log("\nSeparated html block(s), number of blocks = " + (els.Length - 1).ToString());
						for (int i = 1; i < els.Length; i++)
						{
							M.Log("----------begin--block----------");
							M.Log(els[i]);
							M.Log("----------end----block----------");
						}

						M.Log("\nSeparated Element(s) (es) applied");
						for (int i = 0; i < es.Length; i++)
						{
							M.Log("----------begin--element----------");
							M.Log(es[i]);
							M.Log("----------end----element----------");
						}
					}

					// sort out elements     es.. *. *ee
					aSplitter2[0] = eEnd;
					string HeadElement = "";
					string[] split = new string[1];

					bool MaxFind = false;
					// 1000 is the default cap, used when max= is absent or not a number.
					int MaxValue = 1000;
					if (aStart.Contains("max="))
					{
						MaxFind = true;
						split[0] = "max=";
						// "multi(max=5 include=...)" gives "5": the text after max= has ")"
						// removed and is cut at the first space.
						string Ss2 = aStart.Split(split, StringSplitOptions.None)[1].Replace(")", "");
						string Max = Ss2.Split(' ')[0];
						int max;
						if (int.TryParse(Max, out max))
						{
							MaxValue = max;
						}
						else
						{
							MaxValue = 1000;
						}
						{
							if (debug && !Silent)
							{
								M.Log("\nArgument -max- , value = " + MaxValue);
							}
						}
					}

					if (es[0] != null)
					{
						for (int i = 0; i < es.Length; i++)
						{
							string[] tmpEls = es[i].Split('|');
							es[i] = "";

							if (debug && !Silent)
							{
								// teses is the same array as tmpEls, so this debug pass already
								// cuts the elements at the element end before the filter pass
								// below.
								string[] teses = tmpEls;
								M.Log("\nSeparated Element(s) (es) and (ee) applied of block " + (i).ToString());
								for (int ii = 0; ii < tmpEls.Length; ii++)
								{
									try
									{
										teses[ii] = tmpEls[ii].Split(aSplitter2, Sso)[0].Replace(eEnd, "").Trim();
									}
									catch
									{
									}
									M.Log("----------begin--element----------");
									M.Log(teses[ii]);
									M.Log("----------end----element----------");
								}
							}

							bool first = true;
							// Runs once, or twice when both include= and exclude= are given: the
							// second pass re-splits the filtered es[i] and applies the other
							// argument.
							while (true)
							{
								if (first == false)
								{
									tmpEls = es[i].Split('|');
								}
								Scrub.IncludeExclude ie = new Scrub.IncludeExclude(aStart, tmpEls.Length, "es&ee", first, Silent, debug);

								es[i] = "";

								for (int i1 = ie.MinEl; i1 < ie.MaxEl; i1++)
								{
									// Keeps indexes inside MinEl..MaxEl and ExcBelow..ExcAbove;
									// ExcAbs holds a 1-based position to drop.
									if (i1 >= ie.ExcBelow && i1 < ie.ExcAbove && i1 != (ie.ExcAbs - 1))
									{
										// A null element end makes Split or Replace throw; the
										// catch then keeps the element as it is.
										if (eEnd != "")
										{
											try
											{
												tmpEls[i1] = tmpEls[i1].Split(aSplitter2, Sso)[0].Replace(eEnd, "").Trim();
											}
											catch
											{
											}
										}

										bool includemeright = true;

										// Exclude drops an element that contains any match string.
										if (ie.exclude && ie.ToMatchArray != null)
										{
											foreach (string mm in ie.ToMatchArray)
											{
												if (M.Match(tmpEls[i1], mm, "contains"))
												{
													includemeright = false;
												}
											}
										}

										// Include keeps an element only if it contains at least
										// one match string. With positional arguments ToMatchArray
										// is null, so only the index window applies.
										if (ie.include && ie.ToMatchArray != null)
										{
											includemeright = false;
											foreach (string mm in ie.ToMatchArray)
											{
												if (M.Match(tmpEls[i1], mm, "contains"))
												{
													includemeright = true;
												}
											}

										}
										if (includemeright)
										{
											if (es[i] == "")
											{
												es[i] = tmpEls[i1];
												// HeadElement is the first element kept in block 0;
												// a second pass that keeps something replaces it.
												if (i == 0)
												{
													HeadElement = tmpEls[i1];
												}
											}
											else
											{
												es[i] = es[i] + "|" + tmpEls[i1];
											}
										}
									}
								}

								// debug include exclude
								if (debug && !Silent)
								{
									if (ie.include || ie.exclude)
									{
										string[] teses = es[i].Split('|');
										M.Log("\nSeparated Element(s) arguments include and exclude applied of block " + (i).ToString());
										for (int ii = 0; ii < teses.Length; ii++)
										{
											M.Log("----------begin--element----------");
											M.Log(teses[ii]);
											M.Log("----------end----element----------");
										}
									}
								}

								if (!ie.both)
									break;
								first = false;
							}
						}
						// element now full filled 

						if (es.Length > 0)
						{

							// single returns the head element, multi joins the elements of all
							// blocks, and url adds the head string before block 0's elements with
							// quotes removed. Any other type leaves el empty.
							switch (type)
							{
								case "single":
									el = HeadElement;
									break;

								case "multi":
									foreach (string s1 in es)
									{
										if (el != "")
										{
											el = el + "|" + s1;
										}
										else
										{
											el = s1;
										}
									}
									break;

								case "url":
									if (es[0] != "")
									{
										el = FindBlocks + es[0].Replace("\"", "");
									}

									break;
							}

							if (debug && !Silent)
							{
								M.Log("\nElements , type " + type + " applied");
								string[] teses = el.Split('|');
								foreach (string ts in teses)
								{
									M.Log("----------begin--element----------");
									M.Log(ts);
									M.Log("----------end----element----------");
								}
							}


							// 'separator="a" "b"' gives the text 'a" "b' once the text is cut at
							// its last quote. Any include/exclude text after it is removed, and
							// the parts are then split into separators "a" and "b".
							if (aStart.Contains("separator=\""))
							{
								split[0] = "separator=\"";
								string smc = aStart.Split(split, StringSplitOptions.None)[1];
								smc = smc.Substring(0, smc.LastIndexOf("\""));
								if (smc.Contains("include"))
								{
									smc = smc.Substring(0, smc.IndexOf("include"));
									smc = smc.Substring(0, smc.LastIndexOf("\""));
								}
								if (smc.Contains("exclude"))
								{
									smc = smc.Substring(0, smc.IndexOf("exclude"));
									smc = smc.Substring(0, smc.LastIndexOf("\""));
								}
								// Escaped quotes and brackets are swapped for placeholders so they
								// don't act as delimiters while the separator list is split.
								smc = smc.Replace("\\)", "!?curver!?");
								smc = smc.Replace("\\|", "!??!");
								smc = smc.Replace("\\{", "!?curll!?");
								smc = smc.Replace("\\\"", "!?double!?");
								smc = smc.Replace("\\'", "!?single!?");

								string[] sms = new string[1];
								if (smc.Contains("\"\""))
								{
									split[0] = "\"\"";
									sms = smc.Split(split, StringSplitOptions.None);
								}
								else
								{
									if (smc.Contains("\" \"") && smc != "\" \"")
									{
										split[0] = "\" \"";
										sms = smc.Split(split, StringSplitOptions.None);
									}
									else
									{
										sms[0] = smc;
									}
								}

								foreach (string s in sms)
								{
									string smd = s.Replace("!?curver!?", ")").Replace("!?curll!?", "{").Replace("!?double!?", "\"").Replace("!?single!?", "'");
									// Each separator found in the result becomes a '|' boundary,
									// so the split below treats it as an element boundary.
									el = el.Replace(smd, "|");
								}

								string[] tmpEls = el.Split('|');

								bool first = true;
								while (true)
								{
									if (first == false)
									{
										tmpEls = el.Split('|');
									}
									// Uses only the include/exclude arguments written after
									// separator=, with the same two-pass order as above.
									IncludeExclude ie = new Scrub.IncludeExclude(aStart, tmpEls.Length, "separator", first, Silent, debug);

									el = "";

									for (int i1 = ie.MinEl; i1 < ie.MaxEl; i1++)
									{
										if (i1 >= ie.ExcBelow && i1 < ie.ExcAbove && i1 != (ie.ExcAbs - 1))
										{
											bool includemeright = true;

											if (ie.exclude && ie.ToMatchArray != null)
											{
												foreach (string mm in ie.ToMatchArray)
												{
													if (M.Match(tmpEls[i1], mm, "contains"))
													{
														includemeright = false;
													}
												}
											}

											if (ie.include && ie.ToMatchArray != null)
											{
												includemeright = false;
												foreach (string mm in ie.ToMatchArray)
												{
													if (M.Match(tmpEls[i1], mm, "contains"))
													{
														includemeright = true;
													}
												}
											}
											if (includemeright)
											{
												if (el == "")
												{
													el = tmpEls[i1];
												}
												else
												{
													el = el + "|" + tmpEls[i1];
												}
											}
										}
									}

									if (debug && !Silent)
									{
										string sm = smc;
										sm = sm.Replace("!?curver!?", ")");
										sm = sm.Replace("!??!", "|");
										sm = sm.Replace("!?curll!?", "{");
										sm = sm.Replace("!?double!?", "\"");
										sm = sm.Replace("!?single!?", "'");
										M.Log("\nElements , separator = " + sm + " applied");
										string[] teses = el.Split('|');
										foreach (string ts in teses)
										{
											M.Log("----------begin--element----------");
											M.Log(ts);
											M.Log("----------end----element----------");
										}
									}

									if (!ie.both)
										break;
									first = false;
								}
							}

						}

						if (MaxFind)
						{
							string[] tmpEls = el.Split('|');
							// max never exceeds the number of elements; an empty result still
							// counts as one element.
							if (tmpEls.Length < MaxValue)
							{ MaxValue = tmpEls.Length; }

							el = "";

							for (int i1 = 0; i1 < MaxValue; i1++)
							{
								if (i1 == 0)
								{
									el = tmpEls[0];
								}
								else
								{
									el = el + "|" + tmpEls[i1];
								}

							}

							if (debug && !Silent)
							{
								M.Log("\nElements , max = " + MaxValue.ToString() + "  applied");
								string[] teses = el.Split('|');
								foreach (string ts in teses)
								{
									M.Log(ts);
								}
							}
						}
					}
				}
				else
				{
					if (debug && !Silent)
					{
						M.Log("\nNo Block with these separators\n");
					}
				}
			}

			return el;
		}

		/// <summary>
		/// Holds the parsed include/exclude argument for one filter pass. The caller reads the
		/// index window and match strings, and creates it again with first set to false for the
		/// second pass when both is true.
		/// </summary>
		public class IncludeExclude
		{
			private bool m_include;
			private bool m_exclude;
			private bool m_both;
			private int m_minel;
			private int m_maxel;
			private int m_excbelow;
			private int m_excabove;
			private int m_excabs;
			private string[] m_tomatcharray;
			private bool m_silent;
			public bool Silent
			{
				get { return m_silent; }
			}

			public bool include
			{
				get { return m_include; }
			}

			public bool exclude
			{
				get { return m_exclude; }
			}

			public bool both
			{
				get { return m_both; }
			}

			public int MinEl
			{
				get { return m_minel; }
			}

			public int MaxEl
			{
				get { return m_maxel; }
			}

			public int ExcBelow
			{
				get { return m_excbelow; }
			}

			public int ExcAbove
			{
				get { return m_excabove; }
			}

			public int ExcAbs
			{
				get { return m_excabs; }
			}

			public string[] ToMatchArray
			{
				get { return m_tomatcharray; }
			}


			/// <summary>
			/// ellength is the element count; type picks which part of the argument applies; first
			/// selects the earlier of two include/exclude arguments.
			/// </summary>
			public IncludeExclude(string argument, int ellength, string type, bool first, bool silent, bool debug)
			{
				m_silent = silent;

				// Escaped characters are swapped for placeholders so a ")" or quote inside a match
				// string doesn't end the argument early.
				argument = argument.Replace("\\)", "!?curver!?");
				argument = argument.Replace("\\|", "!??!");
				argument = argument.Replace("\\{", "!?curll!?");
				argument = argument.Replace("\\\"", "!?double!?");
				argument = argument.Replace("\\'", "!?single!?");

				string[] split = new string[1];
				split[0] = "separator=";

				string[] argm = argument.Split(split, StringSplitOptions.None);

				switch (type)
				{
					case "es&ee":
						argument = argm[0];
						break;

					// The separator part is used only when "separator=" occurs exactly once;
					// otherwise no argument applies.
					case "separator":
						if (argm.Length == 2)
						{
							argument = argm[1];
						}
						else
						{
							argument = "";
						}

						break;

				}

				// default
				int fe = 0;
				// fe is a relative count (firstN positive, lastN negative), and fg is an absolute
				// 1-based position; 0 and -1 mean not set.
				int fg = -1;

				m_minel = 0;
				m_maxel = ellength;
				m_excabove = ellength;
				m_excbelow = 0;
				// With ExcAbs at -1 the caller compares against index -2, so nothing is dropped by
				// position.
				m_excabs = -1;
				m_both = false;

				// When both are given, the first pass applies whichever appears first; the second
				// pass flips the flags, and both=false stops the caller's loop.
				if (argument.Contains("include=") && argument.Contains("exclude="))
				{

					m_both = true;
					m_include = argument.IndexOf("include=") < argument.IndexOf("exclude=");
					m_exclude = argument.IndexOf("include=") > argument.IndexOf("exclude=");

					if (!first)
					{
						m_include = !m_include;
						m_exclude = !m_exclude;
						m_both = false;
					}
					if (m_include)
					{
						split[0] = "include=";
					}
					else
					{
						split[0] = "exclude=";
					}

				}
				else
				{
					// m_both is still false here, so this test always passes.
					if (!both)
					{
						if (argument.Contains("include="))
						{
							m_include = true;
							m_exclude = false;
							split[0] = "include=";
						}

						if (argument.Contains("exclude="))
						{
							m_exclude = true;
							m_include = false;
							split[0] = "exclude=";
						}
					}

				}


				if (m_include || m_exclude)
				{
					// The text after the keyword, with ")" turned into a space and trimmed, e.g.
					// "include=first2)" gives "first2".
					string type1 = argument.Split(split, StringSplitOptions.None)[1].Replace(")", " ").Trim();
					// On a first pass with both arguments, the text is cut where the other keyword
					// begins and at the last quote before it.
					if (both && m_exclude)
					{
						type1 = type1.Substring(0, type1.IndexOf("include=")).Trim();
						if (type1.LastIndexOf("\"") != -1)
						{
							type1 = type1.Substring(0, type1.LastIndexOf("\""));
						}
					}
					if (both && m_include)
					{
						type1 = type1.Substring(0, type1.IndexOf("exclude=")).Trim();
						if (type1.LastIndexOf("\"") != -1)
						{
							type1 = type1.Substring(0, type1.LastIndexOf("\""));
						}
					}

					// "first" alone means 1 and "first3" means 3; text containing a quote is
					// treated as a match string, not a count.
					if (type1.Contains("first") && !type1.Contains("\""))
					{
						if (!int.TryParse(type1.Replace("first", ""), out fe))
						{
							fe = 0;
						}
						if (type1 == "first")
						{
							fe = 1;
						}
					}

					if (type1.Contains("last") && !type1.Contains("\""))
					{
						// "last2" becomes "-2", so fe is negative; "last" alone is -1.
						if (!int.TryParse(type1.Replace("last", "-"), out fe))
						{
							fe = 0;
						}
						if (type1 == "last")
						{
							fe = -1;
						}
					}

					// A plain number such as "3" is an absolute position.
					if (!int.TryParse(type1, out fg))
					{
						fg = -1;
					}

					

					// Positional arguments leave no match strings, so the caller filters only by
					// index.
					if (fe != 0 || fg != -1)
					{
						m_tomatcharray = null;
					}
					else
					{
						// Several match strings are written as "a""b" or "a" "b"; one string loses
						// all its quotes.
						if (type1.Contains("\"\""))
						{
							split[0] = "\"\"";
							m_tomatcharray = type1.Split(split, StringSplitOptions.None);

						}
						else
						{
							if (type1.Contains("\" \"") && type1 != "\" \"")
							{
								split[0] = "\" \"";
								m_tomatcharray = type1.Split(split, StringSplitOptions.None);
							}
							else
							{
								m_tomatcharray = new string[1];
								m_tomatcharray[0] = type1.Replace("\"", "");
							}
						}

						for (int i = 0; i < m_tomatcharray.Length; i++)
						{
							// Leftover quotes are stripped and the placeholders are turned back
							// into the characters they replaced.
							m_tomatcharray[i] = m_tomatcharray[i].Replace("\"", "").Replace("!?curver!?", ")").Replace("!?vert!?", "|").Replace("!?vert!?", "|").Replace("!?curll!?", "{").Replace("!?double!?", "\"").Replace("!?single!?", "'");
						}
					}
					



					if (debug && !Silent)
					{
						string ExcludeInclude = "";

						if (include)
						{
							ExcludeInclude = "include";
						}
						if (exclude)
						{
							ExcludeInclude = "exclude";
						}
						string invoernaam = "";
						string invoer = "";
						if (type1 != null)
						{
							invoernaam = "string";
							invoer = type1;
						}
						if (type1 == null && fg == -1)
						{
							invoernaam = "relative";
							invoer = fe.ToString();
						}
						if (fg > -1)
						{
							invoernaam = "absolute";
							invoer = fg.ToString();
						}

						Utils M = new Utils(config, true);
						M.Log("\nArgument -" + ExcludeInclude + "- , " + invoernaam + " value = " + invoer);

					}

					m_maxel = ellength;

					int include1 = 0;
					if (include)
					{
						// With 5 elements, include=first2 keeps indexes 0-1, include=last2 keeps
						// 3-4, and include=3 keeps only index 2.
						if (fe > 0)
						{
							m_maxel = fe;
						}
						if (fe < 0)
						{
							m_minel = ellength + fe;
						}
						if (fg > -1)
						{
							m_minel = fg - 1;
							m_maxel = fg;
						}
						if (include1 > ellength)
						{
							m_minel = ellength;
						}
						if (m_maxel > ellength)
						{
							m_maxel = ellength;
						}
					}
					int exclude1 = 0;
					int exclude2 = ellength;
					if (exclude)
					{
						// With 5 elements, exclude=first2 drops indexes 0-1, exclude=last2 drops
						// 3-4, and exclude=3 drops index 2 through the caller's ExcAbs - 1 test.
						if (fe > 0)
						{
							m_excbelow = fe;
						}
						if (fe < 0)
						{
							m_excabove = ellength + fe;
						}
						if (fg > -1)
						{
							m_excabs = fg;
						}
						if (exclude1 > ellength)
						{
							m_excbelow = ellength;
						}
						if (exclude2 > ellength)
						{
							m_excabove = ellength;
						}
					}


				}
			}
		}
	}
}
