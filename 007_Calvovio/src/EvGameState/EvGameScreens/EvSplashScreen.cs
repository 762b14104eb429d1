/*
 * Shows a splash image with a pulsing status line, then drives the start-up sequence from Update
 * in three stages. After about a second of updates it loads the global resources on the update
 * thread, then waits for Start on a pad (or Enter) to pick the default player. Once a signed-in
 * gamer is picked, or the player accepts the no-save message box, it calls the engine's
 * load-player-data delegate once and polls the static PlayerSavesLoaded flag. When that flag is
 * true it hands every screen queued through AddPendingScreen to the screen manager and exits. The
 * queue is static, so screens can be queued before the splash exists, and UnloadContent empties
 * it.
 */
using System;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Calvovio.EvInput;
using Calvovio.EvGraphics;

namespace Calvovio.EvGameState.EvGameScreens
{
    public class EvSplashScreen : EvGameScreen
    {
        #region Constants
        /// <summary>
        /// Seconds of summed elapsed game time before the blocking resource load starts, so the
        /// splash and loading text are drawn for a few frames first.
        /// </summary>
        const float TIME_TO_WAIT = 1.0f;
        /// <summary>
        /// Scales the space left below the text: with a 720-pixel viewport and 40-pixel text, the
        /// top is (720 - 40) * 0.61 = 414.8.
        /// </summary>
        const float VERTICAL_TEXT_POSITON_NORMALIZE_COORDINATE = 0.61f;
        #endregion

        /// <summary>
        /// Asset name, joined with the texture directory in LoadContent.
        /// </summary>
        string m_texture_name = "splashscreen0";
        Texture2D m_background_texture;

        /// <summary>
        /// Holds seconds, not frames; Update adds each frame's elapsed seconds until it reaches
        /// TIME_TO_WAIT.
        /// </summary>
        float m_frame_counter = 0;

        // resource loading thread
        Thread m_background_thread;
        EventWaitHandle m_background_thread_exit;
        GameTime m_load_start_time;


        const string FONT_NAME = "font02";

        /// <summary>
        /// Advanced only in Draw and never reset, it drives both the dot animation and the blinking
        /// prompt.
        /// </summary>
        TimeSpan m_load_animation_timer;

        /// <summary>
        /// Graphical resources.
        /// </summary>
        SpriteFont m_sprite_font;

        GraphicsDevice m_graphics_device = null;
        /// <summary>
        /// Set once, after LoadGlobalResources returns; it moves Update from the loading stage to
        /// the waiting-for-Start stage.
        /// </summary>
        bool m_resources_loaded = false;
        /// <summary>
        /// True once a player is accepted, either a signed-in gamer or a player who accepted
        /// continuing without saves.
        /// </summary>
        bool m_can_start_now = false;
        /// <summary>
        /// Passed to the load-player-data delegate; only OnContinueWithoutSave sets it.
        /// </summary>
        bool m_do_not_save = false;
        /// <summary>
        /// Guards the delegate so it runs once, even though Update polls PlayerSavesLoaded for many
        /// frames afterwards.
        /// </summary>
        bool m_delegate_called = false;

        // <indique si la sauvegarde est totalement finie

        private static bool s_player_saves_loaded = false;

        /// <summary>
        /// Shared by all instances; entries are added to the screen manager in insertion order once
        /// saves are loaded.
        /// </summary>
        static List<EvGameScreen> m_screens_list =
            new List<EvGameScreen>();


        /// <summary>
        /// The engine is kept because Update adds the no-save message box through
        /// m_engine.ScreenManager.
        /// </summary>
        public EvSplashScreen(EvEngine an_engine)
            : base()
        {
            m_engine = an_engine;
        }


        public override void LoadContent()
        {
            if (m_content == null)
            {
                // Created only when missing, so a repeated LoadContent reuses the same manager
                // rooted at "Content".
                m_content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            m_background_texture = m_content.Load<Texture2D>(
                Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, m_texture_name));

            m_sprite_font = m_content.Load<SpriteFont>(Path.Combine(EvSharedStruct.EvDirectories.ContentFontDirectory, FONT_NAME));

            // No worker thread redraws the splash while the resources load: OpenGL draws only on
            // the game thread, so the load runs there between two ordinary frames.
            m_background_thread = null;
            m_background_thread_exit = new ManualResetEvent(false);
        }


        /// <summary>
        /// Static so other code can report that saves are ready; Update sets it itself when no load
        /// delegate is registered.
        /// </summary>
        public static bool PlayerSavesLoaded
        {
            get { return s_player_saves_loaded; }
            set { s_player_saves_loaded = value; }
        }


