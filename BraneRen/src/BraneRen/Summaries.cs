/*
 * Totals for a whole run: update and new-show counts, overall and per-update time, and one
 * SiteIniSummary for each string key. Unlike Monitoring, every value here is set from outside and
 * the class computes nothing.
 */
using System;
using System.Collections.Generic;

namespace BraneRen
{
    class Summaries
    {
        //nbrOfUpdates
        private int m_nbrOfUpdates;
        //nbrOfNewShows
        private int m_nbrOfNewShows;
        //timeAllUpdates
        private TimeSpan m_timeAllUpdates;
        //timePerUpdate
        private TimeSpan m_timePerUpdate;
        //siteiniSummaries
        private Dictionary<string, SiteIniSummary> m_siteinisummaries;

        public int NbrOfUpdates
        {
            get { return m_nbrOfUpdates; }
            set { m_nbrOfUpdates = value; }
        }
        public int NbrOfNewShows
        {
            get { return m_nbrOfNewShows; }
            set { m_nbrOfNewShows = value; }
        }

        public TimeSpan tsTimeAllUpdates
        {
            get { return m_timeAllUpdates; }
            set { m_timeAllUpdates = value; }
        }

        public TimeSpan tsTimePerUpdate
        {
            get { return m_timePerUpdate; }
            set { m_timePerUpdate = value; }
        }

        public Dictionary<string, SiteIniSummary> SiteIniSummaries
        {
            get { return m_siteinisummaries; }
            set { m_siteinisummaries = value; }
        }

        /// <summary>
        /// Counts start at 0 and the dictionary starts empty, while the two TimeSpan fields keep
        /// their default of zero length.
        /// </summary>
        public Summaries()
        {
            m_nbrOfUpdates = 0;
            m_nbrOfNewShows = 0;
            SiteIniSummaries = new Dictionary<string, SiteIniSummary>();
        }

     }
}
