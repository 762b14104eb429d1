/*
 * Runs the pre-match screen where up to two players each pick an avatar and a country flag before
 * a penalty game starts. Initialize builds one PlayerConfig per slot and the flag textures.
 * LoadContent loads them and aims a face camera at each avatar. Update reads all four gamepads and
 * submits each slot's text, while Draw paints the scaled background and each slot's flag. Slot 0
 * belongs to the engine's default pad; slot 1 starts non-human and becomes human when another pad
 * presses A or Start, if the game type marks it editable. Start on the default pad hands the
 * config array to a loading screen once every human slot has confirmed, while B on an unconfirmed
 * slot 0 disposes the avatars, nulls the array and exits, which is why later accesses check for
 * null.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using EvSharedStruct;
using Calvovio;
using Calvovio.EvCameras;
using Calvovio.EvGraphics;
using Calvovio.EvGameEntity;
using Calvovio.EvInput;
using Calvovio.EvGameState;
using Calvovio.EvSound;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameEntity.EvAvatar;

namespace AvatarPenaltyKick
{
    namespace GameScreen
    {
        /// <summary>
        /// Owns the per-slot PlayerConfig array that LaunchGame passes on to the game screen, plus
        /// the flag textures indexed by country; input handling and text output both happen in
        /// Update, while Draw only paints images.
        /// </summary>
        internal class PlayerSelectionScreen : EvGameScreen
        {
            /// <summary>
            /// The order of values matters: Initialize casts the slot number to a country, so slot
            /// 0 starts on USA and slot 1 on ENG, and Initialize also builds each flag texture path
            /// from the value name, for example "flags\\flag_GER".
            /// </summary>
            internal enum PlayerCountry
            {
                USA,
                ENG,
                CAN,
                FRA,
                GER,
                ITA,
                JAP,
                SIN,
                SPA,
                SWE,
                /// <summary>
                /// Not a country: its value 10 serves as the country count when flags are created
                /// and loaded, and as the wrap point in NextCountry, so new countries must go
                /// before it and m_flags_array must grow to match.
                /// </summary>
                LAST_ELEMENT
            }

            /// <summary>
            /// A mutable struct, so every change in this screen goes through
            /// m_players_configs_array[i] directly; changing a copy held in a local would leave the
            /// array, which GameScreen receives, untouched.
            /// </summary>
            internal struct PlayerConfig : IDisposable
            {
                EvAvatar m_player_avatar;
                string m_nick_name;
                PlayerSelectionScreen.PlayerCountry m_country;
                bool m_avatar_selected;
                public PlayerIndex m_player_index;
                /// <summary>
                /// Defaults to false, so Initialize makes only slot 0 human; slot 1 turns human
                /// when a second pad joins and back to non-human when that pad cancels.
                /// </summary>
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
                internal PlayerSelectionScreen.PlayerCountry Country
                {
                    get { return m_country; }
                    set { m_country = value; }
                }
                /// <summary>
                /// Stays false unless the switch in the screen's Initialize sets it; while slot 1
                /// is not editable, no pad can join it or change it.
                /// </summary>
                bool m_editable;
                public bool Editable
                {
                    get { return m_editable; }
                    set { m_editable = value; }
                }
                public PlayerIndex PlayerIndex
                {
                    get { return m_player_index;}
                    set { m_player_index = value;}
                }
                int m_player_number;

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
                /// Creates the avatar bound to the given pad, takes that pad's gamer tag as the
                /// nickname and derives the starting country from the slot number; only slot number
                /// 0 is marked human here, the others keep the struct default of false.
                /// </summary>
                internal void Initialize(EvEngine a_engine, int a_player_number, PlayerIndex a_player_index)
                {
                    m_player_number = a_player_number;
                    m_player_index = a_player_index;
                    m_player_avatar = a_engine.CreateAvatar(a_player_index);
                    if (a_player_number == 0)
                    {
                        this.IsHuman = true;
                    }
                    m_nick_name = EvEngine.GetGamerTag((int)a_player_index);
                    m_country = (PlayerCountry)a_player_number;
                }

                /// <summary>
                /// Update calls this on right input from the pad that owns the slot.
                /// </summary>
                internal void NextAvatar()
                {
                    m_player_avatar.NextRandomAvatar();
                }

                /// <summary>
                /// Switches the avatar to the profile avatar of the given pad; Update calls it on
                /// left input with the index of the pad that pressed.
                /// </summary>
                internal void GamerAvatar(PlayerIndex a_player_index)
                {
                    m_player_avatar.GamerAvatar(a_player_index);
                }

                /// <summary>
                /// Wraps forward: from SWE the increment reaches LAST_ELEMENT and resets to USA, so
                /// repeated X presses cycle through all ten countries.
                /// </summary>
                internal void NextCountry()
                {
                    m_country++;
                    if (m_country >= PlayerCountry.LAST_ELEMENT)
                    {
                        m_country = PlayerCountry.USA;
                    }
                }

                /// <summary>
                /// Mirror of NextCountry: decrementing USA gives -1, which is below USA and wraps
                /// to SWE, the last real country.
                /// </summary>
                internal void PreviousCountry()
                {
                    m_country--;
                    if (m_country < PlayerCountry.USA)
                    {
                        m_country = PlayerCountry.SWE;
                    }
                }
                /// <summary>
                /// Nulls the field after disposing, so a second call does nothing; because this is
                /// a struct, only the instance the call runs on is cleared, which is why
                /// DisposeAvatars calls it through the array index.
                /// </summary>
                public void Dispose()
                {
                    if (m_player_avatar != null)
                    {
                        m_player_avatar.Dispose();
                    }
                    this.m_player_avatar = null;
                }
            }
            const float PRESS_START_TO_JOIN_TEXT_SIZE = 0.65f;
            /// <summary>
            /// Holds MAX_GAME_PLAYERS (2) slots; the per-slot layout tables below have four
            /// entries, of which only the first two are read. DisposeAvatars sets this to null,
            /// after which Update and Draw skip all per-slot work.
            /// </summary>
            PlayerConfig[] m_players_configs_array = new PlayerConfig[MAX_GAME_PLAYERS];
            Texture2D m_background;
            bool m_champion_ship;
            /// <summary>
            /// Chooses in Initialize which slots are editable and goes on to the GameScreen built
            /// in LaunchGame.
            /// </summary>
            GameType m_event_type;
            /// <summary>
            /// World positions reapplied on every Update, indexed by slot and 100 units apart.
            /// </summary>
            readonly Vector3[] AVATAR_POSITION = {
                                            new Vector3(-100, 0, 0),
                                            new Vector3(0, 0, 0),
                                            new Vector3(100, 0, 0),
                                            new Vector3(200, 0, 0)
                                           };

            /// <summary>
            /// Transformed by the avatar's World matrix with TransformNormal, which applies
            /// rotation and scale but not translation, so the camera keeps the same placement
            /// relative to the avatar's facing wherever the avatar stands.
            /// </summary>
            readonly Vector3 CAMERA_OFFSET = new
                Vector3(0.5f, 0.9f, -1.75f);

            /// <summary>
            /// Treated like CAMERA_OFFSET: rotated into the avatar's frame and used as the shift of
            /// the camera's look-at point from the avatar's position.
            /// </summary>
            readonly Vector3 CAMERA_TARGET_OFFSET = new
                Vector3(-0.4f, 0.75f, 0f);
            readonly Vector3 LIGHT_DIRECTION = new Vector3(0, -0.5f, 0.5f);
            readonly Vector3 AVATAR_AMBIENT_COLOR = new Vector3(0.25f, 0.25f, 0.25f);
            readonly Vector3 LIGHT_COLOR = new Vector3(1f, 0.95f, 0.8f);
            readonly Color BACKGROUND_COLOR = new Color(1f, 1f, 1f);
            readonly string PRESS_START_TO_JOIN_TEXT = "Press A to join";
            /// <summary>
            /// Positions in the 1280x720 layout, one per screen quadrant, so slot 0 uses the
            /// top-left and slot 1 the top-right; the same points also place each human slot's
            /// nickname.
            /// </summary>
            readonly Vector2[] PRESS_START_TO_JOIN_TEXT_POSITION = {
                                                            new Vector2(320f, 255f),
                                                            new Vector2(960f, 255f), 
                                                            new Vector2(320f, 615f),
                                                            new Vector2(960f, 615f)
                                                           };
            readonly Color PRESS_START_TO_JOIN_COLOR = Color.Yellow;
            readonly Color NICKNAME_COLOR = Color.White;
            /// <summary>
            /// Flag areas in the same 1280x720 layout, indexed by slot in Draw.
            /// </summary>
            readonly Rectangle[] FLAG_DISPLAY_RECTANGLE = {
                                                            new Rectangle(360, 90, 150, 100),
                                                            new Rectangle(1000, 90, 150, 100),
                                                            new Rectangle(360, 450, 150, 100),
                                                            new Rectangle(1000, 450, 150, 100)
                                                          };
            readonly Color FLAG_COLOR = Color.Gainsboro;
            /// <summary>
            /// Anchor for the READY or start prompt, 15 pixels above the matching nickname and join
            /// line.
            /// </summary>
            readonly Vector2[] PRESS_START_TEXT_POSITION = {
                                                            new Vector2(320f, 240f),
                                                            new Vector2(960f, 240f), 
                                                            new Vector2(320f, 600f),
                                                            new Vector2(960f, 600f)
                                                           };
            readonly string PRESS_START_TEXT = "Press START to play!";
            readonly Color PRESS_START_COLOR = Color.CornflowerBlue;
            readonly string READY_TEXT = "READY !!!";

            readonly string BACKGROUND_NAME = "BGplayerSelect";
            /// <summary>
            /// Ten entries, one per country before LAST_ELEMENT, indexed by the country value in
            /// Draw.
            /// </summary>
            EvTexture[] m_flags_array = new EvTexture[10];

            /// <summary>
            /// Where the X button glyph goes beside each slot's flag area; X is the button that
            /// cycles the country.
            /// </summary>
            readonly Vector2[] PRESS_X_BUTTON_POSITION = {
                                                            new Vector2(505f, 125f),
                                                            new Vector2(1145f, 125f),
                                                            new Vector2(505f, 485f),
                                                            new Vector2(1145f, 485f)
                                                         };


            readonly string PRESS_X_BUTTON_TEXT = "";

            const float X_BUTTON_SIZE = 0.7f;
            const float PRESS_START_TEXT_SIZE = 0.8f;
            const float PRESS_X_BUTTON_TEXT_SIZE = 1f;

            /// <summary>
            /// Sets the config array length, so every per-slot table must hold at least this many
            /// entries.
            /// </summary>
            const int MAX_GAME_PLAYERS = 2;
            const float ANIMATION_RANDOM_SPEED_FACTOR = 0.1f;
            /// <summary>
            /// Switches the engine to two-player split screen as soon as the screen is built;
            /// LaunchGame and the B exit path in Update both set it back to NONE.
            /// </summary>
            public PlayerSelectionScreen(EvEngine a_engine, GameType a_type, bool a_champion_ship)
            {
                m_engine = a_engine;
                m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.TWO_PLAYERS;
                
                TransitionOnTime = TimeSpan.FromSeconds(1.0);
                TransitionOffTime = TimeSpan.FromSeconds(0.0);

                m_champion_ship = a_champion_ship;

                m_event_type = a_type;
            }

            /// <summary>
            /// Must run before LoadContent, which loads the flag textures created here and reads
            /// each slot's Avatar.
            /// </summary>
            public override void Initialize()
            {
                for (int i = 0; i < m_players_configs_array.Length; i++)
                {
                    m_players_configs_array[i] = new PlayerConfig();
                    // Slot 1 takes PlayerIndex.One when the default pad is Two and its own index
                    // Two otherwise, so the two slots never start on the same pad: default One
                    // gives slot 0 One and slot 1 Two, default Two gives slot 0 Two and slot 1
                    // One.
                    if (i == 0)
                    {
                        m_players_configs_array[i].Initialize(
                                                m_engine,
                                                i,
                                                EvEngine.DefaultPlayerIndex);
                    }
                    else
                    {
                        m_players_configs_array[i].Initialize(
                                                m_engine,
                                                i,
                                                i == (int)EvEngine.DefaultPlayerIndex ?
                                                    PlayerIndex.One :
                                                    (PlayerIndex)i);
                    }
                }

                // Only creates the texture wrappers; their Load runs in LoadContent.
                for (int i = 0; i < (int)PlayerCountry.LAST_ELEMENT; i++)
                {
                    m_flags_array[i] = new EvTexture("flags\\flag_"
                                                + ((PlayerCountry)i).ToString(),
                                                this.ScreenManager);
                }

                m_engine.LightDirection = LIGHT_DIRECTION;
                m_engine.AvatarAmbientColor = AVATAR_AMBIENT_COLOR;
                m_engine.DirectionalColor = LIGHT_COLOR;

                m_engine.DrawSplitBackground = false;

                // IN_A_ROW leaves slot 1 locked, PENALTY_SESSION lets a second pad join, and any
                // other type leaves both false, which only blocks slot 1 because slot-0 input
                // never checks Editable.
                switch (m_event_type)
                {
                    case GameType.IN_A_ROW:
                        m_players_configs_array[1].Editable = false;
                        m_players_configs_array[0].Editable = true;
                        break;
                    case GameType.PENALTY_SESSION:
                        m_players_configs_array[1].Editable = true;
                        m_players_configs_array[0].Editable = true;
                        break;
                   default:
                        break;

                }
            }

            /// <summary>
            /// The only path into the match: it passes the config array itself to the new
            /// GameScreen and does not call DisposeAvatars, so the avatars created here are not
            /// disposed on this path.
            /// </summary>
            private void LaunchGame()
            {
                m_engine.SoundManager.Play2DCue("crowd_cheer");
                m_engine.SoundManager.StopGameMusic();
                m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NONE;
                ScreenManager.StartFadeTransitionScreen(1f);
                
                EvLoadingScreen.Load(
                                        m_engine,
                                        ScreenManager,
                                        true,
                                        null,
                                        new GameScreen(
                                                        m_engine,
                                                        m_players_configs_array,
                                                        m_event_type));
            }

            public override void LoadContent()
            {
                // Reuses the manager across repeated loads; UnloadContent empties it but keeps the
                // instance.
                if (m_content == null)
                {
                    m_content = new ContentManager(m_engine.Game.Services);
                }

                for (int i = 0; i < (int)PlayerCountry.LAST_ELEMENT; i++)
                {
                    m_flags_array[i].Load(m_content);
                }

                // For each slot, starts a random stand animation, switches that slot's camera
                // manager to the FACE camera and aims it at the avatar; Update repeats the aiming
                // every frame after moving the avatars.
                for (int i = 0; i < m_players_configs_array.Length; i++)
                {
                    m_players_configs_array[i].Avatar.PlayRandomStandAnimation(
                                                            true,
                                                            ANIMATION_RANDOM_SPEED_FACTOR);

                    m_engine.GetCameraManager(i).SetNextCameraState(
                                                    EvCameraManager.CameraType.FACE,
                                                    new GameTime());
                
                    EvBaseCamera avatar_cam = m_engine.GetCameraManager(i).GetCamera(
                                                    EvCameraManager.CameraType.FACE);

                    avatar_cam.Target = null;

                    avatar_cam.TargetPosition = m_players_configs_array[i].Avatar.Position;
                    avatar_cam.TargetShift = Vector3.TransformNormal(
                                                    CAMERA_TARGET_OFFSET,
                                                    m_players_configs_array[i].Avatar.World);
                    avatar_cam.CameraOffset = Vector3.TransformNormal(
                                                    CAMERA_OFFSET,
                                                    m_players_configs_array[i].Avatar.World);
                }

                // Loaded only once; later calls keep the existing texture.
                if (m_background == null)
                {
                    m_background = m_content.Load<Texture2D>(
                                                Path.Combine(
                                                    EvDirectories.ContentTexture2DDirectory,
                                                    BACKGROUND_NAME));
                }
            }

            public override void UnloadContent()
            {
                // Releases the assets loaded through m_content, such as the background; the
                // avatars are released separately, through DisposeAvatars.
                if (m_content != null)
                {
                    m_content.Unload();
                }
            }

            /// <summary>
            /// Leaves the array null, so every later Update and Draw skips per-slot work; only the
            /// B cancel path of slot 0 calls it.
            /// </summary>
            private void DisposeAvatars()
            {
                for (int i = 0; i < m_players_configs_array.Length; ++i)
                {
                    m_players_configs_array[i].Dispose();
                }
                m_players_configs_array = null;
            }

            public override void Update(
                GameTime a_game_time
                , bool an_other_screen_has_focus
                , bool a_covered_by_another_screen)
            {
                // Input and per-slot text are skipped when another screen has focus or covers this
                // one, and after the avatars have been disposed.
                if (an_other_screen_has_focus == false && 
                    a_covered_by_another_screen == false &&
                    m_players_configs_array != null)
                {
                    for (int i = 0; i < m_players_configs_array.Length; i++)
                    {
                        // Positions are reapplied each frame, then the face camera is re-aimed
                        // from the avatar's current World matrix.
                        m_players_configs_array[i].Avatar.Position =
                                                                AVATAR_POSITION[i];

                        EvBaseCamera avatar_cam = m_engine.GetCameraManager(i).GetCamera(
                                                            EvCameraManager.CameraType.FACE);
                        avatar_cam.Target = null;
                        avatar_cam.TargetPosition = m_players_configs_array[i].Avatar.Position;
                        avatar_cam.TargetShift = Vector3.TransformNormal(
                                                            CAMERA_TARGET_OFFSET,
                                                            m_players_configs_array[i].Avatar.World);
                        avatar_cam.CameraOffset = Vector3.TransformNormal(
                                                            CAMERA_OFFSET,
                                                            m_players_configs_array[i].Avatar.World);

                        // Unconfirmed human slots show the X prompt and their nickname; this text
                        // goes to the font manager from Update rather than from Draw.
                        if (m_players_configs_array[i].IsHuman && !m_players_configs_array[i].AvatarSelected)
                        {
                            string x_button_text = PRESS_X_BUTTON_TEXT;
                            m_engine.FontManager.DrawString(ScreenManager.GlobalResources.XButton,
                                X_BUTTON_SIZE,
                                ref x_button_text,
                                PRESS_X_BUTTON_POSITION[i],
                                Color.White,
                                0,
                                PRESS_X_BUTTON_TEXT_SIZE,
                                true);

                            string nick_name = m_players_configs_array[i].NickName;
                            m_engine.FontManager.DrawString(
                                ref nick_name,
                                PRESS_START_TO_JOIN_TEXT_POSITION[i],
                                NICKNAME_COLOR,
                                EvFontManager.EvFontAlignment.HORIZONTAL_CENTER_VERTICAL_BOTTOM,
                                0,
                                PRESS_START_TO_JOIN_TEXT_SIZE);
                        }
                    }

                    // Slot 1 shows the join prompt only while it is editable and still unclaimed.
                    if (m_players_configs_array[1].Editable && !m_players_configs_array[1].IsHuman)
                    {
                        string join_text = PRESS_START_TO_JOIN_TEXT;
                        m_engine.FontManager.DrawString(
                                ref join_text,
                                PRESS_START_TO_JOIN_TEXT_POSITION[1],
                                PRESS_START_TO_JOIN_COLOR,
                                EvFontManager.EvFontAlignment.HORIZONTAL_CENTER_VERTICAL_BOTTOM,
                                0,
                                PRESS_START_TO_JOIN_TEXT_SIZE);
                    }

                    // Polls all four pads, not only the two bound to slots, so a new pad can join
                    // slot 1. Each pad triggers at most one action from the right, left, A, X and
                    // B chain, in that order of priority; the B-deselect and join checks below run
                    // separately.
                    for (int i = 0; i < 4; i++)
                    {
                        if (EvGamePadsManager.GetGamePad(
                                            (PlayerIndex)i).RightJustPressed ||
                            EvGamePadsManager.GetGamePad(
                                (PlayerIndex)i).LeftStickRightJustPressed ||
                            EvGamePadsManager.GetGamePad(
                                (PlayerIndex)i).RightStickRightJustPressed)
                        {
                            // The default pad drives slot 0; any other pad drives slot 1 only if
                            // it matches slot 1's PlayerIndex, so an unjoined extra pad changes
                            // nothing in this chain.
                            if (i == (int)EvEngine.DefaultPlayerIndex)
                            {
                                if (m_players_configs_array[0].IsHuman &&
                                        !m_players_configs_array[0].AvatarSelected)
                                {
                                    m_players_configs_array[0].NextAvatar();
                                    m_engine.SoundManager.Play2DCue("updown");
                                }
                            }
                            else
                            {
                                if (m_players_configs_array[1].Editable &&
                                        m_players_configs_array[1].IsHuman &&
                                        !m_players_configs_array[1].AvatarSelected &&
                                        i == (int)m_players_configs_array[1].PlayerIndex)
                                {
                                    m_players_configs_array[1].NextAvatar();
                                    m_engine.SoundManager.Play2DCue("updown");
                                }
                            }
                        }
                        else if (EvGamePadsManager.GetGamePad(
                                            (PlayerIndex)i).LeftJustPressed ||
                                    EvGamePadsManager.GetGamePad(
                                        (PlayerIndex)i).LeftStickLeftJustPressed ||
                                    EvGamePadsManager.GetGamePad(
                                        (PlayerIndex)i).RightStickLeftJustPressed)
                        {
                            if (i == (int)EvEngine.DefaultPlayerIndex)
                            {
                                if (m_players_configs_array[0].IsHuman &&
                                        !m_players_configs_array[0].AvatarSelected)
                                {
                                    // Loads the profile avatar of the pad that pressed left.
                                    m_players_configs_array[0].GamerAvatar(
                                                                    (PlayerIndex)i);
                                    m_engine.SoundManager.Play2DCue("updown");
                                }
                            }
                            else
                            {
                                if (m_players_configs_array[1].Editable &&
                                        m_players_configs_array[1].IsHuman &&
                                        !m_players_configs_array[1].AvatarSelected &&
                                        i == (int)m_players_configs_array[1].PlayerIndex)
                                {
                                    m_players_configs_array[1].GamerAvatar(
                                                                    (PlayerIndex)i);
                                    m_engine.SoundManager.Play2DCue("updown");
                                }
                            }
                        }
                        else if (EvGamePadsManager.GetGamePad(
                                            (PlayerIndex)i).AJustPressed)
                        {
                            if (i == (int)EvEngine.DefaultPlayerIndex)
                            {
                                if (m_players_configs_array[0].IsHuman &&
                                        !m_players_configs_array[0].AvatarSelected)
                                {
                                    // Locks the choice and plays the ready pose; further avatar
                                    // and country changes for this slot are blocked until B clears
                                    // AvatarSelected.
                                    m_players_configs_array[0].AvatarSelected = true;
                                    m_players_configs_array[0].PlayerIndex = 
                                                                    EvEngine.DefaultPlayerIndex;
                                    m_players_configs_array[0].Avatar.PlayAnimation(
                                            EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.STAND_READY,
                                            true);
                                    m_engine.SoundManager.Play2DCue("confirm");
                                }
                            }
                            else
                            {
                                if (m_players_configs_array[1].Editable && 
                                        m_players_configs_array[1].IsHuman &&
                                        !m_players_configs_array[1].AvatarSelected &&
                                        i == (int)m_players_configs_array[1].PlayerIndex)
                                {
                                    m_players_configs_array[1].AvatarSelected = true;
                                    m_players_configs_array[1].Avatar.PlayAnimation(
                                            EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.STAND_READY,
                                            true);
                                    m_engine.SoundManager.Play2DCue("confirm");
                                }
                            }
                        }
                        else if (EvGamePadsManager.GetGamePad(
                                            (PlayerIndex)i).XJustPressed)
                        {
                            if (i == (int)EvEngine.DefaultPlayerIndex)
                            {
                                if (m_players_configs_array[0].IsHuman &&
                                        !m_players_configs_array[0].AvatarSelected)
                                {
                                    m_players_configs_array[0].NextCountry();
                                    m_engine.SoundManager.Play2DCue("updown");
                                }
                            }
                            else
                            {
                                if (m_players_configs_array[1].Editable &&
                                        m_players_configs_array[1].IsHuman &&
                                        !m_players_configs_array[1].AvatarSelected &&
                                        i == (int)m_players_configs_array[1].PlayerIndex)
                                {
                                    m_players_configs_array[1].NextCountry();
                                    m_engine.SoundManager.Play2DCue("updown");
                                }
                            }
                        }
                        else if (EvGamePadsManager.GetGamePad(
                                            (PlayerIndex)i).BJustPressed)
                        {
                            if (i == (int)EvEngine.DefaultPlayerIndex)
                            {
                                if (m_players_configs_array[0].IsHuman &&
                                        !m_players_configs_array[0].AvatarSelected)
                                {
                                    // B on an unconfirmed slot 0 leaves the screen: DisposeAvatars
                                    // nulls the array, so the method returns right after
                                    // base.Update instead of reaching the code below, which would
                                    // index the null array.
                                    m_engine.SoundManager.Play2DCue("cancel");
                                    DisposeAvatars();
                                    m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NONE;
                                    ExitScreen();
                                    base.Update(a_game_time,
                                                    an_other_screen_has_focus,
                                                    a_covered_by_another_screen);
                                    return;
                                }
                            }
                            else
                            {
                                if (m_players_configs_array[1].Editable && 
                                        m_players_configs_array[1].IsHuman &&
                                        !m_players_configs_array[1].AvatarSelected &&
                                        i == (int)m_players_configs_array[1].PlayerIndex)
                                {
                                    // B on an unconfirmed slot 1 gives it back to non-human, which
                                    // brings the join prompt back; AvatarSelected is already false
                                    // here.
                                    m_players_configs_array[1].IsHuman = false;
                                    m_engine.SoundManager.Play2DCue("cancel");
                                }
                            }
                        }
                        // Kept apart from the chain so B also undoes a confirmation: a confirmed
                        // slot fails the chain's !AvatarSelected test and is handled here, while
                        // an unconfirmed one was handled above and fails the AvatarSelected test
                        // here, so one press never does both.
                        if (EvGamePadsManager.GetGamePad(
                                            (PlayerIndex)i).BJustPressed)
                        {
                            if (i != (int)EvEngine.DefaultPlayerIndex)
                            {
                                if (m_players_configs_array[1].Editable && 
                                        m_players_configs_array[1].IsHuman &&
                                        m_players_configs_array[1].AvatarSelected &&
                                        i == (int)m_players_configs_array[1].PlayerIndex)
                                {
                                    m_players_configs_array[1].AvatarSelected = false;
                                    m_engine.SoundManager.Play2DCue("cancel");
                                }
                            }
                            else
                            {
                                if (m_players_configs_array[0].IsHuman &&
                                        m_players_configs_array[0].AvatarSelected)
                                {
                                    m_players_configs_array[0].AvatarSelected = false;
                                    m_engine.SoundManager.Play2DCue("cancel");
                                }
                            }
                        }
                        // Joining: any non-default pad pressing Start or A claims slot 1 if it is
                        // editable and not yet human, binding that pad and its gamer tag. The
                        // A-confirm in the chain already ran and saw IsHuman false, so a pad
                        // pressing A once only joins; its next A press confirms.
                        if (EvGamePadsManager.GetGamePad(
                                            (PlayerIndex)i).StartJustPressed || 
                            EvGamePadsManager.GetGamePad((PlayerIndex)i).AJustPressed)
                        {
                            if (i != (int)EvEngine.DefaultPlayerIndex)
                            {
                                if (m_players_configs_array[1].Editable &&
                                        !m_players_configs_array[1].IsHuman)
                                {
                                    m_engine.SoundManager.Play2DCue("confirm");
                                    m_players_configs_array[1].IsHuman = true;
                                    m_players_configs_array[1].PlayerIndex = (PlayerIndex) i;
                                    m_players_configs_array[1].NickName = EvEngine.GetGamerTag(i);
                                }
                            }
                        }
                    }
                }
                // Runs every frame, after the input handling and before the start check below.
                base.Update(a_game_time,
                                an_other_screen_has_focus,
                                a_covered_by_another_screen);

                if (an_other_screen_has_focus == false &&
                        a_covered_by_another_screen == false &&
                        m_players_configs_array != null)
                {
                    // Non-human slots never block the start: in IN_A_ROW only slot 0 must confirm,
                    // while in PENALTY_SESSION a slot 1 that has joined must confirm too.
                    bool can_start = true;
                    for (int i = 0; i < m_players_configs_array.Length; i++)
                    {
                        if (m_players_configs_array[i].IsHuman && 
                                !m_players_configs_array[i].AvatarSelected)
                        {
                            can_start = false;
                        }
                    }

                    // Only the default pad can start the match.
                    if (EvGamePadsManager.GetGamePad(
                                        EvEngine.DefaultPlayerIndex).StartJustPressed)
                    {
                        if (can_start)
                        {
                            LaunchGame();
                        }
                    }

                    // Confirmed slots show a status line: slot 1 shows READY, while slot 0 shows
                    // the start prompt once every human slot has confirmed, and READY while a
                    // joined slot 1 is still choosing.
                    for (int i = 0; i < m_players_configs_array.Length; i++)
                    {
                        if (m_players_configs_array[i].AvatarSelected)
                        {
                            if (i != 0)
                            {
                                if (m_players_configs_array[i].IsHuman)
                                {
                                    string ready_text = READY_TEXT;
                                    m_engine.FontManager.DrawString(
                                        ref ready_text,
                                        PRESS_START_TEXT_POSITION[i],
                                        PRESS_START_COLOR,
                                        EvFontManager.EvFontAlignment.HORIZONTAL_CENTER_VERTICAL_CENTER,
                                        0,
                                        PRESS_START_TEXT_SIZE);
                                }
                            }
                            else
                            {
                                var text = READY_TEXT;
                                if (can_start)
                                {
                                    text = PRESS_START_TEXT;
                                }
                                m_engine.FontManager.DrawString(
                                        ref text,
                                        PRESS_START_TEXT_POSITION[i],
                                        PRESS_START_COLOR,
                                        EvFontManager.EvFontAlignment.HORIZONTAL_CENTER_VERTICAL_CENTER,
                                        0,
                                        PRESS_START_TEXT_SIZE);
                            }
                        }
                    }
                }
            }

            public override void Draw(GameTime a_game_time)
            {
                // Background and flags are painted only while the screen has focus; base.Draw
                // below runs either way.
                if (HasFocus)
                {
                    m_engine.ClearScreen(BACKGROUND_COLOR);

                    // Background art is laid out for 1280x720 and scaled to the actual game size;
                    // for example, a 1920x1080 game gives a scale of 1.5 on both axes.
                    Matrix scaleMatrix = Matrix.CreateScale(
                                            new Vector3(
                                                m_engine.GameWidth/1280f,
                                                m_engine.GameHeight/720f,
                                                1));

                    m_engine.SpriteBatch.Begin(
                                            SpriteSortMode.Deferred,
                                            BlendState.Opaque,
                                            null, null, null, null,
                                            scaleMatrix);
                    m_engine.SpriteBatch.Draw(m_background,
                                        Vector2.Zero,
                                        BACKGROUND_COLOR);
                    m_engine.SpriteBatch.End();

                    if (m_players_configs_array != null)
                    {
                        for (int i = 0; i < m_players_configs_array.Length; i++)
                        {
                            // The texture is picked by the slot's current country value, which
                            // NextCountry and PreviousCountry keep within 0 to 9, the valid
                            // indices of m_flags_array.
                            m_flags_array[(int)m_players_configs_array[i].Country].RenderOnScreen(
                                                FLAG_DISPLAY_RECTANGLE[i],
                                                FLAG_COLOR,
                                                SpriteBlendMode.None);
                        }
                    }
                }
                base.Draw(a_game_time);
            }
        }
    }
}
