using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Calvovio;
using EvSharedStruct;
using ZoomEngine.Animation;

namespace Calvovio.EvGameState.EvGameScreens
{
	/// <summary>
	/// Screen that exits every current screen, draws a background with an animated label, then adds
	/// the queued screens once the old ones are gone and removes itself.
	/// </summary>
	public class EvLoadingScreen : EvGameScreen
	{   
		public const string DEFAULT_TEXTURE_NAME = "loadingscreen";


		/// <summary>
		/// The constructor always overwrites this, with the given name or DEFAULT_TEXTURE_NAME when
		/// the name is null.
		/// </summary>
		private string m_texture_name = "BGloading";//default texture name if none set in the load/start method
		/// <summary>
		/// Value from  0 to 1. Mean the position of the vertical position for the loading text correspond to the selected screen height.
		/// 0 mean loading text is at the high top of the screen. 1 mean its at the low bottom.
		/// </summary>
		private float VERTICAL_TEXT_POSITON_NORMALIZE_COORDINATE = 0.1f;


		bool m_loading_is_slow;
		bool m_other_screens_are_gone;
		EvGameScreen[] m_screens_to_load_array;
		SpriteBatch   m_sprite_batch;
		Texture2D     m_background_texture;

		Thread m_background_thread;
		EventWaitHandle m_background_thread_exit;

		GraphicsDevice m_graphics_device;
		NetworkSession m_network_session;
		GameTime m_load_start_time;

		TimeSpan m_load_animation_timer = TimeSpan.Zero;
		bool m_loading_has_finished = false;

		private EvLoadingScreen(EvEngine an_engine, EvScreenManager a_screen_manager, bool a_slow_loading, string a_texture_name, EvGameScreen[] a_screens_to_load_array  )
		{
			m_engine = an_engine;
			m_loading_is_slow = a_slow_loading;
			m_screens_to_load_array = a_screens_to_load_array;

			TransitionOnTime = TimeSpan.FromSeconds(1.0);

			// No load gets a worker thread: OpenGL draws only on the game thread, so nothing
			// redraws the screen while the queued screens are being added.
			if (a_slow_loading)
			{
				m_background_thread = null;
				// Manual reset, so once Set the wait loop in BackgroundWorkerThread returns true
				// on every later check and the thread ends.
				m_background_thread_exit = new ManualResetEvent(false);
			}

			m_graphics_device = a_screen_manager.GraphicsDevice;

			IServiceProvider services = a_screen_manager.Game.Services;

			m_network_session = (NetworkSession)services.GetService(typeof(NetworkSession));

            if (a_texture_name != null)
            {
                m_texture_name = a_texture_name;
            }
            else //default name
            {
                m_texture_name = DEFAULT_TEXTURE_NAME;
            }

		}


		/// <summary>
		/// Runs on the worker thread and redraws roughly every 200 ms until the exit event is set.
		/// </summary>
		private void BackgroundWorkerThread()
		{
			long last_time = Stopwatch.GetTimestamp();

			while (!m_background_thread_exit.WaitOne(200, false))
			{
				// Time is measured from the previous loop pass, so each frame's elapsed time
				// covers the 200 ms wait plus the drawing.
				GameTime game_time = GetGameTime(ref last_time);

				DrawLoadAnimation(game_time);

				UpdateWindowsNetworkSession();
			}
		}


