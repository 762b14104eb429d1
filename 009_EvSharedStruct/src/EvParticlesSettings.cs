/*
 * Parameters for one particle emitter: the effect and technique, emission angle ranges, speeds,
 * lifetime, blending and timing. Only the effect needs releasing. Dispose frees it and then clears
 * the field.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EvSharedStruct
{
    public class EvParticlesSettings: IEvReflectionable
    {
        public Effect m_effect;
        /// <summary>
        /// Setting the field to null after disposing means a second call finds null and does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_effect != null)
            {
                m_effect.Dispose();
                m_effect = null;
            }
        }

        public string m_technique_name;
		public int m_max_particles_count = 100;
		public float m_min_yaw = 0;
		/// <summary>
		/// Yaw and pitch both default to the full range from 0 to 2π.
		/// </summary>
		public float m_max_yaw = MathHelper.TwoPi;
		public float m_min_pitch = 0;
		public float m_max_pitch = MathHelper.TwoPi;
		public float m_distance_from_point_of_emission = 0.0f;
		/// <summary>
		/// Both speeds default to 0, so particles keep still unless a range is set.
		/// </summary>
		public float m_min_speed = 0.0f;
		public float m_max_speed = 0.0f;
		public TimeSpan m_life = TimeSpan.FromSeconds(1.0d);
		public float m_emitter_velocity = 1.0f;
        /// <summary>
        /// Source alpha with inverse source alpha is ordinary alpha blending.
        /// </summary>
        public Blend m_source_blend = Blend.SourceAlpha;
        public Blend m_destination_blend = Blend.InverseSourceAlpha;
		
		public float m_particle_period = 0.1f;
        public float m_emmission_duration = 1.0f;
        public float m_emmiter_life_cycle = 1.0f;
		public bool m_loop = true;
    }


}
