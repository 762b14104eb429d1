/*
 * Runs a two-player avatar selection in which the engine's default pad drives both picks in turn.
 * The first player without a confirmed avatar is the one being edited. Once both are confirmed, an
 * A press hands the PlayerConfig array to a new GameScreen through the loading screen. Initialize
 * must run before LoadContent, since it creates the avatars that LoadContent animates and aims
 * each player's photo camera at; Update then repositions those avatars and cameras every frame. A
 * B press while player one is choosing disposes the avatars, nulls the array and exits. The file
 * also holds a pause menu that saves the split-screen mode on entry and restores it on resume or
 * cancel, and a background screen closed by A or B.
 */
using System;
using System.Linq;

// Storage
using System.IO;

// XNA
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

// Calvovio
using Calvovio;
using Calvovio.EvCameras;
using Calvovio.EvGameState;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvGraphics;
using Calvovio.EvPhysics;
using Calvovio.EvInput;

// Game
using AvatarKungFu.Games;

namespace AvatarKungFu.GameScreens
{
    /// <summary>
    /// 
    /// </summary>
    class PlayerSelectionScreen : EvGameScreen
    {
        #region Members

        /// <summary>
        /// Player resources
        /// </summary>
        private PlayerConfig[] m_players_configs_array = new PlayerConfig[2];

        /// <summary>
        /// Texture used to implement the screen background.
        /// </summary>
        private Texture2D m_background = null;

        /// <summary>
        /// Champion ship or Event Flag
        /// </summary>
        private bool m_champion_ship = false;
        
        /// <summary>
        /// Event type indicator
        /// </summary>
        private GameType m_event_type;

        /// <summary>
        /// Description of hero;
        /// </summary>
        public static byte[] s_hero_desc = null;

        /// <summary>
        /// We will spread paddle indexes for player 2+, game will map extra paddle indexes to valid
        /// XNA Paddle indexes (not that this would matter)
        /// </summary>
        private int m_connected_avatar_paddle_index;

        #endregion

        #region Constants
	
	    // 2 Character configuration
        // --- CAMERA ---
        private readonly Vector3 CAMERA_OFFSET = new Vector3(0.5f, 0.9f, -1.75f);
        /// <summary>
        /// Target shift for each player's photo camera. It is rotated by the avatar's World matrix
        /// in LoadContent and on every update, so it follows the avatar's facing rather than the
        /// world axes.
        /// </summary>
        private readonly Vector3 CAMERA_TARGET_OFFSET = new Vector3(-0.4f, 0.75f, 0.0f);
        /// <summary>
        /// Pushed to the engine in Initialize, together with the ambient and directional colors
        /// below.
        /// </summary>
        private readonly Vector3 LIGHT_DIRECTION = new Vector3(0.0f, -0.5f, 0.5f);
        
        // --- AVATAR ---
        private readonly Vector3[] AVATAR_POSITION = { new Vector3(-100.0f, 0.0f, 0.0f), new Vector3(0.0f, 0.0f, 0.0f), new Vector3(100.0f, 0.0f, 0.0f), new Vector3(200.0f, 0.0f, 0.0f) };
        private readonly Vector3 AVATAR_AMBIENT_COLOR = new Vector3(0.25f, 0.25f, 0.25f);
        private readonly Vector3 LIGHT_COLOR = new Vector3(1.0f, 0.95f, 0.8f);

        // --- BACKGROUND ---
        private readonly Color BACKGROUND_COLOR = new Color(1.0f, 1.0f, 1.0f);
        /// <summary>
        /// Asset name only; LoadContent combines it with the engine's 2D texture content directory.
        /// </summary>
        private readonly String BACKGROUND_NAME = "BGplayerSelect";

        // --- MIDDLE Title or PressStart to join ---
        private readonly string PRESS_START_TO_JOIN_TEXT = "Press A to continue";
        /// <summary>
        /// Drawn, blinking, at the slot of whichever player has not yet confirmed an avatar.
        /// </summary>
        private readonly string CHOOSE = "Choose";
        private readonly Vector2[] PRESS_START_TO_JOIN_TEXT_POSITION = {   new Vector2(320, 255),
                                                            new Vector2(960, 255),
                                                            new Vector2(320, 615),
                                                            new Vector2(960, 615)  };
        private readonly Color PRESS_START_TO_JOIN_COLOR = Color.Yellow;
        private readonly Color NICKNAME_COLOR = Color.White;
        private readonly float PRESS_START_TO_JOIN_TEXT_SIZE = 0.650f;

