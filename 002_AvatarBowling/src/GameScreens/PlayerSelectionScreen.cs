/*
 * Runs a four-slot, split-screen player selection screen where each slot can join, choose an
 * avatar, a country flag and a ball, and confirm. Initialize builds a PlayerConfig for each slot
 * plus the flag textures, and LoadContent, which needs those objects, loads the textures, the ball
 * models and the background, and aims each slot's static camera. Update first places the avatars
 * and cameras, then reads input in one of two ways: each pad drives its own slot, or the default
 * pad drives the last slot of the run of joined slots that begins at slot 0. It then shows or
 * hides balls and darkens slots that have not joined, and starts the game once every joined slot
 * has confirmed and the default pad presses Start. Backing out from the first player disposes the
 * avatars and sets the config array to null, so every later pass checks that array for null before
 * use.
 */
#region Using Directives

#region Using Directives

using System;



using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using EvSharedStruct;
using Calvovio;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState;
using Calvovio.EvGraphics;
using Calvovio.EvInput;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvCameras;
using static Calvovio.EvGameEntity.EvAvatar.EvAvatarAnimationPlayer;
using ZoomEngine.Animation;
using System.IO;

#endregion

#endregion

namespace AvatarBowling.GameScreens
{
    public class PlayerSelectionScreen : EvGameScreen
    {

#region private annexe struct

        /// <summary>
        /// Values index m_flags_array and form the flag texture names, so their order matters.
        /// LAST_ELEMENT is a count sentinel (10) rather than a country: it sizes the loops over
        /// flags and is the point where NextCountry wraps.
        /// </summary>
        internal enum PlayerCountry
        {
            USA, ENG, CAN, FRA, GER, ITA, JAP, SIN, SPA, SWE, LAST_ELEMENT
        }

        /// <summary>
        /// Mutable struct held in m_players_configs_array, which is later passed to GameScreen. The
        /// code changes it through array indexing (m_players_configs_array[i].X = ...), which edits
        /// the stored element; copying an element into a local and changing that would leave the
        /// array unchanged.
        /// </summary>
        public struct PlayerConfig : IDisposable
        {
            EvAvatar m_player_avatar;
            string m_nick_name;
            PlayerCountry m_country;
            bool m_avatar_selected;
            /// <summary>
            /// Medal counters are not touched here and start at zero, the struct default.
            /// </summary>
            public int m_gold_count, m_silver_count, m_bronze_count;
            /// <summary>
            /// Starts as the slot number; at game start in single-pad mode it is overwritten with
            /// EvEngine.DefaultPlayerIndex for every slot.
            /// </summary>
            public PlayerIndex m_player_index;
            /// <summary>
            /// Starts as the slot number and is cycled through values 0..5 by Up/Down in the update
            /// code.
            /// </summary>
            public AvatarBowling.BallNames m_ball_name;
            bool m_is_human;

            internal EvAvatar Avatar
            {
                get { return m_player_avatar; }
            }

            public bool AvatarSelected
            {
                get { return m_avatar_selected; }
                set { m_avatar_selected = value; }
            }

            internal PlayerCountry Country
            {
                get { return m_country; }
                set { m_country = value; }
            }

            internal string NickName
            {
                get { return m_nick_name; }
                set { m_nick_name = value; }
            }

            internal bool IsHuman
            {
                get { return m_is_human; }
                set { m_is_human = value; }
            }

            /// <summary>
            /// a_player_number (0..3) is cast directly to a ball, a PlayerIndex and a country, so
            /// slot 2 starts with ball 2, PlayerIndex.Three and PlayerCountry.CAN. Only the slot
            /// equal to a_default_player becomes human; the others keep false because the struct is
            /// freshly created just before this call.
            /// </summary>
            internal void Initialize(EvEngine a_engine, int a_player_number, int a_default_player)
            {

                m_ball_name = (AvatarBowling.BallNames)(a_player_number);
                m_player_index = (PlayerIndex)(a_player_number);
                m_player_avatar = a_engine.CreateAvatar((PlayerIndex)(a_player_number));


                if (a_player_number == a_default_player)
                    m_is_human = true;

                // The nickname comes from the gamer tag of the slot number, not of the pad that
                // later drives it.
                m_nick_name = EvEngine.GetGamerTag(a_player_number);
                m_country = (PlayerCountry)(a_player_number);
            }

            internal void NextAvatar()
            {

                m_player_avatar.NextRandomAvatar();

            }

            internal void GamerAvatar(PlayerIndex a_player_index)
            {
                m_player_avatar.GamerAvatar(a_player_index);
            }

            /// <summary>
            /// Wraps forward: SWE (9) + 1 gives LAST_ELEMENT (10), which is reset to USA.
            /// </summary>
            internal void NextCountry()
            {
                m_country = m_country + 1;

                if (m_country >= PlayerCountry.LAST_ELEMENT)
                    m_country = PlayerCountry.USA;
            }

            /// <summary>
            /// Wraps backward: USA (0) - 1 gives -1, which fails the &lt; 0 test and becomes SWE.
            /// </summary>
            internal void PreviousCountry()
            {
                m_country = m_country - 1;

                if (m_country < 0)
                    m_country = PlayerCountry.SWE;
            }

