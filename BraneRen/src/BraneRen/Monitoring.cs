/*
 * Times repeated updates with a Start/Stop pair and keeps a running total and an average per
 * update.
 */
using System;

namespace BraneRen
{
    class Monitoring
    {
        //nbrOfUpdates
        private int m_nbrOfUpdates;
        //timeAllUpdates
        private TimeSpan m_timeAllUpdates;
        //timePerUpdate
        private TimeSpan m_timePerUpdate;
        private DateTime Ticks= new DateTime();

        public int NbrOfUpdates
        {
            get { return m_nbrOfUpdates; }
            set { m_nbrOfUpdates = value; }
        }

        public TimeSpan tsTimeAllUpdates
        {
            get { return m_timeAllUpdates; }
        }

        public TimeSpan tsTimePerUpdate
        {
            get { return m_timePerUpdate; }
        }

        /// <summary>
        /// set timetax
        /// </summary>
        /// <param name="StartStopReset">"Start" or "Stop" or "Reset"</param>
        public void recordTimePerUpdate(string StartStopReset)
        {
            // Only the exact strings "Start", "Stop" and "Reset" act; any other value, including
            // different casing, is ignored. Start counts the update and stamps the time; Stop adds
            // the elapsed time and divides the total by the count, so 3 updates totalling 90 s
            // give 30 s. Stop with the count still 0 throws DivideByZeroException, and Reset
            // leaves the last average in place.
            switch (StartStopReset)
            {
                case "Start":
                    m_nbrOfUpdates = m_nbrOfUpdates + 1;
                    Ticks = DateTime.Now;
                    break;

                case "Stop":
                    m_timeAllUpdates = m_timeAllUpdates.Add(DateTime.Now.Subtract(Ticks));
                    m_timePerUpdate = new TimeSpan(m_timeAllUpdates.Ticks / m_nbrOfUpdates);
                    break;

                case "Reset":
                    m_nbrOfUpdates = 0;
                    m_timeAllUpdates = new TimeSpan(0,0,0,0,0);
                    break;

                default:
                    break;
            }
        }

    }
}
