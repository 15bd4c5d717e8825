/*
 * Holds integer counters for one site: its channel total, inactive channels, and one counter for
 * each outcome kind named by the properties, plus a Version number. Callers read and change the
 * counters through plain setters, and the class computes nothing itself.
 */
using System;

namespace BraneRen
{
    class SiteIniSummary
    {
        //channelsmax
        private int m_channelsmax;
        //channelsinactive
        private int m_channelsinactive;
        //robotsdisallow
        private int m_robotsdisallow;
        //cookienotfound
        private int m_cookienotfound;
        //noindexpage
        private int m_noindexpage;
        //noshows
        private int m_noshows;
        //datetiomeerror
        private int m_datetimeerror;
        //notitler
        private int m_notitle;
        //runtimeerror
        private int m_runtimeerror;

        /// <summary>
        /// Each counter has a public setter with no range check, so negative or decreasing values
        /// are stored as given.
        /// </summary>
        public int ChannelsMax
        {
            get { return m_channelsmax; }
            set { m_channelsmax = value; }
        }
        public int ChannelsInactive
        {
            get { return m_channelsinactive; }
            set { m_channelsinactive = value; }
        }

        /// <summary>
        /// Version is an auto-property that the constructor does not touch; like the other ints it
        /// still starts at 0.
        /// </summary>
        public int Version { get; set; }

        public int RobotsDisallow
        {
            get { return m_robotsdisallow; }
            set { m_robotsdisallow = value; }
        }

        public int CookieNotFound
        {
            get { return m_cookienotfound; }
            set { m_cookienotfound = value; }
        }

        public int NoIndexPage
        {
            get { return m_noindexpage; }
            set { m_noindexpage = value; }
        }

        public int NoShows
        {
            get { return m_noshows; }
            set { m_noshows = value; }
        }

        public int DateTimeError
        {
            get { return m_datetimeerror; }
            set { m_datetimeerror = value; }
        }

        public int NoTitle
        {
            get { return m_notitle; }
            set { m_notitle = value; }
        }

        public int RunTimeError
        {
            get { return m_runtimeerror; }
            set { m_runtimeerror = value; }
        }

        /// <summary>
        /// The explicit zeroing matches C#'s default for int fields, so every counter begins at 0
        /// and changes only when callers use the setters.
        /// </summary>
        public SiteIniSummary()
        {
            m_channelsmax = 0;
            m_channelsinactive = 0;
            m_robotsdisallow = 0;
            m_cookienotfound = 0;
            m_noindexpage = 0;
            m_noshows = 0;
            m_datetimeerror = 0;
            m_notitle = 0;
            m_runtimeerror = 0;
        }
    }
}
