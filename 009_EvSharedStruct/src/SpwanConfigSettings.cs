/*
 * Describes enemy spawning per level as a list of spawn configs, each with type and side
 * percentage arrays, a maximum distance and a spawn period, plus the boss type. Initialize on the
 * settings passes the call to every config in list order.
 */
using System.Collections.Generic;

namespace EvSharedStruct
{
    public class SpwanConfigSettings
    {
        /// <summary>
        /// Values run from Basic_NPC at 0 to BigBoss_NPC at 9, with No_Type at 10. The aliases
        /// reuse these values, while SIMPLE_GIRL through NPC_FIGHTER continue after No_Type as 11
        /// to 15.
        /// </summary>
        public enum NPCType
        {
            Basic_NPC = 0, //Pang
            Basic_type_B_NPC, //Pang B-type
            Saw_NPC, //Saw
            Pipe_NPC, //Mart
            Knife_NPC, //Ivan
            Bat_NPC, //Panda
            Boomerang_NPC, //Max
            Bully_NPC, //Xhung
            Geek_NPC, //Blarc
            BigBoss_NPC, //Lord Xhee
            No_Type,

            // Names the fight uses: the spawn data is indexed in the order above.
            BASE = Basic_NPC,
            SIMPLE_GUY = Basic_NPC,
            BASE_B = Basic_type_B_NPC,
            NORMAL_GIRL = Basic_type_B_NPC,
            SAW = Saw_NPC,
            PIPE = Pipe_NPC,
            KNIFE_THROWER = Knife_NPC,
            BAT = Bat_NPC,
            BOOMERANG = Boomerang_NPC,
            BULLY = Bully_NPC,
            GEEK = Geek_NPC,
            BIG_BOSS = BigBoss_NPC,
            NOTHING_CAN_SPAW = No_Type,
            SIMPLE_GIRL,
            AXE_KILLER,
            BOSS_BEAR,
            NPC_ISIS,
            NPC_FIGHTER,
        }
        public class SpawConfig
        {
            [Microsoft.Xna.Framework.Content.ContentSerializerAttribute]
            public float[] TypePercentages;
            [Microsoft.Xna.Framework.Content.ContentSerializerAttribute]
            public float[] SidePercentages;
            [Microsoft.Xna.Framework.Content.ContentSerializerAttribute]
            public float MaxDist { get; set; }
            [Microsoft.Xna.Framework.Content.ContentSerializerAttribute]
            public float SpawnPeriod { get; set; }

            public void Initialize()
            {
                for (int i = 0; i < TypePercentages.Length - 1; ++i)
                {

                }
            }
        }

        public List<SpawConfig> m_level_config;
        public NPCType m_boss_type;

        public void Initialize()
        {
            // A null m_level_config makes the foreach throw a NullReferenceException, so the list
            // must be loaded before this call.
            foreach (SpawConfig config in m_level_config)
            {
                config.Initialize();
            }
        }

    }
}
