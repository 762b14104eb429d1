/*
 * Options menu that lets the default player set the music and sound effect volumes. The
 * constructor adds two menu rows, music then effects, and two progress bars. Each frame, Update
 * reads the default game pad. While row 0 or 1 is selected, left or right moves the matching bar
 * by 0.01 and sends the new value to the engine's sound manager. Draw renders the background and
 * both bars before the base menu, and pressing A fades out and closes the screen. Initialize
 * creates the background texture and LoadContent loads it, so Initialize must run first.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using EvSharedStruct;
using Calvovio.EvDebug;
using Calvovio.EvGraphics;
using Calvovio.EvGraphics.Ev2DItems;
using Calvovio.EvGame;
using Calvovio.EvInput;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
#endregion

namespace SummerGames.GameScreen
{
    public class OptionsScreen : EvMenuScreen
    {
        #region General fields

        protected EvTexture m_background_texture;
        /// <summary>
        /// Asset name handed to EvTexture in Initialize.
        /// </summary>
        private string MAIN_MENU_BACKGROUND_NAME = "BGmainMenu";

        /// <summary>
        /// Menu origin, copied into the base menu position by the constructor.
        /// </summary>
        private readonly Vector2 MENU_POSITON = new Vector2(90f, 85f);
        private readonly Vector2 PAD_CONFIG_POSITON = new Vector2(90f, 100f);
        private readonly Vector2 RUMBLE_CONFIG_POSITON = new Vector2(90f, 160f);

        private readonly Vector2 PAD_CONFIG_MENU_POSITON = new Vector2(320f, 20f);
        private readonly Vector2 MUSIC_CONFIG_MENU_POSITON = new Vector2(320f, 40f);
        private readonly Vector2 RUMBLE_CONFIG_MENU_POSITON = new Vector2(320f, 20f);
        private readonly Vector2 STATE_BAR_POSITION = new Vector2(200f, 160f);

        // Music volume
        private readonly Rectangle MUSIC_VOLUME_PIC_REC = new Rectangle(400, 250, 154, 42);
        /// <summary>
        /// Same size as the music bar's rectangle, placed 60 pixels lower.
        /// </summary>
        private readonly Rectangle FX_VOLUME_PIC_REC = new Rectangle(400, 310, 154, 42);

        /// <summary>
        /// Each bar's ProgressStatus is kept between 0 and 1 and is also the volume value sent to
        /// the sound manager.
        /// </summary>
        private EvProgressBar m_music_volume;
        private EvProgressBar m_fx_volume;
        #endregion

        #region vars
        /// <summary>
        /// Adds the elapsed milliseconds on every Update, whether or not the screen is covered.
        /// </summary>
        private double m_vibration_time;
        #endregion

        public OptionsScreen(EvEngine an_engine)
            : base("", an_engine)
        {

            #region Menus parameters

            // Music Volume
            EvMenuItem l_music_config_entry = new EvMenuItem("Music volume", "");
            SetEntryParameters(l_music_config_entry);
            // Selecting a row does nothing; volume changes come only from left and right input in
            // Update.
            l_music_config_entry.m_on_selected_event += OnVoid;
            // The order of the Add calls matters, because Update treats index 0 as music and index
            // 1 as effects.
            base.MenuEntries.Add(l_music_config_entry);

            // FX Volume
            EvMenuItem l_fx_config_entry = new EvMenuItem("FX volume", "");
            SetEntryParameters(l_fx_config_entry);

            l_fx_config_entry.m_on_selected_event += OnVoid;
            base.MenuEntries.Add(l_fx_config_entry);

            // Both bars use the same asset, which is loaded in LoadContent.
            m_music_volume = new EvProgressBar("HUD\\barreson", m_engine.ScreenManager);
            m_fx_volume = new EvProgressBar("HUD\\barreson", m_engine.ScreenManager);

            m_music_volume.Orientation = EvProgressBar.EvProgressBarOrientation.RIGHT;
            m_fx_volume.Orientation = EvProgressBar.EvProgressBarOrientation.RIGHT;
            #endregion

            base.MenuPositionX = (int)MENU_POSITON.X;
            base.MenuPositionY = (int)MENU_POSITON.Y;

            TransitionOnTime = TimeSpan.FromSeconds(0.2f);
            TitleColor = Color.DarkTurquoise;
        }

        protected void OnVoid(object a_sender, EventArgs an_arg)
        {

        }


        /// <summary>
        /// Gives both rows the same style and the same Position, with an alpha of zero for the
        /// unselected color.
        /// </summary>
        private void SetEntryParameters(EvMenuItem a_menu_entry)
        {
            a_menu_entry.UnselectedEntryColor = new Color(Color.Gray, (byte)0);
            a_menu_entry.SelectedEntryColor = Color.White;
            a_menu_entry.StateBarColor = Color.PowderBlue;
            a_menu_entry.StateBarFontSize = 0.85f;
            a_menu_entry.StateBarPosition = new Vector2(500f, 550f);
            a_menu_entry.FontSize = 0.7f;
            a_menu_entry.PulsateRange = 0f;
            a_menu_entry.PulsateSpeed = 0f;
            a_menu_entry.Position = MUSIC_CONFIG_MENU_POSITON;
        }

        /// <summary>
        /// Only constructs the texture; its content is loaded later in LoadContent.
        /// </summary>
        public override void Initialize()
        {
            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, ScreenManager);
            base.Initialize();
        }

        #region Load and Unload

        public override void LoadContent()
        {
            if (m_content == null)
            {
                m_content = new ContentManager(ScreenManager.Game.Services, EvDirectories.ContentDirectory);
            }

            m_background_texture.Load(m_content);
            m_music_volume.Load(m_content);
            m_fx_volume.Load(m_content);

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            if (m_content != null)
            {
                // Unloading the manager releases the background and bar assets loaded through it.
                m_content.Unload();
            }

            base.UnloadContent();
        }
        #endregion


        #region Update
        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            m_vibration_time += a_game_time.ElapsedGameTime.TotalMilliseconds;
            // Input is ignored while the screen is covered or exiting.
            if (!a_covered_by_another_screen && !IsExiting)
            {
                #region Options volumes

                if (MenuEntries[m_selected_entry] != null)
                {
                    // Entries 0 and 1 are the music and effects volume rows.
                    if (m_selected_entry == 0)
                    {
                        // Left is tested first, so if left and right are both active the volume
                        // goes down.
                        if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX < 0f ||
                            EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftPressed)
                        {
                            // Held input steps the volume by 0.01 per update, so going from 0 to 1
                            // takes 100 updates. Max clamps at the bottom, for example 0.005 -
                            // 0.01 gives 0 rather than -0.005.
                            m_music_volume.ProgressStatus = Math.Max(m_music_volume.ProgressStatus - 0.01f, 0f);
                            m_engine.SoundManager.SetVolume("Music", m_music_volume.ProgressStatus);
                        }
                        else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX > 0f ||
                            EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightPressed)
                        {
                            m_music_volume.ProgressStatus = Math.Min(m_music_volume.ProgressStatus + 0.01f, 1f);
                            m_engine.SoundManager.SetVolume("Music", m_music_volume.ProgressStatus);
                        }
                    }
                    else if (m_selected_entry == 1)
                    {
                        if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX < 0f ||
                            EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftPressed)
                        {
                            m_fx_volume.ProgressStatus = Math.Max(m_fx_volume.ProgressStatus - 0.01f, 0f);
                            // Effects use the "Default" category, while the music row uses
                            // "Music".
                            m_engine.SoundManager.SetVolume("Default", m_fx_volume.ProgressStatus);
                            // Plays a cue at the new level on each step so the change can be
                            // heard.
                            m_engine.SoundManager.Play2DCue("updown");
                        }
                        else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX > 0f ||
                            EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightPressed)
                        {
                            m_fx_volume.ProgressStatus = Math.Min(m_fx_volume.ProgressStatus + 0.01f, 1f);
                            m_engine.SoundManager.SetVolume("Default", m_fx_volume.ProgressStatus);
                            m_engine.SoundManager.Play2DCue("updown");
                        }
                    }
                }
                #endregion

                // Exit
                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                {
                    // A on the default pad closes the screen after starting a one-second fade.
                    ScreenManager.StartFadeTransitionScreen(1f);
                    ExitScreen();
                }
            }

            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
        }

        public override void UpdateInput(EvGameScreenInputState an_input_state)
        {
            base.UpdateInput(an_input_state);
        }
        #endregion

        #region Draw
        public override void Draw(GameTime a_game_time)
        {
            // Skips the background and bars while exiting; base.Draw still runs.
            if (!IsExiting)
            {
                Display();
            }

            base.Draw(a_game_time);
        }

        private void Display()
        {
            // The background is drawn first so the bars, placed in fixed rectangles, appear on top
            // of it.
            m_background_texture.RenderOnScreen(Point.Zero);

            m_music_volume.RenderOnScreen(MUSIC_VOLUME_PIC_REC, new Color(Color.White, 1f), SpriteBlendMode.None);
            m_fx_volume.RenderOnScreen(FX_VOLUME_PIC_REC, new Color(Color.White, 1f), SpriteBlendMode.None);
        }
        #endregion


    }


}
