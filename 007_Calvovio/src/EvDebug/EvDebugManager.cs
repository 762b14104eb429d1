/*
 * Holds the shared font, blank texture and SpriteBatch used by the debug tools, and passes the
 * game's initialise, update and draw calls on to the debug console, options and on-screen text.
 * Initialise must run once before Update or Draw, because the internal properties return null
 * until it has loaded the content.
 */
using System.IO;
using Calvovio.EvDebug;
using Calvovio.EvGraphics;
using Calvovio.EvInput;
using Calvovio.EvPhysics;
using Calvovio.EvResource;
using EvSharedStruct;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Calvovio.EvDebug
{
    public static class EvDebugManager
    {
        private static SpriteFont s_font = null;
        private static SpriteBatch s_spriteBatch = null;
        private static Texture2D s_texture = null;

        /// <summary>
        /// Loads the console font and the blank texture from the engine's content folders. It then
        /// sets up the command console before the options, because the options' Initialize
        /// registers SetOption, GetOption and ListOptions with it.
        /// </summary>
        public static void Initialise(ContentManager content, GraphicsDevice device, EvEngine an_engine)
        {
            s_font = content.Load<SpriteFont>(Path.Combine(EvDirectories.ContentFontDirectory, "console"));
            s_spriteBatch = new SpriteBatch(device);
            s_texture = content.Load<Texture2D>(Path.Combine(EvDirectories.ContentTexture2DDirectory, "blank"));
            EvDebugCommand.Initialize(an_engine);
            EvDebugOptions.Initialize(an_engine);
            EvDebugText.Initialise(device);
        }

        public static void Update(GameTime a_game_time)
        {
            EvDebugCommand.Update(a_game_time);
        }

        /// <summary>
        /// PreDraw runs before the console Draw with the same width and height, and the debug text
        /// is drawn last with the caller's render matrix.
        /// </summary>
        public static void Draw(GraphicsDevice device, Matrix renderMatrix, float width, float height)
        {
            EvDebugCommand.PreDraw(width, height);
            EvDebugCommand.Draw(width, height);
            EvDebugText.Draw(renderMatrix, width, height);
        }

        public static void Shutdown()
        {
        }

        internal static SpriteFont SpriteFont
        {
            get
            {
                return s_font;
            }
        }

        internal static Texture2D Texture2D
        {
            get
            {
                return s_texture;
            }
        }

        internal static SpriteBatch SpriteBatch
        {
            get
            {
                return s_spriteBatch;
            }
        }
    }
}
