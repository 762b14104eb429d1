/*
 * Keeps a stack of game screens in m_screens_list, bottom first, and drives them as one game
 * component. Draw walks the list upward, so later screens paint over earlier ones. Update walks a
 * copy from the top down and gives input and focus to the first screen that is on or coming on.
 * AddScreen and RemoveScreen load and unload a screen's content only once the manager itself is
 * initialized; before that, LoadContent loads every queued screen. It also draws a timed black
 * fade and loads global resources through the engine and an optional static callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
//
using System.Xml.Serialization;
using Calvovio.EvInput;
using Calvovio.EvResource;
using Calvovio.EvGraphics;

using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameEntity.EvAvatar;

namespace Calvovio.EvGameState
{
    ///
    /// Screen Manager (between layer window ex: Menu ,loading screen, main game screen, ...
    /// 
    public class EvScreenManager : DrawableGameComponent
    {
        List<EvGameScreen> m_screens_list = new List<EvGameScreen>();
        /// <summary>
        /// Per-frame working copy for Update, so screens can add or remove screens while they
        /// update. RemoveScreen also drops a screen from it, so a screen removed mid-frame is not
        /// updated afterwards.
        /// </summary>
        List<EvGameScreen> m_screens_to_update_list = new List<EvGameScreen>();

        EvGameScreenInputState m_input_state = new EvGameScreenInputState();

        /// <summary>
        /// Set after base.Initialize, which runs LoadContent, so screens added before then get
        /// their content from LoadContent and screens added later load it in AddScreen.
        /// </summary>
        bool m_is_initialized;

        private EvEngine m_engine;

        float m_fade_duration = 1.0f; // 1 seconds
        /// <summary>
        /// Counts down from m_fade_duration to zero; DrawFade draws only while it is positive.
        /// </summary>
        float m_fade_elapsed_time = 0.0f;

        public delegate void LoadExternalResources();
        /// <summary>
        /// Static, so the one callback is shared by every screen manager; LoadGlobalResources calls
        /// it after the engine's own resources.
        /// </summary>
        public static LoadExternalResources LoadExteralCB = null;

        internal EvEngine Engine { get { return m_engine; } }

        public EvFontManager FontManager
        {
            get { return (m_engine.FontManager); }
        }

        public bool IsLoading
        {
            get
            {
                if (m_screens_list == null || m_screens_list.Count <= 0) return (false);

                // Only the bottom screen is checked, so a loading screen placed above others does
                // not count.
                return (m_screens_list[0] is EvLoadingScreen);
            }
        }

        //
        //
        // Global resource manager
        //
        //
        public EvGlobalResourceManager GlobalResources
        {
            get
            {
                return (m_engine.GlobalResourceManager);
            }
        }





        internal SpriteBatch SpriteBatch
        {
            get
            {
                return (m_engine.SpriteBatch);
            }
        }






        //---------------------------------------------------------------------------
        public EvScreenManager(EvEngine an_engine)
            : base(an_engine.Game)
        {
            m_engine = an_engine;
        }

        //---------------------------------------------------------------------------
        public void AddScreen(EvGameScreen a_screen)
        {
            a_screen.ScreenManager = this;
            a_screen.IsExiting = false;

            // Initialize runs on every add, even before the manager is initialized.
            a_screen.Initialize();

            if (m_is_initialized)
            {
                a_screen.LoadContent();
            }

            m_screens_list.Add(a_screen);
        }

        //---------------------------------------------------------------------------
        public override void Draw(GameTime a_game_time)
        {
            foreach (EvGameScreen screen in m_screens_list)
            {
                if (screen.ScreenState == EvScreenState.Hidden)
                    continue;

                screen.Draw(a_game_time);
            }

            base.Draw(a_game_time);
        }

        //---------------------------------------------------------------------------
        public void DrawFade(GameTime a_game_time)
        {  
            if (m_fade_elapsed_time > 0)
            {
                // Alpha falls in step with the remaining time: with a 1 second fade and 0.5 s
                // left, 0.5 times 255 is 127.5, truncated to 127.
                byte alpha = (byte)((m_fade_elapsed_time/m_fade_duration)*255);
                BlackFade(alpha);

                // DrawFade must be called once per frame for the fade to run its course, since
                // only this line advances it.
                m_fade_elapsed_time -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
            }
        }

        //---------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        //---------------------------------------------------------------------------
        public void StartFadeTransitionScreen(float a_fade_duration )
        {
            // A duration of zero also sets the remaining time to zero, so no fade is drawn and
            // DrawFade never divides by it.
            m_fade_duration = a_fade_duration;
            m_fade_elapsed_time = m_fade_duration;
        }

        //---------------------------------------------------------------------------
        private void BlackFade(byte an_alpha)
        {
            Viewport view_port = GraphicsDevice.Viewport;

            Rectangle l_screen_rectangle;
            // The rectangle is in a 1280 by 720 space; the matrix below scales it to the game
            // size, for example by 1.5 on both axes at 1920 by 1080.
            l_screen_rectangle = new Rectangle(0, 0, 1280, 720);
            Color l_color = new Color(0,0,0,(int)an_alpha);
            m_engine.GlobalResourceManager.BlankTexture.RenderOnScreen(l_screen_rectangle, l_color, SpriteBlendMode.AlphaBlend);

                Matrix scaling_matrix = Matrix.CreateScale(new Vector3((float)m_engine.GameWidth / 1280.0f,
                                                                      (float)m_engine.GameHeight / 720.0f, 1.0f));                        
                m_engine.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, scaling_matrix);
                m_engine.SpriteBatch.Draw(m_engine.GlobalResourceManager.BlankTexture.XnaTexture, l_screen_rectangle, l_color);
            m_engine.SpriteBatch.End();
        }

        //---------------------------------------------------------------------------
        public void ExitGame()
        {
            Game.Exit();
        }

        //---------------------------------------------------------------------------
        public EvGameScreen[] GetScreens()
        {
            return m_screens_list.ToArray();
        }

        //---------------------------------------------------------------------------
        public override void Initialize()
        {
            base.Initialize();
            m_is_initialized = true;
        }

        //---------------------------------------------------------------------------
        protected override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = Game.Content;

            foreach (EvGameScreen screen in m_screens_list)
            {
                screen.LoadContent();
            }
        }

        //---------------------------------------------------------------------------
        internal void LoadGlobalResources()
        {
            m_engine.LoadGlobalResources();

            if (LoadExteralCB != null)
            {
                LoadExteralCB();
            }
      
        }

        //---------------------------------------------------------------------------
        public void RemoveScreen(EvGameScreen a_screen)
        {
            // Every gamepad's vibration is stopped on any removal, whichever screen is removed.
            EvGamePadsManager.StopAllVibrations();

            if (m_is_initialized)
            {
                 
                // Content is unloaded only once the manager is initialized, matching when
                // AddScreen loads it.
                a_screen.UnloadContent();
            }

            m_screens_list.Remove(a_screen);
            m_screens_to_update_list.Remove(a_screen);
        }

        //---------------------------------------------------------------------------
        protected override void UnloadContent()
        {
            foreach (EvGameScreen screen in m_screens_list)
            {
                screen.UnloadContent();
            }
            base.UnloadContent();
        }

        //---------------------------------------------------------------------------
        public override void Update(GameTime a_game_time)
        {
            m_screens_to_update_list.Clear();

            foreach (EvGameScreen screen in m_screens_list)
            {
                m_screens_to_update_list.Add(screen);
            }

            bool l_is_running_slowly = false;
            bool l_is_other_screen_has_focus = false;

            while (m_screens_to_update_list.Count > 0)
            {
                // Screens are taken from the top of the stack down, so the most recently added
                // screen is updated first.
                EvGameScreen screen = m_screens_to_update_list[m_screens_to_update_list.Count - 1];

                m_screens_to_update_list.RemoveAt(m_screens_to_update_list.Count - 1);
                // The flags are passed as they stand before this screen's own state is checked, so
                // the topmost screen that is on or transitioning on sees false for focus, and
                // every screen below it sees true.
                screen.Update(a_game_time, l_is_other_screen_has_focus, l_is_running_slowly);

                // Once a non-popup screen that is on or transitioning on has updated, every screen
                // below it gets l_is_running_slowly as true; a popup leaves the flag as it was.
                if (screen.ScreenState == EvScreenState.TransitionOn || screen.ScreenState == EvScreenState.Active)
                {
                    if (l_is_other_screen_has_focus == false)
                    {
                        // Input is skipped while the system guide is shown, but that screen still
                        // takes focus; a screen that left the list in its own Update gets none.
                        if (screen.ScreenState == EvScreenState.Active && (Guide.IsVisible == false) && m_screens_list.Contains(screen))
                        {// Update the gamepad
                            screen.UpdateInput(m_input_state);
                        }
                        l_is_other_screen_has_focus = true;
                    }

                    // If this is a popup screen, lets the one behind get some updates too.
                    if (screen.IsPopup == false)
                        l_is_running_slowly = true;
                }
            }

            base.Update(a_game_time);


        }

        //---------------------------------------------------------------------------
        private void TraceDebugScreens()
        {
            List<string> names = new List<string>();

            foreach (EvGameScreen screen in m_screens_list)
            {
                names.Add(screen.GetType().Name);
            }
        }
    }
}