        public override void Draw(GameTime a_game_time)
        {
            // Center the text in the viewport.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            // TransitionAlpha is 255 at position 0 and 0 at position 1, so used as a gray tint it
            // fades the background in from black.
            byte screenLevel = TransitionAlpha;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Rectangle destination = new Rectangle(0, 0, viewport.Width, viewport.Height);
            Rectangle source = new Rectangle(0, 0, m_background_texture.Width, m_background_texture.Height);

            // Because Draw advances the timer, the animations follow the elapsed time of draw
            // calls, not of updates.
            m_load_animation_timer += a_game_time.ElapsedGameTime;

            string msg = Resource.Loading;
            float intensity = 1.0f;
            if (!m_resources_loaded)
            {
                // draw "loading...."
                int count = (int)(m_load_animation_timer.TotalSeconds * 5.0) % 10;
                // count = floor(t * 5) mod 10, so a dot is added every 0.2 s and wraps after nine;
                // at t = 2.3 s that is 11 mod 10 = 1 dot.
                msg += new string('.', count);
            }
            else
            {
                // draw "Appuyez sur un bouton pour commencer"
                intensity = (float)Math.Sin(m_load_animation_timer.TotalSeconds * 10.0);
                // sin(10t) + 1 ranges from 0 to 2, and the clamp caps it at 1. The prompt is
                // therefore fully lit for half of each period (about 0.63 s) and dips toward 0 in
                // the other half.
                intensity += 1.0f;
                if (intensity > 1.0f) intensity = 1.0f;
                msg = Resource.StartToContinue;
            }

            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = m_sprite_font.MeasureString(msg);

            Vector2 textPosition;
            textPosition.X = (viewportSize.X - textSize.X) / 2;
            textPosition.Y = viewportSize.Y - textSize.Y;
            textPosition.Y = textPosition.Y * VERTICAL_TEXT_POSITON_NORMALIZE_COORDINATE;

            // Red stays at 255 while green and blue scale with intensity, so the text shifts from
            // yellow toward red as it dims; alpha follows the transition.
            Color col = new Color(255, (byte)(255 * intensity), (byte)(5 * intensity), (int)TransitionAlpha);

            // Draw the background and the text on it.
            spriteBatch.Begin();

            // Stretches the whole texture to the full viewport, tinted by the transition gray
            // level.
            spriteBatch.Draw(m_background_texture, destination, source,
                             new Color(screenLevel, screenLevel, screenLevel));

            spriteBatch.DrawString(m_sprite_font, msg, textPosition, col, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);


            spriteBatch.End();
        }