        // --- FLAGS ---
        private readonly Rectangle[] FLAG_DISPLAY_RECTANGLE = {   new Rectangle(360, 90, 150, 100),
                                                                  new Rectangle(1000, 90, 150, 100),
                                                              new Rectangle(360, 450, 150, 100),
                                                              new Rectangle(1000, 450, 150, 100)  };
        private readonly Color FLAG_COLOR = Color.Gainsboro;
        
        // --- PRESS ---
        private readonly Vector2[] PRESS_START_TEXT_POSITION = {   new Vector2(150.0f, 400.0f),
                                                            new Vector2(800.0f, 400.0f),
                                                            new Vector2(640.0f, 660.0f), 
                                                            new Vector2(960.0f, 600.0f)   };
        private readonly Color PRESS_START_COLOR = new Color(0.4f, 1.0f, 0.25f);
        private readonly float PRESS_START_TEXT_SIZE = 0.8f;

        // --- IN RED ---
        private readonly Vector2[] PRESS_X_BUTTON_POSITION = {   new Vector2(505.0f, 125.0f),
                                                            new Vector2(1145.0f, 125.0f),
                                                            new Vector2(505.0f, 485.0f),
                                                            new Vector2(1145.0f, 485.0f)   };

        // -------------------------------------------

        // Size of X_BUTTON
        private const float X_BUTTON_SIZE = 0.70f;

        // Text displayed after X_BUTTON
        private const float PRESS_X_BUTTON_TEXT_SIZE = 1.0f;

        // Default credits at round begining
        private const int DEFAULT_CREDITS_COUNT = 3;


        #endregion

        #region PlayerConfig Class
        /// <summary>
        /// Player Configuration Structure
        /// Function of input.
        /// </summary>
        internal struct PlayerConfig : IDisposable
        {
            /// <summary>
            /// Player Attributs
            /// Player avatar
            /// Player name
            /// </summary>
            private EvAvatar m_player_avatar;

            public PlayerIndex m_player_index;

            private string m_nick_name;

            /// <summary>
            /// Set when the player confirms with A. The screen treats the first config whose flag
            /// is still false as the player currently choosing, so this flag alone decides whose
            /// turn it is.
            /// </summary>
            private bool m_avatar_selected;

            /// <summary>
            /// Only assigned in Initialize, where it becomes true, so both slots take the human
            /// selection path.
            /// </summary>
            private bool m_is_human;

            /// <summary>
            /// Avatar Accessor
            /// </summary>
            internal EvAvatar Avatar
            {
                get
                {
                    return m_player_avatar;
                }
            }

            /// <summary>
            /// Boolean to notify the confirm of the selected avatar
            /// </summary>
            public bool AvatarSelected
            {
                get
                {
                    return m_avatar_selected;
                }
                set
                {
                    m_avatar_selected = value;
                }
            }

            /// <summary>
            /// Nick name Accessor
            /// </summary>
            internal string NickName
            {
                get
                {
                    return m_nick_name;
                }
                set
                {
                    m_nick_name = value;
                }
            }

            /// <summary>
            /// Human indicator
            /// </summary>
            internal bool IsHuman
            {
                get
                {
                    return m_is_human;
                }
            }


            /// <summary>
            /// 
            /// </summary>
            /// <param name="a_engine"></param>
            internal void Initialize(EvEngine a_engine, int a_player_number)
            {
                // Casts the slot number straight to PlayerIndex, so slot 0 is One and slot 1 is
                // Two; the branch below uses One to tell the first player apart.
                m_player_index = (PlayerIndex)a_player_number;
                if (m_player_index == PlayerIndex.One)
                {
                    // Only the first slot passes the default pad index to CreateAvatar; the second
                    // slot uses the overload without a pad index.
                    m_player_avatar = a_engine.CreateAvatar(EvEngine.DefaultPlayerIndex, BaseGame.ANIMATIONS_HERO_LIST);
                }
                else
                {
                    m_player_avatar = a_engine.CreateAvatar(BaseGame.ANIMATIONS_HERO_LIST);
                }
                m_is_human = true;
                // The gamer tag is looked up by slot number, 0 or 1, not by the default pad index.
                m_nick_name = EvEngine.GetGamerTag(a_player_number);
            }

            /// <summary>
            /// 
            /// </summary>
            internal void NextAvatar()
            {
                // These three methods forward to the avatar's random pick, so they need Initialize
                // to have created the avatar first.
                m_player_avatar.NextRandomAvatar();
            }

            /// <summary>
            /// 
            /// </summary>
            internal void NextMaleAvatar()
            {
                m_player_avatar.NextRandomMaleAvatar();
            }

