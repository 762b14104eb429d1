/*
 * Draws a glow and a set of lens flare sprites for a directional light, faded by how much of the
 * light is visible. Draw projects the light direction to screen space, and UpdateOcclusion
 * measures visibility with a hardware occlusion query over a small square at that point. DrawGlow
 * and DrawFlares then paint sprites whose alpha is the measured fraction. View, Projection and
 * LightDirection are public and must be set before Draw. Initialize enables drawing after base
 * initialization has loaded content, and UnloadContent disables it again.
 */
using System;
using System.Linq;
 
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EvSharedStruct;
using System.IO;
 
 
namespace Calvovio.EvGraphics
{
    public class EvLensFlare : DrawableGameComponent
    {
        /// <summary>
        /// Half the on-screen width of the glow sprite in pixels; DrawGlow scales the texture to
        /// twice this.
        /// </summary>
        private const float glowSize = 100;
        /// <summary>
        /// Side of the occlusion test square in pixels. Its full area, 100 × 100 = 10000, is the
        /// pixel count that maps to full alpha.
        /// </summary>
        private const float querySize = 100;

        private EvEngine m_engine;

        public Matrix View;
        public Matrix Projection;

        public Vector3 LightDirection;
 
        private Texture2D glowSprite;
        private SpriteBatch spriteBatch;
 
        private BasicEffect basicEffect;
        private VertexDeclaration vertexDeclaration;
        private VertexPositionColor[] queryVertices;
        private OcclusionQuery occlusionQuery;

        /// <summary>
        /// Blend state of the occlusion query square: it writes no colour.
        /// </summary>
        private static readonly BlendState s_color_write_disable = new BlendState
        {
            ColorWriteChannels = ColorWriteChannels.None
        };
 
        private bool occlusionQueryActive;
        /// <summary>
        /// Visible fraction of the light, 0..1, from the last completed query. It starts at 0, so
        /// nothing is drawn until a first result arrives.
        /// </summary>
        private float occlusionAlpha;

        public bool m_is_activated = false;

        public EvLensFlare(EvEngine a_engine,Vector3 a_light_direction):base(a_engine.Game)
        {
            m_engine = a_engine;
            LightDirection = a_light_direction;
        }
 
        private class Flare
        {
            /// <summary>
            /// Multiple of the light-to-centre vector, as used in DrawFlares. Texture is filled in
            /// by LoadContent from TextureName.
            /// </summary>
            public float Position;
            public float Scale;
            public Color Color;
            public string TextureName;
            public Texture2D Texture;

            public Flare(float position, float scale, Color color, string textureName)
            {
                Position = position;
                Scale = scale;
                Color = color;
                TextureName = textureName;
            }
        }
 

        private Flare[] flares =
            {
                new Flare( -0.5f, 0.7f, new Color( 50, 25,  50), "flare1"),
                new Flare(  0.3f, 0.4f, new Color(100, 255, 200), "flare1"),
                new Flare(  1.2f, 1.0f, new Color(100, 50,  50), "flare1"),
                new Flare(  1.5f, 1.5f, new Color( 50, 100,  50), "flare1"),
 
                new Flare( -0.3f, 0.7f, new Color(200, 50,  50), "flare2"),
                new Flare(  0.6f, 0.9f, new Color( 50, 100,  50), "flare2"),
                new Flare(  0.7f, 0.4f, new Color( 50, 200, 200), "flare2"),
 
                new Flare( -0.7f, 0.7f, new Color(50, 100,  25), "flare3"),
                new Flare(  0.0f, 0.6f, new Color(25,  25,  25), "flare3"),
                new Flare(  2.0f, 1.4f, new Color(25,  50, 100), "flare3"),
            };

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
 
