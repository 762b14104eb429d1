using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    /// <summary>
    /// Cruiser stats with a main laser, four left and four right lasers, and two trail systems.
    /// Plain data holder for one cruiser type, read by CruiserSettingsReader below. Laser, rocket
    /// and reactor fields are mount positions, the two trail
    /// system fields name particle systems, and the view fields hold the camera offsets for each
    /// view mode.
    /// </summary>
    public class CruiserSettings
    {
        /// <summary>
        /// Ship info
        /// </summary>
        // ship side (who own this ship)
        public string m_ship_side;
        /// <summary>
        /// Life of the ship
        /// </summary>
        // max life for this ship when initialized
        public int m_ship_life;
        /// <summary>
        /// Mass of the ship
        /// </summary>
        // ship mass
        public double m_ship_mass;
        /// <summary>
        /// Thrust
        /// </summary>
        // ship max thrust force you can apply
        public double m_ship_thrust;
        /// <summary>
        /// Max speed
        /// </summary>
        // ship max speed
        public double m_ship_max_speed;
        /// <summary>
        /// Turning speed
        /// </summary>
        // ship turning coefficient
        public float m_ship_turning_coefficient;
        /// <summary>
        /// Main fire cool down
        /// </summary>
        // time to rearm before to fire
        public double m_ship_main_fire_cooldown;
        /// <summary>
        /// Aux fire cooldown
        /// </summary>
        // time to rearm before to fire
        public double m_ship_auxiliary_fire_cooldown;
        /// <summary>
        /// Max rockets
        /// </summary>
        // max rockets in the ship
        public int m_ship_max_rockets;
        /// <summary>
        /// Main laser position
        /// </summary>
        // ship laser1
        public Vector3 m_ship_main_laser;
        /// <summary>
        /// Side laser 1 position
        /// </summary>
        // ship laser2
        public Vector3 m_ship_left_laser1;
        /// <summary>
        /// Side laser 2 position
        /// </summary>
        // ship laser3
        public Vector3 m_ship_left_laser2;
        /// <summary>
        /// Side laser 3 position
        /// </summary>
        // ship laser4
        public Vector3 m_ship_left_laser3;
        /// <summary>
        /// Side laser 4 position
        /// </summary>
        // ship laser5
        public Vector3 m_ship_left_laser4;
        /// <summary>
        /// Side laser 1 position
        /// </summary>
        // ship laser6
        public Vector3 m_ship_right_laser1;
        /// <summary>
        /// Side laser 2 position
        /// </summary>
        // ship laser7
        public Vector3 m_ship_right_laser2;
        /// <summary>
        /// Side laser 3 position
        /// </summary>
        // ship laser8
        public Vector3 m_ship_right_laser3;
        /// <summary>
        /// Side laser 4 position
        /// </summary>
        // ship laser9
        public Vector3 m_ship_right_laser4;
        /// <summary>
        /// Rocket position
        /// </summary>
        // ship rocket1
        public Vector3 m_ship_rocket;
        /// <summary>
        /// Big reactor
        /// </summary>
        // ship localisation of big reactor
        public Vector3 m_ship_big_reactor;
        /// <summary>
        /// Side little reactor
        /// </summary>
        // ship first location of reactor1
        public Vector3 m_ship_little_reactor1;
        /// <summary>
        /// Side little reactor
        /// </summary>
        // ship second location of reactor2
        public Vector3 m_ship_little_reactor2;
        /// <summary>
        /// Big reactor trail system
        /// </summary>
        // ship particles reactor1
        public string m_ship_big_reactor_trail_system;
        /// <summary>
        /// Little reactor trail system
        /// </summary>
        // ship particles of reactor2
        public string m_ship_little_reactor_trail_system;
        /// <summary>
        /// Inside view
        /// </summary>
        // ship point of view inside
        public Vector3 m_ship_inside_view;
        /// <summary>
        /// Near view
        /// </summary>
        // ship point of view near
        public Vector3 m_ship_near_view;
        /// <summary>
        /// Far view
        /// </summary>
        // ship point of view far
        public Vector3 m_ship_far_view;
        /// <summary>
        /// Zoom
        /// </summary>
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
