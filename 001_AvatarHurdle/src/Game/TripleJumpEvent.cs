/*
 * Runs a triple jump as a variant of the long jump event, with TripleJumpAttendee runners and a
 * jump board model loaded at construction. Initialize does the base setup first. It then puts the
 * board 37.165 units along +X from the PICTO starting block EID_0 and makes it visible. Last, it
 * moves the referee to X 27.7 and keeps the referee's Y and Z.
 */
using EvSharedStruct;
using Calvovio.EvGameEntity;
using Calvovio;
using Calvovio.EvGraphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using AvatarHurdle.Game.GameObject;
using AvatarHurdle.GameScreen;

namespace AvatarHurdle.Game
{
    class TripleJumpEvent : LongJumpEvent
    {
        /// <summary>
        /// X distance from the PICTO block to the jump board.
        /// </summary>
        public const float TRIPLE_JUMP_DISTANCE_TO_RUN = 37.165f;

        // Model that define jump board (for a triple jump)
        private EvModel m_jump_board_model;

        // PARAMETERS ------------------------------------------------------------------
        // File containing jump_board model
        private readonly string JUMP_BOARD_MODEL_NAME = "Stadium\\jumpboard";

        public TripleJumpEvent(EvEngine a_engine, ContentManager a_content_manager,
            GameScreen.GameScreen a_game_screen, EventType a_event_type)
            : base(a_engine, a_content_manager, a_game_screen, a_event_type)
        {//Load jump_board model
            m_jump_board_model = m_engine.CreateModel(JUMP_BOARD_MODEL_NAME, a_content_manager);
        }

        protected override void CreateAttendee()
        {
            // One attendee per runner slot; slot i uses starting block ID i and player config i.
            for (int i = 0; i < m_runners.Length; i++)
            {
                m_runners[i] = new TripleJumpAttendee(
					m_engine,
                    this,
                    (EvStartingBlockSettings.EvStartingEntityBlockID)i,
                    m_game_screen.PlayerConfigArray[i].Avatar,
                    m_game_screen.PlayerConfigArray[i].IsHuman,
                    m_game_screen.PlayerConfigArray[i].NickName,
                    m_game_screen.PlayerConfigArray[i].Country,
                    m_event_type);
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            
            // The board starts at the position of the PICTO block and is then moved along X below.
            m_jump_board_model.Position = m_engine.GetStartingBlock(
                EvStartingBlockSettings.EvStartingBlockType.PICTO, EvStartingBlockSettings.EvStartingEntityBlockID.EID_0)
                .Position;

            ((DrawableGameComponent)m_jump_board_model).Visible = true;
            // Computes model position
            m_jump_board_model.Position = new Vector3(
                m_jump_board_model.Position.X + TRIPLE_JUMP_DISTANCE_TO_RUN,
                m_jump_board_model.Position.Y,
                m_jump_board_model.Position.Z);

            // Only the referee's X changes.
            m_referee.Position = new Vector3(27.7f, m_referee.Position.Y, m_referee.Position.Z);
        }
    }
}