            /// <summary>
            /// Nulling the avatar after disposal makes a second Dispose on the same array element a
            /// no-op.
            /// </summary>
            public void Dispose()
            {
                if (m_player_avatar != null)
                    m_player_avatar.Dispose();

                m_player_avatar = null;
            }
        }
#endregion

#region constants

        /// <summary>
        /// Scale factors passed to the font manager for the join prompt, the start/ready prompt and
        /// the X button icon.
        /// </summary>
        const float PRESS_START_TO_JOIN_TEXT_SIZE = 0.65f;
        const float PRESS_START_TEXT_SIZE = 0.8f;
        const float X_BUTTON_SIZE = 0.7f;
        const float PRESS_X_BUTTON_TEXT_SIZE = 1f;

        /// <summary>
        /// One position per slot, 100 units apart along X. Update reapplies them every frame, so
        /// anything that moves an avatar is overridden.
        /// </summary>
        readonly Vector3 [] AVATAR_POSITION = 
        {
            new Vector3(-100, 0, 0),
            new Vector3(0, 0, 0),
            new Vector3(100, 0, 0),
            new Vector3(200, 0, 0)
        
        };

        /// <summary>
        /// Each ball sits 1 up and 1 back from its avatar, shifted half a unit on X: -0.5 for slots
        /// 0 and 2 (-100 to -100.5, 100 to 99.5) and +0.5 for slots 1 and 3. This matches the sign
        /// of CAMERA_TARGET_OFFSET for the same slot.
        /// </summary>
        readonly Vector3[] BALL_POSITION = 
        {
            new Vector3(-100.5f, 1, -1),
            new Vector3(.5f, 1, -1),
            new Vector3(99.5f, 1, -1),
            new Vector3(200.5f
                , 1, -1)
        
        };

        /// <summary>
        /// Degrees of yaw per second of total game time, so a ball turns once every 3.6 seconds
        /// (3.6 * 100 = 360).
        /// </summary>
        const float ROTATE_FACTOR = 100f;

        /// <summary>
        /// Passed through Vector3.TransformNormal with the avatar's World, which applies its
        /// rotation but not its translation, so the camera stays at the same spot relative to where
        /// the avatar faces.
        /// </summary>
        readonly Vector3 CAMERA_OFFSET = new Vector3 (0, .9f, -2.25f);
        /// <summary>
        /// The X shift alternates -0.5/+0.5 by slot, aiming each camera toward the same side as
        /// that slot's ball.
        /// </summary>
        readonly Vector3[] CAMERA_TARGET_OFFSET = 
        {
            new Vector3(-.5f, .75f, 0),
            new Vector3(.5f, .75f, 0),
            new Vector3(-.5f, .75f, 0),
            new Vector3(.5f, .75f, 0)
        };
        readonly Vector3 LIGHT_DIRECTION = new Vector3(0, -0.5f, .5f);
        readonly Vector3 AVATAR_AMBIENT_COLOR = new Vector3(0.25f, 0.25f, 0.25f);
        readonly Vector3 LIGHT_COLOR = new Vector3(1, 0.95f, 0.8f);
        readonly Color BACKGROUND_COLOR = new Color(1f, 1f, 1f);
        readonly string PRESS_START_TO_JOIN_TEXT = "Press A to join";

        /// <summary>
        /// Indexed by slot. The x/y values place slot 0 top-left, 1 top-right, 2 bottom-left and 3
        /// bottom-right. The same spots hold either the join prompt or a joined slot's nickname.
        /// </summary>
        readonly Vector2 [] PRESS_START_TO_JOIN_TEXT_POSITION = 
        {
            new Vector2(320, 255),
            new Vector2(960, 255),
            new Vector2(320, 615),
            new Vector2(960, 615)

        };

        readonly Color PRESS_START_TO_JOIN_COLOR = Color.Yellow;
        readonly Color NICKNAME_COLOR = Color.White;

        /// <summary>
        /// Flag area for each slot, 150 by 100 pixels, with slots in the same quadrant order as the
        /// text positions.
        /// </summary>
        readonly Rectangle [] FLAG_DISPLAY_RECTANGLE = 
        {

            new Rectangle(450, 90, 150, 100),
            new Rectangle(700, 90, 150, 100), 
            new Rectangle(450, 450, 150, 100),
            new Rectangle(700, 450, 150, 100)
        };
        readonly Color FLAG_COLOR = Color.Gainsboro;

        /// <summary>
        /// Start/ready prompt positions, 15 pixels above the matching join/nickname positions.
        /// </summary>
        readonly Vector2 [] PRESS_START_TEXT_POSITION = 
        {
            new Vector2(320, 240),
            new Vector2(960, 240),
            new Vector2(320, 600),
            new Vector2(960, 600)


        };

        readonly string PRESS_START_TEXT = GameResource.PressStartToPlay;
        readonly Color PRESS_START_COLOR = new Color(.4f, 1, .25f);
        readonly string READY_TEXT = "READY !!!";


        readonly string BACKGROUND_NAME = "BGplayerSelect";


        /// <summary>
        /// Where the X button icon is drawn for a slot that has joined but not yet confirmed.
        /// </summary>
        readonly Vector2 [] PRESS_X_BUTTON_POSITION = 
        {
            new Vector2(490, 190),
            new Vector2(740, 190),
            new Vector2(490, 550), 
            new Vector2(740, 550)        
        };
        readonly string PRESS_X_BUTTON_TEXT = "";
#endregion

#region members

