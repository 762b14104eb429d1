using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Calvovio.EvGraphics;
using Calvovio.EvInput;

namespace Calvovio.EvGameState.EvGameScreens
{
    /// <summary>
    /// The background screen sits behind all the other menu screens.
    /// It draws a background image that remains fixed in place regardless
    /// of whatever transitions the screens on top of it may be doing.
    /// </summary>
    public class EvBackgroundScreen : EvGameScreen
    {
        protected EvTexture m_background_texture;

        private string m_texture_name;

        public EvBackgroundScreen(string a_texture_name)
        {
            TransitionOnTime = System.TimeSpan.FromSeconds(1.0);
            TransitionOffTime = System.TimeSpan.FromSeconds(1.0);
            m_texture_name = a_texture_name;
        }

        // Create our background texture.

        public override void Initialize()
        {
            // ScreenManager is assigned only after construction, so the texture is created here
            // rather than in the constructor.
            m_background_texture = new EvTexture(m_texture_name, ScreenManager);

            base.Initialize();
        }

        public override void LoadContent()
        {
            // Make sure our content manager exists.

            if (m_content == null)
            {
                // Each background screen owns its ContentManager, so UnloadContent releases only
                // what this screen loaded.
                m_content = new ContentManager(ScreenManager.Game.Services,
                    EvSharedStruct.EvDirectories.ContentDirectory);
            }

            m_background_texture.Load(m_content);
        }

        public override void Update(GameTime a_game_time,
            bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Always passes false for covered, so the background never transitions off while other
            // screens sit on top of it.
            base.Update(a_game_time, an_other_screen_has_focus, false);
        }
        
        public override void UnloadContent()
        {
            // Expects LoadContent to have run first, since m_content is created there.
            m_content.Unload();

            base.UnloadContent();
        }


        public override void Draw(GameTime a_game_time)
        {
            m_background_texture.RenderOnScreen(Point.Zero);

            base.Draw(a_game_time);
        }

    }
}