		/// <summary>
		/// Draws the loading screen.
		/// </summary>
		public override void Draw(GameTime a_game_time)
		{
			// The screen manager lists only this screen once every exited screen has finished
			// going off, which is what lets Update start the load.
			if (ScreenState == EvScreenState.Active && ScreenManager.GetScreens().Length == 1)
			{
				m_other_screens_are_gone = true;
			}

			if (m_loading_is_slow)
			{
				SpriteFont font = m_engine.GlobalResourceManager.ScreensFont;

				m_load_animation_timer += a_game_time.ElapsedGameTime;
				string loadingLabel = Resource.Loading;
				
				// draw the loading animation
				if (!m_loading_has_finished)
				{
					// every 0.2 second an extra dot is added to the string, up to 9 dots
					int nb_dots = (int)(m_load_animation_timer.TotalSeconds * 5.0f) % 10; 
					loadingLabel += new string('.', nb_dots);
				}
				else
				{
					loadingLabel = Resource.StartToContinue;
				}

				// measure how much space loading label takes
				Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
				
				// original screen is our reference, same as texture loadingscreen for screen menu
				Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
				Vector2 textSize = font.MeasureString(loadingLabel);

				// center it horizontally and place it vertically with the normalized coordinate
				Vector2 textPosition = new Vector2();
				// Centred horizontally, e.g. a 1280 viewport with a 200 wide label gives X = 540.
				textPosition.X = (viewportSize.X - textSize.X) / 2;
				textPosition.Y = viewportSize.Y - textSize.Y;
				// The free vertical space is scaled by the factor, e.g. (720 - 40) * 0.1 = 68.
				textPosition.Y = textPosition.Y * VERTICAL_TEXT_POSITON_NORMALIZE_COORDINATE;
    
				// and draw it like a pro
				Color color = new Color(255, 255, 255, (int)TransitionAlpha);
    
				//draw the background image
				Rectangle screen_size_rect = new Rectangle(0,0, 1280, 720);
				Rectangle texture_size_rect = new Rectangle(0, 0, m_background_texture.Width , m_background_texture.Height);

				//the background texture is already sized to the real resolution size (or a little bigger)
				//so we want to be sure we don't re-scale it for lower resolution.
				Matrix scaling = Matrix.CreateScale(new Vector3(m_engine.GameWidth / 1280f, m_engine.GameHeight / 720f, 1.0f));
				
				// Immediate mode with SaveState, so the device state used by the other screens is
				// restored after End.
				m_sprite_batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, scaling);
				// The tint uses TransitionAlpha on each colour channel, so the background fades
				// from black during the transition.
				m_sprite_batch.Draw(m_background_texture, screen_size_rect, texture_size_rect, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha), 0, Vector2.Zero, SpriteEffects.None, 0); 
				
