/*
 * Builds particle system settings from compiled content, reading an effect, a technique name and a
 * fixed sequence of numbers and blend modes. Lifetimes are converted to a TimeSpan and angles from
 * degrees to radians before they are stored.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    /// <summary>
    /// Parser for particules xml file
    /// </summary>
    public class EvParticlesSettingsReader : ContentTypeReader<EvParticlesSettings>
    {
        /// <summary>
        /// Read settings contained in Xml file
        /// </summary>
        /// <param name="input"></param>
        /// <param name="existingInstance"></param>
        /// <returns></returns>
        protected override EvParticlesSettings Read(ContentReader input, EvParticlesSettings existingInstance)
        {
            EvParticlesSettings settings = new EvParticlesSettings();

            //Settings read in this order.
            settings.m_effect = input.ReadObject<Effect>();
            settings.m_technique_name = input.ReadString();
            settings.m_max_particles_count = input.ReadInt32();
            // The lifetime is stored as seconds, so a value of 2.5 becomes a TimeSpan of 2.5
            // seconds.
            settings.m_life = TimeSpan.FromSeconds((double)input.ReadSingle());
            settings.m_emitter_velocity = input.ReadSingle();
            // Yaw and pitch limits arrive in degrees and are kept in radians, so 90 becomes about
            // 1.571.
            settings.m_min_yaw = MathHelper.ToRadians(input.ReadSingle());
            settings.m_max_yaw = MathHelper.ToRadians(input.ReadSingle());
            settings.m_min_pitch = MathHelper.ToRadians(input.ReadSingle());
            settings.m_max_pitch = MathHelper.ToRadians(input.ReadSingle());
            settings.m_distance_from_point_of_emission = input.ReadSingle();
            settings.m_min_speed = input.ReadSingle();
            settings.m_max_speed = input.ReadSingle();
            settings.m_source_blend = input.ReadObject<Blend>();
            settings.m_destination_blend = input.ReadObject<Blend>();
            settings.m_particle_period = input.ReadSingle();
            settings.m_emmission_duration = input.ReadSingle();
            settings.m_emmiter_life_cycle = input.ReadSingle();
            settings.m_loop = input.ReadBoolean();

            // A yaw range may wrap past zero. For 350 to 10 degrees, min is about 6.109 and max
            // about 0.175, so max gains 2π and becomes about 6.458, a 20 degree span instead of a
            // negative one.
            if (settings.m_max_yaw < settings.m_min_yaw)
                settings.m_max_yaw += MathHelper.TwoPi;

            return settings;
        }
    }
}
