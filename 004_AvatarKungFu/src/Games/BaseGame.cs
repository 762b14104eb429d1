using System;
using AvatarKungFu.GameScreens;
using AvatarKungFu.Games.GameObjects;
using Calvovio;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGraphics;
using Calvovio.EvHelpers;
using Calvovio.EvInput;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AvatarKungFu
{
    /// <summary>
    /// The fight: the hero, the spawn manager with its NPCs and the projectiles along one level,
    /// the level's cinematics, credits, score, pause, game over and the high score.
    /// A level runs from StartLevelPosition to EndLevelPosition along LevelDirection (the hero
    /// walks to the right of the screen); its spawn waves come from Content/Settings/level_N.
    /// </summary>
    class BaseGame : IDisposable
    {
        #region Types
        /// <summary>
        /// The kinds of blows, given or taken.
        /// </summary>
        public enum StrokeType
        {
            HIGH_PUNCH,
            HIGH_KICK,
            LOW_PUNCH,
            LOW_KICK,
            CROUCH_PUNCH,
            CROUCH_KICK,
            JUMP_PUNCH,
            JUMP_KICK,
            SAW_HIT,
            KNIFE_HIT,
            BAT_HIT,
            FIRE_HIT,
        }

        private enum CinematicMode
        {
            NONE,
            START,
            END,
        }
        #endregion

        #region Constants
        /// <summary>
        /// Animation asset names (Content/Animations/name and Animations/Events/name_events); the
        /// index is the animation id (EvAnimationsList).
        /// </summary>
        public static readonly string[] ANIMATIONS_NAME = new string[]
        {
            "npc_idle", "npc_jump_upward", "npc_jump_level_off", "npc_jump_kick", "npc_run",                 // 0-4
            "unused_05", "unused_06", "unused_07", "unused_08", "npc_dead_normal",                           // 5-9
            "unused_10", "npc_high_kick", "npc_crouch_punch", "npc_crouch_kick", "knife_throw_high",          // 10-14
            "knife_throw_low", "npc_hit_crouched", "npc_dead_nearby", "npc_dead_fly", "npc_high_punch",       // 15-19
            "npc_hit_up", "npc_hit_down", "npc_hit_back", "bat_swing_high", "bat_swing_low",                  // 20-24
            "bat_guard", "bat_idle", "knife_idle", "npc_dead_front", "npc_dead_back",                         // 25-29
            "boomerang_throw_high", "boomerang_throw_low", "boomerang_catch_high", "boomerang_catch_low", "geek_cast", // 30-34
            "boomerang_wait", "npc_taunt", "npc_guard", "unused_38", "unused_39",                              // 35-39
            "hero_idle", "hero_walk", "hero_crouch", "hero_punch", "hero_kick",                               // 40-44
            "hero_crouched_punch", "hero_crouched_kick", "hero_jump_upward", "hero_jump_level_off", "hero_jump_punch", // 45-49
            "hero_jump_kick", "hero_hit_up", "hero_hit_down", "hero_hit_crouched", "hero_ko",                 // 50-54
            "hero_ko_high_punch", "hero_ko_high_kick", "hero_ko_crouch_punch", "hero_ko_crouch_kick",         // 55-58
        };

        /// <summary>
        /// The ids the hero plays (prefetched for the player's avatar); [0] is the stand.
        /// </summary>
        public static readonly int[] ANIMATIONS_HERO_LIST = new int[]
        {
            (int)EvAnimationsList.HERO_IDLE, (int)EvAnimationsList.HERO_WALK, (int)EvAnimationsList.HERO_CROUCH,
            (int)EvAnimationsList.HERO_PUNCH, (int)EvAnimationsList.HERO_KICK, (int)EvAnimationsList.HERO_CROUCHED_PUNCH,
            (int)EvAnimationsList.HERO_CROUCHED_KICK, (int)EvAnimationsList.HERO_JUMP_UPWARD, (int)EvAnimationsList.HERO_JUMP_LEVEL_OFF,
            (int)EvAnimationsList.HERO_JUMP_PUNCH, (int)EvAnimationsList.HERO_JUMP_KICK, (int)EvAnimationsList.HERO_HIT_UP,
            (int)EvAnimationsList.HERO_HIT_DOWN, (int)EvAnimationsList.HERO_HIT_CROUCHED, (int)EvAnimationsList.HERO_KO,
            (int)EvAnimationsList.HERO_KO_HIGH_PUNCH, (int)EvAnimationsList.HERO_KO_HIGH_KICK, (int)EvAnimationsList.HERO_KO_CROUCH_PUNCH,
            (int)EvAnimationsList.HERO_KO_CROUCH_KICK,
        };

        /// <summary>
        /// Length of every level along Z.
        /// </summary>
        public const float LEVEL_LENGTH = 40.0f;

        private const float START_CINEMATIC_DURATION = 3.0f;
        private const float END_CINEMATIC_DURATION = 4.0f;
        private const float GAME_OVER_DURATION = 3.0f;
        private const float NPC_ATTACK_RADIUS = 0.1f;
        private const int CINEMATIC_NPC_INDEX = 39;
        private static readonly Vector3 CINEMATIC_NPC_POSITION = new Vector3(0.0f, 0.0f, 22.0f);
        private static readonly Vector2 ARROW_POSITION = new Vector2(1100, 360);
        private static readonly Vector2 GAME_OVER_POSITION = new Vector2(640, 360);
        #endregion

        #region Fields
        private EvEngine m_engine;
        private ContentManager m_content;
        private GameScreen m_game_screen;
        private Hero m_hero;
        private SpawnManager m_spawn_manager;
        private ProjectilesManager m_projectiles_manager;
        private int m_current_level;
        private int m_credits_count;
        private int m_score;
        private CinematicMode m_cinematic_mode;
        private float m_cinematic_time;
        private bool m_hero_walked_in;
        private bool m_level_started;
        private bool m_show_arrow;
        private bool m_game_over;
        private float m_game_over_time;
        #endregion

        #region Properties
        public ContentManager ContentManager
        {
            get { return m_content; }
        }

        public Hero Hero
        {
            get { return m_hero; }
        }

        public SpawnManager SpawnManager
        {
            get { return m_spawn_manager; }
        }

        public Vector3 HeroPosition
        {
            get { return m_hero.Position; }
        }

        public float HeroDirection
        {
            get { return m_hero.HeroDirection; }
        }

        public Vector3 StartLevelPosition
        {
            get { return new Vector3(0.0f, 0.0f, LEVEL_LENGTH); }
        }

        public Vector3 EndLevelPosition
        {
            get { return Vector3.Zero; }
        }

        public Vector3 LevelDirection
        {
            get { return Vector3.Forward; }
        }

        public int CurrentLevel
        {
            get { return m_current_level; }
        }

        public int CreditsCount
        {
            get { return m_credits_count; }
            set { m_credits_count = value; }
        }

        public int Score
        {
            get { return m_score; }
            set { m_score = value; }
        }

        public bool IsGameOver
        {
            get { return m_game_over; }
        }
        #endregion

        #region Constructor
        public BaseGame(EvEngine an_engine, ContentManager a_content, GameScreen a_game_screen, int a_start_level, int a_credits_count)
        {
            m_engine = an_engine;
            m_content = a_content;
            m_game_screen = a_game_screen;
            m_current_level = a_start_level;
            m_credits_count = a_credits_count;
        }
        #endregion

        #region Static members
        /// <summary>
        /// True when the spheres overlap; a_contact_point is then the point of a_first's surface
        /// towards a_second.
        /// </summary>
        public static bool OverlapTest(ref BoundingSphere a_first, ref BoundingSphere a_second, out Vector3 a_contact_point)
        {
            Vector3 l_between = a_second.Center - a_first.Center;
            float l_distance = l_between.Length();
            if (l_distance > a_first.Radius + a_second.Radius)
            {
                a_contact_point = Vector3.Zero;
                return false;
            }
            if (l_distance > 0.0f)
            {
                l_between /= l_distance;
            }
            a_contact_point = a_first.Center + l_between * Math.Min(a_first.Radius, l_distance);
            return true;
        }
        #endregion

        #region Members
        /// <summary>
        /// Creates the hero (player one's avatar), the NPC pool and the projectiles, then starts
        /// the first level.
        /// </summary>
        public void Initialize()
        {
            PlayerSelectionScreen.PlayerConfig l_config = m_game_screen.PlayerConfigArray[0];
            m_hero = new Hero(m_engine, l_config.Avatar, this, EvEngine.DefaultPlayerIndex);
            m_projectiles_manager = new ProjectilesManager(m_hero);

            m_spawn_manager = new SpawnManager(m_engine);
            m_spawn_manager.Game = this;
            m_spawn_manager.Initialize(m_engine.Game.Services);
            m_spawn_manager.InitModels();

            m_hero.Initialize();

            StartLevel();
        }

        /// <summary>
        /// Sets the current level up again: no NPC, no projectile, the level's spawn waves, spawns
        /// held until the hero has walked in, the start cinematic on levels 0, 5, 10...
        /// The hero chooses its own start (Hero.StateInitial).
        /// </summary>
        private void StartLevel()
        {
            m_spawn_manager.KillEveryBody();
            KillAllProjectiles();
            m_spawn_manager.Reset();
            m_spawn_manager.LoadSpawnConfig(m_current_level);
            m_spawn_manager.Enable = false;
            m_hero_walked_in = false;
            m_level_started = false;
            m_show_arrow = true;

            if (m_current_level % 5 == 0)
            {
                m_cinematic_mode = CinematicMode.START;
                m_cinematic_time = 0.0f;
                EvAvatar l_npc = m_spawn_manager.GetNPCAvatarForCinematic(CINEMATIC_NPC_INDEX);
                l_npc.Position = CINEMATIC_NPC_POSITION;
                l_npc.Yaw = 0.0f;
                l_npc.Visible = true;
                l_npc.PlayAnimation((int)EvAnimationsList.TAUNT, true);
            }
            else
            {
                m_cinematic_mode = CinematicMode.NONE;
            }
        }

        /// <summary>
        /// Restarts the current level (after a death that left credits).
        /// </summary>
        public void StateInitial(GameTime a_game_time)
        {
            StartLevel();
        }

        public bool IsCinematicMode()
        {
            return m_cinematic_mode != CinematicMode.NONE;
        }

        public bool CanPlayerGoForward()
        {
            return m_spawn_manager.CanPlayerGoForward(HeroPosition, HeroDirection);
        }

        public NPCBase HeroLookAtFirstThreath()
        {
            return m_spawn_manager.HeroLookAtFirstThreath();
        }

        public void HeroHighAttackBegin(Vector3 a_hero_position, StrokeType a_stroke_type)
        {
            m_spawn_manager.HeroHighAttack(a_hero_position, a_stroke_type);
        }

        public void HeroHighAttackEnd(Vector3 a_hero_position)
        {
            m_spawn_manager.HeroHighAttackEnd(a_hero_position);
        }

        /// <summary>
        /// The hero's blow along a_start..a_end: true when it hit an NPC, which scores
        /// (Hero.AddScoreOnHit: damages x 10 x multiplier).
        /// </summary>
        public bool PlayerStrike(Vector3 a_start_position, Vector3 a_end_position, StrokeType a_stroke_type, int a_damages_amount)
        {
            if (m_spawn_manager.PlayerStrike(a_start_position, a_end_position, a_stroke_type, a_damages_amount))
            {
                m_hero.AddScoreOnHit(a_stroke_type, a_damages_amount);
                return true;
            }
            return false;
        }

        /// <summary>
        /// An NPC's blow along a_start..a_end (swept along a_velocity when not zero) hurts the
        /// hero it touches.
        /// </summary>
        public void NPCAttack(Vector3 a_start_position, Vector3 a_end_position, StrokeType a_stroke_type, float a_damages_amount, Vector3 a_velocity)
        {
            EvCapsule l_capsule = new EvCapsule(a_start_position, a_end_position, NPC_ATTACK_RADIUS);
            Vector3 l_point;
            bool l_hit;
            if (a_velocity == Vector3.Zero)
            {
                l_hit = m_hero.CollideWith(l_capsule, out l_point);
            }
            else
            {
                l_hit = m_hero.CollideWith(l_capsule, out l_point, a_velocity);
            }
            if (l_hit)
            {
                m_hero.OnHit(a_stroke_type, a_damages_amount, ref l_point);
            }
        }

        public bool NPCCanGoForward(Vector3 a_position, float a_direction, NPCBase a_npc)
        {
            return m_spawn_manager.NPCCanGoForward(a_position, a_direction, a_npc);
        }

        public Projectile SpawnProjectile(Vector3 a_speed, EvModel a_model, Vector3 a_position, float a_life_duration, Quaternion a_final_rotation,
            float a_radius, bool a_is_boomerang, float a_damages_done, Quaternion an_angular_speed)
        {
            return m_projectiles_manager.Spawn(a_speed, a_model, a_position, a_life_duration, a_final_rotation, a_radius, a_is_boomerang, a_damages_done, an_angular_speed);
        }

        public void KillProjectile(Projectile a_projectile)
        {
            m_projectiles_manager.Kill(a_projectile);
        }

        public void KillAllProjectiles()
        {
            m_projectiles_manager.KillAllProjectiles();
        }

        /// <summary>
        /// The level's boss is down; after the final boss (levels 4, 9, 14...) the end cinematic
        /// plays, then the next level starts.
        /// </summary>
        public void SetDeadBoss()
        {
            if (m_current_level % 5 == 4)
            {
                m_spawn_manager.Enable = false;
                m_cinematic_mode = CinematicMode.END;
                m_cinematic_time = 0.0f;
                m_hero.StartEndCinematic();
            }
        }

        /// <summary>
        /// The hero reached the end of the level (or the end cinematic is over): next level.
        /// </summary>
        public void EndLevel()
        {
            m_current_level++;
            KeepRecord();
            StartLevel();
            m_hero.StateInitial(new GameTime());
        }

        /// <summary>
        /// No credit left: the score goes to the high scores and the record, and the main menu
        /// comes back after GAME_OVER_DURATION.
        /// </summary>
        public void GameOver()
        {
            if (!m_game_over)
            {
                m_game_over = true;
                m_game_over_time = 0.0f;
                m_spawn_manager.Enable = false;
                m_engine.GetHighScoreComponent().SetNewScore(m_hero.PlayerIndex, TimeSpan.Zero, HighScoreScreen.GAMES_NAMES[0], "", m_score);
                KeepRecord();
            }
        }

        /// <summary>
        /// Hides the "go" arrow shown while a level starts.
        /// </summary>
        public void StopArrow()
        {
            m_show_arrow = false;
        }

        /// <summary>
        /// A score above the world record becomes the record (saved with the game's data).
        /// </summary>
        private void KeepRecord()
        {
            if (AvatarKungFu.m_saves != null && m_score > AvatarKungFu.m_saves.m_event_record)
            {
                AvatarKungFu.m_saves.m_event_record = m_score;
            }
        }

        public void Update(GameTime a_game_time)
        {
            if (EvGamePadsManager.GetGamePad(m_hero.PlayerIndex).StartJustPressed && !m_engine.PauseWorld && !m_game_over)
            {
                m_engine.PauseWorld = true;
                m_game_screen.ScreenManager.AddScreen(new PauseScreen(m_engine, m_game_screen));
                return;
            }
            if (m_engine.PauseWorld)
            {
                return;
            }

            float l_elapsed = (float)a_game_time.ElapsedGameTime.TotalSeconds;
            if (m_game_over)
            {
                m_engine.FontManager.DrawString("GAME OVER", GAME_OVER_POSITION, Color.Tomato, EvFontManager.EvFontAlignment.Center, 0, 1.5f);
                m_game_over_time += l_elapsed;
                if (m_game_over_time >= GAME_OVER_DURATION)
                {
                    m_game_screen.Exit();
                    m_engine.ResetGameWorld(false);
                    EvLoadingScreen.Load(m_engine, m_engine.ScreenManager, true, null, new EvGameScreen[] { new MainMenuScreen("", m_engine) });
                }
                return;
            }

            UpdateCinematic(l_elapsed);

            m_hero.Update(a_game_time);

            // The level starts once the hero's walk-in is over.
            if (!m_level_started && m_cinematic_mode == CinematicMode.NONE)
            {
                if (m_hero.IsPlayingCinematic())
                {
                    m_hero_walked_in = true;
                }
                else if (m_hero_walked_in)
                {
                    m_level_started = true;
                    m_spawn_manager.Enable = true;
                    m_hero.StartLevel();
                }
            }
            if (m_show_arrow && !IsCinematicMode())
            {
                m_engine.FontManager.DrawString("GO >>", ARROW_POSITION, Color.Yellow, EvFontManager.EvFontAlignment.Center, 0, 1.0f);
            }

            m_spawn_manager.Update(a_game_time);
            m_projectiles_manager.Update(a_game_time);
        }

        /// <summary>
        /// Start cinematic: the final boss taunts the hero for START_CINEMATIC_DURATION (A skips),
        /// then the hero walks in. End cinematic: the hero celebrates, then the next level.
        /// </summary>
        private void UpdateCinematic(float an_elapsed)
        {
            if (m_cinematic_mode == CinematicMode.NONE)
            {
                return;
            }
            m_cinematic_time += an_elapsed;
            if (m_cinematic_mode == CinematicMode.START)
            {
                if (m_cinematic_time >= START_CINEMATIC_DURATION || EvGamePadsManager.GetGamePad(m_hero.PlayerIndex).AJustPressed)
                {
                    m_cinematic_mode = CinematicMode.NONE;
                    EvAvatar l_npc = m_spawn_manager.GetNPCAvatarForCinematic(CINEMATIC_NPC_INDEX);
                    l_npc.Visible = false;
                    l_npc.Position = new Vector3(0, -1000, 0);
                    m_hero.EndCinematicStartLevel();
                }
            }
            else if (m_cinematic_time >= END_CINEMATIC_DURATION)
            {
                m_cinematic_mode = CinematicMode.NONE;
                EndLevel();
            }
        }

        public void Draw(GameTime a_game_time)
        {
            m_spawn_manager.Draw(a_game_time);
            m_hero.Draw(a_game_time);
        }

        public void Dispose()
        {
            KeepRecord();
            m_spawn_manager.KillEveryBody();
            KillAllProjectiles();
            m_spawn_manager.UnloadContent();
            m_hero.Dispose();
        }
        #endregion
    }
}