        public override void UnloadContent()
        {
            m_content.Unload();
            // Emptying the static queue here means screens queued before a reload of this screen
            // are dropped.
            m_screens_list.Clear();
            base.UnloadContent();
        }

        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Refreshed every update so the cached device matches the screen manager's current
            // one.
            m_graphics_device = this.ScreenManager.GraphicsDevice;
            // Runs first so the transition position and state are advanced before any loading or
            // input step in this frame.
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

            
                if (!m_resources_loaded)
                {
                    m_frame_counter += (float)a_game_time.ElapsedGameTime.TotalSeconds;
                    // The frame that reaches this point blocks inside LoadGlobalResources, so the
                    // last drawn frame, with its loading text, stays visible meanwhile.
                    if (m_frame_counter >= TIME_TO_WAIT)
                    {
                        // Démarre le thread de chargement des shaders
                        // Start the loading thread
                        if (m_background_thread != null)
                        {
                            m_load_start_time = a_game_time;
                            m_background_thread.Start();
                        }
                        // Runs on the update thread and blocks it; the loading text stays on
                        // screen until the next frame.
                        this.ScreenManager.LoadGlobalResources();
                        if (m_background_thread != null)
                        {
                            m_background_thread_exit.Set();
                            m_background_thread.Join();
                        }
                        // Only reached after the load returns; input is examined from the next
                        // update on.
                        m_resources_loaded = true;
                    }
                }
                else
                {
                    // Si les shaders sont chargés
                    //  el toutes les autres resources aussi
                    // Attend "start" ou une touche clavier pour passer au screen suivant
                    if (m_can_start_now)
                    {
                        // continue
                        if (PlayerSavesLoaded)
                        {
                            // continue
                            for (int i = 0; i < m_screens_list.Count; ++i)
                            {
                                // Added in queue order, so the last queued screen ends up on top.
                                ScreenManager.AddScreen(m_screens_list[i]);
                            }

                            // The splash never sets TransitionOffTime, which stays at zero, so
                            // ExitScreen removes it at once; the return skips the rest of this
                            // update.
                            ExitScreen();

                            return;
                        }
                        else
                        {
                            if (!m_delegate_called)
                            {
                                // Flagged before the call so the delegate is not invoked again
                                // even if it shows UI and PlayerSavesLoaded stays false for a
                                // while.
                                m_delegate_called = true;
                                // Appelle la fenêtre de sauvegarde :
                                // engine prend cette sauvegarde en charge
                                if (EvEngine.m_load_player_data_delagate != null)
                                    EvEngine.m_load_player_data_delagate(m_do_not_save);
                                else
                                    PlayerSavesLoaded = true;
                            }
                        }
                    }
                    else if (EvGamePadsManager.GetGamePad(PlayerIndex.One).StartJustPressed || EvKeyboard.IsJustPressed(Keys.Enter))
                    {
                        // Pads are checked from One to Four, and the first one whose Start was
                        // just pressed becomes the default player; Enter on the keyboard counts
                        // as the first pad's Start.
                        EvEngine.DefaultPlayerIndex = PlayerIndex.One;

                        // A signed-in gamer at the chosen index is required; otherwise the
                        // CantSave box is shown, and accepting it routes to OnContinueWithoutSave.
                        if (Gamer.SignedInGamers.Count > 0 && Gamer.SignedInGamers[EvEngine.DefaultPlayerIndex] != null)
                        {
                                m_can_start_now = true;
                                return;
                        }
                        else
                        {
                            EvMsgBox msgBox = new EvMsgBox(Resource.CantSave);
                            m_engine.ScreenManager.AddScreen(msgBox);
                            msgBox.m_accepted_event += this.OnContinueWithoutSave;
                        }
                    }
                    else if (EvGamePadsManager.GetGamePad(PlayerIndex.Two).StartJustPressed)
                    {
                        EvEngine.DefaultPlayerIndex = PlayerIndex.Two;

                        if (Gamer.SignedInGamers.Count > 0 && Gamer.SignedInGamers[EvEngine.DefaultPlayerIndex] != null)
                        {
                                m_can_start_now = true;
                                return;
                        }
                        else
                        {
                            EvMsgBox msgBox = new EvMsgBox(Resource.CantSave);
                            m_engine.ScreenManager.AddScreen(msgBox);
                            msgBox.m_accepted_event += this.OnContinueWithoutSave;
                        }
                    }
                    else if (EvGamePadsManager.GetGamePad(PlayerIndex.Three).StartJustPressed)
                    {
                        EvEngine.DefaultPlayerIndex = PlayerIndex.Three;

                        if (Gamer.SignedInGamers.Count > 0 && Gamer.SignedInGamers[EvEngine.DefaultPlayerIndex] != null)
                        {
                                m_can_start_now = true;
                                return;
                        }
                        else
                        {
                            EvMsgBox msgBox = new EvMsgBox(Resource.CantSave);
                            m_engine.ScreenManager.AddScreen(msgBox);
                            msgBox.m_accepted_event += this.OnContinueWithoutSave;
                        }
                    }
                    else if (EvGamePadsManager.GetGamePad(PlayerIndex.Four).StartJustPressed)
                    {
                        EvEngine.DefaultPlayerIndex = PlayerIndex.Four;

                        if (Gamer.SignedInGamers.Count > 0 && Gamer.SignedInGamers[EvEngine.DefaultPlayerIndex] != null)
                        {
                                m_can_start_now = true;
                                return;
                        }
                        else
                        {
                            EvMsgBox msgBox = new EvMsgBox(Resource.CantSave);
                            m_engine.ScreenManager.AddScreen(msgBox);
                            msgBox.m_accepted_event += this.OnContinueWithoutSave;
                        }
                    }
                }
           
        }


        /// <summary>
        /// Called by other code to queue screens that appear only after the splash has finished and
        /// saves are loaded.
        /// </summary>
        static internal void AddPendingScreen(EvGameScreen a_screen)
        {
            m_screens_list.Add(a_screen);
        }

        /// <summary>
        /// Background thread worker.
        /// </summary>
        private void BackgroundWorkerThread()
        {
            long last_time = Stopwatch.GetTimestamp();

            while (!m_background_thread_exit.WaitOne(200, false))
            {
                GameTime gt = GetGameTime(ref last_time);

                DrawLoadAnimation(gt);
            }
        }

        private GameTime GetGameTime(ref long an_last_time)
        {
            long cur_time = Stopwatch.GetTimestamp();
            long delta = cur_time - an_last_time;
            an_last_time = cur_time;

            TimeSpan deltaTimeSpan = TimeSpan.FromTicks(delta * TimeSpan.TicksPerSecond / Stopwatch.Frequency);
            return new GameTime(m_load_start_time.TotalGameTime + deltaTimeSpan, deltaTimeSpan);
        }

        /// <summary>
        /// Draws the LoadAnimation.
        /// </summary>
        private void DrawLoadAnimation(GameTime a_game_time)
        {
            if (m_graphics_device == null)
                return;

            if (m_graphics_device.IsDisposed)
                return;

            try
            {
                m_graphics_device.Clear(Color.Black);
                Draw(a_game_time);
                m_graphics_device.Present();
            }
            catch (Exception)
            {
                m_graphics_device = null;
            }
        }

        /// <summary>
        /// Accepting the CantSave box makes the next update take the delegate branch, with a true
        /// do-not-save argument.
        /// </summary>
        public void OnContinueWithoutSave(object a_sender, EventArgs an_event_args)
        {
            m_can_start_now = true;
            m_do_not_save = true;
        }
    }
}
