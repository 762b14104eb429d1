/*
 * Shows an options menu with a music row and an effects row, each paired with a progress bar that
 * displays its volume. Selecting a row does nothing. Instead, while a row is highlighted, Update
 * steps its bar with the left stick or left/right presses and pushes the value to the matching
 * sound category, "Music" or "Default". Pressing A fades the screen and exits it. Initialize
 * creates the background texture, LoadContent loads it and both bars, and Draw renders them before
 * the base menu draws.
 */
using System;
using System.Linq;
//Different libraries
#region using Game Library
//mostly for graphics
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using EvSharedStruct;
using Microsoft.Xna.Framework;
#endregion

#region using Calvovio Library

using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvHelpers;
using Calvovio.EvGraphics;
using Calvovio.EvGraphics.Ev2DItems;
using Calvovio.EvInput;

using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvDebug;

#endregion

namespace AvatarHurdle.GameScreen
{
    public class OptionsScreen : Calvovio.EvGameState.EvGameScreens.EvMenuScreens.EvMenuScreen
    {
        #region Fields

        protected EvTexture m_background_texture;

        private string MAIN_MENU_BACKGROUND_NAME = "BGmainMenu";

        EvProgressBar m_music_volume;
        EvProgressBar m_fx_volume;

        readonly private Vector2 MENU_POSITON = new Vector2(90f, 85f);
        readonly private Vector2 PAD_CONFIG_POSITON = new Vector2(90f, 100f);
        readonly private Vector2 RUMBLE_CONFIG_POSITON = new Vector2(90f, 160f);

        readonly private Vector2 PAD_CONFIG_MENU_POSITON = new Vector2(320.0f, 20.0f);
        readonly private Vector2 MUSIC_CONFIG_MENU_POSITON = new Vector2(320.0f, 40.0f);
        readonly private Vector2 RUMBLE_CONFIG_MENU_POSITON = new Vector2(320.0f, 20.0f);

        readonly private Vector2 STATE_BAR_POSITION = new Vector2(200, 160);
        readonly private Rectangle MUSIC_VOLUME_PIC_REC = new Rectangle(400, 250, 154, 42);
        readonly private Rectangle FX_VOLUME_PIC_REC = new Rectangle(400, 310, 154, 42);

        private double m_vibration_time;

        #endregion //Fields

        #region Initialization

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public OptionsScreen(EvEngine an_engine)
            : base("", an_engine)
        {


            // Both entries get the no-op OnVoid handler, so confirming one has no effect. The
            // volume change lives in Update, keyed on entry indices 0 and 1, so the add order here
            // must stay music then effects.
            EvMenuItem music_volume = new EvMenuItem(
                "Music volume",
                "");

            SetEntryParameters(music_volume);
            music_volume.m_on_selected_event += new EventHandler<EventArgs>(this.OnVoid);
            base.MenuEntries.Add(music_volume);

            EvMenuItem fx_volume = new EvMenuItem(
                "FX volume",
                 "");

            SetEntryParameters(fx_volume);
            fx_volume.m_on_selected_event += new EventHandler<EventArgs>(this.OnVoid);
            base.MenuEntries.Add(fx_volume);

            m_music_volume = new EvProgressBar("HUD\\barreson", m_engine.ScreenManager);
            m_fx_volume = new EvProgressBar("HUD\\barreson", m_engine.ScreenManager);

            m_music_volume.Orientation = EvProgressBar.EvProgressBarOrientation.Right;
            m_fx_volume.Orientation = EvProgressBar.EvProgressBarOrientation.Right;

            base.MenuPositionX = (int)MENU_POSITON.X;
            base.MenuPositionY = (int)MENU_POSITON.Y;

            base.TransitionOnTime = TimeSpan.FromSeconds(0.2f);

            //Color definition
            base.TitleColor = Color.DarkTurquoise;
        }


        protected void OnVoid(object a_sender, EventArgs an_arg)
        {
            
        }

        /// <summary>
        /// Gives both entries the same look; the unselected colour has alpha zero, while selected
        /// entries use opaque white.
        /// </summary>
        private void SetEntryParameters(EvMenuItem a_menu_entry)
        {
            // Apply default color to item menu
            a_menu_entry.UnselectedEntryColor = new Color(Color.Gray, 0);
            a_menu_entry.SelectedEntryColor = Color.White;
            a_menu_entry.StateBarColor = Color.PowderBlue;
            a_menu_entry.StateBarFontSize = 0.85f;
            a_menu_entry.StateBarPosition = new Vector2(500, 550);
            a_menu_entry.FontSize = 0.7f;
            a_menu_entry.PulsateRange = 0.0f;
            a_menu_entry.PulsateSpeed = 0.0f;

            // Every entry receives the same Position, (320, 40).
            a_menu_entry.Position = MUSIC_CONFIG_MENU_POSITON;

        }
        /// <summary>
        /// The texture must exist before LoadContent calls Load on it, so Initialize has to run
        /// first.
        /// </summary>
        public override void Initialize()
        {
            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, ScreenManager);
           
