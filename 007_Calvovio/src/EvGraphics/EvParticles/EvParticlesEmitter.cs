using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Calvovio.EvGraphics.EvParticles
{
    /// <summary>
    /// Used as a base class for both classic and GPU sided emitters. Controls how ofter particle are created
    /// </summary>
    public class EvParticlesEmitter
    {
        // --- graphics ---
        private EvParticlesSystem m_particles_system;
        
        // --- local var ---
        
        // position where particle are emited, new particles are not create before the element has move
        // It is also used to create a bunch of particle in between 2 update calls
        protected Vector3 m_old_position;
        
        /// <summary>
        /// timing variables
        /// </summary>
        private float m_start_cycle_time = float.MaxValue;
        // Used to create a bunch of particle in between 2 update calls
        private float m_time_remaining;
        /// <summary>
        /// Time between 2 emitted particle
        /// </summary>
        private float m_particle_period;

        /// <summary>
        /// Orientation applied to emitted particles
        /// </summary>
        private Matrix m_orientation = Matrix.Identity;

        #region properties
        /// <summary>
        /// The emitter owns its particle system.
        /// </summary>
        public EvParticlesSystem System
        {
            get { return m_particles_system; }
            set { m_particles_system = value; }
        }

        /// <summary>
        /// Set the rotation of this emitter.
        /// </summary>
        public Matrix Orientation
        {
            set
            {
                // Gets the orientation.
                m_orientation = value;
                // Removes the translation (for optimization)
                m_orientation.M41 = m_orientation.M42 = m_orientation.M43 = 0;
            }
        }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="a_particles_system">particle system used by the emitter</param>
        public EvParticlesEmitter(EvParticlesSystem a_particles_system)
        {
            m_particles_system = a_particles_system;
        }
        /// <summary>
        /// return true if the emitter is emitting particles
        /// </summary>
        public bool IsPlaying
        {
            // float.MaxValue marks the stopped state; Start and Stop switch this value.
            get { return m_start_cycle_time != float.MaxValue; }
        }
        /// <summary>
        /// Method for updating emitter like in particles system update method
        /// </summary>
        /// <param name="a_game_time">time elapsed</param>
        /// <param name="newPosition">If we want to emit a big burst of new particles, through 2 calls of this method</param>
        public void Update(GameTime a_game_time, Vector3 a_new_position)
        {
            // Get the internal period of particle for this system.
            m_particle_period = m_particles_system.Period;
            // Make sure we only update while running
            if ((m_particle_period != 0f) && (m_start_cycle_time != float.MaxValue))
            {
                // Compute elapsed time in seconds
                float l_time_elapsed = (float)a_game_time.ElapsedGameTime.TotalSeconds;
                // Time is taken as float seconds, so precision falls as total game time grows.
                float l_total_time = (float)a_game_time.TotalGameTime.TotalSeconds;

                // If our cycle time has elapsed
                if (m_particles_system.IsEmmiterLooping && 
                    (l_total_time - m_start_cycle_time > m_particles_system.EmmiterLifeTime))
                {
                    // Start a new cycle
                    m_start_cycle_time = l_total_time;
                }

                // While the cycle life time hasn't been reached and delta time > 0 then emit particle(s)
                if (((l_total_time - m_start_cycle_time) < m_particles_system.EmmisionDuration) && (l_time_elapsed > 0f))
                {

                    // The leftover from the last frame is carried forward so the emission rate
                    // does not depend on frame length. For example, period 0.1, carry 0.05 and
                    // frame 0.12 give 0.17: one particle, then 0.07 carried over.
                    float l_time_emit_particle = m_time_remaining + l_time_elapsed;
                    // Starting at minus the carry puts the first particle at the right time offset
                    // inside this frame.
                    float l_time_emitted = -m_time_remaining;

                    // Spawn in new particles if we are moving.
                    if (a_new_position != m_old_position)
                    {
                        // Get the velocity (direction) and amount to move between positions.
                        Vector3 l_emmiter_velocity = (a_new_position - m_old_position) / l_time_elapsed;

                        // While remaining cycle time is enough for at least 1 particle
                        while (l_time_emit_particle > m_particle_period)
                        {
                            l_time_emitted += m_particle_period;
                            l_time_emit_particle -= m_particle_period;
                            // Get interpolation factor
                            float l_spacial_factor = l_time_emitted / l_time_elapsed;
                            // Interpolate a new particle emmition position in space proportionnaly to the particle to be emnitted factor
                            Vector3 l_emst_pos = Vector3.Lerp(m_old_position, a_new_position, l_spacial_factor);


                            m_particles_system.CreateParticle(l_emst_pos, l_emmiter_velocity, m_orientation);
                        }
                    }
                    else
                    {
                        // Spawn in new particles if we are not.
                        while (l_time_emit_particle > m_particle_period)
                        {
                            l_time_emitted += m_particle_period;
                            l_time_emit_particle -= m_particle_period;

                            m_particles_system.CreateParticle(m_old_position, Vector3.Zero, m_orientation);// no spatial push if we are only spawning particles here
                        }
                    }
                    m_time_remaining = l_time_emit_particle;
                }
            }
            // Kept while stopped as well, so Start, or the first Update afterwards, does not
            // interpolate across a large jump.
            m_old_position = a_new_position;
        }

        /// <summary>
        /// Start a particle emitter
        /// </summary>
        /// <param name="a_position">position where to start emitting particles</param>
        /// <param name="a_game_time">total elapsed(in seconds) time</param>

        public virtual void Start(Vector3 a_position, GameTime a_game_time)
        {
            // remember when the game started this
            m_start_cycle_time = (float)a_game_time.TotalGameTime.TotalSeconds;
            // Start makes the system visible again, undoing Stop(false).
            m_particles_system.Visible = true;
            // book keeping
            m_old_position = a_position;
        }

        /// <summary>
        /// Stop a particle emitter
        /// </summary>
        public virtual void Stop() { Stop(true); }

        /// <summary>
        /// Stop a particle emitter, particles will be displayed or not, according to a_visible_flag
        /// </summary>
        /// <param name="a_visible_flag">if false, will stop showing particles created before stop() call all of a sudden</param>

        public virtual void Stop(bool a_visible_flag)
        {
            // set these blocking times so it stops emitting particles
            m_start_cycle_time = float.MaxValue;
            m_particles_system.Visible = a_visible_flag; // if false, particle created before this stop call will just disappear
        }
    }
}
