using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    /// <summary>
    /// Destroyer stats with one laser, one rocket and four reactors, all read in declaration order.
    /// </summary>
    public class DestroyerSettings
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
        public Vector3 m_ship_laser;
        // ship rocket1
        public Vector3 m_ship_rocket;
        // ship reactor1
        public Vector3 m_ship_reactor1;
        // ship reactor2
        public Vector3 m_ship_reactor2;
        // ship reactor3
        public Vector3 m_ship_reactor3;
        // ship reactor4
        public Vector3 m_ship_reactor4;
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

    public class DestroyerSettingsReader : ContentTypeReader<DestroyerSettings>
    {
        /// <summary>
        /// Reads the same common header as the hunter, then this class's own attachment points.
        /// </summary>
        protected override DestroyerSettings Read(ContentReader input, DestroyerSettings existingInstance)
        {
            DestroyerSettings l_result = new DestroyerSettings();

            l_result.m_ship_side = input.ReadString();
            l_result.m_ship_life = input.ReadInt32();
            l_result.m_ship_mass = input.ReadDouble();
            l_result.m_ship_thrust = input.ReadDouble();
            l_result.m_ship_max_speed = input.ReadDouble();
            l_result.m_ship_turning_coefficient = input.ReadSingle();
            l_result.m_ship_main_fire_cooldown = input.ReadDouble();
            l_result.m_ship_auxiliary_fire_cooldown = input.ReadDouble();
            l_result.m_ship_max_rockets = input.ReadInt32();
            l_result.m_ship_laser = input.ReadVector3();
            l_result.m_ship_rocket = input.ReadVector3();
            // The four reactor positions must be written in order 1 to 4.
            l_result.m_ship_reactor1 = input.ReadVector3();
            l_result.m_ship_reactor2 = input.ReadVector3();
            l_result.m_ship_reactor3 = input.ReadVector3();
            l_result.m_ship_reactor4 = input.ReadVector3();
            l_result.m_ship_reactor_particles = input.ReadString();
            l_result.m_ship_inside_view = input.ReadVector3();
            l_result.m_ship_near_view = input.ReadVector3();
            l_result.m_ship_far_view = input.ReadVector3();
            l_result.m_ship_zoom = input.ReadVector3();

            return l_result;
        }
    }
}
