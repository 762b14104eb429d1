/*
 * Places ten hurdles in each of four lanes along the same curve the runners follow, and knocks
 * them down on contact. SetHurdlesInPosition runs each hurdle's distance through
 * CalculateAvatarPosition and CalculateAvatarWorld, stores its model world, collision box,
 * position and distance, and stands it up. Initialize calls it after base initialization, and
 * Restart calls it again. Each Update tests every running hurdler only against its own lane's ten
 * hurdles. It then advances the ClockManager that falling hurdles are handed.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Calvovio;
using Calvovio.EvGameEntity;
using Calvovio.EvGraphics;
using AvatarHurdle.GameScreen;
using ZoomEngine.Animation;
using EvSharedStruct;
using System.Diagnostics;

namespace AvatarHurdle.Game
{
    class Hurdle400Event : Dash400Event
    {
        #region Fields

        // Population

        #region Constants

        //hurdle
        const float FIRST_HURDLE_POS = 45f;
        /// <summary>
        /// Hurdles sit at 45 + 35 × i for i = 0 to 9, that is 45, 80, … 360, measured in distance
        /// run; CalculateAvatarPosition adds the lane stagger itself.
        /// </summary>
        const float DISTANCE_BETWEEN_HURDLE = 35f;

        #endregion

        #region Attributes

        //hurdles
        Hurdle[] m_hurdle_array;

        //curves
        ClockManager m_clock_manager;
        #endregion

        #endregion //Fields

        #region Constructors

        public Hurdle400Event(EvEngine a_engine, ContentManager a_content_manager, GameScreen.GameScreen a_game_screen, EventType a_event_type)
            : base(a_engine, a_content_manager, a_game_screen, a_event_type)
        {
            // Forty hurdles in one block of ten per lane: lane p owns indices p × 10 to p × 10 +
            // 9, the indexing shared by SetHurdlesInPosition, the getters and the collision check.
            m_hurdle_array = new Hurdle[40];
            for (int i = 0; i < m_hurdle_array.Length; i++)
            {
                m_hurdle_array[i] = new Hurdle(a_engine, a_content_manager);
            }

            m_clock_manager = new ClockManager(a_engine.Game);
        }

        #endregion //Constructors

        #region Game loop methods

        private void CheckCollisionWithHurlde(Game.GameObject.Hurdler hurdler)
        {
            BoundingSphere bounding_sphere = hurdler.CollisionBoundingSphere;

            // Scans only this runner's own block of ten; a PlayerIndex above 3 would index past
            // the 40 entries.
            for (int i = (int)hurdler.PlayerIndex * 10;
                i < (int)(hurdler.PlayerIndex) * 10 + 10;
                i++)
            {
                // Only the hit that knocks a standing hurdle over slows the runner and sounds.
                if (m_hurdle_array[i].Collide(ref bounding_sphere) && m_hurdle_array[i].m_current_state == Hurdle.HurdleState.HURDLE_STATE_UP)
                {
                    hurdler.PlayHitHurdle();
                    m_engine.SoundManager.Play2DCue("hurdle_hit");
                    // The fall is handed m_clock_manager, which Update advances after the
                    // collision pass each frame.
                    m_hurdle_array[i].Fall(m_clock_manager);
                }
                
            }
              
        }

        #region End race

        #endregion

        #region Create Attendees

        protected override void CreateAttendee()
        {
            for (int i = 0; i < m_runners.Length; i++)
            {
                // Each slot's starting-block ID is the slot index itself, and per-player data
                // comes from the same index of PlayerConfigArray; Update later casts every runner
                // back to Hurdler.
                m_runners[i] = new global::AvatarHurdle.Game.GameObject.Hurdler(m_engine, this, (EvStartingBlockSettings.EvStartingEntityBlockID)i, m_game_screen.PlayerConfigArray[i].Avatar, m_game_screen.PlayerConfigArray[i].IsHuman,m_game_screen.PlayerConfigArray[i].NickName,m_game_screen.PlayerConfigArray[i].Country, m_event_type);
            }
        }

        #endregion
        #endregion //Game loop methods

        #region Debug
        protected override void DisplayWorldRecord()
        {
            StringBuilder world_record_text = new StringBuilder("WR: ", 20);
            // The label moves to a separate position when exactly one human is playing; record
            // slot 4 is read as seconds.
            Vector2 text_position = WORLD_RECORD_POSITION;
            if (m_human_players_count == 1)
            {
                text_position = ONE_PLAYER_WORLD_RECORD_POSITION;
            }

            TimeSpan elapse_time = TimeSpan.FromSeconds(AvatarHurdle.m_saves.m_event_records[4]);
            world_record_text.Append(Calvovio.EvHelpers.EvDisplayHelper.DisplayTimeSpan(ref elapse_time));

            string display_world_record = world_record_text.ToString();
            m_engine.FontManager.DrawString(
                ref display_world_record,
                                    text_position,
                                    CHRONOMETER_COLOR,
                                    EvFontManager.EvFontAlignment.Default,
                                    0,
                                    WORLD_RECORD_FONT_SIZE);
        }

        /// <summary>
        ///  Draw indicator for Hurdle
        /// </summary>
        [Conditional("DEBUG")]
        private void DrawHurdleDebug()
        {
            foreach (var hurdle in m_hurdle_array)
            {
            }
        }
        #endregion

        #region Hurdle initialization

        /// <summary>
        /// The index spans all 40 hurdles (lane × 10 + hurdle) and returns the unrotated
        /// translation stored by SetHurdlesInPosition.
        /// </summary>
        public override Vector3 GetHurdlePosition(int a_hurdle_index)
        {
            return m_hurdle_array[a_hurdle_index].DefaultPos;
        }

        public override float GetHurdleParametricPosition(int i)
        {
            return m_hurdle_array[i].ParametricPos;
        }

        public override void Initialize()
        {
            base.Initialize();  //create the runners and the camera.

            // move the hurdles in position
            SetHurdlesInPosition();

        }

        private void SetHurdlesInPosition()
        {
            for (int player_index = 0; player_index < 4; player_index++)
            {
                // Get the starting block associated to the hurdler
                EvStartingBlock starting_block = m_engine.GetStartingBlock(EvStartingBlockSettings.EvStartingBlockType.B100mHurdles, ((EvStartingBlockSettings.EvStartingEntityBlockID)(player_index)));

                // Example: lane 0, hurdle 3 lies at 150 run, which with the 22.866 stagger falls
                // on the back straight at X ≈ 54.18, Z ≈ -77.97.
                for (int i = 0; i < 10; i++)
                {
                    // Find the world matrix for each obstacle
                    Vector3 hurdle_pos = CalculateAvatarPosition(player_index, FIRST_HURDLE_POS + i * DISTANCE_BETWEEN_HURDLE, starting_block.Position, starting_block.World.Forward);

                    Matrix compute_world = Matrix.Identity;

                    CalculateAvatarWorld(ref compute_world, hurdle_pos, FIRST_HURDLE_POS + i * DISTANCE_BETWEEN_HURDLE, player_index);

                    // Only the drawn model is turned half a turn about its own vertical axis;
                    // DefaultPos and the collision box come from the unrotated compute_world.
                    Matrix world = Matrix.CreateRotationY(MathHelper.ToRadians(180.0f)) * compute_world;

                    // Set it for each hurddle
                    m_hurdle_array[player_index * 10 + i].Model.World = world;
                    m_hurdle_array[player_index * 10 + i].DefaultPos = compute_world.Translation;
                    m_hurdle_array[player_index * 10 + i].TransformBox(Quaternion.CreateFromRotationMatrix(compute_world), compute_world.Translation);
                    m_hurdle_array[player_index * 10 + i].ParametricPos = FIRST_HURDLE_POS + i * DISTANCE_BETWEEN_HURDLE;
                    // Resetting the state to up is what stands knocked hurdles back on Restart, so
                    // they can be hit once more.
                    m_hurdle_array[player_index * 10 + i].m_current_state = Hurdle.HurdleState.HURDLE_STATE_UP;

                }
            }
        }

        #endregion

        #region RootUpdate

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            Game.GameObject.Hurdler hurdler;
            foreach (Game.GameObject.Dash100mRunner runner in m_runners)
            {
                // The cast needs every runner to be a Hurdler, as CreateAttendee creates; any
                // other type throws InvalidCastException.
                hurdler = (Game.GameObject.Hurdler)runner;
                if (hurdler.IsRunning)
                    CheckCollisionWithHurlde(hurdler);
            }

            m_clock_manager.Update(gameTime);
        }

        #endregion

        #region Variables Initialization
        internal override void Restart()
        {
            SetHurdlesInPosition();
            base.Restart();
        }
        #endregion
    }
}