            base.Initialize();
        }
        #endregion
        #region Load Content and Unload Content
        public override void LoadContent()
        {
            // The content manager is created on first load only and reused afterwards;
            // UnloadContent releases everything it loaded, background and bars included.
            if (m_content == null)
                m_content = new ContentManager(ScreenManager.Game.Services, EvSharedStruct.EvDirectories.ContentDirectory);
            
            m_background_texture.Load(m_content);

            m_music_volume.Load(m_content);
            m_fx_volume.Load(m_content);

            // Must be placed last Item for loading content
            base.LoadContent();

        }

        public override void UnloadContent()
        {
            if (this.m_content != null)
            {
                this.m_content.Unload();
            }

            base.UnloadContent();
        }

        #endregion
        #region Update and Draw

        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            m_vibration_time += a_game_time.ElapsedGameTime.TotalMilliseconds;


            // Input is read only while this screen is uncovered and not already exiting, so an A
            // press during the exit transition does not call ExitScreen a second time.
            if (!a_covered_by_another_screen && !IsExiting)
            {
                if (MenuEntries[m_selected_entry] != null)
                {
                    // Entry indices 0 and 1 are the music and effects rows, the only two entries
                    // the constructor adds.
                    if (m_selected_entry == 0)
                    {
                        if ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX < 0f)
                            || (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftPressed)
                            )
                        {
                            // Each Update call while a direction is held moves the level by 0.01,
                            // clamped to 0–1. The step is per frame, not per second: 100 calls
                            // cover the full range, about 1.7 seconds at 60 updates per second.
                            // Left wins when both the left and right tests hold.
                            m_music_volume.ProgressStatus = Math.Max(m_music_volume.ProgressStatus - 0.01f, 0.0f);
                            m_engine.SoundManager.SetVolume("Music", m_music_volume.ProgressStatus);
                           
                        }
                        else if ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX > 0f)
                            || (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightPressed)
                            )
                        {
                            m_music_volume.ProgressStatus = Math.Min(m_music_volume.ProgressStatus + 0.01f, 1.0f);
                            m_engine.SoundManager.SetVolume("Music", m_music_volume.ProgressStatus);
                           
                        }
                    }
                    else if (m_selected_entry == 1)
                    {
                        if ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX < 0f)
                            || (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftPressed)
                            )
                        {
                            m_fx_volume.ProgressStatus = Math.Max(m_fx_volume.ProgressStatus - 0.01f, 0.0f);
                            m_engine.SoundManager.SetVolume("Default", m_fx_volume.ProgressStatus);
                            // The effects cue plays on every step so the new effects level is
                            // heard at once; music steps play no cue.
                            m_engine.SoundManager.Play2DCue("updown");
                           
                        }
                        else if ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX > 0f)
                            || (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightPressed)
                            )
                        {
                            m_fx_volume.ProgressStatus = Math.Min(m_fx_volume.ProgressStatus + 0.01f, 1.0f);
                            m_engine.SoundManager.SetVolume("Default", m_fx_volume.ProgressStatus);
                            m_engine.SoundManager.Play2DCue("updown");
                           
                        }
                    }


                }
                // A is checked whichever row is selected, and the fade is started before
                // ExitScreen.
                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                {

                    // Fade to black the current display
                    ScreenManager.StartFadeTransitionScreen(1.0f);

                    // return to main menu (automatically display it)
                    ExitScreen();
                }

            }
            // The base update runs every frame, also while covered or exiting, after this screen's
            // own input handling.
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);



        }

        public override void UpdateInput(EvGameScreenInputState an_input_state)
        {
            base.UpdateInput(an_input_state);
        }

        public override void Draw(GameTime a_game_time)
        {
            // Background and bars are skipped once exiting, so only what base.Draw renders remains
            // during the exit transition. Drawing them first puts base.Draw's output after them.
            if (!IsExiting)
            {
                Display();
            }

            base.Draw(a_game_time);
        }

        private void Display()
        {
            

            m_background_texture.RenderOnScreen(Point.Zero);

            // SpriteBlendMode.None draws the bars without alpha blending, in fixed 154 × 42
            // rectangles placed 60 pixels apart vertically.
            m_music_volume.RenderOnScreen(
               MUSIC_VOLUME_PIC_REC,
               new Color(Color.White, 1.0f),
               SpriteBlendMode.None
           );

            m_fx_volume.RenderOnScreen(
               FX_VOLUME_PIC_REC,
               new Color(Color.White, 1.0f),
               SpriteBlendMode.None
           );

        }
        #endregion
    }

}