        /// <summary>
        /// Ten entries, one per PlayerCountry before LAST_ELEMENT, indexed by (int)Country.
        /// </summary>
        EvTexture[] m_flags_array = new EvTexture[10];
        /// <summary>
        /// One config per slot. DisposeAvatars sets this to null, and every method that runs
        /// afterwards tests for that.
        /// </summary>
        PlayerConfig[] m_players_configs_array = new PlayerConfig[4];

        Texture2D m_background;

        bool m_champion_ship;
        GameType m_event_type;

        /// <summary>
        /// One ball model per slot. Changing ball removes the entry from the engine and replaces it
        /// with a new model.
        /// </summary>
        EvModel [] m_players_balls = new EvModel[4];

        /// <summary>
        /// True means each pad drives its own slot; false means the default pad drives the slots
        /// one after another.
        /// </summary>
        bool m_several_game_pads;
#endregion

#region Constructor
        /// <summary>
        /// The screen switches the engine to dual landscape split-screen as soon as it is
        /// constructed. It fades in over one second and leaves with no fade of its own. The exit
        /// paths switch back to NO_SPLIT.
        /// </summary>
        public PlayerSelectionScreen(EvEngine a_engine, GameType a_type, bool a_champion_ship, bool a_several_game_pads)
        {
            m_engine = a_engine;
            m_several_game_pads = a_several_game_pads;

            m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.DUAL_SCREEN_LANDSCAPE;

            TransitionOnTime = TimeSpan.FromSeconds(1);
            TransitionOffTime = TimeSpan.FromSeconds(0.0);

            m_champion_ship = a_champion_ship;
            m_event_type = a_type;


        }
#endregion

        /// <summary>
        /// Must run before LoadContent, which uses the configs and the flag textures created here.
        /// In several-pad mode the human slot is DefaultPlayerIndex, which may be nonzero; it is
        /// still darkened here until the first focused Update, where SetNonHumanAvatarsInBlack
        /// resets each slot from its IsHuman flag.
        /// </summary>
        public override void Initialize()
        {



            for (int player_index = 0; player_index < m_players_configs_array.Length; ++player_index)
            {
                m_players_configs_array[player_index] = new PlayerConfig();
                m_players_configs_array[player_index].Initialize(m_engine, player_index, 
                    m_several_game_pads ? (int)EvEngine.DefaultPlayerIndex : 0);

                if (player_index != 0)
                    m_players_configs_array[player_index].Avatar.RenderBlack(true);
            }

            // Texture names are built from the enum names, for example index 0 gives
            // "flags\\flag_USA". The bound of 10 matches the array length.
            for (int i = 0; i < (int)PlayerCountry.LAST_ELEMENT; ++i)
            {
                m_flags_array[i] = new EvTexture("flags\\flag_" + ((PlayerCountry)i).ToString(), ScreenManager);
            }

            // Lighting is stored on the engine, so it stays in effect for anything drawn later
            // until some other code changes it.
            m_engine.LightDirection = LIGHT_DIRECTION;
            m_engine.AvatarAmbientColor = AVATAR_AMBIENT_COLOR;
            m_engine.DirectionalColor = LIGHT_COLOR;

            m_engine.DrawSplitBackground = false;

        }

        /// <summary>
        /// Creates the content manager only once, so reloading reuses it. Ball models are created
        /// with BALL_NAMES[i], which matches the starting m_ball_name of each slot.
        /// </summary>
        public override void LoadContent()
        {
            if (m_content == null)
                m_content = new ContentManager(m_engine.Game.Services);

            for (int i = 0; i < (int)PlayerCountry.LAST_ELEMENT; ++i)
            {
                m_flags_array[i].Load(m_content);

            }

            for (int player_index = 0; player_index < m_players_configs_array.Length; ++player_index)
            {
                // The true flag is passed to the animation call, as with the idling animation
                // after confirmation.
                m_players_configs_array[player_index].Avatar.PlayRandomStandAnimation(true);

                // A fresh GameTime has zero times; it only lets the camera manager switch to the
                // static camera right away.
                m_engine.GetCameraManager(player_index).SetNextCameraState(EvCameraManager.CameraType.STATIC_CAMERA, new GameTime());

                EvBaseCamera camera = m_engine.GetCameraManager(player_index).GetCamera(EvCameraManager.CameraType.STATIC_CAMERA);
                camera.Target = null;

                camera.TargetPosition = m_players_configs_array[player_index].Avatar.Position;
                // TransformNormal ignores the translation part of World, so the offsets turn with
                // the avatar's facing; its position is supplied separately through TargetPosition.
                camera.TargetShift = Vector3.TransformNormal(CAMERA_TARGET_OFFSET[player_index], m_players_configs_array[player_index].Avatar.World);
                camera.CameraOffset = Vector3.TransformNormal(CAMERA_OFFSET, m_players_configs_array[player_index].Avatar.World); ;
            }

            for (int i = 0; i < m_players_balls.Length; ++i)
            {
                m_players_balls[i] = m_engine.CreateModel(AvatarBowling.BALL_NAMES[i], m_content);
            }


            if (m_background == null)
            {
                m_background = m_content.Load<Texture2D>(Path.Combine(EvDirectories.ContentTexture2DDirectory, BACKGROUND_NAME));
            }

        }

