/*
 * Records the state of one channel's programme listing after an update: its name, logo, the time
 * span covered, and counters of show outcomes. The main constructor reads the channel's XML
 * document once to take its id, programme count, first start and last stop, then zeroes every
 * counter; callers adjust the counters through setters afterwards.
 */
using System;
using System.Xml;
using FENRIREL.Common;

namespace BraneRen
{
    class UpdatedChannel
    {
        #region Contents

        private string m_name;

        private string m_logo;

        private string m_tvgidsnumber;

        private DateTime m_earliestfrom;

        private DateTime m_latestto;

        private int m_shows;

        private int m_unchanged;

        private int m_changed;

        private int m_gabs;

        private int m_crap;

        private int m_added2begin;

        private int m_added2end;
        #endregion Contents

        #region Properties
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Logo
        {
            get { return m_logo; }
            set { m_logo = value; }
        }
        public string TvgidsNumber
        {
            get { return m_tvgidsnumber; }
            set { m_tvgidsnumber = value; }
        }
        public DateTime dtEarliestFrom
        {
            get { return m_earliestfrom; }
            set { m_earliestfrom = value; }
        }

        public DateTime dtLatestTo
        {
            get { return m_latestto; }
            set { m_latestto = value; }
        }

        public int Shows
        {
            get { return m_shows; }
            set { m_shows = value; }
        }

        public int UnChanged
        {
            get { return m_unchanged; }
            set { m_unchanged = value; }
        }

        public int Changed
        {
            get { return m_changed; }
            set { m_changed = value; }
        }

        public int Gabs
        {
            get { return m_gabs; }
            set {m_gabs = value;}
        }

        public int Crap
        {
            get { return m_crap; }
            set { m_crap = value; }
        }

        public int Added2Begin
        {
            get { return m_added2begin; }
            set { m_added2begin = value; }
        }

        public int Added2End
        {
            get { return m_added2end; }
            set { m_added2end = value; }
        }
        #endregion Properties

        #region Constructors
        public UpdatedChannel()
        {
        }

        /// <summary>
        /// Sets only the logo, and only when the Scrub supplies a non-null one; every other member
        /// keeps its default, and a null scrubs throws NullReferenceException.
        /// </summary>
        public UpdatedChannel(Scrub scrubs)
        {
            if (scrubs.UrlChannelLogo != null)
            {
                m_logo = scrubs.UrlChannelLogo;
            }
        }

        public UpdatedChannel(XmlDocument XChannel, Scrub scrubs)
        {
            // The root element must carry an id attribute; without it Attributes["id"] is null and
            // reading Value throws NullReferenceException.
            m_name = XChannel.DocumentElement.Attributes["id"].Value;
            m_shows = XChannel.SelectNodes("/channel/programme").Count;
            if (m_shows > 0)
            {
                // Earliest and latest come from document order, the first programme's start and
                // the last programme's stop, not from a search for the minimum and maximum times,
                // so for an unsorted file they may not bound the whole listing.
                XmlNode node = XChannel.SelectSingleNode("/channel/programme[position() = 1]");
                m_earliestfrom = Utils.ConvertToTime(node.Attributes["start"].Value, true);
                XmlNode node2 = XChannel.SelectSingleNode("/channel/programme[last()]");
                m_latestto = Utils.ConvertToTime(node2.Attributes["stop"].Value, true);
            }
            else
            {
                // With no programmes, both ends are set to today's local midnight, giving a
                // zero-length span.
                m_latestto = DateTime.Today;
                m_earliestfrom = DateTime.Today;
            }
            m_unchanged = 0;
            m_changed = 0;
            m_gabs = 0;
            m_crap = 0;
            m_added2end = 0;
            m_added2begin = 0;
            // Here a null scrubs is allowed and leaves Logo null; only an empty logo string is
            // skipped, while a null logo is assigned as null.
            if ((scrubs != null) &&(scrubs.UrlChannelLogo != ""))
            {
                m_logo = scrubs.UrlChannelLogo;
            }
        }
        #endregion Constructors
    }
}
