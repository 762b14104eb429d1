/*
 * Runs a high jump as a variant of the long jump event. The runner approaches along a straight
 * line to its start position while turning at a constant rate. When the jump state begins, the bar
 * model is placed at the best jump height. DropBar lowers the bar by 7 units per second down to
 * height 0, and SetBarOnFloor puts it at floor level at once. Each player config gets a
 * HighJumpAttendee runner.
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
    class HighJumpEvent : LongJumpEvent
    {
        public const float HIGH_JUMP_DISTANCE_TO_RUN = 10.52f;
        public const float HIGH_JUMP_FLOOR_ALTITUDE = 0.522f;
        /// <summary>
        /// The normalized vector gives the run direction. start_to_jump lies this far before the
        /// start position, so the runner reaches a_start_position after about 10.39 units, the
        /// length of the vector.
        /// </summary>
        public readonly static Vector3 OFFSET_FROM_JUMP_POINT = new Vector3(-8.81f, 0.0f, 5.5f);
        private const float BAR_Y_HEIGHT_OFFSET = 0f; 
 
        /// <summary>
        /// Overwritten on every position call.
        /// </summary>
        private Vector3 start_to_jump;

        // The horizontal bar you must pass over to make a valid high jump
        private EvModel m_bar_model;

        /// <summary>
        /// Radians of turn per unit run: from the 90° base, 10.52 units of run add about 90°,
        /// ending at 180°.
        /// </summary>
        private float ROTATION_SPEED = MathHelper.ToRadians(8.555133f);
        private float BASE_ROTATION = MathHelper.ToRadians(90.0f);

        private readonly static Vector3 BAR_OFFSET_FROM_START_BLOCK = new Vector3(-0.837f, 0, 0);

        // PARAMETERS ------------------------------------------------------------------
        // File containing the horizontal bar model
        private readonly string HORIZONTAL_BAR_MODEL_NAME = "Stadium\\highjump_bar";

        public HighJumpEvent(EvEngine a_engine, ContentManager a_content_manager,
            GameScreen.GameScreen a_game_screen, EventType a_event_type)
            : base(a_engine, a_content_manager, a_game_screen, a_event_type)
        {//Load the horizontal bar model
            m_bar_model = m_engine.CreateModel(HORIZONTAL_BAR_MODEL_NAME, a_content_manager);

        }

        public override Vector3 CalculateAvatarPosition(int a_player_index, float a_distance_run, Vector3 a_start_position, Vector3 a_start_direction)
        {
            start_to_jump = a_start_position - OFFSET_FROM_JUMP_POINT;
            Vector3 new_position = start_to_jump + (a_distance_run * Vector3.Normalize(OFFSET_FROM_JUMP_POINT));
            return new_position;
        }

        // the runner turns as it runs
        public override void CalculateAvatarWorld(ref Matrix a_avatar_orientation_matrix, Vector3 a_avatar_position, float a_distance_run, int a_player_index)
        {
            float rotation = ROTATION_SPEED * a_distance_run + BASE_ROTATION;
            // CreateRotationY has no translation, so the position is set on the next line.
            a_avatar_orientation_matrix = Matrix.CreateRotationY(rotation);
            a_avatar_orientation_matrix.Translation = a_avatar_position;
        }

        protected override void CreateAttendee()
        {
            for (int i = 0; i < m_runners.Length; i++)
            {
                m_runners[i] = new HighJumpAttendee(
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

        internal override void DropBar(GameTime a_game_time)
        {//Update this event bar position (if there is a bar)
            // At 60 frames per second one frame lowers the bar by about 0.117; the clamp below
            // stops it at 0.
            m_bar_model.Position = new Vector3(m_bar_model.Position.X,
                m_bar_model.Position.Y - (((float)a_game_time.ElapsedGameTime.TotalSeconds) * 7), m_bar_model.Position.Z);
            if(m_bar_model.Position.Y < 0)
            {
                m_bar_model.Position = new Vector3(m_bar_model.Position.X, 0, m_bar_model.Position.Z);
            }
        }

        /// <summary>
        /// Should be called before(at the same frame) high jump itself start
        /// </summary>
        /// <param name="a_height">Height of the bar</param>
        public void SetBar(float a_height)
        {
            // Heights below 1.54 are raised to 1.54, so a best jump of 0 puts the bar at 1.54.
            if (a_height < 1.54f)
            {
                a_height = 1.54f;
            }

            EvStartingBlock start_block = m_engine.GetStartingBlock(EvStartingBlockSettings.EvStartingBlockType.BAR, 
                EvStartingBlockSettings.EvStartingEntityBlockID.EID_0);

            // The bar sits above the BAR starting block EID_0, moved 0.837 toward −X and raised by
            // the height minus BAR_Y_HEIGHT_OFFSET.
            m_bar_model.Position =
                start_block.Position + BAR_OFFSET_FROM_START_BLOCK + (Vector3.UnitY * (a_height - BAR_Y_HEIGHT_OFFSET));
        }

        //Hides the bar (Placed to its rest)
        internal override void SetBarOnFloor()
        {
            m_bar_model.Position = new Vector3(m_bar_model.Position.X, 0 + BAR_Y_HEIGHT_OFFSET, m_bar_model.Position.Z);
        }
        protected override void BeginStartJumpEventState()
        {
            // The bar is set from the best jump so far before the base state begins, which meets
            // SetBar's same-frame requirement.
            this.SetBar(m_best_event_jump.m_distance_jumped);
            base.BeginStartJumpEventState();
        }
    }
}
