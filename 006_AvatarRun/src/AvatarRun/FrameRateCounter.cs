/*
 * Shows the frame rate: Draw counts frames and prints the latest rate as shadowed text, while
 * Update turns that count into frames per second every quarter second. LoadContent must run before
 * Draw, which needs its sprite batch and font.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarRun
{
	public class FrameRateCounter : DrawableGameComponent
	{
		private ContentManager content;
		private SpriteBatch spriteBatch;
		private SpriteFont spriteFont;

		private int frameRate = 0;
		private int frameCounter = 0;
		private TimeSpan elapsedTime = TimeSpan.Zero;

		public FrameRateCounter(Game game)
			: base(game)
		{
			content = game.Content;
		}

		public void LoadContent()
		{
			spriteBatch = new SpriteBatch(Game.GraphicsDevice);

			spriteFont = content.Load<SpriteFont>("hudFont");
		}

		public override void Update(GameTime gameTime)
		{
			if (gameTime == null)
				return;

			elapsedTime += gameTime.ElapsedGameTime;

			if (elapsedTime > TimeSpan.FromSeconds(1.0/4))
			{
				// Subtracting the quarter second instead of zeroing keeps any leftover time for
				// the next window.
				elapsedTime -= TimeSpan.FromSeconds(1.0/4);
				// A quarter-second count times four gives frames per second; for example, 15
				// frames gives 60 fps.
				frameRate = frameCounter * 4;
				frameCounter = 0;
			}
		}

		public override void Draw(GameTime gameTime)
		{
			if (gameTime == null)
				return;

			frameCounter++;

			String fps = string.Format("fps: {0}", frameRate);

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

			// The black copy sits a couple of pixels behind the white one as a drop shadow.
			spriteBatch.DrawString(spriteFont, fps, new Vector2(66, 33), Color.Black);
			spriteBatch.DrawString(spriteFont, fps, new Vector2(64, 32), Color.White);

			spriteBatch.End();
		}
	}
}
