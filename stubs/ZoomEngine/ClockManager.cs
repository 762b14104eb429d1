// Stand-in for the ZoomEngine animation library (ZoomEngine.Animation): the clock that drives the animations.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ZoomEngine.Animation
{
    /// <summary>
    /// A clock in seconds that its owner advances once a frame with the game time. It steps every
    /// animation started on it and holds them while they run.
    /// </summary>
    public class ClockManager
    {
        #region Fields
        private readonly Game m_game;
        private double m_time;
        private readonly List<Animation> m_running = new List<Animation>();
        private readonly List<Animation> m_to_update = new List<Animation>();
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a clock at time zero for the given game.
        /// </summary>
        public ClockManager(Game a_game)
        {
            m_game = a_game;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Seconds of game time this clock has been advanced by.
        /// </summary>
        internal double Time
        {
            get { return m_time; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Advances the clock by the frame's elapsed game time and steps the running animations.
        /// </summary>
        public void Update(GameTime a_game_time)
        {
            m_time += a_game_time.ElapsedGameTime.TotalSeconds;
            // A copy is stepped, because an animation that ends, or a Complete handler, changes the list.
            m_to_update.Clear();
            m_to_update.AddRange(m_running);
            for (int i = 0; i < m_to_update.Count; i++)
            {
                if (m_to_update[i].IsRunning)
                {
                    m_to_update[i].Step(m_time);
                }
            }
        }

        /// <summary>
        /// Holds a started animation until it ends or is stopped.
        /// </summary>
        internal void Add(Animation a_animation)
        {
            if (!m_running.Contains(a_animation))
            {
                m_running.Add(a_animation);
            }
        }

        /// <summary>
        /// Lets go of an ended or stopped animation.
        /// </summary>
        internal void Remove(Animation a_animation)
        {
            m_running.Remove(a_animation);
        }
        #endregion
    }
}