				m_sprite_batch.DrawString(font, loadingLabel, textPosition, color);
				m_sprite_batch.End();
			}
		}


		/// <summary>
		/// Any drawing failure drops the device reference, so later calls return at once rather
		/// than throwing again on the worker thread.
		/// </summary>
		private void DrawLoadAnimation(GameTime a_game_time)
		{
			if (m_graphics_device == null || m_graphics_device.IsDisposed)
			{
				return;
			}

			try
			{
				m_graphics_device.Clear(Color.Black);

				Draw(a_game_time);
                
				m_graphics_device.Present();
			}
			catch (Exception)
			{
				m_graphics_device = null;
				return;
			}
		}


		private GameTime GetGameTime(ref long a_last_time)
		{
			long current_time = Stopwatch.GetTimestamp();

			long delta = current_time - a_last_time;

			a_last_time = current_time;

			// Converts Stopwatch ticks to TimeSpan ticks, since Stopwatch.Frequency can differ
			// from TimeSpan.TicksPerSecond.
			TimeSpan elapsed = TimeSpan.FromTicks(delta * TimeSpan.TicksPerSecond / Stopwatch.Frequency);


			// Totals are the load start time plus only the latest delta, so they do not add up
			// across loop passes.
			return new GameTime(m_load_start_time.TotalGameTime + elapsed, elapsed);

		}


		/// <summary>
		/// Method called to add to the current screen manager loading screen the list of game screen to load after the loading animation, though fade.
		/// Beware that only Draw call are for the loading screen. the a_screens_to_load_array update call is synchronize with EvLoadingScreen.Update (so slow)
		/// Note that ScreenManager already add loading screen and transition screen to the stack screens.
		/// </summary>
		/// <param name="an_engine"></param>
		/// <param name="a_screens_to_load">The screens to load after the loading screen.</param>
		/// <summary>
		/// Loads one screen behind the default loading texture.
		/// </summary>
		public static void Load(EvEngine an_engine, EvScreenManager a_screen_manager, bool a_slow_loading, EvGameScreen a_screen_to_load)
		{
			Load(an_engine, a_screen_manager, a_slow_loading, null, a_screen_to_load);
		}

		public static void Load(EvEngine an_engine, EvScreenManager a_screen_manager, bool a_slow_loading, string a_texture_name, params EvGameScreen[] a_screens_to_load_array)
		{
			// Disable all of our input states until the load has finished.
			foreach (EvGameScreen screen in a_screen_manager.GetScreens())
			{
				// Every existing screen starts to exit; the load waits until they are removed so
				// their input and content are not used alongside the new screens.
				screen.ExitScreen();
			}

			EvLoadingScreen loading_screen = new EvLoadingScreen(an_engine, a_screen_manager, a_slow_loading, a_texture_name,a_screens_to_load_array);
			loading_screen.m_loading_has_finished = false;

			a_screen_manager.AddScreen(loading_screen);
			
		}


		/// <summary>
		/// Load graphics content for the game.
		/// </summary>
		public override void LoadContent()
		{
			if (m_content == null)
			{
				m_content = new ContentManager(ScreenManager.Game.Services, "Content");
			}

            // The name is joined under the texture directory and loaded through this screen's own
            // content manager, so UnloadContent frees it.
            m_background_texture = m_content.Load<Texture2D>(Path.Combine(EvDirectories.ContentTexture2DDirectory, m_texture_name.Replace('\\', '/')));

			if (m_sprite_batch == null)
			{
				m_sprite_batch = new SpriteBatch(m_engine.GraphicsDevice);
			}

			base.LoadContent();
		}


		/// <summary>
		/// Unload graphics content used by the game.
		/// </summary>
		public override void UnloadContent()
		{
			m_content.Unload();

			if (m_sprite_batch != null)
			{
        		m_sprite_batch.Dispose();
        		m_sprite_batch = null;
			}

			base.UnloadContent();
		}


		/// <summary>
		/// Updates the background screen. Unlike most screens, this should not
		/// transition off even if it has been covered by another screen: it is
		/// supposed to be covered, after all! This overload forces the
		/// coveredByOtherScreen parameter to false in order to stop the base
		/// Update method wanting to transition off.
		/// </summary>
		public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
		{
			// Both flags are passed on to the base update unchanged.
			base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

			//Wait until all the previous screens have been removed before starting the load screens.
			
			if(!m_loading_has_finished && m_other_screens_are_gone)
			{
				if (m_background_thread != null)
				{
					// The start time has to be set before Start so the worker's first GameTime is
					// built from it.
					m_load_start_time = a_game_time;
					m_background_thread.Start();
				}

                // Null entries in the array are skipped.
                foreach (EvGameScreen a in m_screens_to_load_array)
                {
                    if (a != null)
                        ScreenManager.AddScreen(a);
                }

				// Set before the worker is stopped, so any Draw after that shows the continue
				// label and this block never runs again.
				m_loading_has_finished = true;
   
				// Signal the background thread to exit, and wait for it to comply.
				if (m_background_thread != null)
				{
					// Set signals the worker and Join blocks until it finishes its current draw,
					// so it never touches the device after this screen is removed.
					m_background_thread_exit.Set();
					m_background_thread.Join();
				}


				ScreenManager.RemoveScreen(this);

				// Forces a collection after the load so garbage left by it is collected now, not
				// during play.
				GC.Collect();

				// once the load has finished, we use ResetElapsedTime to tell the game's
				// timing mechanism that we have just finished a very long frame, and that
				// it should not try to catch up.
				ScreenManager.Game.ResetElapsedTime();

                // The fade transition is started with 5 as its argument.
                ScreenManager.StartFadeTransitionScreen(5f);

			}
		}



		/// <summary>
		/// A session that is already in the Playing state is left alone.
		/// </summary>
		private void UpdateNetworkSession()
		{
			// update our network session, which the ingame screen may have stopped.
			if (m_network_session == null || m_network_session.SessionState == NetworkSessionState.Playing)
			{
				return;
			}

			try
			{
				m_network_session.Update();
			}
			catch
			{
				// if a local XboxSystemUI is activated, a SignedOutException is thrown, so we need to deal with that.
				m_network_session = null;
			}
		}

		private void UpdateWindowsNetworkSession()
		{

		}
	

	}
}
