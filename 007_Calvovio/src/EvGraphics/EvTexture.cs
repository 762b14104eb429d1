using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Calvovio.EvGraphics
{
    /// <summary>
    /// Wraps an XNA texture, either given directly or loaded later by file name. Drawing is only
    /// queued through the engine's sprite manager.
    /// </summary>
    public class EvTexture
    {
		protected Texture2D m_xna_texture;
		private string m_file_name = "";
        protected EvEngine m_engine;
		public Texture2D XnaTexture { get { return m_xna_texture; } }
		/// <summary>
		/// With the file-name constructor the texture is null until Load runs, so this and
		/// RenderOnScreen(Point) need Load first.
		/// </summary>
		public Rectangle TextureRectangle { get { return new Rectangle(0, 0, m_xna_texture.Width, m_xna_texture.Height); } }

		public EvTexture(string a_file_name, Calvovio.EvGameState.EvScreenManager a_screen_manager)
		{
			if (string.IsNullOrEmpty(a_file_name))
				throw new System.ArgumentNullException("a_file_name", "Unable to create texture without valid filename");
			if(a_screen_manager == null)
				throw new System.ArgumentNullException("an_engine", "Unable to create texture without a valid screen manager");
			
			// Only the name is kept here; the texture itself comes from Load.
			m_file_name = a_file_name;
            m_engine = a_screen_manager.Engine;
		}
        public EvTexture(Texture2D a_texture, Calvovio.EvGameState.EvScreenManager a_screen_manager)
        {
            if (a_texture == null)
                throw new System.ArgumentNullException("a_texture", "Unable to create texture without valid texture");
			if(a_screen_manager == null)
				throw new System.ArgumentNullException("an_engine", "Unable to create texture without a valid screen manager");
			
            m_engine = a_screen_manager.Engine;
			
            m_xna_texture = a_texture;
        }

		public void Load(ContentManager a_content_manager)
		{
			// The file name is resolved under the shared Texture2D content directory.
			// Names such as "flags\\flag_USA" use '\\', which is no separator on Linux.
			string texture_to_load = Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, m_file_name.Replace('\\', '/'));
			if (a_content_manager == null)
				throw new System.ArgumentNullException("a_content_manager", "Unable to create texture without a valid content manager");
			
			// ContentManager caches assets by name, so loading the same name again returns the
			// same texture instance.
			m_xna_texture = a_content_manager.Load<Texture2D>(texture_to_load);
		}

		/// <summary>
		/// Uses the SpriteManager to queue a sprite and renders it by a given destination rectangle, texture area,  a given color and blending mode. Rotation is automatic
		/// </summary>
		/// <param name="a_destination">Destination rectangle on the screen</param>
		/// <param name="a_source">Texture portion that wants to be render</param>
		/// <param name="a_color">Render brightness color</param>
		/// <param name="a_blend_mode">Blending mode while rendering</param>
		public virtual void RenderOnScreen(Rectangle a_destination, Rectangle a_source, Color a_color, SpriteBlendMode a_blend_mode)
		{
            // The sprite manager receives this wrapper, not the raw texture, so it reads
            // XnaTexture when it draws.
            m_engine.SpriteManager.AddSpriteToRender(this, a_destination, a_source, a_color, a_blend_mode);
		}

		/// <summary>
		/// Uses the SpriteManager to queue a sprite and renders it by a given destination rectangle and full texture.
		/// </summary>
		/// <param name="a_destination">Destination rectangle on the screen</param>		
		/// <param name="a_color">Render brightness color</param>
		/// <param name="a_blend_mode">Blending mode while rendering</param>
		public virtual void RenderOnScreen(Rectangle a_destination, Color a_color, SpriteBlendMode a_blend_mode)
		{
            m_engine.SpriteManager.AddSpriteToRender(this, a_destination, a_color, a_blend_mode);
		}

		/// <summary>
		/// Uses the SpriteManager to queue a sprite and renders it by a given destination rectangle, texture area,  a given color, blending mode, rotation and the rotation pivot.
		/// </summary>
		/// <param name="a_destination">Destination rectangle on the screen</param>
		/// <param name="a_source">Texture portion that wants to be render</param>
		/// <param name="a_color">Render brightness color</param>
		/// <param name="a_blend_mode">Blending mode while rendering</param>
		/// <param name="a_rotation">Radians rotation value in a counter clockwise way</param>
		/// <param name="a_rotation_pivot_point">Rotate around a final pivot (0,0 top left corner and Texture.Width, Texture.Height lower right corner)</param>
		public virtual void RenderOnScreen(Rectangle a_destination, Rectangle a_source, Color a_color, SpriteBlendMode a_blend_mode, float a_rotation, Vector2 a_rotation_pivot_point)
		{
            m_engine.SpriteManager.AddSpriteToRender(this, a_destination, a_source, a_color, a_blend_mode, a_rotation, a_rotation_pivot_point);
		}

		/// <summary>
		/// Uses the SpriteManager to queue a sprite to render a texture from a position in the screen.
		/// </summary>
		/// <param name="a_destination">Destination rectangle on the screen</param>
		public virtual void RenderOnScreen(Rectangle a_destination)
		{
            m_engine.SpriteManager.AddSpriteToRender(this, a_destination);
		}

        /// <summary>
        /// Uses the SpriteManager to queue a sprite to render the whole texture from a position in the screen.
        /// This method won't scale
        /// </summary>
        /// <param name="a_position">Point on the screen (upper left corner of the texture we want to render)</param>
        public virtual void RenderOnScreen(Point a_position)
        {
            // The destination takes the texture's own size, so nothing is scaled: a 64x32 texture
            // at (10, 20) fills (10, 20, 64, 32).
            Rectangle dest = new Rectangle(a_position.X, a_position.Y, m_xna_texture.Width, m_xna_texture.Height);
            m_engine.SpriteManager.AddSpriteToRender(this, dest);
        }	

    }
}