            /// <summary>
            /// 
            /// </summary>
            internal void NextFemaleAvatar()
            {
                m_player_avatar.NextRandomFemaleAvatar();
            }

            /// <summary>
            /// 
            /// </summary>
            internal void GamerAvatar(PlayerIndex a_player_index)
            {
                // Only PlayerIndex.One maps to the default pad's gamer avatar; any other index
                // falls back to a random avatar. The screen passes One for player one and its
                // cycling pad index for player two, so player two gets the gamer avatar only when
                // that index is 0.
                if (a_player_index == PlayerIndex.One)
                    m_player_avatar.GamerAvatar(EvEngine.DefaultPlayerIndex);
                else
                {
                    m_player_avatar.NextRandomAvatar();
                }
            }

            public void Dispose()
            {
                // Calling this again does nothing more, since the avatar field is nulled after the
                // first release.
                if (m_player_avatar != null)
                    m_player_avatar.Dispose();
                m_player_avatar = null;
            }
        }
        #endregion

        #region constructor(EvEngine a_engine,GameType a_type

        /// <summary>
        /// CharacterSelectionScreen Constructor.
        /// </summary>
        /// <param name="a_engine">Engine</param>
        public PlayerSelectionScreen(EvEngine a_engine, GameType a_type, bool a_champion_ship)
        {
            // Initialize the default engine parameter value
            m_engine = a_engine;
            // Two-player split view for the selection. Both ways out in this class, backing out
            // and starting the game, switch back to Screen_Player_One.
            m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.Screen_Player_2_Over;

            // The transition On Time
            // Is the amount of time a screen will transition onScreen
            TransitionOnTime = TimeSpan.FromSeconds(1.0f);
            // The transition Off Time
            // Is the amount of time a screen will transition offScreen
            TransitionOffTime = TimeSpan.FromSeconds(0.0f);
            m_champion_ship = a_champion_ship;
            // Stored and forwarded to the GameScreen constructor once both players are confirmed.
            m_event_type = a_type;

            // Set first paddle index of player 2
            m_connected_avatar_paddle_index = (int)EvEngine.DefaultPlayerIndex;
            // Example: with default pad One (0) the index starts at 1; with pad Four (3) it
            // becomes 4 and wraps to 0 below.
            m_connected_avatar_paddle_index++;

            if (m_connected_avatar_paddle_index > 3)
            {
                // Reset to zero
                m_connected_avatar_paddle_index = 0;
                if (m_connected_avatar_paddle_index == (int)EvEngine.DefaultPlayerIndex)
                {
                    // Adjust to valid paddle index (skip first paddel used by player 1)
                    m_connected_avatar_paddle_index = 1;
                }
            }
        }
        #endregion

        #region Initialize()
        /// <summary>
        /// From EvGameState.
        /// It's this method which is calling the LoadContent
        /// </summary>
        public override void Initialize()
        {
            // Player attributs
            for (int l_i = 0; l_i < m_players_configs_array.Length; ++l_i)
            {
                // Initialized all the structures
                m_players_configs_array[l_i] = new PlayerConfig();

                // Initialize is called on the array element itself because PlayerConfig is a
                // struct. Calling it on a copy would leave the stored config with no avatar.
                m_players_configs_array[l_i].Initialize(m_engine, l_i);
            }

            // Set Darkness
            m_engine.LightDirection = LIGHT_DIRECTION;

            // Set Ambient
            m_engine.AvatarAmbientColor = AVATAR_AMBIENT_COLOR;

            // Set Directional == photoshoot
            m_engine.DirectionalColor = LIGHT_COLOR;

            m_engine.DrawSplitBackground = false;
        }
        #endregion

        #region LoadContent()
        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // The manager is created once and kept. It has no root directory, so the asset path
            // below must carry the content folder from EvDirectories.
            if (m_content == null)
            {
                m_content = new ContentManager(m_engine.Game.Services);
            }

