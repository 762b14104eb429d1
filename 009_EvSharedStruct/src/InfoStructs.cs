/*
 * Plain public data holders for race, championship and car descriptions, grouped under one
 * settings root that WipeZeroSettingsReader fills from content.
 */
using System.Collections.Generic;

namespace EvSharedStruct
{
    /// <summary>
    /// Each race has internal and display names, a difficulty value, a description and an image
    /// reference.
    /// </summary>
    public class RaceInfo
    {
        public string m_real_name;
        public string m_screen_name;
        public int m_difficulty;
        public string m_description;
        public string m_image;
    }

    public class ChampionshipInfo
    {
        public string m_real_name;
        public string m_screen_name;
        public string m_description;
    }

    public class CarInfo
    {
        public string m_real_name;
        public string m_screen_name;
        public string m_description;

        public string m_image;

        /// <summary>
        /// Car handling stats are stored as raw floats, with no range checks here.
        /// </summary>
        public float m_mass;
        public float m_speed;
        public float m_acceleration;
        public float m_boost;
        public float m_angle;
        public float m_grip;
    }

    /// <summary>
    /// Root object whose three lists are assigned from ReadObject calls in the order races,
    /// championships, cars.
    /// </summary>
    public class WipeZeroSettings
    {
        public List<RaceInfo>           m_races_info;
        public List<ChampionshipInfo>   m_championship_info;
        public List<CarInfo>            m_car_info;
    }

}