            glowSprite = Game.Content.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureFlareDirectory, "glow"));

            foreach (Flare flare in flares)
            {
                flare.Texture = Game.Content.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureFlareDirectory,flare.TextureName));
            }

            basicEffect = new BasicEffect(GraphicsDevice);
            basicEffect.View = Matrix.Identity;
            basicEffect.VertexColorEnabled = true;

            vertexDeclaration = new VertexDeclaration(VertexPositionColor.VertexDeclaration.GetVertexElements());
 
            queryVertices = new VertexPositionColor[4];
            // This is a querySize-pixel square centred on the origin; it is moved to the light
            // position each frame. A Z of -1 puts it at the far end of the 0..1 depth range of the
            // query projection, so only pixels not covered by nearer geometry are counted. The
            // corners are in triangle strip order.
            queryVertices[0].Position = new Vector3(-querySize / 2, -querySize / 2, -1);
            queryVertices[1].Position = new Vector3(querySize / 2, -querySize / 2, -1);
            queryVertices[2].Position = new Vector3(-querySize / 2, querySize / 2, -1);
            queryVertices[3].Position = new Vector3(querySize / 2, querySize / 2, -1);
 
            occlusionQuery = new OcclusionQuery(GraphicsDevice);
        }

        public override void Initialize()
        {
            base.Initialize();
            m_is_activated = true;
        }


        public void Draw(GameTime gameTime,int a_viewport_index)
        {
            if (m_is_activated)
            {


                // Removing the translation leaves only the camera's rotation, so the light counts
                // as infinitely far away. -LightDirection then projects to the same screen spot
                // wherever the camera stands.
                Matrix noTranslationView = View;
                noTranslationView.Translation = Vector3.Zero;
 
                Viewport viewport = m_engine.GetViewport(a_viewport_index);
                Vector3 projectedPosition = viewport.Project(-LightDirection, Projection, noTranslationView, Matrix.Identity);
                // Outside this depth range nothing is drawn, and the query and render state reset
                // are skipped as well.
                if (projectedPosition.Z < -1 || projectedPosition.Z > 1)
                    return;
 
                Vector2 lightPosition = new Vector2(projectedPosition.X, projectedPosition.Y);
                UpdateOcclusion(lightPosition);

                if (occlusionAlpha > 0)
                {
                    DrawGlow(lightPosition);
                    DrawFlares(lightPosition);
                }

                RestoreRenderStates();
            }
        }

        private void UpdateOcclusion(Vector2 lightPosition)
        {
            if (occlusionQuery == null)
                return;
 
            // The query runs asynchronously. While a result is pending, no new query starts and
            // the old alpha stays, so alpha can lag a few frames.
            if (occlusionQueryActive)
            {
                if (!occlusionQuery.IsComplete)
                    return;
 
                // For example, 2500 visible pixels give 0.25, and a fully visible square gives 1.
                occlusionAlpha = Math.Min(occlusionQuery.PixelCount / 10000f, 1);
            }
 
            // Depth is tested but not written and colour writes are off, so the square only counts
            // pixels and leaves no trace in the frame.
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            GraphicsDevice.BlendState = s_color_write_disable;
 
            Viewport viewport = GraphicsDevice.Viewport;
 
            basicEffect.World = Matrix.CreateTranslation(lightPosition.X, lightPosition.Y, 0);
            // Maps pixel coordinates straight to the screen with y growing downward, matching the
            // projected light position.
            basicEffect.Projection = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);
            basicEffect.CurrentTechnique.Passes[0].Apply();
 
            occlusionQuery.Begin();
            GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, queryVertices, 0, 2, vertexDeclaration);
            occlusionQuery.End();
 
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
 
            occlusionQueryActive = true;
        }

        private void DrawGlow(Vector2 lightPosition)
        {
            Vector4 glowColor = new Vector4(1, 1, 1, occlusionAlpha);
            Vector2 origin = new Vector2(glowSprite.Width, glowSprite.Height) / 2;
            // For example, a 256-pixel-wide texture gets scale 200 / 256 ≈ 0.78, so the glow spans
            // 200 pixels.
            float scale = glowSize * 2 / glowSprite.Width;
 
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.Draw(glowSprite, lightPosition, null, new Color(glowColor), 0, origin, scale, SpriteEffects.None, 0);
            spriteBatch.End();
        }
 
        private void DrawFlares(Vector2 lightPosition)
        {
            Viewport viewport = GraphicsDevice.Viewport;
 
            Vector2 screenCenter = new Vector2(viewport.Width, viewport.Height) / 2;
            Vector2 flareVector = screenCenter - lightPosition;
 
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
 
            foreach (Flare flare in flares)
            {
                // Position 0 is at the light, -1 at the screen centre, and positive values lie
                // beyond the light away from the centre. With the light at (100, 100) and the
                // centre at (640, 360), Position -0.5 gives (370, 230).
                Vector2 flarePosition = lightPosition - flareVector * flare.Position;
 
                Vector4 flareColor = flare.Color.ToVector4();
                // Additive blending weights by source alpha, so scaling alpha fades the flares
                // with visibility.
                flareColor.W *= occlusionAlpha;
 
                Vector2 flareOrigin = new Vector2(flare.Texture.Width, flare.Texture.Height) / 2;
                spriteBatch.Draw(flare.Texture, flarePosition, null, new Color(flareColor), 1, flareOrigin, flare.Scale, SpriteEffects.None, 0);
            }
 
            spriteBatch.End();
        }

        /// <summary>
        /// Sprite drawing changes depth, blend and sampler state, so this puts back the defaults
        /// for whatever draws next.
        /// </summary>
        private void RestoreRenderStates()
        {
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.BlendState = BlendState.Opaque;
 
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
        }
 
        protected override void UnloadContent()
        {
            // Cleared first so Draw does nothing once the resources below are disposed and set to
            // null.
            m_is_activated = false;

            if (spriteBatch != null)
                spriteBatch.Dispose();
            spriteBatch = null;
 
            if (basicEffect != null)
                basicEffect.Dispose();
            basicEffect = null;
 
            if (vertexDeclaration != null)
                vertexDeclaration.Dispose();
            vertexDeclaration = null;
 
            if (occlusionQuery != null)
                occlusionQuery.Dispose();
            occlusionQuery = null;
 
            base.UnloadContent();
        }

        
    }
}
