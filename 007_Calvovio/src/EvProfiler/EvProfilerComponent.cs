/*
 * Adds up elapsed game time and frames on each update and, once five seconds have built up, has
 * every profiler print its stats using those totals.
 */
using Microsoft.Xna.Framework;

namespace Calvovio.EvProfiler
{
    class EvProfilerComponent : GameComponent
    {
        // total accumulated time
        private double m_total_time;
        // total number of frames
        private int m_total_frames_count;

        public EvProfilerComponent(Game game) : base(game) { }

        // called every frame
        public override void Update(GameTime gameTime)
        {
            m_total_time += gameTime.ElapsedGameTime.TotalSeconds;
            m_total_frames_count++;

            // print stats every 5 seconds
            if (m_total_time >= 5)
            {
                foreach (EvProfiler prof in EvProfiler.AllProfilers)
                {
                    prof.Print(m_total_time, m_total_frames_count);
                }
                // Only the time is reset here; the frame count keeps growing, so each Print
                // receives the frames counted since the component started.
                m_total_time = 0;
            }
        }
    }
}
