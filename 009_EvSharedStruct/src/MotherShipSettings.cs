using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    /// <summary>
    /// Mother ship stats; the four laser lists are read in up, down, left, right order.
    /// </summary>
    public class MotherShipSettings
    {
        // ship side (who own this ship)
        public string m_ship_side;
        // max life for this ship when initialized
        public int m_ship_life;
        // time to rearm before to fire
        public double m_ship_main_fire_cooldown;
        // ship up laser position
        public List<Vector3> m_ship_up_lasers;
        // ship down laser position
        public List<Vector3> m_ship_down_lasers;
        // ship left laser position
        public List<Vector3> m_ship_left_lasers;
        // ship right laser position
        public List<Vector3> m_ship_right_lasers;
    }

   
    public class MotherShipSettingsReader : ContentTypeReader<MotherShipSettings>
    {
        protected override MotherShipSettings Read(ContentReader input, MotherShipSettings existingInstance)
        {
            MotherShipSettings l_result = new MotherShipSettings();

            l_result.m_ship_side = input.ReadString();
            l_result.m_ship_life = input.ReadInt32();
            // Cooldown is stored as a double here, so the writer must emit 8 bytes.
            l_result.m_ship_main_fire_cooldown = input.ReadDouble();
            l_result.m_ship_up_lasers = input.ReadObject<List<Vector3>>();
            l_result.m_ship_down_lasers = input.ReadObject<List<Vector3>>();
            l_result.m_ship_left_lasers = input.ReadObject<List<Vector3>>();
            l_result.m_ship_right_lasers = input.ReadObject<List<Vector3>>();

            return l_result;
        }
    }
}
