using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace EvSharedStruct
{
    /// <summary>
    /// Hunter stats; the reader order below defines the binary layout.
    /// </summary>
    public class HunterSettings
    {
        // ship side (who own this ship)
        public string m_ship_side;
        // max life for this ship when initialized
        public int m_ship_life;
        // ship mass
        public double m_ship_mass;
        // ship max thrust force you can apply
        public double m_ship_thrust;
        // ship max speed
        public double m_ship_max_speed;
        // ship turning coefficient
        public float m_ship_turning_coefficient;
        // time to rearm before to fire
        public double m_ship_main_fire_cooldown;
        // time to rearm before to fire
        public double m_ship_auxiliary_fire_cooldown;
        // max rockets in the ship
        public int m_ship_max_rockets;
        // ship laser1
        public Vector3 m_ship_laser1;
        // ship laser2
        public Vector3 m_ship_laser2;
        // ship rocket1
        public Vector3 m_ship_rocket1;
        // ship rocket2
        public Vector3 m_ship_rocket2;
        // ship reactor1
        public Vector3 m_ship_reactor;
        // ship reactor particles name
        public string m_ship_reactor_particles;
        // ship point of view inside
        public Vector3 m_ship_inside_view;
        // ship point of view near
        public Vector3 m_ship_near_view;
        // ship point of view far
        public Vector3 m_ship_far_view;
        // ship camera zoom
        public Vector3 m_ship_zoom;
    }

    public class HunterSettingsReader : ContentTypeReader<HunterSettings>
    {
        /// <summary>
        /// Mixed double, float and int reads: mass, thrust and speed are double, turning is float,
        /// so changing a field type breaks every later read.
        /// </summary>
        protected override HunterSettings Read(ContentReader input, HunterSettings existingInstance)
        {
            HunterSettings l_result = new HunterSettings();

            l_result.m_ship_side = input.ReadString();
            l_result.m_ship_life = input.ReadInt32();
            l_result.m_ship_mass = input.ReadDouble();
            l_result.m_ship_thrust = input.ReadDouble();
            l_result.m_ship_max_speed = input.ReadDouble();
            l_result.m_ship_turning_coefficient = input.ReadSingle();
            l_result.m_ship_main_fire_cooldown = input.ReadDouble();
            l_result.m_ship_auxiliary_fire_cooldown = input.ReadDouble();
            // The rocket count sits between the cooldowns and the first vector; moving it shifts
            // all positions.
            l_result.m_ship_max_rockets = input.ReadInt32();
            l_result.m_ship_laser1 = input.ReadVector3();
            l_result.m_ship_laser2 = input.ReadVector3();
            l_result.m_ship_rocket1 = input.ReadVector3();
            l_result.m_ship_rocket2 = input.ReadVector3();
            l_result.m_ship_reactor = input.ReadVector3();
            // The particle name string falls between reactor and view vectors.
            l_result.m_ship_reactor_particles = input.ReadString();
            l_result.m_ship_inside_view = input.ReadVector3();
            l_result.m_ship_near_view = input.ReadVector3();
            l_result.m_ship_far_view = input.ReadVector3();
            l_result.m_ship_zoom = input.ReadVector3();
            
            return l_result;
        }
    }

}
