/*
 * Draws the space game's heads-up display: life, rocket and speed progress bars, a reticle centred
 * on a 1280x720 layout and the rocket count as text. The constructor creates each element from a
 * texture name, and Load must load their content before Draw runs. Other code updates the bars
 * through their properties and sets the numbers through the write-only Kills and RocketsNumber.
 * Draw places everything at fixed pixel rectangles; the bars go straight to RenderOnScreen, and
 * the reticle is queued with the sprite manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Calvovio.EvInput;
using Calvovio.EvGraphics;

namespace Calvovio.EvGraphics.Ev2DItems
{
    public class SpaceGameHUD
    {

        private EvEngine m_engine;


        private EvProgressBar m_life_bar;
        private EvProgressBar m_rocket_bar;
        private EvProgressBar m_speed_bar;
        private int m_kills;
        private EvTexture m_sight;
        private int m_rockets_number;

        public EvProgressBar LifeBar
        {
            get { return m_life_bar; }
        }

        public EvProgressBar RocketBar
        {
            get { return m_rocket_bar; }
        }
        
        public EvProgressBar SpeedBar
        {
            get { return m_speed_bar; }
        }

        public int Kills
        {
            set { m_kills = value; }
        }

        public int RocketsNumber
        {
            set { m_rockets_number = value; }
        }

        public SpaceGameHUD(EvEngine an_engine)
        {
            m_engine = an_engine;           

            m_life_bar = new EvProgressBar("HudBarFull", an_engine.ScreenManager);
            m_rocket_bar = new EvProgressBar("HudBarHalf", an_engine.ScreenManager);
            m_speed_bar = new EvProgressBar("HudBarHalf",an_engine.ScreenManager);
            m_sight = new EvTexture("reticul", m_engine.ScreenManager);

            // The speed bar starts empty, and the rocket bar fills in the reverse direction.
            m_speed_bar.ProgressStatus = 0.0f;
            m_rocket_bar.Direction = EvProgressBar.EvProgressBarDirection.Reverse;
            

        }
        public void Load()
        {
            m_life_bar.Load(m_engine.Game.Content);
            m_rocket_bar.Load(m_engine.Game.Content);
            m_speed_bar.Load(m_engine.Game.Content);
            m_sight.Load(m_engine.Game.Content);

        }

        public void Draw(GameTime a_game_time)
        {         
            // The rocket and speed bars share one rectangle, so the red speed bar is drawn over
            // the gray rocket bar.
            m_life_bar.RenderOnScreen(new Rectangle(384, 472, 43, 198),
                                            new Color(Color.Green, 1.0f), SpriteBlendMode.None);

            m_rocket_bar.RenderOnScreen(new Rectangle(896, 374, 65, 98),
                                        new Color(Color.Gray, 1.0f), SpriteBlendMode.None);
            m_speed_bar.RenderOnScreen(new Rectangle(896, 374, 65, 98),
                                        new Color(Color.Red, 1.0f), SpriteBlendMode.None);

          
       

            // Centres the reticle on (640,360); for example, a 64x64 texture gets the rectangle
            // (608,328,64,64).
            m_engine.SpriteManager.AddSpriteToRender(m_sight, 
                new Rectangle(640 - m_sight.TextureRectangle.Width / 2, 360  - m_sight.TextureRectangle.Height / 2,
                m_sight.TextureRectangle.Width, m_sight.TextureRectangle.Height));

            // The rocket count is drawn beside the shared rocket and speed bar rectangle.
            m_engine.FontManager.DrawString(m_rockets_number.ToString(), new Vector2(940,388), 1, 0.4f);
         
        }

    }
}
