/*
 * Named timers that register themselves in a shared static list; Start begins a fresh stopwatch
 * and Stop adds its elapsed seconds to a period total and a running total.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;
using Calvovio.EvDebug;

namespace Calvovio.EvProfiler
{
    public class EvProfiler
    {
        public static List<EvProfiler> AllProfilers = new List<EvProfiler>(); 
        private string m_name;
        private double m_elapsed_time;

        private Stopwatch m_stop_watch;
        private double m_cumulated_elapsed_time;

        public EvProfiler(string name)
        {
            m_name = name;
            
            AllProfilers.Add(this);
        }

        public void Start()
        {
            m_stop_watch = Stopwatch.StartNew();
        }

        public void Stop()
        {
            // Stop needs an earlier Start, as the stopwatch is only created there.
            m_elapsed_time += m_stop_watch.Elapsed.TotalSeconds;
            m_cumulated_elapsed_time += m_stop_watch.Elapsed.TotalSeconds;
        }

        public void Print(double totalTime, int a_total_frames_count)
        {
            // Only the period total is cleared; the running total keeps growing.
            m_elapsed_time = 0;
        }
        
    }
}