        /// <summary>
        /// Clears the darkened render on every slot, human or not. It runs just before the configs
        /// are handed to GameScreen, so no avatar carries the black flag into the match.
        /// </summary>
        void ResetNonHumanAvatarsInBlack()
        {
            for (int player_index = 0; player_index < m_players_configs_array.Length; ++player_index)
            {
                m_players_configs_array[player_index].Avatar.RenderBlack(false);
            }
        }

        /// <summary>
        /// Runs every focused frame after input. Human slots get a visible ball spun by total game
        /// time and placed at BALL_POSITION, and a normal avatar; other slots get a hidden ball and
        /// a darkened avatar. This is also what corrects ball models swapped in by Up/Down earlier
        /// in the same frame.
        /// </summary>
        void SetNonHumanAvatarsInBlack(GameTime a_game_time)
        {
            if (m_players_configs_array != null)
                for (int player_index = 0; player_index < m_players_configs_array.Length; ++player_index)
                {

                    if (m_players_configs_array[player_index].IsHuman)
                    {
                        m_players_balls[player_index].Visible = true;

                        // The yaw in degrees is totalSeconds * ROTATE_FACTOR, for example 1.8 s
                        // gives 180 degrees. The ball's World is replaced by this rotation, then
                        // its Position is set.
                        m_players_balls[player_index].World = Matrix.CreateFromYawPitchRoll(
                                                             MathHelper.ToRadians((float)(a_game_time.TotalGameTime.TotalSeconds) * ROTATE_FACTOR), 0, 0);
                        m_players_balls[player_index].Position = BALL_POSITION[player_index];



                        m_players_configs_array[player_index].Avatar.RenderBlack(false);
                    }
                    else
                    {
                        m_players_balls[player_index].Visible = false;
                        m_players_configs_array[player_index].Avatar.RenderBlack(true);
                    }
                }

        }

        /// <summary>
        /// Unloads everything loaded through this screen's content manager, then removes the ball
        /// models from the engine.
        /// </summary>
        public override void UnloadContent()
        {
            if (m_content != null)
            {

                m_content.Unload();
            }


            for (int i = 0; i < m_players_balls.Length; ++i)
            {
                m_engine.RemoveModel(m_players_balls[i]);
            }
        }

        /// <summary>
        /// After this the config array is null. Update, UpdateOneGamePadPlayerSelection,
        /// SetNonHumanAvatarsInBlack and Draw all test for null, so they skip their per-slot work
        /// from then on.
        /// </summary>
        void DisposeAvatars()
        {
            for (int i = 0; i < m_players_configs_array.Length; ++i)
            {
                m_players_configs_array[i].Dispose();
            }
            m_players_configs_array = null;
        }

