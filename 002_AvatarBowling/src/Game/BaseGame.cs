/*
 * Runs one bowling match for four player slots as a finite-state machine driven from Update. Each
 * turn moves the avatar, times a right-stick flick to throw, waits for the physics to settle,
 * records and shows the score, then passes to the next human slot until ten frames are played and
 * the podium is shown. The pins, ball and room are built in LoadContent, which XNA's
 * DrawableGameComponent.Initialize calls, and Initialize's final resets depend on them. The pin
 * out flags, m_throw_count and m_first_throw_pins_out_count are shared by the state handlers; they
 * decide which throw is recorded and how the pins are reset. DisplayScore both draws the board and
 * recomputes the totals that the podium and high-score code read.
 */
#region Using Statements
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Calvovio;
using Calvovio.EvGameEntity;
using Calvovio.EvHelpers;
using Calvovio.EvUnitTest;
using Calvovio.EvGraphics;
using Calvovio.EvSound;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGameEntity.EvAvatar;
using Henge3D;
using Henge3D.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvGraphics.EvParticles;
using ZoomEngine.Animation;
using AvatarBowling.GameScreens;
using Calvovio.EvInput;
using Calvovio.EvCameras;
using EvSharedStruct;

#endregion

namespace AvatarBowling.Game
{
    public partial class BaseGame : DrawableGameComponent, IEvFSMObject
    {
        protected readonly Color FINAL_TIMES_COLOR = Color.Yellow;
        static readonly string BLACKBG_FILE_NAME = "blackBG";
        /// <summary>
        /// Black panel behind the podium results, drawn on every podium update.
        /// </summary>
        static readonly Rectangle BLACKBG_PODIUM_RESULTS_RECTANGLE = new Rectangle(160, 285, 960, 285);
        /// <summary>
        /// One flag slot per human player listed on the podium, filled in listing order; four slots
        /// match the four player slots.
        /// </summary>
        protected static readonly Rectangle[] FLAG_ARRAY_PODIUM_RECTANGLE = new Rectangle[]
        {
            new Rectangle(240, 350, 64, 52),
            new Rectangle(240, 405, 64, 52),
            new Rectangle(240, 460, 64, 52),
            new Rectangle(240, 515, 64, 52)
        };
        static readonly Vector2 DISPLAY_GET_READY_POS = new Vector2(340, 615);
        static readonly Vector2 PRESS_STICK_TO_MOVE_POS = new Vector2(200, 600);
        static readonly Vector2 PRESS_STICK_TO_THROW_POS = new Vector2(350, 600);
        static readonly Vector2 PRESS_A_TO_THROW_POS = new Vector2(700, 600);
        static readonly Vector2 PRESS_B_TO_MOVE_POS = new Vector2(750, 600);
        static readonly Vector2 PRESS_A_TO_CONTINUE_POS = new Vector2(540, 600);
        static readonly Vector2 PRESS_Y_TO_SEE_SCORE_POS = new Vector2(1000, 75);
        static readonly Vector2 MULTIPLAYER_POS = new Vector2(1150, 200);
        static readonly Vector2 MULTIPLAYER_LINE_HEIGHT = new Vector2(0, 30);
        static readonly Vector2 NEXT_MULTIPLAYER_LINE_HEIGHT = new Vector2(0, 50);
        /// <summary>
        /// Each letter of the strike banner is its own text item so it can slide, spin and change
        /// colour on its own timing; STRIKE_LETTERS_INTERVAL gives each letter's step from the
        /// banner end.
        /// </summary>
        static readonly string[] STRIKE_LETTERS = { "S", "T", "R", "I", "K", "E" };
        static readonly float[] STRIKE_LETTERS_INTERVAL = { 35, 35, 35, 38, 32, 33 };
        /// <summary>
        /// Banners start left of the visible area at X = -100 and slide in to X = 600.
        /// </summary>
        static readonly Vector2 DISPLAY_STRIKE_START_POS = new Vector2(-100, 340);
        static readonly Vector2 DISPLAY_STRIKE_END_POS = new Vector2(600, 340);
        /// <summary>
        /// The ball speed text slides from X = -100 to X = 1150, where it is drawn right-aligned.
        /// </summary>
        static readonly Vector2 DISPLAY_BALL_SPEED_START_POS = new Vector2(-100, 600);
        static readonly Vector2 DISPLAY_BALL_SPEED_END_POS = new Vector2(1150, 600);
        static readonly string RADAR_FILE_NAME = "radar_base";
        /// <summary>
        /// Radar pin textures are named by this prefix plus a two-digit pin number, 01 to 10, built
        /// the same way in Initialize and TestPinRadarPos.
        /// </summary>
        static readonly string RADAR_PIN_FILE_NAME = "quille_";
        static readonly string SCOREBOARD_FILE_NAME = "UI_points";
        static readonly Point RADAR_POS = new Point(130, 72);

        /// <summary>
        /// Creates the world and tunes the engine's physics solver, builds the trail and impact
        /// particle systems, creates the state machine and sets up the off-screen banner text
        /// items. Textures, models and physics bodies come later, in Initialize and LoadContent.
        /// </summary>
        public BaseGame(EvEngine a_engine, ContentManager a_content_manager, GameScreens.GameScreen a_game_screen)
            : base(a_engine.Game)
        {
            m_content_manager = a_content_manager;
            m_game_screen = a_game_screen;
            m_engine = a_engine;
            m_engine.CreateWorld(WORLD_FILE_NAME, m_content_manager);
            // Solver tuning for the bowling scene, taken from the BOWLING_ constants in the
            // Attributes region; for example, the step is a fixed 0.016 s with a 0.016 s maximum.
            m_engine.PhysicThingManager.AngularDamping = BOWLING_ANGULAR_DAMPING;
            m_engine.PhysicThingManager.AngularErrorTolerance = BOWLING_ANGULAR_ERROR_TOLERANCE;
            m_engine.PhysicThingManager.LinearDamping = BOWLING_LINEAR_DAMPING;
            m_engine.PhysicThingManager.LinearErrorTolerance = BOWLING_LINEAR_ERROR_TOLERANCE;
            m_engine.PhysicThingManager.MinRestitution = BOWLING_MIN_RESTITUTION;
            m_engine.PhysicThingManager.PenetrationBias = BOWLING_PENETRATION_BIAS;
            m_engine.PhysicThingManager.PositionCorrectionFactor = BOWLING_POSITION_CORRECTION_FACTOR;
            // Position iterations use BOWLING_POSITION_ITERATION (10), the same constant the
            // nested scoreboard uses as its frame count and strike pin count.
            m_engine.PhysicThingManager.PositionIterations = BOWLING_POSITION_ITERATION;
            m_engine.PhysicThingManager.VelocityIterations = BOWLING_VELOCITY_ITERATION;
            m_engine.PhysicThingManager.ActiveAngularThreshold = BOWLING_ACTIVE_ANGULAR_THRESHOLD;
            m_engine.PhysicThingManager.ActiveLinearThreshold = BOWLING_ACTIVE_LINEAR_THRESHOLD;
            m_engine.PhysicThingManager.DeactivationTime = BOWLING_DEACTIVATION_TIME;
            m_engine.PhysicThingManager.SweepThreshold = BOWLING_SWEEP_THRESHOLD;
            m_engine.PhysicThingManager.IsContactListSorted = true;
            m_engine.PhysicThingManager.IsSolverWarmStarted = true;
            m_engine.PhysicThingManager.DEFAULT_STEP = BOWLING_DEFAULT_STEP;
            m_engine.PhysicThingManager.MaxTimeStep = BOWLING_MAX_TIME_STEP;
            m_trail_fx = m_engine.CreateParticleSystem(TRAIL_SYSTEM_NAME, a_content_manager);
            // A single trail emitter follows the ball; each pin gets its own emitter on m_shock_fx
            // in CreatePhysics.
            m_trail_fx_emitter = new EvParticlesEmitter(m_trail_fx);
            m_shock_fx = m_engine.CreateParticleSystem(SHOCK_SYSTEM_NAME, a_content_manager);
            // States are created here so that m_FSM exists before Initialize or Update touch it.
            CreateGameStates();
            // Parked at (-600, 0), off-screen, until DisplaySpare animates it;
            // StateDisplayScoreEnd parks it there again.
            m_text_item_spare = new TextItem()
            {
                Position = new Vector2(-600, 0),
                Color = Color.Goldenrod,
                Text = "SPARE"
            };
            // Text stays empty until DisplayBallSpeed writes the sampled speed into it.
            m_text_item_ball_speed = new TextItem()
            {
                Position = DISPLAY_BALL_SPEED_START_POS,
                Color = Color.Gray,
                Text = ""
            };
            // One text item per strike letter, parked off-screen like the spare text until
            // DisplayStrike animates them.
            m_text_item_strike = new TextItem[STRIKE_LETTERS.Length];
            for (int i = 0; i < m_text_item_strike.Length; i++)
            {
                m_text_item_strike[i] = new TextItem()
                {
                    Position = new Vector2(-600, 0),
                    Color = Color.Goldenrod,
                    Text = STRIKE_LETTERS[i]
                };
            }
            // Drives every from-to animation of the banners; Update advances it even while the
            // world is paused.
            m_clock_manager = new ClockManager(a_engine.Game);
        }

        /// <summary>
        /// Debug-only harness that draws the radar with a shrinking number of pin overlays, to
        /// check that the pin textures line up at RADAR_POS. The Conditional attribute drops calls
        /// to it from non-DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        public static void TestPinRadarPos()
        {
            Calvovio.EvGraphics.EvTexture radar = null;
            Calvovio.EvEngine engine = null;
            const int TAILLE = 10;
            Calvovio.EvGraphics.EvTexture[] radar_pins_array = new Calvovio.EvGraphics.EvTexture[TAILLE];
            // Number of pin overlays drawn; it starts with all ten standing.
            int pins_in = TAILLE;

            EvTestGame.Start("Test scoreboard",
                delegate()
                {
                    engine = new Calvovio.EvEngine(EvTestGame.s_test_game);
                    Calvovio.EvEngine.m_load_player_data_delagate = AvatarBowling.LoadData;
                },
                delegate()
                {
                    radar = new EvTexture(RADAR_FILE_NAME, engine.ScreenManager);
                    for (int i = 0; i < radar_pins_array.Length; i++)
                    {
                        // Pins 1 to 9 get a zero-padded number (i = 0 gives prefix plus "01"), and
                        // the last gets "10".
                        if (i != TAILLE - 1)
                        {
                            string name = RADAR_PIN_FILE_NAME + "0" + (i + 1).ToString();
                            radar_pins_array[i] = new EvTexture(name, engine.ScreenManager);
                        }
                        else
                        {
                            string name = RADAR_PIN_FILE_NAME + (i + 1).ToString();
                            radar_pins_array[i] = new EvTexture(name, engine.ScreenManager);
                        }
                    }

                    radar.Load(EvTestGame.s_test_game.Content);
                    for (int i = 0; i < radar_pins_array.Length; i++)
                        radar_pins_array[i].Load(EvTestGame.s_test_game.Content);
                },
                                delegate(GameTime a_game_time)
                                {
                                    if (EvGamePadsManager.AnyOnePressAnyTopButtons())
                                    {
                                        // Each top-button press hides one more pin. Stepping below
                                        // 0 wraps back to 10, so from 10 ten presses reach 0 and
                                        // the eleventh shows all pins again.
                                        pins_in--;
                                        if (pins_in < 0)
                                            pins_in = 10;
                                    }
                                },
                delegate(GameTime a_game_time)
                {
                    engine.ClearScreen(Color.Black);
                    radar.RenderOnScreen(RADAR_POS);
                    
                    // Overlays are drawn in index order, so pins_in = 7 shows overlays 0 to 6.
                    for (int i = 0; i < pins_in; i++)
                    {
                        radar_pins_array[i].RenderOnScreen(RADAR_POS);
                    }
                });
        }
        #region Public Methods
        /// <summary>
        /// Starts a standalone test game with four default player configs and a bowling GameScreen,
        /// and loads the streamed music bank; Back exits.
        /// </summary>
        public static void TestBaseGame()
        {
            GameScreens.GameScreen game_screen = null;
            Calvovio.EvEngine engine = null;
            PlayerSelectionScreen.PlayerConfig[] players_configs_array = null;

            EvTestGame.Start("Test base bowling game",
                delegate()
                {
                    engine = new Calvovio.EvEngine(EvTestGame.s_test_game);
                    Calvovio.EvEngine.m_load_player_data_delagate = AvatarBowling.LoadData;
                },
                delegate()
                {
                    // Four configs fill every player slot, matching the game code, which wraps
                    // player indices after slot 3.
                    players_configs_array = new PlayerSelectionScreen.PlayerConfig[4];
                    for (int i = 0; i < players_configs_array.Length; i++)
                    {
                        players_configs_array[i] = new PlayerSelectionScreen.PlayerConfig();
                        players_configs_array[i].Initialize(engine, i, 0);
                    }
                    players_configs_array.Initialize();
                    game_screen = new GameScreens.GameScreen(engine, players_configs_array, GameType.BOWLING_GAME, false);
                    engine.AddPendingScreen(game_screen);
                    engine.SoundManager.SetStreamedWaveBank("MusicBank.xwb");
                },
                delegate(GameTime a_game_time)
                {
                    if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BackJustPressed)
                        engine.Game.Exit();
                },
                delegate(GameTime a_game_time)
                {
                });
        }