            for (int l_i = 0; l_i < m_players_configs_array.Length; ++l_i)
            {
                // This reads the avatars created in Initialize, which is why Initialize must run
                // before LoadContent.
                m_players_configs_array[l_i].Avatar.PlayRandomStandAnimation(true);

                // Do modification in the same game loop
                m_engine.GetCameraManager(l_i).SetNextCameraState(EvCameraManager.CameraType.HUD_PhotoShootYawPitch, new GameTime());

                // Photo shoot camera of this player
                EvBaseCamera l_hud_photo_shoot_yaw_pitch_camera = (EvBaseCamera)m_engine.GetCameraManager(l_i).GetCamera(EvCameraManager.CameraType.HUD_PhotoShootYawPitch);
                // The camera is given a position to aim at rather than an object to follow. Update
                // sets the same values again after moving the avatars to their slot positions.
                l_hud_photo_shoot_yaw_pitch_camera.Target = null;
                l_hud_photo_shoot_yaw_pitch_camera.TargetPosition = m_players_configs_array[l_i].Avatar.Position;


                // TransformNormal applies only the rotation and scale of the avatar's World matrix
                // and ignores its translation. With an identity World the shift stays (-0.4, 0.75,
                // 0) and the offset stays (0.5, 0.9, -1.75).
                l_hud_photo_shoot_yaw_pitch_camera.TargetShift = Vector3.TransformNormal(CAMERA_TARGET_OFFSET, m_players_configs_array[l_i].Avatar.World);
                l_hud_photo_shoot_yaw_pitch_camera.CameraOffset = Vector3.TransformNormal(CAMERA_OFFSET, m_players_configs_array[l_i].Avatar.World);

            }