        /// <summary>
        /// Input and selection logic run only while the screen has focus and is not covered.
        /// base.Update runs in every case, and the start check and prompts follow it.
        /// </summary>
        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            if (!an_other_screen_has_focus && !a_covered_by_another_screen)
            {
                if (m_several_game_pads)
                {
                    if (m_players_configs_array != null)
                    {

                        // Positions and camera aim are reset every frame, the same as in
                        // LoadContent, so each camera follows its avatar's current World.
                        for (int i = 0; i < m_players_configs_array.Length; ++i)
                        {
                            m_players_configs_array[i].Avatar.Position = AVATAR_POSITION[i];

                            EvBaseCamera camera = m_engine.GetCameraManager(i).GetCamera(EvCameraManager.CameraType.STATIC_CAMERA);
                            camera.Target = null;

                            camera.TargetPosition = m_players_configs_array[i].Avatar.Position;
                            camera.TargetShift = Vector3.TransformNormal(CAMERA_TARGET_OFFSET[i], m_players_configs_array[i].Avatar.World);
                            camera.CameraOffset = Vector3.TransformNormal(CAMERA_OFFSET, m_players_configs_array[i].Avatar.World); ;
                        }

                        // Each slot reads the pad whose PlayerIndex equals the slot number. Only
                        // one branch of the else-if chain runs per slot per frame, with Right
                        // first, then Left, A, X and B.
                        for (int i = 0; i < m_players_configs_array.Length; ++i)
                        {
                            if (m_players_configs_array[i].IsHuman)
                            {
                                if (!m_players_configs_array[i].AvatarSelected)
                                {
                                    // Right steps to a new random avatar; Left restores the avatar
                                    // of the gamer at this slot's PlayerIndex.
                                    if (EvGamePadsManager.GetGamePad((PlayerIndex)i).RightJustPressed
                                        || EvGamePadsManager.GetGamePad((PlayerIndex)i).LeftStickRightJustPressed
                                    || EvGamePadsManager.GetGamePad((PlayerIndex)i).RightStickRightJustPressed)
                                    {
                                        if (!m_players_configs_array[i].AvatarSelected)
                                        {
                                            m_players_configs_array[i].NextAvatar();
                                            m_engine.SoundManager.Play2DCue("updown");
                                        }
                                    }
                                    else if (EvGamePadsManager.GetGamePad((PlayerIndex)i).LeftJustPressed
                                           || EvGamePadsManager.GetGamePad((PlayerIndex)i).LeftStickLeftJustPressed
                                    || EvGamePadsManager.GetGamePad((PlayerIndex)i).RightStickLeftJustPressed)
                                    {
                                        if (!m_players_configs_array[i].AvatarSelected)
                                        {
                                            m_players_configs_array[i].GamerAvatar((PlayerIndex)i);
                                            m_engine.SoundManager.Play2DCue("updown");
                                        }
                                    }
                                    else if (EvGamePadsManager.GetGamePad((PlayerIndex)i).AJustPressed)
                                    {
                                        if (!m_players_configs_array[i].AvatarSelected)
                                        {
                                            // Confirming locks this slot: from now on only B is
                                            // read, until it unselects.
                                            m_players_configs_array[i].AvatarSelected = true;
                                            m_players_configs_array[i].Avatar.PlayAnimation(EvAvatarGenderNeutralAnimationPreset.IDLING, true);                                        
                                            m_engine.SoundManager.Play2DCue("confirm");
                                        }
                                    }
                                    else if (EvGamePadsManager.GetGamePad((PlayerIndex)i).XJustPressed)
                                    {
                                        // X only cycles forward; Draw picks up the new flag
                                        // through Country.
                                        m_players_configs_array[i].NextCountry();
                                        m_engine.SoundManager.Play2DCue("updown");
                                    }
                                    else if (EvGamePadsManager.GetGamePad((PlayerIndex)i).BJustPressed)
                                    {
                                        m_engine.SoundManager.Play2DCue("cancel");
                                        // B on any slot except the default player's removes that
                                        // slot, making it non-human and darkened. B on the default
                                        // player's slot leaves the whole screen.
                                        if (i != (int)EvEngine.DefaultPlayerIndex)
                                        {
                                            m_players_configs_array[i].IsHuman = false;
                                            m_players_configs_array[i].Avatar.RenderBlack(true);

                                        }
                                        else
                                        {
                                            // The avatars are disposed and the array set to null
                                            // before ExitScreen. The return right after
                                            // base.Update stops this loop and the start check from
                                            // touching the null array.
                                            DisposeAvatars();
                                            m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NO_SPLIT;
                                            m_engine.ScreenManager.StartFadeTransitionScreen(2.0f);

                                            ExitScreen();

                                            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
                                            return;

                                        }
                                    }
                                    else if (m_players_configs_array[i].IsHuman)
                                    {
                                        if (EvGamePadsManager.GetGamePad((PlayerIndex)i).UpJustPressed
                                            || EvGamePadsManager.GetGamePad((PlayerIndex)i).LeftStickUpJustPressed
                                                || EvGamePadsManager.GetGamePad((PlayerIndex)i).RightStickUpJustPressed)
                                        {
                                            // Up cycles through six balls: index 5 + 1 reaches 6
                                            // and wraps to 0. The old model is removed from the
                                            // engine before the replacement is created, and the
                                            // new model gets its position and visibility from
                                            // SetNonHumanAvatarsInBlack later this frame.
                                            int index = (int)m_players_configs_array[i].m_ball_name;
                                            ++index;

                                            if (index >= 6)
                                                index = 0;

                                            m_players_configs_array[i].m_ball_name = (AvatarBowling.BallNames)index;
                                            m_engine.RemoveModel(m_players_balls[i]);
                                            m_players_balls[i] = m_engine.CreateModel(AvatarBowling.BALL_NAMES[index], m_content);
                                        }
                                        else if (EvGamePadsManager.GetGamePad((PlayerIndex)i).DownJustPressed
                                            || EvGamePadsManager.GetGamePad((PlayerIndex)i).LeftStickDownJustPressed
                                                || EvGamePadsManager.GetGamePad((PlayerIndex)i).RightStickDownJustPressed)
                                        {
                                            // Down wraps the other way: index 0 - 1 gives -1,
                                            // which becomes 5.
                                            int index = (int)m_players_configs_array[i].m_ball_name;
                                            --index;

                                            if (index < 0)
                                                index = 5;

                                            m_players_configs_array[i].m_ball_name = (AvatarBowling.BallNames)index;
                                            m_engine.RemoveModel(m_players_balls[i]);
                                            m_players_balls[i] = m_engine.CreateModel(AvatarBowling.BALL_NAMES[index], m_content);
                                        }

                                    }


                                    string textPressXButton = PRESS_X_BUTTON_TEXT + "";

                                    // The X button icon is drawn only while the slot is joined and
                                    // not yet confirmed.
                                    m_engine.FontManager.DrawString(ScreenManager.GlobalResources.XButton, X_BUTTON_SIZE, ref textPressXButton, PRESS_X_BUTTON_POSITION[i],
                                                Color.White, 0, 1, true);

                                }
                                else
                                {
                                    // A confirmed slot only responds to B, which unlocks it and
                                    // brings back a random stand animation in place of idling.
                                    if (EvGamePadsManager.GetGamePad((PlayerIndex)i).BJustPressed)
                                    {
                                        m_engine.SoundManager.Play2DCue("cancel");
                                        m_players_configs_array[i].AvatarSelected = false;
                                        m_players_configs_array[i].Avatar.PlayRandomStandAnimation(true);
                                    }
                                }


                                // Every joined slot shows its nickname at the spot where the join
                                // prompt appears for empty slots.
                                string textDrawMiddle = m_players_configs_array[i].NickName;

                                m_engine.FontManager.DrawString(ref textDrawMiddle, PRESS_START_TO_JOIN_TEXT_POSITION[i], NICKNAME_COLOR, EvFontManager.EvFontAlignment.CENTERED_2, 0, PRESS_START_TO_JOIN_TEXT_SIZE);
                            }
                            else
                            {
                                // An empty slot joins when its own pad presses Start or A.
                                // Otherwise its join prompt is drawn this frame.
                                if (EvGamePadsManager.GetGamePad((PlayerIndex)i).StartJustPressed || EvGamePadsManager.GetGamePad((PlayerIndex)i).AJustPressed)
                                {
                                    m_engine.SoundManager.Play2DCue("confirm");
                                    m_players_configs_array[i].IsHuman = true;
                                    m_players_configs_array[i].Avatar.RenderBlack(false);

                                }
                                else
                                {
                                    string textPressStart = PRESS_START_TO_JOIN_TEXT;
                                    m_engine.FontManager.DrawString(ref textPressStart, PRESS_START_TO_JOIN_TEXT_POSITION[i], PRESS_START_TO_JOIN_COLOR, EvFontManager.EvFontAlignment.CENTERED_2, 0, PRESS_START_TO_JOIN_TEXT_SIZE);
                                }
                            }


                        }
                    }
                }
                else
                    UpdateOneGamePadPlayerSelection(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

                // Runs after either input mode, so ball visibility and darkening reflect this
                // frame's joins and leaves.
                SetNonHumanAvatarsInBlack(a_game_time);
            }

            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);


