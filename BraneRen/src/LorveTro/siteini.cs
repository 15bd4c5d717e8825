/*
 * Turns one site ini file into the settings a grabber run needs: site options, URL templates with
 * their headers, per-element scrub specifications, and an ordered list of modify, loop and scope
 * operations. The file-based constructor reads every line and routes it by its leading keyword
 * into fields. After that loop it derives time zone offsets, expands scope ranges into the
 * operations, resolves open loop lengths, checks scope names, rewrites clear commands and drops
 * the end and range markers. Those steps depend on each other's output, so their order matters.
 * Later, UrlBuilder combines the index URL template, the date format and the subpage format into
 * one URL per day and page, calling SubPage to fill the page list on page 1. CheckRobots caches
 * and reads robots.txt per domain, and ReadCookies loads and rewrites the cookie file named in the
 * site line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Net;
using System.Globalization;
using System.Net.Cache;

namespace LorveTro
{
	/// <summary>
	/// Holds the parsed state of one site ini file. Use the constructor that takes a file before
	/// calling UrlBuilder or SubPage, because those read the URL, date and page templates that only
	/// the ini parse fills. The parameterless constructor leaves all of them null.
	/// </summary>
	internal class SiteIni
	{
		/// <summary>
		/// Only read through MinSWversion; the ini parse checks the minimum version against the
		/// running assembly in a local Version instead.
		/// </summary>
		private float m_minswversion;
		private int m_iniversion;
		/// <summary>
		/// Page values built by SubPage and indexed by page number minus one in UrlBuilder. For
		/// non-list formats it has a single entry holding the start value.
		/// </summary>
		private string[] m_subpagelist;
		private string m_subpagestopstring;
		private string m_subpageformattype;
		private string SubPageLeadString;
		private string SubPageFormat;
		private string SubPageNumberFormat;
		/// <summary>
		/// Becomes true once any subpage part names index_variable_element or one of the
		/// index_temp_N elements. SubPage only ever sets it, so once true it stays true for this
		/// instance.
		/// </summary>
		public bool SubPageVar = false;
		private string m_siteurl;
		/// <summary>
		/// Set to the WET zone first and replaced by a site-line timezone= value; ZoneTimes reads
		/// it to derive every offset field below.
		/// </summary>
		private TimeZones.Zone m_zone;
		/// <summary>
		/// Extra offset that DST adds in this zone, computed by ZoneTimes; zero when the zone has
		/// no cutover within the next year.
		/// </summary>
		private TimeSpan m_dstaddition;
		/// <summary>
		/// Offset strings in the form " +hhmm" or " -hhmm", with a leading space and an explicit
		/// sign, produced by ZoneTimes.
		/// </summary>
		private string m_timeoffsetutc;
		private string m_timeoffsetstd;
		private string m_timeoffsetdst;
		private bool m_dst;
		/// <summary>
		/// Negated current total zone offset, so a zone at +02:00 stores -02:00. ReadCookies and
		/// UrlBuilder subtract it to shift local clock values.
		/// </summary>
		private TimeSpan m_offset;
		private CultureInfo m_cultureinfo;
		/// <summary>
		/// Three encodings filled from charset=; a single charset value is copied into all three
		/// slots.
		/// </summary>
		private Encoding[] m_encoder = new Encoding[3];
		/// <summary>
		/// Days to grab from maxdays=, later capped by weekday-based date formats in the
		/// urldate.format handling.
		/// </summary>
		private int m_maxdays;
		/// <summary>
		/// Pages from the part after the dot in maxdays=, or equal to m_maxdays when there is no
		/// dot.
		/// </summary>
		private int m_maxpages;
		/// <summary>
		/// Title match factor, 90 unless titlematchfactor= overrides it.
		/// </summary>
		private int m_titlematch;
		/// <summary>
		/// First show setting; -1 marks the literal value firstshow=now.
		/// </summary>
		private int m_firstshow;
		/// <summary>
		/// Day offset chosen from firstday=, either a single digit or one digit per weekday.
		/// </summary>
		private int m_firstday;
		private string m_ratingsystem;
		private string m_episodenumsystem;
		private string m_subtitlestype;
		private bool m_keeptabs;
		/// <summary>
		/// Retry count and the delay and time-out values are all taken from the one retry= part of
		/// the site line.
		/// </summary>
		private int m_retry;
		private int m_timeout;
		private int m_chandelay;
		private int m_indexdelay;
		private int m_showdelay;
		private bool m_skipoverrule;
		/// <summary>
		/// Skip window parsed from skip=; defaults are 12 hours and 0 minutes when the value is not
		/// two comma-separated numbers.
		/// </summary>
		private TimeSpan m_hourskip;
		private TimeSpan m_minuteskip;
		/// <summary>
		/// True only when skip= holds the single value noskip or its parsing throws.
		/// </summary>
		private bool m_noskip;
		private string m_grabengine;
		private string m_loadcookie;
		/// <summary>
		/// Cookies loaded from the loadcookie= file; stays null when no file is named or reading
		/// fails.
		/// </summary>
		private CookieCollection m_cookies;
		/// <summary>
		/// Extra domains whose cookies are kept besides the site URL, taken from the loadcookie=
		/// part after the file name.
		/// </summary>
		private string[] m_cookiedomains;
		private bool m_keepindexpage;
		private bool m_nopageoverlap;
		private string m_compression;
		private bool m_allowlastdayoverflow;
		private string m_datestring;
		private string m_dateformattype;
		private CultureInfo m_datecultureinfo;
		private string m_datenumbertype;
		private TimeSpan m_datenumberoffset;
		/// <summary>
		/// Set by UrlBuilder once a list date format switches to a nested type; while it is true,
		/// UrlBuilder re-derives the date settings only for day 0.
		/// </summary>
		private bool m_dateformatlistswitch;
		/// <summary>
		/// Index in m_dateformat where the active nested list format begins; zero for plain
		/// formats.
		/// </summary>
		private int m_listoffset;
		/// <summary>
		/// Bar-separated url_index parts; UrlBuilder skips element 0 and substitutes the channel,
		/// urldate and subpage tokens.
		/// </summary>
		private string[] m_urlindex;
		private string[] m_urlindexheaders;
		private string m_urlindexpostdata;
		private bool m_urlindexpostback = false;
		/// <summary>
		/// Bar-separated urldate.format parts; element 0 names the date format type.
		/// </summary>
		private string[] m_dateformat;
		/// <summary>
		/// Bar-separated subpage.format parts; element 0 names the page format type and its
		/// options.
		/// </summary>
		private string[] m_pageformat;
		/// <summary>
		/// Parts of the index_urlshow line other than its modify and headers variants.
		/// </summary>
		private string[] m_indexurlshow;
		private string[] m_indexurlshowheaders;
		private string m_indexshowurlpostdata;
		private bool m_indexurlpostback = false;
		private string[] m_indexurlsubdetail;
		private string[] m_indexurlsubdetailheaders;
		private string m_indexurlsubdetailpostdata;
		private bool m_indexurlsubdetailpostback = false;
		/// <summary>
		/// Defaults to a single bar so a site without index_urlchannellogo still has a non-null
		/// array.
		/// </summary>
		private string[] m_indexurlchannellogo = { "|" };
		/// <summary>
		/// The scrub dictionaries use keys 0, 1, 2 in the order their .scrub lines appear in the
		/// file, because each new entry is stored under the current Count.
		/// </summary>
		private Dictionary<int, string[]> m_indexshowsplit;
		private Dictionary<int, string[]> m_sort_by;
		private string[] m_indexdate;
		private string[] m_indexstart;
		private string[] m_indexstop;
		private string[] m_indexduration;
		private string[] m_indextitle;
		private string[] m_indextitleoriginal;
		/// <summary>
		/// Parts of the index_variable_element line; its value is also what makes a subpage
		/// variable in EvaluateSubPageVar.
		/// </summary>
		private string[] m_indexvariableelement;
		private Dictionary<int, string[]> m_indexsubtitle;
		private Dictionary<int, string[]> m_indexdescription;
		private Dictionary<int, string[]> m_indexdirector;
		private Dictionary<int, string[]> m_indexactor;
		private Dictionary<int, string[]> m_indexpresenter;
		private Dictionary<int, string[]> m_indexproducer;
		private Dictionary<int, string[]> m_indexwriter;
		private Dictionary<int, string[]> m_indexcomposer;
		private Dictionary<int, string[]> m_indexcommentator;
		private Dictionary<int, string[]> m_indexrating;
		private Dictionary<int, string[]> m_indexratingicon;
		private Dictionary<int, string[]> m_indexcategory;
		private Dictionary<int, string[]> m_indexproductiondate;
		private Dictionary<int, string[]> m_indexstarrating;
		private Dictionary<int, string[]> m_indexepisodenum;
		private Dictionary<int, string[]> m_indexshowicon;
		private Dictionary<int, string[]> m_indexvideoaspect;
		private Dictionary<int, string[]> m_indexvideoquality;
		private Dictionary<int, string[]> m_indexsubtitles;
		private Dictionary<int, string[]> m_indexpremiere;
		private Dictionary<int, string[]> m_indexpreviousshown;
		/// <summary>
		/// The index_temp_N, temp_N and subdetail_temp_N dictionaries hold the same kind of scrub
		/// lines as the named elements, under numbered names.
		/// </summary>
		private Dictionary<int, string[]> m_indextemp_1;
		private Dictionary<int, string[]> m_indextemp_2;
		private Dictionary<int, string[]> m_indextemp_3;
		private Dictionary<int, string[]> m_indextemp_4;
		private Dictionary<int, string[]> m_indextemp_5;
		private Dictionary<int, string[]> m_indextemp_6;
		/// <summary>
		/// Only the first index_site_channel.scrub line is used; later ones are ignored because the
		/// dictionary is then no longer null.
		/// </summary>
		private Dictionary<int, string[]> m_indexsitechannel;
		private Dictionary<int, string[]> m_indexsiteid;
		/// <summary>
		/// Names that site id values map to; replaced by the list inside alloc=(...) on an
		/// index_site_id.scrub line.
		/// </summary>
		private string[] m_indexsiteidallocs = { "site_id" };
		/// <summary>
		/// Default names for channel values, replaced the same way by alloc=(...) on
		/// index_site_channel.scrub.
		/// </summary>
		private string[] m_indexsitechannelallocs = { "xmltv_id", "channel_name" };
		/// <summary>
		/// Parts of a stop line; together with duration it can set m_hasdetailstop after parsing.
		/// </summary>
		private string[] m_stop;
		private string[] m_duration;
		/// <summary>
		/// True when stop or duration is given and a show URL exists, meaning stop times come from
		/// a page below the index.
		/// </summary>
		private bool m_hasdetailstop;
		private string[] m_urlsubdetail;
		private string[] m_urlsubdetailheaders;
		private string m_urlsubdetailpostdata;
		/// <summary>
		/// Detail-level scrubs; both the plain name and the detail_ prefixed name of each element
		/// feed the same dictionary.
		/// </summary>
		private Dictionary<int, string[]> m_title;
		private Dictionary<int, string[]> m_titleoriginal;
		private Dictionary<int, string[]> m_subtitle;
		private Dictionary<int, string[]> m_description;
		private Dictionary<int, string[]> m_director;
		private Dictionary<int, string[]> m_actor;
		private Dictionary<int, string[]> m_presenter;
		private Dictionary<int, string[]> m_producer;
		private Dictionary<int, string[]> m_writer;
		private Dictionary<int, string[]> m_composer;
		private Dictionary<int, string[]> m_commentator;
		private Dictionary<int, string[]> m_rating;
		private Dictionary<int, string[]> m_ratingicon;
		private Dictionary<int, string[]> m_category;
		private Dictionary<int, string[]> m_productiondate;
		private Dictionary<int, string[]> m_starrating;
		private Dictionary<int, string[]> m_episodenum;
		private Dictionary<int, string[]> m_showicon;
		private Dictionary<int, string[]> m_videoaspect;
		private Dictionary<int, string[]> m_videoquality;
		private Dictionary<int, string[]> m_subtitles;
		private Dictionary<int, string[]> m_premiere;
		private Dictionary<int, string[]> m_previousshown;
		private Dictionary<int, string[]> m_temp_1;
		private Dictionary<int, string[]> m_temp_2;
		private Dictionary<int, string[]> m_temp_3;
		private Dictionary<int, string[]> m_temp_4;
		private Dictionary<int, string[]> m_temp_5;
		private Dictionary<int, string[]> m_temp_6;
		/// <summary>
		/// Subdetail-level scrubs, read only from lines starting with subdetail_.
		/// </summary>
		private Dictionary<int, string[]> m_subdetailtitle;
		private Dictionary<int, string[]> m_subdetailtitleoriginal;
		private Dictionary<int, string[]> m_subdetailsubtitle;
		private Dictionary<int, string[]> m_subdetaildescription;
		private Dictionary<int, string[]> m_subdetaildirector;
		private Dictionary<int, string[]> m_subdetailactor;
		private Dictionary<int, string[]> m_subdetailpresenter;
		private Dictionary<int, string[]> m_subdetailproducer;
		private Dictionary<int, string[]> m_subdetailwriter;
		private Dictionary<int, string[]> m_subdetailcomposer;
		private Dictionary<int, string[]> m_subdetailcommentator;
		private Dictionary<int, string[]> m_subdetailrating;
		private Dictionary<int, string[]> m_subdetailratingicon;
		private Dictionary<int, string[]> m_subdetailcategory;
		private Dictionary<int, string[]> m_subdetailproductiondate;
		private Dictionary<int, string[]> m_subdetailstarrating;
		private Dictionary<int, string[]> m_subdetailepisodenum;
		private Dictionary<int, string[]> m_subdetailshowicon;
		private Dictionary<int, string[]> m_subdetailvideoaspect;
		private Dictionary<int, string[]> m_subdetailvideoquality;
		private Dictionary<int, string[]> m_subdetailsubtitles;
		private Dictionary<int, string[]> m_subdetailpremiere;
		private Dictionary<int, string[]> m_subdetailpreviousshown;
		private Dictionary<int, string[]> m_subdetailtemp_1;
		private Dictionary<int, string[]> m_subdetailtemp_2;
		private Dictionary<int, string[]> m_subdetailtemp_3;
		private Dictionary<int, string[]> m_subdetailtemp_4;
		private Dictionary<int, string[]> m_subdetailtemp_5;
		private Dictionary<int, string[]> m_subdetailtemp_6;
		/// <summary>
		/// Ordered command list with keys 0..n-1 and no gaps; AddScope, CalcLoopEnd, VerifyIni and
		/// ConvertIniCommands all walk it by integer key, so any change must keep the keys
		/// contiguous.
		/// </summary>
		private Dictionary<int, string> m_operations;
		/// <summary>
		/// Starts true in the file constructor and is cleared by any detail or subdetail scrub line
		/// except those for showicon.
		/// </summary>
		private bool m_indexpageonly;
		/// <summary>
		/// Set when any setting line mentions the config_credentials_user or
		/// config_credentials_password names.
		/// </summary>
		private bool m_hascredentials;
		/// <summary>
		/// Holds the fetched index page text for other code, through the IndexPage property.
		/// </summary>
		private string m_indexpage;
		/// <summary>
		/// Accumulated exception text from failed site-line parts, one line per failure, appended
		/// by status().
		/// </summary>
		private string m_status;

		#region properties
		public float MinSWversion { get { return m_minswversion; } }
		public int IniVersion { get { return m_iniversion; } }
		public string[] SubPageList { get { return m_subpagelist; } set { m_subpagelist = value; } }
		public string SubPageStopString { get { return m_subpagestopstring; } set { m_subpagestopstring = value; } }
		public string SubPageFormatType { get { return m_subpageformattype; } set { m_subpageformattype = value; } }
		public string SiteUrl { get { return m_siteurl; } }
		public TimeZones.Zone Zone { get { return m_zone; } set { m_zone = value; } }	// will be assigned in the SiteIni constructor, i.e. before is can be overrulled by the SiteDef class!
		public TimeSpan DstAddition { get { return m_dstaddition; } set { m_dstaddition = value; } }
		public string TimeOffsetUtc { get { return m_timeoffsetutc; } set { m_timeoffsetutc = value; } }
		public string TimeOffsetStd { get { return m_timeoffsetstd; } set { m_timeoffsetstd = value; } }
		public string TimeOffsetDst { get { return m_timeoffsetdst; } set { m_timeoffsetdst = value; } }
		public bool Dst { get { return m_dst; } set { m_dst = value; } }
		/// <summary>
		/// Read-only: assigned only in ZoneTimes.
		/// </summary>
		public TimeSpan Offset { get { return m_offset; } }
		public CultureInfo SiteIniCultureInfo { get { return m_cultureinfo; } }
		/// <summary>
		/// Callers may replace the whole array; the constructor fills three slots from charset=.
		/// </summary>
		public Encoding[] Encoder { get { return m_encoder; } set { m_encoder = value; } }
		public int MaxDays { get { return m_maxdays; } }
		public int MaxPages { get { return m_maxpages; } }
		public int TitleMatch { get { return m_titlematch; } set { m_titlematch = value; } }
		public int FirstShow { get { return m_firstshow; } }
		public int FirstDay { get { return m_firstday; } }
		public string RatingSystem { get { return m_ratingsystem; } }
		public string EpisodeNumSystem { get { return m_episodenumsystem; } }
		public string SubtitlesType { get { return m_subtitlestype; } }
		public bool KeepTabs { get { return m_keeptabs; } }
		public int Retry { get { return m_retry; } }
		public int TimeOut { get { return m_timeout; } }
		public int ChanDelay { get { return m_chandelay; } }
		public int IndexDelay { get { return m_indexdelay; } }
		public int ShowDelay { get { return m_showdelay; } }
		public bool SkipOverrule { get { return m_skipoverrule; } }
		public TimeSpan HourSkip { get { return m_hourskip; } }
		public TimeSpan MinuteSkip { get { return m_minuteskip; } }
		public bool NoSkip { get { return m_noskip; } }
		public string GrabEngine { get { return m_grabengine; } }
		public string LoadCookie { get { return m_loadcookie; } }
		public CookieCollection Cookies { get { return m_cookies; } }
		public string[] CookieDomains { get { return m_cookiedomains; } }
		public bool KeepIndexPage { get { return m_keepindexpage; } }
		public bool NoPageOverlap { get { return m_nopageoverlap; } }
		public string Compression { get { return m_compression; } }
		public bool AllowLastDayOverflow { get { return m_allowlastdayoverflow; } }
		public CultureInfo DateCultureInfo { get { return m_datecultureinfo; } }
		public string DateString { get { return m_datestring; } }
		public string DateFormatType { get { return m_dateformattype; } }
		public string DateNumberType { get { return m_datenumbertype; } }
		public TimeSpan DateNumberOffset { get { return m_datenumberoffset; } }
		/// <summary>
		/// Exposes m_dateformatlistswitch; false until UrlBuilder meets a nested list entry.
		/// </summary>
		public bool DateFormatTypeListSwitch { get { return m_dateformatlistswitch; } }
		public int ListOffset { get { return m_listoffset; } }
		public string[] UrlIndex { get { return m_urlindex; } set { m_urlindex = value; } }
		public string[] UrlIndexHeaders { get { return m_urlindexheaders; } }
		public string UrlIndexPostData { get { return m_urlindexpostdata; } set { m_urlindexpostdata = value; } }
		/// <summary>
		/// True when an url_index.headers line contains post_back in any letter case.
		/// </summary>
		public bool UrlIndexPostBack { get { return m_urlindexpostback; } }
		public string[] DateFormat { get { return m_dateformat; } }
		public string[] PageFormat { get { return m_pageformat; } }
		/// <summary>
		/// Maps to the index_urlshow line parts.
		/// </summary>
		public string[] ShowUrl { get { return m_indexurlshow; } }
		public string[] ShowUrlHeaders { get { return m_indexurlshowheaders; } }
		public string ShowUrlPostData { get { return m_indexshowurlpostdata; } set { m_indexshowurlpostdata = value; } }
		public bool ShowUrlPostBack { get { return m_indexurlpostback; } }
		/// <summary>
		/// Maps to the index_urlsubdetail line parts; its headers and postback flag come from the
		/// matching headers line.
		/// </summary>
		public string[] IndexSubdetailUrl { get { return m_indexurlsubdetail; } }
		public string[] IndexSubdetailUrlHeaders { get { return m_indexurlsubdetailheaders; } }
		public string IndexSubdetailUrlPostData { get { return m_indexurlsubdetailpostdata; } set { m_indexurlsubdetailpostdata = value; } }
		public bool IndexSubdetailUrlPostBack { get { return m_indexurlsubdetailpostback; } }
		/// <summary>
		/// Maps to the urlsubdetail or detail_urlsubdetail line parts.
		/// </summary>
		public string[] SubdetailUrl { get { return m_urlsubdetail; } }
		public string[] SubdetailUrlHeaders { get { return m_urlsubdetailheaders; } }
		public string SubdetailUrlPostData { get { return m_urlsubdetailpostdata; } set { m_urlsubdetailpostdata = value; } }
		public bool SubdetailUrlPostBack { get { return m_indexurlsubdetailpostback; } }  // share the indexsubdetail postback config thingy
		/// <summary>
		/// Holds a single bar until an index_urlchannellogo line replaces it.
		/// </summary>
		public string[] UrlChannelLogo { get { return m_indexurlchannellogo; } }
		public Dictionary<int, string[]> IndexShowSplit { get { return m_indexshowsplit; } }
		public Dictionary<int, string[]> Sort_By { get { return m_sort_by; } }
		public string[] IndexDate { get { return m_indexdate; } }
		public string[] IndexStart { get { return m_indexstart; } }
		public string[] IndexStop { get { return m_indexstop; } }
		public string[] IndexDuration { get { return m_indexduration; } }
		public string[] IndexTitle { get { return m_indextitle; } }
		public string[] IndexTitleOriginal { get { return m_indextitleoriginal; } }
		public string[] IndexVariableElement { get { return m_indexvariableelement; } }
		public Dictionary<int, string[]> IndexSubTitle { get { return m_indexsubtitle; } }
		public Dictionary<int, string[]> IndexDescription { get { return m_indexdescription; } }
		public Dictionary<int, string[]> IndexDirector { get { return m_indexdirector; } }
		public Dictionary<int, string[]> IndexActor { get { return m_indexactor; } }
		public Dictionary<int, string[]> IndexPresenter { get { return m_indexpresenter; } }
		public Dictionary<int, string[]> IndexProducer { get { return m_indexproducer; } }
		public Dictionary<int, string[]> IndexWriter { get { return m_indexwriter; } }
		public Dictionary<int, string[]> IndexComposer { get { return m_indexcomposer; } }
		public Dictionary<int, string[]> IndexCommentator { get { return m_indexcommentator; } }
		public Dictionary<int, string[]> IndexRating { get { return m_indexrating; } }
		public Dictionary<int, string[]> IndexRatingIcon { get { return m_indexratingicon; } }
		public Dictionary<int, string[]> IndexCategory { get { return m_indexcategory; } }
		public Dictionary<int, string[]> IndexProductionDate { get { return m_indexproductiondate; } }
		public Dictionary<int, string[]> IndexStarRating { get { return m_indexstarrating; } }
		public Dictionary<int, string[]> IndexEpisodeNum { get { return m_indexepisodenum; } }
		public Dictionary<int, string[]> IndexShowIcon { get { return m_indexshowicon; } }
		public Dictionary<int, string[]> IndexVideoAspect { get { return m_indexvideoaspect; } }
		public Dictionary<int, string[]> IndexVideoQuality { get { return m_indexvideoquality; } }
		public Dictionary<int, string[]> IndexSubtitles { get { return m_indexsubtitles; } }
		public Dictionary<int, string[]> IndexPremiere { get { return m_indexpremiere; } }
		public Dictionary<int, string[]> IndexPreviousShown { get { return m_indexpreviousshown; } }
		public Dictionary<int, string[]> IndexTemp_1 { get { return m_indextemp_1; } }
		public Dictionary<int, string[]> IndexTemp_2 { get { return m_indextemp_2; } }
		public Dictionary<int, string[]> IndexTemp_3 { get { return m_indextemp_3; } }
		public Dictionary<int, string[]> IndexTemp_4 { get { return m_indextemp_4; } }
		public Dictionary<int, string[]> IndexTemp_5 { get { return m_indextemp_5; } }
		public Dictionary<int, string[]> IndexTemp_6 { get { return m_indextemp_6; } }
		public Dictionary<int, string[]> IndexSiteChannel { get { return m_indexsitechannel; } }
		public Dictionary<int, string[]> IndexSiteId { get { return m_indexsiteid; } }
		/// <summary>
		/// Allocation names that go with IndexSiteChannel values, in the order written in
		/// alloc=(...).
		/// </summary>
		public string[] IndexSiteChannelAllocs { get { return m_indexsitechannelallocs; } }
		public string[] IndexSiteIdAllocs { get { return m_indexsiteidallocs; } }
		public string[] Stop { get { return m_stop; } }
		public string[] Duration { get { return m_duration; } }
		public bool HasDetailStop { get { return m_hasdetailstop; } }
		public Dictionary<int, string[]> Title { get { return m_title; } }
		public Dictionary<int, string[]> TitleOriginal { get { return m_titleoriginal; } }
		public Dictionary<int, string[]> SubTitle { get { return m_subtitle; } }
		public Dictionary<int, string[]> Description { get { return m_description; } }
		public Dictionary<int, string[]> Director { get { return m_director; } }
		public Dictionary<int, string[]> Actor { get { return m_actor; } }
		public Dictionary<int, string[]> Presenter { get { return m_presenter; } }
		public Dictionary<int, string[]> Producer { get { return m_producer; } }
		public Dictionary<int, string[]> Writer { get { return m_writer; } }
		public Dictionary<int, string[]> Composer { get { return m_composer; } }
		public Dictionary<int, string[]> Commentator { get { return m_commentator; } }
		public Dictionary<int, string[]> Rating { get { return m_rating; } }
		public Dictionary<int, string[]> RatingIcon { get { return m_ratingicon; } }
		public Dictionary<int, string[]> Category { get { return m_category; } }
		public Dictionary<int, string[]> ProductionDate { get { return m_productiondate; } }
		public Dictionary<int, string[]> StarRating { get { return m_starrating; } }
		public Dictionary<int, string[]> EpisodeNum { get { return m_episodenum; } }
		public Dictionary<int, string[]> ShowIcon { get { return m_showicon; } }
		public Dictionary<int, string[]> VideoAspect { get { return m_videoaspect; } }
		public Dictionary<int, string[]> VideoQuality { get { return m_videoquality; } }
		public Dictionary<int, string[]> Subtitles { get { return m_subtitles; } }
		public Dictionary<int, string[]> Premiere { get { return m_premiere; } }
		public Dictionary<int, string[]> PreviousShown { get { return m_previousshown; } }
		public Dictionary<int, string[]> Temp_1 { get { return m_temp_1; } }
		public Dictionary<int, string[]> Temp_2 { get { return m_temp_2; } }
		public Dictionary<int, string[]> Temp_3 { get { return m_temp_3; } }
		public Dictionary<int, string[]> Temp_4 { get { return m_temp_4; } }
		public Dictionary<int, string[]> Temp_5 { get { return m_temp_5; } }
		public Dictionary<int, string[]> Temp_6 { get { return m_temp_6; } }
		public Dictionary<int, string[]> SubdetailTitle { get { return m_subdetailtitle; } }
		public Dictionary<int, string[]> SubdetailTitleOriginal { get { return m_subdetailtitleoriginal; } }
		public Dictionary<int, string[]> SubdetailSubTitle { get { return m_subdetailsubtitle; } }
		public Dictionary<int, string[]> SubdetailDescription { get { return m_subdetaildescription; } }
		public Dictionary<int, string[]> SubdetailDirector { get { return m_subdetaildirector; } }
		public Dictionary<int, string[]> SubdetailActor { get { return m_subdetailactor; } }
		public Dictionary<int, string[]> SubdetailPresenter { get { return m_subdetailpresenter; } }
		public Dictionary<int, string[]> SubdetailProducer { get { return m_subdetailproducer; } }
		public Dictionary<int, string[]> SubdetailWriter { get { return m_subdetailwriter; } }
		public Dictionary<int, string[]> SubdetailComposer { get { return m_subdetailcomposer; } }
		public Dictionary<int, string[]> SubdetailCommentator { get { return m_subdetailcommentator; } }
		public Dictionary<int, string[]> SubdetailRating { get { return m_subdetailrating; } }
		public Dictionary<int, string[]> SubdetailRatingIcon { get { return m_subdetailratingicon; } }
		public Dictionary<int, string[]> SubdetailCategory { get { return m_subdetailcategory; } }
		public Dictionary<int, string[]> SubdetailProductionDate { get { return m_subdetailproductiondate; } }
		public Dictionary<int, string[]> SubdetailStarRating { get { return m_subdetailstarrating; } }
		public Dictionary<int, string[]> SubdetailEpisodeNum { get { return m_subdetailepisodenum; } }
		public Dictionary<int, string[]> SubdetailShowIcon { get { return m_subdetailshowicon; } }
		public Dictionary<int, string[]> SubdetailVideoAspect { get { return m_subdetailvideoaspect; } }
		public Dictionary<int, string[]> SubdetailVideoQuality { get { return m_subdetailvideoquality; } }
		public Dictionary<int, string[]> SubdetailSubtitles { get { return m_subdetailsubtitles; } }
		public Dictionary<int, string[]> SubdetailPremiere { get { return m_subdetailpremiere; } }
		public Dictionary<int, string[]> SubdetailPreviousShown { get { return m_subdetailpreviousshown; } }
		public Dictionary<int, string[]> SubdetailTemp_1 { get { return m_subdetailtemp_1; } }
		public Dictionary<int, string[]> SubdetailTemp_2 { get { return m_subdetailtemp_2; } }
		public Dictionary<int, string[]> SubdetailTemp_3 { get { return m_subdetailtemp_3; } }
		public Dictionary<int, string[]> SubdetailTemp_4 { get { return m_subdetailtemp_4; } }
		public Dictionary<int, string[]> SubdetailTemp_5 { get { return m_subdetailtemp_5; } }
		public Dictionary<int, string[]> SubdetailTemp_6 { get { return m_subdetailtemp_6; } }
		/// <summary>
		/// The final, renumbered command list after all constructor post-processing.
		/// </summary>
		public Dictionary<int, string> Operations { get { return m_operations; } }
		/// <summary>
		/// True when no detail or subdetail scrub other than showicon was seen.
		/// </summary>
		public bool IndexPageOnly { get { return m_indexpageonly; } }
		public bool HasCredentials { get { return m_hascredentials; } }
		public string IndexPage { get { return m_indexpage; } set { m_indexpage = value; } }
		/// <summary>
		/// Null when every site-line part parsed without an exception.
		/// </summary>
		public string Status { get { return m_status; } }
		#endregion

		#region constructors
		/// <summary>
		/// Builds an empty instance with default numeric settings. All templates, dictionaries, the
		/// zone and the operation list stay null.
		/// </summary>
		public SiteIni()
		{
			m_titlematch = 90;
			m_firstshow = 0;
			m_firstday = 0;
			m_retry = 0;
			m_timeout = 0;
			m_indexdelay = 0;
			m_showdelay = 0;
			m_listoffset = 0;
			m_cookies = null;
		}

		// here it all begins when instantiating the SiteIni class
		public SiteIni(string ini_file, Utils u)
		{
			// The title match factor starts at 90. IndexPageOnly starts true and is cleared by the
			// first detail or subdetail scrub line.
			m_titlematch = 90;
			m_indexpageonly = true;

			// set the timezone membervariable, it is override later in SiteDef!!
			m_zone = TimeZones.Database.GetZone("WET");

			// The whole file is read up front. A missing or unreadable file throws out of the
			// constructor.
			string content = File.ReadAllText(ini_file);
			string line;

			// Header accumulators persist across lines, so several headers lines for the same URL
			// are joined. Each part is prefixed with a bar and the result is split with
			// RemoveEmptyEntries.
			string headerpoststring = "";
			string indexurlshowheaderspoststring = "";
			string indexurlsubdetailheaderspoststring = "";

			// Set by any line starting with "scope"; after the loop this triggers AddScope.
			bool dscope = false;
			// Set when a loop line ends with |end, so CalcLoopEnd has a count to fill in.
			bool poploop = false;
			// Ensures that only the first Revision header line sets the ini version.
			bool versionfound = false;

			// to store the operations
			m_operations = new Dictionary<int, string>();

			// Lines are processed one at a time, and each is tested against every keyword below,
			// so one line can feed several branches whose prefixes overlap.
			StringReader sr = new StringReader(content);
			while ((line = sr.ReadLine()) != null)
			{
				// Trimming first lets the StartsWith keyword tests match indented lines.
				line = line.Trim();
				// remove the closing bracket
				// a starting { on the same line with a | for multiple params is already read by the spliupper function, so we can just limit ourselves to the last } to remove
				int closeBracket = line.LastIndexOf("}");
				// Everything from the last closing brace on is cut. For example title.scrub
				// {single|a|b|c|d} becomes title.scrub {single|a|b|c|d, and stored operations
				// never end with a brace.
				if (closeBracket != -1)
				{
					line = line.Substring(0, closeBracket);
				}

				// Only the first matching header line sets the revision.
				if (!versionfound)
				{
					// Both spacings of the Revision tag are accepted.
					if (line.StartsWith("* @Revision") || line.StartsWith("*@Revision"))
					{
						versionfound = true;
						// remove the more info part if post fixed
						Scrub s = new Scrub();
						try
						{
							// The text before the first dash, with asterisks and at signs removed,
							// goes through Scrub.ConvertToDouble and is converted to int. Any
							// exception yields version 0 and a log entry.
							m_iniversion = Convert.ToInt32(s.ConvertToDouble(line.Split('-')[0].Replace("*", "").Replace("@", "").Trim()));
						} catch (Exception) { m_iniversion = 0; u.Log("error in siteini version in " + line); }
						// Logs the file name and the cleaned revision text, even when conversion
						// failed.
						u.Log("found: " + ini_file + " -- " + line.Split('-')[0].Replace("*", "").Replace("@", "").Trim());
					}
				}

				// test for minversion
				if (line.StartsWith("* @MinSWversion") || line.StartsWith("*@MinSWversion")
					|| line.StartsWith("* @MinVersion") || line.StartsWith("* @MinSWversion"))
				{
					string tmpversion = "0";
					// The version is the text after the first colon; without a colon it stays "0".
					if (line.Contains(":")) tmpversion = line.Split(':')[1];
					// A colon with nothing after it sets the minimum version to 0 and skips the
					// comparison.
					if (tmpversion == "")
					{
						m_minswversion = 0;
					}
					else
					{
						// When the part after a slash holds a dot, its last number is padded to
						// two digits and merged in. For example V2.1/5.3 becomes V2.1/503, and
						// after the replacements below it becomes 2.1.503.0.
						string suffix00 = "00";
						if (tmpversion.Contains(@"/"))
						{
							if (tmpversion.Split('/')[1].Contains("."))
							{
								// Takes the number after the last dot of the whole string and pads
								// values below 10 with a leading zero.
								int suffix = int.Parse(tmpversion.Split('.')[tmpversion.Split('.').Length - 1]);
								if (suffix < 10)
								{
									suffix00 = "0" + suffix.ToString();
								}
								else
								{
									suffix00 = suffix.ToString();
								}
								// Drops the last dot and its number, then appends the padded
								// suffix.
								tmpversion = tmpversion.Remove(tmpversion.LastIndexOf(".")) + suffix00;
							}
						}

						// replace the V and / for the period
						tmpversion = tmpversion.Replace("V", "").Replace("v", "").Replace("/", ".");  // remove the V substitute for /

						// check the number of periods, if only "."(1), then add ".0.0.0" if "."(2) add ".0.0", if "."(3) add ".0"
						switch (tmpversion.Split('.').Length)
						{
							// Pads to four dot-separated parts so the Version constructor below
							// always gets major, minor, build and revision. For example 2.1
							// becomes 2.1.0.0.
							case 1: tmpversion += ".0.0.0"; break;
							case 2: tmpversion += ".0.0"; break;
							case 3: tmpversion += ".0"; break;
						}
						tmpversion = tmpversion.Replace("/", ".");
						// int.Parse throws on a part that is not numeric; that exception is not
						// caught here and leaves the constructor.
						int[] version = { int.Parse(tmpversion.Split('.')[0]), int.Parse(tmpversion.Split('.')[1]), int.Parse(tmpversion.Split('.')[2]), int.Parse(tmpversion.Split('.')[3]) };
						Version MinSWversion = new Version(version[0], version[1], version[2], version[3]);
						// Compared against the version of the executing assembly.
						Version CurrentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

						// A lower running version only logs, writes a console warning and waits;
						// parsing continues.
						int swcompare = CurrentVersion.CompareTo(MinSWversion);

						if (swcompare == -1)
						{
							u.Log("\nWARNING !! incompatible version of " + ini_file);
							u.Log("upgrade your Lorvetro+Plus version to " + line.Split(':')[1] + " or higher!!");
							u.Log("@ http://www.epg-grabber.example/download");
							Console.Write("\nWARNING !! incompatible version of " + ini_file);
							Console.Write("\n          see log file for details!!\n\n");
							u.Wait(5);
						}
					}
				}

				// Only non-empty lines that do not start with an asterisk are settings. Before
				// splitting, an escaped bar \| becomes the marker !??! so it survives the split on
				// bars. This is skipped when the line contains \\| anywhere.
				if (line != "" && !line.StartsWith("*"))
				{
					// protect tags with escaped bars
					if (!line.Contains(@"\\|"))
						line = line.Replace(@"\|", "!??!");

					// The credential placeholders can appear on any setting line; their presence
					// alone sets the flag.
					if (line.Contains("'config_credentials_user'") || line.Contains("'config_credentials_password'")) m_hascredentials = true;

					// split the ini-file on the pipe and remove the opening { for the first instance (split operator is also '{' (can be multiple times in one line)
					string spliupper = line.Substring(line.IndexOf("{") + 1);
					// Parameters start after the first opening brace. If there is none, IndexOf
					// returns -1 and the whole line is split. For example single|a|b becomes three
					// parts.
					string[] splitline = spliupper.Split('|');

					// A line is skipped only when nothing follows its opening brace; lines without
					// a brace, such as end_loop, still get through.
					if (splitline.Length > 1 || spliupper != "")
					{
						// The site line holds bar-separated name=value parts. Each part is tested
						// against every option with a lowercase Contains, so one part can set
						// several fields if it contains more than one keyword.
						if (line.StartsWith("site"))
						{
							foreach (string splitpart in splitline)
							{
								// A failure in one part is caught per part and recorded through
								// status(), so the remaining parts are still processed.
								try
								{
									// The value is the text between the first and second equals
									// sign.
									if (splitpart.ToLower().Contains("url="))
										m_siteurl = splitpart.Split('=')[1];
									// if there is a timezone defined in the ini then that one overrules the original setting
									if (splitpart.ToLower().Contains("timezone=") && splitpart.Length > 9)
									{
										string timezone = splitpart.Split('=')[1];
										// TimeZones.matchOffset is tried first; a null result
										// means the value is used directly as a zone name.
										string zone_id = TimeZones.matchOffset(timezone);	// check if timezone is in UTC format and convert to valid zone id

										// An unknown zone name is fatal. All zone names except
										// those starting with Etc are logged with their current
										// offsets, then the process exits with code 1.
										if (zone_id == null)	// assume its a zone!
										{
											zone_id = timezone;
											m_zone = TimeZones.Database.GetZone(zone_id);
											if (m_zone == null)	// timezone not found, log all available timezone names
											{
												u.Log("\nerror: cannot find timezone=" + zone_id);
												u.Log("use any of the following zone names:\n");
												u.Log("UTC offset:\t\tzone name:\n");
												Console.WriteLine("error: cannot find timezone=" + zone_id);
												Console.WriteLine("see log file for instructions");

												foreach (string zone in TimeZones.Database.GetZoneNames())
												{
													if (!zone.StartsWith("Etc"))
													{
														TimeZones.Zone tz = TimeZones.Database.GetZone(zone);
														TimeSpan zoneOffset = tz.GetUtcOffset(tz.Now);
														// The hh\:mm format carries no sign for a TimeSpan,
														// so the sign prefix is added by the branch below.
														// For example -05:00 is logged as UTC-05:00.
														string utcOffset = zoneOffset.ToString(@"hh\:mm");
														if (zoneOffset < TimeSpan.Zero)
														{
															utcOffset = "UTC-" + utcOffset;
														}
														else
														{
															utcOffset = "UTC+" + utcOffset;
														}
														u.Log(utcOffset + "\t\t" + zone);
													}
												}
												u.Log("\nCorrect the timezone=" + zone_id + " in " + ini_file);
												u.Log("execution stopped");
												Console.WriteLine("execution stopped");
												u.Wait(5);
												Environment.Exit(1);
											}
										}
										else
										{	// valid timezone= is found, so use this
											m_zone = TimeZones.Database.GetZone(zone_id);
											u.Log("timezone=" + timezone + " mapped with timezone_id \"" + zone_id + "\"");
										}
									}
									if (splitpart.ToLower().Contains("maxdays="))
									{
										// For maxdays=14.7 days is 14 and pages is 7. For
										// maxdays=14 the index [1] throws, and the catch makes
										// pages equal to 14.
										m_maxdays = int.Parse(splitpart.Split('=')[1].Split('.')[0]);
										try { m_maxpages = int.Parse(splitpart.Split('=')[1].Split('.')[1]); }
										catch { m_maxpages = m_maxdays; }
									}
									// An unknown culture name throws and is recorded by the
									// per-part catch.
									if (splitpart.ToLower().Contains("cultureinfo="))
										m_cultureinfo = new CultureInfo(splitpart.Split('=')[1]);
									string[] charset = null;
									if (splitpart.ToLower().Contains("charset="))
									{
										// Each comma-separated charset fills the next encoder
										// slot. Two values leave slot 2 as it was, and more than
										// three throw out of range into the per-part catch.
										charset = splitpart.Split('=')[1].Split(',');
										for (int i = 0; i < charset.Length; i++)
										{
											m_encoder[i] = Encoding.GetEncoding(charset[i]);
										}
										// A single charset is copied to all three slots.
										if (charset.Length == 1)
										{
											m_encoder[1] = m_encoder[0];
											m_encoder[2] = m_encoder[0];
										}
									}

									// int.Parse throws on a non-numeric value; the per-part catch
									// records it.
									if (splitpart.ToLower().Contains("titlematchfactor="))
										m_titlematch = int.Parse(splitpart.Split('=')[1]);
									if (splitpart.ToLower().Contains("firstshow="))
									{
										// A numeric value is used directly. Otherwise only the
										// exact part firstshow=now gives -1, and any other text
										// leaves TryParse's 0.
										if (!int.TryParse(splitpart.Split('=')[1], out m_firstshow))
										{
											if (splitpart == "firstshow=now") m_firstshow = -1;
										}
									}
									if (splitpart.ToLower().Contains("firstday="))
									{
										// A seven-character value holds one digit per weekday with
										// Monday first. Sunday's DayOfWeek of 0 is moved to 7. For
										// example 0123456 on a Wednesday (DayOfWeek 3) reads
										// character 2 and gives 2.
										string firstday = splitpart.Split('=')[1];
										if (firstday.Length == 7)
										{
											int wd = (int)DateTime.Today.DayOfWeek;
											if (wd == 0) wd = 7;
											// A single character is parsed directly; any other
											// length leaves the default 0.
											m_firstday = int.Parse(firstday.ToCharArray()[wd - 1].ToString());
										}
										else if (firstday.Length == 1)
											m_firstday = int.Parse(firstday);
									}
									if (splitpart.ToLower().Contains("ratingsystem="))
										m_ratingsystem = splitpart.Split('=')[1];
									if (splitpart.ToLower().Contains("episodesystem="))
										m_episodenumsystem = splitpart.Split('=')[1];
									if (splitpart.ToLower().Contains("subtitlestype="))
										m_subtitlestype = splitpart.Split('=')[1];
									// The bare word is enough; it needs no value.
									if (splitpart.ToLower().Contains("keeptabs"))
										m_keeptabs = true;
									// The retry part is split on spaces and '>'. Each token is
									// matched by name: retry takes the text before '<', and the
									// attributes take the quoted value after '='. The leading
									// retry=<retry token also matches and parses to 0, so the
									// count comes from a later token such as 4</retry, and the
									// last matching token wins.
									if (splitpart.ToLower().Contains("retry="))
									{
										char[] tmp1 = { ' ', '>' };
										string[] tmp2 = splitpart.Split(tmp1);
										foreach (string tmp3 in tmp2)
										{
											if (tmp3.Contains("retry")) int.TryParse(tmp3.Split('<')[0], out m_retry);
											// For a token time-out="10", the text after '=' with
											// quotes removed gives 10. A failed TryParse sets the
											// field to 0.
											if (tmp3.Contains("time-out")) int.TryParse(tmp3.Split('=')[1].Replace("\"", ""), out m_timeout);
											if (tmp3.Contains("channel-delay")) int.TryParse(tmp3.Split('=')[1].Replace("\"", ""), out m_chandelay);
											if (tmp3.Contains("index-delay")) int.TryParse(tmp3.Split('=')[1].Replace("\"", ""), out m_indexdelay);
											if (tmp3.Contains("show-delay")) int.TryParse(tmp3.Split('=')[1].Replace("\"", ""), out m_showdelay);
										}
									}
									if (splitpart.ToLower().Contains("keepindexpage"))
										m_keepindexpage = true;
									if (splitpart.ToLower().Contains("grabengine="))
										m_grabengine = splitpart.Split('=')[1];
									if (splitpart.ToLower().Contains("loadcookie="))
									{
										char[] cc = { '=', ',' };
										// Splitting on '=' and ',' gives the file name at index 1
										// and extra cookie domains after it. For example
										// loadcookie=c.txt,a.com,b.com gives the file c.txt and
										// the domains a.com and b.com.
										m_loadcookie = splitpart.Split(cc)[1];
										int cooksplitlen = splitpart.Split(cc).Length;
										if (cooksplitlen > 2)
										{
											m_cookiedomains = new string[cooksplitlen - 2];
											for (int i = 2; i < cooksplitlen; i++)
											{
												m_cookiedomains[i - 2] = splitpart.Split(cc)[i].Trim();
											}
										}
										// The file is read relative to Program.ConfigIniLogPath.
										// ReadCookies matches domains against m_siteurl, so the
										// url= part must come earlier in the site line than
										// loadcookie=. At this point ZoneTimes has not run yet, so
										// m_offset is still zero inside ReadCookies.
										string cookies = "";
										try
										{
											cookies = File.ReadAllText(Program.ConfigIniLogPath + m_loadcookie, Encoding.GetEncoding("UTF-8"));
											u.Log("reading cookie file : " + Program.ConfigIniLogPath + m_loadcookie);
											// Any read or parse exception is logged as a warning,
											// and Cookies stays null.
											m_cookies = ReadCookies(cookies, m_siteurl, u);
										}
										catch (Exception e)
										{
											string replymsg = e.Message;
											u.Log("WARNING : load cookie fails for " + m_siteurl + "!");
											u.Log(replymsg + "\n");
										}
									}
									if (splitpart.ToLower().Contains("nopageoverlap"))
										m_nopageoverlap = true;
									// Any part containing skip sets the overrule. For
									// skip=<skip>2,30</skip> the window is 2 hours and 30 minutes.
									// For skip=<skip>noskip</skip> only m_noskip is set, with the
									// 12 hour default.
									if (splitpart.ToLower().Contains("skip"))
									{
										m_noskip = false;
										m_skipoverrule = true;
										string[] skiparr = splitpart.Replace("skip=<skip>", "").Replace("</skip>", "").Split(',');
										try
										{
											// Anything other than exactly two comma-separated
											// values falls back to 12 hours and 0 minutes.
											if (skiparr.Length != 2)
											{
												m_hourskip = TimeSpan.FromHours(12);
												m_minuteskip = TimeSpan.FromMinutes(0);
												if (skiparr[0] == "noskip") m_noskip = true;
											}
											else
											{
												int skipval;
												// Each of the two values falls back to its own
												// default when it is not an integer.
												if (int.TryParse(skiparr[0], out skipval))
													m_hourskip = TimeSpan.FromHours(skipval);
												else m_hourskip = TimeSpan.FromHours(12);
												if (int.TryParse(skiparr[1], out skipval))
													m_minuteskip = TimeSpan.FromMinutes(skipval);
												else m_minuteskip = TimeSpan.FromMinutes(0);
											}
										}
										catch
										{
											m_noskip = true;
											m_hourskip = TimeSpan.FromHours(12);
											m_minuteskip = TimeSpan.FromMinutes(0);
										}
									}
									// Stored as raw text and read through Compression.
									if (splitpart.ToLower().Contains("compression="))
									{
										m_compression = splitpart.Split('=')[1];
									}

									// The bare word enables the flag.
									if (splitpart.ToLower().Contains("allowlastdayoverflow"))
									{
										m_allowlastdayoverflow = true;
									}
								}
								catch (Exception e) { status(e, "site"); }
							}
						}

						// parse headers and postdata for the start url's for days and mulitple pages (will be handled by grab class)
						char[] hst = { '|' };
						string[] tmpsplit;

						// The plain url_index line is the URL template. Modify lines go to the
						// operation list, and headers lines go to the accumulated header string.
						if (line.StartsWith("url_index"))
						{
							if (!line.StartsWith("url_index.modify") && !line.StartsWith("url_index.headers"))
								m_urlindex = splitline;
							else if (line.StartsWith("url_index.modify")) m_operations[m_operations.Count] = line;
							else if (line.StartsWith("url_index.headers"))
							{
								// For example a part POST_BACK becomes POST and sets the postback
								// flag. The "_back" removal applies to the whole accumulated
								// header string.
								foreach (string splitpart in splitline) headerpoststring += "|" + splitpart;
								if (headerpoststring.ToLower().Contains("post_back"))
								{
									m_urlindexpostback = true;
									headerpoststring = headerpoststring.Replace("_BACK", "").Replace("_back", "");
								}
								// The leading bar added per part leaves an empty first entry,
								// which RemoveEmptyEntries drops.
								m_urlindexheaders = headerpoststring.Split(hst, StringSplitOptions.RemoveEmptyEntries);
							}
						}
						// Weekday-based date formats can cap maxdays and maxpages by the number of
						// days left until a stop day. The cap only works if the site line with
						// maxdays= came earlier in the file.
						if (line.StartsWith("urldate.format"))
						{
							m_dateformat = splitline;
							switch (m_dateformat[0])
							{
								// Format weekdaynumber|start|N=last. DayOfWeek plus start, wrapped
								// past 6, is today's number. For example, on a Wednesday (3) with
								// start 1, today is 4, and last 6 gives 6 - 4 + 1 = 3 days.
								case "weekdaynumber":
									if (m_dateformat.Length == 3)
									{
										int lastday = int.Parse(m_dateformat[2].Split('=')[0]);
										int daynow = (int)DateTime.Today.DayOfWeek + int.Parse(m_dateformat[1]);
										if (daynow > 6) daynow -= 7;
										int offset = lastday - daynow + 1;
										if (m_maxdays > offset) m_maxdays = offset;
										if (m_maxpages > m_maxdays) m_maxpages = m_maxdays;
									}
									break;
								case "weekdayname":
									// Format weekdayname with names for Monday to Sunday in parts
									// 1 to 7 and name=last in part 8. The names are copied twice
									// into 14 slots so counting from today can wrap into the next
									// week.
									if (m_dateformat.Length == 9)
									{
										string stopday = m_dateformat[8].Split('=')[0];
										int weekdaynow = (int)DateTime.Today.DayOfWeek;
										if (weekdaynow == 0) weekdaynow = 7;
										string[] weekday = new string[14];
										for (int i = 1; i < 8; i++) weekday[i - 1] = m_dateformat[i];
										for (int i = 1; i < 8; i++) weekday[i + 6] = m_dateformat[i];
										int offset = 0;
										string tmpstr = "";
										// Counts days from today up to and including the stop day.
										// For example, on a Friday with the stop day Sunday, the
										// count is 3. A stop name that is not one of the seven
										// names runs past the 14 slots and throws out of the
										// constructor.
										while (tmpstr != stopday)
										{
											tmpstr = weekday[weekdaynow - 1 + offset];
											offset++;
										}
										if (m_maxdays > offset) m_maxdays = offset;
										if (m_maxpages > m_maxdays) m_maxpages = m_maxdays;
									}
									break;
							}
						}
						// Subpage format parts are only stored here; SubPage interprets them when
						// UrlBuilder asks for page 1.
						if (line.StartsWith("subpage.format")) m_pageformat = splitline;
						// Show and subdetail URLs follow the same three-way split as url_index,
						// each with its own header accumulator and postback flag.
						if (line.StartsWith("index_urlshow"))
						{
							if (!line.StartsWith("index_urlshow.modify") && !line.StartsWith("index_urlshow.headers"))
								m_indexurlshow = splitline;
							else if (line.StartsWith("index_urlshow.modify")) m_operations[m_operations.Count] = line;
							else if (line.StartsWith("index_urlshow.headers"))
							{
								foreach (string splitpart in splitline) indexurlshowheaderspoststring += "|" + splitpart;
								if (indexurlshowheaderspoststring.ToLower().Contains("post_back"))
								{
									m_indexurlpostback = true;
									indexurlshowheaderspoststring = indexurlshowheaderspoststring.Replace("_BACK", "").Replace("_back", "");
								}
								m_indexurlshowheaders = indexurlshowheaderspoststring.Split(hst, StringSplitOptions.RemoveEmptyEntries);
							}
						}
						if (line.StartsWith("index_urlsubdetail"))
						{
							if (!line.StartsWith("index_urlsubdetail.modify") && !line.StartsWith("index_urlsubdetail.headers"))
								m_indexurlsubdetail = splitline;
							else if (line.StartsWith("index_urlsubdetail.modify")) m_operations[m_operations.Count] = line;
							else if (line.StartsWith("index_urlsubdetail.headers"))
							{
								foreach (string splitpart in splitline)
									indexurlsubdetailheaderspoststring += "|" + splitpart;
								if (indexurlsubdetailheaderspoststring.ToLower().Contains("post_back"))
								{
									m_indexurlsubdetailpostback = true;
									indexurlsubdetailheaderspoststring = indexurlsubdetailheaderspoststring.Replace("_BACK", "").Replace("_back", "");
								}
								m_indexurlsubdetailheaders = indexurlsubdetailheaderspoststring.Split(hst, StringSplitOptions.RemoveEmptyEntries);
							}
						}
						// The channel logo line keeps its template, and its modify lines go to the
						// operation list.
						if (line.StartsWith("index_urlchannellogo"))
						{
							if (!line.StartsWith("index_urlchannellogo.modify")) m_indexurlchannellogo = splitline;
							else m_operations[m_operations.Count] = line;
						}
						// Single-value index elements: a later plain line replaces an earlier one,
						// and modify lines are appended to the operation list in file order.
						if (line.StartsWith("index_date"))
						{
							if (!line.StartsWith("index_date.modify")) m_indexdate = splitline;
							else m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_start"))
						{
							if (!line.StartsWith("index_start.modify")) m_indexstart = splitline;
							else m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_stop"))
						{
							if (!line.StartsWith("index_stop.modify")) m_indexstop = splitline;
							else m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_duration"))
						{
							if (!line.StartsWith("index_duration.modify")) m_indexduration = splitline;
							else m_operations[m_operations.Count] = line;
						}
						// The extra test keeps index_titleoriginal lines out of the title branch,
						// since they share its prefix.
						if (line.StartsWith("index_title") && !line.StartsWith("index_titleoriginal"))
						{
							if (!line.StartsWith("index_title.modify")) m_indextitle = splitline;
							else m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_titleoriginal"))
						{
							if (!line.StartsWith("index_titleoriginal.modify")) m_indextitleoriginal = splitline;
							else m_operations[m_operations.Count] = line;
						}

						// The variable element gets the same template or modify split as the other
						// single-value elements.
						if (line.StartsWith("index_variable_element"))
						{
							if (!line.StartsWith("index_variable_element.modify")) m_indexvariableelement = splitline;
							else m_operations[m_operations.Count] = line;
						}
						// From here on, .scrub lines accumulate into their element dictionary
						// under keys 0, 1, 2 in file order, and .modify lines join the shared
						// operation list.
						if (line.StartsWith("sort_by"))
						{
							if (line.StartsWith("sort_by.scrub"))
							{
								if (m_sort_by == null)
								{
									m_sort_by = new Dictionary<int, string[]>();
									m_sort_by[0] = splitline;
								}
								else m_sort_by[m_sort_by.Count] = splitline;
							}
							if (line.StartsWith("sort_by.modify")) m_operations[m_operations.Count] = line;
						}
						// The show split scrubs decide how the index page is cut into shows;
						// several scrub lines stack in order.
						if (line.StartsWith("index_showsplit"))
						{
							if (line.StartsWith("index_showsplit.scrub"))
							{
								if (m_indexshowsplit == null)
								{
									m_indexshowsplit = new Dictionary<int, string[]>();
									m_indexshowsplit[0] = splitline;
								}
								else m_indexshowsplit[m_indexshowsplit.Count] = splitline;
							}
							if (line.StartsWith("index_showsplit.modify")) m_operations[m_operations.Count] = line;
						}
						// index_subtitles lines also pass the outer prefix test, but the dotted
						// inner tests separate index_subtitle.scrub from index_subtitles.scrub.
						// The same holds for the other pairs of names where one is a prefix of the
						// other.
						if (line.StartsWith("index_subtitle"))
						{
							if (line.StartsWith("index_subtitle.scrub"))
							{
								if (m_indexsubtitle == null)
								{
									m_indexsubtitle = new Dictionary<int, string[]>();
									m_indexsubtitle[0] = splitline;
								}
								else m_indexsubtitle[m_indexsubtitle.Count] = splitline;
							}
							if (line.StartsWith("index_subtitle.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_description"))
						{
							if (line.StartsWith("index_description.scrub"))
							{
								if (m_indexdescription == null)
								{
									m_indexdescription = new Dictionary<int, string[]>();
									m_indexdescription[0] = splitline;
								}
								else m_indexdescription[m_indexdescription.Count] = splitline;
							}
							if (line.StartsWith("index_description.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_director"))
						{
							if (line.StartsWith("index_director.scrub"))
							{
								if (m_indexdirector == null)
								{
									m_indexdirector = new Dictionary<int, string[]>();
									m_indexdirector[0] = splitline;
								}
								else m_indexdirector[m_indexdirector.Count] = splitline;
							}
							if (line.StartsWith("index_director.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_actor"))
						{
							if (line.StartsWith("index_actor.scrub"))
							{
								if (m_indexactor == null)
								{
									m_indexactor = new Dictionary<int, string[]>();
									m_indexactor[0] = splitline;
								}
								else m_indexactor[m_indexactor.Count] = splitline;
							}
							if (line.StartsWith("index_actor.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_presenter"))
						{
							if (line.StartsWith("index_presenter.scrub"))
							{
								if (m_indexpresenter == null)
								{
									m_indexpresenter = new Dictionary<int, string[]>();
									m_indexpresenter[0] = splitline;
								}
								else m_indexpresenter[m_indexpresenter.Count] = splitline;
							}
							if (line.StartsWith("index_presenter.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_producer"))
						{
							if (line.StartsWith("index_producer.scrub"))
							{
								if (m_indexproducer == null)
								{
									m_indexproducer = new Dictionary<int, string[]>();
									m_indexproducer[0] = splitline;
								}
								else m_indexproducer[m_indexproducer.Count] = splitline;
							}
							if (line.StartsWith("index_producer.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_writer"))
						{
							if (line.StartsWith("index_writer.scrub"))
							{
								if (m_indexwriter == null)
								{
									m_indexwriter = new Dictionary<int, string[]>();
									m_indexwriter[0] = splitline;
								}
								else m_indexwriter[m_indexwriter.Count] = splitline;
							}
							if (line.StartsWith("index_writer.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_composer"))
						{
							if (line.StartsWith("index_composer.scrub"))
							{
								if (m_indexcomposer == null)
								{
									m_indexcomposer = new Dictionary<int, string[]>();
									m_indexcomposer[0] = splitline;
								}
								else m_indexcomposer[m_indexcomposer.Count] = splitline;
							}
							if (line.StartsWith("index_composer.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_commentator"))
						{
							if (line.StartsWith("index_commentator.scrub"))
							{
								if (m_indexcommentator == null)
								{
									m_indexcommentator = new Dictionary<int, string[]>();
									m_indexcommentator[0] = splitline;
								}
								else m_indexcommentator[m_indexcommentator.Count] = splitline;
							}
							if (line.StartsWith("index_commentator.modify")) m_operations[m_operations.Count] = line;
						}
						// The ratingicon exclusion keeps icon lines out of the rating dictionary.
						if (line.StartsWith("index_rating") && !line.StartsWith("index_ratingicon"))
						{
							if (line.StartsWith("index_rating.scrub"))
							{
								if (m_indexrating == null)
								{
									m_indexrating = new Dictionary<int, string[]>();
									m_indexrating[0] = splitline;
								}
								else m_indexrating[m_indexrating.Count] = splitline;
							}
							if (line.StartsWith("index_rating.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_ratingicon"))
						{
							if (line.StartsWith("index_ratingicon.scrub"))
							{
								if (m_indexratingicon == null)
								{
									m_indexratingicon = new Dictionary<int, string[]>();
									m_indexratingicon[0] = splitline;
								}
								else m_indexratingicon[m_indexratingicon.Count] = splitline;
							}
							if (line.StartsWith("index_ratingicon.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_category"))
						{
							if (line.StartsWith("index_category.scrub"))
							{
								if (m_indexcategory == null)
								{
									m_indexcategory = new Dictionary<int, string[]>();
									m_indexcategory[0] = splitline;
								}
								else m_indexcategory[m_indexcategory.Count] = splitline;
							}
							if (line.StartsWith("index_category.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_productiondate"))
						{
							if (line.StartsWith("index_productiondate.scrub"))
							{
								if (m_indexproductiondate == null)
								{
									m_indexproductiondate = new Dictionary<int, string[]>();
									m_indexproductiondate[0] = splitline;
								}
								else m_indexproductiondate[m_indexproductiondate.Count] = splitline;
							}
							if (line.StartsWith("index_productiondate.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_starrating"))
						{
							if (line.StartsWith("index_starrating.scrub"))
							{
								if (m_indexstarrating == null)
								{
									m_indexstarrating = new Dictionary<int, string[]>();
									m_indexstarrating[0] = splitline;
								}
								else m_indexstarrating[m_indexstarrating.Count] = splitline;
							}
							if (line.StartsWith("index_starrating.modify")) m_operations[m_operations.Count] = line;
						}
						// Lines named index_episode fill the episode-number dictionary.
						if (line.StartsWith("index_episode"))
						{
							if (line.StartsWith("index_episode.scrub"))
							{
								if (m_indexepisodenum == null)
								{
									m_indexepisodenum = new Dictionary<int, string[]>();
									m_indexepisodenum[0] = splitline;
								}
								else m_indexepisodenum[m_indexepisodenum.Count] = splitline;
							}
							if (line.StartsWith("index_episode.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_showicon"))
						{
							if (line.StartsWith("index_showicon.scrub"))
							{
								if (m_indexshowicon == null)
								{
									m_indexshowicon = new Dictionary<int, string[]>();
									m_indexshowicon[0] = splitline;
								}
								else m_indexshowicon[m_indexshowicon.Count] = splitline;
							}
							if (line.StartsWith("index_showicon.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_videoaspect"))
						{
							if (line.StartsWith("index_videoaspect.scrub"))
							{
								if (m_indexvideoaspect == null)
								{
									m_indexvideoaspect = new Dictionary<int, string[]>();
									m_indexvideoaspect[0] = splitline;
								}
								else m_indexvideoaspect[m_indexvideoaspect.Count] = splitline;
							}
							if (line.StartsWith("index_videoaspect.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_videoquality"))
						{
							if (line.StartsWith("index_videoquality.scrub"))
							{
								if (m_indexvideoquality == null)
								{
									m_indexvideoquality = new Dictionary<int, string[]>();
									m_indexvideoquality[0] = splitline;
								}
								else m_indexvideoquality[m_indexvideoquality.Count] = splitline;
							}
							if (line.StartsWith("index_videoquality.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_subtitles"))
						{
							if (line.StartsWith("index_subtitles.scrub"))
							{
								if (m_indexsubtitles == null)
								{
									m_indexsubtitles = new Dictionary<int, string[]>();
									m_indexsubtitles[0] = splitline;
								}
								else m_indexsubtitles[m_indexsubtitles.Count] = splitline;
							}
							if (line.StartsWith("index_subtitles.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_premiere"))
						{
							if (line.StartsWith("index_premiere.scrub"))
							{
								if (m_indexpremiere == null)
								{
									m_indexpremiere = new Dictionary<int, string[]>();
									m_indexpremiere[0] = splitline;
								}
								else m_indexpremiere[m_indexpremiere.Count] = splitline;
							}
							if (line.StartsWith("index_premiere.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_previousshown"))
						{
							if (line.StartsWith("index_previousshown.scrub"))
							{
								if (m_indexpreviousshown == null)
								{
									m_indexpreviousshown = new Dictionary<int, string[]>();
									m_indexpreviousshown[0] = splitline;
								}
								else m_indexpreviousshown[m_indexpreviousshown.Count] = splitline;
							}
							if (line.StartsWith("index_previousshown.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_temp_1"))
						{
							if (line.StartsWith("index_temp_1.scrub"))
							{
								if (m_indextemp_1 == null)
								{
									m_indextemp_1 = new Dictionary<int, string[]>();
									m_indextemp_1[0] = splitline;
								}
								else m_indextemp_1[m_indextemp_1.Count] = splitline;
							}
							if (line.StartsWith("index_temp_1.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_temp_2"))
						{
							if (line.StartsWith("index_temp_2.scrub"))
							{
								if (m_indextemp_2 == null)
								{
									m_indextemp_2 = new Dictionary<int, string[]>();
									m_indextemp_2[0] = splitline;
								}
								else m_indextemp_2[m_indextemp_2.Count] = splitline;
							}
							if (line.StartsWith("index_temp_2.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_temp_3"))
						{
							if (line.StartsWith("index_temp_3.scrub"))
							{
								if (m_indextemp_3 == null)
								{
									m_indextemp_3 = new Dictionary<int, string[]>();
									m_indextemp_3[0] = splitline;
								}
								else m_indextemp_3[m_indextemp_3.Count] = splitline;
							}
							if (line.StartsWith("index_temp_3.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_temp_4"))
						{
							if (line.StartsWith("index_temp_4.scrub"))
							{
								if (m_indextemp_4 == null)
								{
									m_indextemp_4 = new Dictionary<int, string[]>();
									m_indextemp_4[0] = splitline;
								}
								else m_indextemp_4[m_indextemp_4.Count] = splitline;
							}
							if (line.StartsWith("index_temp_4.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_temp_5"))
						{
							if (line.StartsWith("index_temp_5.scrub"))
							{
								if (m_indextemp_5 == null)
								{
									m_indextemp_5 = new Dictionary<int, string[]>();
									m_indextemp_5[0] = splitline;
								}
								else m_indextemp_5[m_indextemp_5.Count] = splitline;
							}
							if (line.StartsWith("index_temp_5.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("index_temp_6"))
						{
							if (line.StartsWith("index_temp_6.scrub"))
							{
								if (m_indextemp_6 == null)
								{
									m_indextemp_6 = new Dictionary<int, string[]>();
									m_indextemp_6[0] = splitline;
								}
								else m_indextemp_6[m_indextemp_6.Count] = splitline;
							}
							if (line.StartsWith("index_temp_6.modify")) m_operations[m_operations.Count] = line;
						}

						// Only the first scrub line is used. When its first part has alloc=(...),
						// that list replaces the channel allocation names, and the dictionary is
						// created but this line is not stored in it.
						if (line.StartsWith("index_site_channel"))
						{
							if (line.StartsWith("index_site_channel.scrub") && m_indexsitechannel == null)
							{
								m_indexsitechannel = new Dictionary<int, string[]>();
								// if alloc parameters are filled, adjust the channel allocators
								if (splitline[0].Contains("alloc="))
								{
									// For single(alloc=xmltv_id,channel_name), splitting on alloc=
									// and ")" leaves single( and xmltv_id,channel_name. The second
									// piece is split on commas.
									tmpsplit = splitline[0].Split(new string[] { "alloc=", ")" }, StringSplitOptions.RemoveEmptyEntries);
									m_indexsitechannelallocs = tmpsplit[1].Split(',');
								}
								else m_indexsitechannel[m_indexsitechannel.Count] = splitline;
							}
							if (line.StartsWith("index_site_channel.modify")) m_operations[m_operations.Count] = line;
						}
						// Same alloc handling as index_site_channel, applied to the site id
						// allocation names.
						if (line.StartsWith("index_site_id"))
						{
							if (line.StartsWith("index_site_id.scrub") && m_indexsiteid == null)
							{
								m_indexsiteid = new Dictionary<int, string[]>();
								// if alloc parameters are filled, adjust the siteid allocators
								if (splitline[0].Contains("alloc="))
								{
									tmpsplit = splitline[0].Split(new string[] { "alloc=", ")" }, StringSplitOptions.RemoveEmptyEntries);
									m_indexsiteidallocs = tmpsplit[1].Split(',');
								}
								else m_indexsiteid[m_indexsiteid.Count] = splitline;
							}
							if (line.StartsWith("index_site_id.modify")) m_operations[m_operations.Count] = line;
						}
						// Stop and duration lines are read at detail level; after parsing they
						// decide m_hasdetailstop.
						if (line.StartsWith("stop"))
						{
							if (!line.StartsWith("stop.modify")) m_stop = splitline;
							else m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("duration"))
						{
							if (!line.StartsWith("duration.modify")) m_duration = splitline;
							else m_operations[m_operations.Count] = line;
						}

						// The detail_ prefix is accepted for the template line. Its modify and
						// headers variants are only recognised without that prefix.
						if (line.StartsWith("urlsubdetail") || line.StartsWith("detail_urlsubdetail"))
						{
							if (!line.StartsWith("urlsubdetail.modify") && !line.StartsWith("urlsubdetail.headers"))
								m_urlsubdetail = splitline;
							else if (line.StartsWith("urlsubdetail.modify")) m_operations[m_operations.Count] = line;
							else if (line.StartsWith("urlsubdetail.headers"))
							{
								// These headers are appended to the same accumulator as the
								// index_urlsubdetail headers, so earlier index_urlsubdetail header
								// parts are included too. post_back is removed but no flag is set
								// here.
								foreach (string splitpart in splitline) indexurlsubdetailheaderspoststring += "|" + splitpart;
								if (indexurlsubdetailheaderspoststring.ToLower().Contains("post_back"))
								{
									indexurlsubdetailheaderspoststring = indexurlsubdetailheaderspoststring.Replace("_BACK", "").Replace("_back", "");
								}
								m_urlsubdetailheaders = indexurlsubdetailheaderspoststring.Split(hst, StringSplitOptions.RemoveEmptyEntries);
							}
						}
						// Detail elements accept both the plain and the detail_ prefixed name. Any
						// scrub clears IndexPageOnly.
						if (line.StartsWith("title") || line.StartsWith("detail_title"))
						{
							if (!line.StartsWith("titleoriginal") || !line.StartsWith("detail_titleoriginal"))
							{
								if (line.StartsWith("title.scrub") || line.StartsWith("detail_title.scrub"))
								{
									m_indexpageonly = false;
									if (m_title == null)
									{
										m_title = new Dictionary<int, string[]>();
										m_title[0] = splitline;
									}
									else m_title[m_title.Count] = splitline;
								}
								// Modify commands are stored under the plain name, so later code
								// sees a single form.
								if (line.StartsWith("title.modify") || line.StartsWith("detail_title.modify")) m_operations[m_operations.Count] = line.Replace("detail_title.modify", "title.modify");
							}
						}
						// Original title lines fill their own dictionary; the title branch above
						// also receives their prefix.
						if (line.StartsWith("titleoriginal") || line.StartsWith("detail_titleoriginal"))
						{
							if (line.StartsWith("titleoriginal.scrub") || line.StartsWith("detail_titleoriginal.scrub"))
							{
								m_indexpageonly = false;
								if (m_titleoriginal == null)
								{
									m_titleoriginal = new Dictionary<int, string[]>();
									m_titleoriginal[0] = splitline;
								}
								else m_titleoriginal[m_titleoriginal.Count] = splitline;
							}
							if (line.StartsWith("titleoriginal.modify") || line.StartsWith("detail_titleoriginal.modify")) m_operations[m_operations.Count] = line.Replace("detail_titleoriginal.modify", "titleoriginal.modify");
						}
						// Subtitles lines pass this prefix test too; the dotted checks route them
						// to their own dictionary.
						if (line.StartsWith("subtitle") || line.StartsWith("detail_subtitle"))
						{
							if (line.StartsWith("subtitle.scrub") || line.StartsWith("detail_subtitle.scrub"))
							{
								m_indexpageonly = false;
								if (m_subtitle == null)
								{
									m_subtitle = new Dictionary<int, string[]>();
									m_subtitle[0] = splitline;
								}
								else m_subtitle[m_subtitle.Count] = splitline;
							}
							if (line.StartsWith("subtitle.modify") || line.StartsWith("detail_subtitle.modify")) m_operations[m_operations.Count] = line.Replace("detail_subtitle.modify", "subtitle.modify");
						}
						if (line.StartsWith("description") || line.StartsWith("detail_description"))
						{
							if (line.StartsWith("description.scrub") || line.StartsWith("detail_description.scrub"))
							{
								m_indexpageonly = false;
								if (m_description == null)
								{
									m_description = new Dictionary<int, string[]>();
									m_description[0] = splitline;
								}
								else m_description[m_description.Count] = splitline;
							}
							if (line.StartsWith("description.modify") || line.StartsWith("detail_description.modify")) m_operations[m_operations.Count] = line.Replace("detail_description.modify", "description.modify");
						}
						if (line.StartsWith("director") || line.StartsWith("detail_director"))
						{
							if (line.StartsWith("director.scrub") || line.StartsWith("detail_director.scrub"))
							{
								m_indexpageonly = false;
								if (m_director == null)
								{
									m_director = new Dictionary<int, string[]>();
									m_director[0] = splitline;
								}
								else m_director[m_director.Count] = splitline;
							}
							if (line.StartsWith("director.modify") || line.StartsWith("detail_director.modify")) m_operations[m_operations.Count] = line.Replace("detail_director.modify", "director.modify");
						}
						if (line.StartsWith("actor") || line.StartsWith("detail_actor"))
						{
							if (line.StartsWith("actor.scrub") || line.StartsWith("detail_actor.scrub"))
							{
								m_indexpageonly = false;
								if (m_actor == null)
								{
									m_actor = new Dictionary<int, string[]>();
									m_actor[0] = splitline;
								}
								else m_actor[m_actor.Count] = splitline;
							}
							if (line.StartsWith("actor.modify") || line.StartsWith("detail_actor.modify")) m_operations[m_operations.Count] = line.Replace("detail_actor.modify", "actor.modify");
						}
						if (line.StartsWith("presenter") || line.StartsWith("detail_presenter"))
						{
							if (line.StartsWith("presenter.scrub") || line.StartsWith("detail_presenter.scrub"))
							{
								m_indexpageonly = false;
								if (m_presenter == null)
								{
									m_presenter = new Dictionary<int, string[]>();
									m_presenter[0] = splitline;
								}
								else m_presenter[m_presenter.Count] = splitline;
							}
							if (line.StartsWith("presenter.modify") || line.StartsWith("detail_presenter.modify")) m_operations[m_operations.Count] = line.Replace("detail_presenter.modify", "presenter.modify");
						}
						if (line.StartsWith("producer") || line.StartsWith("detail_producer"))
						{
							if (line.StartsWith("producer.scrub") || line.StartsWith("detail_producer.scrub"))
							{
								m_indexpageonly = false;
								if (m_producer == null)
								{
									m_producer = new Dictionary<int, string[]>();
									m_producer[0] = splitline;
								}
								else m_producer[m_producer.Count] = splitline;
							}
							if (line.StartsWith("producer.modify") || line.StartsWith("detail_producer.modify")) m_operations[m_operations.Count] = line.Replace("detail_producer.modify", "producer.modify");
						}
						if (line.StartsWith("writer") || line.StartsWith("detail_writer"))
						{
							if (line.StartsWith("writer.scrub") || line.StartsWith("detail_writer.scrub"))
							{
								m_indexpageonly = false;
								if (m_writer == null)
								{
									m_writer = new Dictionary<int, string[]>();
									m_writer[0] = splitline;
								}
								else m_writer[m_writer.Count] = splitline;
							}
							if (line.StartsWith("writer.modify") || line.StartsWith("detail_writer.modify")) m_operations[m_operations.Count] = line.Replace("detail_writer.modify", "writer.modify");
						}
						if (line.StartsWith("composer") || line.StartsWith("detail_composer"))
						{
							if (line.StartsWith("composer.scrub") || line.StartsWith("detail_composer.scrub"))
							{
								m_indexpageonly = false;
								if (m_composer == null)
								{
									m_composer = new Dictionary<int, string[]>();
									m_composer[0] = splitline;
								}
								else m_composer[m_composer.Count] = splitline;
							}
							if (line.StartsWith("composer.modify") || line.StartsWith("detail_composer.modify")) m_operations[m_operations.Count] = line.Replace("detail_composer.modify", "composer.modify");
						}
						if (line.StartsWith("commentator") || line.StartsWith("detail_commentator"))
						{
							if (line.StartsWith("commentator.scrub") || line.StartsWith("detail_commentator.scrub"))
							{
								m_indexpageonly = false;
								if (m_commentator == null)
								{
									m_commentator = new Dictionary<int, string[]>();
									m_commentator[0] = splitline;
								}
								else m_commentator[m_commentator.Count] = splitline;
							}
							if (line.StartsWith("commentator.modify") || line.StartsWith("detail_commentator.modify")) m_operations[m_operations.Count] = line.Replace("detail_commentator.modify", "commentator.modify");
						}
						// Rating icon lines pass this prefix test too; the dotted .scrub and
						// .modify checks keep them out of the rating dictionary.
						if (line.StartsWith("rating") || line.StartsWith("detail_rating"))
						{
							if (!line.StartsWith("ratingicon") || !line.StartsWith("detail_ratingicon"))
							{
								if (line.StartsWith("rating.scrub") || line.StartsWith("detail_rating.scrub"))
								{
									m_indexpageonly = false;
									if (m_rating == null)
									{
										m_rating = new Dictionary<int, string[]>();
										m_rating[0] = splitline;
									}
									else m_rating[m_rating.Count] = splitline;
								}
								if (line.StartsWith("rating.modify") || line.StartsWith("detail_rating.modify")) m_operations[m_operations.Count] = line.Replace("detail_rating.modify", "rating.modify");
							}
						}
						// Rating icon scrubs have their own dictionary and clear IndexPageOnly
						// like the other detail scrubs.
						if (line.StartsWith("ratingicon") || line.StartsWith("detail_ratingicon"))
						{
							if (line.StartsWith("ratingicon.scrub") || line.StartsWith("detail_ratingicon.scrub"))
							{
								m_indexpageonly = false;
								if (m_ratingicon == null)
								{
									m_ratingicon = new Dictionary<int, string[]>();
									m_ratingicon[0] = splitline;
								}
								else m_ratingicon[m_ratingicon.Count] = splitline;
							}
							if (line.StartsWith("ratingicon.modify") || line.StartsWith("detail_ratingicon.modify")) m_operations[m_operations.Count] = line.Replace("detail_ratingicon.modify", "ratingicon.modify");
						}
						if (line.StartsWith("category") || line.StartsWith("detail_category"))
						{
							if (line.StartsWith("category.scrub") || line.StartsWith("detail_category.scrub"))
							{
								m_indexpageonly = false;
								if (m_category == null)
								{
									m_category = new Dictionary<int, string[]>();
									m_category[0] = splitline;
								}
								else m_category[m_category.Count] = splitline;
							}
							if (line.StartsWith("category.modify") || line.StartsWith("detail_category.modify")) m_operations[m_operations.Count] = line.Replace("detail_category.modify", "category.modify");
						}
						if (line.StartsWith("productiondate") || line.StartsWith("detail_productiondate"))
						{
							if (line.StartsWith("productiondate.scrub") || line.StartsWith("detail_productiondate.scrub"))
							{
								m_indexpageonly = false;
								if (m_productiondate == null)
								{
									m_productiondate = new Dictionary<int, string[]>();
									m_productiondate[0] = splitline;
								}
								else m_productiondate[m_productiondate.Count] = splitline;
							}
							if (line.StartsWith("productiondate.modify") || line.StartsWith("detail_productiondate.modify")) m_operations[m_operations.Count] = line.Replace("detail_productiondate.modify", "productiondate.modify");
						}
						if (line.StartsWith("starrating") || line.StartsWith("detail_starrating"))
						{
							if (line.StartsWith("starrating.scrub") || line.StartsWith("detail_starrating.scrub"))
							{
								m_indexpageonly = false;
								if (m_starrating == null)
								{
									m_starrating = new Dictionary<int, string[]>();
									m_starrating[0] = splitline;
								}
								else m_starrating[m_starrating.Count] = splitline;
							}
							if (line.StartsWith("starrating.modify") || line.StartsWith("detail_starrating.modify")) m_operations[m_operations.Count] = line.Replace("detail_starrating.modify", "starrating.modify");
						}
						if (line.StartsWith("episode") || line.StartsWith("detail_episode"))
						{
							if (line.StartsWith("episode.scrub") || line.StartsWith("detail_episode.scrub"))
							{
								m_indexpageonly = false;
								if (m_episodenum == null)
								{
									m_episodenum = new Dictionary<int, string[]>();
									m_episodenum[0] = splitline;
								}
								else m_episodenum[m_episodenum.Count] = splitline;
							}
							if (line.StartsWith("episode.modify") || line.StartsWith("detail_episode.modify")) m_operations[m_operations.Count] = line.Replace("detail_episode.modify", "episode.modify");
						}
						// Unlike the other detail elements, a showicon scrub does not clear
						// IndexPageOnly.
						if (line.StartsWith("showicon") || line.StartsWith("detail_showicon"))
						{
							if (line.StartsWith("showicon.scrub") || line.StartsWith("detail_showicon.scrub"))
							{
								if (m_showicon == null)
								{
									m_showicon = new Dictionary<int, string[]>();
									m_showicon[0] = splitline;
								}
								else m_showicon[m_showicon.Count] = splitline;
							}
							if (line.StartsWith("showicon.modify") || line.StartsWith("detail_showicon.modify")) m_operations[m_operations.Count] = line.Replace("detail_showicon.modify", "showicon.modify");
						}
						// The remaining detail elements follow the same pattern: stack the scrubs,
						// clear IndexPageOnly and normalise modify names.
						if (line.StartsWith("videoaspect") || line.StartsWith("detail_videoaspect"))
						{
							if (line.StartsWith("videoaspect.scrub") || line.StartsWith("detail_videoaspect.scrub"))
							{
								m_indexpageonly = false;
								if (m_videoaspect == null)
								{
									m_videoaspect = new Dictionary<int, string[]>();
									m_videoaspect[0] = splitline;
								}
								else m_videoaspect[m_videoaspect.Count] = splitline;
							}
							if (line.StartsWith("videoaspect.modify") || line.StartsWith("detail_videoaspect.modify")) m_operations[m_operations.Count] = line.Replace("detail_videoaspect.modify", "videoaspect.modify");
						}
						if (line.StartsWith("videoquality") || line.StartsWith("detail_videoquality"))
						{
							if (line.StartsWith("videoquality.scrub") || line.StartsWith("detail_videoquality.scrub"))
							{
								m_indexpageonly = false;
								if (m_videoquality == null)
								{
									m_videoquality = new Dictionary<int, string[]>();
									m_videoquality[0] = splitline;
								}
								else m_videoquality[m_videoquality.Count] = splitline;
							}
							if (line.StartsWith("videoquality.modify") || line.StartsWith("detail_videoquality.modify")) m_operations[m_operations.Count] = line.Replace("detail_videoquality.modify", "videoquality.modify");
						}
						if (line.StartsWith("subtitles") || line.StartsWith("detail_subtitles"))
						{
							if (line.StartsWith("subtitles.scrub") || line.StartsWith("detail_subtitles.scrub"))
							{
								m_indexpageonly = false;
								if (m_subtitles == null)
								{
									m_subtitles = new Dictionary<int, string[]>();
									m_subtitles[0] = splitline;
								}
								else m_subtitles[m_subtitles.Count] = splitline;
							}
							if (line.StartsWith("subtitles.modify") || line.StartsWith("detail_subtitles.modify")) m_operations[m_operations.Count] = line.Replace("detail_subtitles.modify", "subtitles.modify");
						}
						if (line.StartsWith("premiere") || line.StartsWith("detail_premiere"))
						{
							if (line.StartsWith("premiere.scrub") || line.StartsWith("detail_premiere.scrub"))
							{
								m_indexpageonly = false;
								if (m_premiere == null)
								{
									m_premiere = new Dictionary<int, string[]>();
									m_premiere[0] = splitline;
								}
								else m_premiere[m_premiere.Count] = splitline;
							}
							if (line.StartsWith("premiere.modify") || line.StartsWith("detail_premiere.modify")) m_operations[m_operations.Count] = line.Replace("detail_premiere.modify", "premiere.modify");
						}
						if (line.StartsWith("previousshown") || line.StartsWith("detail_previousshown"))
						{
							if (line.StartsWith("previousshown.scrub") || line.StartsWith("detail_previousshown.scrub"))
							{
								m_indexpageonly = false;
								if (m_previousshown == null)
								{
									m_previousshown = new Dictionary<int, string[]>();
									m_previousshown[0] = splitline;
								}
								else m_previousshown[m_previousshown.Count] = splitline;
							}
							if (line.StartsWith("previousshown.modify") || line.StartsWith("detail_previousshown.modify")) m_operations[m_operations.Count] = line.Replace("detail_previousshown.modify", "previousshown.modify");
						}
						if (line.StartsWith("temp_1") || line.StartsWith("detail_temp_1"))
						{
							if (line.StartsWith("temp_1.scrub") || line.StartsWith("detail_temp_1.scrub"))
							{
								m_indexpageonly = false;
								if (m_temp_1 == null)
								{
									m_temp_1 = new Dictionary<int, string[]>();
									m_temp_1[0] = splitline;
								}
								else m_temp_1[m_temp_1.Count] = splitline;
							}
							if (line.StartsWith("temp_1.modify") || line.StartsWith("detail_temp_1.modify")) m_operations[m_operations.Count] = line.Replace("detail_temp_1.modify", "temp_1.modify");
						}
						if (line.StartsWith("temp_2") || line.StartsWith("detail_temp_2"))
						{
							if (line.StartsWith("temp_2.scrub") || line.StartsWith("detail_temp_2.scrub"))
							{
								m_indexpageonly = false;
								if (m_temp_2 == null)
								{
									m_temp_2 = new Dictionary<int, string[]>();
									m_temp_2[0] = splitline;
								}
								else m_temp_2[m_temp_2.Count] = splitline;
							}
							if (line.StartsWith("temp_2.modify") || line.StartsWith("detail_temp_2.modify")) m_operations[m_operations.Count] = line.Replace("detail_temp_2.modify", "temp_2.modify");
						}
						if (line.StartsWith("temp_3") || line.StartsWith("detail_temp_3"))
						{
							if (line.StartsWith("temp_3.scrub") || line.StartsWith("detail_temp_3.scrub"))
							{
								m_indexpageonly = false;
								if (m_temp_3 == null)
								{
									m_temp_3 = new Dictionary<int, string[]>();
									m_temp_3[0] = splitline;
								}
								else m_temp_3[m_temp_3.Count] = splitline;
							}
							if (line.StartsWith("temp_3.modify") || line.StartsWith("detail_temp_3.modify")) m_operations[m_operations.Count] = line.Replace("detail_temp_3.modify", "temp_3.modify");
						}
						if (line.StartsWith("temp_4") || line.StartsWith("detail_temp_4"))
						{
							if (line.StartsWith("temp_4.scrub") || line.StartsWith("detail_temp_4.scrub"))
							{
								m_indexpageonly = false;
								if (m_temp_4 == null)
								{
									m_temp_4 = new Dictionary<int, string[]>();
									m_temp_4[0] = splitline;
								}
								else m_temp_4[m_temp_4.Count] = splitline;
							}
							if (line.StartsWith("temp_4.modify") || line.StartsWith("detail_temp_4.modify")) m_operations[m_operations.Count] = line.Replace("detail_temp_4.modify", "temp_4.modify");
						}
						if (line.StartsWith("temp_5") || line.StartsWith("detail_temp_5"))
						{
							if (line.StartsWith("temp_5.scrub") || line.StartsWith("detail_temp_5.scrub"))
							{
								m_indexpageonly = false;
								if (m_temp_5 == null)
								{
									m_temp_5 = new Dictionary<int, string[]>();
									m_temp_5[0] = splitline;
								}
								else m_temp_5[m_temp_5.Count] = splitline;
							}
							if (line.StartsWith("temp_5.modify") || line.StartsWith("detail_temp_5.modify")) m_operations[m_operations.Count] = line.Replace("detail_temp_5.modify", "temp_5.modify");
						}
						if (line.StartsWith("temp_6") || line.StartsWith("detail_temp_6"))
						{
							if (line.StartsWith("temp_6.scrub") || line.StartsWith("detail_temp_6.scrub"))
							{
								m_indexpageonly = false;
								if (m_temp_6 == null)
								{
									m_temp_6 = new Dictionary<int, string[]>();
									m_temp_6[0] = splitline;
								}
								else m_temp_6[m_temp_6.Count] = splitline;
							}
							if (line.StartsWith("temp_6.modify") || line.StartsWith("detail_temp_6.modify")) m_operations[m_operations.Count] = line.Replace("detail_temp_6.modify", "temp_6.modify");
						}

						// posible subdetail entries : subdetail_title, subdetail_titleoriginal, subdetail_subtitle, subdetail_description, subdetail_director
						// subdetail_actor, subdetail_presenter, subdetail_producer, subdetail_writer, subdetail_composer, subdetail_commentator, subdetail_rating
						// ubdetail_ratingicon, subdetail_category, subdetail_productiondate, subdetail_starrating, subdetail_episode, subdetail_showicon
						// subdetail_videoaspect, subdetail_videoquality, subdetail_subtitles, subdetail_premiere, subdetail_previousshown, 
						// subdetail_temp_1, subdetail_temp_2, subdetail_temp_3, subdetail_temp_4, subdetail_temp_5, subdetail_temp_6
						if (line.StartsWith("subdetail_title") && !line.StartsWith("subdetail_titleoriginal"))
						{
							// Subdetail scrubs clear IndexPageOnly like detail scrubs. Their
							// modify lines are stored verbatim, with no name rewriting.
							if (line.StartsWith("subdetail_title.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailtitle == null)
								{
									m_subdetailtitle = new Dictionary<int, string[]>();
									m_subdetailtitle[0] = splitline;
								}
								else m_subdetailtitle[m_subdetailtitle.Count] = splitline;
							}
							if (line.StartsWith("subdetail_title.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_titleoriginal"))
						{
							if (line.StartsWith("subdetail_titleoriginal.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailtitleoriginal == null)
								{
									m_subdetailtitleoriginal = new Dictionary<int, string[]>();
									m_subdetailtitleoriginal[0] = splitline;
								}
								else m_subdetailtitleoriginal[m_subdetailtitleoriginal.Count] = splitline;
							}
							if (line.StartsWith("subdetail_titleoriginal.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_subtitle"))
						{
							if (line.StartsWith("subdetail_subtitle.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailsubtitle == null)
								{
									m_subdetailsubtitle = new Dictionary<int, string[]>();
									m_subdetailsubtitle[0] = splitline;
								}
								else m_subdetailsubtitle[m_subdetailsubtitle.Count] = splitline;
							}
							if (line.StartsWith("subdetail_subtitle.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_description"))
						{
							if (line.StartsWith("subdetail_description.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetaildescription == null)
								{
									m_subdetaildescription = new Dictionary<int, string[]>();
									m_subdetaildescription[0] = splitline;
								}
								else m_subdetaildescription[m_subdetaildescription.Count] = splitline;
							}
							if (line.StartsWith("subdetail_description.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_director"))
						{
							if (line.StartsWith("subdetail_director.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetaildirector == null)
								{
									m_subdetaildirector = new Dictionary<int, string[]>();
									m_subdetaildirector[0] = splitline;
								}
								else m_subdetaildirector[m_subdetaildirector.Count] = splitline;
							}
							if (line.StartsWith("subdetail_director.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_actor"))
						{
							if (line.StartsWith("subdetail_actor.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailactor == null)
								{
									m_subdetailactor = new Dictionary<int, string[]>();
									m_subdetailactor[0] = splitline;
								}
								else m_subdetailactor[m_subdetailactor.Count] = splitline;
							}
							if (line.StartsWith("subdetail_actor.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_presenter"))
						{
							if (line.StartsWith("subdetail_presenter.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailpresenter == null)
								{
									m_subdetailpresenter = new Dictionary<int, string[]>();
									m_subdetailpresenter[0] = splitline;
								}
								else m_subdetailpresenter[m_subdetailpresenter.Count] = splitline;
							}
							if (line.StartsWith("subdetail_presenter.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_producer"))
						{
							if (line.StartsWith("subdetail_producer.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailproducer == null)
								{
									m_subdetailproducer = new Dictionary<int, string[]>();
									m_subdetailproducer[0] = splitline;
								}
								else m_subdetailproducer[m_subdetailproducer.Count] = splitline;
							}
							if (line.StartsWith("subdetail_producer.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_writer"))
						{
							if (line.StartsWith("subdetail_writer.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailwriter == null)
								{
									m_subdetailwriter = new Dictionary<int, string[]>();
									m_subdetailwriter[0] = splitline;
								}
								else m_subdetailwriter[m_subdetailwriter.Count] = splitline;
							}
							if (line.StartsWith("subdetail_writer.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_composer"))
						{
							if (line.StartsWith("subdetail_composer.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailcomposer == null)
								{
									m_subdetailcomposer = new Dictionary<int, string[]>();
									m_subdetailcomposer[0] = splitline;
								}
								else m_subdetailcomposer[m_subdetailcomposer.Count] = splitline;
							}
							if (line.StartsWith("subdetail_composer.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_commentator"))
						{
							if (line.StartsWith("subdetail_commentator.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailcommentator == null)
								{
									m_subdetailcommentator = new Dictionary<int, string[]>();
									m_subdetailcommentator[0] = splitline;
								}
								else m_subdetailcommentator[m_subdetailcommentator.Count] = splitline;
							}
							if (line.StartsWith("subdetail_commentator.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_rating") && !line.StartsWith("subdetail_ratingicon"))
						{
							if (line.StartsWith("subdetail_rating.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailrating == null)
								{
									m_subdetailrating = new Dictionary<int, string[]>();
									m_subdetailrating[0] = splitline;
								}
								else m_subdetailrating[m_subdetailrating.Count] = splitline;
							}
							if (line.StartsWith("subdetail_rating.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_ratingicon"))
						{
							if (line.StartsWith("subdetail_ratingicon.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailratingicon == null)
								{
									m_subdetailratingicon = new Dictionary<int, string[]>();
									m_subdetailratingicon[0] = splitline;
								}
								else m_subdetailratingicon[m_subdetailratingicon.Count] = splitline;
							}
							if (line.StartsWith("subdetail_ratingicon.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_category"))
						{
							if (line.StartsWith("subdetail_category.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailcategory == null)
								{
									m_subdetailcategory = new Dictionary<int, string[]>();
									m_subdetailcategory[0] = splitline;
								}
								else m_subdetailcategory[m_subdetailcategory.Count] = splitline;
							}
							if (line.StartsWith("subdetail_category.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_productiondate"))
						{
							if (line.StartsWith("subdetail_productiondate.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailproductiondate == null)
								{
									m_subdetailproductiondate = new Dictionary<int, string[]>();
									m_subdetailproductiondate[0] = splitline;
								}
								else m_subdetailproductiondate[m_subdetailproductiondate.Count] = splitline;
							}
							if (line.StartsWith("subdetail_productiondate.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_starrating"))
						{
							if (line.StartsWith("subdetail_starrating.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailstarrating == null)
								{
									m_subdetailstarrating = new Dictionary<int, string[]>();
									m_subdetailstarrating[0] = splitline;
								}
								else m_subdetailstarrating[m_subdetailstarrating.Count] = splitline;
							}
							if (line.StartsWith("subdetail_starrating.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_episode"))
						{
							if (line.StartsWith("subdetail_episode.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailepisodenum == null)
								{
									m_subdetailepisodenum = new Dictionary<int, string[]>();
									m_subdetailepisodenum[0] = splitline;
								}
								else m_subdetailepisodenum[m_subdetailepisodenum.Count] = splitline;
							}
							if (line.StartsWith("subdetail_episode.modify")) m_operations[m_operations.Count] = line;
						}
						// As at detail level, a subdetail showicon scrub leaves IndexPageOnly
						// unchanged.
						if (line.StartsWith("subdetail_showicon"))
						{
							if (line.StartsWith("subdetail_showicon.scrub"))
							{
								if (m_subdetailshowicon == null)
								{
									m_subdetailshowicon = new Dictionary<int, string[]>();
									m_subdetailshowicon[0] = splitline;
								}
								else m_subdetailshowicon[m_subdetailshowicon.Count] = splitline;
							}
							if (line.StartsWith("subdetail_showicon.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_videoaspect"))
						{
							if (line.StartsWith("subdetail_videoaspect.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailvideoaspect == null)
								{
									m_subdetailvideoaspect = new Dictionary<int, string[]>();
									m_subdetailvideoaspect[0] = splitline;
								}
								else m_subdetailvideoaspect[m_subdetailvideoaspect.Count] = splitline;
							}
							if (line.StartsWith("subdetail_videoaspect.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_videoquality"))
						{
							if (line.StartsWith("subdetail_videoquality.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailvideoquality == null)
								{
									m_subdetailvideoquality = new Dictionary<int, string[]>();
									m_subdetailvideoquality[0] = splitline;
								}
								else m_subdetailvideoquality[m_subdetailvideoquality.Count] = splitline;
							}
							if (line.StartsWith("subdetail_videoquality.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_subtitles"))
						{
							if (line.StartsWith("subdetail_subtitles.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailsubtitles == null)
								{
									m_subdetailsubtitles = new Dictionary<int, string[]>();
									m_subdetailsubtitles[0] = splitline;
								}
								else m_subdetailsubtitles[m_subdetailsubtitles.Count] = splitline;
							}
							if (line.StartsWith("subdetail_subtitles.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_premiere"))
						{
							if (line.StartsWith("subdetail_premiere.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailpremiere == null)
								{
									m_subdetailpremiere = new Dictionary<int, string[]>();
									m_subdetailpremiere[0] = splitline;
								}
								else m_subdetailpremiere[m_subdetailpremiere.Count] = splitline;
							}
							if (line.StartsWith("subdetail_premiere.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_previousshown"))
						{
							if (line.StartsWith("subdetail_previousshown.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailpreviousshown == null)
								{
									m_subdetailpreviousshown = new Dictionary<int, string[]>();
									m_subdetailpreviousshown[0] = splitline;
								}
								else m_subdetailpreviousshown[m_subdetailpreviousshown.Count] = splitline;
							}
							if (line.StartsWith("subdetail_previousshown.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_temp_1"))
						{
							if (line.StartsWith("subdetail_temp_1.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailtemp_1 == null)
								{
									m_subdetailtemp_1 = new Dictionary<int, string[]>();
									m_subdetailtemp_1[0] = splitline;
								}
								else m_subdetailtemp_1[m_subdetailtemp_1.Count] = splitline;
							}
							if (line.StartsWith("subdetail_temp_1.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_temp_2"))
						{
							if (line.StartsWith("subdetail_temp_2.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailtemp_2 == null)
								{
									m_subdetailtemp_2 = new Dictionary<int, string[]>();
									m_subdetailtemp_2[0] = splitline;
								}
								else m_subdetailtemp_2[m_subdetailtemp_2.Count] = splitline;
							}
							if (line.StartsWith("subdetail_temp_2.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_temp_3"))
						{
							if (line.StartsWith("subdetail_temp_3.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailtemp_3 == null)
								{
									m_subdetailtemp_3 = new Dictionary<int, string[]>();
									m_subdetailtemp_3[0] = splitline;
								}
								else m_subdetailtemp_3[m_subdetailtemp_3.Count] = splitline;
							}
							if (line.StartsWith("subdetail_temp_3.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_temp_4"))
						{
							if (line.StartsWith("subdetail_temp_4.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailtemp_4 == null)
								{
									m_subdetailtemp_4 = new Dictionary<int, string[]>();
									m_subdetailtemp_4[0] = splitline;
								}
								else m_subdetailtemp_4[m_subdetailtemp_4.Count] = splitline;
							}
							if (line.StartsWith("subdetail_temp_4.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_temp_5"))
						{
							if (line.StartsWith("subdetail_temp_5.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailtemp_5 == null)
								{
									m_subdetailtemp_5 = new Dictionary<int, string[]>();
									m_subdetailtemp_5[0] = splitline;
								}
								else m_subdetailtemp_5[m_subdetailtemp_5.Count] = splitline;
							}
							if (line.StartsWith("subdetail_temp_5.modify")) m_operations[m_operations.Count] = line;
						}
						if (line.StartsWith("subdetail_temp_6"))
						{
							if (line.StartsWith("subdetail_temp_6.scrub"))
							{
								m_indexpageonly = false;
								if (m_subdetailtemp_6 == null)
								{
									m_subdetailtemp_6 = new Dictionary<int, string[]>();
									m_subdetailtemp_6[0] = splitline;
								}
								else m_subdetailtemp_6[m_subdetailtemp_6.Count] = splitline;
							}
							if (line.StartsWith("subdetail_temp_6.modify")) m_operations[m_operations.Count] = line;
						}

						// Loop headers go into the operation list in place. A trailing |end means
						// the count is worked out later by CalcLoopEnd.
						if (line.StartsWith("loop"))
						{
							m_operations[m_operations.Count] = line;
							if (line.EndsWith("|end")) poploop = true;
						}
						// The end_loop marker is kept for now so CalcLoopEnd can find where a loop
						// ends; it is removed at the end of the constructor.
						if (line.StartsWith("end_loop"))
						{
							m_operations[m_operations.Count] = line;
						}
						// This prefix also matches scope.range lines, which are what AddScope
						// expands.
						if (line.StartsWith("scope"))
						{
							m_operations[m_operations.Count] = line;
							dscope = true;
						}
						// The end_scope marker tells AddScope where an open-ended range stops.
						if (line.StartsWith("end_scope"))
						{
							m_operations[m_operations.Count] = line;
						}
					}
				}
			}

			// set the global timezone
			ZoneTimes();

			// if stop or duration is found, and we need to check one level deeper, set the hasdetailstop boolean
			if (m_stop != null || m_duration != null)
			{
				// A detail stop only counts when there is a show URL to fetch details from.
				if (m_indexurlshow != null) m_hasdetailstop = true;
			}

			// add scope parameters to operations
			if (dscope) AddScope(ini_file, u);

			// calculate all loop end points
			if (poploop) CalcLoopEnd(m_operations, ini_file, u);

			// validate scope settings
			VerifyIni("scope", ini_file, u);

			// convert all ini commands that where proposed up to source code function calls
			m_operations = ConvertIniCommands(m_operations, u);

			// remove all commands that occur after an 'end' operator to avoid endless loops because of parsing errors
			Dictionary<int, string> tmp = m_operations;
			// The end_ markers and scope.range lines are needed until here, because AddScope and
			// CalcLoopEnd find range ends through them, so removing them must stay the last step.
			// Rebuilding the dictionary also renumbers keys 0..n-1 without gaps.
			m_operations = new Dictionary<int, string>();
			{
				int i = 0;
				foreach (string o in tmp.Values)
				{
					// Removes end_loop and end_scope, and any other command beginning with end_,
					// plus scope.range lines.
					if (!o.StartsWith("end_") && !o.StartsWith("scope.range"))
					{
						m_operations.Add(i, o);
						i++;
					}
				}
			}
		}
		#endregion constructors

		#region handle timezones
		/// <summary>
		/// Derives the DST flag, the DST addition and the three offset strings from m_zone at the
		/// current moment. It runs after the ini loop so a timezone= override is already in m_zone.
		/// </summary>
		private void ZoneTimes()
		{
			// Cutover moments within the next 365 days; none means the zone is handled as having
			// no DST.
			List<DateTime> dsts = m_zone.GetCutoverWindows(m_zone.Now, m_zone.Now.Add(TimeSpan.FromDays(365)));
			// GetUtcOffset is used below as the offset without DST, and GetOffset as the offset
			// including it.
			TimeSpan utcOffsetNow = m_zone.GetUtcOffset(m_zone.Now);
			TimeSpan ttcOffsetNow = m_zone.GetOffset(m_zone.Now);
			// determine whether the zone is currently in daylight saving time
			m_dst = m_zone.IsDst(m_zone.Now);
			// determine the DST addition associated with this zone
			if (dsts.Count != 0)
			{
				// In DST, the addition is the difference of the two offsets now. For example
				// +02:00 minus +01:00 gives one hour.
				if (m_dst)
				{
					m_dstaddition = ttcOffsetNow - utcOffsetNow;
				}
				else
				{
					// Outside DST, the DST offset one day after the first upcoming cutover is
					// used.
					var zoneoffsets = m_zone.GetOffsets(dsts[0].AddDays(1));
					m_dstaddition =  zoneoffsets.DstOffset;
				}
			}
			else // DST not defined!!
			{
				m_dstaddition = TimeSpan.FromSeconds(0);
			}
			// the utc offset vars are for log and xml overruling of timezone
			m_timeoffsetutc = ttcOffsetNow.ToString(@"hhmm");
			// The hhmm format drops the sign, so it is added back with a leading space. For
			// example +02:00 becomes " +0200".
			if (ttcOffsetNow < TimeSpan.Zero)
				m_timeoffsetutc = " -" + m_timeoffsetutc;
			else m_timeoffsetutc = " +" + m_timeoffsetutc;

			// The standard offset string uses the offset without DST.
			m_timeoffsetstd = utcOffsetNow.ToString(@"hhmm");
			if (utcOffsetNow < TimeSpan.Zero)
				m_timeoffsetstd = " -" + m_timeoffsetstd;
			else m_timeoffsetstd = " +" + m_timeoffsetstd;

			// determine the corresponding zone and daytime timeoffsets to be used in XMLtv output element "timezone"
			if (dsts.Count != 0)
			{
				// The DST string is the standard offset plus the addition. For example +01:00 plus
				// 1 hour gives " +0200".
				m_timeoffsetdst = (utcOffsetNow + m_dstaddition).ToString(@"hhmm");
				if (utcOffsetNow + m_dstaddition < TimeSpan.Zero)
					m_timeoffsetdst = " -" + m_timeoffsetdst;
				else m_timeoffsetdst = " +" + m_timeoffsetdst;
			}
			else
			{	// if there is no daylight saving, then use standard time-offset
				// Without cutovers, the DST string is the same as the standard one.
				m_timeoffsetdst = m_timeoffsetstd;
			}

			// save offset for later use
			m_offset = ttcOffsetNow.Negate();
		}
		#endregion handle timezones

		#region handle ini commands
		/// <summary>
		/// Rewrites every clear command into a remove command with type=element and a trailing |0.
		/// The list is walked by integer key, so keys must be 0..n-1.
		/// </summary>
		public Dictionary<int, string> ConvertIniCommands(Dictionary<int, string> ops, Utils u)
		{
			for (int i = 0; i < ops.Keys.Count; i++)
			{
				string op = ops[i];

				// A clear without arguments is treated as clearing the element.
				if (op.Contains("{clear"))		// element is assumed if none are set
				{
					op = op.Replace("{clear", "{remove");
					// With arguments, type=element goes in before the last ")". For example
					// remove("x") becomes remove("x" type=element)|0. Without arguments, remove
					// becomes remove(type=element)|0.
					if(op.Contains("(")) op = op.Insert(op.LastIndexOf(")")," type=element") + "|0";
					else op = op + "(type=element)|0";		// no parms, then just add type=..
					ops[i] = op;
				}
			}
			return ops;
		}

		/// <summary>
		/// Checks settings of the given kind; only "scope" is handled. An invalid scope value is
		/// only logged, and the command is left as it is.
		/// </summary>
		private void VerifyIni(string what, string ini_file, Utils u)
		{
			int i;
			string cmd;
			switch (what)
			{
				case "scope":
					for (i = 0; i < m_operations.Keys.Count; i++)
					{
						cmd = m_operations[i];
						// Only commands that carry an explicit scope= value are checked.
						if (cmd.Contains("scope="))
						{
							// Padding ")" with a space lets the next space end the scope value
							// even when it is the last argument.
							string s = cmd.Replace(")", " )");
							int scopestart = s.IndexOf("scope=");
							// For replace(scope=showdetails)|... the extracted value is
							// showdetails.
							s = s.Substring(scopestart, s.IndexOf(" ", scopestart) - scopestart).Split('=')[1];
							if (s != "urlindex" & s != "datelogo" & s != "splitindex" & s != "indexshowdetails" & s != "showdetails" & s != "showsubdetails" & s != "channellist" & s!="postback") 
							{
								u.Log("\nWARNING : invalid scope setting -- " + s + " -- detected in :");
								u.Log("\t" + ini_file);
								u.Log("\t" + cmd + "}");
								u.Log("this scope setting will be ignored!");
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Applies each scope.range to the modify and loop commands after it, either inserting its
		/// scope= value or replacing a different one. The range is a fixed count or "end", which
		/// counts commands up to end_scope.
		/// </summary>
		private void AddScope(string ini_file, Utils u)
		{
			// Commands still to receive the current scope; applyscope switches off when it reaches
			// zero.
			int scoperange = 0;
			bool applyscope = false;
			string scoperangeescape = "";
			for (int i = 0; i < m_operations.Keys.Count; i++)
			{
				string command = m_operations[i];
				// A new scope.range starts a new range and replaces any range still open.
				if (command.StartsWith("scope.range"))
				{
					applyscope = true;
					string range = "";
					// A numeric second part is the number of commands. For example scope.range
					// {(splitindex)|3 covers the next three modify or loop commands.
					if (!int.TryParse(command.Split('|')[1], out scoperange))
					{
						// we have a string referencing an internal letter or an 'end' keyword
						range = command.Split('|')[1];
						// With "end", every modify or loop command up to end_scope is counted.
						if (range == "end")
						{
							string op;
							int j = i + 1;
							do
							{
								op = m_operations[j];
								if (op.Contains(".modify") || op.StartsWith("loop")) scoperange++;
								j++;
							} while (!op.StartsWith("end_scope") && j < m_operations.Count);
							// Without end_scope the count runs to the last command; the scope is
							// still applied, and only a warning is logged.
							if (j == m_operations.Count && !op.StartsWith("end_scope"))
							{
								u.Log("WARNING : scope.range without end_scope!!");
								u.Log("\tscope not applied for: " + command);
							}
						}
					}
					// The scope name is taken from the parentheses after the first brace. For
					// example {(splitindex)|3 gives scope=splitindex; a missing name gives an
					// empty string.
					try { scoperangeescape = command.Split('{')[1]; scoperangeescape = scoperangeescape.Split('(', ')')[1]; }
					catch { scoperangeescape = ""; }
					if(scoperangeescape!="") scoperangeescape = "scope=" + scoperangeescape;
				}
				// The scope.range command itself is neither a modify nor a loop command, so it is
				// never counted.
				if (applyscope && scoperange >=0)
				{
					if (command.Contains(".modify") || command.StartsWith("loop"))
					{
						// An existing scope= value uses up one count. If it differs from the
						// range's scope, it is overwritten and a warning is logged.
						if (command.Contains("scope="))
						{
							string s = command.Replace(")", " )");
							int scopestart = s.IndexOf("scope=");
							s = s.Substring(scopestart, s.IndexOf(" ", scopestart) - scopestart);
							scoperange--;
							if (s != scoperangeescape)
							{
								m_operations[i] = command.Replace(s, scoperangeescape);
								u.Log("\nWARNING : conflicting scope setting detected in :");
								u.Log("\t" + ini_file);
								u.Log("\t" + command + "}");
								u.Log("replaced by " + scoperangeescape);
							}
						}
						else
						{
							// Decides where the scope goes: inside the first parenthesis when that
							// comes before the first bar, otherwise as a new parenthesis before
							// the bar or at the end.
							int lastpar = command.IndexOf("(");
							int firstbar = command.IndexOf("|");

							if (lastpar != -1 && ((firstbar > lastpar) || firstbar == -1))
							{
								// adjust the debug.xx scopes up to now not in documentation, but already available
								int deb = command.IndexOf("debug");
								// When a debug option follows the parenthesis, the scope is
								// inserted after the debug token and an added space instead of
								// right after "(".
								if (deb > lastpar)
								{
									int ld = 5;
									if (command.Contains("debug."))
									{
										// For a dotted form such as debug.xx, the token length
										// runs up to the next space or ")"; a plain debug is five
										// characters.
										ld = (command.Substring(deb).Split(new string[] { " ", ")" }, StringSplitOptions.None)[0]).Length;
									}
									lastpar = deb + ld;
									command = command.Insert(lastpar, " ");
								}
								// For remove(type=element)|0 the result is remove(scope=splitindex
								// type=element)|0.
								m_operations[i] = command.Insert(lastpar + 1, scoperangeescape + " ");
								scoperange--;
							}
							else
							{
								// For cleanup|x the result is cleanup(scope=splitindex)|x; a
								// command without a bar gets the parenthesis at its end.
								if (firstbar == -1) firstbar = command.Length;
								m_operations[i] = command.Insert(firstbar, "(" + scoperangeescape + ")");
								scoperange--;
							}

						}
						// Empty parentheses would leave remove(scope=x )|, which this tidies to
						// remove(scope=x)|.
						m_operations[i] = m_operations[i].Replace(" )|", ")|");
						// Once the count reaches zero, later commands are left alone until the
						// next scope.range.
						if (scoperange == 0) applyscope = false;	// we are at the end of the scope
					}
				}
			}
		}

		/// <summary>
		/// Replaces the |end count of every loop with the number of modify commands between it and
		/// the next end_loop. Numeric counts are left unchanged.
		/// </summary>
		public void CalcLoopEnd(Dictionary<int, string> ops, string ini_file, Utils u)
		{
			int loopcnt = 0;
			int looppos = -1;
			for (int i = 0; i < ops.Keys.Count; i++)
			{
				string command = ops[i];
				if (command.StartsWith("loop"))
				{
					string range = "";
					// A numeric second part is a fixed count. A failed TryParse sets loopcnt to 0,
					// which is then the start of the counting below.
					if (!int.TryParse(command.Split('|')[1], out loopcnt))
					{
						// we have a string referencing an internal letter or an 'end' keyword
						looppos = i;
						range = command.Split('|')[1];
						if (range == "end")
						{
							string op;
							int j = i + 1;
							do
							{
								op = ops[j];
								// Only modify commands count. Counting stops at the first end_loop
								// after the loop, whichever loop that marker belongs to.
								if (op.Contains(".modify")) loopcnt++;
								j++;
							} while (!op.StartsWith("end_loop") && j < ops.Keys.Count);
							
							// check if an 'end_loop' is found, otherwise produce an error and set count to 0 (no actions in loop)
							if (!op.StartsWith("end_loop") && j == ops.Keys.Count)
							{
								// A missing end_loop sets the count to 0, so the loop covers no
								// commands, and the error goes to both console and log.
								Console.WriteLine("\nerror in " + ini_file);
								Console.WriteLine("see log file for details\n\n");
								u.Log("\nERROR! loop without 'end_loop' on found in :");
								u.Log("\t" + ini_file);
								u.Log("\tloop statement disabled!!\n");
								loopcnt = 0;
							}
						}
					}
				}
				// looppos is only set for a non-numeric range, so numeric loops stay untouched.
				// A value of -1 means "none".
				if (looppos >= 0)					// set the count to the end of the loop
				{
					// For example loop {(each ...)|end followed by three modify commands and
					// end_loop becomes loop {(each ...)|3.
					ops[looppos] = ops[looppos].Replace("|end", "|" + loopcnt.ToString());		// replace loop commands with actual numbers
					looppos = -1;												// reset for next occurance
				}
			}
		}
		#endregion handle ini commands
		#region handle cookies
		/// <summary>
		/// Parses a cookie file of seven whitespace-separated fields per line: domain, flag, path,
		/// secure, expiry, name and value. It keeps cookies whose domain contains the site URL or
		/// an extra cookie domain. When a cookie was dropped or an expiry was pushed forward, the
		/// original file is copied to .old and replaced by the kept lines.
		/// </summary>
		private CookieCollection ReadCookies(string cookies, string site, Utils u)
		{
			CookieCollection ccol = new CookieCollection();
			string line = "";
			bool clearedcookies = false;
			// Splitting on both tab and space means a value containing a space yields more than
			// seven fields, and that cookie is rejected below.
			char[] cookiesplitter = { '\t', ' ' };

			// open cookiestream
			StringReader sr = new StringReader(cookies);
			// Rebuilds the file text in memory, starting with comment header lines; it is only
			// written out when clearedcookies is set.
			StringWriter sw = new StringWriter(new StringBuilder(), CultureInfo.InvariantCulture);
			sw.WriteLine("#  Cookies for domains related to " + site);
			sw.WriteLine("#  Updated by WG++ " + DateTime.Now.ToShortDateString());
			sw.WriteLine();
			while ((line = sr.ReadLine()) != null)
			{
				// Comment lines and empty lines are neither parsed nor copied into the rewritten
				// text.
				if (!line.StartsWith("#") && line != "")
				{
					string[] cookiestr = line.Split(cookiesplitter);
					bool validsite = false;
					// The domain field only needs to contain the site URL or an extra domain; this
					// is a substring test, not an exact match.
					if (cookiestr[0].Contains(m_siteurl))
					{
						validsite = true;
					}
					// check for other domains to be added to the cookielist
					if (m_cookiedomains != null)
					{
						foreach (string cd in m_cookiedomains)
						{
							if (cookiestr[0].Contains(cd))
							{
								validsite = true;
							}
						}
					}

					if (validsite)
					{
						// A matching cookie with the wrong field count is skipped and left out of
						// the rewritten text, but that alone does not trigger a rewrite.
						if (cookiestr.Length != 7)
						{
							u.Log("Error parsing irregular cookie :");
							u.Log(line);
							u.Log("does not contain the standaard 7 values, will ignore this cookie!");
							continue;
						}
						Cookie c = new Cookie();
						c.Name = cookiestr[5].Trim();
						c.Domain = cookiestr[0].Trim();
						c.Path = cookiestr[2].Trim();
						// Only the exact uppercase TRUE marks a cookie as secure; other values are
						// logged and treated as FALSE.
						if (cookiestr[3] == "TRUE")
						{
							c.Secure = true;
						}
						else if (cookiestr[3] == "FALSE")
						{
							c.Secure = false;
						}
						else
						{
							u.Log("irregular value " + cookiestr[3] + " in cookie:");
							u.Log(line);
							u.Log("value should be TRUE or FALSE, assumed FALSE");
							c.Secure = false;
						}
						long value;
						// The expiry is read as whole seconds, with any fraction after a dot
						// dropped; a failed parse leaves 0 and logs.
						if (!long.TryParse(cookiestr[4].Split('.')[0], out value))
						{
							u.Log("irregular value " + cookiestr[4] + " in cookie:");
							u.Log(line);
							u.Log("value should be a number, assumed " + (DateTime.Now.AddDays(1).Ticks - 621356004000000000L) / 10000000L);
						}
						if (value > 253402300799L) value = 253402300799L; // max allowed timestamp
						// The expiry is counted in seconds from 1970-01-01.
						DateTime cookietime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds((double)value);
						// The reference time is DateTime.Now shifted by the negated m_offset.
						DateTime nowutc = DateTime.Now.Add(-m_offset);
						// An expiry of "0" is never treated as expired. A past expiry is moved to
						// one day from now for this run, and the file gets a value six days later
						// still.
						if (cookiestr[4] != "0" && cookietime < nowutc)
						{
							// force to add 1 defenits to current timestamp
							cookietime = DateTime.Now.Add(TimeSpan.FromDays(1));
							u.Log("WARNING : a cookie from " + m_siteurl + " is expired!");
							u.Log("the program will attempt to correct this.");
							u.Log("in case of remaining problems, refresh the cookiefile " + m_loadcookie);
							// fake time at the source for next runs!!
							DateTime newexpiry = cookietime.Add(TimeSpan.FromDays(6));	// make it easy 1 week
							long lnewexpiry = (newexpiry.Ticks - 621356004000000000L) / 10000000;
							cookiestr[4] = lnewexpiry.ToString();
							clearedcookies = true;
						}
						// A cookie without an expiry gets no Expires value.
						if (cookiestr[4] != "0")
						{
							c.Expires = cookietime;
						}
						c.Value = cookiestr[6].Trim();
						ccol.Add(c);
						// Writes the possibly updated fields back tab-separated, followed by an
						// empty line.
						string rettowrite = "";
						foreach (string clstr in cookiestr)
						{
							rettowrite += '\t' + clstr;
						}
						rettowrite = rettowrite.TrimStart('\t');
						sw.WriteLine(rettowrite);
						sw.WriteLine();
					}
					else
					{	// flag to indicate clearance of not valid cookies
						// A non-matching cookie is left out of the new file and forces the
						// rewrite.
						clearedcookies = true;
					}
				}
			}
			if (clearedcookies)
			{
				string newcookies = sw.ToString();
				// The old file is kept as .old, overwriting any earlier backup, before the new
				// text replaces it.
				File.Copy(Program.ConfigIniLogPath + m_loadcookie, Program.ConfigIniLogPath + m_loadcookie + ".old", true);
				File.WriteAllText(Program.ConfigIniLogPath + m_loadcookie, newcookies);
			}
			return ccol;
		}
		#endregion handle cookies

		/// <summary>
		/// Appends "element name: exception text" to Status, on a new line after any earlier entry,
		/// and returns the whole accumulated text.
		/// </summary>
		private string status(Exception e, string element)
		{
			if (m_status == null)
			{
				m_status = "element " + element + ": " + e.ToString();
			}
			else
			{
				m_status = m_status + "\nelement " + element + ": " + e.ToString();
			}
			return m_status;
		}

		/// <summary>
		/// Returns false when a robots.txt rule for the wildcard agent, the configured user agent
		/// or one of two fixed names forbids the URL's path. The robots text is cached for each
		/// domain under a robots folder and fetched again after 30 days.
		/// </summary>
		public bool CheckRobots(string url, Config config)
		{
			char tmp = Path.DirectorySeparatorChar;
			string delimitchar = tmp.ToString();
			// The cache folder is created on demand under Program.ConfigIniLogPath.
			string robotsfolder = Program.ConfigIniLogPath + "robots";

			// to prevent errors in creating filenames for robot-checks
			if (!Directory.Exists(robotsfolder))
				Directory.CreateDirectory(robotsfolder);

			// test for missing "/" on end of url, otherwise full website root will be striped
			string[] url_parts = url.Split(new string[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
			if (url_parts.Length > 2)
			{
				url = "";
				for (int i = 0; i < url_parts.Length; i++)
				{
					if (i != 0) url += url_parts[i] + "/";
					else url += url_parts[i] + "//";
				}
			}
			// Hiding the scheme's // as $$ makes the first "/" the end of the host. A trailing "/"
			// is added so a bare domain still has one.
			url = url.Replace("//", "$$");
			if (!url.EndsWith("/")) url = url + "/";

			string robot_domain = url.Substring(0, url.IndexOf("/")).Replace("$$", "//"); // site domain + http
			string robotsfile = robotsfolder + delimitchar + robot_domain.Substring(robot_domain.IndexOf("//") + 2) + ".robots";	// store the robotsfiles without http:// for readability
			string robotstext = "";

			// check for existing local buffered robots file
			bool fileexist = false;
			// An existing cache file is used unless it was created more than 30 days ago.
			if (File.Exists(robotsfile)) fileexist = true;

			// check if older than 30 days, if so download a new one
			if (fileexist)
			{
				DateTime robcreattime = File.GetCreationTime(robotsfile);
				if (DateTime.Now - robcreattime > TimeSpan.FromDays(30))
				{
					File.Delete(robotsfile);
					fileexist = false;
				}
			}

			// in any case we need to refresh in specific cases
			bool robotsdatafileisreadable = true;
			if (!fileexist)
			{
				// we need to download the file
				Grab robotsgrab = new Grab();
				// Fetched through Grab.FetchHtmlPage with the "robots" label and a separate Utils
				// instance.
				robotstext = robotsgrab.FetchHtmlPage(new string[] { robot_domain + "/robots.txt" }, "robots", this, null, "", config, new Utils(config, true), true);

				// A response that is empty or has no disallow: line, and mentions no error, is
				// replaced by an allow-all text. Caching that text avoids fetching again on every
				// run.
				if (robotstext == "" || !(robotstext.ToLower().Contains("disallow:")))
				{
					if (!robotstext.ToLower().Contains("error"))
					{
						// produce a dummy robots-data for local future references avoiding double retrievals when there is no robots.txt file available
						robotstext = "# No data!\n# Dummy robots-data created by LorveTro+Plus:\n\nUser-agent: *\nDisallow:";
					}
				}
				// A response mentioning error is kept only as a comment inside the same allow-all
				// text.
				if (robotstext.ToLower().Contains("error"))
				{
					string response = robotstext;
					robotstext = "# No data!\n# " + response + "\n# Dummy robots-data created by LorveTro+Plus:\n\nUser-agent: *\nDisallow:";
				}
				// save to file for future use
				try
				{
					// The file is opened for appending, with replacement fallbacks for characters
					// the encoding cannot handle.
					using (StreamWriter objStreamWriter = new StreamWriter(robotsfile, true, Encoding.GetEncoding("UTF-8", new EncoderReplacementFallback("(?)"), new DecoderReplacementFallback("(error)"))))
					{
						objStreamWriter.WriteLine(robotstext);
						objStreamWriter.Flush();
						objStreamWriter.Close();
					}
				}
				catch (Exception e)
				{
					Utils errlog = new Utils(config, true);
					errlog.Log("error writing robots file " + robotsfile);
					errlog.Log(e.Message);
					// If writing fails, no rules are checked and the URL is allowed.
					robotsdatafileisreadable = false;
				}
			}

			// now check for entries that are relevant to this process, so use local file for cheeking robots entries
			bool allow = true;
			// The rules are always read from the cache file, also right after a download.
			if (robotsdatafileisreadable)
			{
				Encoding subpageencoder = Encoding.GetEncoding("utf-8");
				string[] robotdata = File.ReadAllLines(robotsfile, subpageencoder);

				// strip out the comment lines
				robotstext = "";
				foreach (string robline in robotdata)
				{
					if (!robline.StartsWith("#") & robline != "") robotstext += robline + '\n';
				}
				// Lowercasing makes keys and paths match regardless of case. The configured user
				// agent is compared as given, so it only matches if it is lowercase.
				robotstext = robotstext.ToLower();
				// Each piece after splitting on user-agent is one agent block; its first line
				// holds the agent name.
				string[] robots = robotstext.Split(new string[] { "user-agent" }, StringSplitOptions.RemoveEmptyEntries);

				foreach (string robot in robots)
				{
					if (!robot.StartsWith("#"))
					{
						string robotuseragent = robot.Split('\n')[0].Replace(":", "").Trim();
						if (robotuseragent == "*" || robotuseragent == config.UserAgent || robotuseragent == "lorvetro+plus" || robotuseragent == "zalletor")
						{
							//check for disallow entries
							string[] robotdisallow = robot.Split(new string[] { "disallow", "\n" }, StringSplitOptions.RemoveEmptyEntries);
							for (int i = 1; i < robotdisallow.Length; i++)
							{
								if (robotdisallow[i].TrimStart().StartsWith(":"))
								{
									// Inline comments are cut off and a trailing "*" is dropped.
									// An empty rule allows everything.
									string disallow = robotdisallow[i].Split('#')[0].Replace(":", "").Trim();
									if (disallow.EndsWith("*")) disallow = disallow.Substring(0, disallow.Length - 1); // remove asterisk as last character to simplify *test*
									// A rule with no inner "*" is a path prefix, and "/" blocks
									// everything. A rule with one inner "*" needs the path to
									// start with the part before it and contain the part after it.
									// Rules with more than one inner "*" are not applied.
									string[] esci = disallow.Split('*');
									if (esci.Length == 1 && disallow != "")
									{
										// The path is the URL with the domain removed, including
										// the added trailing "/".
										if (disallow == "/" || url.Replace("$$", "//").Replace(robot_domain, "").StartsWith(disallow))
										{
											allow = false;
										}
									}
									else if (esci.Length == 2 && disallow != "")
									{
										if (url.Replace("$$", "//").Replace(robot_domain, "").StartsWith(esci[0]) && url.Replace("$$", "//").Replace(robot_domain, "").Contains(esci[1]))
										{
											allow = false;
										}
									}
								}
							}
						}
					}
				}
			}
			return allow;
		}
		// build the subpage array from ini data
		public void SubPage(Scrub scrub, Utils u)
		{
			// Interprets the subpage.format parts into SubPageFormatType and the page strings that
			// UrlBuilder uses. Number and letter formats keep a lead string, start value and stop
			// string. List formats either count with a start, step and count, or list fixed
			// values. The number format defaults to F0.
			int count = 1;
			// set up the default formatting info if not alreay filled by another format specification
			SubPageNumberFormat = "F0";

			// determine type of subpage formatter
			SubPageFormatType = m_pageformat[0].Trim();
			// Anything not starting with list needs at least four parts (type, lead, start, stop),
			// otherwise the index access throws.
			if (!SubPageFormatType.StartsWith("list"))
			{
				// determine the number-format of the count-up part 
				if (SubPageFormatType.Contains("number"))
				{
					SubPageFormatType = "number";
					// For number(format=D2) the format value is D2; without format= the default F0
					// stays.
					string number = m_pageformat[0].Replace("number(", "").Replace(")", "");
					if (m_pageformat[0].Contains("format=")) SubPageNumberFormat = number.Split(new string[] { "format=", " " }, StringSplitOptions.None)[1];
				}
				else if (SubPageFormatType.Contains("letter")) SubPageFormatType = "letter";
				// and the static leading and trailing parts
				SubPageLeadString = m_pageformat[1];
				// The start value is kept as text; UrlBuilder parses it when it builds a page
				// number.
				SubPageFormat = m_pageformat[2];
				SubPageStopString = m_pageformat[3];

				// handle reserved chars in subpage.leadstring and stopstring
				SubPageStopString = SubPageStopString.Replace(@"\n", "\n");
				SubPageStopString = SubPageStopString.Replace(@"\t", "\t");
				SubPageStopString = SubPageStopString.Replace(@"\r", "\r");
				SubPageStopString = SubPageStopString.Replace(@"\b", "\b");
				
				// this is only there when no pagecount is passed - just in case
				m_subpagelist = new string[1];
				// A single entry with the start value stands in when no page count is known.
				m_subpagelist[0] = m_pageformat[2];
			}
			else
			{
				// subpage type is a list
				SubPageFormatType = "list";
				// Step 0 repeats the same value on every page.
				int step = 0;
				// determine the number-format used if there is some counting
				if (m_pageformat[0].Contains("step=") && m_pageformat[0].Contains("count="))
				{
					// For list(format=D2 step=10 count=3) the options are peeled off one by one:
					// format D2, then step 10, leaving count=3.
					string items = m_pageformat[0].Replace("list(", "").Replace(")", "");
					if (m_pageformat[0].Contains("format=")) SubPageNumberFormat = items.Split(new string[] { "format=", " " }, StringSplitOptions.None)[1];

					items = items.Replace("format=" + SubPageNumberFormat, "").Trim();
					string s_step = "0";
					if (m_pageformat[0].Contains("step=")) s_step = items.Split(new string[] { "step=", " " }, StringSplitOptions.None)[1];
					items = items.Replace("step="+s_step, "").Trim(); // should only remain the "count=x" part
					if (s_step.Contains("'"))
					{
						// A quoted value is a reference to a scrubbed element. It is composed only
						// when it refers to a variable element and a Scrub is given; otherwise it
						// stays quoted and falls back to the default.
						if (!SubPageVar) SubPageVar = EvaluateSubPageVar(s_step);
						if (SubPageVar && scrub != null)
							s_step = scrub.Compose(s_step, false);
					}
					// A non-numeric step becomes 0. The warning is only logged when the value
					// contained no quote.
					if (!int.TryParse(s_step, out step)) { step = 0; if (!s_step.Contains("'")) { u.Log("subpage string composer for 'step':"); u.Log("WARNING : cannot parse " + s_step + " to an integer value"); } }
					
					string s_count = "1";
					if (m_pageformat[0].Contains("count=")) s_count = items.Split(new string[] { "count=", " " }, StringSplitOptions.None)[1];
					if (s_count.Contains("'"))
					{
						if (!SubPageVar) SubPageVar = EvaluateSubPageVar(s_count);
						if (SubPageVar && scrub != null)
							s_count = scrub.Compose(s_count, false);
					}
					if (!int.TryParse(s_count, out count)) { count = 1; if (!s_count.Contains("'")) { u.Log("subpage string composer for 'count':"); u.Log("WARNING : cannot parse " + s_count + " to an integer value"); } }
					
					// The start value comes from part 1. For example a start of 0, step 10 and
					// count 3 give 00, 10 and 20 with format D2.
					m_subpagelist = new string[count];
					string s_start = m_pageformat[1];
					int start = 0;
					if (s_start.Contains("'"))
					{
						if (!SubPageVar) SubPageVar = EvaluateSubPageVar(m_pageformat[1]);
						if (SubPageVar && scrub != null)
							s_start = scrub.Compose(m_pageformat[1], false);
					}
					// An unparseable start becomes 0, with the same warning rule as step and
					// count.
					if (!int.TryParse(s_start, out start)) { start = 0; if (!s_start.Contains("'")) { u.Log("subpage string composer for 'startvalue':"); u.Log("WARNING : cannot parse " + s_start + " to an integer value"); } }
					
					for (int i = 0; i < count; i++)
					{
						m_subpagelist[i] = (start + i * step).ToString(SubPageNumberFormat);
					}
				}
				else
				{	
					// fixed values each separated by a ':'
					count = m_pageformat.Length - 1;
					// In the fixed form, every part after the first is one page value, in order.
					m_subpagelist = new string[count];
					for (int i = 1; i < m_pageformat.Length; i++)
					{
						if (m_pageformat[i].Contains("'"))
						{
							// if subpage indirect contains var-type, mark for upcoming url's
							if (!SubPageVar) SubPageVar = EvaluateSubPageVar(m_pageformat[i]);
							// Quoted entries are composed through the Scrub; without one they stay
							// null.
							if (scrub != null)
								m_subpagelist[i - 1] = scrub.Compose(m_pageformat[i], false);
						}
						else
							m_subpagelist[i - 1] = m_pageformat[i];
					}
				}
			}
			return;
		}

		// check if subpage refers to variable elements, otherwise grabber will not recognize a varsize-channel for only first page
		private bool EvaluateSubPageVar(string part)
		{
			// Returns true only for the quoted names of the variable element and the six index
			// temp elements. Any other quoted text is not treated as variable.
			if (part.Contains("'index_variable_element'") ||
				part.Contains("'index_temp_1'") || part.Contains("'index_temp_2'") || part.Contains("'index_temp_3'") ||
				part.Contains("'index_temp_4'") || part.Contains("'index_temp_5'") || part.Contains("'index_temp_6'"))
				return true;
			return false;
		}

		// build the url to retrieve for the grabber process
		public string UrlBuilder(ChannelToUpdate chan, int day, int pagenbr, bool subpage, Scrub scrub)
		{
			// Builds the index URL for one channel, day and page. It derives the date settings,
			// computes the page text and the date counter, then fills the url_index template. The
			// date counter is also stored on the channel. Without urldate.format the date format
			// defaults to a day counter starting at 0.
			string url = "";
			string counter = "";
			Utils u = new Utils();
			// default dateformat
            if (m_dateformat == null) m_dateformat = new string[] { "daycounter", "0" };

			#region set properties
			// Once a nested list format is active, the date settings are only re-derived for day
			// 0, so the switched settings carry over to later days.
			if (!m_dateformatlistswitch || day == 0)
			{
				m_dateformattype = m_dateformat[0].Split('(')[0].Trim();
				m_datestring = m_dateformat[1];
				// A datenumber format takes its counter type from part 1. An optional part 2
				// shifts the day's start either as a time such as 06:00 or as a number of hours.
				if (m_dateformattype == "datenumber")
				{
					m_datenumberoffset = TimeSpan.FromHours(0);
					m_datenumbertype = m_dateformat[1].ToLower();
					if (m_dateformat.Length == 3)
					{
						// new feature to allow a starttime for the next day different form 00:00 to be  fit to the requests in some sites that do not allow month overflow
						if (m_dateformat[2].Contains(":"))
						{
							// A value with a colon that does not parse as a time gives no shift.
							if (!TimeSpan.TryParse(m_dateformat[2], out m_datenumberoffset))
								m_datenumberoffset = TimeSpan.FromHours(0);
						}
						else
						{
							double offsetvalue;
							// A plain number is taken as hours, so 6 gives a 06:00 start.
							if (!double.TryParse(m_dateformat[2], out offsetvalue))
								offsetvalue = 0;
							m_datenumberoffset = TimeSpan.FromHours(offsetvalue);
						}
					}
				}
				// within the dateformat now, a cultureinfo per day can be given, override on at the end if given there
				m_datecultureinfo = m_cultureinfo;
				// if the third parameter is set, use the cultureinfo for the datetime translation
				if (m_dateformat.Length == 3 && m_dateformat[0] != "list" && m_dateformat[0] != "datenumber" && !m_dateformat[2].Contains("=last"))
				{
					// A third part names the culture for day names and formats, except for list
					// and datenumber formats or when it holds =last.
					m_datecultureinfo = new CultureInfo(m_dateformat[2]);
				}
			}
			#endregion
			#region subpage handling
			// building the pagecounter when going through subpages - prepare for multiple days or a single day - always the same day for subpages
			string pageformat = "";
			// Page 1 of a subpage run rebuilds the page list, so values composed from the current
			// page are fresh.
			if (subpage && pagenbr == 1) SubPage(scrub, u);

			// overrule the formatting for dates when a dateformat with 'list'-type is given
			bool reparse = false;

			// Without subpages being set up, no case matches and the page text stays empty.
			switch (SubPageFormatType)
			{
				case "number":
					// The page number plus the start value minus one. For example start 1 and page
					// 3 give 3, formatted with SubPageNumberFormat.
					int i = pagenbr + int.Parse(SubPageFormat) - 1;
					pageformat = SubPageLeadString + i.ToString(SubPageNumberFormat);
					reparse = false;
					break;
				case "letter":
					// The start character is advanced once per page after the first, so a start of
					// a on page 3 gives c.
					char c = SubPageFormat.ToCharArray()[0];
					for (int j = 1; j < pagenbr; j++)
					{
						c++;
					}
					pageformat = SubPageLeadString + c.ToString();
					reparse = false;
					break;
				case "list":
					// Page 1 reads entry 0 of the list built by SubPage.
					pageformat = SubPageList[pagenbr - 1];
					break;
			}
			#endregion
			#region dateformat
			// The loop runs a second time when a list entry switches to a nested format type for
			// this day.
			do
			{
				switch (DateFormatType)
				{
					case "daycounter":
						// The start value plus the day. For example start 1 on day 2 gives 3.
						int day2 = day + int.Parse(DateString);
						counter = day2.ToString();
						reparse = false;
						break;
					case "datestring":
						// escape the slashes and strip the closing bracket of a list entry
						m_datestring = m_dateformat[1 + m_listoffset].Replace("/", @"\/");
						// In a list, the last value of a nested entry still carries the closing
						// brace, which is removed here. The slashes were escaped just before, so
						// .NET date formatting writes them as literal slashes.
						if (m_dateformat[0] == "list" && m_datestring.EndsWith("}"))
							m_datestring = m_datestring.Substring(0, m_datestring.LastIndexOf("}"));
						// standard is the date is now, we need the difference to day 0 (Date.now
						counter = (DateTime.Today.AddDays(day)).ToString(DateString, DateCultureInfo);
						// Today plus the day, formatted with the date string and the date culture.
						reparse = false;
						break;
					case "datenumber":
						// The day's start is the current time shifted by the negated zone offset
						// and the machine's UTC offset, truncated to the date, plus the configured
						// start time and the day number.
						TimeZone localZone = TimeZone.CurrentTimeZone;
						TimeSpan offset = localZone.GetUtcOffset(DateTime.Now); // in case of daytimesaving (summertime) the new offset is to be used
						DateTime day0 = DateTime.Now.Add(-m_offset - offset).Date.Add(DateNumberOffset).Add(TimeSpan.FromDays(day)); // timed to utc to match unix time!!
						long ticks = day0.Ticks;
						// DateTime ticks at the Unix epoch, used to turn ticks into seconds or
						// milliseconds.
						long unixticks = 621355968000000000L;
						
						switch (m_datenumbertype)
						{
							// vba counts days since 1900-01-01 plus 2. unix gives seconds since
							// the epoch, java gives milliseconds, and ticks gives the raw DateTime
							// ticks.
							case "vba": counter = (((TimeSpan)(day0 - new DateTime(1900, 1, 1) + TimeSpan.FromDays(2))).Days).ToString(); break;
							case "unix": counter = (((ticks - unixticks) / 10000000)).ToString(); break;
							case "java": counter = (((ticks - unixticks) / 10000)).ToString(); break;
							case "ticks": counter = ((ticks)).ToString(); break;
						}
						break;
					case "weekdaynumber":
						// DayOfWeek has Sunday as 0. The start value shifts it, wrapping values
						// above 6, so start 1 on a Saturday gives 7, which wraps to 0.
						int tmpday = (int)DateTime.Today.AddDays(day).DayOfWeek + int.Parse(DateString);
						if (tmpday > 6) tmpday -= 7;
						counter = (tmpday).ToString();
						reparse = false;
						break;
					case "weekdayname":
						// Sunday is moved to 7 so the names in parts 1 to 7 read Monday to Sunday,
						// shifted by any list offset.
						int tmini = (int)DateTime.Today.AddDays(day).DayOfWeek;
						if (tmini == 0) tmini = 7;
						counter = m_dateformat[tmini + m_listoffset];
						// On the last day of a nested list, the closing brace is removed from the
						// name.
						if (m_dateformat[0] == "list" && tmini == 7 && counter.EndsWith("}"))
							counter = counter.Substring(0, counter.LastIndexOf("}"));	// remove the end bracket when last day in list
						reparse = false;
						break;
					case  "list": 
						// list follows the day listing, meaning that may change for day differences
						if (m_dateformat[day + 1].Contains("{"))
						{
							// An entry with a brace starts a nested format: its type, then the
							// format string in the next part, then a culture in the part after
							// that.
							m_dateformattype = m_dateformat[day + 1].Replace("{", "");		// next index is pointer to new dateformat type
							m_dateformatlistswitch = true;										// flag that we are handling list based switches for dateformat
							// Slashes are escaped and braces removed so the string can be used
							// directly as a .NET date format.
							m_datestring = m_dateformat[day + 2].Replace("/", @"\/").Replace("}", "");	// replace slash for escape string for javascript dateformat
							try
							{
								// A culture that cannot be created is ignored, and the earlier
								// date culture stays.
								m_datecultureinfo = new CultureInfo(m_dateformat[day + 3].Replace("}",""));   // set next culture info after closing '}' mark
							}
							catch { }
							// define the listoffset for next lookup in 'reparse'
							m_listoffset = day + 1;
							// The offset points at the nested entry, so its format case reads its
							// parts on the repeated pass.
							reparse = true;
						}
						else counter = m_dateformat[day + 1];
						break;
				}
			} while (reparse);
			#endregion

			#region format url from parts
			// A list entry without a brace gives its text as the counter without setting reparse,
			// so the URL is still built.
			if (!reparse)
			{
				for (int i = 1; i < m_urlindex.Length; i++)
				{
					// substitute the day counter for every instance with the .ini setting, might be multiple instances in a single url (who knows)
					if (m_urlindex[i] != "channel" && m_urlindex[i] != "urldate" && m_urlindex[i] != "subpage")
					{
						url += m_urlindex[i];
					}
					else if (m_urlindex[i] == "channel")
					{
						url += chan.Site_Id;
					}
					else if (m_urlindex[i] == "urldate")
					{
						url += counter;
					}
					else if (m_urlindex[i] == "subpage")
					{
						url += pageformat;
					}

				}
			}
			#endregion
			// Records the date counter used for this day on the channel, even when the URL stayed
			// empty.
			chan.UrlDate[day] = counter;
			return url;
		}	// end urlbuilder
	}
}
