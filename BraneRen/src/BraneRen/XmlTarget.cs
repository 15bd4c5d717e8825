/*
 * Builds and edits an XMLTV-style document whose root is a tv element holding channel elements
 * followed by programme elements, and writes it, or a separate channel list, to disk with retries.
 * The constructor copies the channels and then each channel's programmes from a source document.
 * Insert, Remove, ReplaceChannel and CorrectShowTime then change that in-memory document. Insert
 * asks GetInsertMode for an anchor node and a mode, kept in two fields shared by the two calls, so
 * that programmes stay grouped by channel in channel order and sorted by time. Programmes are
 * located by channel id and by the first 12 characters of their start and stop attributes, and
 * nothing reaches disk until a Write overload is called.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Diagnostics;
using FENRIREL.Common;

namespace BraneRen
{
	internal class XmlTarget
	{
		#region === Declarations ===
		/// <summary>
		/// Where GetInsertMode wants the next programme placed: after or before the InsertAt node,
		/// or appended at the end of the root.
		/// </summary>
		private enum eInsertMode { after, before, append };
		#endregion

		#region === Properties ===
		/// <summary>
		/// ReplaceChannel reaches the document through this property; the parameterless constructor
		/// leaves it null, so it must be set before any other member is used.
		/// </summary>
		public XmlDocument XTarget
		{
			get { return m_xtarget; }
			set { m_xtarget = value; }
		}
		/// <summary>
		/// Output path read by Write() and Write(string); the parameterless constructor leaves it
		/// unset.
		/// </summary>
		public string XFile
		{
			get { return m_xfile; }
			set { m_xfile = value; }
		}
		#endregion

		#region === Constructor ===
		private XmlDocument m_xtarget = null;  // xmldocument member, represents the target xmltv file
		private string m_xfile;  // xmltv file (fullpath and filename)
		/// <summary>
		/// Folder from the configuration; WriteChannelListFile puts the channel list file here.
		/// </summary>
		private string m_path;
		/// <summary>
		/// Result of GetInsertMode, read right after by Insert; together with InsertAt it only
		/// holds for the call that set it.
		/// </summary>
		private eInsertMode InsertMode;
		/// <summary>
		/// Scratch holder for imported nodes in the constructor.
		/// </summary>
		private XmlNode tmpNode;
		/// <summary>
		/// Anchor node for the after and before modes; it is left unchanged when the mode is
		/// append.
		/// </summary>
		private XmlNode InsertAt;

		/// <summary>
		/// Leaves the document, output path and folder unset; callers fill XTarget and XFile before
		/// use.
		/// </summary>
		public XmlTarget()
		{
		}

		/// <summary>
		/// Channels are appended first and programmes after them, grouped per channel in the order
		/// the channels appear in the source, which is the layout GetInsertMode depends on. Source
		/// programmes whose channel matches no channel element are not copied.
		/// </summary>
		public XmlTarget(XmlDocument XSource, Config config)
		{
			// create new doc, converted channels added here
			m_xtarget = new XmlDocument();
			XmlElement el = m_xtarget.CreateElement("tv");
			el.SetAttribute("generator-info-name", ProgramInfo.NameVersionAuthor);
			el.SetAttribute("generator-info-url", "http://www.tvguide-grabber.example");
			m_xtarget.AppendChild(el);

			// //channel matches channel elements at any depth, while programmes below are only
			// taken from directly under /tv.
			XmlNodeList channelnodes = XSource.SelectNodes("//channel");
			foreach (XmlNode channel in channelnodes)
			{
				tmpNode = m_xtarget.ImportNode(channel, true);
				m_xtarget.DocumentElement.AppendChild(tmpNode);
			}

			foreach (XmlNode channel in channelnodes)
			{
				// XPath 1.0 literals have no escape, so an id containing a double quote is wrapped
				// in single quotes instead.
				string chanid = channel.Attributes["id"].Value;
				XmlNodeList programmes;
				if (chanid.Contains("\""))
					programmes = XSource.SelectNodes("/tv/programme[@channel = '" + chanid + "']");
				else
					programmes = XSource.SelectNodes("/tv/programme[@channel = \"" + chanid + "\"]");

				foreach (XmlNode programme in programmes)
				{
					// ImportNode makes a deep copy owned by the target document, so the source
					// document is not changed.
					tmpNode = m_xtarget.ImportNode(programme, true);
					m_xtarget.DocumentElement.AppendChild(tmpNode);
				}
			}
			m_xfile = config.XmltvFile;
			m_path = config.ConfigFolder;
		}
		#endregion

		#region === Public Functions ===

		/// <summary>
		/// chans and ids are parallel '|'-separated lists. Entries are paired by position and extra
		/// entries in the longer list are dropped; for example, chans "A|B" and ids "1|2|3" give
		/// two channel elements. The file is written to the config folder as
		/// &lt;site&gt;.channels.xml with an XML declaration.
		/// </summary>
		public void WriteChannelListFile(string chans, string ids, ChannelToUpdate channeltoupdate, string nameversionauthor)
		{
			XmlDocument xd = new XmlDocument();  // create channellist file
			XmlElement el = xd.CreateElement("site");
			el.SetAttribute("generator-info-name", nameversionauthor);
			el.SetAttribute("site", channeltoupdate.ScrubStrings.SiteUrl);
			xd.AppendChild(el);
			XmlElement prog = xd.CreateElement("channels");
			el.AppendChild(prog);
			string[] Chans = chans.Split('|');
			string[] Ids = ids.Split('|');
			int ChansNum = Ids.Length;
			if (Chans.Length < ChansNum)
				ChansNum = Chans.Length;
			// eliminate limitations to virtual xml chars
			string strdisname = "";
			string strsiteid = "";
			string strxmltvid = "";
			string strpositionA = "";
			string strpositionB = "";
			for (int i = 0; i < ChansNum; i++)
			{
				// get vars
				strpositionA = Utils.stripNonValidXMLCharacters(Chans[i]);
				strpositionB = Utils.stripNonValidXMLCharacters(Ids[i]);
				// set default allocs
				strdisname = strpositionA;
				strsiteid = strpositionB;
				strxmltvid = strpositionA;

				// check for allocs
				foreach (string str in channeltoupdate.ScrubStrings.IndexSiteChannelAllocs)
				{
					switch (str.Trim())
					{
						case "display_name":
							strdisname = strpositionA;
							break;
						case "site_id":
							strsiteid = strpositionA;
							break;
						case "xmltv_id":
							strxmltvid = strpositionA;
							break;
						default:
							break;
					}
				}

				// This loop runs after the first, so a field named in both alloc lists ends up
				// with the value from the ids list.
				foreach (string str in channeltoupdate.ScrubStrings.IndexSiteIdAllocs)
				{
					switch (str.Trim())
					{
						case "display_name":
							strdisname = strpositionB;
							break;
						case "site_id":
							strsiteid = strpositionB;
							break;
						case "xmltv_id":
							strxmltvid = strpositionB;
							break;
						default:
							break;
					}
				}

				// check for character '
				if ((strxmltvid.Contains("'") && strxmltvid.Contains("\"")))
					strxmltvid = strxmltvid.Replace("\"", "¨");
				// As with the xmltv id above, double quotes become ¨ only when a single quote is
				// also present; a value with one kind of quote can still be written as an XPath
				// 1.0 literal by using the other kind, as the constructor does.
				if ((strdisname.Contains("'") && strdisname.Contains("\"")))
					strdisname = strdisname.Replace("\"", "¨");
				XmlElement chan = xd.CreateElement("channel");
				chan.InnerText = strdisname;
				chan.SetAttribute("update", "i");
				chan.SetAttribute("site", channeltoupdate.Channel.Site);
				chan.SetAttribute("site_id", strsiteid);
				chan.SetAttribute("xmltv_id", strxmltvid);
				prog.AppendChild(chan);
			}
			// The file name comes from the site of the channel being updated, so each site gets
			// its own list file and a rerun overwrites it.
			string path = Path.Combine(m_path, channeltoupdate.Channel.Site + ".channels.xml");
			Write(path, xd, true);
		}


		/// <summary>
		/// Adds an icon element right after the channel's first child. If the channel has no
		/// children, InsertAfter with a null reference puts the icon first. If no channel has this
		/// id, xnChannel is null and the call throws. The escaping helper's result is used as the
		/// whole literal, with no quotes added here.
		/// </summary>
		public void InsertChannelLogo(string channelId, string channelLogo)
		{
			XmlNode xnChannel = m_xtarget.SelectSingleNode("/tv/channel[@id = " + Utils.XPathEscapeDoubleQuotes(channelId) + "]");
			XmlElement xeIcon = m_xtarget.CreateElement("icon");
			xeIcon.SetAttribute("src", channelLogo);
			xnChannel.InsertAfter(xeIcon, xnChannel.FirstChild);
		}

		/// <summary>
		/// The icon node must already belong to the target document, for example through
		/// ImportNode, because XmlNode.InsertAfter rejects nodes owned by another document.
		/// </summary>
		public void InsertChannelLogo(string channelId, XmlNode xnIcon)
		{
			XmlNode xnChannel = m_xtarget.SelectSingleNode("/tv/channel[@id = " + Utils.XPathEscapeDoubleQuotes(channelId) + "]");
			xnChannel.InsertAfter(xnIcon, xnChannel.FirstChild);
		}

		/// <summary>
		/// Sets InsertMode and InsertAt for a new programme on channel. Only the first 12
		/// characters of start and stop are compared, so both strings must be at least 12
		/// characters long or Substring throws.
		/// </summary>
		private void GetInsertMode(string start, string stop, string channel)
		{
			if (m_xtarget.SelectNodes("/tv/programme").Count != 0)
			{
				// XPath 1.0 turns both sides of <= and >= into numbers, so the 12-character
				// prefixes are compared numerically. 'after' holds the channel's programmes that
				// stop no later than the new start, and 'before' holds those that start no earlier
				// than the new stop; both are in document order.
				XmlNodeList after = m_xtarget.SelectNodes("/tv/programme[@channel = \"" + channel + "\" and substring(@stop,1,12) <= \"" + start.Substring(0, 12) + "\"]");
				XmlNodeList before = m_xtarget.SelectNodes("/tv/programme[@channel = \"" + channel + "\" and substring(@start,1,12) >= \"" + stop.Substring(0, 12) + "\"]");
				// Taking the last node of 'after' relies on the channel's programmes already being
				// in time order. For example, existing shows stopping at 10:00 and 11:00 both
				// match a new show starting at 11:00, so the new show goes right after the 11:00
				// one.
				if (after.Count != 0)
				{
					InsertAt = after[after.Count - 1];
					InsertMode = eInsertMode.after;
					return;
				}
				else if (before.Count != 0)
				{
					// Only reached when nothing on this channel ends by the new start, so the new
					// show goes ahead of the channel's first show that starts at or after its
					// stop.
					InsertAt = before[0];
					InsertMode = eInsertMode.before;
					return;
				}
				else
				{
					// Reached when the channel has no programmes or the new show overlaps all of
					// them, for example an existing 10:00–12:00 show and a new 11:00–11:30 show.
					// The anchor is then taken from neighbouring channels so that the channel
					// grouping is kept.
					XmlNodeList channels = m_xtarget.SelectNodes("/tv/channel");
					XmlNodeList probfound;
					int i = -1;
					// Finds the channel's position among the channel elements; the loop has no
					// bound, so a channel element with this id must exist.
					do
					{
						i++;
					} while (channel != channels[i].Attributes["id"].Value);
					int pos = i;
					int totprog = 0;
					if (pos > -1)
					{
						// Walks back through earlier channels until one with programmes is found
						// or the first channel has been checked. That channel's last programme
						// becomes the anchor, so the new show lands after its block.
						if (pos != 0)
						{
							do
							{
								i--;
								// check before
								string chan = channels[i].Attributes["id"].Value;
								if (chan.Contains("\""))
									probfound = m_xtarget.SelectNodes("/tv/programme[@channel = '" + chan + "']");
								else
									probfound = m_xtarget.SelectNodes("/tv/programme[@channel = \"" + chan + "\"]");
								totprog = probfound.Count;
							} while (totprog == 0 && i != 0);
							if (totprog > 0)
							{
								InsertAt = probfound[totprog - 1];
								InsertMode = eInsertMode.after;
								return;
							}
							// No earlier channel has programmes, so it walks forward to the next
							// channel that has programmes and inserts before that channel's first
							// programme.
							for (i = pos + 1; i < channels.Count; i++)
							{
								string chan = channels[i].Attributes["id"].Value;
								if (chan.Contains("\""))
									probfound = m_xtarget.SelectNodes("/tv/programme[@channel = '" + chan + "']");
								else
									probfound = m_xtarget.SelectNodes("/tv/programme[@channel = \"" + chan + "\"]");
								if (probfound.Count > 0)
								{
									InsertAt = probfound[0];
									InsertMode = eInsertMode.before;
									return;
								}
							}
							InsertMode = eInsertMode.append;
							return;
						}
						else
						{
							// The first channel has no earlier neighbour, so only later channels
							// are searched, and the new show goes before the first programme of
							// the nearest one that has any.
							if (channels.Count > 1)
							{
								i = pos + 1;
								do
								{
									// check after
									string chan = channels[i].Attributes["id"].Value;
									probfound = m_xtarget.SelectNodes("/tv/programme[@channel = \"" + chan + "\"]");
									totprog = probfound.Count;
									i++;
								} while (totprog == 0 && i != channels.Count);

								if (totprog > 0)
								{
									InsertAt = probfound[0];
									InsertMode = eInsertMode.before;
									return;
								}
								InsertMode = eInsertMode.append;
							}
							else
							{
								// With a single channel and no fitting place among its shows, the
								// programme is appended at the end of the root.
								InsertMode = eInsertMode.append;
								return;
							}
						}
					}
				}
			}
			else
			{
				// An empty programme list means append, which also places the first programme
				// after all channel elements.
				InsertMode = eInsertMode.append;
			}
		}

		/// <summary>
		/// Places an existing programme node at the position GetInsertMode picks. The node must be
		/// owned by the target document, such as one made by ImportNode, and must carry start, stop
		/// and channel attributes.
		/// </summary>
		public void Insert(XmlNode show)
		{
			string start = show.Attributes["start"].Value;
			string stop = show.Attributes["stop"].Value;
			string channel = show.Attributes["channel"].Value;
			GetInsertMode(start, stop, channel);
			switch (InsertMode)
			{
				case eInsertMode.after:
					m_xtarget.DocumentElement.InsertAfter(show, InsertAt);
					break;
				case eInsertMode.before:
					m_xtarget.DocumentElement.InsertBefore(show, InsertAt);
					break;
				case eInsertMode.append:
					m_xtarget.DocumentElement.AppendChild(show);
					break;
				default:
					break;
			}
		}

		public void Insert(Show show)
		// Voeg naar XMLTV (xmldoc) formaat geconverteerde datastring toe in de oplopende volgorde van starttijd.
		// Eerst wordt bepaald waar de toe te voegen programmadata moet komen. Het komt direct na een bestaand programma met gelijke
		// of kleiner starttijd en kanaalidentificatie of direct voor een programma met grotere starttijd of kanaalidentificatie.
		{
			string start = show.Start;
			string stop = show.Stop;
			string channel = show.Channel;
			GetInsertMode(start, stop, channel);
			// The element is placed in the tree before it is filled; later children are appended
			// to this same node, so they appear in the document.
			XmlElement el = m_xtarget.CreateElement("programme");
			el.SetAttribute("start", start);
			el.SetAttribute("stop", stop);
			el.SetAttribute("channel", channel);
			switch (InsertMode)
			{
				case eInsertMode.after:
					m_xtarget.DocumentElement.InsertAfter(el, InsertAt);
					break;
				case eInsertMode.before:
					m_xtarget.DocumentElement.InsertBefore(el, InsertAt);
					break;
				case eInsertMode.append:
					m_xtarget.DocumentElement.AppendChild(el);
					break;
			}

			XmlNode prog = el;

			// Children are appended in the order the XMLTV format lists programme children:
			// titles, sub-title, desc, credits, date, category, icon, url, country, episode-num,
			// video, previously-shown, premiere, subtitles, rating, star-rating, review.
			XmlElement title = m_xtarget.CreateElement("title");
			title.SetAttribute("lang", show.Lang);
			// A '!??!' sequence in text becomes '|'. Values used as src attributes, the production
			// date and star-rating values are written without this conversion.
			title.InnerText = show.Title.Replace("!??!", "|");
			prog.AppendChild(title);

			// The original-language title is a second title element with its own language; the
			// other text elements use show.Lang.
			if (show.TitleOriginal != null)
			{
				title = m_xtarget.CreateElement("title");
				title.SetAttribute("lang", show.TitleLanguage);
				title.InnerText = show.TitleOriginal.Replace("!??!", "|");
				prog.AppendChild(title);
			}

			if (show.SubTitle != null)
			{
				XmlElement subtitle = m_xtarget.CreateElement("sub-title");
				subtitle.SetAttribute("lang", show.Lang);
				subtitle.InnerText = show.SubTitle.Replace("!??!", "|");
				prog.AppendChild(subtitle);
			}
			if (show.Description != null)
			{
				XmlElement desc = m_xtarget.CreateElement("desc");
				desc.SetAttribute("lang", show.Lang);
				desc.InnerText = show.Description.Replace("!??!", "|");
				prog.AppendChild(desc);
			}

			// A credits element is only written when at least one role list is non-empty. Inside
			// it the roles follow the XMLTV order: director, actor, writer, producer, composer,
			// presenter, commentator.
			if (show.Directors.Count + show.Actors.Count + show.Presenters.Count + show.Producers.Count + show.Composers.Count + show.Writers.Count + show.Commentators.Count > 0)
			{
				XmlElement credits = m_xtarget.CreateElement("credits");
				if (show.Directors.Count > 0)
				{
					for (int i = 0; i < show.Directors.Count; i++)
					{
						XmlElement director = m_xtarget.CreateElement("director");
						director.InnerText = show.Directors[i].Replace("!??!", "|");
						credits.AppendChild(director);
					}
				}
				if (show.Actors.Count > 0)
				{
					for (int i = 0; i < show.Actors.Count; i++)
					{
						XmlElement actor = m_xtarget.CreateElement("actor");
						actor.InnerText = show.Actors[i].Replace("!??!", "|");
						credits.AppendChild(actor);
					}
				}
				if (show.Writers.Count > 0)
				{
					for (int i = 0; i < show.Writers.Count; i++)
					{
						XmlElement writer = m_xtarget.CreateElement("writer");
						writer.InnerText = show.Writers[i].Replace("!??!", "|");
						credits.AppendChild(writer);
					}
				}
				if (show.Producers.Count > 0)
				{
					for (int i = 0; i < show.Producers.Count; i++)
					{
						XmlElement producer = m_xtarget.CreateElement("producer");
						producer.InnerText = show.Producers[i].Replace("!??!", "|");
						credits.AppendChild(producer);
					}
				}
				if (show.Composers.Count > 0)
				{
					for (int i = 0; i < show.Composers.Count; i++)
					{
						XmlElement composer = m_xtarget.CreateElement("composer");
						composer.InnerText = show.Composers[i].Replace("!??!", "|");
						credits.AppendChild(composer);
					}
				}
				if (show.Presenters.Count > 0)
				{
					for (int i = 0; i < show.Presenters.Count; i++)
					{
						XmlElement present = m_xtarget.CreateElement("presenter");
						present.InnerText = show.Presenters[i].Replace("!??!", "|");
						credits.AppendChild(present);
					}
				}
				if (show.Commentators.Count > 0)
				{
					for (int i = 0; i < show.Commentators.Count; i++)
					{
						XmlElement comment = m_xtarget.CreateElement("commentator");
						comment.InnerText = show.Commentators[i].Replace("!??!", "|");
						credits.AppendChild(comment);
					}
				}
				prog.AppendChild(credits);

			}

			if (show.ProductionDate != null)
			{
				XmlElement proddate = m_xtarget.CreateElement("date");
				proddate.InnerText = show.ProductionDate;
				prog.AppendChild(proddate);
			}
			if (show.Category.Count > 0)
			{
				for (int i = 0; i < show.Category.Count; i++)
				{
					XmlElement cat = m_xtarget.CreateElement("category");
					cat.SetAttribute("lang", show.Lang);
					cat.InnerText = show.Category[i].Replace("!??!", "|");
					prog.AppendChild(cat);
				}
			}
			if (show.ShowIcon != null)
			{
				XmlElement icon = m_xtarget.CreateElement("icon");
				icon.SetAttribute("src", show.ShowIcon);
				prog.AppendChild(icon);
			}

			if (show.ProgUrl.Count > 0)
			{
				for (int i = 0; i < show.ProgUrl.Count; i++)
				{
					XmlElement url = m_xtarget.CreateElement("url");
					url.InnerText = show.ProgUrl[i].Replace("!??!", "|");
					prog.AppendChild(url);
				}
			}
			if (show.Country.Count > 0)
			{
				for (int i = 0; i < show.Country.Count; i++)
				{
					XmlElement country = m_xtarget.CreateElement("country");
					country.InnerText = show.Country[i].Replace("!??!", "|");
					prog.AppendChild(country);
				}
			}
			if (show.EpisodeNum != null)
			{
				XmlElement epnum = m_xtarget.CreateElement("episode-num");
				if (show.EpisodeNumSystem != null)
					epnum.SetAttribute("system", show.EpisodeNumSystem);
				epnum.InnerText = show.EpisodeNum.Replace("!??!", "|");
				prog.AppendChild(epnum);
			}
			if (show.VideoAspect != null || show.VideoQuality != null)
			{
				XmlElement vid = m_xtarget.CreateElement("video");
				if (show.VideoAspect != null)
				{
					XmlElement aspect = m_xtarget.CreateElement("aspect");
					aspect.InnerText = show.VideoAspect.Replace("!??!", "|");
					vid.AppendChild(aspect);
				}
				if (show.VideoQuality != null)
				{
					XmlElement quality = m_xtarget.CreateElement("quality");
					quality.InnerText = show.VideoQuality.Replace("!??!", "|");
					vid.AppendChild(quality);
				}
				prog.AppendChild(vid);
			}
			// Only presence matters here: previously-shown and premiere are written as empty
			// elements whatever the value.
			if (show.PreviousShown != null)
			{
				XmlElement prevshow = m_xtarget.CreateElement("previously-shown");
				prog.AppendChild(prevshow);
			}
			if (show.Premiere != null)
			{
				XmlElement prem = m_xtarget.CreateElement("premiere");
				prog.AppendChild(prem);
			}
			if (show.Subtitles != null)
			{
				// Written as an empty element, with a type attribute only when SubtitlesType is
				// set.
				XmlElement sub = m_xtarget.CreateElement("subtitles");
				if (show.SubtitlesType != null)
					sub.SetAttribute("type", show.SubtitlesType);
				prog.AppendChild(sub);
			}
			if (show.RatingValue.Count > 0 || show.RatingIcon.Count > 0)
			{
				XmlElement rating;
				XmlElement rvalue;
				XmlElement ricon;
				// make iterators
				int nrOfRatings = show.RatingValue.Count;
				int nrOfRatingIcons = 0;
				foreach (KeyValuePair<int, string> kvp in show.RatingIcon)
					if (kvp.Value != "")
						nrOfRatingIcons++;
				if (nrOfRatingIcons > show.RatingValue.Count)
					nrOfRatings = show.RatingIcon.Count;

				for (int j = 0; j < nrOfRatings; j++)
				{
					rating = m_xtarget.CreateElement("rating");
					if (show.RatingSystem != null)
						rating.SetAttribute("system", show.RatingSystem);

					// Each lookup is guarded by its own count, so the shorter list adds nothing
					// for later j. An empty entry gives a rating without that child, and a rating
					// with neither child is still written as an empty element.
					if (j < show.RatingValue.Count)
					{
						if (show.RatingValue[j] != "")
						{
							rvalue = m_xtarget.CreateElement("value");
							rvalue.InnerText = show.RatingValue[j].Replace("!??!", "|");
							rating.AppendChild(rvalue);
						}
					}
					if (j < show.RatingIcon.Count)
					{
						// j is used as the key into RatingIcon, so its keys are expected to run
						// from 0 upward.
						if (show.RatingIcon[j] != "")
						{
							ricon = m_xtarget.CreateElement("icon");
							ricon.SetAttribute("src", show.RatingIcon[j]);
							rating.AppendChild(ricon);
						}
					}

					prog.AppendChild(rating);
				}
			}
			if (show.StarRating.Count > 0)
			{
				for (int i = 0; i < show.StarRating.Count; i++)
				{
					XmlElement star = m_xtarget.CreateElement("star-rating");
					XmlElement rval = m_xtarget.CreateElement("value");
					rval.InnerText = show.StarRating[i];
					star.AppendChild(rval);
					// StarRatingSystem is read at the same index as StarRating, so it needs at
					// least as many entries.
					if (show.StarRatingSystem[i] != "")
					{
						XmlElement starsys = m_xtarget.CreateElement("system");
						starsys.InnerText = show.StarRatingSystem[i].Replace("!??!", "|");
						star.AppendChild(starsys);
					}
					prog.AppendChild(star);
				}
			}
			if (show.Review != null)
			{
				XmlElement rev = m_xtarget.CreateElement("review");
				rev.SetAttribute("type", "text");
				rev.SetAttribute("source", show.ReviewSource);
				rev.InnerText = show.Review.Replace("!??!", "|");
				prog.AppendChild(rev);
			}
		}

		/// <summary>
		/// Remove runs first so the old programmes of this channel cannot act as anchors. The
		/// channel element is swapped in place and keeps its position in the channel list. The new
		/// programmes are then placed one by one through Insert(XmlNode). The id is put in single
		/// quotes, so it must not contain a single quote, and both documents must hold a channel
		/// with this id.
		/// </summary>
		public void ReplaceChannel(string channelId, XmlDocument xdTv)
		{
			Remove(channelId);
			XmlNode xnOld = XTarget.SelectSingleNode("/tv/channel[@id = '" + channelId + "']");
			XmlNode xnNew = XTarget.ImportNode(xdTv.SelectSingleNode("/tv/channel[@id = '" + channelId + "']"), true);
			XTarget.DocumentElement.ReplaceChild(xnNew, xnOld);
			XmlNodeList xnlProgNew = xdTv.SelectNodes("/tv/programme[@channel = '" + channelId + "']");
			foreach (XmlNode programme in xnlProgNew)
			{
				XmlNode newprogramme = XTarget.ImportNode(programme, true);
				Insert(newprogramme);
			}
		}

		/// <summary>
		/// The programme is matched by channel and by start and stop cut to the minute. The matched
		/// node must have a title child. The warning is put in front of the description, which is
		/// added after the title and sub-title when missing.
		/// </summary>
		public void CorrectShowTime(XmlNode show, string which, string timestring, Config config)
		{
			string showchannel = show.Attributes["channel"].InnerText;
			string showstart = show.Attributes["start"].InnerText.Substring(0, 12);
			string showstop = show.Attributes["stop"].InnerText.Substring(0, 12);
			string descraddition = "";

            // Sets the shared Log.Enable switch before the debug lines below.
            Log.Enable = true;

			// The start and stop prefixes are inserted unquoted, so XPath compares them as numbers
			// against the node's substrings; the channel is compared in double quotes. Only the
			// first matching programme is changed.
			XmlNode xn = m_xtarget.SelectSingleNode("/tv/programme[substring(@start,1,12) = " + showstart + " and substring(@stop,1,12) = " + showstop + " and @channel = \"" + showchannel + "\"]");
			if (xn != null)
			{
				// A missing desc is created after the last title or sub-title so that the XMLTV
				// child order holds. This happens even when which matches neither case below.
				if (xn["desc"] == null)
					xn.InsertAfter(m_xtarget.CreateElement("desc"), xn.SelectSingleNode("(title | sub-title)[last()]"));
				switch (which)
				{
					// For "start", the start attribute is replaced by timestring and the
					// description is prefixed with a warning showing that time in the current
					// culture's short time pattern ("t"); "stop" does the same for the stop
					// attribute.
					case "start":
						xn.Attributes["start"].Value = timestring;
						descraddition = "WARNING : show starts before " + Utils.ConvertToTime(timestring).ToString("t") + "!! ";
						Log.LogLine(Log.Lvl.Debug, "      show time truncated of show " + xn["title"].InnerText);
						xn["desc"].InnerText = descraddition + xn["desc"].InnerText;

						break;
					case "stop":
						xn.Attributes["stop"].Value = timestring;
						descraddition = "WARNING : show ends after " + Utils.ConvertToTime(timestring).ToString("t") + "!! ";
						Log.LogLine(Log.Lvl.Debug, "      show time truncated of show " + xn["title"].InnerText);
						xn["desc"].InnerText = descraddition + xn["desc"].InnerText;
						break;
					default:
						break;
				}
			}
		}

		// Remove programmes of channel from xml
		public void Remove(string channel)
		{
			// Only programme elements are removed; the channel element stays, and ReplaceChannel
			// relies on it when it swaps that element afterwards.
			XmlNodeList xnl = m_xtarget.SelectNodes("/tv/programme[@channel = \"" + channel + "\"]");
			foreach (XmlNode show in xnl)
			{
				m_xtarget["tv"].RemoveChild(show);
			}
		}

		public void RemoveChannelInfo(string channel)
		{
			// RemoveAll strips children and every attribute, so the id attribute is created again,
			// leaving an empty channel element in its place in the list. If no channel has this
			// id, xn is null and the call throws.
			XmlNode xn = m_xtarget.SelectSingleNode("/tv/channel[@id = \"" + channel + "\"]");
			xn.RemoveAll();
			XmlAttribute xmlatt = m_xtarget.CreateAttribute("id");
			xmlatt.Value = channel;
			xn.Attributes.Append(xmlatt);
		}

		public void Remove(XmlNode show)
		{
			// Removes at most one programme, matched the same way as in CorrectShowTime: the
			// channel plus numerically equal 12-character start and stop prefixes.
			string showchannel = show.Attributes["channel"].InnerText;
			string showstart = show.Attributes["start"].InnerText.Substring(0, 12);
			string showstop = show.Attributes["stop"].InnerText.Substring(0, 12);

			XmlNode xn = m_xtarget.SelectSingleNode("/tv/programme[substring(@start,1,12) = " + showstart + " and substring(@stop,1,12) = " + showstop + " and @channel = \"" + showchannel + "\"]");
			if (xn != null)
			{
				m_xtarget["tv"].RemoveChild(xn);
			}
		}

		// Schrijf XML document naar bestand.
		public bool Write()
		{
			// Retries for up to 30 seconds from the first attempt, with no pause between tries.
			// Any exception counts as a failed try, and the warning is logged only once. Returns
			// true when the file was written.
			bool accessdenied = true;
			bool displayed = false;
			Stopwatch stopwatch = new Stopwatch();

			do
			{
				// Start on a running Stopwatch does nothing, so elapsed time keeps counting from
				// the first try.
				stopwatch.Start();
				try
				{
					// create output directory if not exists
					string fullfileoutput = Path.GetDirectoryName(m_xfile);
					if (!Directory.Exists(fullfileoutput))
						Directory.CreateDirectory(fullfileoutput);
					XmlTextWriter xw = new XmlTextWriter(m_xfile, Encoding.UTF8);
					xw.Formatting = Formatting.Indented;
					// The XML declaration is written by hand as a processing instruction before
					// the document.
					xw.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
					m_xtarget.WriteTo(xw);
					xw.Close();
					accessdenied = false;
				}
				catch
				{
					if (!displayed)
					{
						Log.LogLine(Log.Lvl.Warning, "cannot access " + m_xfile);
						Log.LogLine(Log.Lvl.Warning, "file in use by an other process!");
						Log.LogLine(Log.Lvl.Warning, "will retry for 30 seconds");
						displayed = true;
					}
				}
			}
			while (accessdenied && stopwatch.ElapsedMilliseconds < 30000);
			stopwatch.Stop();
			if (accessdenied)
			{
				Log.LogLine(Log.Lvl.Error, "giving up writing to " + m_xfile);
				Log.LogLine(Log.Lvl.Error, "channel not updated!!");
			}
			return !accessdenied;
		}


		public void Write(string test)
		{
			// Writes a copy next to XFile with '-' and test inserted before the last ".xml"; for
			// example, guide.xml with test "a" gives guide-a.xml. There is no retry, and an XFile
			// without ".xml" makes point -1, so Substring throws.
			int point = m_xfile.LastIndexOf(".xml");
			Directory.CreateDirectory(Path.GetDirectoryName(m_xfile)); // create output directory if not exists
			XmlTextWriter xw = new XmlTextWriter(m_xfile.Substring(0, point) + "-" + test + ".xml", Encoding.UTF8);
			xw.Formatting = Formatting.Indented;
			xw.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
			m_xtarget.WriteTo(xw);
			xw.Close();
		}

		/// <summary>
		/// Uses the same retry loop as Write() for any document and path, with the declaration
		/// optional. Unlike Write(), the result is true when writing gave up and false on success.
		/// </summary>
		public bool Write(string file, XmlDocument xdoc, bool processinginstructions)
		{
			bool accessdenied = true;
			bool displayed = false;
			Stopwatch stopwatch = new Stopwatch();

			do
			{
				stopwatch.Start();
				try
				{
					// create output directory if not exists
					string fullfileoutput = Path.GetDirectoryName(file);
					if (!Directory.Exists(fullfileoutput))
						Directory.CreateDirectory(fullfileoutput);
					XmlTextWriter xw = new XmlTextWriter(file, Encoding.UTF8);
					xw.Formatting = Formatting.Indented;
					if (processinginstructions == true)
						xw.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
					xdoc.WriteTo(xw);
					xw.Close();
					accessdenied = false;
				}
				catch
				{
					if (!displayed)
					{
						Log.LogLine(Log.Lvl.Warning, "cannot access " + file);
						Log.LogLine(Log.Lvl.Warning, "file in use by an other process!");
						Log.LogLine(Log.Lvl.Warning, "will retry for 30 seconds");
						displayed = true;
					}
				}
			}
			while (accessdenied && stopwatch.ElapsedMilliseconds < 30000);
			stopwatch.Stop();
			if (accessdenied)
			{
				Log.LogLine(Log.Lvl.Error, "giving up writing to " + file);
				Log.LogLine(Log.Lvl.Error, "channel not updated!!");
			}
			return accessdenied;
		}

		#endregion

	}

}