            // can_start is true when every human slot has confirmed; non-human slots are ignored.
            // Example: with slots 0 and 2 human and only slot 0 confirmed, it is false.
            if (!an_other_screen_has_focus && !a_covered_by_another_screen && m_players_configs_array != null)
            {
                bool can_start = true;
                for (int i = 0; i < m_players_configs_array.Length; ++i)
                {
                    if (m_players_configs_array[i].IsHuman && !m_players_configs_array[i].AvatarSelected)
                        can_start = false;

                }

                // Only the default pad's Start can launch the match. If Start is pressed while
                // can_start is false, nothing happens, and the prompts below are skipped for that
                // frame.
                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed)
                {
                    if (can_start)
                    {
                        m_engine.SoundManager.Play2DCue("crowd_cheer");
                        m_engine.SoundManager.StopGameMusic();
                        m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NO_SPLIT;
                        ScreenManager.StartFadeTransitionScreen(1.0f);

                        string loadingTexture = "BGloading";



                        // In single-pad mode every slot is given the default pad's index before
                        // the configs are handed to GameScreen.
                        if (!m_several_game_pads)
                            for (int i = 0; i < m_players_configs_array.Length; ++i)
                            {
                                m_players_configs_array[i].m_player_index = EvEngine.DefaultPlayerIndex;
                            }

                        ResetNonHumanAvatarsInBlack();
                        // The same array instance, avatars included, goes to the new GameScreen
                        // through the loading screen; this screen does not dispose it on this
                        // path.
                        EvLoadingScreen.Load(m_engine, ScreenManager, true, loadingTexture,                            
                                             new GameScreen(m_engine, m_players_configs_array, m_event_type, m_champion_ship));
                    }

                }

