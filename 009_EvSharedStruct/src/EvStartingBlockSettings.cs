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
            END_LEVEL
        }

        /// <summary>
        /// Zero-based player slots.
        /// </summary>
        public enum EvStartingEntityBlockID
        {
            PLAYER_ONE = 0,
            PLAYER_TWO,
            PLAYER_THREE,
            PLAYER_FOUR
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
