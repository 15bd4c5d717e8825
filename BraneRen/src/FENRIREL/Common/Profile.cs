/*
 * Times a code section over repeated runs: enter restarts a stopwatch, and leave stops it and adds
 * its elapsed Stopwatch ticks to a running total.
 */
using System.Diagnostics;

namespace FENRIREL.Common
{
    class Profile
    {
        uint cnt_enter;
        uint cnt_leave;
        Stopwatch timer;
        long sum_avg_ticks;

        public long avg_ticks
        {
            get
            {
                // Example: runs of 100, 200 and 301 ticks give a total of 601 and an integer
                // average of 200; with no finished run the result is 0.
                if (cnt_leave > 0)
                    return sum_avg_ticks / cnt_leave;

                return 0;
            }
        }
        public long total_ticks
        {
            get
            {
                return sum_avg_ticks;
            }
        }
        public uint calls
        {
            get
            {
                return cnt_enter;
            }
        }
        public Profile()
        {
            cnt_enter = 0;
            cnt_leave = 0;
            sum_avg_ticks = 0;
            timer = new Stopwatch();
        }

        public void enter()
        {
            cnt_enter++;
            timer.Reset();
            timer.Start();
        }

        public void leave()
        {
            timer.Stop();
            cnt_leave++;
            sum_avg_ticks += timer.ElapsedTicks;
        }
    }
}