                else
                {

                    // Prompts are drawn only for confirmed slots. Which text appears, and where,
                    // depends on the input mode.
                    for (int i = 0; i < m_players_configs_array.Length; ++i)
                    {
                        if (m_players_configs_array[i].AvatarSelected)
                        {
                            // In several-pad mode, any slot other than the default player's shows
                            // READY once it has confirmed, as long as it is still human.
                            if (m_several_game_pads && i != (int)EvEngine.DefaultPlayerIndex)
                            {
                                if (m_players_configs_array[i].IsHuman)
                                {
                                    string textPressStart = READY_TEXT;
                                    m_engine.FontManager.DrawString(ref textPressStart, PRESS_START_TEXT_POSITION[i], PRESS_START_COLOR,
                                                                       EvFontManager.EvFontAlignment.CENTERED_3, 0, PRESS_START_TEXT_SIZE);

                                }
                            }
                            else
                            {

                                // The default player's slot, or any confirmed slot in single-pad
                                // mode, shows the start prompt when every human slot has
                                // confirmed, and READY otherwise.
                                string textPressStart = READY_TEXT;

                                if (can_start)
                                {
                                    textPressStart = PRESS_START_TEXT;
                                }

                                if (m_several_game_pads)
                                {

                                    m_engine.FontManager.DrawString(ref textPressStart, PRESS_START_TEXT_POSITION[i], PRESS_START_COLOR,
                                                                          EvFontManager.EvFontAlignment.CENTERED_3, 0, PRESS_START_TEXT_SIZE);

                                }
                                else
                                {
                                    // Counts the unbroken run of human slots from slot 0. Example:
                                    // slots 0 and 1 human, slot 2 not, gives humanPlayers = 2 and
                                    // lastHumanPlayer = 1. The start/ready text goes on slot 1 if
                                    // it has confirmed, and READY on slot 0.
                                    int humanPlayers = 0, lastHumanPlayer = 0;

                                    while (humanPlayers < m_players_configs_array.Length && m_players_configs_array[humanPlayers].IsHuman)
                                    {
                                        ++humanPlayers;
                                    }

                                    lastHumanPlayer = humanPlayers - 1;

                                    // lastHumanPlayer is -1 when slot 0 is not human; the >= 0
                                    // test avoids indexing with it.
                                    if (lastHumanPlayer >= 0 && m_players_configs_array[lastHumanPlayer].AvatarSelected)
                                    {
                                        m_engine.FontManager.DrawString(ref textPressStart, PRESS_START_TEXT_POSITION[lastHumanPlayer], PRESS_START_COLOR,
                                                              EvFontManager.EvFontAlignment.CENTERED_3, 0, PRESS_START_TEXT_SIZE);
                                    }


                                    for (int j = 0; j < lastHumanPlayer; ++j)
                                    {
                                        textPressStart = READY_TEXT;
                                        m_engine.FontManager.DrawString(ref textPressStart, PRESS_START_TEXT_POSITION[j], PRESS_START_COLOR,
                                                              EvFontManager.EvFontAlignment.CENTERED_3, 0, PRESS_START_TEXT_SIZE);



                                    }
                                }


                            }
                        }
                    }
                }


            }
        }

        /// <summary>
        /// The default pad drives one active slot: the last of the unbroken run of human slots from
        /// slot 0. Slots therefore join in order, and B steps back one slot at a time. The camera
        /// and position setup matches the several-pad path.
        /// </summary>
        void UpdateOneGamePadPlayerSelection(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            if (m_players_configs_array != null)
            {

                for (int i = 0; i < m_players_configs_array.Length; ++i)
                {
                    m_players_configs_array[i].Avatar.Position = AVATAR_POSITION[i];

                    EvBaseCamera camera = m_engine.GetCameraManager(i).GetCamera(EvCameraManager.CameraType.STATIC_CAMERA);
                    camera.Target = null;

                    camera.TargetPosition = m_players_configs_array[i].Avatar.Position;
                    camera.TargetShift = Vector3.TransformNormal(CAMERA_TARGET_OFFSET[i], m_players_configs_array[i].Avatar.World);
                    camera.CameraOffset = Vector3.TransformNormal(CAMERA_OFFSET, m_players_configs_array[i].Avatar.World); ;
                }

                int humanPlayers = 0, lastHumanPlayer = 0;

                while (humanPlayers < m_players_configs_array.Length && m_players_configs_array[humanPlayers].IsHuman)
                {
                    ++humanPlayers;
                }

                // Example: slots 0..2 human gives humanPlayers = 3 and active slot 2. With no
                // human slot, the count is 0 and the index falls back to 3; that slot is not
                // human, so the block below is skipped.
                lastHumanPlayer = humanPlayers - 1;

                if (lastHumanPlayer < 0)
                    lastHumanPlayer = m_players_configs_array.Length - 1;

                if (m_players_configs_array[lastHumanPlayer].IsHuman)
                {
                    if (!m_players_configs_array[lastHumanPlayer].AvatarSelected)
                    {
                        // The inputs are the same as in the several-pad path, but they come from
                        // the default pad and act only on the active slot.
                        if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightJustPressed
                                || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickRightJustPressed
                                || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightStickRightJustPressed)
                        {
                            if (!m_players_configs_array[lastHumanPlayer].AvatarSelected)
                            {
                                m_players_configs_array[lastHumanPlayer].NextAvatar();
                                m_engine.SoundManager.Play2DCue("updown");
                            }
                        }
                        else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftJustPressed
                                    || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickLeftJustPressed
                                         || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightStickLeftJustPressed)
                        {
                            if (!m_players_configs_array[lastHumanPlayer].AvatarSelected)
                            {
                                // The avatar requested is that of the gamer at the PlayerIndex
                                // equal to the slot number, not necessarily the pad being pressed.
                                m_players_configs_array[lastHumanPlayer].GamerAvatar((PlayerIndex)lastHumanPlayer);
                                m_engine.SoundManager.Play2DCue("updown");
                            }
                        }
                        else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                        {
                            if (!m_players_configs_array[lastHumanPlayer].AvatarSelected)
                            {
                                m_players_configs_array[lastHumanPlayer].AvatarSelected = true;
                                m_players_configs_array[lastHumanPlayer].Avatar.PlayAnimation(EvAvatarGenderNeutralAnimationPreset.IDLING, true);
                                m_engine.SoundManager.Play2DCue("confirm");
                            }

                        }
                        else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).XJustPressed)
                        {
                            m_players_configs_array[lastHumanPlayer].NextCountry();
                            m_engine.SoundManager.Play2DCue("updown");
                        }
                        else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BJustPressed)
                        {


                            m_engine.SoundManager.Play2DCue("cancel");
                            // B on a later slot removes it, so the slot before it becomes active
                            // again. That slot has already confirmed, so the next B unlocks it. B
                            // on slot 0 leaves the screen.
                            if (lastHumanPlayer != 0)
                            {
                                m_players_configs_array[lastHumanPlayer].IsHuman = false;
                                m_players_configs_array[lastHumanPlayer].Avatar.RenderBlack(true);

                            }
                            else
                            {
                                DisposeAvatars();
                                m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NO_SPLIT;
                                m_engine.ScreenManager.StartFadeTransitionScreen(2.0f);

                                ExitScreen();

                                // The return leaves only this helper. Update then carries on, and
                                // its null checks on the now-null array skip the remaining
                                // per-slot work.
                                base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
                                return;

                            }
                        }
                        else if (m_players_configs_array[lastHumanPlayer].IsHuman)
                        {
                            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).UpJustPressed
                                || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickUpJustPressed
                                    || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightStickUpJustPressed)
                            {
                                // Same six-ball wraparound as the several-pad path (5 goes to 0),
                                // applied to the active slot's ball.
                                int index = (int)m_players_configs_array[lastHumanPlayer].m_ball_name;
                                ++index;

                                if (index >= 6)
                                    index = 0;

                                m_players_configs_array[lastHumanPlayer].m_ball_name = (AvatarBowling.BallNames)index;
                                m_engine.RemoveModel(m_players_balls[lastHumanPlayer]);
                                m_players_balls[lastHumanPlayer] = m_engine.CreateModel(AvatarBowling.BALL_NAMES[index], m_content);
                            }
                            else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).DownJustPressed
                                || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickDownJustPressed
                                    || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightStickDownJustPressed)
                            {
                                int index = (int)m_players_configs_array[lastHumanPlayer].m_ball_name;
                                --index;

                                if (index < 0)
                                    index = 5;

                                m_players_configs_array[lastHumanPlayer].m_ball_name = (AvatarBowling.BallNames)index;
                                m_engine.RemoveModel(m_players_balls[lastHumanPlayer]);
                                m_players_balls[lastHumanPlayer] = m_engine.CreateModel(AvatarBowling.BALL_NAMES[index], m_content);
                            }

                        }


                        // The X button icon is shown only at the active slot while it has not
                        // confirmed.
                        string textPressXButton = PRESS_X_BUTTON_TEXT + "";

                        m_engine.FontManager.DrawString(ScreenManager.GlobalResources.XButton, X_BUTTON_SIZE, ref textPressXButton, PRESS_X_BUTTON_POSITION[lastHumanPlayer],
                               Color.White, 0, 1, true);

                    }
                    else
                    {
                        // Once the active slot has confirmed, B unlocks it. Unlike the several-pad
                        // path, its idling animation is left running.
                        if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BJustPressed)
                        {
                            m_engine.SoundManager.Play2DCue("cancel");
                            m_players_configs_array[lastHumanPlayer].AvatarSelected = false;
                        }

                        else if (lastHumanPlayer < (m_players_configs_array.Length - 1))
                        {
                            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                            {
                                m_engine.SoundManager.Play2DCue("confirm");
                                m_players_configs_array[lastHumanPlayer + 1].IsHuman = true;
                                m_players_configs_array[lastHumanPlayer + 1].Avatar.RenderBlack(false);

                            }
                            else
                            {
                                string textPressStart = PRESS_START_TO_JOIN_TEXT;
                                // While waiting, the join prompt is drawn at the next free slot
                                // and the nickname at the active one. Earlier slots show no
                                // nickname here.
                                m_engine.FontManager.DrawString(ref textPressStart, PRESS_START_TO_JOIN_TEXT_POSITION[lastHumanPlayer + 1]
                                                                , PRESS_START_TO_JOIN_COLOR, EvFontManager.EvFontAlignment.CENTERED_2, 0, PRESS_START_TO_JOIN_TEXT_SIZE);

                                textPressStart = m_players_configs_array[lastHumanPlayer].NickName;
                                m_engine.FontManager.DrawString(ref textPressStart, PRESS_START_TO_JOIN_TEXT_POSITION[lastHumanPlayer]
                                                                 , NICKNAME_COLOR, EvFontManager.EvFontAlignment.CENTERED_2, 0, PRESS_START_TO_JOIN_TEXT_SIZE);
                            }
                        }

                    }

                    // Keeps the active slot un-darkened every frame; SetNonHumanAvatarsInBlack
                    // runs right after this in Update and applies the same rule.
                    m_players_configs_array[lastHumanPlayer].Avatar.RenderBlack(false);
                }

            }
        }
        /// <summary>
        /// The background and flags are drawn only while this screen has focus. base.Draw runs in
        /// every case.
        /// </summary>
        public override void Draw(GameTime a_game_time)
        {
            if (HasFocus)
            {
                m_engine.ClearScreen(BACKGROUND_COLOR);

                m_engine.SpriteBatch.Begin();
                // The background is drawn at the origin with a white tint, so the texture appears
                // with its own colours.
                m_engine.SpriteBatch.Draw(m_background, Vector2.Zero, BACKGROUND_COLOR);
                m_engine.SpriteBatch.End();



                // Each slot's flag is picked from m_flags_array by its current Country. The null
                // check covers frames after DisposeAvatars.
                if (m_players_configs_array != null)
                    for (int i = 0; i < m_players_configs_array.Length; ++i)
                    {
                        m_flags_array[(int)m_players_configs_array[i].Country].RenderOnScreen(FLAG_DISPLAY_RECTANGLE[i],
                                                                                               FLAG_COLOR, SpriteBlendMode.None);
                    }
            }

            base.Draw(a_game_time);
        }
    }
}
