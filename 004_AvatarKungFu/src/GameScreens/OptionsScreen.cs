/*
 * A two-entry menu screen that lets the default player's gamepad adjust the music and sound-effect
 * volumes. The constructor builds the entries and two progress bars seeded from the engine's
 * default volumes. Initialize creates the background texture, which LoadContent then loads along
 * with both bars, so Initialize must run first. While the screen is uncovered and not exiting,
 * Update reads left/right input for the selected entry, moves the matching bar by 0.01, sends the
 * value to the sound manager and writes it back to the engine defaults. Pressing A starts a fade
 * and exits.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using AvatarKungFu.Games.GameObjects;

using Calvovio;
using Calvovio.EvGraphics;
using Calvovio.EvGraphics.Ev2DItems;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvInput;

using Calvovio.EvGameEntity.EvAvatar;
using static Calvovio.EvGameEntity.EvAvatar.EvAvatarAnimation;


namespace AvatarKungFu.GameScreens
{
    public class OptionsScreen : EvMenuScreen
    {
        /// <summary>
        /// Asset name used when Initialize builds the background texture.
        /// </summary>
        private String MAIN_MENU_BACKGROUND_NAME = "BGmainMenu";
        private readonly Vector2 MENU_POSITON = new Vector2(107, 200);
        private readonly Vector2 PAD_CONFIG_POSITON = new Vector2(90, 100);
        private readonly Vector2 RUMBLE_CONFIG_POSITON = new Vector2(90, 160);

        private readonly Vector2 PAD_CONFIG_MENU_POSITON = new Vector2(320,  20);
        private readonly Vector2 MUSIC_CONFIG_MENU_POSITON = new Vector2(320, 40);
        private readonly Vector2 RUMBLE_CONFIG_MENU_POSITON = new Vector2(320, 20);

        private readonly Vector2 STATE_BAR_POSITION = new Vector2(200, 160);
        /// <summary>
        /// Destination rectangles for the two bars in Display; the FX bar sits 60 pixels below the
        /// music bar.
        /// </summary>
        private readonly Rectangle MUSIC_VOLUME_PIC_REC = new Rectangle(400, 250, 154, 42);
        private readonly Rectangle FX_VOLUME_PIC_REC = new Rectangle(400, 310, 154, 42);


        protected EvTexture m_background_texture;

        private EvProgressBar m_music_volume;
        private EvProgressBar m_fx_volume;
        private double m_vibration_time = 0;


        #region Initialization

        public OptionsScreen(EvEngine an_engine)
            : base("", an_engine)
        {
            // Entry order sets the index Update checks: this "Music volume" entry is index 0 and
            // drives the music bar, and the next entry is index 1 and drives the FX bar.
            EvMenuItem l_fx_entry = new EvMenuItem("Music volume", "");
            SetEntryParameters(l_fx_entry);
            // Selecting an entry does nothing; values change only through left/right input in
            // Update.
            l_fx_entry.m_on_selected_event += new EventHandler<EventArgs>(OnVoid);
            MenuEntries.Add(l_fx_entry);

            EvMenuItem l_music_entry = new EvMenuItem("FX volume", "");
            SetEntryParameters(l_music_entry);
            l_music_entry.m_on_selected_event += new EventHandler<EventArgs>(OnVoid);
            MenuEntries.Add(l_music_entry);

            m_music_volume = new EvProgressBar("HUD\\barreson", m_engine.ScreenManager);
            m_fx_volume = new EvProgressBar("HUD\\barreson", m_engine.ScreenManager);

            m_music_volume.Orientation = EvProgressBar.EvProgressBarOrientation.RIGHT_ORIENTATION;
            m_fx_volume.Orientation = EvProgressBar.EvProgressBarOrientation.RIGHT_ORIENTATION;
            // Seeding from the engine statics means reopening the screen shows the last values
            // Update stored there.
            m_music_volume.ProgressStatus = EvEngine.DefaultMusicVolume;
            m_fx_volume.ProgressStatus = EvEngine.DefaultSoundFxVolume;


            // Only the menu position constant is applied here; each entry's own Position comes
            // from SetEntryParameters.
            MenuPositionX = (int)MENU_POSITON.X;
            MenuPositionY = (int)MENU_POSITON.Y;

            TransitionOnTime = TimeSpan.FromSeconds(0.2f);
            TitleColor = Color.DarkTurquoise;

        }

        protected void OnVoid(Object a_sender, EventArgs an_arg)
        { 
        }

        /// <summary>
        /// Styles every entry the same way, including the same Position. A zero alpha on the
        /// unselected color leaves unselected entries transparent, and pulsing is zeroed.
        /// </summary>
        private void SetEntryParameters(EvMenuItem a_menu_entry)
        {
            a_menu_entry.UnselectedEntryColor = new Color(Color.Gray, 0);
            a_menu_entry.SelectedEntryColor = Color.White;
            a_menu_entry.StateBarColor = Color.PowderBlue;
            a_menu_entry.StateBarFontSize = 0.85f;
            a_menu_entry.StateBarPosition = new Vector2(500, 550);
            a_menu_entry.FontSize = 0.7f;
            a_menu_entry.PulsateRange = 0f;
            a_menu_entry.PulsateSpeed = 0f;
            a_menu_entry.Position = MUSIC_CONFIG_MENU_POSITON;
        }


        public override void Initialize()
        {
            // Created here and not in the constructor; LoadContent calls Load on it, so it must
            // exist by then.
            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, ScreenManager);
            base.Initialize();
        }


        public override void LoadContent()
        {
            // Created once on first load and reused by later LoadContent calls.
            if (m_content == null)
            {
                m_content = new ContentManager(ScreenManager.Game.Services, EvSharedStruct.EvDirectories.ContentDirectory);
            }

            m_background_texture.Load(m_content);
            m_music_volume.Load(m_content);  
            m_fx_volume.Load(m_content);  

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            // Unloading the manager releases everything loaded through it, including the
            // background and both bar textures.
            if (m_content != null)
            {
                m_content.Unload();
            }
            
            base.UnloadContent();

        }

        #endregion

        #region Updates

        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            m_vibration_time += a_game_time.ElapsedGameTime.TotalMilliseconds;

            // Peforms the default updates  
            if (!a_covered_by_another_screen && !IsExiting)
            {
                // m_selected_entry is cast to an int to index MenuEntries and to pick the music or
                // FX branch.
                if (MenuEntries[(int)m_selected_entry] != null)
                {
                    if ((int)m_selected_entry == 0)
                    {
                        // Stick or d-pad both count, and the stick is read every frame, so holding
                        // it moves the value 0.01 per frame. Starting at 0.5, 50 frames of holding
                        // left reach 0.
                        if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX < 0 ||
                            EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftPressed)
                        {
                            // Math.Max keeps the volume from going below 0, and Math.Min below
                            // caps it at 1.
                            m_music_volume.ProgressStatus = Math.Max(m_music_volume.ProgressStatus - 0.01f, 0);
                            // Music goes to the "Music" category, while FX below uses "Default".
                            m_engine.SoundManager.SetVolume("Music", m_music_volume.ProgressStatus);
                            EvEngine.DefaultMusicVolume = m_music_volume.ProgressStatus;
                        }
                        else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX > 0 ||
                            EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightPressed)
                        {
                            m_music_volume.ProgressStatus = Math.Min(m_music_volume.ProgressStatus + 0.01f, 1);
                            m_engine.SoundManager.SetVolume("Music", m_music_volume.ProgressStatus);
                            EvEngine.DefaultMusicVolume = m_music_volume.ProgressStatus;
                        }
                    }
                    else if ((int)m_selected_entry == 1)
                    {
                        if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX < 0 ||
                            EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftPressed)
                        {
                            m_fx_volume.ProgressStatus = Math.Max(m_fx_volume.ProgressStatus - 0.01f, 0);
                            m_engine.SoundManager.SetVolume("Default", m_fx_volume.ProgressStatus);
                            // Plays a cue on each FX step so the new level can be heard right
                            // away.
                            m_engine.SoundManager.Play2DCue("updown");
                            EvEngine.DefaultSoundFxVolume = m_fx_volume.ProgressStatus;
                        }
                        else if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX > 0 ||
                            EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightPressed)
                        {
                            m_fx_volume.ProgressStatus = Math.Min(m_fx_volume.ProgressStatus + 0.01f, 1);
                            m_engine.SoundManager.SetVolume("Default", m_fx_volume.ProgressStatus);
                            m_engine.SoundManager.Play2DCue("updown");
                            EvEngine.DefaultSoundFxVolume = m_fx_volume.ProgressStatus;
                        }
                    }
                }

                // A leaves the screen whichever entry is selected.
                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                {
                    ScreenManager.StartFadeTransitionScreen(1f);
                    ExitScreen();
                }
            }            
       
            // Runs even when the screen is covered or exiting, so the base transition and state
            // handling still progress.
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
        }

        public override void UpdateInput(EvGameScreenInputState an_input_state)
        {
            base.UpdateInput(an_input_state);
        }
        #endregion

        #region Display

        public override void Draw(GameTime a_game_time)
        {
            // While exiting, the background and bars are skipped, but the base still draws.
            if (!IsExiting)
            {
                Display();
            }

            // If the game screen is off, the base method will not draw anything.
            base.Draw(a_game_time);
        }


        /// <summary>
        /// Ignores draw_all and always passes false to the base.
        /// </summary>
        protected override void DrawNavigationButtons(bool draw_all)
        { 
            base.DrawNavigationButtons(false);
        }

        private void Display()
        {
            // Drawn first at the origin so the bars rendered next appear over it.
            m_background_texture.RenderOnScreen(Point.Zero);
            m_music_volume.RenderOnScreen(MUSIC_VOLUME_PIC_REC, new Color(Color.White, 1f), SpriteBlendMode.None);
            m_fx_volume.RenderOnScreen(FX_VOLUME_PIC_REC, new Color(Color.White, 1f), SpriteBlendMode.None);
        }

        #endregion
    }
}
