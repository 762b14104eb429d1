using Microsoft.Xna.Framework;

namespace EvSharedStruct
{
    /// <summary>
    /// Settings for starting blocks
    /// </summary>
    public class EvStartingBlockSettings
    {
        /// <summary>
        /// Values are positional from zero, so inserting a member renumbers every later one in
        /// stored data.
        /// </summary>
        public enum EvStartingBlockType
        {
            STARTING_BLOCK_100_TYPE = 0,
            PODIUM_BLOCK_TYPE,
            STARTING_BLOCK_200_TYPE,
            STARTING_BLOCK_400_TYPE,
            STARTING_BLOCK_LONG_JUMP_TYPE,
            STARTING_BLOCK_TRIPLE_JUMP_TYPE,
            STARTING_BLOCK_HIGH_JUMP_TYPE,
            STARTING_BLOCK_PENALTY_KICK,
            STARTING_BLOCK_PIN_POSITION,
            STARTING_BLOCK_110_TYPE,
            START_LEVEL,
            END_LEVEL,

            // Names the games use for the same blocks, then the blocks only they place.
            EVA_PODIUM = PODIUM_BLOCK_TYPE,
            STADIUM_PODIUM = PODIUM_BLOCK_TYPE,
            EVT_200_WARM_UP = STARTING_BLOCK_200_TYPE,
            EVT_400_WARM_UP = STARTING_BLOCK_400_TYPE,
            BLOCK_TYPE_LONG_JUMP = STARTING_BLOCK_LONG_JUMP_TYPE,
            TYPE_2 = STARTING_BLOCK_TRIPLE_JUMP_TYPE,
            HIGH_JUMP_LANDING = STARTING_BLOCK_HIGH_JUMP_TYPE,
            PILES = STARTING_BLOCK_PIN_POSITION,
            EVT_110_HURDLE_WARM_UP = STARTING_BLOCK_110_TYPE,
            PICTO,
            BAR,
            HURDLE,
            B100mHurdles,
            AVATARS_POSITION
        }

        /// <summary>
        /// Zero-based player slots.
        /// </summary>
        public enum EvStartingEntityBlockID
        {
            PLAYER_ONE = 0,
            PLAYER_TWO,
            PLAYER_THREE,
            PLAYER_FOUR,

            // Names the games use; the named blocks stay out of the range cast from player numbers.
            EID_0 = PLAYER_ONE,
            NONE = 100,
            REGULAR_TIME_TRIAL
        }

        public EvStartingBlockType TYPE;
        public EvStartingEntityBlockID ENTITY_ID;
        public Matrix WORLD_MATRIX = Matrix.Identity;

        /// <summary>
        /// Blocks start hidden unless the data sets otherwise.
        /// </summary>
        public bool HIDDEN = true;
    }
}
