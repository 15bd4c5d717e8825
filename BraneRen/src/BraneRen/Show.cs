/*
 * Holds one programme entry as plain data: single-valued elements as strings and repeatable
 * elements as int-keyed dictionaries. The class has no logic beyond getters and setters; the
 * constructor decides which members start null and which start as empty dictionaries. Callers fill
 * a Show and read it back, so a missing scalar shows as null and a missing repeatable element as
 * an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using FENRIREL.Common;

namespace BraneRen
{
    /// <summary>
    /// class for util programme elements like - desc and credits and category - tags
    /// </summary>
    class Show
    {

        #region Contents

        private string m_channel;

        private string m_idguide;

        private string m_lang;

        /// <summary>
        /// Start and stop times are kept as raw text rather than DateTime, so no parsing or
        /// validation happens in this class.
        /// </summary>
        private string m_start;

        private string m_stop;

        /// <summary>
        /// The title has companion fields for an original title and its language; all three are
        /// independent and may be set separately.
        /// </summary>
        private string m_title;

        private string m_titleoriginal;

        private string m_titlelanguage;

        private string m_subtitle;

        private string m_description;

        /// <summary>
        /// Each credit role is a separate dictionary keyed by int, so a role can hold any number of
        /// names; keys are not checked for order or gaps.
        /// </summary>
        private Dictionary<int, string> m_directors;

        private Dictionary<int, string> m_actors;

        private Dictionary<int, string> m_presenters;

        private Dictionary<int, string> m_producers;

        private Dictionary<int, string> m_writers;

        private Dictionary<int, string> m_composers;

        private Dictionary<int, string> m_commentators;

        /// <summary>
        /// Rating values and rating icons are two dictionaries that share the single RatingSystem
        /// string, so all rating values of a show fall under one system.
        /// </summary>
        private Dictionary<int, string> m_ratingvalue;

        private Dictionary<int, string> m_ratingicon;

        private string m_ratingsystem;

        /// <summary>
        /// Several categories may be stored per show, unlike Type, which is a single string.
        /// </summary>
        private Dictionary<int, string> m_category;

        private string m_productiondate;

        /// <summary>
        /// Each star rating can have an entry in the second dictionary for its system; a value and
        /// its system belong together only when callers use the same key in both.
        /// </summary>
        private Dictionary<int, string> m_starrating;

        private Dictionary<int, string> m_starratingsystem;

        /// <summary>
        /// Episode numbering holds just one value and one system, unlike star ratings.
        /// </summary>
        private string m_episodenum;

        private string m_episodenumsystem;

        private string m_showicon;

        /// <summary>
        /// Programme URLs and countries are repeatable, like the credits.
        /// </summary>
        private Dictionary<int, string> m_progurl;

        private Dictionary<int, string> m_country;

        private string m_videoaspect;

        private string m_videoquality;

        /// <summary>
        /// Subtitles and its type are two separate strings, and neither is checked against the
        /// other.
        /// </summary>
        private string m_subtitles;

        private string m_subtitlestype;

        private string m_premiere;

        private string m_previousshown;

        /// <summary>
        /// Review text and its source are single strings; a show holds at most one review.
        /// </summary>
        private string m_review;

        private string m_reviewsource;

        private string m_type;

        /// <summary>
        /// Repeatable like the other dictionaries; the constructor gives it an empty dictionary.
        /// </summary>
        private Dictionary<int, string> m_replaces;
        #endregion Contents

        #region Properties
        public string Channel
        {
            get { return m_channel; }
            set { m_channel = value; }
        }

        public string IdGuide
        {
            get { return m_idguide; }
            set { m_idguide = value; }
        }

        public string Lang
        {
            get { return m_lang; }
            set { m_lang = value; }
        }

        public string Start
        {
            get { return m_start; }
            set { m_start = value; }
        }

        public string Stop
        {
            get { return m_stop; }
            set { m_stop = value; }
        }

        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        public string TitleOriginal
        {
            get { return m_titleoriginal; }
            set { m_titleoriginal = value; }
        }

        public string TitleLanguage
        {
            get { return m_titlelanguage; }
            set { m_titlelanguage = value; }
        }

        public string SubTitle
        {
            get { return m_subtitle; }
            set { m_subtitle = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        /// <summary>
        /// Setters replace the whole dictionary and accept null, which undoes the constructor's
        /// empty default, so after outside assignment Add is no longer guaranteed to work.
        /// </summary>
        public Dictionary<int, string> Directors
        {
            get { return m_directors; }
            set { m_directors = value; }
        }

        public Dictionary<int, string> Actors
        {
            get { return m_actors; }
            set { m_actors = value; }
        }

        public Dictionary<int, string> Presenters
        {
            get { return m_presenters; }
            set { m_presenters = value; }
        }

        public Dictionary<int, string> Producers
        {
            get { return m_producers; }
            set { m_producers = value; }
        }

        public Dictionary<int, string> Writers
        {
            get { return m_writers; }
            set { m_writers = value; }
        }

        public Dictionary<int, string> Composers
        {
            get { return m_composers; }
            set { m_composers = value; }
        }

        public Dictionary<int, string> Commentators
        {
            get { return m_commentators; }
            set { m_commentators = value; }
        }

        public Dictionary<int, string> RatingValue
        {
            get { return m_ratingvalue; }
            set { m_ratingvalue = value; }
        }

        public Dictionary<int, string> RatingIcon
        {
            get { return m_ratingicon; }
            set { m_ratingicon = value; }
        }

        public string RatingSystem
        {
            get { return m_ratingsystem; }
            set { m_ratingsystem = value; }
        }

        public Dictionary<int, string> Category
        {
            get { return m_category; }
            set { m_category = value; }
        }

        public string ProductionDate
        {
            get { return m_productiondate; }
            set { m_productiondate = value; }
        }

        public Dictionary<int, string> StarRating
        {
            get { return m_starrating; }
            set { m_starrating = value; }
        }

        public Dictionary<int, string> StarRatingSystem
        {
            get { return m_starratingsystem; }
            set { m_starratingsystem = value; }
        }

        public string EpisodeNum
        {
            get { return m_episodenum; }
            set { m_episodenum = value; }
        }

        public string EpisodeNumSystem
        {
            get { return m_episodenumsystem; }
            set { m_episodenumsystem = value; }
        }

        public string ShowIcon
        {
            get { return m_showicon; }
            set { m_showicon = value; }
        }

        public Dictionary<int, string> ProgUrl
        {
            get { return m_progurl; }
            set { m_progurl = value; }
        }

        public Dictionary<int, string> Country
        {
            get { return m_country; }
            set { m_country = value; }
        }

        public string VideoAspect
        {
            get { return m_videoaspect; }
            set { m_videoaspect = value; }
        }

        public string VideoQuality
        {
            get { return m_videoquality; }
            set { m_videoquality = value; }
        }

        public string Subtitles
        {
            get { return m_subtitles; }
            set { m_subtitles = value; }
        }

        public string SubtitlesType
        {
            get { return m_subtitlestype; }
            set { m_subtitlestype = value; }
        }

        public string Premiere
        {
            get { return m_premiere; }
            set { m_premiere = value; }
        }

        public string PreviousShown
        {
            get { return m_previousshown; }
            set { m_previousshown = value; }
        }

        public string Review
        {
            get { return m_review; }
            set { m_review = value; }
        }

        public string ReviewSource
        {
            get { return m_reviewsource; }
            set { m_reviewsource = value; }
        }

        public string Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public Dictionary<int, string> Replaces
        {
            get { return m_replaces; }
            set { m_replaces = value; }
        }
        #endregion Properties

        /// <summary>
        /// Every string field starts null and every dictionary starts empty, so callers can Add to
        /// any dictionary without a null check but must null-check strings. The explicit nulls
        /// match the defaults C# would give anyway.
        /// </summary>
        public Show()
        {
            m_channel = null;
            m_idguide = null;
            m_lang = null;
            m_start = null;
            m_stop = null;
            m_title = null;
            m_titleoriginal = null;
            m_titlelanguage = null;
            m_subtitle = null;
            m_description = null;

            m_category = new Dictionary<int, string>();
            m_productiondate = null;
            m_directors = new Dictionary<int, string>();
            m_actors = new Dictionary<int, string>();
            m_presenters = new Dictionary<int, string>();
            m_producers = new Dictionary<int, string>();
            m_writers = new Dictionary<int, string>();
            m_composers = new Dictionary<int, string>();
            m_commentators = new Dictionary<int, string>();
            m_ratingvalue = new Dictionary<int, string>();
            m_ratingicon = new Dictionary<int, string>();
            m_ratingsystem = null;
            m_starrating = new Dictionary<int, string>();
            // StarRatingSystem is a dictionary, so it is created empty like StarRating, while
            // RatingSystem and EpisodeNumSystem stay null.
            m_starratingsystem = new Dictionary<int, string>();
            m_review = null;
            m_reviewsource = null;

            m_episodenum = null;
            m_episodenumsystem = null;
            m_showicon = null;
            m_progurl = new Dictionary<int, string>();
            m_country = new Dictionary<int, string>();
            m_videoaspect = null;
            m_videoquality = null;
            m_subtitles = null;
            m_subtitlestype = null;
            m_premiere = null;
            m_previousshown = null;
            m_type = null;
            m_replaces = new Dictionary<int, string>();
        }
    }
}
