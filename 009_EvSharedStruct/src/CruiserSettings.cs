using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    /// <summary>
    /// Cruiser stats with a main laser, four left and four right lasers, and two trail systems.
    /// </summary>
    public class CruiserSettings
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
        public Vector3 m_ship_main_laser;
        // ship laser2
        public Vector3 m_ship_left_laser1;
        // ship laser3
        public Vector3 m_ship_left_laser2;
        // ship laser4
        public Vector3 m_ship_left_laser3;
        // ship laser5
        public Vector3 m_ship_left_laser4;
        // ship laser6
        public Vector3 m_ship_right_laser1;
        // ship laser7
        public Vector3 m_ship_right_laser2;
        // ship laser8
        public Vector3 m_ship_right_laser3;
        // ship laser9
        public Vector3 m_ship_right_laser4;
        // ship rocket1
        public Vector3 m_ship_rocket;
        // ship localisation of big reactor
        public Vector3 m_ship_big_reactor;
        // ship first location of reactor1
        public Vector3 m_ship_little_reactor1;
        // ship second location of reactor2
        public Vector3 m_ship_little_reactor2;
        // ship particles reactor1
        public string m_ship_big_reactor_trail_system;
        // ship particles of reactor2
        public string m_ship_little_reactor_trail_system;
        // ship point of view inside
        public Vector3 m_ship_inside_view;
        // ship point of view near
        public Vector3 m_ship_near_view;
        // ship point of view far
        public Vector3 m_ship_far_view;
        // ship camera zoom
        public Vector3 m_ship_zoom;
    }

    public class CruiserSettingsReader : ContentTypeReader<CruiserSettings>
    {
        /// <summary>
        /// Common header as in the other ships, then nine laser positions, left before right.
        /// </summary>
        protected override CruiserSettings Read(ContentReader input, CruiserSettings existingInstance)
        {
            CruiserSettings l_result = new CruiserSettings();

            l_result.m_ship_side = input.ReadString();
            l_result.m_ship_life = input.ReadInt32();
            l_result.m_ship_mass = input.ReadDouble();
            l_result.m_ship_thrust = input.ReadDouble();
            l_result.m_ship_max_speed = input.ReadDouble();
            l_result.m_ship_turning_coefficient = input.ReadSingle();
            l_result.m_ship_main_fire_cooldown = input.ReadDouble();
            l_result.m_ship_auxiliary_fire_cooldown = input.ReadDouble();
            l_result.m_ship_max_rockets = input.ReadInt32();
            l_result.m_ship_main_laser = input.ReadVector3();
            l_result.m_ship_left_laser1 = input.ReadVector3();
            l_result.m_ship_left_laser2 = input.ReadVector3();
            l_result.m_ship_left_laser3 = input.ReadVector3();
            l_result.m_ship_left_laser4 = input.ReadVector3();
            l_result.m_ship_right_laser1 = input.ReadVector3();
            l_result.m_ship_right_laser2 = input.ReadVector3();
            l_result.m_ship_right_laser3 = input.ReadVector3();
            l_result.m_ship_right_laser4 = input.ReadVector3();
            l_result.m_ship_rocket = input.ReadVector3();
            // The big reactor comes before both little ones; the two trail names follow after all
            // reactor positions.
            l_result.m_ship_big_reactor = input.ReadVector3();
            l_result.m_ship_little_reactor1 = input.ReadVector3();
            l_result.m_ship_little_reactor2 = input.ReadVector3();
            l_result.m_ship_big_reactor_trail_system = input.ReadString();
            l_result.m_ship_little_reactor_trail_system = input.ReadString();
            l_result.m_ship_inside_view = input.ReadVector3();
            l_result.m_ship_near_view = input.ReadVector3();
            l_result.m_ship_far_view = input.ReadVector3();
            l_result.m_ship_zoom = input.ReadVector3();

            return l_result;
        }
    }

}