        //Permet de teser le scoreboard outside du jeu.
        public static void TestScoreBoard()
        {
            // Builds four boards of random frames, each with a first throw, a second throw bounded
            // by what the first left, and a random bonus throw. It then draws them every update
            // with the same layout and scoring rules as DisplayScore.
            BowlingScoreBoard[] the_score_board = new BowlingScoreBoard[4];
            for (int i = 0; i < the_score_board.Length; i++)
            {
                the_score_board[i] = new BowlingScoreBoard();
                for (int j = 0; j < the_score_board[i].m_frames_array.Length; j++)
                {
                    the_score_board[i].m_frames_array[j] = new BowlingScoreBoard.BowlingScoreBoardFrame();
                    the_score_board[i].m_frames_array[j].m_first_throw_pins_out_count = EvRandom.GetRandomInt(0, 11);
                    // The second throw's bound shrinks by the first count so the two throws stay
                    // within the pins left standing.
                    the_score_board[i].m_frames_array[j].m_second_throw_pins_out_count = EvRandom.GetRandomInt(0, 11 - the_score_board[i].m_frames_array[j].m_first_throw_pins_out_count);
                }
                the_score_board[i].m_extra_throw = EvRandom.GetRandomInt(0, 11);
            }

            Calvovio.EvEngine engine = null;
            Calvovio.EvGraphics.EvTexture score_board = null;

            EvTestGame.Start("Test scoreboard",
                delegate()
                {
                    engine = new Calvovio.EvEngine(EvTestGame.s_test_game);
                    Calvovio.EvEngine.m_load_player_data_delagate = AvatarBowling.LoadData;
                },
                delegate()
                {
                    score_board = new EvTexture(SCOREBOARD_FILE_NAME, engine.ScreenManager);

                    score_board.Load(EvTestGame.s_test_game.Content);
                },
                delegate(GameTime a_game_time)
                {
                    if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BackJustPressed)
                        engine.Game.Exit();
                    // The board and its text are submitted here in the update delegate; the draw
                    // delegate only clears the screen.
                    score_board.RenderOnScreen(SCOREBOARD_POS);
                    for (int i = 0; i < the_score_board.Length; i++)
                    {
                        for (int j = 0; j < the_score_board[i].m_frames_array.Length; j++)
                        {
                            StringBuilder text_to_draw = new StringBuilder();
                            if (the_score_board[i].m_frames_array[j] != null)
                            {
                                // A non-strike frame shows its first count in the left box. The
                                // right box, SECOND_THROW_SCORE_OFFSET to the right, holds "/" for
                                // a spare or else the second count. An unset count (int.MinValue)
                                // draws as an empty string.
                                if (!the_score_board[i].m_frames_array[j].IsStrike)
                                {
                                    if (the_score_board[i].m_frames_array[j].m_first_throw_pins_out_count != int.MinValue)
                                    {
                                        text_to_draw.Append(the_score_board[i].m_frames_array[j].m_first_throw_pins_out_count.ToString());
                                    }
                                    string text = text_to_draw.ToString();
                                    engine.FontManager.DrawString(ref text,
                                        SCORE_POS[i][j],
                                        SCORE_BOARD_FONT_INDEX,
                                        SCORE_BOARD_FONT_SIZE);
                                    text_to_draw = new StringBuilder();
                                    if (!the_score_board[i].m_frames_array[j].IsSpare)
                                    {
                                        if (the_score_board[i].m_frames_array[j].m_second_throw_pins_out_count != int.MinValue)
                                        {
                                            text_to_draw.Append(the_score_board[i].m_frames_array[j].m_second_throw_pins_out_count.ToString());
                                        }
                                    }
                                    else
                                    {
                                        text_to_draw.Append("/");
                                    }
                                    text = text_to_draw.ToString();
                                    Vector2 tempVec = SCORE_POS[i][j] + SECOND_THROW_SCORE_OFFSET;
                                    engine.FontManager.DrawString(ref text,
                                        tempVec,
                                        SCORE_BOARD_FONT_INDEX,
                                        SCORE_BOARD_FONT_SIZE);
                                }
                                else
                                {
                                    // A strike shows a single "X" in the left box.
                                    text_to_draw.Append("X");
                                    string text = text_to_draw.ToString();
                                    engine.FontManager.DrawString(ref text,
                                        SCORE_POS[i][j],
                                        SCORE_BOARD_FONT_INDEX,
                                        SCORE_BOARD_FONT_SIZE);
                                }
                            }
                        }
                        // Index 9 is the tenth frame. The loop above writes only "X" for a strike,
                        // so a second throw made after a tenth-frame strike is drawn here in the
                        // right box.
                        if (the_score_board[i].m_frames_array[9].m_second_throw_pins_out_count != int.MinValue && the_score_board[i].m_frames_array[9].IsStrike)
                        {
                            StringBuilder text_to_draw = new StringBuilder();
                            text_to_draw.Append(the_score_board[i].m_frames_array[9].m_second_throw_pins_out_count.ToString());
                            string text = text_to_draw.ToString();
                            Vector2 tempVec = SCORE_POS[i][9] + SECOND_THROW_SCORE_OFFSET;
                            engine.FontManager.DrawString(ref text,
                                tempVec,
                                SCORE_BOARD_FONT_INDEX,
                                SCORE_BOARD_FONT_SIZE);
                        }
                        // The bonus throw goes in its own box at the end of the row once it has
                        // been made.
                        if (the_score_board[i].m_extra_throw != int.MinValue)
                        {
                            StringBuilder text_to_draw = new StringBuilder();
                            text_to_draw.Append(the_score_board[i].m_extra_throw.ToString());
                            string text = text_to_draw.ToString();
                            Vector2 tempVec = EXTRA_SCORE_POS[i];
                            engine.FontManager.DrawString(ref text,
                                tempVec,
                                SCORE_BOARD_FONT_INDEX,
                                SCORE_BOARD_FONT_SIZE);
                        }
                    }

                    // Second pass: works out each frame score with the usual bowling bonuses and
                    // draws the running total under the frame. A frame whose score is still
                    // int.MinValue adds nothing and is left blank.
                    for (int i = 0; i < the_score_board.Length; i++)
                    {
                        int total_score = 0;
                        for (int j = 0; j < the_score_board[i].m_frames_array.Length; j++)
                        {
                            StringBuilder text_to_draw = new StringBuilder();
                            if (the_score_board[i].m_frames_array[j] != null)
                            {
                                if (the_score_board[i].m_frames_array[j].IsStrike)
                                {
                                    if (j == the_score_board[i].m_frames_array.Length - 1)
                                    {
                                        if (the_score_board[i].m_frames_array[j].m_second_throw_pins_out_count != int.MinValue && the_score_board[i].m_extra_throw != int.MinValue)
                                        {
                                            // A tenth-frame strike scores 10 plus its second throw
                                            // plus the bonus throw, once both exist.
                                            the_score_board[i].m_frames_array[j].m_current_frame_score = 10 + the_score_board[i].m_frames_array[j].m_second_throw_pins_out_count + the_score_board[i].m_extra_throw;
                                        }
                                    }
                                    else
                                    {
                                        if (the_score_board[i].m_frames_array[j + 1] == null)
                                        {
                                            // The next frame has no throws yet, so this strike's
                                            // bonus is not known.
                                            continue;
                                        }

                                        if (the_score_board[i].m_frames_array[j + 1].IsStrike == false)
                                        {
                                            // A strike followed by a non-strike frame scores 10
                                            // plus that frame's two throws; for example, X then 7,
                                            // 2 scores 19.
                                            the_score_board[i].m_frames_array[j].m_current_frame_score = 10
                                                + the_score_board[i].m_frames_array[j + 1].m_first_throw_pins_out_count
                                                + the_score_board[i].m_frames_array[j + 1].m_second_throw_pins_out_count;
                                        }
                                        else
                                        {
                                            // Two strikes in a row score 20 plus the first throw
                                            // of the frame after next; for example, X, X, 6 scores
                                            // 26.
                                            the_score_board[i].m_frames_array[j].m_current_frame_score = 20
                                                + the_score_board[i].m_frames_array[j + 2].m_first_throw_pins_out_count;
                                        }
                                    }
                                }
                                else if (the_score_board[i].m_frames_array[j].IsSpare)
                                {
                                    if (j < the_score_board[i].m_frames_array.Length - 1)
                                    {
                                        if (the_score_board[i].m_frames_array[j + 1] != null)
                                        {
                                            // A spare scores 10 plus the next throw, here the next
                                            // frame's first; for example, 7/ then 5 scores 15.
                                            the_score_board[i].m_frames_array[j].m_current_frame_score = 10
                                                + the_score_board[i].m_frames_array[j + 1].m_first_throw_pins_out_count;
                                        }
                                    }
                                    else
                                    {
                                        if (the_score_board[i].m_extra_throw != int.MinValue)
                                        {
                                            // A tenth-frame spare takes its bonus from the extra
                                            // throw.
                                            the_score_board[i].m_frames_array[j].m_current_frame_score = 10
                                                + the_score_board[i].m_extra_throw;
                                        }
                                    }
                                }
                                else
                                {
                                    // An open frame is just its two throws added, for example 5 +
                                    // 2 = 7.
                                    the_score_board[i].m_frames_array[j].m_current_frame_score =
                                    the_score_board[i].m_frames_array[j].m_first_throw_pins_out_count
                                                    + the_score_board[i].m_frames_array[j].m_second_throw_pins_out_count;
                                }
                                if (the_score_board[i].m_frames_array[j].m_current_frame_score != int.MinValue)
                                {
                                    total_score += the_score_board[i].m_frames_array[j].m_current_frame_score;
                                    text_to_draw.Append(total_score.ToString());
                                    string text = text_to_draw.ToString();
                                    engine.FontManager.DrawString(ref text,
                                        FRAME_SCORE_POS[i][j],
                                        SCORE_BOARD_FONT_INDEX,
                                        SCORE_BOARD_FONT_SIZE);
                                }
                            }
                        }
                    }
                    // Frame labels 1 to 10. i starts at 1 so that it is the printed number, and
                    // FRAME_NUMBER_POS[i - 1] is its column.
                    for (int i = 1; i < FRAME_NUMBER_POS.Length + 1; i++)
                    {
                        string text = i.ToString();
                        engine.FontManager.DrawString(ref text,
                            FRAME_NUMBER_POS[i - 1],
                            SCORE_BOARD_FONT_INDEX,
                            SCORE_BOARD_FONT_SIZE);
                    }
                },
                delegate(GameTime a_game_time)
                {
                    engine.ClearScreen(Color.Black);
                });
        }
        #endregion Public Methods
        #region Private Methods

        /// <summary>
        /// Decides whether a throw has settled and flags knocked pins along the way. It returns
        /// true only when the ball is inactive or has fallen below Y = -100 and every pin body is
        /// inactive. It returns false as soon as it meets an active pin, so pins earlier in the
        /// array may already have been flagged on a call that returns false. Flags are only ever
        /// set here; the pin reset methods clear them.
        /// </summary>
        private bool CheckPhysicObjectsStates()
        {
            if (m_ball.IsActive == false || m_ball.PhysicThing.Position.Y < -100)
            {
                foreach (BowlingPin pin in m_pin_array)
                {
                    if (pin != null)
                    {
                        if (pin.m_physic_entity.IsActive == false)
                        {
                            // A pin already out is not re-examined, so a later settle cannot undo
                            // its flag.
                            if (pin.m_is_out == false)
                            {
                                // The difference from the upright rotation is turned into Euler
                                // angles, and only its Z angle is tested below.
                                Quaternion diff = pin.m_physic_entity.PhysicThing.Orientation - UP_QUATERNION;
                                Vector3 eulerDiff = EvMathHelper.QuaternionToEuler(diff);
                                Vector3 default_pos = pin.m_default_pos;
                                // Taking the pin's own height for the rest spot makes the distance
                                // purely horizontal. For example, rest (0, 0, -10) and pin at
                                // (0.2, -0.05, -10) are 0.2 apart.
                                default_pos.Y = pin.m_physic_entity.Position.Y;
                                // A pin counts as out when it tilts more than 10 degrees about Z
                                // or has slid further than PIN_INTERVAL (0.15) from its spot, so
                                // the 0.2 above is out.
                                if (Math.Abs(eulerDiff.Z) > MathHelper.ToRadians(10) 
                                    || Vector3.Distance(default_pos, pin.m_physic_entity.Position) > PIN_INTERVAL)
                                {
                                    pin.m_is_out = true;
                                }
                            }
                        }
                        else
                            return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts pins flagged out since the last full rack reset. In a frame's second throw this
        /// includes the first throw's pins, which StateDisplayScoreBegin subtracts.
        /// </summary>
        private int CountPinsOut()
        {
            int res = 0;
            foreach (BowlingPin pin in m_pin_array)
            {
                if (pin != null && pin.m_is_out)
                    res++;
            }
            return res;
        }

        /// <summary>
        /// creates the game finite states
        /// </summary>
        private void CreateGameStates()
        {
            // Each state binds begin, update and end handlers on this instance; the handlers
            // themselves move between states with GoToState.
            m_FSM = new EvFSMTemplate<BaseGame>(this);
            m_state_move_player = new EvStateTemplate<BaseGame>();
            m_state_move_player.Set(
                this,
                StateMovePlayerBegin,
                StateMovePlayerUpdate,
                StateMovePlayerEnd);
            m_state_perform_throw = new EvStateTemplate<BaseGame>();
            m_state_perform_throw.Set(
                this,
                StatePerformThrowBegin,
                StatePerformThrowUpdate,
                StatePerformThrowEnd);
            m_state_ball_rolling = new EvStateTemplate<BaseGame>();
            m_state_ball_rolling.Set(
                this,
                StateBallRollingBegin,
                StateBallRollingUpdate,
                StateBallRollingEnd);
            m_state_display_score = new EvStateTemplate<BaseGame>();
            m_state_display_score.Set(
                this,
                StateDisplayScoreBegin,
                StateDisplayScoreUpdate,
                StateDisplayScoreEnd);
            m_state_display_score_on_user_demand = new EvStateTemplate<BaseGame>();
            m_state_display_score_on_user_demand.Set(
                this,
                StateDisplayScoreOnUserDemandBegin,
                StateDisplayScoreOnUserDemandUpdate,
                StateDisplayScoreOnUserDemandEnd);
            m_state_podium = new EvStateTemplate<BaseGame>();
            m_state_podium.Set(
                this,
                StatePodiumBegin,
                StatePodiumUpdate,
                StatePodiumEnd);
        }

        /// <summary>
        /// Called from LoadContent. It loads one ball model per player slot from that player's
        /// chosen ball and creates the room and the shared ball body. It then lays out ten pin
        /// bodies as a triangle from the PILES starting block and hooks up the collision handlers.
        /// </summary>
        private void CreatePhysics()
        {
            for (int i = 0; i < m_players_balls.Length; i++)
            {
                // Only the model is per player; ResetPlayersPosition puts the thrower's model on
                // the single ball body m_ball.
                m_players_balls[i] = m_engine.CreateModel(AvatarBowling.BALL_NAMES[(int)m_game_screen.PlayerConfigArray[i].m_ball_name], m_content_manager);
            }
            m_throw_count = 0;
            m_bowling_room = new EvBowlingRoom(m_engine, m_content_manager);
            m_ball = m_engine.CreatePhysicThing(BALL_FILE_NAME, m_content_manager, false);
            // The ball's own handler plays the rolling sound on contact with the room; pin
            // contacts go to each pin's handler.
            m_ball.PhysicThing.OnCollision += OnBallCollision;
            // Head pin spot; every pin position is an offset from it.
            m_first_pin_position = m_engine.GetStartingBlock(EvStartingBlockSettings.EvStartingBlockType.PILES, EvStartingBlockSettings.EvStartingEntityBlockID.NONE).Position;
            int pin_index = 0;
            // Rows i = 1 to 4 (MAX_PIN_ROW is 5, exclusive) hold i pins each, giving 1 + 2 + 3 + 4
            // = 10 pins stored in row order. The radar overlays use the same index order.
            for (int i = 1; i < MAX_PIN_ROW; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    m_pin_array[pin_index] = new BowlingPin();
                    m_pin_array[pin_index].m_physic_entity = m_engine.CreatePhysicThing(BOWLING_PIN_FILE_NAME, m_content_manager, false);
                    // Row i sits (i - 1) * PIN_INTERVAL further along -Z, with its pins 2 *
                    // PIN_INTERVAL apart and centred on X; row 3, for example, gives X = -0.3, 0
                    // and 0.3 at Z = -0.3 from the head pin. RemoveOutPins, ResetPins and
                    // ResetPinsForExtraShot repeat this formula, so all four must change together.
                    m_pin_array[pin_index].m_physic_entity.Position =
                        new Vector3(
                        (i - 1) * -PIN_INTERVAL + j * PIN_INTERVAL * 2, 
                        0, 
                        (i - 1) * -PIN_INTERVAL) 
                        + m_first_pin_position;
                    // Rest spot used by the knock-down test in CheckPhysicObjectsStates and as the
                    // pin's sound position.
                    m_pin_array[pin_index].m_default_pos = m_pin_array[pin_index].m_physic_entity.Position;
                    // All pins share one handler, which finds the pin that was hit with
                    // IsBodyAPin.
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.OnCollision += OnBallPinCollision;
                    m_pin_array[pin_index].m_shock_fx_emitter = new EvParticlesEmitter(m_shock_fx);
                    m_pin_array[pin_index].m_physic_entity.Model.DrawShadows = true;
                    pin_index++;
                }
            }
        }

        /// <summary>
        /// Compiled in only for XBOX360 builds; on other builds the call in Initialize is removed.
        /// StatePodiumBegin turns the component back on.
        /// </summary>
        [System.Diagnostics.ConditionalAttribute("XBOX360")]
        private void DisableHighScore()
        {
            m_engine.GetHighScoreComponent().Enabled = false; 
        }

        private void DisplayGetReady()
        {
            // Shows the current player's nickname followed by the get-ready text;
            // StateMovePlayerUpdate keeps it up until that player touches any button.
            string text_to_draw = string.Format("{0} {1}", m_game_screen.PlayerConfigArray[m_current_player].NickName, GameResource.GetReady);
            m_engine.FontManager.DrawString(ref text_to_draw,
                 DISPLAY_GET_READY_POS, 0);
        }
        /// <summary>
        /// Slides the speed text in over 1.5 s on the elastic curve and starts a grey-to-white
        /// pulse after 0.5 s. The position animation is kept in a field so that
        /// StateDisplayScoreEnd can stop it.
        /// </summary>
        private void DisplayBallSpeed()
        {
            m_ball_speed_position_animation = new Vector2FromToAnimation(m_clock_manager)
            {
                From = DISPLAY_BALL_SPEED_START_POS,
                To = DISPLAY_BALL_SPEED_END_POS,
                Duration = 1.5,
                ProgressTransform = ProgressTransforms.FromCurve(m_content_manager.Load<Curve>("ElasticCurve")),
                Apply = v => { m_text_item_ball_speed.Position = v; }
            };
            m_ball_speed_position_animation.Start();
            // The pulse goes back and forth with AutoReverse and an int.MaxValue repeat count.
            ColorFromToAnimation colors_change_cycle = new ColorFromToAnimation(m_clock_manager)
            {
                From = m_text_item_ball_speed.Color,
                To = Color.White,     
                Duration = 1.0,
                BeginOffset = 0.5,
                ProgressTransform = ProgressTransforms.Bounce,
                AutoReverse = true,
                RepeatCount = int.MaxValue,
                Apply = v => { m_text_item_ball_speed.Color = v; }
            };
            colors_change_cycle.Start();
            // The "00" format rounds to whole numbers with at least two digits: 47.6 becomes "48
            // km/h" and 7.2 becomes "07 km/h".
            string text = string.Format("{0:00} km/h", m_ball_speed);
            m_text_item_ball_speed.Text = text;
        }
        /// <summary>
        /// Draws the winner line at pos, then one line per human player, stepping down
        /// FINAL_TIMES_INTERLIGN (55) pixels each time. Each line also gets the flag for that
        /// player's country in the next podium flag slot. The method is protected virtual, so
        /// derived games can replace the layout.
        /// </summary>
        protected virtual void DisplayPodiumResults(Vector2 pos)
        {
            StringBuilder text_to_draw = new StringBuilder(m_game_screen.PlayerConfigArray[m_winner_player_index].NickName);
            text_to_draw.Append(GameResource.Win);
            string text = text_to_draw.ToString();
            m_engine.FontManager.DrawString(ref text, pos, 0);
            int index = 0;
            for (int i = 0; i < m_game_screen.PlayerConfigArray.Length; i++)
            {
                if (m_game_screen.PlayerConfigArray[i].IsHuman)
                {
                    text_to_draw = new StringBuilder();
                    // The total is the value last summed by DisplayScore, padded to three digits:
                    // 87 becomes "087 pts " followed by the nickname.
                    text_to_draw.AppendFormat("{0:000}", m_score_board[i].m_total_score);
                    text_to_draw.Append(" pts ");
                    text_to_draw.Append(m_game_screen.PlayerConfigArray[i].NickName);
                    text = text_to_draw.ToString();
                    m_engine.FontManager.DrawString(ref text,
                        pos,
                        FINAL_TIMES_COLOR, EvFontManager.EvFontAlignment.LEFT, 0, FINAL_TIMES_SIZE);
                    pos.Y += FINAL_TIMES_INTERLIGN;
                    // index counts only human players, so flags fill FLAG_ARRAY_PODIUM_RECTANGLE
                    // from the first slot with no gaps.
                    m_flags_array[(int)m_game_screen.PlayerConfigArray[i].Country].RenderOnScreen(FLAG_ARRAY_PODIUM_RECTANGLE[index], Color.White, SpriteBlendMode.None);
                    index++;
                }
            }
        }

        private void DisplayMovePlayerHUD()
        {
            // Shows the left-stick strafe hint and the A-to-throw hint side by side while the
            // player is positioning.
            string dialog = GameResource.UseLeftStickToStraft;
            m_engine.FontManager.DrawString(m_engine.GlobalResourceManager.LeftThumbstickLeftRightButton, PRESS_STICK_TO_MOVE_SPRITE_SCALE, ref dialog,
                PRESS_STICK_TO_MOVE_POS, Color.White,
                        1, PRESS_STICK_TO_MOVE_TEXT_SCALE, true);

            dialog = GameResource.PressAToThrow;
            m_engine.FontManager.DrawString(m_engine.GlobalResourceManager.AButton, PRESS_A_TO_THROW_SPRITE_SCALE, ref dialog,
                PRESS_A_TO_THROW_POS, Color.White,
                        1, 1f, true);
        }

        /// <summary>
        /// Lists each human player at the top right, right-aligned. The name sits at
        /// MULTIPLAYER_POS plus 100 px per listed player, with the total 30 px below it. For
        /// example, the second human (j = 1) gets the name at (1150, 300) and the score at (1150,
        /// 330).
        /// </summary>
        private void DisplayMultiPlayersScore()
        {
            int j = 0;
            for (int i = 0; i < m_game_screen.PlayerConfigArray.Length; i++)
            {
                if (m_game_screen.PlayerConfigArray[i].IsHuman)
                {
                    string text_to_draw = string.Format("{0}", m_game_screen.PlayerConfigArray[i].NickName);
                    m_engine.FontManager.DrawString(ref text_to_draw,
                        MULTIPLAYER_POS + NEXT_MULTIPLAYER_LINE_HEIGHT * (j * 2),
                        new Color(102, 207, 148), EvFontManager.EvFontAlignment.RIGHT, 1, 0.7f);

                    // Totals are zero-padded to three digits, so 42 draws as 042.
                    text_to_draw = string.Format("{0:000}", 
                        m_score_board[i].m_total_score != int.MaxValue? m_score_board[i].m_total_score : 0);
                    m_engine.FontManager.DrawString(ref text_to_draw,
                        MULTIPLAYER_POS + NEXT_MULTIPLAYER_LINE_HEIGHT * (j * 2) + MULTIPLAYER_LINE_HEIGHT,
                        Color.White, EvFontManager.EvFontAlignment.RIGHT, 1, 0.7f);
                    j++;
                }
            }
        }

        /// <summary>
        /// Hints for the flick: pull the right stick down, then push it up to throw, or press B to
        /// go back to moving.
        /// </summary>
        private void DisplayPerformThrowPlayerHUD()
        {
            string dialog = GameResource.Then;
            m_engine.FontManager.DrawString(m_engine.GlobalResourceManager.RightThumbstickDownButton, PRESS_STICK_TO_MOVE_SPRITE_SCALE, ref dialog,
                PRESS_STICK_TO_MOVE_POS, Color.White,
                        1, 1f, true);

            dialog = GameResource.ToThrow;
            m_engine.FontManager.DrawString(m_engine.GlobalResourceManager.RightThumbstickUpButton, PRESS_STICK_TO_MOVE_SPRITE_SCALE, ref dialog,
                PRESS_STICK_TO_THROW_POS, Color.White,
                        1, 1f, true);
            
            dialog = GameResource.PressBToMove;
            m_engine.FontManager.DrawString(m_engine.GlobalResourceManager.BButton, 0.5f, ref dialog,
                PRESS_B_TO_MOVE_POS, Color.White,
                        1, 1f, true); 
        }

        private void DisplayPressAToContinue()
        {
           string dialog = GameResource.ToContinue;
            m_engine.FontManager.DrawString(m_engine.GlobalResourceManager.AButton, 0.5f, ref dialog,
                PRESS_A_TO_CONTINUE_POS, Color.White,
                        1, 1f, true);
        }
        /// <summary>
        /// Debug-only on-screen count of pins flagged out; the Conditional attribute drops calls to
        /// it from non-DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        private void DisplayPinsStates()
        {
            int count_pins_out = CountPinsOut();
            string text_to_draw = string.Format("pins out: {0}", count_pins_out);
            m_engine.FontManager.DrawString(ref text_to_draw, new Vector2(100, 100), 0);
        }

        /// <summary>
        /// Draws the radar base, then one overlay for each standing pin. Overlay i matches
        /// m_pin_array[i] because both follow the row order of CreatePhysics.
        /// </summary>
        private void DisplayRadar()
        {
            m_radar.RenderOnScreen(RADAR_POS);
            for (int i = 0; i < m_pin_array.Length; i++)
            {
                if (m_pin_array[i] != null && !m_pin_array[i].m_is_out)
                {
                    m_radar_pins_array[i].RenderOnScreen(RADAR_POS);
                }
            }
        }

        /// <summary>
        /// Draws the score sheet and recomputes every total. The first pass writes the throw marks
        /// of each frame. The second pass rebuilds m_total_score from zero and writes the running
        /// total under each frame whose score can already be worked out. line advances only after a
        /// human player, so human players fill the rows from the top with no gaps.
        /// </summary>
        private void DisplayScore()
        {
            m_score_board_texture.RenderOnScreen(SCOREBOARD_POS);
            int line = 0;
            for (int i = 0; i < m_score_board.Length; i++)
            {
                BowlingScoreBoard.BowlingScoreBoardFrame[] frames = m_score_board[i].m_frames_array;
                for (int j = 0; j < frames.Length; j++)
                {
                    BowlingScoreBoard.BowlingScoreBoardFrame frame = frames[j];
                    if (frame == null)
                        continue;
                    // Non-strike frame: the first count goes in the left box, then "/" for a spare
                    // or the second count in the right box. An unset count (int.MinValue) prints
                    // as an empty string.
                    if (!frame.IsStrike)
                    {
                        string text = frame.m_first_throw_pins_out_count != int.MinValue
                            ? frame.m_first_throw_pins_out_count.ToString() : string.Empty;
                        m_engine.FontManager.DrawString(ref text, SCORE_POS[line][j], SCORE_BOARD_FONT_INDEX, SCORE_BOARD_FONT_SIZE);
                        if (frame.IsSpare)
                            text = "/";
                        else
                            text = frame.m_second_throw_pins_out_count != int.MinValue
                                ? frame.m_second_throw_pins_out_count.ToString() : string.Empty;
                        Vector2 second_pos = SCORE_POS[line][j] + SECOND_THROW_SCORE_OFFSET;
                        m_engine.FontManager.DrawString(ref text, second_pos, SCORE_BOARD_FONT_INDEX, SCORE_BOARD_FONT_SIZE);
                    }
                    else
                    {
                        // A strike shows a single "X" and no second mark.
                        string text = "X";
                        m_engine.FontManager.DrawString(ref text, SCORE_POS[line][j], SCORE_BOARD_FONT_INDEX, SCORE_BOARD_FONT_SIZE);
                    }
                }
                // Tenth frame (index 9): after a first-throw strike, its second throw appears in
                // the right box, as "X" when it is also 10. The bonus throw goes in the
                // EXTRA_SCORE_POS box, with 10 shown as "X".
                if (m_score_board[i] != null)
                {
                    BowlingScoreBoard.BowlingScoreBoardFrame last_frame = frames[9];
                    if (last_frame != null && last_frame.m_second_throw_pins_out_count != int.MinValue && last_frame.IsStrike)
                    {
                        string text = last_frame.m_second_throw_pins_out_count != 10
                            ? last_frame.m_second_throw_pins_out_count.ToString() : "X";
                        Vector2 second_pos = SCORE_POS[line][9] + SECOND_THROW_SCORE_OFFSET;
                        m_engine.FontManager.DrawString(ref text, second_pos, SCORE_BOARD_FONT_INDEX, SCORE_BOARD_FONT_SIZE);
                    }
                    if (m_score_board[i].m_extra_throw != int.MinValue)
                    {
                        string text = m_score_board[i].m_extra_throw != 10
                            ? m_score_board[i].m_extra_throw.ToString() : "X";
                        m_engine.FontManager.DrawString(ref text, EXTRA_SCORE_POS[line], SCORE_BOARD_FONT_INDEX, SCORE_BOARD_FONT_SIZE);
                    }
                    // The player's name labels the row, and only human players take a row.
                    if (m_game_screen.PlayerConfigArray != null && m_game_screen.PlayerConfigArray[i].IsHuman)
                    {
                        string text = m_game_screen.PlayerConfigArray[i].NickName;
                        m_engine.FontManager.DrawString(ref text, PLAYER_NAME_SCORE_POS[line], SCORE_BOARD_FONT_INDEX, SCORE_BOARD_FONT_SIZE);
                        line++;
                    }
                }
            }

            line = 0;
            for (int i = 0; i < m_score_board.Length; i++)
            {
                BowlingScoreBoard.BowlingScoreBoardFrame[] frames = m_score_board[i].m_frames_array;
                // Reset before summing, so m_total_score is current only after DisplayScore has
                // run. DisplayMultiPlayersScore, DisplayPodiumResults, RankPlayersOnPodium and
                // StatePodiumBegin all read this value.
                m_score_board[i].m_total_score = 0;
                for (int j = 0; j < frames.Length; j++)
                {
                    BowlingScoreBoard.BowlingScoreBoardFrame frame = frames[j];
                    if (frame == null)
                        continue;
                    if (frame.IsStrike)
                    {
                        // A tenth-frame strike scores 10 plus its second throw plus the bonus
                        // throw, once both have been made.
                        if (j == frames.Length - 1)
                        {
                            if (frame.m_second_throw_pins_out_count != int.MinValue && m_score_board[i].m_extra_throw != int.MinValue)
                                frame.m_current_frame_score = 10 + frame.m_second_throw_pins_out_count + m_score_board[i].m_extra_throw;
                        }
                        else if (frames[j + 1] != null)
                        {
                            // A strike followed by a non-strike frame is scored once that frame's
                            // second throw exists: X then 7, 2 gives 10 + 7 + 2 = 19.
                            if (!frames[j + 1].IsStrike)
                            {
                                if (frames[j + 1].m_second_throw_pins_out_count != int.MinValue)
                                    frame.m_current_frame_score = 10
                                        + frames[j + 1].m_first_throw_pins_out_count
                                        + frames[j + 1].m_second_throw_pins_out_count;
                            }
                            else if (j + 2 < frames.Length)
                            {
                                // Two strikes in a row before the ninth frame score 20 plus the
                                // first throw of the frame after next: X, X, 6 gives 26.
                                if (frames[j + 2] != null && frames[j + 2].m_first_throw_pins_out_count != int.MinValue)
                                    frame.m_current_frame_score = 20 + frames[j + 2].m_first_throw_pins_out_count;
                            }
                            else if (frames[j + 1].m_second_throw_pins_out_count != int.MinValue)
                            {
                                // When the ninth frame (index 8) is a strike and the tenth opens
                                // with one, the bonus comes from the tenth frame's second throw:
                                // X, X then 4 gives 24.
                                frame.m_current_frame_score = 20 + frames[j + 1].m_second_throw_pins_out_count;
                            }
                        }
                    }
                    else if (frame.IsSpare)
                    {
                        // A spare scores 10 plus the next throw. That is the next frame's first
                        // throw, or in the tenth frame the bonus throw: 7/ then 5 gives 15.
                        if (j < frames.Length - 1)
                        {
                            if (frames[j + 1] != null)
                                frame.m_current_frame_score = 10 + frames[j + 1].m_first_throw_pins_out_count;
                        }
                        else if (m_score_board[i].m_extra_throw != int.MinValue)
                        {
                            frame.m_current_frame_score = 10 + m_score_board[i].m_extra_throw;
                        }
                    }
                    else if (frame.m_second_throw_pins_out_count != int.MinValue)
                    {
                        // An open frame is scored once its second throw exists, as the two counts
                        // added: 5 and 2 give 7.
                        frame.m_current_frame_score = frame.m_first_throw_pins_out_count + frame.m_second_throw_pins_out_count;
                    }
                    // Frames still at int.MinValue add nothing and leave their total box blank.
                    // For example, X, 7/, then 5 2 shows running totals 20, 35 and 42.
                    if (frame.m_current_frame_score != int.MinValue)
                    {
                        m_score_board[i].m_total_score += frame.m_current_frame_score;
                        string text = m_score_board[i].m_total_score.ToString();
                        m_engine.FontManager.DrawString(ref text, FRAME_SCORE_POS[line][j], SCORE_BOARD_FONT_INDEX, SCORE_BOARD_FONT_SIZE);
                    }
                }
                // Rows advance only for human players, matching the first pass.
                if (m_game_screen.PlayerConfigArray != null && m_game_screen.PlayerConfigArray[i].IsHuman)
                    line++;
            }
            // Frame labels 1 to 10; i is the printed number and FRAME_NUMBER_POS[i - 1] its
            // column.
            for (int i = 1; i < FRAME_NUMBER_POS.Length + 1; i++)
            {
                string text = i.ToString();
                m_engine.FontManager.DrawString(ref text, FRAME_NUMBER_POS[i - 1], SCORE_BOARD_FONT_INDEX, SCORE_BOARD_FONT_SIZE);
            }
        }

        /// <summary>
        /// Slides the SPARE text along the strike banner path over 2 s with the Snake progress
        /// curve and starts a looping colour pulse towards gold. StateDisplayScoreEnd stops the
        /// slide and parks the text off-screen again.
        /// </summary>
        private void DisplaySpare()
        {
            m_spare_position_animation = new Vector2FromToAnimation(m_clock_manager)
            {
                From = DISPLAY_STRIKE_START_POS,
                To = DISPLAY_STRIKE_END_POS,
                Duration = 2.0,
                ProgressTransform = ProgressTransforms.Snake,
                Apply = v => { m_text_item_spare.Position = v; }
            };
            m_spare_position_animation.Start();
            ColorFromToAnimation colors_change_cycle = new ColorFromToAnimation(m_clock_manager)
            {
                From = m_text_item_spare.Color,
                To = Color.Gold,
                Duration = 1.0,
                BeginOffset = 0.5,
                ProgressTransform = ProgressTransforms.Bounce,
                AutoReverse = true,
                RepeatCount = int.MaxValue,
                Apply = v => { m_text_item_spare.Color = v; }
            };
            colors_change_cycle.Start();
        }

        /// <summary>
        /// Animates each strike letter separately. A letter slides from the start position to the
        /// banner end plus index times its interval, starting 0.275 s later than the letter before.
        /// Meanwhile it spins eight full turns on the back curve and pulses towards gold. For
        /// example, letter 2 ("R") lands at (600 + 2 * 35, 340) = (670, 340) and starts after 0.55
        /// s.
        /// </summary>
        private void DisplayStrike()
        {
            int index = 0;
            foreach (TextItem item in m_text_item_strike)
            {
                // Copying the loop variable into a local gives each lambda below its own letter;
                // the callbacks run long after this loop has moved on.
                TextItem sprite = item;
                m_strike_position_animation[index] = new Vector2FromToAnimation(m_clock_manager)
                {
                    From = DISPLAY_STRIKE_START_POS,
                    To = DISPLAY_STRIKE_END_POS + index * Vector2.UnitX * STRIKE_LETTERS_INTERVAL[index],
                    BeginOffset = 0.2 * index + 0.075 * index,
                    Duration = 3.0,
                    ProgressTransform = ProgressTransforms.FromCurve(m_content_manager.Load<Curve>("ElasticCurve")),
                    Apply = v => { sprite.Position = v; }
                };
                // Puts the letter at the start now, so it waits there during its begin offset
                // instead of at its old spot.
                sprite.Position = m_strike_position_animation[index].From;
                m_strike_position_animation[index].Start();
                // The spin shares the slide's begin offset and duration, so a letter stops turning
                // as it lands.
                FloatFromToAnimation rotation_animation = new FloatFromToAnimation(m_clock_manager)
                {
                    From = 0,
                    To = MathHelper.TwoPi * 8,
                    BeginOffset = m_strike_position_animation[index].BeginOffset,
                    Duration = m_strike_position_animation[index].Duration,
                    ProgressTransform = ProgressTransforms.FromCurve(m_content_manager.Load<Curve>("BackCurve")),
                    Apply = v => { sprite.Rotation = v; }
                };
                // The letter is set back to upright when the spin ends.
                rotation_animation.Complete += (sender, args) => { sprite.Rotation = 0; };
                rotation_animation.Start();
                // Each letter's colour pulse starts 0.5 s after the previous letter's and repeats
                // back and forth.
                ColorFromToAnimation colors_change_cycle = new ColorFromToAnimation(m_clock_manager)
                {
                    From = item.Color,
                    To = Color.Gold,
                    Duration = 2.0,
                    BeginOffset = 0.5 * index,
                    ProgressTransform = ProgressTransforms.Bounce,
                    AutoReverse = true,
                    RepeatCount = int.MaxValue,
                    Apply = v => { sprite.Color = v; }
                };
                colors_change_cycle.Start();
                index++;
            }
        }

        /// <summary>
        /// Draws the Y hint together with the per-player totals from DisplayMultiPlayersScore.
        /// </summary>
        private void DisplayYToSeeScore()
        {
            string dialog = GameResource.ToSeeScore;
            m_engine.FontManager.DrawString(m_engine.GlobalResourceManager.YButton, 0.5f, ref dialog,
                PRESS_Y_TO_SEE_SCORE_POS, Color.White,
                        1, 1f, true);
            DisplayMultiPlayersScore();
        }

        /// <summary>
        /// Runs after a celebration animation. It clears the callback so it fires only once, loops
        /// the victory preset and sets m_score_shown, which lets StateDisplayScoreUpdate accept A
        /// to continue.
        /// </summary>
        private void EndOfCelebrateAnimationCB()
        {
            m_current_avatar.SetCurrentAnimationCallback(null);
            m_current_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.SingleVictory, true, 0.1f);
            m_score_shown = true;
        }

        /// <summary>
        /// Same hand-over as the celebration callback, but the avatar loops the stand preset after
        /// sulking.
        /// </summary>
        private void EndOfSulkAnimationCB()
        {
            m_current_avatar.SetCurrentAnimationCallback(null);
            m_current_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.SingleStand, true, 0.1f);
            m_score_shown = true;
        }

        /// <summary>
        /// Runs after the throw animation: CopyRootBonePosition is called first, then the callback
        /// is cleared and a random stand animation starts.
        /// </summary>
        private void EndOfThrowAnimationCB()
        {
            m_current_avatar.CopyRootBonePosition();
            m_current_avatar.SetCurrentAnimationCallback(null);
            m_current_avatar.PlayRandomStandAnimation(true);
        }

        static readonly Point SCOREBOARD_POS = new Point(100, 72);
        /// <summary>
        /// Throw-mark boxes: one row per listed player line (4 rows) and one column per frame (10
        /// columns, 78 px apart). The second mark sits SECOND_THROW_SCORE_OFFSET (35 px) right of
        /// each box.
        /// </summary>
        static readonly Vector2[][] SCORE_POS = 
            {
                new Vector2[] { new Vector2(327, 137), new Vector2(405, 137), new Vector2(483, 137), new Vector2(561, 137), new Vector2(639, 137), new Vector2(717, 137), new Vector2(795, 137), new Vector2(873, 137), new Vector2(951, 137), new Vector2(1029, 137) },
                new Vector2[] { new Vector2(327, 179), new Vector2(405, 179), new Vector2(483, 179), new Vector2(561, 179), new Vector2(639, 179), new Vector2(717, 179), new Vector2(795, 179), new Vector2(873, 179), new Vector2(951, 179), new Vector2(1029, 179) },
                new Vector2[] { new Vector2(327, 222), new Vector2(405, 222), new Vector2(483, 222), new Vector2(561, 222), new Vector2(639, 222), new Vector2(717, 222), new Vector2(795, 222), new Vector2(873, 222), new Vector2(951, 222), new Vector2(1029, 222) },
                new Vector2[] { new Vector2(327, 265), new Vector2(405, 265), new Vector2(483, 265), new Vector2(561, 265), new Vector2(639, 265), new Vector2(717, 265), new Vector2(795, 265), new Vector2(873, 265), new Vector2(951, 265), new Vector2(1029, 265) }
            };

        /// <summary>
        /// Running-total positions, 10 px right of and 18 px below each frame's mark box.
        /// </summary>
        static readonly Vector2[][] FRAME_SCORE_POS =               {
                new Vector2[] { new Vector2(337, 155), new Vector2(415, 155), new Vector2(493, 155), new Vector2(571, 155), new Vector2(649, 155), new Vector2(727, 155), new Vector2(805, 155), new Vector2(883, 155), new Vector2(961, 155), new Vector2(1039, 155)},
                new Vector2[] { new Vector2(337, 197), new Vector2(415, 197), new Vector2(493, 197), new Vector2(571, 197), new Vector2(649, 197), new Vector2(727, 197), new Vector2(805, 197), new Vector2(883, 197), new Vector2(961, 197), new Vector2(1039, 197)},
                new Vector2[] { new Vector2(337, 240), new Vector2(415, 240), new Vector2(493, 240), new Vector2(571, 240), new Vector2(649, 240), new Vector2(727, 240), new Vector2(805, 240), new Vector2(883, 240), new Vector2(961, 240), new Vector2(1039, 240)},
                new Vector2[] { new Vector2(337, 283), new Vector2(415, 283), new Vector2(493, 283), new Vector2(571, 283), new Vector2(649, 283), new Vector2(727, 283), new Vector2(805, 283), new Vector2(883, 283), new Vector2(961, 283), new Vector2(1039, 283)}
            };

        static readonly Vector2[] FRAME_NUMBER_POS = {new Vector2(347, 112), new Vector2(425, 112), new Vector2(503, 112), new Vector2(581, 112), new Vector2(659, 112), new Vector2(737, 112), new Vector2(813, 112), new Vector2(890, 112), new Vector2(968, 112), new Vector2(1040, 112)};
        /// <summary>
        /// Bonus-throw box at the end of each of the four rows.
        /// </summary>
        static readonly Vector2[] EXTRA_SCORE_POS = { new Vector2(1099, 137), new Vector2(1099, 179), new Vector2(1099, 222), new Vector2(1099, 265) };
        /// <summary>
        /// Avatar animations loaded in LoadContent. ANIMATIONS_NAME_ID values are indices into this
        /// array, so both must keep the same order.
        /// </summary>
        public static readonly string[] ANIMATIONS_NAME = { "idle_cool", "idle_throw1", "idle_throw2", "straff_g", "straff_d", "throw", "strike", "spare", "simple", "loser", "siege_idle" };
        public enum ANIMATIONS_NAME_ID
        {
            IDLE_COOL = 0,
            IDLE_THROW1 = 1,
            IDLE_THROW2 = 2,
            STRAFE_LEFT = 3,
            STRAFE_RIGHT = 4,
            THROW = 5,
            STRIKE = 6,
            SPARE = 7,
            SIMPLE = 8,
            LOSER = 9,
            SIEGE_IDLE = 10
        }

        /// <summary>
        /// Name column of the score sheet, one entry per listed player row.
        /// </summary>
        readonly Vector2[] PLAYER_NAME_SCORE_POS = { new Vector2(127, 145), new Vector2(125, 187), new Vector2(125, 230), new Vector2(125, 273) };
        static readonly Vector2 SECOND_THROW_SCORE_OFFSET = new Vector2(35, 0);

        protected static readonly Vector2 PODIUM_EVENT_RESULTS_DISPLAY_POSITION = new Vector2(340, 345);
        static readonly Vector2 START_TO_CONTINUE_TEXT_POSITION = new Vector2(340, 615);
        static readonly string TRAIL_SYSTEM_NAME = "ball_trail";
        static readonly string SHOCK_SYSTEM_NAME = "bowl_pin_impact";

        /// <summary>
        /// Camera offset and aim offset while following the player on the approach
        /// (ResetCameraPosition).
        /// </summary>
        readonly Vector3 CAMERA_PLAYER_OFFSET = new Vector3(0, 2, 2);
        readonly Vector3 CAMERA_PLAYER_TARGET_OFFSET = new Vector3(0, 1, 0);
        readonly Vector3 DISPLAY_SCORE_CAMERA_POSITION = new Vector3(-1.0f, 0.7f, 1f);
        /// <summary>
        /// Camera offset on the podium, set in StatePodiumBegin with the winner as the target.
        /// </summary>
        readonly Vector3 CAMERA_PODIUM_OFFSET = new Vector3(-0.35f, 1.25f, -5.3f);
        readonly Vector3 CAMERA_PODIUM_TARGET_OFFSET = new Vector3(0, 0, 0);
        /// <summary>
        /// Zero yaw, pitch and roll, which is the identity rotation a pin has after a reset;
        /// CheckPhysicObjectsStates measures tilt against it.
        /// </summary>
        readonly Quaternion UP_QUATERNION = Quaternion.CreateFromYawPitchRoll(0, 0, 0);

        /// <summary>
        /// update the game state
        /// </summary>
        /// <param name="a_GameTime">game's time</param>
        public virtual void StateInitial(GameTime a_GameTime)
        {
            // Shows the get-ready prompt for the first player and fades in over 2 s before handing
            // over to the move state.
            m_get_ready_msg_is_displaying = true;
            m_engine.ScreenManager.StartFadeTransitionScreen(2f);
            m_FSM.GoToState(this.m_state_move_player);
        }
        /// <summary>
        /// the ball state initialisation
        /// </summary>
        protected virtual void StateBallRollingBegin()
        {
            // Per-throw reset: the spin direction, spin torque, speed readout and throw timer all
            // start from zero, and the ball is marked as still in hand.
            m_first_torque_direction = 0;
            m_ball_has_been_thrown = false;
            m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.THROW], false, 0.1f);
            // EndOfThrowAnimationCB follows the one-shot throw animation.
            m_current_avatar.SetNextAnimationCallback(EndOfThrowAnimationCB);
            m_throw_animation_elapsed_time = 0.0f;
            m_ball_speed = 0;
            m_default_torque = Vector3.Zero;
        }
        /// <summary>
        /// state where the player throws the ball
        /// </summary>
        /// <param name="a_game_time">time</param>
        protected virtual void StateBallRollingUpdate(GameTime a_game_time)
        {
            // Time since the throw animation began; the ball leaves the hand once it reaches
            // TIME_TO_WAIT_BEFORE_THROWING_BALL (1.1 s).
            m_throw_animation_elapsed_time += (float)a_game_time.ElapsedGameTime.TotalSeconds;
            // The ball is adjusted only while it is thrown, active and short of Z = -14, the value
            // of END_OF_TRACK_POS.
            if (m_ball.Position.Z > -14 && m_ball_has_been_thrown && m_ball.IsActive)
            {
                Vector3 v = m_ball.PhysicThing.LinearVelocity;
                // Keeps a slow ball rolling: a ball slower than MIN_BALL_VELOCITY is brought up to
                // that speed in its own direction.
                if (v.Length() < MIN_BALL_VELOCITY)
                {
                    m_ball.PhysicThing.LinearVelocity = v * (MIN_BALL_VELOCITY / v.Length());
                }
                // Before Z = -9, the spin torque collected from the right stick is applied on
                // every update. Past that point the torque stops and the speed is sampled once, as
                // velocity length times TORQUE_FACTOR_MULTIPLICATOR (3); for example, 14.2 gives
                // 42.6. m_ball_speed stays 0 until then, which makes the sample a one-time event.
                // DisplayBallSpeed shows it at the start of the score state.
                if (m_ball.Position.Z > -9)
                {
                    m_ball.PhysicThing.ApplyTorque(ref m_default_torque);
                }
                else
                {
                    if (m_ball_speed == 0)
                        m_ball_speed = m_ball.PhysicThing.LinearVelocity.Length() * TORQUE_FACTOR_MULTIPLICATOR;
                }
            }
            // The camera moves along Z at the ball's Z speed until it passes Z = -9, after which
            // it stays put.
            Vector3 old_cam_pos = m_engine.GetCameraManager(0).Position;
            if (old_cam_pos.Z > -9)
            {
                old_cam_pos.Z += m_ball.PhysicThing.LinearVelocity.Z * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                m_engine.GetCameraManager(0).Position = old_cam_pos;
            }
            
            // Release and steering wait until the throw animation has run 1.1 s.
            if (m_throw_animation_elapsed_time >= TIME_TO_WAIT_BEFORE_THROWING_BALL)
            {
                // Flick time, from stick down to stick up, is clamped to 0–2.5 s and maps linearly
                // from MAX_THROW_SPEED down to MIN_THROW_SPEED, so a quicker flick throws harder.
                // For example, 0.5 s gives t = 0.2 and 17 - 0.2 * 5.3 = 15.94. The AI's times stay
                // zero, so it throws at 17.
                float duration = (float)(m_time_end_throwing.TotalSeconds - m_time_begin_throwing.TotalSeconds);
                duration = MathHelper.Clamp(duration, 0, MAX_TIME_TO_THROW);
                float throw_speed = MathHelper.Lerp(MAX_THROW_SPEED, MIN_THROW_SPEED, duration / (float)MAX_TIME_TO_THROW);

                // This runs on every update, but ThrowBall acts only while m_ball_has_been_thrown
                // is false, so the ball is released once per throw.
                ThrowBall(m_ball.Model.Position, m_throw_direction * throw_speed);
                // While the camera is still short of Z = -9, sideways right-stick input adds spin;
                // after that the update only waits for the lane to settle.
                if (old_cam_pos.Z > -9)
                {
                    if (EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).RightStickLeftPressed
                    || EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).RightStickRightPressed)
                    {
                        // The first sideways input fixes the spin direction, and later input
                        // counts only when it has the same sign, so spin can grow but not reverse.
                        // Each update adds Forward * stickX * 0.5 * dt; full deflection at 1/60 s
                        // adds about 0.0083.
                        if (m_first_torque_direction != 0)
                        {
                            if (m_first_torque_direction < 0 && EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).StickRightX < 0
                                || m_first_torque_direction > 0 && EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).StickRightX > 0)
                            {
                                m_default_torque += Vector3.Forward * EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).StickRightX * TORQUE_FACTOR * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                            }
                        }
                        else
                        {
                            m_first_torque_direction = EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).StickRightX;
                            m_default_torque = Vector3.Forward * EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).StickRightX * TORQUE_FACTOR * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                        }
                    }
                }
                else
                {
                    // Once the ball and every pin are at rest, the result is recorded in the
                    // display-score state.
                    if (CheckPhysicObjectsStates())
                    {
                        m_engine.ScreenManager.StartFadeTransitionScreen(1f);
                        m_FSM.GoToState(this.m_state_display_score);
                    }
                }
            }
        }
        /// <summary>
        /// finish to throw the ball
        /// </summary>
        protected virtual void StateBallRollingEnd()
        {
            // Stops the rolling sound if it is still playing as the throw ends.
            if (m_ball_rolling_cue != null)
                if (m_ball_rolling_cue.IsPlaying)
                    m_ball_rolling_cue.Stop(AudioStopOptions.Immediate);
        }
        /// <summary>
        /// the display score state initialisation
        /// </summary>
        protected virtual void StateDisplayScoreBegin()
        {
            // Stops the trail and turns the camera to the avatar. Clearing m_score_shown makes
            // StateDisplayScoreUpdate ignore A until the reaction animation's callback runs.
            m_trail_fx_emitter.Stop();
            m_score_shown = false;
            SetCameraDisplayScore();
            // Pin counts are cumulative since the last rack reset, so later throws subtract what
            // was already down.
            int pin_out_count = CountPinsOut();
            DisplayBallSpeed();
            // A frame is created on its first recorded throw; unplayed frames stay null on the
            // board.
            if (m_score_board[m_current_player].m_frames_array[m_current_frame] == null)
                m_score_board[m_current_player].m_frames_array[m_current_frame] = new BowlingScoreBoard.BowlingScoreBoardFrame();
            // ThrowBall has already raised m_throw_count, so 1 here means this was the frame's
            // first throw.
            if (m_throw_count == 1)
            {
                m_score_board[m_current_player].m_frames_array[m_current_frame].m_first_throw_pins_out_count = pin_out_count;
            }
            else
            {
                if (m_current_frame != 9)
                {
                    // Frames 1 to 9 store the difference: 6 down on the first throw and 9 in all
                    // after the second stores 3.
                    m_score_board[m_current_player].m_frames_array[m_current_frame].m_second_throw_pins_out_count =
                    pin_out_count - m_score_board[m_current_player].m_frames_array[m_current_frame].m_first_throw_pins_out_count;
                }
                else
                {
                    // Tenth frame, second throw: after a strike the rack was fully reset, so the
                    // raw count is this throw's; otherwise the first throw is subtracted.
                    if (m_throw_count == 2)
                    {
                        if (m_score_board[m_current_player].m_frames_array[m_current_frame].IsStrike)
                        {
                            m_score_board[m_current_player].m_frames_array[m_current_frame].m_second_throw_pins_out_count =
                            pin_out_count;
                        }
                        else
                        {
                            m_score_board[m_current_player].m_frames_array[m_current_frame].m_second_throw_pins_out_count =
                            pin_out_count - m_score_board[m_current_player].m_frames_array[m_current_frame].m_first_throw_pins_out_count;
                        }
                    }
                    else
                    {
                        // Tenth frame, bonus throw: if the rack was reset because the second throw
                        // was a 10 or completed a spare, the raw count is used. Otherwise the
                        // second throw's pins are subtracted: X, then 6, then 9 in all stores 3.
                        if (m_score_board[m_current_player].m_frames_array[m_current_frame].m_second_throw_pins_out_count == 10 ||
                            m_score_board[m_current_player].m_frames_array[m_current_frame].IsSpare)
                        {
                            m_score_board[m_current_player].m_extra_throw =
                            pin_out_count;
                        }
                        else
                        {
                            m_score_board[m_current_player].m_extra_throw =
                            pin_out_count - m_score_board[m_current_player].m_frames_array[m_current_frame].m_second_throw_pins_out_count;
                        }
                    }
                }
            }
            // Reaction for frames 1 to 9: a throw that adds no pins makes the avatar sulk. The
            // comparison uses m_first_throw_pins_out_count, which ResetPins zeroes and
            // StateDisplayScoreEnd sets after a first throw, so on a first throw it is 0.
            if (m_current_frame != 9 && pin_out_count - m_first_throw_pins_out_count == 0 && m_throw_count != 3)
            {
                m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.LOSER], true, 0.1f);
                m_current_avatar.SetNextAnimationCallback(EndOfSulkAnimationCB);
            }
            else
            {
                if (m_current_frame != 9)
                {
                    // Ten down: it is a strike when nothing was down before this throw, otherwise
                    // a spare.
                    if (pin_out_count == 10)
                    {
                        if (m_first_throw_pins_out_count == 0)
                        {
                            m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.STRIKE], true, 0.1f);
                            m_current_avatar.SetNextAnimationCallback(EndOfCelebrateAnimationCB);
                            DisplayStrike();
                        }
                        else
                        {
                            m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.SPARE], true, 0.1f);
                            m_current_avatar.SetNextAnimationCallback(EndOfCelebrateAnimationCB);
                            DisplaySpare();
                        }
                    }
                    else
                    {
                        m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.SIMPLE], true, 0.1f);
                        m_current_avatar.SetNextAnimationCallback(EndOfCelebrateAnimationCB);
                    }
                }
                else
                {
                    // Tenth-frame reactions follow the recorded frame rather than the cumulative
                    // count, because the rack may have been reset between throws.
                    if (m_throw_count == 1)
                    {
                        if (m_score_board[m_current_player].m_frames_array[m_current_frame].IsStrike)
                        {
                            m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.STRIKE], true, 0.1f);
                            m_current_avatar.SetNextAnimationCallback(EndOfCelebrateAnimationCB);
                            DisplayStrike();
                        }
                        else
                        {
                            m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.SIMPLE], true, 0.1f);
                            m_current_avatar.SetNextAnimationCallback(EndOfCelebrateAnimationCB);
                        }
                    }
                    else
                    {
                        if (m_throw_count == 2)
                        {
                            if (m_score_board[m_current_player].m_frames_array[m_current_frame].IsStrike)
                            {
                                if (m_score_board[m_current_player].m_frames_array[m_current_frame].m_second_throw_pins_out_count == 10)
                                {
                                    m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.STRIKE], true, 0.1f);
                                    m_current_avatar.SetNextAnimationCallback(EndOfCelebrateAnimationCB);
                                    DisplayStrike();
                                }
                                else
                                {
                                    m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.SIMPLE], true, 0.1f);
                                    m_current_avatar.SetNextAnimationCallback(EndOfCelebrateAnimationCB);
                                }
                            }
                            else
                            {
                                if (m_score_board[m_current_player].m_frames_array[m_current_frame].IsSpare)
                                {
                                    m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.SPARE], true, 0.1f);
                                    m_current_avatar.SetNextAnimationCallback(EndOfCelebrateAnimationCB);
                                    DisplaySpare();
                                }
                                else
                                {
                                    m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.SIMPLE], true, 0.1f);
                                    m_current_avatar.SetNextAnimationCallback(EndOfCelebrateAnimationCB);
                                }
                            }
                        }
                        else
                        {
                            // Bonus throw reaction: 10 celebrates as a strike, 0 sulks, and
                            // anything else plays the simple animation.
                            if (m_score_board[m_current_player].m_extra_throw == 10)
                            {
                                m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.STRIKE], true, 0.1f);
                                m_current_avatar.SetNextAnimationCallback(EndOfCelebrateAnimationCB);
                                DisplayStrike();
                            }
                            else
                            {
                                if (m_score_board[m_current_player].m_extra_throw != 0)
                                {
                                    m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.SIMPLE], true, 0.1f);
                                    m_current_avatar.SetNextAnimationCallback(EndOfCelebrateAnimationCB);
                                }
                                else
                                {
                                    {
                                        m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.LOSER], true, 0.1f);
                                        m_current_avatar.SetNextAnimationCallback(EndOfSulkAnimationCB);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Display the score state
        /// </summary>
        protected virtual void StateDisplayScoreUpdate(GameTime a_game_time)
        {
            // Finds the first human slot at or after the current player, wrapping at the end of
            // the array, and reads that pad's A button.
            int player = m_current_player;
            while (!m_game_screen.PlayerConfigArray[player].IsHuman)
            {
                player++;
                if (player >= m_game_screen.PlayerConfigArray.Length)
                    player = 0;
            }
            // A is accepted only after the reaction callback has set m_score_shown.
            if (m_score_shown)
            {
                DisplayPressAToContinue();
                if (EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[player].m_player_index).AJustPressed)
                {
                    // A frame normally ends after two throws or a first-throw strike. In the tenth
                    // frame, a spare or strike without a bonus throw yet earns another throw
                    // instead.
                    if (m_throw_count == 2 || (m_throw_count == 1 && CountPinsOut() == 10))
                    {
                        if (m_current_frame == 9 && m_score_board[m_current_player].m_extra_throw == int.MinValue && (m_score_board[m_current_player].m_frames_array[m_current_frame].IsSpare || m_score_board[m_current_player].m_frames_array[m_current_frame].IsStrike))
                        {
                            ResetPlayersPosition();
                            // If all ten pins are down, a fresh rack goes up; otherwise only the
                            // out pins are cleared, and the standing ones stay for the next throw.
                            if (CountPinsOut() == 10)
                                ResetPinsForExtraShot();
                            else
                                RemoveOutPins();
                            m_get_ready_msg_is_displaying = true;
                            m_engine.ScreenManager.StartFadeTransitionScreen(1f);
                            m_FSM.GoToState(m_state_move_player);
                        }
                        else
                        {
                            SetNextPlayerTurnToPlay();
                        }
                    }
                    else
                    {
                        if (m_throw_count == 3)
                        {
                            // Only the tenth frame reaches a third throw, and it always ends the
                            // turn.
                            SetNextPlayerTurnToPlay();
                        }
                        else
                        {
                            // After an open first throw, the standing pins are put back in place
                            // and the same player throws again.
                            ResetPlayersPosition();
                            RemoveOutPins();
                            m_get_ready_msg_is_displaying = true;
                            m_engine.ScreenManager.StartFadeTransitionScreen(1f);
                            m_FSM.GoToState(m_state_move_player);
                        }
                    }
                }
            }
            // The board is drawn on every update, including before A is enabled.
            DisplayScore();
        }
        /// <summary>
        /// Finish to display the score state
        /// </summary>
        protected virtual void StateDisplayScoreEnd()
        {
            // Stores the first throw's cumulative count. StateDisplayScoreBegin reads it on the
            // next throw for the no-pins and spare tests, so it must be set here, before the next
            // throw is recorded.
            if (m_throw_count == 1)
            {
                m_first_throw_pins_out_count = CountPinsOut();
            }
            // Stops the banner slides and parks each text item at (-600, 0), off-screen, where
            // Update keeps drawing it.
            if (m_spare_position_animation != null)
                m_spare_position_animation.Stop();
            m_text_item_spare.Position = new Vector2(-600, 0);
            if (m_ball_speed_position_animation != null)
                m_ball_speed_position_animation.Stop();
            m_text_item_ball_speed.Position = new Vector2(-600, 0);
            int strike_text_index = 0;
            foreach (TextItem item in m_text_item_strike)
            {
                if (item != null)
                {
                    if (m_strike_position_animation[strike_text_index] != null)
                        m_strike_position_animation[strike_text_index].Stop();
                    item.Position = new Vector2(-600, 0);
                }
                strike_text_index++;
            }
        }
        /// <summary>
        /// we show the score board when user presses y.
        /// </summary>
        protected virtual void StateDisplayScoreOnUserDemandBegin()
        {
        }

        protected virtual void StateDisplayScoreOnUserDemandUpdate(GameTime a_game_time)
        {
            // A returns to the state stored by the move or perform-throw end handler; meanwhile
            // the board is drawn on every update.
            if (EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).AJustPressed)
                m_FSM.GoToState(m_old_state_before_user_asked_score);
            DisplayPressAToContinue();
            DisplayScore();
        }

        protected virtual void StateDisplayScoreOnUserDemandEnd()
        {
        }

        /// <summary>
        /// the player move state
        /// </summary>
        protected virtual void StateMovePlayerBegin()
        {
            // Caches the current player's avatar; most handlers act on m_current_avatar instead of
            // looking up the player again.
            m_current_avatar = m_game_screen.PlayerConfigArray[m_current_player].Avatar;
            m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.IDLE_COOL], true, 0.5f);
        }
        /// <summary>
        /// move the player
        /// </summary>
        /// <param name="a_game_time">time</param>
        protected virtual void StateMovePlayerUpdate(GameTime a_game_time)
        {
            // The get-ready prompt stays up until the current player touches any button.
            if (m_get_ready_msg_is_displaying)
            {
                DisplayGetReady();
                if (EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).AnyButtonTouched)
                    m_get_ready_msg_is_displaying = false;
            }
            // Human players strafe and choose when to throw; MoveAI goes straight to the throw
            // state.
            if (m_game_screen.PlayerConfigArray[m_current_player].IsHuman)
                MovePlayer(a_game_time);
            else
                MoveAI(a_game_time);
            DisplayYToSeeScore();
            DisplayScoreIfUserAsks();
        }

        /// <summary>
        /// Draws the Y hint with the player totals and switches to the on-demand score view on Y.
        /// The end handler of the state being left records where to return.
        /// </summary>
        private void DisplayScoreIfUserAsks()
        {
            DisplayYToSeeScore();
            if (EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).YJustPressed)
                m_FSM.GoToState(this.m_state_display_score_on_user_demand);
        }

        /// <summary>
        /// end of new state
        /// </summary>
        protected virtual void StateMovePlayerEnd()
        {
            // Stored on exit so the on-demand score view knows which state to return to on A.
            m_old_state_before_user_asked_score = m_FSM.CurrentState;
        }
        /// <summary>
        /// the perform throw state
        /// </summary>
        protected virtual void StatePerformThrowBegin()
        {
            // Each throw starts aimed straight down the lane with no flick timed; zero times mean
            // the flick has not started.
            m_throw_direction = Vector3.Forward;
            m_time_begin_throwing = TimeSpan.Zero;
            m_time_end_throwing = TimeSpan.Zero;
            // Picks one of the two throw-wait animations at random.
            if (EvRandom.GetRandomByte(0, 2) == 0)
                m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.IDLE_THROW1], true, 0.5f);
            else
                m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.IDLE_THROW2], true, 0.5f);
        }
        /// <summary>
        /// perform the player throw
        /// </summary>
        /// <param name="a_game_time">time</param>
        protected virtual void StatePerformThrowUpdate(GameTime a_game_time)
        {
            // The radar stays on screen while the throw is lined up.
            DisplayRadar();
            if (m_game_screen.PlayerConfigArray[m_current_player].IsHuman)
                PerformPlayerThrow(a_game_time);
            else
                PerformAIThrow(a_game_time);
            DisplayScoreIfUserAsks();
        }

        /// <summary>
        /// end of the perform throw state
        /// </summary>
        protected virtual void StatePerformThrowEnd()
        {
            // Stored on exit so the on-demand score view can come back to the throw state.
            m_old_state_before_user_asked_score = m_FSM.CurrentState;
        }
        protected virtual void StatePodiumBegin()
        {
            // Fades in, re-enables the high-score component and ranks players, placing the avatars
            // on the podium. It then frames the winner with the camera, plays the winner's anthem
            // and submits each human player's total with a zero time.
            m_engine.ScreenManager.StartFadeTransitionScreen(2f);
            m_engine.GetHighScoreComponent().Enabled = true;
            RankPlayersOnPodium();
            m_engine.GetCameraManager(0).SetNextCameraState(EvCameraManager.CameraType.AVATAR_NEW_POSITION, new GameTime());
            m_engine.GetCameraManager(0).AvatarTarget = m_game_screen.PlayerConfigArray[m_winner_player_index].Avatar;
            m_engine.GetCameraManager(0).TargetShift = CAMERA_PODIUM_TARGET_OFFSET;
            m_engine.GetCameraManager(0).CameraOffset = CAMERA_PODIUM_OFFSET;
            PlayNationalAnthem();
            // Totals come from the last DisplayScore pass.
            for (int i = 0; i < m_game_screen.PlayerConfigArray.Length; i++)
            {
                if (m_game_screen.PlayerConfigArray[i].IsHuman)
                    m_engine.GetHighScoreComponent().SetNewScore((PlayerIndex)i, 
                        System.TimeSpan.Zero, 
                        GameScreens.HighScoreScreen.GAMES_NAMES[0], "", m_score_board[i].m_total_score);
            }
        }

        protected virtual void StatePodiumUpdate(GameTime a_game_time)
        {
            // Draws the results over a black panel. Update does not open the pause screen in this
            // state, so Start here only leaves the game screen.
            m_blackbg.RenderOnScreen(BLACKBG_PODIUM_RESULTS_RECTANGLE);
            DisplayPodiumResults(PODIUM_EVENT_RESULTS_DISPLAY_POSITION);
            string text_to_draw = "Press Start to continue";
            m_engine.FontManager.DrawString(ref text_to_draw, START_TO_CONTINUE_TEXT_POSITION, Color.White, EvFontManager.EvFontAlignment.LEFT, 0, 1f);
            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed)
                m_game_screen.Exit();
        }

        protected virtual void StatePodiumEnd()
        {
        }
        private void SetCameraDisplayScore()
        {
            // Camera at a fixed spot beside the lane, aimed at the current avatar while the result
            // is shown.
            EvCameraData camera_data = new EvCameraData(DISPLAY_SCORE_CAMERA_POSITION, m_current_avatar.Position, 180, 15, 0, false);
            m_engine.GetCameraManager(0).SetNextCameraState(EvCameraManager.CameraType.DEFAULT, new GameTime(), camera_data);
        }
        private void SetCameraOnBall()
        {
            const float CAMERA_ON_BALL_POS_X = -1.17f;
            const float CAMERA_ON_BALL_POS_Y = 0.27f;
            // Camera at a fixed X and height, one unit behind the ball along +Z, since the ball
            // travels towards -Z.
            EvCameraData camera_data = new EvCameraData(new Vector3(CAMERA_ON_BALL_POS_X, CAMERA_ON_BALL_POS_Y, m_ball.Model.Position.Z + 1), m_engine.GetCameraManager(0).Position, 0, 0, 0, false);
            m_engine.GetCameraManager(0).SetNextCameraState(EvCameraManager.CameraType.DEFAULT, new GameTime(), camera_data);
        }

        /// <summary>
        /// Moves to the next human slot; passing slot 3 wraps to 0 and starts the next frame. For
        /// example, with humans in slots 0 and 2, after slot 2 the index goes to 3 (skipped), then
        /// to 0 with m_current_frame raised. When m_current_frame reaches 10, the podium follows;
        /// otherwise players are placed for the new turn.
        /// </summary>
        private void SetNextPlayerTurnToPlay()
        {
            if (++m_current_player > 3)
            {
                m_current_player = 0;
                m_current_frame++;
            }
            while (m_game_screen.PlayerConfigArray[m_current_player].IsHuman == false)
            {
                if (++m_current_player > 3)
                {
                    m_current_player = 0;
                    m_current_frame++;
                }
            }
            // The full rack reset also zeroes m_throw_count and m_first_throw_pins_out_count for
            // the new turn.
            ResetPins();
            if (m_current_frame != 10)
            {
                ResetPlayersPosition();
                m_get_ready_msg_is_displaying = true;
                m_engine.ScreenManager.StartFadeTransitionScreen(2f);
                m_FSM.GoToState(m_state_move_player);
            }
            else
            {
                m_FSM.GoToState(this.m_state_podium);
            }
        }

        /// <summary>
        /// Releases the ball once per throw. It detaches the ball from the avatar's hand, counts
        /// the throw, places and activates the body with the given velocity, points the camera at
        /// the ball and starts the trail. The m_throw_count raised here is what
        /// StateDisplayScoreBegin and StateDisplayScoreUpdate use to tell throws apart.
        /// </summary>
        private void ThrowBall(Vector3 a_ball_start_position, Vector3 a_linear_velocity)
        {
            if (!m_ball_has_been_thrown)
            {
                m_game_screen.PlayerConfigArray[m_current_player].Avatar.UnsetCarriedObject(m_ball.Model);
                m_throw_count++;
                m_ball.PhysicThing.SetWorld(a_ball_start_position);
                m_ball.PhysicThing.IsActive = true;
                m_ball.PhysicThing.LinearVelocity = a_linear_velocity;
                SetCameraOnBall();
                m_trail_fx_emitter.Start(a_ball_start_position, m_game_time);
                m_ball_has_been_thrown = true;
                // XNA 4.0's GameTime holds the game time only (no real time).
                m_ball_time_of_throw = new GameTime(m_game_time.TotalGameTime, m_game_time.ElapsedGameTime);
            }
        }

        /// <summary>
        /// Each pin's impact emitter follows that pin's body.
        /// </summary>
        private void UpdatePinsFXs(GameTime a_game_time)
        {
            foreach (BowlingPin pin in m_pin_array)
            {
                if (pin != null)
                    pin.m_shock_fx_emitter.Update(a_game_time, pin.m_physic_entity.Position);
            }
        }

        #endregion Private Methods

        #region Attributes
        /// <summary>
        /// Pose of the ball in the left hand relative to the hand bone: a rotation from yaw, pitch
        /// and roll in degrees, followed by a small translation.
        /// </summary>
        readonly static Matrix HANDLING_BOWL_OFFSET = Matrix.CreateFromYawPitchRoll(
            MathHelper.ToRadians(-82.357f),
            MathHelper.ToRadians(-1.791f),
            MathHelper.ToRadians(6.401f)) *
            Matrix.CreateTranslation(0.016f, -0.024f, 0.008f);
        const AvatarBone HANDLING_BOWL_BONE_ID = AvatarBone.HandLeft;
        /// <summary>
        /// Pin loops run i from 1 to MAX_PIN_ROW - 1, which gives four rows and ten pins.
        /// </summary>
        const int MAX_PIN_ROW = 5;
        const string WORLD_FILE_NAME = "Bowling";
        const string COLLISION_MESH_FILE_NAME = "Models/col_test";
        const string BOWLING_PIN_FILE_NAME = "quille";
        const string BALL_FILE_NAME = "boule_01";
        const float PIN_BASE_RADIUS = 0.3f;
        const float PIN_TOP_RADIUS = 0.1f;
        const float PIN_LENGTH = 1.3f;
        /// <summary>
        /// Half the gap between neighbours in a row, which sit 2 * PIN_INTERVAL apart. It is also
        /// the slide distance past which CheckPhysicObjectsStates counts a pin as out.
        /// </summary>
        const float PIN_INTERVAL = 0.15f;
        const float MAX_PIN_VELOCITY = 30.0f;
        /// <summary>
        /// Strafe limits on the avatar's X position, applied in MovePlayer.
        /// </summary>
        const float MIN_AVATAR_X_POS = -2.1f;
        const float MAX_AVATAR_X_POS = -0.6f;
        const float STRAFE_SPEED_FACTOR = 0.15f;
        const float TIME_TO_WAIT_BEFORE_THROWING_BALL = 1.1f;
        protected const float FINAL_TIMES_SIZE = 0.7f;
        protected const float FINAL_TIMES_INTERLIGN = 55;
        const float PRESS_STICK_TO_MOVE_SPRITE_SCALE = 0.25f;
        const float PRESS_STICK_TO_MOVE_TEXT_SCALE = 1;
        const float PRESS_A_TO_THROW_SPRITE_SCALE = 0.5f;
        const float SCORE_BOARD_FONT_SIZE = 0.4f;
        const int SCORE_BOARD_FONT_INDEX = 0;
        const float MIN_CAMERA_POS_Z = -9;

        const float BOWLING_LINEAR_DAMPING = 0.7f;
        const float BOWLING_ANGULAR_DAMPING = 0.25f;
        const float BOWLING_LINEAR_ERROR_TOLERANCE = 0.001f;
        const float BOWLING_ANGULAR_ERROR_TOLERANCE = 0.01f;
        const float BOWLING_MIN_RESTITUTION = 0.25f;
        const float BOWLING_PENETRATION_BIAS = 1f;
        const float BOWLING_POSITION_CORRECTION_FACTOR = 0.1f;
        /// <summary>
        /// Used for the solver's position iterations and, in the nested scoreboard, as the frame
        /// count and strike pin count (10).
        /// </summary>
        const int BOWLING_POSITION_ITERATION = 10;
        const int BOWLING_VELOCITY_ITERATION = 20;
        const float BOWLING_ACTIVE_ANGULAR_THRESHOLD = 0.5f;
        const float BOWLING_ACTIVE_LINEAR_THRESHOLD = 0.5f;
        const float BOWLING_DEACTIVATION_TIME = 1f;
        const float BOWLING_SWEEP_THRESHOLD = 0.25f;
        const float BOWLING_DEFAULT_STEP = 0.016f;
        const float BOWLING_MAX_TIME_STEP = 0.016f;
        public const int BOWLING_MAX_POINTS_PER_CONTACT = 16;
        public const int BOWLING_DEFAULT_CONTACT_POOL_CAPACITY = 64;
        public const int BOWLING_DEFAULT_ISLAND_POOL_CAPACITY = 16;
        /// <summary>
        /// Throw speeds for a flick of 2.5 s or longer (minimum) and an instant flick (maximum);
        /// see StateBallRollingUpdate.
        /// </summary>
        const float MIN_THROW_SPEED = 11.7f;
        const float MAX_THROW_SPEED = 17f;
        /// <summary>
        /// Floor on the ball's speed while it rolls on the track.
        /// </summary>
        const float MIN_BALL_VELOCITY = 5f;
        /// <summary>
        /// Spin added per unit of stick deflection per second while steering.
        /// </summary>
        const float TORQUE_FACTOR = 0.5f;
        const float TORQUE_FACTOR_MULTIPLICATOR = 3f;
        const float ROUGH_TRACK_BEGIN_Z_POS = -9f;
        const float MAX_TIME_TO_THROW = 2.5f;
        /// <summary>
        /// Sideways weight of the right stick in the throw direction: full deflection turns the
        /// throw by atan(0.0625), about 3.6 degrees.
        /// </summary>
        const float THROW_ANGLE_FACTOR = 0.0625f;
        const float END_OF_TRACK_POS = -14f;
        const float TRACK_LENGTH = 0.017f;
        /// <summary>
        /// Ten pins in the row order of CreatePhysics; the entries are filled when LoadContent
        /// runs.
        /// </summary>
        private BowlingPin[] m_pin_array = new BowlingPin[10];
        private Vector3 m_first_pin_position;

        EvHPhysicEntity m_ball;
        bool m_ball_has_been_thrown;
        Cue m_ball_rolling_cue;
        /// <summary>
        /// Speed sample shown as km/h; 0 means it has not been taken yet on this throw.
        /// </summary>
        float m_ball_speed;
        GameTime m_ball_time_of_throw;
        EvBowlingRoom m_bowling_room;
        protected EvTexture m_blackbg;
        private ClockManager m_clock_manager;
        ContentManager m_content_manager;
        private EvAvatar m_current_avatar;
        /// <summary>
        /// Zero-based frame index: 9 is the tenth frame, and 10 ends the game.
        /// </summary>
        int m_current_frame;
        /// <summary>
        /// Player slot whose turn it is; Initialize and SetNextPlayerTurnToPlay pick only human
        /// slots.
        /// </summary>
        int m_current_player;
        /// <summary>
        /// True while the get-ready prompt is shown; set whenever a new throw or turn starts.
        /// </summary>
        bool m_get_ready_msg_is_displaying;
        EvEngine m_engine;
        EvFSMTemplate<BaseGame> m_FSM;
        GameScreens.GameScreen m_game_screen;
        /// <summary>
        /// Latest GameTime from Update, used where no time is passed in, such as starting emitters
        /// in ThrowBall and the pin collision handler.
        /// </summary>
        GameTime m_game_time;
        /// <summary>
        /// One flag per PlayerCountry value 0 to 9, indexed by the player's country.
        /// </summary>
        protected EvTexture[] m_flags_array = new EvTexture[10];

        /// <summary>
        /// Cumulative pins out after the frame's first throw, set in StateDisplayScoreEnd and
        /// zeroed by ResetPins.
        /// </summary>
        int m_first_throw_pins_out_count;
        /// <summary>
        /// State to return to from the on-demand score view.
        /// </summary>
        EvState m_old_state_before_user_asked_score;
        private EvTexture m_radar;
        private EvTexture[] m_radar_pins_array = new EvTexture[10];
        private EvTexture m_score_board_texture;
        /// <summary>
        /// One board per player slot, recreated by ResetScoreBoard.
        /// </summary>
        private BowlingScoreBoard[] m_score_board = new BowlingScoreBoard[4];
        /// <summary>
        /// False from the start of the score state until a reaction animation ends; gates the
        /// A-to-continue prompt.
        /// </summary>
        bool m_score_shown;
        EvParticlesSystem m_shock_fx;
        private EvStateTemplate<BaseGame> m_state_move_player;
        private EvStateTemplate<BaseGame> m_state_perform_throw;
        private EvStateTemplate<BaseGame> m_state_ball_rolling;
        private EvStateTemplate<BaseGame> m_state_display_score;
        private EvStateTemplate<BaseGame> m_state_display_score_on_user_demand;
        private EvStateTemplate<BaseGame> m_state_podium;

        private Vector2FromToAnimation m_spare_position_animation;
        private Vector2FromToAnimation m_ball_speed_position_animation;
        private TextItem m_text_item_ball_speed;
        private TextItem m_text_item_spare;
        private TextItem[] m_text_item_strike;
        private Vector2FromToAnimation[] m_strike_position_animation = new Vector2FromToAnimation[STRIKE_LETTERS.Length];
        /// <summary>
        /// Throws made in the current frame: 1 or 2, or 3 for the tenth frame's bonus throw;
        /// ResetPins zeroes it.
        /// </summary>
        int m_throw_count;
        /// <summary>
        /// Game times of the right-stick down and up moves; TimeSpan.Zero means the move has not
        /// happened yet.
        /// </summary>
        TimeSpan m_time_begin_throwing;
        TimeSpan m_time_end_throwing;
        float m_throw_animation_elapsed_time;
        Vector3 m_throw_direction;
        EvParticlesSystem m_trail_fx;
        EvParticlesEmitter m_trail_fx_emitter;

        /// <summary>
        /// Linear search over the pins for the one owning the given body; returns null for any
        /// other body, such as the ball or the room.
        /// </summary>
        private BowlingPin IsBodyAPin(RigidBody sender)
        {
            foreach (BowlingPin pin in m_pin_array)
            {
                if (pin != null && pin.m_physic_entity.PhysicThing == sender)
                {
                    return pin;
                }
            }
            return null;
        }
        /// <summary>
        /// Spin torque built up during steering and applied until the ball passes Z = -9.
        /// </summary>
        private Vector3 m_default_torque = Vector3.Zero;
        /// <summary>
        /// Index of the winner, set by RankPlayersOnPodium.
        /// </summary>
        private int m_winner_player_index = int.MaxValue;
        private EvModel[] m_players_balls = new EvModel[4];
        /// <summary>
        /// Sign of the first sideways steering input on this throw; 0 until steering starts.
        /// </summary>
        private float m_first_torque_direction;
        #endregion Attributes

        /// <summary>
        /// Creates the textures and picks the first human slot as the first player. It then calls
        /// base.Initialize, which in XNA's DrawableGameComponent calls LoadContent.
        /// ResetPlayersPosition and ResetScoreBoard need the ball, the room and the ball models
        /// that LoadContent creates, so they must come after base.Initialize.
        /// </summary>
        public override void Initialize()
        {
            DisableHighScore();
            m_radar = new EvTexture(RADAR_FILE_NAME, m_engine.ScreenManager);
            m_blackbg = new EvTexture(BLACKBG_FILE_NAME, m_game_screen.ScreenManager);
            m_score_board_texture = new EvTexture(SCOREBOARD_FILE_NAME, m_engine.ScreenManager);
            for (int i = 0; i < m_radar_pins_array.Length; i++)
            {
                // Pins 1 to 9 get a zero-padded number ("01" to "09") and the last gets "10",
                // matching the pin order of m_pin_array.
                if (i != 9)
                {
                    string name = RADAR_PIN_FILE_NAME + "0" + (i + 1).ToString();
                    m_radar_pins_array[i] = new EvTexture(name, m_engine.ScreenManager);
                }
                else
                {
                    string name = RADAR_PIN_FILE_NAME + (i + 1).ToString();
                    m_radar_pins_array[i] = new EvTexture(name, m_engine.ScreenManager);
                }
            }
            // One flag texture per PlayerCountry value, named flag_ plus the enum name under the
            // flags folder.
            for (int i = 0; i < m_flags_array.Length; i++)
            {
                m_flags_array[i] = new EvTexture(Path.Combine(EvDirectories.ContentTexture2DDirectory, "flags\\flag_" + ((PlayerSelectionScreen.PlayerCountry)i).ToString()), m_game_screen.ScreenManager);
            }
            // The first human slot takes the first turn; if none is human, m_current_player keeps
            // its default of 0.
            for (int i = 0; i < m_game_screen.PlayerConfigArray.Length; i++)
            {
                if (m_game_screen.PlayerConfigArray[i].IsHuman)
                {
                    m_current_player = i;
                    break;
                }
            }
            base.Initialize();
            ResetPlayersPosition();
            ResetScoreBoard();
        }

        protected override void LoadContent()
        {
            m_engine.LoadWorld();
            
            // Every avatar animation named in ANIMATIONS_NAME is loaded up front so the state
            // handlers can play them by name.
            for (int i = 0; i < ANIMATIONS_NAME.Length; i++)
            {
                m_engine.LoadAnimation(ANIMATIONS_NAME[i], m_content_manager);
            }
            m_trail_fx.Initialize();
            m_shock_fx.Initialize();

            for (int i = 0; i < m_flags_array.Length; i++)
            {
                m_flags_array[i].Load(m_content_manager);
            }


            base.LoadContent();
            m_radar.Load(m_content_manager);
            m_blackbg.Load(m_content_manager);
            m_score_board_texture.Load(m_content_manager);
            for (int i = 0; i < m_radar_pins_array.Length; i++)
                m_radar_pins_array[i].Load(m_content_manager);
            // Pins, ball and room are created after the world is loaded, since the pin rack is
            // placed from one of the world's starting blocks.
            CreatePhysics();
            m_engine.SoundManager.PlayGameMusic("GameMusic");
        }

        protected override void UnloadContent()
        {
            // Tears down the world and the animations loaded in LoadContent and disposes both
            // particle systems.
            m_engine.ResetGameWorld();
            m_engine.ClearAnimationsDictionary();
            m_trail_fx.Dispose();
            m_shock_fx.Dispose();
            base.UnloadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // Kept for code that needs the current time without a parameter, such as ThrowBall and
            // the pin collision handler.
            m_game_time = gameTime;
            // Start opens the pause screen, except on the podium, and the rest of this update is
            // skipped.
            if (EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).StartJustPressed
                && !m_engine.PauseWorld
                && !m_FSM.IsState(m_state_podium))
            {
                m_engine.PauseWorld = true;
                m_game_screen.ScreenManager.AddScreen(new PauseScreen(m_engine, m_game_screen));
                return;
            }
            // While the world is paused, the state machine, effects and rolling sound are left
            // untouched.
            if (!m_engine.PauseWorld)
            {
                m_FSM.Update(gameTime);
                UpdatePinsFXs(gameTime);
                m_trail_fx_emitter.Update(gameTime, m_ball.Position);
                // The rolling sound stops once the ball passes the end of the track.
                if (m_ball.Position.Z < END_OF_TRACK_POS && m_ball_rolling_cue != null && m_ball_rolling_cue.IsPlaying)
                    m_ball_rolling_cue.Stop(AudioStopOptions.Immediate);
            }
            // Animations advance and banner texts are drawn on every update, paused or not, at
            // whatever position their animations left them; idle banners sit off-screen at (-600,
            // 0).
            m_clock_manager.Update(gameTime);
            string text = m_text_item_spare.Text;
            m_engine.FontManager.DrawString(ref text, m_text_item_spare.Position, m_text_item_spare.Color, EvFontManager.EvFontAlignment.CENTER_ALIGN, 2, 1f);
            text = m_text_item_ball_speed.Text;
            m_engine.FontManager.DrawString(ref text, m_text_item_ball_speed.Position, m_text_item_ball_speed.Color, EvFontManager.EvFontAlignment.RIGHT, 0, 1f);
            foreach (TextItem item in m_text_item_strike)
            {
                if (item != null)
                {
                    text = item.Text;
                    m_engine.FontManager.DrawString(ref text, item.Position, item.Color, EvFontManager.EvFontAlignment.CENTER_ALIGN, 2, 1f, item.Rotation);
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// the AI skips the move step
        /// </summary>
        private void MoveAI(GameTime a_game_time)
        {
            // The AI has no strafe step and goes straight to the throw state.
            m_FSM.GoToState(m_state_perform_throw);
        }

        /// <summary>
        /// player move
        /// </summary>
        /// <param name="a_game_time">time</param>
        private void MovePlayer(GameTime a_game_time)
        {
            // Strafes the avatar with the left stick by StickLeftX * 0.15 per second; full
            // deflection for 1/60 s moves it 0.0025. A, read only when the stick is not pushed
            // sideways, enters the throw state.
            Vector3 v = m_game_screen.PlayerConfigArray[m_current_player].Avatar.Position;
            if (EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).LeftStickLeftPressed)
            {
                m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.STRAFE_LEFT], true, 0.0f);
                v.X += EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).StickLeftX * STRAFE_SPEED_FACTOR * (float)a_game_time.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                if (EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).LeftStickRightPressed)
                {
                    m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.STRAFE_RIGHT], true, 0.0f);
                    v.X += EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).StickLeftX * STRAFE_SPEED_FACTOR * (float)a_game_time.ElapsedGameTime.TotalSeconds;
                }
                else
                    if (EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).AJustPressed)
                        m_FSM.GoToState(m_state_perform_throw);
                    else
                        m_current_avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.IDLE_COOL], true, 0.0f);
            }
            // The avatar's X is kept within [-2.1, -0.6] so it stays on the approach.
            v.X = MathHelper.Clamp(v.X, MIN_AVATAR_X_POS, MAX_AVATAR_X_POS);
            m_current_avatar.Position = v;
            // The HUD and radar are drawn from here, so they show only for human players.
            DisplayMovePlayerHUD();
            DisplayRadar();
        }

        /// <summary>
        /// Starts the rolling sound when the ball touches the room and no rolling cue is playing or
        /// preparing; returns false in every case.
        /// </summary>
        public bool OnBallCollision(RigidBody sender, RigidBody other)
        {
            if (sender == m_bowling_room || other == m_bowling_room)
            {
                if (m_ball_rolling_cue == null || m_ball_rolling_cue != null && !m_ball_rolling_cue.IsPlaying && !m_ball_rolling_cue.IsPreparing)
                {
                    m_ball_rolling_cue = m_engine.SoundManager.Play2DCue("ballrolling");
                }
            }
            return false;
        }

        /// <summary>
        /// Registered on every pin; it reacts only when the ball is one of the two bodies. It cuts
        /// the rolling sound, then on the first ball contact with a standing pin since that pin's
        /// rack reset plays the impact particles and a 3D cue at the pin's rest spot. The pin may
        /// be either argument, so both are checked; the method returns false in every case.
        /// </summary>
        public bool OnBallPinCollision(RigidBody sender, RigidBody other)
        {
            if (sender == m_ball.PhysicThing || other == m_ball.PhysicThing)
            {
                
                if (m_ball_rolling_cue != null)
                {
                    if (m_ball_rolling_cue.IsPlaying)
                    {
                        m_ball_rolling_cue.Stop(AudioStopOptions.Immediate);
                    }
                }
                BowlingPin temp_pin = IsBodyAPin(other);
                if (temp_pin != null)
                {
                    if (!temp_pin.m_is_out && !temp_pin.m_has_play_ball_collision_sound)
                    {
                        // ResetPins and ResetPinsForExtraShot clear this flag, but RemoveOutPins
                        // does not, so pins put back in place between throws stay silent.
                        temp_pin.m_has_play_ball_collision_sound = true;
                        temp_pin.m_shock_fx_emitter.Start(temp_pin.m_physic_entity.Position, m_game_time);
                        m_engine.SoundManager.Play3DCue("BallHitsPin", temp_pin);
                    }
                    return false;
                }
                temp_pin = IsBodyAPin(sender);
                if (temp_pin != null)
                {
                    if (!temp_pin.m_is_out && !temp_pin.m_has_play_ball_collision_sound)
                    {
                        temp_pin.m_has_play_ball_collision_sound = true;
                        temp_pin.m_shock_fx_emitter.Start(temp_pin.m_physic_entity.Position, m_game_time);
                        m_engine.SoundManager.Play3DCue("BallHitsPin", temp_pin);
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// ai throw the ball
        /// </summary>
        private void PerformAIThrow(GameTime a_game_time)
        {
            // The AI skips the flick and rolls straight away; its zero flick times give the
            // maximum throw speed along the straight aim set in StatePerformThrowBegin.
            m_FSM.GoToState(m_state_ball_rolling);
        }

        /// <summary>
        /// perform throw depend on both triggers and stick
        /// </summary>
        private void PerformPlayerThrow(GameTime a_game_time)
        {
            // Times a right-stick flick: pulling down records the start, and pushing up records
            // the end, sets the aim and starts the roll. B goes back to moving.
            if (EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).BJustPressed)
                m_FSM.GoToState(this.m_state_move_player);
            if (m_time_begin_throwing == TimeSpan.Zero)
            {
                if (EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).RightStickDownJustPressed)
                {
                    m_time_begin_throwing = a_game_time.TotalGameTime;
                }
            }
            else
            {
                if (m_time_end_throwing == TimeSpan.Zero)
                {
                    if (EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).RightStickUpJustPressed)
                    {
                        m_time_end_throwing = a_game_time.TotalGameTime;
                        // The stick's X bends the aim; full right deflection gives (0.0625, 0, -1)
                        // before normalising, about 3.6 degrees to the right.
                        m_throw_direction = Vector3.Forward + Vector3.UnitX * THROW_ANGLE_FACTOR * EvGamePadsManager.GetGamePad(m_game_screen.PlayerConfigArray[m_current_player].m_player_index).StickRightX;
                        m_throw_direction.Normalize();
                        m_FSM.GoToState(m_state_ball_rolling);
                    }
                }
            }
            DisplayPerformThrowPlayerHUD();
        }
        private void PlayNationalAnthem()
        {
            // The anthem cue name is "anthem_" plus the winner's country enum name.
            string country_anthem_filename = "anthem_" + m_game_screen.PlayerConfigArray[m_winner_player_index].Country;
            
            m_engine.SoundManager.Play2DCue(country_anthem_filename);
        }
        /// <summary>
        /// The winner is the human with the highest total. A tie keeps the lower slot, and if every
        /// total is 0, slot 0 wins. Every avatar is put on its podium block, then the winner trades
        /// places with avatar 0, so the winner stands on block 0.
        /// </summary>
        private void RankPlayersOnPodium()
        {
            int tempInt = 0;
            int tempIndex = 0;
            for (int i = 0; i < m_score_board.Length; i++)
            {
                if (m_game_screen.PlayerConfigArray[i].IsHuman)
                {
                    if (m_score_board[i].m_total_score > tempInt)
                    {
                        tempIndex = i;
                        tempInt = m_score_board[i].m_total_score;
                    }
                }
            }
            m_winner_player_index = tempIndex;
            for (int i = 0; i < m_game_screen.PlayerConfigArray.Length; i++)
            {
                EvStartingBlock temp_block = m_engine.GetStartingBlock(EvStartingBlockSettings.EvStartingBlockType.STADIUM_PODIUM, (EvStartingBlockSettings.EvStartingEntityBlockID)i);
                m_game_screen.PlayerConfigArray[i].Avatar.World = temp_block.World;
                m_game_screen.PlayerConfigArray[i].Avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.SingleIdle, true);
            }
            if (m_winner_player_index != 0)
            {
                Matrix temp_matrix = m_game_screen.PlayerConfigArray[m_winner_player_index].Avatar.World;
                m_game_screen.PlayerConfigArray[m_winner_player_index].Avatar.World = m_game_screen.PlayerConfigArray[0].Avatar.World;
                m_game_screen.PlayerConfigArray[0].Avatar.World = temp_matrix;
            }

            m_game_screen.PlayerConfigArray[m_winner_player_index].Avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.SingleVictory, true);
        }


        /// <summary>
        /// Clears knocked pins before the next throw. First every pin is parked far from the lane
        /// (around 10000 on each axis), stopped and frozen. Then each pin not flagged out is put
        /// back upright at its rack spot and woken. Out flags and collision-sound flags are left
        /// unchanged.
        /// </summary>
        private void RemoveOutPins()
        {
            int pin_index = 0;
            for (int i = 1; i < MAX_PIN_ROW; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    m_pin_array[pin_index].m_physic_entity.Position = Vector3.One * (10000 + j * 10);
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.LinearVelocity = Vector3.Zero;
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.AngularVelocity = Vector3.Zero;
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.Freeze();
                    pin_index++;
                }
            }
            pin_index = 0;
            for (int i = 1; i < MAX_PIN_ROW; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    if (!m_pin_array[pin_index].m_is_out)
                    {
                        m_pin_array[pin_index].m_physic_entity.Position =
                            new Vector3(
                            (i - 1) * -PIN_INTERVAL + j * PIN_INTERVAL * 2,
                            0,
                            (i - 1) * -PIN_INTERVAL)
                            + m_first_pin_position;
                        m_pin_array[pin_index].m_physic_entity.PhysicThing.SetWorld(m_pin_array[pin_index].m_physic_entity.Position, Quaternion.Identity);
                        m_pin_array[pin_index].m_physic_entity.PhysicThing.Unfreeze();
                        m_pin_array[pin_index].m_physic_entity.PhysicThing.LinearVelocity = Vector3.Zero;
                        m_pin_array[pin_index].m_physic_entity.PhysicThing.AngularVelocity = Vector3.Zero;
                        m_pin_array[pin_index].m_physic_entity.PhysicThing.IsActive = true;
                    }
                    pin_index++;
                }
            }
        }
        private void ResetCameraPosition()
        {
            // The camera follows the current avatar with the player offsets.
            m_engine.GetCameraManager(0).SetNextCameraState(EvCameraManager.CameraType.AVATAR_NEW_POSITION, new GameTime());
            m_engine.GetCameraManager(0).AvatarTarget = m_game_screen.PlayerConfigArray[m_current_player].Avatar;
            m_engine.GetCameraManager(0).TargetShift = CAMERA_PLAYER_TARGET_OFFSET;
            m_engine.GetCameraManager(0).CameraOffset = CAMERA_PLAYER_OFFSET;
        }
        /// <summary>
        /// Full re-rack for a new turn. It clears the out and sound flags, puts each pin upright at
        /// its spot and wakes it, and zeroes m_throw_count and m_first_throw_pins_out_count.
        /// </summary>
        private void ResetPins()
        {
            m_first_throw_pins_out_count = 0;
            m_throw_count = 0;
            int pin_index = 0;
            for (int i = 1; i < MAX_PIN_ROW; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    m_pin_array[pin_index].m_is_out = false;
                    m_pin_array[pin_index].m_has_play_ball_collision_sound = false;
                    m_pin_array[pin_index].m_physic_entity.Position =
                        new Vector3(
                        (i - 1) * -PIN_INTERVAL + j * PIN_INTERVAL * 2,
                        0,
                        (i - 1) * -PIN_INTERVAL)
                        + m_first_pin_position;
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.SetWorld(m_pin_array[pin_index].m_physic_entity.Position, Quaternion.Identity);
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.LinearVelocity = Vector3.Zero;
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.AngularVelocity = Vector3.Zero;
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.Unfreeze();
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.LinearVelocity = Vector3.Zero;
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.AngularVelocity = Vector3.Zero;
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.IsActive = true;
                    pin_index++;
                }
            }
        }

        /// <summary>
        /// Same re-rack as ResetPins, but it keeps m_throw_count and m_first_throw_pins_out_count,
        /// so the tenth frame carries on with its next throw.
        /// </summary>
        private void ResetPinsForExtraShot()
        {
            int pin_index = 0;
            for (int i = 1; i < MAX_PIN_ROW; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    m_pin_array[pin_index].m_is_out = false;
                    m_pin_array[pin_index].m_has_play_ball_collision_sound = false;
                    m_pin_array[pin_index].m_physic_entity.Position =
                        new Vector3(
                        (i - 1) * -PIN_INTERVAL + j * PIN_INTERVAL * 2,
                        0,
                        (i - 1) * -PIN_INTERVAL)
                        + m_first_pin_position;
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.SetWorld(m_pin_array[pin_index].m_physic_entity.Position, Quaternion.Identity);
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.LinearVelocity = Vector3.Zero;
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.AngularVelocity = Vector3.Zero;
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.Unfreeze();
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.LinearVelocity = Vector3.Zero;
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.AngularVelocity = Vector3.Zero;
                    m_pin_array[pin_index].m_physic_entity.PhysicThing.IsActive = true;
                    pin_index++;
                }
            }
        }

        /// <summary>
        /// Places every avatar on its own waiting spot, then moves the current player to the
        /// throwing spot (the NONE block). Finally it puts the current player's ball model in that
        /// avatar's left hand and points the camera at them.
        /// </summary>
        private void ResetPlayersPosition()
        {
            for (int i = 0; i < m_game_screen.PlayerConfigArray.Length; i++)
            {
                EvStartingBlock temp_block = m_engine.GetStartingBlock(EvStartingBlockSettings.EvStartingBlockType.AVATARS_POSITION, (EvStartingBlockSettings.EvStartingEntityBlockID)i);
                m_game_screen.PlayerConfigArray[i].Avatar.Position = temp_block.Position;
                m_game_screen.PlayerConfigArray[i].Avatar.Yaw = temp_block.Yaw;
                m_game_screen.PlayerConfigArray[i].Avatar.Pitch = temp_block.Pitch;
                m_game_screen.PlayerConfigArray[i].Avatar.Roll = temp_block.Roll;
                m_game_screen.PlayerConfigArray[i].Avatar.PlayRandomStandAnimation(true);
            }
            // Avatar 0 moves to the current player's waiting spot, filling the place the current
            // player leaves for the lane.
            EvStartingBlock ev_starting_block = m_engine.GetStartingBlock(EvStartingBlockSettings.EvStartingBlockType.AVATARS_POSITION, (EvStartingBlockSettings.EvStartingEntityBlockID)m_current_player);
            m_game_screen.PlayerConfigArray[0].Avatar.Position = ev_starting_block.Position;
            m_game_screen.PlayerConfigArray[0].Avatar.Yaw = ev_starting_block.Yaw;
            m_game_screen.PlayerConfigArray[0].Avatar.Pitch = ev_starting_block.Pitch;
            m_game_screen.PlayerConfigArray[0].Avatar.Roll = ev_starting_block.Roll;
            // One seated avatar plays the sitting idle: avatar 3, or avatar 0 when avatar 3 is the
            // one throwing.
            if (m_current_player != 3)
                m_game_screen.PlayerConfigArray[3].Avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.SIEGE_IDLE], true);
            else
                m_game_screen.PlayerConfigArray[0].Avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.SIEGE_IDLE], true);
            ev_starting_block = m_engine.GetStartingBlock(EvStartingBlockSettings.EvStartingBlockType.AVATARS_POSITION, EvStartingBlockSettings.EvStartingEntityBlockID.NONE);
            m_game_screen.PlayerConfigArray[m_current_player].Avatar.Position = ev_starting_block.Position;
            m_game_screen.PlayerConfigArray[m_current_player].Avatar.Yaw = ev_starting_block.Yaw;
            m_game_screen.PlayerConfigArray[m_current_player].Avatar.Pitch = ev_starting_block.Pitch;
            m_game_screen.PlayerConfigArray[m_current_player].Avatar.Roll = ev_starting_block.Roll;
            m_bowling_room.Skin.DefaultMaterial = new Material(0, 0.25f);
            // The ball body is switched off and the old model hidden before the model is swapped,
            // so the previous player's ball does not stay drawn.
            m_ball.PhysicThing.IsActive = false;
            m_ball.Model.Visible = false;
            m_ball.Model.DrawShadows = false;
            m_ball.Model = m_players_balls[m_current_player];
            // The ball model is attached to the avatar's left hand with the HANDLING_BOWL_OFFSET
            // pose, so the model follows the hand until ThrowBall detaches it.
            m_game_screen.PlayerConfigArray[m_current_player].Avatar.SetCarriedObject(m_ball.Model, HANDLING_BOWL_OFFSET, HANDLING_BOWL_BONE_ID);
            m_ball.Model.Visible = true;
            m_ball.Model.DrawShadows = true;
            // The physics body is moved to where the model now sits in the hand.
            m_ball.PhysicThing.SetWorld(m_ball.Model.Position, Quaternion.Identity);
            m_game_screen.PlayerConfigArray[m_current_player].Avatar.PlayAnimation(ANIMATIONS_NAME[(int)ANIMATIONS_NAME_ID.IDLE_COOL], true);
                
            ResetCameraPosition();            
        }

        /// <summary>
        /// Starts the game at frame 0 with an empty board for each of the four slots; frames stay
        /// null until played.
        /// </summary>
        private void ResetScoreBoard()
        {
            m_current_frame = 0;
            for (int i = 0; i < m_score_board.Length; i++)
                m_score_board[i] = new BowlingScoreBoard();
        }
    }
}
