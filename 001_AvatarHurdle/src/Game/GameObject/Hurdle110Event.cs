/*
 * Runs the 110 m hurdles on top of the sprint event by owning forty hurdles, ten per lane for four
 * lanes, and testing each running hurdler against the ten in its own lane every frame.
 * SetHurdlesInPosition places every hurdle along its lane and stands it up, both at Initialize and
 * again at Restart. A contact makes the hurdle fall; the fall animation is driven by the shared
 * ClockManager, which Update ticks after the collision pass. Other code reads hurdle positions
 * through GetHurdlePosition and GetHurdleParametricPosition.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ZoomEngine.Animation;
using Calvovio;
using Calvovio.EvGameEntity;
using Calvovio.EvGraphics;
using Calvovio.EvInput;
using Calvovio.EvHelpers;
using EvSharedStruct;

namespace AvatarHurdle.Game.GameObject
{
    class Hurdle110Event : Dash100Event
    {
        /// <summary>
        /// Flat array indexed as lane * 10 + hurdle, so lane 2's hurdles sit at slots 20 to 29.
        /// </summary>
        Hurdle[] m_hurdle_array;
        const float FIRST_HURDLE_POS = 13.72f;
        /// <summary>
        /// Hurdle k stands at 13.72 + k * 9.14 m down the lane: the first at 13.72 m and the tenth
        /// at 95.98 m.
        /// </summary>
        const float DISTANCE_BETWEEN_HURDLE = 9.14f;
        /// <summary>
        /// Race length of the 110 m hurdles, in metres.
        /// </summary>
        internal const float HURDLE_EVENT_110 = 110f;

        ClockManager m_clock_manager;

        public Hurdle110Event(EvEngine a_engine, ContentManager a_content_manager, 
            GameScreen.GameScreen a_game_screen,
            GameScreen.EventType a_event_type)
            : base(a_engine, a_content_manager, a_game_screen, a_event_type)
        {
            // Ten hurdles for each of four lanes; a lane or player index above 3 would index past
            // the end.
            m_hurdle_array = new Hurdle[10 * 4];
            for (int i = 0; i < m_hurdle_array.Length; i++)
            {
                m_hurdle_array[i] = new Hurdle(a_engine, a_content_manager);
            }

            // One clock shared by every hurdle's fall animation; animations only advance when
            // Update ticks it.
            m_clock_manager = new ClockManager(a_engine.Game);
        }

        private void CheckCollisionWithHurlde(Hurdler hurdler)
        {
            BoundingSphere sphere = hurdler.CollisionBoundingSphere;
            // The hurdler's player index picks the lane, so player 1 is checked only against slots
            // 10 to 19.
            for (int n = (int)hurdler.PlayerIndex * 10; n < (int)hurdler.PlayerIndex * 10 + 10; n++)
            {
                if (m_hurdle_array[n].Collide(ref sphere))
                {
                    // The penalty and the sound come only on first contact. Fall itself ignores
                    // hurdles that are not standing.
                    if (m_hurdle_array[n].m_current_state == Hurdle.HurdleState.HURDLE_STATE_UP)// just hit the curdent hurdle
                    {
                        hurdler.PlayHitHurdle();
                        m_engine.SoundManager.Play2DCue("hurdle_hit");
                    }
                    // Called on every contact, but Fall only starts an animation on a standing
                    // hurdle, so the same hurdle never falls twice.
                    m_hurdle_array[n].Fall(m_clock_manager);
                    
                }
            }
        }

        override protected void CreateAttendee()
        {
            for (int i = 0; i < m_runners.Length; i++)
            {
                // Every runner slot is filled with a Hurdler, which the cast in Update needs.
                m_runners[i] = new Hurdler(m_engine, this, (EvStartingBlockSettings.EvStartingEntityBlockID)i,
                    m_game_screen.PlayerConfigArray[i].Avatar, 
                    m_game_screen.PlayerConfigArray[i].IsHuman,
                    m_game_screen.PlayerConfigArray[i].NickName,
                    m_game_screen.PlayerConfigArray[i].Country,
                    m_event_type);
            }
        }

        override protected void DisplayWorldRecord()
        {
            StringBuilder wr_sb = new StringBuilder("WR: ", 20);
            Vector2 wr_pos = ONE_PLAYER_WORLD_RECORD_POSITION;

            // Any human count other than one, zero included, uses the multi-player position.
            if (m_human_players_count != 1) wr_pos = WORLD_RECORD_POSITION;

            // The record is stored in seconds and turned into a TimeSpan only for display.
            TimeSpan time_span = TimeSpan.FromSeconds(AvatarHurdle.m_saves.m_event_records[(int)GameScreen.EventType.HURDLE_110 - 4]);

            wr_sb.Append(EvDisplayHelper.DisplayTimeSpan(ref time_span));
            string sb = wr_sb.ToString();
            m_engine.FontManager.DrawString(ref sb, wr_pos, CHRONOMETER_COLOR, EvFontManager.EvFontAlignment.LEFT, 0, WORLD_RECORD_FONT_SIZE);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        void DrawHurdleDebug()
        {
            foreach (Hurdle hurdle in m_hurdle_array)
            {
            }
        }
        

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
            base.Initialize();
            SetHurdlesInPosition();
        }

        void SetHurdlesInPosition()
        {
            // setting up the hurdle
            for (int lane = 0; lane < 4; lane++)
            {
                EvStartingBlock start_0 = m_engine.GetStartingBlock(EvStartingBlockSettings.EvStartingBlockType.HURDLE,
                    (EvStartingBlockSettings.EvStartingEntityBlockID)(byte)lane);

                for (int hu = 0; hu < 10; hu++)
                {
                    // Uses the same lane placement as the avatars, so each hurdle sits on the path
                    // its runner follows at that distance.
                    Vector3 pos = CalculateAvatarPosition(lane, FIRST_HURDLE_POS + hu * DISTANCE_BETWEEN_HURDLE,
                                    start_0.Position, start_0.World.Forward);

                    // Quarter turn about Y so the bar lies across the lane; CalculateAvatarWorld
                    // then adds the lane's world placement.
                    Matrix mat = Matrix.CreateRotationY(MathHelper.ToRadians(90));

                    CalculateAvatarWorld(ref mat, pos, FIRST_HURDLE_POS + hu * DISTANCE_BETWEEN_HURDLE, lane);

                    m_hurdle_array[lane * 10 + hu].Model.World = mat;
                    // DefaultPos is kept because the fall animation rebuilds the world matrix from
                    // a rotation and needs this translation.
                    m_hurdle_array[lane * 10 + hu].DefaultPos = mat.Translation;
                    // The collision box takes the final rotation and position; it is only moved
                    // here, not by the fall.
                    m_hurdle_array[lane * 10 + hu].TransformBox(Quaternion.CreateFromRotationMatrix(mat), mat.Translation);
                    m_hurdle_array[lane * 10 + hu].ParametricPos = FIRST_HURDLE_POS + hu * DISTANCE_BETWEEN_HURDLE;
                    // Standing again after a restart, so the next contact counts as a hit.
                    m_hurdle_array[lane * 10 + hu].m_current_state = Hurdle.HurdleState.HURDLE_STATE_UP;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            foreach (Dash100mRunner runner in m_runners)
            {
                Hurdler hurdler = (Hurdler)runner;
                // Only running hurdlers are tested, so a stopped or finished avatar cannot knock
                // hurdles over.
                if (hurdler.IsRunning)
                    CheckCollisionWithHurlde(hurdler);
            }

            // Ticked after the collision pass, so a fall started this frame begins advancing on
            // the same update.
            m_clock_manager.Update(gameTime);
        }

        internal override void Restart()
        {
            // Hurdles are stood up again before the base restart resets the runners.
            SetHurdlesInPosition();
            base.Restart();
        }
    }
}