            // Guarded so the texture is loaded only the first time LoadContent runs.
            if(m_background == null)
            {
                m_background = m_content.Load<Texture2D>(Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, BACKGROUND_NAME));
            }
        }
        #endregion
        
        #region UnloadContent()
        /// <summary>
        /// Unload graphics content for the game.
        /// </summary>
        public override void UnloadContent()
        {
            if (m_content != null)
            {
                // Releases everything loaded through this manager, including the background
                // texture.
                m_content.Unload();
            }
        }
        #endregion
        
        #region DisposeAvatars();
        /// <summary>
        /// Dispose all the avatars to be sure they are remove from the world collider
        /// </summary>
        private void DisposeAvatars()
        {
            for (int i = 0; i < m_players_configs_array.Length; ++i)
            {
                // Dispose runs on each array element in place, so the stored struct's avatar field
                // is the one cleared.
                m_players_configs_array[i].Dispose();
            }
            // UpdateOneGamePadPlayerSelection checks for this null array and stops touching the
            // configs once it is set.
            m_players_configs_array = null;

            //Reset the world 
            m_engine.ResetGameWorld(false);
        }
        #endregion

        #region Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        /// <param name="a_game_time">game time data</param>
        /// <param name="an_other_screen_has_focus"></param>
        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Input is read only when this screen is on top and uncovered, so screens pushed above
            // it do not also react to the pad.
            if (!an_other_screen_has_focus && !a_covered_by_another_screen)
            {
                UpdateOneGamePadPlayerSelection(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
            }

            // The base update runs every frame, including while this screen is covered.
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
        }
        #endregion

        #region UpdateOneGamePadPlayerSelection(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        /// <summary>
        /// We have only one game pad for both player 1 and player 2, each time a
        /// character is confirmed for player one, player two is then considered a human
        /// player and will perform character selection before the game begins
        /// </summary>
        private void UpdateOneGamePadPlayerSelection(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Null after DisposeAvatars, in which case the whole selection step is skipped.
            if (m_players_configs_array != null)
            {
                // Updates the position and rotation of the elements
                for (int l_i = 0; l_i < m_players_configs_array.Length; ++l_i)
                {
                    // Pins each avatar to its slot position every frame (first slot at x = -100,
                    // second at x = 0) and re-aims that player's camera at it.
                    m_players_configs_array[l_i].Avatar.Position = AVATAR_POSITION[l_i];
                    
                    // Updates Camera settings
                    EvBaseCamera l_hud_photo_shoot_yaw_pitch_camera = (EvBaseCamera)m_engine.GetCameraManager(l_i).GetCamera(EvCameraManager.CameraType.HUD_PhotoShootYawPitch);
                    l_hud_photo_shoot_yaw_pitch_camera.Target = null;
                    l_hud_photo_shoot_yaw_pitch_camera.TargetPosition = m_players_configs_array[l_i].Avatar.Position;


                    l_hud_photo_shoot_yaw_pitch_camera.TargetShift = Vector3.TransformNormal(CAMERA_TARGET_OFFSET, m_players_configs_array[l_i].Avatar.World);
                    l_hud_photo_shoot_yaw_pitch_camera.CameraOffset = Vector3.TransformNormal(CAMERA_OFFSET, m_players_configs_array[l_i].Avatar.World);
                }

                // Determine which player must select a character, player one by default
                int l_player_index = 0;

                // If all avatars are selected player 0 is considered anyway as selecting
                l_player_index = 0;
                // Finds the first player without a confirmed avatar. With nothing confirmed the
                // index is 0, and with only player one confirmed it is 1. With both confirmed it
                // stays at 2, the array length, which selects the start-game branch below.
                for (; l_player_index < m_players_configs_array.Length; ++l_player_index)
                {
                    // If all avatars have been selected we are back to player 1 selecting team 1
                    if (!m_players_configs_array[l_player_index].AvatarSelected)
                        break;
                }

                // Just to keep ot safe really, if player 1 selects H1 THEN H2 and finally confirms H1 then 
                // he is back to selecting team 1 so max 2 avatars can be selected
                if (l_player_index < 0)
                    l_player_index = 0;

                // An index below 2 means a player is still choosing; the else branch handles the
                // both-confirmed state.
                if (l_player_index < 2)
                {
                    if (m_players_configs_array[l_player_index].IsHuman)
                    {
                        // Truly human from our perspective
                        if (!m_players_configs_array[l_player_index].AvatarSelected)
                        {
                            // Every input comes from the default pad, whichever player is
                            // choosing. Right picks a random avatar, left the gamer avatar, and up
                            // and down random male and female ones; A confirms and B steps back.
                            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightJustPressed ||
                                EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickRightJustPressed ||
                                EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightStickRightJustPressed)
                            {
                                if (!m_players_configs_array[l_player_index].AvatarSelected)
                                {
                                    m_players_configs_array[l_player_index].NextAvatar();
                                    m_engine.SoundManager.Play2DCue("updown");
                                }
                            }
                            else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftJustPressed ||
                                    EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickLeftJustPressed ||
                                    EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightStickLeftJustPressed)
                            {
                                // All players using the same gamepad, fake the index
                                if (!m_players_configs_array[l_player_index].AvatarSelected)
                                {
                                    // For player two, left advances the shared pad index from 0 to
                                    // 3 and wraps after 3, then passes it to GamerAvatar. With
                                    // default pad One the index starts at 1, so presses give 2,
                                    // then 3, then 4, which wraps to 0 and is bumped to 1 because
                                    // 0 is the default pad. Player two therefore always gets a
                                    // random avatar in that case.
                                    if (l_player_index != 0)
                                    {
                                        m_connected_avatar_paddle_index++;
                                        if (m_connected_avatar_paddle_index > 3)
                                        {
                                            // Reset to zero
                                            m_connected_avatar_paddle_index = 0;
                                            if (m_connected_avatar_paddle_index == (int)EvEngine.DefaultPlayerIndex)
                                            {
                                                // Adjust to valid paddle index (skip first paddel used by player 1)
                                                m_connected_avatar_paddle_index = 1;
                                            }
                                        }

                                        m_players_configs_array[l_player_index].GamerAvatar((PlayerIndex)m_connected_avatar_paddle_index);
                                    }
                                    else
                                    {
                                        // Player one passes PlayerIndex.One, which GamerAvatar
                                        // maps to the default pad's gamer avatar.
                                        m_players_configs_array[l_player_index].GamerAvatar((PlayerIndex)l_player_index);
                                    }

                                    m_engine.SoundManager.Play2DCue("updown");
                                }
                            }
                            else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                            {
                                if (!m_players_configs_array[l_player_index].AvatarSelected)
                                {
                                    // Confirming hands the choice to the next player on the next
                                    // frame, because the selecting index is recomputed from these
                                    // flags on every update.
                                    m_players_configs_array[l_player_index].AvatarSelected = true;
                                    m_players_configs_array[l_player_index].Avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.AVATAR_EMOTION_20_LAUGH, true);
                                    m_engine.SoundManager.Play2DCue("confirm");
                                }
                            }
                            else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BJustPressed)
                            {
                                // The cancel sound plays for both B cases below.
                                m_engine.SoundManager.Play2DCue("cancel");
                                // B while player two is choosing un-confirms player one and puts
                                // that avatar back on the first hero animation, returning control
                                // to player one on the next frame.
                                if (l_player_index > 0)
                                {
                                    l_player_index--;
                                    m_players_configs_array[l_player_index].AvatarSelected = false;
                                    m_players_configs_array[l_player_index].Avatar.PlayAnimation(BaseGame.ANIMATIONS_HERO_LIST[0], true);
                                    m_players_configs_array[l_player_index].Avatar.RenderBlack(true);
                                }
                                else
                                {
                                    // B while player one is choosing leaves the screen. The
                                    // avatars are disposed and the view returns to one player. The
                                    // method returns at once because the config array is now null
                                    // and the code below reads it.
                                    DisposeAvatars();
                                    m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.Screen_Player_One;
                                    m_engine.ScreenManager.StartFadeTransitionScreen(2.0f);
                                    //Remove this State(Screen)
                                    ExitScreen();
                                    // Update the base (ScreenManager)
                                    base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
                                    return;
                                }
                            }
                            else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).UpJustPressed ||
                                    EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickUpJustPressed ||
                                    EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightStickUpJustPressed)
                            {
                                // Up and down, like the other inputs in this branch, act only
                                // while the current player has not confirmed.
                                m_players_configs_array[l_player_index].NextMaleAvatar();
                                m_engine.SoundManager.Play2DCue("updown");
                            }
                            else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).DownJustPressed ||
                                    EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickDownJustPressed ||
                                    EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightStickDownJustPressed)
                            {
                                m_players_configs_array[l_player_index].NextFemaleAvatar();
                                m_engine.SoundManager.Play2DCue("updown");
                            }
                        }
                        else
                        {
                            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BJustPressed)
                            {
                                m_engine.SoundManager.Play2DCue("cancel");
                                // Back to land walk
                                m_players_configs_array[l_player_index].AvatarSelected = false;
                                m_players_configs_array[l_player_index].Avatar.PlayAnimation(BaseGame.ANIMATIONS_HERO_LIST[0], true);
                            }
                            else
                            {
                                if (l_player_index < 1)
                                {
                                    if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                                    {
                                        m_engine.SoundManager.Play2DCue("confirm");
                                        m_players_configs_array[l_player_index + 1].AvatarSelected = true;
                                        m_players_configs_array[l_player_index + 1].Avatar.RenderBlack(false);
                                    }
                                    else
                                    {
                                        m_engine.FontManager.DrawString(PRESS_START_TO_JOIN_TEXT, PRESS_START_TO_JOIN_TEXT_POSITION[l_player_index + 1], PRESS_START_TO_JOIN_COLOR, EvFontManager.EvFontAlignment.Centered, 0, PRESS_START_TO_JOIN_TEXT_SIZE);
                                        m_engine.FontManager.DrawString(PRESS_START_TO_JOIN_TEXT, PRESS_START_TO_JOIN_TEXT_POSITION[l_player_index], NICKNAME_COLOR, EvFontManager.EvFontAlignment.Centered, 0, PRESS_START_TO_JOIN_TEXT_SIZE);
                                    }
                                }
                            }
                        }
                        // Runs each frame for the player currently choosing, with RenderBlack
                        // turned off for that avatar.
                        m_players_configs_array[l_player_index].Avatar.RenderBlack(false);
                    }
                }
                else // Avatars are selected, switch to the game
                {
                    // Both avatars are confirmed: A starts the game, and B un-confirms player two.
                    if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                    {
                        m_engine.SoundManager.StopGameMusic();
                        m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.Screen_Player_One;
                        // Fade But MUST NOT ADD the screen transition screen
                        m_engine.ScreenManager.StartFadeTransitionScreen(1.0f);
                        string l_preload = null;
                        // Player one's avatar description is stored in the public static field
                        // before the game screen is built.
                        s_hero_desc = m_players_configs_array[0].Avatar.Description;

                        // The config array, with its live avatars, is passed to the new
                        // GameScreen; this path does not dispose them.
                        EvLoadingScreen.Load(m_engine, this.ScreenManager, true, l_preload, new EvGameScreen[] { new GameScreen(m_engine, m_players_configs_array, m_event_type, 0, null, 3) });
                    }
                    else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BJustPressed)
                    {
                        // The index is 2 here, so this un-confirms player two.
                        l_player_index--;
                        if (l_player_index < 0) l_player_index = 0;
                        m_players_configs_array[l_player_index].AvatarSelected = false;
                        m_players_configs_array[l_player_index].Avatar.PlayAnimation(BaseGame.ANIMATIONS_HERO_LIST[0], true);
                    }
                }

                // TotalGameTime.Seconds is the whole-second component, so the prompts show during
                // even seconds and hide during odd ones, blinking once per second.
                if ((a_game_time.TotalGameTime.Seconds % 2) == 0)
                {
                    if (!m_players_configs_array[0].AvatarSelected)
                    {
                        // The prompt sits by the slot of the player now choosing. Once both are
                        // confirmed, the continue prompt is drawn at the third position instead.
                        m_engine.FontManager.DrawString(CHOOSE, PRESS_START_TEXT_POSITION[0], new Color(255, 189, 0), EvFontManager.EvFontAlignment.RightTop, 0, 1.0f, 0);
                    }
                    else if (!m_players_configs_array[1].AvatarSelected)
                    {
                        m_engine.FontManager.DrawString(CHOOSE, PRESS_START_TEXT_POSITION[1], new Color(255, 189, 0), EvFontManager.EvFontAlignment.RightTop, 0, 1.0f, 0);
                    }
                    else
                    {
                        m_engine.FontManager.DrawString(PRESS_START_TO_JOIN_TEXT, PRESS_START_TEXT_POSITION[2], Color.Yellow, EvFontManager.EvFontAlignment.CenteredTop, 0, 1.0f, 0);
                    }
                }
            }
        }
        #endregion

        #region Draw(GameTime a_game_time)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="a_game_time"></param>
        public override void Draw(GameTime a_game_time)
        {
            // The full-screen background is drawn only while this screen has focus; base.Draw runs
            // either way.
            if (this.HasFocus)
            {
                m_engine.ClearScreen(BACKGROUND_COLOR);

                m_engine.SpriteBatch.Begin();
                m_engine.SpriteBatch.Draw(m_background, Vector2.Zero, BACKGROUND_COLOR);
                m_engine.SpriteBatch.End();
            }
            base.Draw(a_game_time);
        }
        #endregion
    }

    /// <summary>
    /// Pause menu shown over the game. It forces single-screen view while open and keeps a
    /// reference to the game screen so it can shut that screen down on a return to the main menu.
    /// </summary>
    internal class PauseScreen : EvRouletteMenu
    {
        private const String MAIN_MENU_BACKGROUND_NAME = "BGmainMenu";

        private const string BACKGROUND_NAME      = "sousmenu";
        private const string MENU_SELECT          = "menuCursor";            // menu SELECT color

        private EvTexture m_background_texture;
        /// <summary>
        /// The split-screen mode active when the pause opened; resume and cancel restore it.
        /// </summary>
        private EvEngine.EvSplitScreenMode m_last_mode;
        /// <summary>
        /// Needed so the main-menu choice can call Exit on the running game.
        /// </summary>
        private GameScreen m_game_screen;

        public PauseScreen(EvEngine an_engine, GameScreen a_game_screen)
            : base("Pause", MENU_SELECT, an_engine)
        {
            // Saved before the switch to single view, so these two lines must stay in this order.
            m_last_mode = an_engine.SplitScreenMode;
            an_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.Screen_Player_One;

            m_game_screen = a_game_screen;

            // Create our menu entries.
            EvRouletteMenuItem l_resume = new EvRouletteMenuItem("Return to game", "", BACKGROUND_NAME);
            EvRouletteMenuItem l_main_menu = new EvRouletteMenuItem("Return to main menu", "", BACKGROUND_NAME);
            EvRouletteMenuItem l_options = new EvRouletteMenuItem("Options", "", BACKGROUND_NAME);

            SetEntryParameters(l_resume);
            SetEntryParameters(l_main_menu);
            SetEntryParameters(l_options);

            // Hook up menu event handlers.
            l_resume.m_on_selected_event += new EventHandler<EventArgs>(OnReturnToGame);
            l_main_menu.m_on_selected_event += new EventHandler<EventArgs>(OnReturnToMainMenu);
            l_options.m_on_selected_event += new EventHandler<EventArgs>(OnOptions);

            // Add entries to the menu.
            MenuEntries.Add(l_resume);
            // Entries are added in the order resume, options, main menu, which differs from their
            // creation order; this add order sets their position in MenuEntries.
            MenuEntries.Add(l_options);
            MenuEntries.Add(l_main_menu);

            MenuTitlePositionX = 600;
            MenuTitlePositionY = 200;
            MenuPositionX = 250;
            MenuPositionY = 280;

            // Both times are zeroed, then the on time is set to 0.2 seconds below, so the menu
            // fades in but leaves instantly.
            TransitionOffTime = TimeSpan.Zero;
            TransitionOnTime = TimeSpan.Zero;

            // The title and each entry's state bar share this same orange-red color.
            this.TitleColor = new Color(255, 46, 0);

            TransitionOnTime = TimeSpan.FromSeconds(0.2f);

            // Reuses the main menu background. It is created here and loaded into the content
            // manager in LoadContent.
            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, base.Engine.ScreenManager);
        }

        /// <summary>
        /// Gives every entry the same look. Unselected entries use black with zero alpha.
        /// </summary>
        private void SetEntryParameters(EvRouletteMenuItem a_menu_entry)
        {
            a_menu_entry.UnselectedEntryColor = new Color(Color.Black, 0);
            a_menu_entry.SelectedEntryColor = Color.White;
            a_menu_entry.StateBarColor = new Color(255, 46, 0);
            a_menu_entry.StateBarFontSize = 0.85f;
            a_menu_entry.StateBarPosition = new Vector2(500.0f, 550.0f);

            a_menu_entry.YSpaceBetweenEntries = 5.0f;
            a_menu_entry.FontSize = 1.0f;
            a_menu_entry.BackgroundInflateFactor = 0.05f;
            a_menu_entry.BackgroundOffset = new Point(-20, 5);
        }

        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Stops all pad vibrations on every update while the menu is open, so rumble from the
            // game does not continue during the pause.
            EvGamePadsManager.StopAllVibrations();

            // Calling from EvRouletteMenuScreen
            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed)
            {
                // Start acts as a quick resume: it closes the menu and unpauses the world.
                ExitScreen();

                m_engine.PauseWorld = false;
            }

            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
        }


        /// <summary>
        /// Cancel behaves like resume: it restores the saved split mode and unpauses before
        /// exiting.
        /// </summary>
        protected override void OnCancel()
        {
            ScreenManager.StartFadeTransitionScreen(0.0f);
            m_engine.SplitScreenMode = m_last_mode;
            m_engine.PauseWorld = false;
            ExitScreen();
        }

        /// <summary>
        /// Event handler for when the RESET menu entry is selected.
        /// </summary>
        protected void OnReset(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Event handler for when the OPTIONS menu entry is selected.
        /// </summary>
        protected void OnOptions(object sender, EventArgs e)
        {
            // Options opens on top of this menu, which stays beneath it.
            ScreenManager.StartFadeTransitionScreen(1.0f);
            ScreenManager.AddScreen(new OptionsScreen(base.Engine));
        }

        /// <summary>
        /// Event handler for when the RESUME menu entry is selected.
        /// </summary>
        protected void OnReturnToGame(object sender, EventArgs e)
        {
            ScreenManager.StartFadeTransitionScreen(0.0f);
            m_engine.SplitScreenMode = m_last_mode;
            ExitScreen();
            m_engine.PauseWorld = false;
        }

        /// <summary>
        /// Event handler for when the EXIT menu entry is selected.
        /// </summary>
        protected void OnReturnToMainMenu(object sender, EventArgs e)
        {
            ScreenManager.StartFadeTransitionScreen(1.0f);

            // The game screen is shut down first; then the pause flag and game world are cleared
            // and all sound stops before the loading screen brings up the main menu.
            m_game_screen.Exit();
            m_engine.PauseWorld = false;
            m_engine.ResetGameWorld(false);

            m_engine.SoundManager.StopAll();
            m_engine.SoundManager.StopGameMusic();
            EvLoadingScreen.Load(m_engine, m_engine.ScreenManager, true, null, new EvGameScreen[] { new MainMenuScreen("", m_engine) });
        }

        public override void Draw(GameTime a_game_time)
        {
            // The background is rendered before base.Draw, so the menu entries are drawn over it.
            Display();

            base.Draw(a_game_time);
        }

        // Screen Render
        private void Display()
        {
            m_background_texture.RenderOnScreen(Point.Zero);
        }

        public override void LoadContent()
        {
            // Created once with the content directory as root and kept across later loads.
            if (m_content == null)
            {
                // Only load once even when the screen disappear and appear
                m_content = new ContentManager(ScreenManager.Game.Services, EvSharedStruct.EvDirectories.ContentDirectory);
            }

            m_background_texture.Load(m_content);

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            // Unloads everything this manager loaded, including the menu background, before the
            // base unload runs.
            if (m_content != null)
            {
                m_content.Unload();
            }

            base.UnloadContent();
        }
    }

    /// <summary>
    /// The menu screen is shown between selection M / F for live tour
    /// </summary>
    public class AddScreen : EvBackgroundScreen
    {
        /// <summary>
        /// Passes the background asset name to the base background screen.
        /// </summary>
        public AddScreen()
            : base("BGpubScreen")
        {
        }
        #region Update(GameTime a_game_time,bool an_other_screen_has_focus,bool a_covered_by_another_screen)
        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Input is ignored while another screen has focus or covers this one.
            if (!an_other_screen_has_focus && !a_covered_by_another_screen)
            {
                // Either A or B dismisses the screen after starting a two-second fade.
                if (
                    EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed
                    || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BJustPressed)
                {
                    // No need for getting HUD otherwise camera must be declared again (state machine)
                    ScreenManager.StartFadeTransitionScreen(2.0f);
                    ExitScreen();
                }
            }
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
        }
        #endregion

        #region Draw(GameTime a_game_time)
        /// <summary>
        /// This allows the screen to draw itself.
        /// </summary>
        public override void Draw(GameTime a_game_time)
        {
            // Nothing, not even the base background, is drawn once the screen starts exiting.
            if (!IsExiting)
            {
                DrawNavigationButtons(false);

                base.Draw(a_game_time);
            }
        }
        #endregion
    }
}
