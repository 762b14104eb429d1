using Microsoft.Xna.Framework;

namespace EvSharedStruct
{
    /// <summary>
    /// Plain data holder for one cruiser type; it has no reader here, so its fields are filled by
    /// whatever loads it. Laser, rocket and reactor fields are mount positions, the two trail
    /// system fields name particle systems, and the view fields hold the camera offsets for each
    /// view mode.
    /// </summary>
    public class CruiserSettings
    {
        /// <summary>
        /// Ship info
        /// </summary>
        public string m_ship_side;

        /// <summary>
        /// Life of the ship
        /// </summary>
        public int m_ship_life;

        /// <summary>
        /// Mass of the ship
        /// </summary>
        public double m_ship_mass;

        /// <summary>
        /// Thrust
        /// </summary>
        public double m_ship_thrust;
        
        /// <summary>
        /// Max speed
        /// </summary>
        public double m_ship_max_speed;
        
        /// <summary>
        /// Turning speed
        /// </summary>
        public float m_ship_turning_coefficient;
        
        /// <summary>
        /// Main fire cool down
        /// </summary>
        public double m_ship_main_fire_cooldown;
        /// <summary>
        /// Aux fire cooldown
        /// </summary>
        public double m_ship_auxiliary_fire_cooldown;
        /// <summary>
        /// Max rockets
        /// </summary>
        public int m_ship_max_rockets;
        /// <summary>
        /// Main laser position
        /// </summary>
        public Vector3 m_ship_main_laser;
        /// <summary>
        /// Side laser 1 position
        /// </summary>
        public Vector3 m_ship_left_laser1;
        /// <summary>
        /// Side laser 2 position
        /// </summary>
        public Vector3 m_ship_left_laser2;
        /// <summary>
        /// Side laser 3 position
        /// </summary>
        public Vector3 m_ship_left_laser3;
        /// <summary>
        /// Side laser 4 position
        /// </summary>
        public Vector3 m_ship_left_laser4;
        /// <summary>
        /// Side laser 1 position
        /// </summary>
        public Vector3 m_ship_right_laser1;
        /// <summary>
        /// Side laser 2 position
        /// </summary>
        public Vector3 m_ship_right_laser2;
        /// <summary>
        /// Side laser 3 position
        /// </summary>
        public Vector3 m_ship_right_laser3;
        /// <summary>
        /// Side laser 4 position
        /// </summary>
        public Vector3 m_ship_right_laser4;
        /// <summary>
        /// Rocket position
        /// </summary>
        public Vector3 m_ship_rocket;
        /// <summary>
        /// Big reactor
        /// </summary>
        public Vector3 m_ship_big_reactor;
        /// <summary>
        /// Side little reactor
        /// </summary>
        public Vector3 m_ship_little_reactor1;
        /// <summary>
        /// Side little reactor
        /// </summary>
        public Vector3 m_ship_little_reactor2;
        /// <summary>
        /// Big reactor trail system
        /// </summary>
        public string m_ship_big_reactor_trail_system;
        /// <summary>
        /// Little reactor trail system
        /// </summary>
        public string m_ship_little_reactor_trail_system;

        //public Ship view
        /// <summary>
        /// Inside view
        /// </summary>
        public Vector3 m_ship_inside_view;
        /// <summary>
        /// Near view
        /// </summary>
        public Vector3 m_ship_near_view;
        /// <summary>
        /// Far view
        /// </summary>
        public Vector3 m_ship_far_view;
        /// <summary>
        /// Zoom
        /// </summary>
        public Vector3 m_ship_zoom;
    }
}
