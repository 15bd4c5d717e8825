/*
 * Pulls one programme's text fields out of the HTML of a show page and of its subdetail page,
 * using the extraction strings a SiteIni holds for each element, and keeps them in private string
 * fields that properties expose. A Scrub is built with one of the constructors; the two with
 * parameters also overwrite the static config, encoder and culture that every instance shares, and
 * the final one also sets the time offset and seeds the previous values. ScrubShowDetails and
 * ScrubSubDetails set Page and clear IndexScrub. They then extract each element in a fixed order,
 * updating ElementName before each extraction, and finish with any configured operations.
 * ClearDetails empties the show and subdetail results, but not the index or previous values,
 * before the next page is scrubbed. Extracted values with several parts are stored as one string
 * joined with '|'.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Security.Cryptography;
using System.Globalization;

namespace LorveTro
{
    // scrubber class 
    partial class Scrub
    {
        #region local variables

            // temp variables
            private ChannelToUpdate m_channeltoupdate = new ChannelToUpdate();
            private int             m_n = 0;
            /// <summary>
            /// Set only by the final constructor; the Silent property exposes it read-only.
            /// </summary>
            private bool            m_silent;
            /// <summary>
            /// Starts true, and both ScrubShowDetails and ScrubSubDetails switch it to false.
            /// Neither sets it back to true, so the IndexScrub setter is the only way in this class
            /// to restore it.
            /// </summary>
            private bool            m_index_scrub = true;
            /// <summary>
            /// Starts false and is not read or written by any method here.
            /// </summary>
            private bool            m_istime = false;

			// house keeping
			string HtmlSource;
            /// <summary>
            /// Static, so every Scrub instance shares one encoder array and the constructor that
            /// ran last decides its content. The normal constructor builds a one-element array,
            /// while the final constructor takes the array from the channel's ScrubStrings.
            /// </summary>
            private static System.Text.Encoding[] encoder;
            /// <summary>
            /// Static like encoder: both constructors with parameters overwrite it, which changes
            /// it for every existing instance as well.
            /// </summary>
            private static CultureInfo cultinfo;
            /// <summary>
            /// Written only by the final constructor. The default and normal constructors leave
            /// whatever an earlier instance stored there, or TimeSpan.Zero if no instance has set
            /// it yet.
            /// </summary>
            private static TimeSpan timeoffset;
            private string IndexPage = "";
			private string ShowPage = "";
			private string SubdetailPage = "";
            /// <summary>
            /// Both scrub methods point this at their own HTML before extracting, so it always
            /// holds the page scrubbed most recently.
            /// </summary>
            private string Page = "";
			/// <summary>
			/// Holds the name of the element whose extraction is in progress; the scrub methods
			/// assign it just before each extraction call.
			/// </summary>
			private string m_elementname = "";
            string[] linkedelements;
            bool debug = false;
            /// <summary>
            /// Static and overwritten by both constructors that take a Config.
            /// </summary>
            private static Config config;

            // index
            private string m_urlindex = "";
			/// <summary>
			/// Together with m_urlindex, the index fields down to m_indexsiteid start as empty
			/// strings. From outside the class only UrlIndex, SubPageVar, Date and IndexDescription
			/// can be set; the rest are read-only.
			/// </summary>
			private string m_subpagevar = "";
			private string m_indexshowsplit = "";
			private string m_urlshow = "";
			private string m_indexurlsubdetail = "";
			private string m_urlchannellogo = "";
			private string m_date = "";
			private string m_start = "";
			private string m_stop = "";
			private string m_duration = "";
			private string m_indextitle = "";
			private string m_indextitleoriginal = "";
			private string m_indextitlelanguage = "";
			private string m_indexvariableelement = "";
			private string m_indexsubtitle = "";
			private string m_indexdescription = "";
			private string m_indexdirector = "";
			private string m_indexactor = "";
			private string m_indexpresenter = "";
			private string m_indexproducer = "";
			private string m_indexwriter = "";
			private string m_indexcomposer = "";
			private string m_indexcommentator = "";
			private string m_indexcategory = "";
			private string m_indexrating = "";
			private string m_indexratingicon = "";
			private string m_indexproductiondate = "";
			private string m_indexstarrating = "";
			private string m_indexepisodenum = "";
			private string m_indexshowicon = "";
			private string m_indexvideoaspect = "";
			private string m_indexvideoquality = "";
			private string m_indexsubtitles = "";
			private string m_indexpremiere = "";
			private string m_indexpreviousshown = "";
			private string m_indextemp_1 = "";
			private string m_indextemp_2 = "";
			private string m_indextemp_3 = "";
			private string m_indextemp_4 = "";
			private string m_indextemp_5 = "";
			private string m_indextemp_6 = "";
			private string m_indexsitechannel = "";
			private string m_indexsiteid = "";

            // show
			private string m_stopalternative = "";
			private string m_durationalternative = "";
			/// <summary>
			/// ClearDetails does not reset this field, so it only changes when ScrubShowDetails
			/// runs again.
			/// </summary>
			private string m_urlsubdetail = "";
			private string m_title = "";
			private string m_titleoriginal = "";
			private string m_titlelanguage = "";
			private string m_subtitle = "";
			private string m_description = "";
			private string m_director = "";
			private string m_actor = "";
			private string m_presenter = "";
			private string m_producer = "";
			private string m_writer = "";
			private string m_composer = "";
			private string m_commentator = "";
			private string m_category = "";
			private string m_rating = "";
			private string m_ratingicon = "";
			private string m_productiondate = "";
			private string m_starrating = "";
			private string m_episodenum = "";
			private string m_showicon = "";
			private string m_videoaspect = "";
			private string m_videoquality = "";
			private string m_subtitles = "";
			private string m_premiere = "";
			private string m_previousshown = "";
			private string m_temp_1 = "";
			private string m_temp_2 = "";
			private string m_temp_3 = "";
			private string m_temp_4 = "";
			private string m_temp_5 = "";
			private string m_temp_6 = "";

            // subdetail
			private string m_subdetailtitle = "";
			private string m_subdetailtitleoriginal = "";
			private string m_subdetailtitlelanguage = "";
			private string m_subdetailsubtitle = "";
			private string m_subdetaildescription = "";
			private string m_subdetaildirector = "";
			private string m_subdetailactor = "";
			private string m_subdetailpresenter = "";
			private string m_subdetailproducer = "";
			private string m_subdetailwriter = "";
			private string m_subdetailcomposer = "";
			private string m_subdetailcommentator = "";
			private string m_subdetailcategory = "";
			private string m_subdetailrating = "";
			private string m_subdetailratingicon = "";
			private string m_subdetailproductiondate = "";
			private string m_subdetailstarrating = "";
			private string m_subdetailepisodenum = "";
			private string m_subdetailshowicon = "";
			private string m_subdetailvideoaspect = "";
			private string m_subdetailvideoquality = "";
			private string m_subdetailsubtitles = "";
			private string m_subdetailpremiere = "";
			private string m_subdetailpreviousshown = "";
			private string m_subdetailtemp_1 = "";
			private string m_subdetailtemp_2 = "";
			private string m_subdetailtemp_3 = "";
			private string m_subdetailtemp_4 = "";
			private string m_subdetailtemp_5 = "";
			private string m_subdetailtemp_6 = "";

			// previous
			private string m_previousstart = "";
			private string m_previousstop = "";
			private string m_previousduration = "";
			private string m_previousindextemp_1 = "";
			private string m_previousindextemp_2 = "";
			private string m_previousindextemp_3 = "";
			private string m_previousindextemp_4 = "";
			private string m_previousindextemp_5 = "";
			private string m_previousindextemp_6 = "";
			private string m_previoustemp_1 = "";
			private string m_previoustemp_2 = "";
			private string m_previoustemp_3 = "";
			private string m_previoustemp_4 = "";
			private string m_previoustemp_5 = "";
			private string m_previoustemp_6 = "";
			private string m_previoussubdetailtemp_1 = "";
			private string m_previoussubdetailtemp_2 = "";
			private string m_previoussubdetailtemp_3 = "";
			private string m_previoussubdetailtemp_4 = "";
			private string m_previoussubdetailtemp_5 = "";
			private string m_previoussubdetailtemp_6 = "";

            // help class-wide variables
			private string m_sort_by = "";

        #endregion


        #region public properties

            /// <summary>
            /// Read-only from outside; the value is fixed when the final constructor runs.
            /// </summary>
            public bool Silent
            {
                get { return m_silent; }
            }

            // needed from other classes
            public ChannelToUpdate ChannelToUpdate
            {
                // Both constructors with parameters replace this object, and the setter lets a
                // caller swap it later.
                get { return m_channeltoupdate; }
                set { m_channeltoupdate = value; }
            }
            public int n
            {
                get
                {
                    return m_n;
                }
                set
                {
                    m_n = value;
                }
            }
            /// <summary>
            /// Both scrub methods set this to false at their start; a caller has to set it back to
            /// true through this setter.
            /// </summary>
            public bool IndexScrub
            {
                get { return m_index_scrub; }
                set { m_index_scrub = value; }
            }
            /// <summary>
            /// When the final constructor builds it, the index URLs are joined with '|'. For
            /// example, URLs a and b give "a|b".
            /// </summary>
            public string UrlIndex
            {
                get { return m_urlindex; }
                set { m_urlindex = value; }
            }
            public string SubPageVar
            {
                get { return m_subpagevar; }
                set { m_subpagevar = value; }
            }
            public string IndexShowsplit
            {
                get { return m_indexshowsplit; }
            }
            public string UrlShow
            {
                get { return m_urlshow; }
            }
            public string IndexUrlSub
            {
                get { return m_indexurlsubdetail; }
            }
            public string UrlChannelLogo
            {
                get { return m_urlchannellogo; }
            }
            /// <summary>
            /// One of the few index values that code outside the class may overwrite.
            /// </summary>
            public string Date
            {
                get { return m_date; }
                set{ m_date = value; }
            }
            public string Start
            {
                get { return m_start; }
            }
            public string Stop
            {
                get { return m_stop; }
            }
            public string Duration
            {
                get { return m_duration; }
            }
            public string IndexTitle
            {
                get { return m_indextitle; }
            }
            public string IndexTitleOriginal
            {
                get { return m_indextitleoriginal; }
            }
            public string IndexTitleLangauge
            {
                get { return m_indextitlelanguage; }
            }
            public string IndexVariableElement
            {
                get { return m_indexvariableelement; }
            }
            public string IndexSubTitle
            {
                get { return m_indexsubtitle; }
            }
            /// <summary>
            /// Settable from outside, unlike most other index fields.
            /// </summary>
            public string IndexDescription
            {
                get { return m_indexdescription; }
                set { m_indexdescription = value; }
            }
            public string IndexDirector
            {
                get { return m_indexdirector; }
            }
            public string IndexActor
            {
                get { return m_indexactor; }
            }
            public string IndexPresenter
            {
                get { return m_indexpresenter; }
            }
            public string IndexProducer
            {
                get { return m_indexproducer; }
            }
            public string IndexWriter
            {
                get { return m_indexwriter; }
            }
            public string IndexComposer
            {
                get { return m_indexcomposer; }
            }
            public string IndexCommentator
            {
                get { return m_indexcommentator; }
            }
            public string IndexCategory
            {
                get { return m_indexcategory; }
            }
            public string IndexRating
            {
                get { return m_indexrating; }
            }
            public string IndexRatingIcon
            {
                get { return m_indexratingicon; }
            }
            public string IndexProductionDate
            {
                get { return m_indexproductiondate; }
            }
            public string IndexStarRating
            {
                get { return m_indexstarrating; }
            }
            public string IndexEpisodeNum
            {
                get { return m_indexepisodenum; }
            }
            public string IndexShowIcon
            {
                get { return m_indexshowicon; }
            }
            public string IndexVideoAspect
            {
                get { return m_indexvideoaspect; }
            }
            public string IndexVideoQuality
            {
                get { return m_indexvideoquality; }
            }
            public string IndexSubtitles
            {
                get { return m_indexsubtitles; }
            }
            public string IndexPremiere
            {
                get { return m_indexpremiere; }
            }
            public string IndexPreviousShown
            {
                get { return m_indexpreviousshown; }
            }
            public string IndexTemp_1
            {
                get { return m_indextemp_1; }
            }
            public string IndexTemp_2
            {
                get { return m_indextemp_2; }
            }
            public string IndexTemp_3
            {
                get { return m_indextemp_3; }
            }
            public string IndexTemp_4
            {
                get { return m_indextemp_4; }
            }
            public string IndexTemp_5
            {
                get { return m_indextemp_5; }
            }
            public string IndexTemp_6
            {
                get { return m_indextemp_6; } 
            }
            public string IndexSiteChannel
            {
                get { return m_indexsitechannel;  }
            }
            public string IndexSiteId
            {
                get { return m_indexsiteid;  }
            }
            /// <summary>
            /// Filled by ScrubShowDetails, which runs the SiteIni Stop extraction string against
            /// the show page.
            /// </summary>
            public string StopAlternative
            {
                get { return m_stopalternative; }
            }
            /// <summary>
            /// Filled by ScrubShowDetails, which runs the SiteIni Duration extraction string
            /// against the show page.
            /// </summary>
            public string DurationAlternative
            {
                get { return m_durationalternative; }
            }
            /// <summary>
            /// Set from the SubdetailUrl extraction on the show page, and keeps its value through
            /// ClearDetails.
            /// </summary>
            public string UrlSub
            {
                get { return m_urlsubdetail; }
            }
            public string Title
            {
                get { return m_title; }
            }
            public string TitleOriginal
            {
                get { return m_titleoriginal; }
            }
            /// <summary>
            /// Two-letter code cut from the first titleoriginal extraction string, or "xx" when
            /// that string has no lang= part. It is written only when an original title was found.
            /// </summary>
            public string TitleLangauge
            {
                get { return m_titlelanguage; }
            }
            public string SubTitle
            {
                get { return m_subtitle; }
            }
            public string Description
            {
                get { return m_description; }
            }
            public string Director
            {
                get { return m_director; }
            }
            public string Actor
            {
                get { return m_actor; }
            }
            public string Presenter
            {
                get { return m_presenter; }
            }
            public string Producer
            {
                get { return m_producer; }
            }
            public string Writer
            {
                get { return m_writer; }
            }
            public string Composer
            {
                get { return m_composer; }
            }
            public string Commentator
            {
                get { return m_commentator; }
            }
            public string Category
            {
                get { return m_category; }
            }
            public string Rating
            {
                get { return m_rating; }
            }
            public string RatingIcon
            {
                get { return m_ratingicon; }
            }
            public string ProductionDate
            {
                get { return m_productiondate; }
            }
            public string StarRating
            {
                get { return m_starrating; }
            }
            public string EpisodeNum
            {
                get { return m_episodenum; }
            }
            public string ShowIcon
            {
                get { return m_showicon; }
            }
            public string VideoAspect
            {
                get { return m_videoaspect; }
            }
            public string VideoQuality
            {
                get { return m_videoquality; }
            }
            public string Subtitles
            {
                get { return m_subtitles; }
            }
            public string Premiere
            {
                get { return m_premiere; }
            }
            public string PreviousShown
            {
                get { return m_previousshown; }
            }
            public string Temp_1
            {
                get { return m_temp_1; }
            }
            public string Temp_2
            {
                get { return m_temp_2; }
            }
            public string Temp_3
            {
                get { return m_temp_3; }
            }
            public string Temp_4
            {
                get { return m_temp_4; }
            }
            public string Temp_5
            {
                get { return m_temp_5; }
            }
            public string Temp_6
            {
                get { return m_temp_6; }
            }

            // subdetail strings
            public string SubdetailTitle
            {
                get { return m_subdetailtitle; }
            }
            public string SubdetailTitleOriginal
            {
                get { return m_subdetailtitleoriginal; }
            }
            /// <summary>
            /// Follows the same rule as TitleLangauge, but is read from the subdetail titleoriginal
            /// strings.
            /// </summary>
            public string SubdetailTitleLangauge
            {
                get { return m_subdetailtitlelanguage; }
            }
            public string SubdetailSubTitle
            {
                get { return m_subdetailsubtitle; }
            }
            public string SubdetailDescription
            {
                get { return m_subdetaildescription; }
            }
            public string SubdetailDirector
            {
                get { return m_subdetaildirector; }
            }
            public string SubdetailActor
            {
                get { return m_subdetailactor; }
            }
            public string SubdetailPresenter
            {
                get { return m_subdetailpresenter; }
            }
            public string SubdetailProducer
            {
                get { return m_subdetailproducer; }
            }
            public string SubdetailWriter
            {
                get { return m_subdetailwriter; }
            }
            public string SubdetailComposer
            {
                get { return m_subdetailcomposer; }
            }
            public string SubdetailCommentator
            {
                get { return m_subdetailcommentator; }
            }
            public string SubdetailCategory
            {
                get { return m_subdetailcategory; }
            }
            public string SubdetailRating
            {
                get { return m_subdetailrating; }
            }
            public string SubdetailRatingIcon
            {
                get { return m_subdetailratingicon; }
            }
            public string SubdetailProductionDate
            {
                get { return m_subdetailproductiondate; }
            }
            public string SubdetailStarRating
            {
                get { return m_subdetailstarrating; }
            }
            public string SubdetailEpisodeNum
            {
                get { return m_subdetailepisodenum; }
            }
            public string SubdetailShowIcon
            {
                get { return m_subdetailshowicon; }
            }
            public string SubdetailVideoAspect
            {
                get { return m_subdetailvideoaspect; }
            }
            public string SubdetailVideoQuality
            {
                get { return m_subdetailvideoquality; }
            }
            public string SubdetailSubtitles
            {
                get { return m_subdetailsubtitles; }
            }
            public string SubdetailPremiere
            {
                get { return m_subdetailpremiere; }
            }
            public string SubdetailPreviousShown
            {
                get { return m_subdetailpreviousshown; }
            }
            public string SubdetailTemp_1
            {
                get { return m_subdetailtemp_1; }
            }
            public string SubdetailTemp_2
            {
                get { return m_subdetailtemp_2; }
            }
            public string SubdetailTemp_3
            {
                get { return m_subdetailtemp_3; }
            }
            public string SubdetailTemp_4
            {
                get { return m_subdetailtemp_4; }
            }
            public string SubdetailTemp_5
            {
                get { return m_subdetailtemp_5; }
            }
            public string SubdetailTemp_6
            {
                get { return m_subdetailtemp_6; }
            }

			// previous values
			public string PreviousStart
			{
				// The final constructor seeds this with "0:00". No method here changes it
				// afterwards; only callers do, through the setter.
				get { return m_previousstart; }
				set { m_previousstart = value; }
			}
			public string PreviousStop
			{
				get { return m_previousstop; }
				set { m_previousstop = value; }
			}
			public string PreviousDuration
			{
				get { return m_previousduration; }
				set { m_previousduration = value; }
			}
			public string PreviousIndexTemp_1
			{
				// The final constructor seeds this and the other temp values with a single space,
				// not an empty string.
				get { return m_previousindextemp_1; }
				set { m_previousindextemp_1 = value; }
			}
			public string PreviousIndexTemp_2
			{
				get { return m_previousindextemp_2; }
				set { m_previousindextemp_2 = value; }
			}
			public string PreviousIndexTemp_3
			{
				get { return m_previousindextemp_3; }
				set { m_previousindextemp_3 = value; }
			}
			public string PreviousIndexTemp_4
			{
				get { return m_previousindextemp_4; }
				set { m_previousindextemp_4 = value; }
			}
			public string PreviousIndexTemp_5
			{
				get { return m_previousindextemp_5; }
				set { m_previousindextemp_5 = value; }
			}
			public string PreviousIndexTemp_6
			{
				get { return m_previousindextemp_6; }
				set { m_previousindextemp_6 = value; }
			}
			public string PreviousTemp_1
			{
				get { return m_previoustemp_1; }
				set { m_previoustemp_1 = value; }
			}
			public string PreviousTemp_2
			{
				get { return m_previoustemp_2; }
				set { m_previoustemp_2 = value; }
			}
			public string PreviousTemp_3
			{
				get { return m_previoustemp_3; }
				set { m_previoustemp_3 = value; }
			}
			public string PreviousTemp_4
			{
				get { return m_previoustemp_4; }
				set { m_previoustemp_4 = value; }
			}
			public string PreviousTemp_5
			{
				get { return m_previoustemp_5; }
				set { m_previoustemp_5 = value; }
			}
			public string PreviousTemp_6
			{
				get { return m_previoustemp_6; }
				set { m_previoustemp_6 = value; }
			}
			public string PreviousSubdetailTemp_1
			{
				get { return m_previoussubdetailtemp_1; }
				set { m_previoussubdetailtemp_1 = value; }
			}
			public string PreviousSubdetailTemp_2
			{
				get { return m_previoussubdetailtemp_2; }
				set { m_previoussubdetailtemp_2 = value; }
			}
			public string PreviousSubdetailTemp_3
			{
				get { return m_previoussubdetailtemp_3; }
				set { m_previoussubdetailtemp_3 = value; }
			}
			public string PreviousSubdetailTemp_4
			{
				get { return m_previoussubdetailtemp_4; }
				set { m_previoussubdetailtemp_4 = value; }
			}
			public string PreviousSubdetailTemp_5
			{
				get { return m_previoussubdetailtemp_5; }
				set { m_previoussubdetailtemp_5 = value; }
			}
			public string PreviousSubdetailTemp_6
			{
				get { return m_previoussubdetailtemp_6; }
				set { m_previoussubdetailtemp_6 = value; }
			}

			// Operation and extract methods sorting
			public string Sort_By
			{
				get { return m_sort_by; }
				set { m_sort_by = value; }
			}

			/// <summary>
			/// The scrub methods reassign this before each extraction, so after a scrub it holds
			/// the name of the last element extracted.
			/// </summary>
			public string ElementName
			{
				get { return m_elementname; }
				set { m_elementname = value; }
			}


			#endregion


		#region constructors

			/// <summary>
			/// Sets no fields itself. The static config, encoder, culture and offset keep what an
			/// earlier constructor stored, or null and TimeSpan.Zero if none has run.
			/// </summary>
			public Scrub()
			{
			}

			/* normal */
			public Scrub(Config cnf, ChannelToUpdate ctu, System.Text.Encoding e, CultureInfo c)
			{
				// This constructor leaves m_urlindex, Silent, the time offset and the previous
				// values alone. The previous values therefore stay empty rather than "0:00" or a
				// space.
				config = cnf;
                // The log path and the file name are joined by plain concatenation, so the path
                // must already end with a separator.
                HtmlSource = cnf.ConfigIniLogPath + "html.source.htm";
                // Wraps the single encoding in a one-element array of the same Encoding[] type
                // that the final constructor takes from ScrubStrings.
                encoder    = new System.Text.Encoding[1];
                encoder[0] = e;
                cultinfo = c;
                m_channeltoupdate = ctu;
			}

			/* final */
			public Scrub(Config cnf, ChannelToUpdate ctu, bool Silent)
			{
                // make proper UrlIndex string
                if (ctu.UrlIndex != null)
                {
                    // Each URL is prefixed with '|', and the Trim below removes the leading one: {
                    // "a", "b" } becomes "|a|b" and then "a|b". An empty list leaves the field as
                    // the empty string it started as.
                    foreach (string s in ctu.UrlIndex)
                        m_urlindex += "|" + s;
                    // Trim removes '|' from both ends of the whole string, including any that
                    // belonged to the first or last URL itself.
                    m_urlindex = m_urlindex.Trim('|');
                }

                m_silent = Silent;
				HtmlSource = cnf.ConfigIniLogPath + "html.source.htm";
				config = cnf;
                // These three values are static, so this constructor changes them for every other
                // Scrub instance as well.
                encoder = ctu.ScrubStrings.Encoder;
                cultinfo = ctu.ScrubStrings.SiteIniCultureInfo;
                timeoffset = ctu.ScrubStrings.Offset;
				m_channeltoupdate = ctu;

                // initialize previous values first
				PreviousStart = "0:00";
				PreviousStop = "0:00";
				PreviousDuration = "0:00";
				PreviousIndexTemp_1 = " ";
				PreviousIndexTemp_2 = " ";
				PreviousIndexTemp_3 = " ";
				PreviousIndexTemp_4 = " ";
				PreviousIndexTemp_5 = " ";
				PreviousIndexTemp_6 = " ";
				PreviousTemp_1 = " ";
				PreviousTemp_2 = " ";
				PreviousTemp_3 = " ";
				PreviousTemp_4 = " ";
				PreviousTemp_5 = " ";
				PreviousTemp_6 = " ";
				PreviousSubdetailTemp_1 = " ";
				PreviousSubdetailTemp_2 = " ";
				PreviousSubdetailTemp_3 = " ";
				PreviousSubdetailTemp_4 = " ";
				PreviousSubdetailTemp_5 = " ";
				PreviousSubdetailTemp_6 = " ";
			}

		#endregion


		#region methods

			/* clear, in preparation of next subpage */
			public void ClearDetails()
			{
				// Resets the show and subdetail results only. m_urlsubdetail, the index fields,
				// the previous values and ElementName keep their values. The title-language fields
				// are written only when an original title is found, so this reset stops a language
				// from an earlier page from carrying over.
				m_stopalternative = "";
				m_durationalternative = "";
				m_title = "";
				m_titleoriginal = "";
				m_titlelanguage = "";
				m_subtitle = "";
				m_description = "";
				m_director = "";
				m_actor = "";
				m_presenter = "";
				m_producer = "";
				m_writer = "";
				m_composer = "";
				m_commentator = "";
				m_category = "";
				m_rating = "";
				m_ratingicon = "";
				m_productiondate = "";
				m_starrating = "";
				m_episodenum = "";
				m_showicon = "";
				m_videoaspect = "";
				m_videoquality = "";
				m_subtitles = "";
				m_premiere = "";
				m_previousshown = "";
				m_temp_1 = "";
				m_temp_2 = "";
				m_temp_3 = "";
				m_temp_4 = "";
				m_temp_5 = "";
				m_temp_6 = "";
				m_subdetailtitle = "";
				m_subdetailtitleoriginal = "";
				m_subdetailtitlelanguage = "";
				m_subdetailsubtitle = "";
				m_subdetaildescription = "";
				m_subdetaildirector = "";
				m_subdetailactor = "";
				m_subdetailpresenter = "";
				m_subdetailproducer = "";
				m_subdetailwriter = "";
				m_subdetailcomposer = "";
				m_subdetailcommentator = "";
				m_subdetailcategory = "";
				m_subdetailrating = "";
				m_subdetailratingicon = "";
				m_subdetailproductiondate = "";
				m_subdetailstarrating = "";
				m_subdetailepisodenum = "";
				m_subdetailshowicon = "";
				m_subdetailvideoaspect = "";
				m_subdetailvideoquality = "";
				m_subdetailsubtitles = "";
				m_subdetailpremiere = "";
				m_subdetailpreviousshown = "";
				m_subdetailtemp_1 = "";
				m_subdetailtemp_2 = "";
				m_subdetailtemp_3 = "";
				m_subdetailtemp_4 = "";
				m_subdetailtemp_5 = "";
				m_subdetailtemp_6 = "";

            }

            /* gets multilanguage elements as string like subtitle|lang=nl or title */
            public string GetMultiElement(string show, Dictionary<int, string[]> s)
            {
                // Runs GetElements once for each configured extraction string and joins the
                // non-empty results with '|'. For example, results "A", "" and "B" give "A|B". A
                // null dictionary, or one whose results are all empty, gives "".
                string res = "";
				if (s != null)
                { 
                // Entries are looked up by key 0 to Count-1 rather than enumerated, so the keys
                // must run consecutively from 0. A gap in the keys makes the lookup throw
                // KeyNotFoundException.
                for (int i=0; i < s.Count; i++)
                    {
                    string e = GetElements(show, s[i], true);
                        // Empty results are skipped, so they never leave empty segments between
                        // the separators.
                        if (e != "")
                        { 
                            if (res=="") {
                                res  = e;
                            }
                            else {
                                res += "|" + e;
                            }
                        }
                    }
                }
                // eliminate any leading "|"
                if (res.StartsWith("|"))
                    res = res.Substring(1);
                // A leading '|' can only remain here when the first non-empty result began with
                // one, and only that single character is removed.
                return res;
            }

			/* scrub subdetails html */
            public void ScrubSubDetails(string show, SiteIni scrubstrings)
            {
                // Fills every subdetail field from this HTML in a fixed order, then applies the
                // operations chosen for "showsubdetails". From here on, Page and SubdetailPage
                // both refer to this HTML.
                SubdetailPage = show;
                Page = SubdetailPage;

                // Cleared before any extraction runs, so every GetElements call below sees a
                // non-index scrub.
                IndexScrub = false;

				// this track the element position in configsite.xml
				ElementName = "subdetail_title";

                // subdetail_title
                m_subdetailtitle = GetMultiElement(show, scrubstrings.SubdetailTitle);
                
                // subdetail_titleoriginal & language
                ElementName = "subdetail_titleoriginal";
                // The original title and its language are handled together; the language is
                // written only when some original title text was found.
                m_subdetailtitleoriginal = GetMultiElement(show, scrubstrings.SubdetailTitleOriginal);
                if (m_subdetailtitleoriginal != "")
                {
                    // Set language to default
                    m_subdetailtitlelanguage = "xx";
                    // Only the first string of the first entry is checked for a language, even
                    // when several extraction strings are configured. An entry containing
                    // "lang=nl" gives "nl".
                    string titleoriginal = scrubstrings.SubdetailTitleOriginal[0][0];
                    if (titleoriginal.Contains("lang="))
                    {
                        // Takes exactly the two characters after "lang=". The string needs at
                        // least two characters there, or Substring throws
                        // ArgumentOutOfRangeException.
                        m_subdetailtitlelanguage = titleoriginal.Substring(titleoriginal.IndexOf("lang=") + 5, 2);
                    }
                }

                // subdetail_subtitle
                ElementName = "subdetail_subtitle";
                m_subdetailsubtitle = GetMultiElement(show, scrubstrings.SubdetailSubTitle);

				// subdetail_description
				ElementName = "subdetail_description";
                m_subdetaildescription = GetMultiElement(show, scrubstrings.SubdetailDescription);

				// subdetail_director
				ElementName = "subdetail_director";
                m_subdetaildirector = GetMultiElement(show, scrubstrings.SubdetailDirector);

				// subdetail_actor
				ElementName = "subdetail_actor";
                m_subdetailactor = GetMultiElement(show, scrubstrings.SubdetailActor);

				// subdetail_presenter
				ElementName = "subdetail_presenter";
                m_subdetailpresenter = GetMultiElement(show, scrubstrings.SubdetailPresenter);

				// subdetail_producer
				ElementName = "subdetail_producer";
                m_subdetailproducer = GetMultiElement(show, scrubstrings.SubdetailProducer);

				// subdetail_writer
				ElementName = "subdetail_writer";
                m_subdetailwriter = GetMultiElement(show, scrubstrings.SubdetailWriter);

				// subdetail_composer
				ElementName = "subdetail_composer";
                m_subdetailcomposer = GetMultiElement(show, scrubstrings.SubdetailComposer);

				// subdetail_commentator
				ElementName = "subdetail_commentator";
                m_subdetailcommentator = GetMultiElement(show, scrubstrings.SubdetailCommentator);

				// subdetail_category
				ElementName = "subdetail_category";
                m_subdetailcategory = GetMultiElement(show, scrubstrings.SubdetailCategory);

				// subdetail_rating
				ElementName = "subdetail_rating";
                m_subdetailrating = GetMultiElement(show, scrubstrings.SubdetailRating);

				// subdetail_ratingicon
				ElementName = "subdetail_ratingicon";
                m_subdetailratingicon = GetMultiElement(show, scrubstrings.SubdetailRatingIcon);

				// subdetail_productiondate
				ElementName = "subdetail_productiondate";
                string scrubbedproductiondate = GetMultiElement(show, scrubstrings.SubdetailProductionDate);
                // ExtractProductionDate is only called with non-empty text; an empty extraction
                // stores an empty date directly.
                if (scrubbedproductiondate != "")
                {
                    m_subdetailproductiondate = ExtractProductionDate(scrubbedproductiondate);
                }
                else
                    m_subdetailproductiondate = "";

				// subdetail_starrating
				ElementName = "subdetail_starrating";
                // The remaining subdetail elements follow one pattern: set ElementName, then store
                // the '|'-joined result of GetMultiElement.
                m_subdetailstarrating = GetMultiElement(show, scrubstrings.SubdetailStarRating);

				// subdetail_episodenum
				ElementName = "subdetail_episodenum";
                m_subdetailepisodenum = GetMultiElement(show, scrubstrings.SubdetailEpisodeNum);

				// subdetail_showicon
				ElementName = "subdetail_showicon";
                m_subdetailshowicon = GetMultiElement(show, scrubstrings.SubdetailShowIcon);

				// subdetail_videoaspect
				ElementName = "subdetail_videoaspect";
                m_subdetailvideoaspect = GetMultiElement(show, scrubstrings.SubdetailVideoAspect);

				// subdetail_videoquality
				ElementName = "subdetail_videoquality";
                m_subdetailvideoquality = GetMultiElement(show, scrubstrings.SubdetailVideoQuality);

				// subdetail_subtitles
				ElementName = "subdetail_subtitles";
                m_subdetailsubtitles = GetMultiElement(show, scrubstrings.SubdetailSubtitles);

				// subdetail_Premiere
				ElementName = "subdetail_premiere";
                m_subdetailpremiere = GetMultiElement(show, scrubstrings.SubdetailPremiere);

				// subdetail_previousshown
				ElementName = "previousshown";
                m_subdetailpreviousshown = GetMultiElement(show, scrubstrings.SubdetailPreviousShown);

				// subdetail_temp_1
				ElementName = "subdetail_temp_1";
                m_subdetailtemp_1 = GetMultiElement(show, scrubstrings.SubdetailTemp_1);

				// subdetail_temp_2
				ElementName = "subdetail_temp_2";
                m_subdetailtemp_2 = GetMultiElement(show, scrubstrings.SubdetailTemp_2);
				
				// subdetail_temp_3
				ElementName = "subdetail_temp_3";
                m_subdetailtemp_3 = GetMultiElement(show, scrubstrings.SubdetailTemp_3);

				// subdetail_temp_4
				ElementName = "subdetail_temp_4";
                m_subdetailtemp_4 = GetMultiElement(show, scrubstrings.SubdetailTemp_4);
				
				// subdetail_temp_5
				ElementName = "subdetail_temp_5";
                m_subdetailtemp_5 = GetMultiElement(show, scrubstrings.SubdetailTemp_5);
				
				// subdetail_temp_6
				ElementName = "subdetail_temp_6";
                m_subdetailtemp_6 = GetMultiElement(show, scrubstrings.SubdetailTemp_6);

				// operations
				if (scrubstrings.Operations.Count > 0)
				{
					// loop through the relevant operations and scrub
					Dictionary<int, string> operations_index = SelectedOperations("showsubdetails", scrubstrings.Operations);
					// Operations run only when the site defines at least one, and only after every
					// subdetail field above has been set. The selection made with "showsubdetails"
					// is passed on with "subdetail".
					ScrubOperations(operations_index, "subdetail", false, false);
				}
            }

            /* scrubs show html */
            public void ScrubShowDetails(string show, SiteIni scrubstrings)
            {
                // Fills the show fields from one show page in a fixed order, then applies the
                // operations chosen for "showdetails". The subdetail URL, stop and duration use
                // GetElements with one extraction string, so no '|' joining happens for them; the
                // other elements go through GetMultiElement.
                ShowPage = show;
                Page = ShowPage;
                // As in ScrubSubDetails, IndexScrub is cleared before the first extraction.
                IndexScrub = false;

				// this track the element position in configsite.xml
				ElementName = "urlsubdetail";
				// Extracted first, before the other show fields. Its value goes to UrlSub and
				// keeps its value through ClearDetails.
				m_urlsubdetail = GetElements(show, scrubstrings.SubdetailUrl, true);

                // stop in full format
				ElementName = "stopalternative";
				// The Stop and Duration extraction strings are run against the show page, and the
				// results go to the alternative fields.
				m_stopalternative = GetElements(show, scrubstrings.Stop, true);

				// duration in full format
				ElementName = "durationalternative";
                m_durationalternative = GetElements(show, scrubstrings.Duration, true);

				// title 
                ElementName = "title";
                m_title = GetMultiElement(show, scrubstrings.Title);

                // title original language
                ElementName = "titleoriginal";
                m_titleoriginal = GetMultiElement(show, scrubstrings.TitleOriginal);
                if (m_titleoriginal != "")
                {
                    // Set language to default
                    m_titlelanguage = "xx";
                    // As on the subdetail page, the language comes only from the first
                    // titleoriginal string, with "xx" when that string has no lang= part.
                    string titleoriginal = scrubstrings.TitleOriginal[0][0];
                    if (titleoriginal.Contains("lang="))
                    {
                        // Needs at least two characters after "lang=", or Substring throws
                        // ArgumentOutOfRangeException.
                        m_titlelanguage = titleoriginal.Substring(titleoriginal.IndexOf("lang=") + 5, 2);
                    }
                }

                // subtitle
                ElementName = "subtitle";
                m_subtitle = GetMultiElement(show, scrubstrings.SubTitle);

				// description
				ElementName = "description";
                m_description = GetMultiElement(show, scrubstrings.Description);

				// director
				ElementName = "director";
                m_director = GetMultiElement(show, scrubstrings.Director);

				// actor
				ElementName = "actor";
                m_actor = GetMultiElement(show, scrubstrings.Actor);

				// presenter
				ElementName = "presenter";
                m_presenter = GetMultiElement(show, scrubstrings.Presenter);

				// producer
				ElementName = "producer";
                m_producer = GetMultiElement(show, scrubstrings.Producer);

				// writer
				ElementName = "writer";
                m_writer = GetMultiElement(show, scrubstrings.Writer);

				// composer
				ElementName = "composer";
                m_composer = GetMultiElement(show, scrubstrings.Composer);

				// commentator
				ElementName = "commentator";
                m_commentator = GetMultiElement(show, scrubstrings.Commentator);

				// category
				ElementName = "category";
                m_category = GetMultiElement(show, scrubstrings.Category);

				// rating
				ElementName = "rating";
                m_rating = GetMultiElement(show, scrubstrings.Rating);

				// ratingicon
				ElementName = "ratingicon";
                m_ratingicon = GetMultiElement(show, scrubstrings.RatingIcon);

				// productiondate
				ElementName = "productiondate";
                string scrubbedproductiondate = GetMultiElement(show, scrubstrings.ProductionDate);
                // An empty extraction skips ExtractProductionDate and stores an empty date.
                if (scrubbedproductiondate != "")
                {
                    m_productiondate = ExtractProductionDate(scrubbedproductiondate);
                }
                else
                    m_productiondate = "";

				// starrating
				ElementName = "starrating";
                // Each remaining element sets ElementName first, then stores the '|'-joined result
                // for that element.
                m_starrating = GetMultiElement(show, scrubstrings.StarRating);

				// episodenum
				ElementName = "episodenum";
                m_episodenum = GetMultiElement(show, scrubstrings.EpisodeNum);

				// showicon
				ElementName = "showicon";
                m_showicon = GetMultiElement(show, scrubstrings.ShowIcon);

				// videoaspect
				ElementName = "videoaspect";
                m_videoaspect = GetMultiElement(show, scrubstrings.VideoAspect);

				// videoquality
				ElementName = "videoquality";
                m_videoquality = GetMultiElement(show, scrubstrings.VideoQuality);

				// subtitles
				ElementName = "subtitles";
                m_subtitles = GetMultiElement(show, scrubstrings.Subtitles);

				// Premiere
				ElementName = "premiere";
                m_premiere = GetMultiElement(show, scrubstrings.Premiere);

				// previousshown
				ElementName = "previousshown";
                m_previousshown = GetMultiElement(show, scrubstrings.PreviousShown);

				// temp_1
				ElementName = "temp_1";
                m_temp_1 = GetMultiElement(show, scrubstrings.Temp_1);
				
				// temp_2
				ElementName = "temp_2";
                m_temp_2 = GetMultiElement(show, scrubstrings.Temp_2);
				
				// temp_3
				ElementName = "temp_3";
                m_temp_3 = GetMultiElement(show, scrubstrings.Temp_3);
				
				// temp_4
				ElementName = "temp_4";
                m_temp_4 = GetMultiElement(show, scrubstrings.Temp_4);
				
				// temp_5
				ElementName = "temp_5";
                m_temp_5 = GetMultiElement(show, scrubstrings.Temp_5);
				
				// temp_6
				ElementName = "temp_6";
                m_temp_6 = GetMultiElement(show, scrubstrings.Temp_6);

				// operations
				if (scrubstrings.Operations.Count > 0)
				{
					// loop through the relevant operations and scrub
					Dictionary<int, string> operations_show = SelectedOperations("showdetails", scrubstrings.Operations);
					// Follows the same pattern as the subdetail operations: the "showdetails"
					// selection is passed on with "detail", after every show field above has been
					// set.
					ScrubOperations(operations_show, "detail", false, false);
				}
            }

        #endregion

    }
}
